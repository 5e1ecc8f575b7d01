/*
 * Forwards log, warning and error messages to Unity's console only while DordevelSettings.Logging
 * is true, checking the flag on every call.
 */
using UnityEngine;

namespace Dordevel
{
	public static class Debug
	{
		public static void Log(string message)
		{
			if (DordevelSettings.Logging)
			{
				// Fully qualified, because inside this class the bare name Debug would refer to
				// itself.
				UnityEngine.Debug.Log(message);
			}
		}

		public static void LogError(object message)
		{
			if (DordevelSettings.Logging)
			{
				UnityEngine.Debug.LogError(message);
			}
		}

		public static void LogWarning(object message)
		{
			if (DordevelSettings.Logging)
			{
				UnityEngine.Debug.LogWarning(message);
			}
		}
	}
}
