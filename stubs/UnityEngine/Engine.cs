// Stand-in for the Unity player loop: the scene's objects, Unity's message order (Awake and
// OnEnable on activation, Start before the first Update, Update, coroutines, LateUpdate, OnGUI,
// the destroy queue), scene loading by name, and the frame-loop entry that a host or a test calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	/// <summary>An engine component that moves on its own each frame, as a NavMeshAgent walks.</summary>
	internal interface ISimulated
	{
		void Simulate(float deltaTime);
	}

	public static class Engine
	{
		/// <summary>Seconds of game time that one frame lasts.</summary>
		public static float FrameTime = 1f / 30f;
		/// <summary>Folder for PlayerPrefs and Application's data and cache paths (GAME_DATA_DIR, or ~/.game-data).</summary>
		public static string DataPath = Environment.GetEnvironmentVariable("GAME_DATA_DIR")
			?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".game-data");
		/// <summary>Folder that Resources.Load reads (GAME_RESOURCES_DIR, or 002_Gamespy/Resources found above the program).</summary>
		public static string ResourcesPath = Environment.GetEnvironmentVariable("GAME_RESOURCES_DIR") ?? FindResources();
		/// <summary>Called with each scene's name and index when it has loaded.</summary>
		public static event Action<string, int> SceneLoaded;
		/// <summary>Exceptions that scripts threw; Unity logs them and goes on, and so does this loop.</summary>
		public static readonly List<Exception> Exceptions = new List<Exception>();
		public static bool QuitRequested { get; internal set; }

		internal static bool loadingAsset;
		static int buildDepth;
		static readonly List<GameObject> objects = new List<GameObject>();
		static readonly List<MonoBehaviour> pendingAwake = new List<MonoBehaviour>();
		static readonly List<MonoBehaviour> pendingStart = new List<MonoBehaviour>();
		static readonly List<Object> destroyQueue = new List<Object>();
		static readonly List<KeyValuePair<Object, float>> timedDestroys = new List<KeyValuePair<Object, float>>();
		static readonly List<Coroutine> coroutines = new List<Coroutine>();
		static readonly List<InvokeEntry> invokes = new List<InvokeEntry>();
		static readonly List<string> sceneNames = new List<string>();
		static readonly Dictionary<string, Action> sceneBuilders = new Dictionary<string, Action>();
		static PendingLoad pendingLoad;

		class InvokeEntry { public MonoBehaviour target; public string method; public float time; public float rate; }
		class PendingLoad { public string name; public bool additive; public AsyncOperation operation; }

		static string FindResources()
		{
			for (DirectoryInfo dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
			{
				string candidate = Path.Combine(dir.FullName, "002_Gamespy", "Resources");
				if (Directory.Exists(candidate))
					return candidate;
			}
			return Path.Combine(Directory.GetCurrentDirectory(), "002_Gamespy", "Resources");
		}

		/// <summary>Registers a scene under its name, in build order; building it makes its root objects.</summary>
		public static void RegisterScene(string name, Action build)
		{
			if (!sceneNames.Contains(name))
				sceneNames.Add(name);
			sceneBuilders[name] = build;
		}

		/// <summary>Clears every object, scene, timer and pending call, as a new start of the player.</summary>
		public static void Reset()
		{
			NativePlugins.Reset();
			foreach (GameObject go in objects.ToList())
			{
				go.destroyed = true;
				foreach (Component c in go.components)
					c.destroyed = true;
			}
			objects.Clear();
			pendingAwake.Clear();
			pendingStart.Clear();
			destroyQueue.Clear();
			timedDestroys.Clear();
			coroutines.Clear();
			invokes.Clear();
			sceneNames.Clear();
			sceneBuilders.Clear();
			pendingLoad = null;
			SceneLoaded = null;
			Exceptions.Clear();
			QuitRequested = false;
			Application.loadedLevel = -1;
			Application.loadedLevelName = "";
			Time.ResetClock();
			Resources.ClearCache();
			PlayerPrefs.Reload();
			SystemsState.Reset();
		}

		/// <summary>Builds objects in code as a scene file would hold them: Awake runs when the build ends.</summary>
		public static void Build(Action build)
		{
			buildDepth++;
			try { build(); }
			finally { buildDepth--; }
			if (buildDepth == 0)
				AwakePending();
		}

		/// <summary>Runs one frame.</summary>
		public static void Step()
		{
			NativePlugins.Step();
			Network.Poll();
			if (pendingLoad != null)
				ApplyLoad();
			RunStarts();
			// No FixedUpdate is ever sent in this loop, unlike Unity, which calls it on every
			// physics step.
			ForEachBehaviour("Update");
			foreach (GameObject go in objects.ToList())
				if (!go.destroyed && go.activeInHierarchy)
					foreach (ISimulated sim in go.components.OfType<ISimulated>().ToList())
						sim.Simulate(Time.deltaTime);
			RunInvokes();
			RunCoroutines(false);
			RunStarts();
			ForEachBehaviour("LateUpdate");
			// OnGUI gets one call a frame here, unlike Unity, which calls it once for each GUI
			// event, at least for layout and for repaint.
			ForEachBehaviour("OnGUI");
			GUI.EndFrame();
			RunCoroutines(true);
			for (int i = timedDestroys.Count - 1; i >= 0; i--)
				if (timedDestroys[i].Value <= Time.time)
				{
					QueueDestroy(timedDestroys[i].Key);
					timedDestroys.RemoveAt(i);
				}
			FlushDestroyQueue();
			// Game time moves by FrameTime each step rather than by the time the frame really
			// took, unlike Unity, whose deltaTime is the real length of the frame.
			Time.Advance(FrameTime);
		}

		public static void Run(int frames)
		{
			for (int i = 0; i < frames && !QuitRequested; i++)
				Step();
		}

		/// <summary>Runs frames until the condition holds; false when maxFrames pass first.</summary>
		public static bool RunUntil(Func<bool> condition, int maxFrames = 3000)
		{
			for (int i = 0; i < maxFrames && !QuitRequested; i++)
			{
				if (condition())
					return true;
				Step();
			}
			return condition();
		}

		/// <summary>Sends OnApplicationPause to every script, as the device does when the app goes to the background.</summary>
		public static void Pause(bool paused) { Broadcast("OnApplicationPause", paused); }

		internal static void Quit()
		{
			Broadcast("OnApplicationQuit", null);
			QuitRequested = true;
		}

		static void Broadcast(string message, object arg)
		{
			foreach (GameObject go in objects.ToList())
				if (go.activeInHierarchy && !go.destroyed)
					Messages.Send(go, message, arg, SendMessageOptions.DontRequireReceiver);
		}

		// ---- objects ----

		internal static void Register(GameObject go) { objects.Add(go); }

		internal static IEnumerable<GameObject> SceneObjects() { return objects.Where(g => !g.destroyed).ToList(); }

		/// <summary>The object and all its descendants, depth first.</summary>
		internal static List<GameObject> Tree(GameObject root)
		{
			List<GameObject> list = new List<GameObject>();
			AddTree(root.transform, list);
			return list;
		}
		static void AddTree(Transform t, List<GameObject> list)
		{
			list.Add(t.gameObject);
			foreach (Transform child in t.children.ToList())
				if (!child.destroyed)
					AddTree(child, list);
		}

		internal static void ComponentAdded(Component c)
		{
			if (!(c is MonoBehaviour mb))
				return;
			if (buildDepth > 0)
				pendingAwake.Add(mb);
			else if (c.gameObject.activeInHierarchy)
				Activate(mb);
		}

		static void AwakePending()
		{
			List<MonoBehaviour> list = pendingAwake.ToList();
			pendingAwake.Clear();
			foreach (MonoBehaviour mb in list)
				if (!mb.destroyed && !mb.awoken && mb.gameObject.activeInHierarchy)
					Activate(mb);
		}

		static void Activate(MonoBehaviour mb)
		{
			if (!mb.awoken)
			{
				mb.awoken = true;
				Call(mb, "Awake");
			}
			if (mb.enabled && !mb.destroyed && mb.gameObject.activeInHierarchy)
			{
				Call(mb, "OnEnable");
				if (!mb.started && !pendingStart.Contains(mb))
					pendingStart.Add(mb);
			}
		}

		internal static void ActiveChanged(List<GameObject> tree, List<bool> before)
		{
			for (int i = 0; i < tree.Count; i++)
			{
				GameObject go = tree[i];
				if (!go.inScene || go.destroyed || before[i] == go.activeInHierarchy)
					continue;
				foreach (MonoBehaviour mb in go.components.OfType<MonoBehaviour>().ToList())
				{
					if (go.activeInHierarchy)
					{
						if (buildDepth > 0 && !mb.awoken)
							continue;
						Activate(mb);
					}
					else
					{
						if (mb.awoken && mb.enabled)
							Call(mb, "OnDisable");
						StopCoroutines(mb, null);
					}
				}
			}
		}

		internal static void EnabledChanged(Behaviour b)
		{
			if (!(b is MonoBehaviour mb) || b.gameObject == null || !b.gameObject.inScene || !b.gameObject.activeInHierarchy)
				return;
			if (mb.enabled)
			{
				if (buildDepth > 0 && !mb.awoken)
					return;
				Activate(mb);
			}
			else if (mb.awoken)
				Call(mb, "OnDisable");
		}

		internal static void QueueDestroy(Object obj)
		{
			if (!destroyQueue.Contains(obj))
				destroyQueue.Add(obj);
		}

		internal static void DestroyLater(Object obj, float time) { timedDestroys.Add(new KeyValuePair<Object, float>(obj, time)); }

		static void FlushDestroyQueue()
		{
			while (destroyQueue.Count > 0)
			{
				Object obj = destroyQueue[0];
				destroyQueue.RemoveAt(0);
				DestroyNow(obj);
			}
		}

		internal static void DestroyNow(Object obj)
		{
			if (ReferenceEquals(obj, null) || obj.destroyed)
				return;
			if (obj is GameObject go)
			{
				List<GameObject> tree = Tree(go);
				foreach (GameObject g in tree)
					foreach (MonoBehaviour mb in g.components.OfType<MonoBehaviour>().ToList())
						if (mb.awoken && mb.enabled && g.activeInHierarchy)
							Call(mb, "OnDisable");
				foreach (GameObject g in tree)
					foreach (MonoBehaviour mb in g.components.OfType<MonoBehaviour>().ToList())
						if (mb.awoken)
							Call(mb, "OnDestroy");
				Transform parent = go.transform.parentTransform;
				if (parent != null)
					parent.children.Remove(go.transform);
				go.transform.parentTransform = null;
				foreach (GameObject g in tree)
				{
					g.destroyed = true;
					foreach (Component c in g.components)
					{
						c.destroyed = true;
						if (c is MonoBehaviour m)
							StopCoroutines(m, null);
					}
					objects.Remove(g);
				}
			}
			else if (obj is Component c)
			{
				// Destroying a Transform here destroys its whole GameObject, unlike Unity, which
				// refuses and logs an error saying to destroy the GameObject instead.
				if (c is Transform)
				{
					DestroyNow(c.gameObject);
					return;
				}
				if (c is MonoBehaviour mb && mb.awoken)
				{
					if (mb.enabled && c.gameObject.activeInHierarchy)
						Call(mb, "OnDisable");
					Call(mb, "OnDestroy");
					StopCoroutines(mb, null);
				}
				c.owner?.components.Remove(c);
				c.destroyed = true;
			}
			else
				obj.destroyed = true;
		}

		// ---- messages ----

		static void Call(MonoBehaviour mb, string message)
		{
			Messages.Invoke(mb, message, null, false);
		}

		static void RunStarts()
		{
			while (pendingStart.Count > 0)
			{
				List<MonoBehaviour> list = pendingStart.ToList();
				pendingStart.Clear();
				foreach (MonoBehaviour mb in list)
				{
					if (mb.started || mb.destroyed || !mb.enabled || !mb.gameObject.activeInHierarchy)
						continue;
					mb.started = true;
					Call(mb, "Start");
				}
			}
		}

		static void ForEachBehaviour(string message)
		{
			foreach (GameObject go in objects.ToList())
			{
				if (go.destroyed || !go.activeInHierarchy)
					continue;
				foreach (Component c in go.components.ToList())
					if (c is MonoBehaviour mb && !mb.destroyed && mb.started && mb.enabled && go.activeInHierarchy)
						Call(mb, message);
			}
		}

		// ---- coroutines and Invoke ----

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
		{
			Coroutine co = new Coroutine { owner = owner, methodName = methodName, root = routine };
			if (owner.gameObject == null || !owner.gameObject.activeInHierarchy)
			{
				Debug.LogWarning("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
				co.done = true;
				return co;
			}
			co.stack.Push(routine);
			Advance(co);
			if (!co.done)
				coroutines.Add(co);
			return co;
		}

		internal static void StopCoroutines(MonoBehaviour owner, string methodName)
		{
			foreach (Coroutine co in coroutines.Where(c => c.owner == (object)owner && (methodName == null || c.methodName == methodName)).ToList())
				StopCoroutine(co);
		}
		internal static void StopCoroutine(MonoBehaviour owner, IEnumerator routine)
		{
			foreach (Coroutine co in coroutines.Where(c => c.owner == (object)owner && c.root == routine).ToList())
				StopCoroutine(co);
		}
		internal static void StopCoroutine(Coroutine co)
		{
			if (co == null)
				return;
			co.done = true;
			coroutines.Remove(co);
		}

		static void RunCoroutines(bool endOfFrame)
		{
			foreach (Coroutine co in coroutines.ToList())
			{
				if (co.done || co.owner.destroyed || (co.waiting is WaitForEndOfFrame) != endOfFrame)
					continue;
				if (co.Ready())
					Advance(co);
				if (co.done)
					coroutines.Remove(co);
			}
		}

		static void Advance(Coroutine co)
		{
			while (co.stack.Count > 0 && !co.done)
			{
				IEnumerator top = co.stack.Peek();
				bool more;
				try { more = top.MoveNext(); }
				catch (Exception e)
				{
					Report(e);
					more = false;
					co.stack.Clear();
				}
				if (!more)
				{
					if (co.stack.Count > 0)
						co.stack.Pop();
					continue;
				}
				object current = top.Current;
				if (current is IEnumerator nested)
				{
					co.stack.Push(nested);
					continue;
				}
				co.Wait(current);
				return;
			}
			co.done = true;
		}

		internal static void Invoke(MonoBehaviour target, string method, float delay, float rate)
		{
			invokes.Add(new InvokeEntry { target = target, method = method, time = Time.time + delay, rate = rate });
		}
		internal static void CancelInvoke(MonoBehaviour target, string method)
		{
			invokes.RemoveAll(i => i.target == (object)target && (method == null || i.method == method));
		}
		internal static bool IsInvoking(MonoBehaviour target, string method)
		{
			return invokes.Any(i => i.target == (object)target && (method == null || i.method == method));
		}
		static void RunInvokes()
		{
			foreach (InvokeEntry entry in invokes.ToList())
			{
				if (entry.target.destroyed)
				{
					invokes.Remove(entry);
					continue;
				}
				if (entry.time > Time.time || !invokes.Contains(entry))
					continue;
				if (entry.rate < 0f)
					invokes.Remove(entry);
				else
					entry.time += Mathf.Max(entry.rate, FrameTime);
				if (entry.target.gameObject.activeInHierarchy)
					Messages.Invoke(entry.target, entry.method, null, true);
			}
		}

		internal static void Report(Exception e)
		{
			while (e is TargetInvocationException && e.InnerException != null)
				e = e.InnerException;
			Exceptions.Add(e);
			Debug.LogException(e);
		}

		// ---- scenes ----

		internal static int SceneIndex(string name) { return sceneNames.IndexOf(name); }
		internal static string SceneName(int index) { return index >= 0 && index < sceneNames.Count ? sceneNames[index] : null; }
		internal static bool LoadPending { get { return pendingLoad != null; } }

		internal static AsyncOperation RequestLoad(string name, bool additive)
		{
			AsyncOperation op = new AsyncOperation();
			pendingLoad = new PendingLoad { name = name, additive = additive, operation = op };
			return op;
		}

		static void ApplyLoad()
		{
			PendingLoad load = pendingLoad;
			pendingLoad = null;
			if (!load.additive)
			{
				foreach (GameObject go in objects.ToList())
					if (!go.destroyed && go.transform.parent == null && !go.dontDestroyOnLoad)
						DestroyNow(go);
				destroyQueue.RemoveAll(o => o.destroyed);
			}
			int index = SceneIndex(load.name);
			if (!load.additive)
			{
				Application.loadedLevel = index;
				Application.loadedLevelName = load.name;
			}
			if (sceneBuilders.TryGetValue(load.name, out Action build))
				Build(build);
			else
				Debug.Log("Scene '" + load.name + "' is not registered: it loads empty");
			load.operation.Complete();
			if (!load.additive)
				Broadcast("OnLevelWasLoaded", index);
			SceneLoaded?.Invoke(load.name, index);
		}

		// ---- types ----

		static readonly Dictionary<string, Type> typeCache = new Dictionary<string, Type>();

		/// <summary>Finds a class by its name, as AddComponent(string) and prefab files name them.</summary>
		public static Type FindType(string name)
		{
			if (typeCache.TryGetValue(name, out Type found))
				return found;
			foreach (Assembly asm in AppDomain.CurrentDomain.GetAssemblies())
			{
				Type t = asm.GetType(name) ?? asm.GetType("UnityEngine." + name);
				if (t != null)
				{
					found = t;
					if (asm.GetType(name) != null)
						break;
				}
			}
			if (found != null)
				typeCache[name] = found;
			return found;
		}
	}
}
