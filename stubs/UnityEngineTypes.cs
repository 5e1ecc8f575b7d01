// Stand-in for the rest of the Unity engine that the scripts use: vectors and maths, renderers, the
// camera, the animator, sound, resources, the application, the log, Social, Android, analytics and ads.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine.SocialPlatforms;

namespace UnityEngine
{
	public struct Vector2
	{
		public float x, y;
		public Vector2(float x, float y) { this.x = x; this.y = y; }
		public override string ToString() => "(" + x + ", " + y + ")";
	}

	public struct Vector3
	{
		public float x, y, z;
		public Vector3(float x, float y, float z = 0) { this.x = x; this.y = y; this.z = z; }
		public static Vector3 zero => new Vector3(0, 0, 0);
		public static Vector3 right => new Vector3(1, 0, 0);
		public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
		public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
		public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
		public static Vector3 operator *(float d, Vector3 a) => a * d;
		public static implicit operator Vector3(Vector2 v) => new Vector3(v.x, v.y);
		public static implicit operator Vector2(Vector3 v) => new Vector2(v.x, v.y);
		public override string ToString() => "(" + x + ", " + y + ", " + z + ")";
	}

	public struct Bounds
	{
		public Vector3 center, size;
		public Bounds(Vector3 center, Vector3 size) { this.center = center; this.size = size; }
	}

	public struct Color32
	{
		public byte r, g, b, a;
		public Color32(byte r, byte g, byte b, byte a) { this.r = r; this.g = g; this.b = b; this.a = a; }
	}

	public static class Mathf
	{
		public static float Clamp01(float value) => Clamp(value, 0f, 1f);
		public static float Clamp(float value, float min, float max) => value < min ? min : value > max ? max : value;
		public static int Clamp(int value, int min, int max) => value < min ? min : value > max ? max : value;
		public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp01(t);

		public static float SmoothStep(float from, float to, float t)
		{
			t = Clamp01(t);
			t = -2f * t * t * t + 3f * t * t;
			return to * t + from * (1f - t);
		}

		public static float Repeat(float t, float length) => Clamp(t - (float)Math.Floor(t / length) * length, 0f, length);
		public static int CeilToInt(float f) => (int)Math.Ceiling(f);
		public static int FloorToInt(float f) => (int)Math.Floor(f);
		public static int RoundToInt(float f) => (int)Math.Round(f);
	}

	public static class Random
	{
		private static readonly System.Random random = new System.Random();
		/// <summary>
		/// Never reaches 1, because System.Random.NextDouble stays below it, while Unity's value
		/// can return 1 as well.
		/// </summary>
		public static float value => (float)random.NextDouble();

		// The int form never returns max, as in Unity.
		public static int Range(int min, int max) => max <= min ? min : random.Next(min, max);
	}

	public sealed class SerializeField : Attribute
	{
	}

	public sealed class HideInInspector : Attribute
	{
	}

	public class Sprite : Object
	{
	}

	public class Renderer : Behaviour
	{
	}

	public class SpriteRenderer : Renderer
	{
		public Sprite sprite;
		// Blank art: the size that the sprite would have.
		public Vector3 size;
		public Bounds bounds => new Bounds(transform.position, size);
	}

	public class MeshRenderer : Renderer
	{
		public int sortingOrder;
	}

	public class TextMesh : Component
	{
		public string text = "";
	}

	public class Camera : Behaviour
	{
		public float orthographicSize = 5f;
		public float aspect = 16f / 9f;
		/// <summary>
		/// Picks the first active object with a Camera, whatever its tag, whereas Unity takes the
		/// first enabled camera tagged MainCamera.
		/// </summary>
		public static Camera main => GameObject.all.Select(o => o.GetComponent<Camera>()).FirstOrDefault(c => c != null && c.gameObject.activeInHierarchy);
	}

	public class Animator : Behaviour
	{
		public readonly Dictionary<string, object> parameters = new Dictionary<string, object>();
		public void SetTrigger(string name) => parameters[name] = true;
		public void SetBool(string name, bool value) => parameters[name] = value;
		public void SetFloat(string name, float value) => parameters[name] = value;
	}

	public class AudioClip : Object
	{
	}

	public class AudioSource : Behaviour
	{
		public void PlayOneShot(AudioClip clip) => StandIn.Print("sound: " + clip.name);
	}

	public class TextAsset : Object
	{
		public byte[] bytes;
	}

	public static class Resources
	{
		/// <summary>Reads path.bytes from the Resources folder beside the program, as a TextAsset.</summary>
		public static Object Load(string path)
		{
			var file = Path.Combine(AppContext.BaseDirectory, "Resources", path + ".bytes");
			return File.Exists(file) ? new TextAsset { name = path, bytes = File.ReadAllBytes(file) } : null;
		}
	}

	public enum SystemLanguage
	{
		English,
		Russian
	}

	public static class Application
	{
		/// <summary>The setting GAME_DATA_PATH, else a folder of the user's.</summary>
		public static string persistentDataPath
		{
			get
			{
				var path = Environment.GetEnvironmentVariable("GAME_DATA_PATH");
				if (string.IsNullOrEmpty(path))
					path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "three-lane-runner");
				Directory.CreateDirectory(path);
				return path;
			}
		}

		/// <summary>
		/// Any language but Russian reads as English here, where Unity reports the device's own
		/// language.
		/// </summary>
		public static SystemLanguage systemLanguage =>
			CultureInfo.CurrentUICulture.TwoLetterISOLanguageName == "ru" ? SystemLanguage.Russian : SystemLanguage.English;
	}

	public static class Debug
	{
		public static void Log(object message) => Console.WriteLine("log: " + message);
		public static void LogWarning(object message) => Console.WriteLine("warning: " + message);
		public static void LogError(object message) => Console.WriteLine("error: " + message);
	}

	/// <summary>Hands scores and achievements to the active platform.</summary>
	public static class Social
	{
		public static ISocialPlatform Active { get; set; }
		public static void ReportScore(long score, string board, Action<bool> callback) => Active.ReportScore(score, board, callback);
		public static void ReportProgress(string achievement, double progress, Action<bool> callback) => Active.ReportProgress(achievement, progress, callback);
	}

	/// <summary>The device: keeps what an object is given and prints what startActivity receives.</summary>
	public class AndroidJavaObject
	{
		protected readonly string className;
		private readonly List<string> calls = new List<string>();

		public AndroidJavaObject(string className, params object[] args) { this.className = className; }

		public T Call<T>(string method, params object[] args)
		{
			calls.Add(method + "(" + string.Join(", ", args) + ")");
			// The Java method is only recorded: the call gives back this object when it is a T and
			// the default value otherwise, where Unity returns what the Java method returns.
			return this is T self ? self : default;
		}

		public void Call(string method, params object[] args)
		{
			calls.Add(method + "(" + string.Join(", ", args) + ")");
			if (method == "startActivity")
				StandIn.Print("device: " + className + " " + calls.Last());
		}

		public override string ToString() => className + (calls.Count == 0 ? "" : " " + string.Join(" ", calls));
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) : base(className) { }

		/// <summary>
		/// A string field reads as its own qualified name and any other field as a new object of
		/// that name, where Unity reads the field's real value.
		/// </summary>
		public T GetStatic<T>(string field) =>
			typeof(T) == typeof(string) ? (T)(object)(className + "." + field) : (T)(object)new AndroidJavaObject(className + "." + field);
	}
}

namespace UnityEngine.SocialPlatforms
{
	public interface ISocialPlatform
	{
		void ReportScore(long score, string board, Action<bool> callback);
		void ReportProgress(string achievement, double progress, Action<bool> callback);
	}
}

namespace UnityEngine.Analytics
{
	public enum AnalyticsResult
	{
		Ok
	}

	/// <summary>Stand-in for Unity Analytics: prints each event.</summary>
	public static class Analytics
	{
		public static AnalyticsResult CustomEvent(string name, IDictionary<string, object> data)
		{
			StandIn.Print("analytics: " + name + string.Concat(data.Select(p => " " + p.Key + "=" + p.Value)));
			return AnalyticsResult.Ok;
		}
	}
}

namespace UnityEngine.Advertisements
{
	/// <summary>Stand-in for the ad service: prints each ad shown.</summary>
	public static class Advertisement
	{
		public static void Show() => StandIn.Print("ad: interstitial shown");
	}
}
