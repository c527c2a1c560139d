// Stand-in for the Unity player loop: the live objects, the MonoBehaviour life cycle (Awake,
// OnEnable, Start, Update, LateUpdate, OnDisable, OnDestroy), coroutines, Invoke, Destroy,
// Instantiate and Time. Engine.Frame() runs one frame; the host and the tests call it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
	public static class Time
	{
		public static float time { get; internal set; }
		public static float deltaTime { get; internal set; } = 1f / 60f;
		public static float timeScale { get; set; } = 1f;
		public static int frameCount { get; internal set; }
	}

	public class YieldInstruction { }

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	public sealed class WaitForEndOfFrame : YieldInstruction { }
	public sealed class WaitForFixedUpdate : YieldInstruction { }

	public abstract class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }
		public object Current { get { return null; } }
		public bool MoveNext() { return keepWaiting; }
		public virtual void Reset() { }
	}

	/// <summary>Waits on the real clock, unaffected by timeScale.</summary>
	public class WaitForSecondsRealtime : CustomYieldInstruction
	{
		readonly double until;
		public WaitForSecondsRealtime(float time) { until = Engine.clock.Elapsed.TotalSeconds + time; }
		public override bool keepWaiting { get { return Engine.clock.Elapsed.TotalSeconds < until; } }
	}

	public sealed class WaitUntil : CustomYieldInstruction
	{
		readonly Func<bool> predicate;
		public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
		public override bool keepWaiting { get { return !predicate(); } }
	}

	public sealed class WaitWhile : CustomYieldInstruction
	{
		readonly Func<bool> predicate;
		public WaitWhile(Func<bool> predicate) { this.predicate = predicate; }
		public override bool keepWaiting { get { return predicate(); } }
	}

	public class AsyncOperation : YieldInstruction
	{
		public virtual bool isDone { get; internal set; }
		/// <summary>
		/// Progress here is only 0 until the operation completes and 1 after; Unity reports values
		/// between them while an operation loads.
		/// </summary>
		public float progress { get { return isDone ? 1f : 0f; } }
		public event Action<AsyncOperation> completed;
		internal void Complete() { isDone = true; if (completed != null) completed(this); }
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal readonly MonoBehaviour owner;
		internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
		internal readonly IEnumerator routine;
		internal bool finished;
		internal Func<bool> waiting;

		internal Coroutine(MonoBehaviour owner, IEnumerator routine) { this.owner = owner; this.routine = routine; stack.Push(routine); }
	}

	public static class Engine
	{
		internal static readonly System.Diagnostics.Stopwatch clock = System.Diagnostics.Stopwatch.StartNew();
		static readonly object gate = new object();
		static readonly List<GameObject> objects = new List<GameObject>();
		static readonly List<MonoBehaviour> pendingStart = new List<MonoBehaviour>();
		static readonly List<Coroutine> coroutines = new List<Coroutine>();
		static readonly List<InvokeEntry> invokes = new List<InvokeEntry>();
		static readonly List<KeyValuePair<Object, float>> destroyQueue = new List<KeyValuePair<Object, float>>();
		class InvokeEntry { public MonoBehaviour mb; public string method; public float at; public float repeat; }

		static int mainThread;

		/// <summary>Throws as Unity does when a main-thread-only member is used on another thread: the
		/// thread that runs the frames (or last reset the scene) is the main thread.</summary>
		internal static void CheckMainThread(string member)
		{
			int main = Volatile.Read(ref mainThread);
			if (main != 0 && main != Environment.CurrentManagedThreadId) throw new UnityException(member + " can only be called from the main thread.");
		}

		/// <summary>Raised at the end of each frame, after LateUpdate; stand-ins that finish work per frame hook in here.</summary>
		public static event Action EndOfFrame;

		/// <summary>Destroys every object and resets time, so that each test starts from an empty scene.</summary>
		public static void Reset()
		{
			Volatile.Write(ref mainThread, Environment.CurrentManagedThreadId);
			foreach (GameObject go in Objects().Where(g => g.transform.parent == null)) DestroyNow(go);
			lock (gate)
			{
				objects.Clear();
				pendingStart.Clear();
				coroutines.Clear();
				invokes.Clear();
				destroyQueue.Clear();
			}
			SceneManagement.SceneManager.Reset();
			Time.time = 0f;
			Time.frameCount = 0;
			Time.timeScale = 1f;
		}

		internal static void Register(GameObject go) { lock (gate) objects.Add(go); }

		/// <summary>The live objects of the scenes (prefabs left out), oldest first.</summary>
		public static List<GameObject> Objects() { lock (gate) return objects.Where(g => !g.destroyed && !g.transform.root.gameObject.isPrefab).ToList(); }

		/// <summary>Makes the object a prefab, as an asset is: outside the scenes, its behaviours asleep,
		/// and copies made by Instantiate are scene objects that keep its active flag.</summary>
		public static GameObject MakePrefab(GameObject go)
		{
			if (go.activeInHierarchy) ActiveChanged(go, false);
			go.transform.Attach(null);
			go.isPrefab = true;
			return go;
		}

		internal static IEnumerable<Object> FindObjects(Type type)
		{
			foreach (GameObject go in Objects())
			{
				if (!go.activeInHierarchy) continue;
				if (type.IsAssignableFrom(typeof(GameObject))) { yield return go; continue; }
				foreach (Component c in go.Components())
				{
					if (!type.IsInstanceOfType(c) || c.destroyed) continue;
					if (c is Behaviour b && !b.enabled) continue;
					yield return c;
				}
			}
		}

		internal static Component CreateComponent(Type type, GameObject go)
		{
			Component c = (Component)Activator.CreateInstance(type, true);
			c.owner = go;
			lock (go.components) go.components.Add(c);
			return c;
		}

		/// <summary>Awake and OnEnable of a behaviour whose object is active; Start waits for the next frame.</summary>
		internal static void Wake(MonoBehaviour mb)
		{
			if (!mb.awoken)
			{
				mb.awoken = true;
				Call(mb, "Awake", null);
			}
			if (mb.enabled && !mb.onEnableCalled && mb.gameObject.activeInHierarchy && !mb.destroyed)
			{
				mb.onEnableCalled = true;
				Call(mb, "OnEnable", null);
				if (!mb.started) lock (gate) if (!pendingStart.Contains(mb)) pendingStart.Add(mb);
			}
		}

		static void Sleep(MonoBehaviour mb)
		{
			if (mb.onEnableCalled)
			{
				mb.onEnableCalled = false;
				Call(mb, "OnDisable", null);
			}
		}

		internal static void EnabledChanged(MonoBehaviour mb)
		{
			if (mb.owner == null || !mb.owner.activeInHierarchy) return;
			if (mb.enabled) Wake(mb); else Sleep(mb);
		}

		/// <summary>Runs the callbacks of every behaviour under go whose active state changed.</summary>
		internal static void ActiveChanged(GameObject go, bool active)
		{
			foreach (Component c in go.Components())
			{
				if (!(c is MonoBehaviour mb) || mb.destroyed) continue;
				if (active) Wake(mb);
				else { Sleep(mb); StopCoroutines(mb); }
			}
			foreach (Transform child in go.transform.Children())
			{
				if (child.gameObject.activeSelf) ActiveChanged(child.gameObject, active);
			}
		}

		static readonly Dictionary<string, MethodInfo> methodCache = new Dictionary<string, MethodInfo>();

		static MethodInfo FindMethod(Type type, string name, int argCount)
		{
			string key = type.AssemblyQualifiedName + "|" + name + "|" + argCount;
			lock (methodCache)
			{
				if (methodCache.TryGetValue(key, out MethodInfo cached)) return cached;
				MethodInfo found = null;
				for (Type t = type; t != null && found == null; t = t.BaseType)
				{
					found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
						.FirstOrDefault(m => m.Name == name && m.GetParameters().Length == argCount);
				}
				methodCache[key] = found;
				return found;
			}
		}

		/// <summary>Calls a message method by name, logging what it throws as Unity does; returns its result.</summary>
		public static object Call(MonoBehaviour mb, string name, object arg)
		{
			MethodInfo m = FindMethod(mb.GetType(), name, 0);
			object[] args = null;
			if (arg != null || m == null)
			{
				MethodInfo m1 = FindMethod(mb.GetType(), name, 1);
				if (m1 != null) { m = m1; args = new[] { arg }; }
			}
			if (m == null) return null;
			try
			{
				object result = m.Invoke(mb, args);
				if (result is IEnumerator e && m.ReturnType == typeof(IEnumerator) && (name == "Start" || name == "Awake" || name == "OnEnable")) return StartCoroutine(mb, e);
				return result;
			}
			catch (TargetInvocationException ex)
			{
				Debug.LogException(ex.InnerException);
				return null;
			}
		}

		internal static bool Message(MonoBehaviour mb, string name, object arg)
		{
			MethodInfo m = FindMethod(mb.GetType(), name, arg == null ? 0 : 1) ?? FindMethod(mb.GetType(), name, arg == null ? 1 : 0);
			if (m == null) return false;
			try
			{
				object result = m.Invoke(mb, m.GetParameters().Length == 0 ? null : new[] { arg });
				if (result is IEnumerator e) StartCoroutine(mb, e);
			}
			catch (TargetInvocationException ex)
			{
				Debug.LogException(ex.InnerException);
			}
			return true;
		}

		/// <summary>Runs one frame: Start of new behaviours, Update, due Invokes, coroutines, LateUpdate, then destruction.</summary>
		public static void Frame(float deltaTime = 1f / 60f)
		{
			Volatile.Write(ref mainThread, Environment.CurrentManagedThreadId);
			// No FixedUpdate pass runs in this frame loop, unlike Unity, which calls FixedUpdate
			// on fixed time steps. A behaviour that relies on it never gets that call here.
			Time.deltaTime = deltaTime * Time.timeScale;
			Time.time += Time.deltaTime;
			Time.frameCount++;

			List<MonoBehaviour> starting;
			lock (gate) { starting = new List<MonoBehaviour>(pendingStart); pendingStart.Clear(); }
			foreach (MonoBehaviour mb in starting)
			{
				if (mb.destroyed || mb.started || !mb.isActiveAndEnabled) continue;
				mb.started = true;
				Call(mb, "Start", null);
			}

			List<MonoBehaviour> live = Behaviours();
			foreach (MonoBehaviour mb in live) if (mb.started && mb.isActiveAndEnabled && !mb.destroyed) Call(mb, "Update", null);

			RunInvokes();
			StepCoroutines();

			foreach (MonoBehaviour mb in Behaviours()) if (mb.started && mb.isActiveAndEnabled && !mb.destroyed) Call(mb, "LateUpdate", null);
			GUI.BeginPass();
			// OnGUI is called once per frame here. Unity calls it at least twice a frame, once for
			// the layout event and once for the repaint event, and once more for each input event.
			foreach (MonoBehaviour mb in Behaviours()) if (mb.started && mb.isActiveAndEnabled && !mb.destroyed) Call(mb, "OnGUI", null);
			if (EndOfFrame != null) EndOfFrame();

			FlushDestroyQueue();
			Input.EndFrame();
		}

		public static void Frames(int count, float deltaTime = 1f / 60f)
		{
			for (int i = 0; i < count; i++) Frame(deltaTime);
		}

		/// <summary>Runs frames until the condition holds or the real-time limit passes; returns the condition.</summary>
		public static bool RunUntil(Func<bool> condition, double timeoutSeconds = 10)
		{
			DateTime end = DateTime.UtcNow.AddSeconds(timeoutSeconds);
			while (!condition())
			{
				if (DateTime.UtcNow > end) return false;
				Frame();
				Thread.Sleep(1);
			}
			return true;
		}

		static List<MonoBehaviour> Behaviours()
		{
			List<MonoBehaviour> all = new List<MonoBehaviour>();
			foreach (GameObject go in Objects())
			{
				if (!go.activeInHierarchy) continue;
				foreach (Component c in go.Components()) if (c is MonoBehaviour mb) all.Add(mb);
			}
			return all;
		}

		internal static Coroutine StartCoroutine(MonoBehaviour mb, IEnumerator routine)
		{
			if (routine == null) return null;
			Coroutine co = new Coroutine(mb, routine);
			if (!mb.gameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the game object '" + mb.name + "' is inactive!");
				return co;
			}
			// The first step runs here, before the frames can see the coroutine, so that two threads
			// never step it at once.
			lock (co)
			{
				Step(co);
				if (!co.finished) lock (gate) coroutines.Add(co);
			}
			return co;
		}

		static void Step(Coroutine co)
		{
			while (!co.finished)
			{
				if (co.waiting != null)
				{
					if (co.waiting()) return;
					co.waiting = null;
				}
				IEnumerator top = co.stack.Peek();
				bool more;
				try { more = top.MoveNext(); }
				catch (Exception ex) { Debug.LogException(ex); Finish(co); return; }
				if (!more)
				{
					co.stack.Pop();
					if (co.stack.Count == 0) { Finish(co); return; }
					continue;
				}
				object y = top.Current;
				// Yielding WaitForEndOfFrame resumes on the next frame here, like null. Unity
				// resumes it at the end of the same frame, after rendering. WaitForFixedUpdate
				// also waits for the next frame, because no fixed-step pass runs.
				if (y == null || y is WaitForEndOfFrame || y is WaitForFixedUpdate)
				{
					int frame = Time.frameCount;
					co.waiting = () => Time.frameCount == frame;
					return;
				}
				if (y is WaitForSeconds w)
				{
					float until = Time.time + w.seconds;
					co.waiting = () => Time.time < until;
					return;
				}
				if (y is Coroutine other) { co.waiting = () => !other.finished; return; }
				if (y is AsyncOperation op) { co.waiting = () => !op.isDone; return; }
				if (y is CustomYieldInstruction cy) { co.waiting = () => cy.keepWaiting; return; }
				if (y is IEnumerator nested) { co.stack.Push(nested); continue; }
				int f = Time.frameCount;
				co.waiting = () => Time.frameCount == f;
				return;
			}
		}

		static void Finish(Coroutine co)
		{
			co.finished = true;
			lock (gate) coroutines.Remove(co);
		}

		static void StepCoroutines()
		{
			List<Coroutine> running;
			lock (gate) running = new List<Coroutine>(coroutines);
			foreach (Coroutine co in running)
			{
				if (co.finished) continue;
				if (co.owner.destroyed || !co.owner.gameObject.activeInHierarchy) { Finish(co); continue; }
				lock (co) Step(co);
			}
		}

		internal static void StopCoroutine(MonoBehaviour mb, Coroutine co) { if (co != null) Finish(co); }

		internal static void StopCoroutine(MonoBehaviour mb, IEnumerator routine)
		{
			List<Coroutine> found;
			lock (gate) found = coroutines.Where(c => c.owner == mb && c.routine == routine).ToList();
			foreach (Coroutine co in found) Finish(co);
		}

		internal static void StopCoroutine(MonoBehaviour mb, string name)
		{
			List<Coroutine> found;
			lock (gate) found = coroutines.Where(c => c.owner == mb && c.routine.GetType().Name.Contains("<" + name + ">")).ToList();
			foreach (Coroutine co in found) Finish(co);
		}

		internal static void StopCoroutines(MonoBehaviour mb)
		{
			List<Coroutine> found;
			lock (gate) found = coroutines.Where(c => ReferenceEquals(c.owner, mb)).ToList();
			foreach (Coroutine co in found) Finish(co);
		}

		internal static void Invoke(MonoBehaviour mb, string method, float time, float repeat)
		{
			lock (gate) invokes.Add(new InvokeEntry { mb = mb, method = method, at = Time.time + time, repeat = repeat });
		}

		internal static void CancelInvoke(MonoBehaviour mb, string method)
		{
			lock (gate) invokes.RemoveAll(i => ReferenceEquals(i.mb, mb) && (method == null || i.method == method));
		}

		internal static bool IsInvoking(MonoBehaviour mb, string method)
		{
			lock (gate) return invokes.Any(i => ReferenceEquals(i.mb, mb) && i.method == method);
		}

		static void RunInvokes()
		{
			List<InvokeEntry> due;
			lock (gate) due = invokes.Where(i => i.at <= Time.time).ToList();
			foreach (InvokeEntry i in due)
			{
				if (i.mb.destroyed) { lock (gate) invokes.Remove(i); continue; }
				if (i.repeat > 0) i.at += i.repeat; else lock (gate) invokes.Remove(i);
				// An invoke that falls due while its behaviour is disabled or its object is
				// inactive is skipped. A one-shot invoke has already been removed at that point,
				// so it is lost. Unity still runs an Invoke on a behaviour that is only disabled.
				if (i.mb.isActiveAndEnabled) Call(i.mb, i.method, null);
			}
		}

		internal static void QueueDestroy(Object obj, float delay)
		{
			if (ReferenceEquals(obj, null)) return;
			lock (gate) destroyQueue.Add(new KeyValuePair<Object, float>(obj, Time.time + delay));
		}

		static void FlushDestroyQueue()
		{
			List<Object> due;
			lock (gate)
			{
				due = destroyQueue.Where(p => p.Value <= Time.time).Select(p => p.Key).ToList();
				destroyQueue.RemoveAll(p => p.Value <= Time.time);
			}
			foreach (Object o in due) DestroyNow(o);
		}

		internal static void DestroyNow(Object obj)
		{
			if (ReferenceEquals(obj, null) || obj.destroyed) return;
			if (obj is GameObject go)
			{
				foreach (Transform child in go.transform.Children()) DestroyNow(child.gameObject);
				bool active = go.activeInHierarchy;
				foreach (Component c in go.Components()) if (!(c is Transform)) DestroyComponent(c, active);
				go.transform.Attach(null);
				go.destroyed = true;
				go.transform.destroyed = true;
				lock (gate) objects.Remove(go);
			}
			else if (obj is Transform t)
			{
				DestroyNow(t.gameObject);
			}
			else if (obj is Component c)
			{
				DestroyComponent(c, c.owner != null && c.owner.activeInHierarchy);
			}
			else
			{
				obj.destroyed = true;
			}
		}

		static void DestroyComponent(Component c, bool active)
		{
			if (c is MonoBehaviour mb)
			{
				if (active) Sleep(mb);
				StopCoroutines(mb);
				CancelInvoke(mb, null);
				if (mb.awoken) Call(mb, "OnDestroy", null);
			}
			c.destroyed = true;
			if (c.owner != null) lock (c.owner.components) c.owner.components.Remove(c);
		}

		/// <summary>Instantiate: clones the hierarchy and the components' serialized fields, references
		/// into the original hierarchy pointing into the clone.</summary>
		internal static Object Clone(Object original, Transform parent)
		{
			if (ReferenceEquals(original, null) || original.destroyed) throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject source = original is GameObject g ? g : ((Component)original).gameObject;
			Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			List<KeyValuePair<Component, Component>> pairs = new List<KeyValuePair<Component, Component>>();
			GameObject clone = CloneTree(source, map, pairs);
			clone.name = source.name + "(Clone)";
			foreach (KeyValuePair<Component, Component> p in pairs) Serialization.CopyFields(p.Key, p.Value, map);
			clone.transform.Attach(parent);
			clone.activeSelfField = source.activeSelf;
			if (clone.activeInHierarchy) ActiveChanged(clone, true);
			return original is GameObject ? clone : (Object)map[original];
		}

		static GameObject CloneTree(GameObject source, Dictionary<object, object> map, List<KeyValuePair<Component, Component>> pairs)
		{
			GameObject copy = new GameObject(source.name);
			copy.activeSelfField = false;
			copy.tag = source.tag;
			copy.layer = source.layer;
			map[source] = copy;
			foreach (Component c in source.Components())
			{
				Component d = c is Transform ? copy.transform : CreateComponent(c.GetType(), copy);
				if (c is Behaviour b) ((Behaviour)d).enabled = b.enabled;
				map[c] = d;
				pairs.Add(new KeyValuePair<Component, Component>(c, d));
			}
			foreach (Transform child in source.transform.Children())
			{
				GameObject cc = CloneTree(child.gameObject, map, pairs);
				cc.activeSelfField = child.gameObject.activeSelf;
				cc.transform.Attach(copy.transform);
			}
			return copy;
		}

		/// <summary>Builds an object holding a component of that type as a scene would: each empty
		/// serialized field of a GameObject, component, Sprite or AudioClip type gets a child object
		/// named after the field (with that component; a game's own behaviour there is filled the same
		/// way, one level deep) or a blank asset of that name; an empty string, list, array or
		/// serializable object becomes an empty one, as Unity's serializer leaves them. The object
		/// then wakes.</summary>
		public static Component Build(Type type, Transform parent = null) { return Build(parent, true, type); }

		/// <summary>Builds as above an object holding these components, the first one returned; each
		/// game behaviour among them is filled. Unless asked to wake, the object stays inactive until
		/// SetActive(true), so that its fields can be set before its Awake.</summary>
		public static Component Build(Transform parent, bool wake, params Type[] types)
		{
			GameObject go = new GameObject(types[0].Name);
			go.activeSelfField = false;
			go.transform.Attach(parent);
			Component c = Add(go, types[0], true);
			foreach (Type type in types.Skip(1)) Add(go, type);
			if (wake) go.SetActive(true);
			return c;
		}

		/// <summary>Adds a component as a scene holds it: a game behaviour (or, when asked, any
		/// component) gets its empty serialized fields filled as Build fills them.</summary>
		public static Component Add(GameObject go, Type type, bool fill = false)
		{
			Component added = go.AddComponent(type);
			if (fill || type.Namespace == null || !type.Namespace.StartsWith("UnityEngine")) Fill(added, 0);
			return added;
		}

		public static T Build<T>(Transform parent = null) where T : Component { return (T)Build(typeof(T), parent); }

		static void Fill(Component c, int depth)
		{
			foreach (FieldInfo f in Serialization.Fields(c.GetType(), typeof(MonoBehaviour)))
			{
				object current = f.GetValue(c);
				if (current != null && !(current is Object o && o.destroyed)) continue;
				Type t = f.FieldType;
				object value = null;
				if (t == typeof(GameObject)) value = Child(c, f.Name).gameObject;
				else if (t == typeof(Transform) || t == typeof(RectTransform)) value = Child(c, f.Name);
				else if (typeof(Component).IsAssignableFrom(t))
				{
					Type make = t.IsAbstract ? (t.IsAssignableFrom(typeof(UI.Image)) ? typeof(UI.Image) : t.IsAssignableFrom(typeof(UI.Button)) ? typeof(UI.Button) : null) : t;
					bool game = make != null && typeof(MonoBehaviour).IsAssignableFrom(make) && (make.Namespace == null || !make.Namespace.StartsWith("UnityEngine"));
					if (make == null || (game && depth > 0)) continue;
					Component made = Child(c, f.Name).gameObject.AddComponent(make);
					if (game) Fill(made, depth + 1);
					value = made;
				}
				else if (t == typeof(Sprite))
				{
					Texture2D tex = new Texture2D(4, 4) { name = f.Name };
					value = Sprite.Create(tex, new Rect(0, 0, 4, 4), new Vector2(0.5f, 0.5f), 100f);
				}
				else if (t == typeof(AudioClip)) value = AudioClip.Create(f.Name, 4410, 1, 44100, false);
				else if (typeof(ScriptableObject).IsAssignableFrom(t) && !t.IsAbstract) value = ScriptableObject.CreateInstance(t);
				else if (t == typeof(string)) value = string.Empty;
				else if (t.IsArray) value = Array.CreateInstance(t.GetElementType(), 0);
				else if (!typeof(Object).IsAssignableFrom(t)) value = Serialization.Create(t);
				if (value != null) f.SetValue(c, value);
			}
		}

		static Transform Child(Component c, string name)
		{
			GameObject child = new GameObject(name);
			child.transform.Attach(c.transform);
			return child.transform;
		}
	}
}
