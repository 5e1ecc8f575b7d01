// Stand-in for the Unity engine (not rebuilt): game objects, components and transforms, MonoBehaviour
// messages found by name, coroutines, the clock and the frame loop that the start and the tests drive.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
	public class Object
	{
		public virtual string name { get; set; }

		public static void DontDestroyOnLoad(Object target)
		{
		}
	}

	public sealed class GameObject : Object
	{
		internal static readonly List<GameObject> all = new List<GameObject>();
		internal readonly List<Component> components = new List<Component>();
		private bool active = true;
		public string tag = "Untagged";
		public int layer;
		public Transform transform { get; }
		public GameObject gameObject => this;

		public GameObject(string name)
		{
			this.name = name;
			transform = new Transform();
			Attach(transform);
			all.Add(this);
		}

		public static GameObject Find(string name) => all.FirstOrDefault(o => o.name == name && o.activeInHierarchy);

		public T AddComponent<T>() where T : Component, new()
		{
			var component = new T();
			Attach(component);
			return component;
		}

		private void Attach(Component component)
		{
			component.gameObject = this;
			components.Add(component);
			if (activeInHierarchy)
				Engine.Awake(component);
		}

		public bool activeSelf => active;
		public bool activeInHierarchy => active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

		public void SetActive(bool value)
		{
			active = value;
			AwakeIfActive();
		}

		// Awake comes when an object is first active in the hierarchy, whether shown or moved under an active parent.
		internal void AwakeIfActive()
		{
			if (activeInHierarchy)
				foreach (var component in GetComponentsInChildren<Component>())
					Engine.Awake(component);
		}

		public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
		public T GetComponentInChildren<T>() => GetComponentsInChildren<T>().FirstOrDefault();

		public T[] GetComponentsInChildren<T>()
		{
			var result = new List<T>();
			GetComponentsInChildren(result);
			return result.ToArray();
		}

		// Self included; inactive children and what lies under them are left out.
		public void GetComponentsInChildren<T>(List<T> result)
		{
			result.Clear();
			Collect(result);
		}

		private void Collect<T>(List<T> result)
		{
			result.AddRange(components.OfType<T>());
			foreach (var child in transform.children.ToArray())
				if (child.gameObject.active)
					child.gameObject.Collect(result);
		}
	}

	public class Component : Object
	{
		public GameObject gameObject { get; internal set; }
		public Transform transform => gameObject.transform;
		public string tag { get => gameObject.tag; set => gameObject.tag = value; }
		public override string name { get => gameObject.name; set => gameObject.name = value; }
		public T GetComponent<T>() => gameObject.GetComponent<T>();
		public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>();
		public T[] GetComponentsInChildren<T>() => gameObject.GetComponentsInChildren<T>();
		public void GetComponentsInChildren<T>(List<T> result) => gameObject.GetComponentsInChildren(result);
	}

	public class Behaviour : Component
	{
		public bool enabled = true;
	}

	public class Transform : Component
	{
		internal readonly List<Transform> children = new List<Transform>();
		private Transform parentTransform;
		public Vector3 localPosition;
		public Vector3 localScale = new Vector3(1, 1, 1);

		public Vector3 position
		{
			get => parentTransform == null ? localPosition : parentTransform.position + localPosition;
			set => localPosition = parentTransform == null ? value : value - parentTransform.position;
		}

		public Transform parent { get => parentTransform; set => SetParent(value); }

		// Keeps the world position, as Unity's SetParent does by default.
		public void SetParent(Transform newParent)
		{
			var world = position;
			parentTransform?.children.Remove(this);
			parentTransform = newParent;
			newParent?.children.Add(this);
			position = world;
			gameObject.AwakeIfActive();
		}

		public Transform GetChild(int index) => children[index];
		public int childCount => children.Count;
		public int GetSiblingIndex() => parentTransform == null ? 0 : parentTransform.children.IndexOf(this);

		public void DetachChildren()
		{
			foreach (var child in children.ToArray())
				child.parent = null;
		}
	}

	public class MonoBehaviour : Behaviour
	{
		internal bool awoken, started;

		public Coroutine StartCoroutine(IEnumerator routine) => Engine.StartCoroutine(this, routine);

		public void StopCoroutine(Coroutine routine)
		{
			if (routine != null)
				routine.done = true;
		}
	}

	public class YieldInstruction
	{
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour owner;
		internal IEnumerator routine;
		internal float resumeAt;
		internal int frame;
		internal bool done;
	}

	public static class Time
	{
		public static float time => (float)Engine.clock.Elapsed.TotalSeconds;
		public static float realtimeSinceStartup => (float)Engine.clock.Elapsed.TotalSeconds;
		public static float deltaTime { get; internal set; }
	}

	/// <summary>
	/// The frame loop: queued callbacks, Start, 2D physics, Update, then coroutines, each frame.
	/// Everything runs on the thread that calls Frame or Run.
	/// </summary>
	public static class Engine
	{
		internal static readonly Stopwatch clock = Stopwatch.StartNew();
		private static readonly List<Coroutine> coroutines = new List<Coroutine>();
		private static readonly Dictionary<(Type, string, int), MethodInfo> messages = new Dictionary<(Type, string, int), MethodInfo>();
		private static float lastFrameTime;
		private static int frameCount;
		public const float FrameSeconds = 1f / 60f;
		/// <summary>Where other threads post to the frame loop; a new scene gets a new one, so old timers fall silent.</summary>
		public static FrameContext Context { get; private set; } = new FrameContext();

		/// <summary>Drops every object and coroutine, so that a new scene can be built.</summary>
		public static void Reset()
		{
			GameObject.all.Clear();
			coroutines.Clear();
			Physics2D.contacts.Clear();
			Context = new FrameContext();
			lastFrameTime = Time.time;
		}

		/// <summary>Runs frames on the real clock for the given time.</summary>
		public static void Run(float seconds)
		{
			var end = Time.time + seconds;
			do
			{
				Frame();
				Thread.Sleep(TimeSpan.FromSeconds(FrameSeconds));
			} while (Time.time < end);
		}

		public static void Frame()
		{
			frameCount++;
			// Unity caps a frame's delta at a third of a second, so a stall does not fling objects.
			Time.deltaTime = Math.Min(Time.time - lastFrameTime, 1f / 3f);
			lastFrameTime = Time.time;
			Context.Drain();
			foreach (var behaviour in ActiveBehaviours().Where(b => !b.started))
			{
				behaviour.started = true;
				if (behaviour.gameObject.activeInHierarchy)
					Send(behaviour, "Start");
			}
			Physics2D.Step(Time.deltaTime);
			foreach (var behaviour in ActiveBehaviours().Where(b => b.started))
				Send(behaviour, "Update");
			foreach (var coroutine in coroutines.ToArray())
			{
				if (coroutine.done || !coroutine.owner.gameObject.activeInHierarchy)
					coroutine.done = true;
				else if (coroutine.frame != frameCount && Time.time >= coroutine.resumeAt)
					Step(coroutine);
			}
			coroutines.RemoveAll(c => c.done);
		}

		/// <summary>Sends a message to every active behaviour, as Unity does with OnApplicationPause.</summary>
		public static void Broadcast(string message, params object[] args)
		{
			foreach (var behaviour in ActiveBehaviours())
				Send(behaviour, message, args);
		}

		public static List<MonoBehaviour> ActiveBehaviours()
		{
			var result = new List<MonoBehaviour>();
			foreach (var root in GameObject.all.Where(o => o.transform.parent == null && o.activeSelf).ToArray())
				result.AddRange(root.GetComponentsInChildren<MonoBehaviour>());
			return result;
		}

		internal static void Awake(Component component)
		{
			if (component is MonoBehaviour behaviour && !behaviour.awoken)
			{
				behaviour.awoken = true;
				Send(behaviour, "Awake");
			}
		}

		/// <summary>Calls the named method, private ones too; a Start that returns IEnumerator runs as a coroutine.</summary>
		public static void Send(MonoBehaviour target, string message, params object[] args)
		{
			var key = (target.GetType(), message, args.Length);
			if (!messages.TryGetValue(key, out var method))
			{
				for (var type = target.GetType(); method == null && type != typeof(MonoBehaviour); type = type.BaseType)
					method = type.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
						.FirstOrDefault(m => m.Name == message && m.GetParameters().Length == args.Length);
				messages[key] = method;
			}
			if (method == null)
				return;
			try
			{
				if (method.Invoke(target, args) is IEnumerator routine)
					StartCoroutine(target, routine);
			}
			catch (TargetInvocationException e)
			{
				Console.WriteLine("exception in " + target.name + "." + message + ": " + e.InnerException);
			}
		}

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
		{
			var coroutine = new Coroutine { owner = owner, routine = routine };
			coroutines.Add(coroutine);
			Step(coroutine);
			return coroutine;
		}

		private static void Step(Coroutine coroutine)
		{
			coroutine.frame = frameCount;
			try
			{
				coroutine.done |= !coroutine.routine.MoveNext();
			}
			catch (Exception e)
			{
				coroutine.done = true;
				Console.WriteLine("exception in coroutine of " + coroutine.owner.name + ": " + e);
			}
			var wait = coroutine.routine.Current as WaitForSeconds;
			coroutine.resumeAt = wait == null ? 0 : Time.time + wait.seconds;
		}
	}

	/// <summary>Runs what other threads post (timers, the network) on the frame loop's thread.</summary>
	public sealed class FrameContext : SynchronizationContext
	{
		private readonly ConcurrentQueue<(SendOrPostCallback, object)> queue = new ConcurrentQueue<(SendOrPostCallback, object)>();

		public override void Post(SendOrPostCallback callback, object state) => queue.Enqueue((callback, state));

		internal void Drain()
		{
			while (queue.TryDequeue(out var item))
			{
				try
				{
					item.Item1(item.Item2);
				}
				catch (Exception e)
				{
					Console.WriteLine("exception in a callback: " + e);
				}
			}
		}
	}

	/// <summary>What the stand-ins for outside services did: printed, and kept for the tests to read.</summary>
	public static class StandIn
	{
		public static readonly List<string> Log = new List<string>();

		public static void Print(string line)
		{
			lock (Log)
				Log.Add(line);
			Console.WriteLine(line);
		}
	}
}
