// Stand-ins for the analytics service (Amplitude) and the device's notifications (LocalNotification):
// each prints what it was sent. Below them, the namespaces that the scripts import and use nothing of,
// each holding only a placeholder so that it exists.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class Amplitude
{
	private static Amplitude instance;
	public static Amplitude Instance => instance ??= new Amplitude();
	public bool logging;

	public void init(string apiKey)
	{
	}

	public void logEvent(string name) => logEvent(name, new Dictionary<string, object>());

	public void logEvent(string name, IDictionary<string, object> properties) =>
		StandIn.Print("amplitude: " + name + string.Concat(properties.Select(p => " " + p.Key + "=" + p.Value)));
}

public static class LocalNotification
{
	public enum NotificationExecuteMode
	{
		Inexact,
		Exact,
		ExactAndAllowWhileIdle
	}

	public static void SendNotification(int id, long delaySeconds, string title, string message, Color32 bgColor,
		bool sound, bool vibrate, bool lights, string bigIcon, NotificationExecuteMode executeMode) =>
		StandIn.Print("notification " + id + " in " + delaySeconds + " s: " + title + " / " + message);

	public static void CancelNotification(int id) => StandIn.Print("notification " + id + " cancelled");
}

namespace Spine.Unity
{
	internal static class Placeholder
	{
	}
}

namespace Mad.Json
{
	internal static class Placeholder
	{
	}
}

namespace DG.Tweening
{
	internal static class Placeholder
	{
	}
}

namespace ExitGames.Client.Photon
{
	internal static class Placeholder
	{
	}
}

namespace GoogleMobileAds.Api
{
	internal static class Placeholder
	{
	}
}

namespace UniRx.Triggers
{
	internal static class Placeholder
	{
	}
}
