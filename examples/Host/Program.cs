// The start of the game on the stand-ins: loads the database from a JSON file, builds the objects
// the game's scenes hold (FirebaseManager with its stores, EditorContext and PlayMakerFSM, the sound
// player and a main camera), starts them, then reads typed lines from standard input (see README.md).
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using Firebase.Database;
using HutongGames.PlayMaker;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Turns each typed line into an action on the running objects. Run picks a command by its first
/// word, Resolve and SetPath reach objects and members through dotted paths by reflection, Value
/// turns words into typed arguments, and Report prints what recorders, FSMs and audio sources did
/// since the last line.
/// </summary>
public static class Program
{
	/// <summary>
	/// FindType searches these in this order and takes the first match, so a game class hides a
	/// class of the same name in the other two assemblies.
	/// </summary>
	static readonly Assembly game = typeof(FirebaseManager).Assembly;
	static readonly Assembly[] assemblies = { game, typeof(GameObject).Assembly, typeof(Program).Assembly };
	/// <summary>
	/// DeclaredOnly returns only the members a type declares itself, so FindMember and Methods walk
	/// the BaseType chain by hand; that is how private members of base classes are found.
	/// </summary>
	const BindingFlags All = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
	/// <summary>
	/// The PlayMakerFSM on the FirebaseManager object; RunAction enters its states and reads its
	/// events.
	/// </summary>
	static PlayMakerFSM fsm;
	/// <summary>
	/// The component made by the last screen or build command: the root of most paths, and null
	/// until one of those runs, so SetPath with a path that has no dot is refused before then.
	/// </summary>
	static Component screen;
	/// <summary>Objects that build made, waiting for the next frame or wait to start them.</summary>
	static readonly List<GameObject> waiting = new List<GameObject>();
	/// <summary>
	/// Keyed by the name given to the prefab command; Resolve tries these after scene objects when
	/// a path's first step names nothing on the root.
	/// </summary>
	static readonly Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();
	/// <summary>What the recorders received, not printed yet, and how often each recorder answered.</summary>
	static readonly ConcurrentQueue<KeyValuePair<string, object[]>> received = new ConcurrentQueue<KeyValuePair<string, object[]>>();
	/// <summary>
	/// Recorder id to number of calls; Call waits until every id its own recorders got appears here
	/// as a key.
	/// </summary>
	static readonly ConcurrentDictionary<int, int> answered = new ConcurrentDictionary<int, int>();
	/// <summary>
	/// Arguments of the most recent recorder call; the word $ in Value picks from these.
	/// </summary>
	static object[] lastAnswer;
	/// <summary>
	/// Source of recorder ids, raised with Interlocked so each recorder gets its own id, starting
	/// at 1.
	/// </summary>
	static int recorders;
	/// <summary>How many events each FSM and how many sounds each AudioSource had when last printed.</summary>
	static readonly Dictionary<object, int> seen = new Dictionary<object, int>();

	/// <summary>
	/// Returns 2 when no readable database path is given, else 0 once standard input ends.
	/// </summary>
	public static int Main(string[] args)
	{
		if (args.Length < 1 || !File.Exists(args[0]))
		{
			Console.Error.WriteLine("usage: Host <database.json>");
			return 2;
		}
		FirebaseDatabase.DefaultInstance.LoadJson(File.ReadAllText(args[0]));

		// Camera tagged MainCamera so lookups of the main camera by tag find this object.
		GameObject camera = new GameObject("Main Camera", typeof(Camera), typeof(InputManager), typeof(PanCamera)); // as the home scene's camera
		camera.tag = "MainCamera";
		GameObject manager = new GameObject("FirebaseManager", typeof(FirebaseManager), typeof(GameDataStore),
			typeof(CellBaseStore), typeof(CellPaletteStore), typeof(EditorContext), typeof(PlayMakerFSM));
		fsm = manager.GetComponent<PlayMakerFSM>();
		new GameObject("AudioManager", typeof(AudioManager));
		SettingMgr settings = SettingMgr.Instance; // starts following the game's settings
		// One frame starts the objects made above; Report(false) then prints recorded answers and
		// sounds but only marks the FSMs' startup events as seen, so they are never printed.
		Engine.Frame();
		Report(false);

		string line;
		while ((line = Console.In.ReadLine()) != null)
		{
			line = line.Trim();
			// Blank lines and lines starting with # are skipped without echo; every other line is
			// echoed after "> " so each block of output follows its command.
			if (line.Length == 0 || line.StartsWith("#")) continue;
			Console.WriteLine("> " + line);
			// A failing line prints one error and the loop goes on. Reflection calls wrap what
			// they throw in TargetInvocationException, so the loop below unwraps to the innermost
			// message.
			try
			{
				Run(line);
			}
			catch (Exception ex)
			{
				while (ex is TargetInvocationException && ex.InnerException != null) ex = ex.InnerException;
				Console.WriteLine("error: " + ex.Message);
			}
		}
		return 0;
	}

	/// <summary>
	/// words[0] is the command and rest everything after the first space; w is rest split by Words.
	/// Commands that return skip Report(true), so only those that break print FSM events. For
	/// example build Foo+Bar x={a b} gives w = ["Foo+Bar", "x={a b}"].
	/// </summary>
	static void Run(string line)
	{
		string[] words = line.Split(' ', 2);
		string rest = words.Length > 1 ? words[1].Trim() : string.Empty;
		string[] w = Words(rest);
		switch (words[0])
		{
			case "db":
				Console.WriteLine(FirebaseDatabase.DefaultInstance.GetJson(rest));
				return;
			case "show":
				Console.WriteLine(rest + ": " + Describe(Resolve(rest, screen)));
				return;
			case "frame":
				// Objects left waiting by build are activated first, so they wake in the frames
				// run here.
				StartWaiting();
				Engine.Frames(rest.Length == 0 ? 1 : int.Parse(rest));
				Console.WriteLine("frame " + Time.frameCount);
				break;
			case "wait":
				StartWaiting();
				Engine.Frame();
				// RunUntil reports whether Settled became true; false adds the timed-out note.
				bool quiet = Engine.RunUntil(Settled, 10);
				Console.WriteLine("frame " + Time.frameCount + (quiet ? string.Empty : " (timed out waiting)"));
				break;
			// Both commands build and make the result the new screen, and both apply the
			// assignments before the object wakes; build leaves it for the next frame or wait,
			// while screen activates it and runs one frame now.
			case "screen":
			case "build":
				Component built = Build(w[0]);
				screen = built;
				foreach (string assignment in w.Skip(1)) Assign(built, assignment);
				if (words[0] == "build")
				{
					waiting.Add(built.gameObject);
					Console.WriteLine("built " + built.GetType().Name);
					return;
				}
				built.gameObject.SetActive(true);
				Engine.Frame();
				Console.WriteLine("screen " + built.GetType().Name);
				break;
			case "click":
				Click(Resolve(rest, screen));
				Engine.Frame();
				Console.WriteLine("clicked " + rest);
				break;
			case "type":
				// First word is the path to the field, the remainder the text; a path reaching a
				// GameObject is replaced by its InputField.
				string[] typed = rest.Split(' ', 2);
				object field = Resolve(typed[0], screen);
				((InputField)(field is GameObject go ? go.GetComponent<InputField>() : field)).Type(typed.Length > 1 ? typed[1] : string.Empty);
				Engine.Frame();
				Console.WriteLine("typed into " + typed[0]);
				break;
			case "set":
				SetPath(screen, w[0], w.Length > 1 ? w[1] : string.Empty);
				Console.WriteLine("set " + w[0]);
				return;
			case "wire":
				Wire(w);
				return;
			case "call":
				Call(w);
				break;
			case "prefab":
				// prefab Name Class[+Component...] assignments: the built object is stored under
				// Name both for paths and with Resources, so code that loads by that name gets it.
				Component cell = Build(w[1]);
				cell.gameObject.name = w[0];
				foreach (string assignment in w.Skip(2)) Assign(cell, assignment);
				Engine.MakePrefab(cell.gameObject).SetActive(true);
				prefabs[w[0]] = cell.gameObject;
				Resources.Register(w[0], cell.gameObject);
				Console.WriteLine("prefab " + rest);
				return;
			case "object":
				MakeObject(w);
				Engine.Frame();
				Console.WriteLine("object " + w[0]);
				break;
			case "key":
				// Key names are parsed ignoring case; the key is held for exactly one frame and
				// then released.
				KeyCode key = (KeyCode)Enum.Parse(typeof(KeyCode), rest, true);
				Input.SetKey(key, true);
				Engine.Frame();
				Input.SetKey(key, false);
				Console.WriteLine("key " + key);
				break;
			case "input":
				PlayInput(w);
				break;
			case "pointer":
				// pointer down|up path: the event carries the current mouse position and goes
				// straight to the handlers on that object's own components, not to its children.
				GameObject pressed = AsObject(Resolve(w[1], screen)) ?? throw new ArgumentException(w[1] + " is no object");
				UnityEngine.EventSystems.PointerEventData pointer = new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current) { position = Input.mousePosition, pointerPress = pressed };
				if (w[0] == "down") foreach (UnityEngine.EventSystems.IPointerDownHandler h in pressed.GetComponents<UnityEngine.EventSystems.IPointerDownHandler>()) h.OnPointerDown(pointer);
				else foreach (UnityEngine.EventSystems.IPointerUpHandler h in pressed.GetComponents<UnityEngine.EventSystems.IPointerUpHandler>()) h.OnPointerUp(pointer);
				Engine.Frame();
				Console.WriteLine("pointer " + w[0] + " on " + pressed.name);
				break;
			case "message":
				GameObject receiver = AsObject(Resolve(w[0], screen)) ?? throw new ArgumentException(w[0] + " is no object");
				// The argument word is read as the parameter type of the first one-parameter
				// method with that name on the receiver's behaviours; with no such method or no
				// third word, null is sent.
				MethodInfo handler = receiver.GetComponents<MonoBehaviour>().SelectMany(b => Methods(b.GetType(), false)).FirstOrDefault(m => m.Name == w[1] && m.GetParameters().Length == 1);
				receiver.SendMessage(w[1], w.Length > 2 && handler != null ? Value(w[2], handler.GetParameters()[0].ParameterType, screen) : null);
				Engine.Frame();
				Console.WriteLine("sent " + w[1] + " to " + receiver.name);
				break;
			case "storage":
				// storage path W H: stores the PNG encoding of a new texture of that size at the
				// path.
				Firebase.Storage.FirebaseStorage.DefaultInstance.PutBytes(w[0], new Texture2D(int.Parse(w[1]), int.Parse(w[2])).EncodeToPNG());
				Console.WriteLine("stored a blank " + w[1] + " x " + w[2] + " PNG at " + w[0]);
				return;
			default:
				RunAction(words[0], rest);
				Report(false);
				return;
		}
		Report(true);
	}

	/// <summary>input mouse X Y [down|up], input touch x,y,dx,dy ..., input screen W H.</summary>
	static void PlayInput(string[] w)
	{
		// Only words that parse as invariant-culture floats are kept, so mouse 100 200 down gives
		// n = [100, 200] with the button word dropped.
		float[] n = w.Skip(1).Where(x => float.TryParse(x, NumberStyles.Float, CultureInfo.InvariantCulture, out float _)).Select(x => float.Parse(x, CultureInfo.InvariantCulture)).ToArray();
		switch (w[0])
		{
			case "screen":
				Screen.width = (int)n[0];
				Screen.height = (int)n[1];
				Console.WriteLine("screen " + Screen.width + " x " + Screen.height);
				return;
			case "mouse":
				Input.mousePosition = new Vector3(n[0], n[1], 0);
				// The button state changes only when a fourth word is given; otherwise the earlier
				// state stays.
				if (w.Length > 3) Input.SetMouseButton(0, w[3] == "down");
				Engine.Frame();
				Console.WriteLine("mouse at " + n[0] + "," + n[1] + (Input.GetMouseButton(0) ? ", pressed" : string.Empty));
				return;
			case "touch":
				Input.SetTouches(w.Skip(1).Select((t, i) =>
				{
					// Each word is x,y,dx,dy: 10,20,0,5 gives position (10,20), delta (0,5) and
					// phase Moved, while a zero delta gives Stationary. The fingerId is the word's
					// index. A word with only x,y leaves an empty delta, which does not parse.
					Vector2 position = (Vector2)Value(string.Join(",", t.Split(',').Take(2)), typeof(Vector2), null), delta = (Vector2)Value(string.Join(",", t.Split(',').Skip(2)), typeof(Vector2), null);
					return new Touch { fingerId = i, position = position, deltaPosition = delta, phase = delta == Vector2.zero ? TouchPhase.Stationary : TouchPhase.Moved };
				}).ToArray());
				Engine.Frame();
				// The touches last one frame and are then cleared.
				Input.SetTouches();
				Console.WriteLine("touched with " + (w.Length - 1) + " fingers");
				return;
			default:
				throw new ArgumentException("input mouse, touch or screen");
		}
	}

	/// <summary>The words of a line: split at spaces, but not inside {json} or quotes.</summary>
	static string[] Words(string text)
	{
		List<string> words = new List<string>();
		System.Text.StringBuilder word = new System.Text.StringBuilder();
		int depth = 0;
		bool quoted = false;
		foreach (char c in text)
		{
			if (c == '"') quoted = !quoted;
			else if (!quoted && c == '{') depth++;
			else if (!quoted && c == '}') depth--;
			if (c == ' ' && depth == 0 && !quoted)
			{
				if (word.Length > 0) words.Add(word.ToString());
				word.Clear();
			}
			else word.Append(c);
		}
		if (word.Length > 0) words.Add(word.ToString());
		return words.ToArray();
	}

	/// <summary>The game's class of that name, or else the stand-ins' (Unity's components) or the Host's.</summary>
	static Type FindType(string name, Type baseType = null)
	{
		// Matches short or full name; with a base type given, abstract types are passed over.
		// Every call scans all types of the three assemblies.
		return assemblies.SelectMany(a => a.GetTypes()).FirstOrDefault(t => (t.Name == name || t.FullName == name) && (baseType == null || baseType.IsAssignableFrom(t) && !t.IsAbstract));
	}

	static Type Find(string name, Type baseType)
	{
		return FindType(name, baseType) ?? throw new ArgumentException("no " + baseType.Name + " named " + name);
	}

	/// <summary>A class named in a path: the steps after it are its static members.</summary>
	sealed class Static
	{
		public readonly Type Type;
		public Static(Type type) { Type = type; }
		public override string ToString() { return "class " + Type.Name; }
	}

	/// <summary>Builds an object holding Class[+Component...] as a scene would, asleep until started.</summary>
	static Component Build(string spec)
	{
		return Engine.Build(null, false, spec.Split('+').Select(n => Find(n, typeof(Component))).ToArray());
	}

	static void StartWaiting()
	{
		// The bool test skips objects destroyed since build; clearing the list means each object
		// is activated once.
		foreach (GameObject go in waiting) if (go) go.SetActive(true);
		waiting.Clear();
	}

	/// <summary>What a dotted path reaches from root: its first step a field or property of root, else a
	/// scene object of that name, else a prefab made here, else a class; each later step a field or
	/// property, a number (an element, or a child), a component's class name, or a child's name.</summary>
	static object Resolve(string path, object root)
	{
		string[] steps = path.Split('.');
		object value;
		if (root == null || !TryMember(root, steps[0], out value))
		{
			value = (object)SceneObject(steps[0], root) ?? (prefabs.TryGetValue(steps[0], out GameObject prefab) ? prefab : null);
			if (value == null)
			{
				Type type = FindType(steps[0]);
				value = type != null ? new Static(type) : throw new ArgumentException("nothing named " + steps[0]);
			}
		}
		foreach (string step in steps.Skip(1)) value = Step(value, step, path);
		return value;
	}

	/// <summary>
	/// Children under root are searched first, inactive ones too; after that all objects,
	/// preferring one that is active in the hierarchy.
	/// </summary>
	static GameObject SceneObject(string name, object root)
	{
		GameObject under = AsObject(root);
		Transform inside = under == null ? null : under.GetComponentsInChildren<Transform>(true).FirstOrDefault(t => t.name == name);
		if (inside != null) return inside.gameObject;
		List<GameObject> all = Engine.Objects();
		return all.FirstOrDefault(g => g.name == name && g.activeInHierarchy) ?? all.FirstOrDefault(g => g.name == name);
	}

	/// <summary>
	/// Tried in order: member, number (list element before child), component whose class or base
	/// class has the step's name, then child by name. A null value between steps throws with the
	/// whole path.
	/// </summary>
	static object Step(object value, string step, string path)
	{
		if (value == null) throw new ArgumentException(path + ": nothing holds " + step);
		if (TryMember(value, step, out object member)) return member;
		GameObject holder = AsObject(value);
		if (int.TryParse(step, out int index))
		{
			if (value is IList list) return list[index];
			if (holder != null) return holder.transform.GetChild(index).gameObject;
		}
		if (holder != null)
		{
			Component c = holder.GetComponents<Component>().FirstOrDefault(x => Kinds(x.GetType()).Contains(step));
			if (c != null) return c;
			Transform child = holder.transform.Find(step);
			if (child != null) return child.gameObject;
		}
		throw new ArgumentException("no " + step + " in " + path);
	}

	/// <summary>
	/// For a class Derived : Base this yields Derived, Base and so on up to Object, so a step may
	/// name any base class of a component.
	/// </summary>
	static IEnumerable<string> Kinds(Type t) { for (; t != null; t = t.BaseType) yield return t.Name; }

	static GameObject AsObject(object value) { return value is GameObject go ? go : value is Component c ? c.gameObject : null; }

	/// <summary>A field or property (private too) of the object, or of a class's static members; on a
	/// GameObject, else of its components.</summary>
	static MemberInfo FindMember(object owner, string name)
	{
		bool isStatic = owner is Static;
		for (Type t = isStatic ? ((Static)owner).Type : owner.GetType(); t != null; t = t.BaseType)
		{
			BindingFlags flags = All | BindingFlags.Static | (isStatic ? 0 : BindingFlags.Instance);
			MemberInfo m = (MemberInfo)t.GetField(name, flags) ?? t.GetProperties(flags).FirstOrDefault(p => p.Name == name && p.GetIndexParameters().Length == 0);
			if (m != null) return m;
		}
		return null;
	}

	/// <summary>
	/// Sends a lookup on a GameObject to its first component that has the member, when the
	/// GameObject itself lacks it; otherwise the owner is returned unchanged.
	/// </summary>
	static object Owner(object owner, string name)
	{
		if (owner is GameObject go && FindMember(go, name) == null)
			return go.GetComponents<Component>().FirstOrDefault(c => FindMember(c, name) != null) ?? owner;
		return owner;
	}

	/// <summary>
	/// True whenever the member exists, even if its value is null, so a null field stops Resolve
	/// from trying scene objects and the next step throws.
	/// </summary>
	static bool TryMember(object owner, string name, out object value)
	{
		owner = Owner(owner, name);
		MemberInfo m = FindMember(owner, name);
		object instance = owner is Static ? null : owner;
		value = m is FieldInfo f ? f.GetValue(instance) : m is PropertyInfo p ? p.GetValue(instance) : null;
		return m != null;
	}

	/// <summary>Sets what a path reaches from root (a field, a property or an element) to the word's value.</summary>
	static void SetPath(object root, string path, string word)
	{
		if (root == null && !path.Contains('.')) throw new ArgumentException("no screen: use screen ClassName first");
		int dot = path.LastIndexOf('.');
		string last = path.Substring(dot + 1);
		object owner = Owner(dot < 0 ? root : Resolve(path.Substring(0, dot), root), last);
		if (owner is IList list && int.TryParse(last, out int index))
		{
			Type element = list.GetType().IsArray ? list.GetType().GetElementType() : list.GetType().GetGenericArguments()[0];
			list[index] = Value(word, element, root);
			return;
		}
		MemberInfo m = FindMember(owner, last) ?? throw new ArgumentException("no field or property " + path);
		object instance = owner is Static ? null : owner;
		if (m is FieldInfo f) f.SetValue(instance, Value(word, f.FieldType, root));
		else ((PropertyInfo)m).SetValue(instance, Value(word, ((PropertyInfo)m).PropertyType, root));
	}

	/// <summary>path=value sets what the path reaches from root; path.event=Method wires that event to
	/// root's method, as the scene's inspector does (copies keep it).</summary>
	static void Assign(object root, string assignment)
	{
		string[] sides = assignment.Split('=', 2);
		if (sides.Length < 2) throw new ArgumentException("expected path=value: " + assignment);
		object target = null;
		try { target = Resolve(sides[0], root); } catch (ArgumentException) { }
		if (target is UnityEngine.Events.UnityEventBase e) e.AddPersistentListener(Listener(root, sides[1]), sides[1]);
		else SetPath(root, sides[0], sides[1]);
	}

	/// <summary>The behaviour holding that method: the object's own, or one on its GameObject.</summary>
	static UnityEngine.Object Listener(object owner, string method)
	{
		GameObject go = AsObject(owner) ?? throw new ArgumentException("no object holds " + method);
		return go.GetComponents<Component>().OrderBy(c => ReferenceEquals(c, owner) ? 0 : 1).FirstOrDefault(c => Methods(c.GetType(), false).Any(m => m.Name == method))
			?? throw new ArgumentException("no method " + method + " on " + go.name);
	}

	/// <summary>
	/// With isStatic false both static and instance methods are yielded, base types' included, so
	/// one name can appear at several levels.
	/// </summary>
	static IEnumerable<MethodInfo> Methods(Type type, bool isStatic)
	{
		for (Type t = type; t != null; t = t.BaseType)
			foreach (MethodInfo m in t.GetMethods(All | BindingFlags.Static | (isStatic ? 0 : BindingFlags.Instance))) yield return m;
	}

	/// <summary>A word as a value of that type (see README.md).</summary>
	static object Value(string word, Type type, object root)
	{
		if (word == "null") return null;
		// The first recorded argument that fits the type, else the first argument, else null when
		// no recorder has been called.
		if (word == "$") return lastAnswer == null ? null : lastAnswer.FirstOrDefault(a => type.IsInstanceOfType(a)) ?? lastAnswer.FirstOrDefault();
		type = Nullable.GetUnderlyingType(type) ?? type;
		int brace = word.IndexOf('{');
		// Only when the class before the brace fits the wanted type; the object is then built from
		// the JSON and its empty delegates get recorders labelled with the class name.
		if (brace > 0 && word.EndsWith("}") && FindType(word.Substring(0, brace)) is Type made && type.IsAssignableFrom(made))
			return Recorders(JsonConvert.DeserializeObject(word.Substring(brace), made), made.Name);
		if (type == typeof(string)) return word;
		if (type == typeof(object))
		{
			// For an object parameter a word is a path when it resolves, and otherwise stays a
			// plain string.
			try { return Resolve(word, root); } catch (ArgumentException) { return word; }
		}
		if (type.IsEnum) return Enum.Parse(type, word, true);
		if (type == typeof(Collision)) return new Collision((GameObject)ObjectValue(word, typeof(GameObject), root));
		if (typeof(Delegate).IsAssignableFrom(type)) return Recorder(type, word);
		float[] n = type.Namespace == "UnityEngine" && type.IsValueType ? word.Split(',').Select(x => float.Parse(x, CultureInfo.InvariantCulture)).ToArray() : null;
		if (type == typeof(Color32) || type == typeof(Color))
		{
			Color32 c = new Color32((byte)n[0], (byte)n[1], (byte)n[2], (byte)(n.Length > 3 ? n[3] : 255));
			return type == typeof(Color) ? (object)(Color)c : c;
		}
		if (type == typeof(Vector2)) return new Vector2(n[0], n[1]);
		if (type == typeof(Vector3)) return new Vector3(n[0], n[1], n.Length > 2 ? n[2] : 0);
		if (typeof(UnityEngine.Object).IsAssignableFrom(type)) return ObjectValue(word, type, root);
		if (type.IsArray || type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
		{
			Type element = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
			// Elements are split at commas, so one element cannot hold a comma; an empty word
			// gives an empty list.
			object[] items = word.Length == 0 ? new object[0] : word.Split(',').Select(x => Value(x, element, root)).ToArray();
			IList list = type.IsArray ? (IList)Array.CreateInstance(element, items.Length) : (IList)Activator.CreateInstance(type);
			for (int i = 0; i < items.Length; i++) if (type.IsArray) list[i] = items[i]; else list.Add(items[i]);
			return list;
		}
		if (type.IsPrimitive || type == typeof(decimal)) return Convert.ChangeType(word, type, CultureInfo.InvariantCulture);
		System.ComponentModel.TypeConverter converter = System.ComponentModel.TypeDescriptor.GetConverter(type);
		if (converter.CanConvertFrom(typeof(string))) return converter.ConvertFromInvariantString(word);
		throw new ArgumentException("can't read " + word + " as " + type.Name);
	}

	/// <summary>A path to an object (its component of that type), or Class[+Component...]: a prefab
	/// holding that behaviour, as a scene's prefab reference is.</summary>
	static object ObjectValue(string word, Type type, object root)
	{
		object found = null;
		if (!word.Contains('+')) try { found = Resolve(word, root); } catch (ArgumentException) { }
		if (found == null || found is Static)
		{
			Component prefab = Build(word);
			Engine.MakePrefab(prefab.gameObject).SetActive(true);
			found = prefab;
		}
		if (type.IsInstanceOfType(found)) return found;
		GameObject go = AsObject(found) ?? throw new ArgumentException(word + " is no object");
		if (type == typeof(GameObject)) return go;
		return (object)go.GetComponent(type) ?? throw new ArgumentException(word + " holds no " + type.Name);
	}

	/// <summary>Gives each empty delegate field of the object (and each empty delegate in a dictionary
	/// field) a recorder.</summary>
	static object Recorders(object made, string label)
	{
		foreach (FieldInfo f in made.GetType().GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance))
		{
			object v = f.GetValue(made);
			if (v == null && typeof(Delegate).IsAssignableFrom(f.FieldType)) f.SetValue(made, Recorder(f.FieldType, label + "." + f.Name));
			if (v is IDictionary d && f.FieldType.IsGenericType && typeof(Delegate).IsAssignableFrom(f.FieldType.GetGenericArguments()[1]))
				foreach (object key in d.Keys.Cast<object>().ToList()) if (d[key] == null) d[key] = Recorder(f.FieldType.GetGenericArguments()[1], label + "." + f.Name + "." + key);
		}
		return made;
	}

	/// <summary>A delegate that records what it receives (printed after the line) and returns a default.</summary>
	static Delegate Recorder(Type type, string label, List<int> ids = null)
	{
		int id = System.Threading.Interlocked.Increment(ref recorders);
		if (ids != null) ids.Add(id);
		MethodInfo invoke = type.GetMethod("Invoke");
		ParameterExpression[] ps = invoke.GetParameters().Select(q => Expression.Parameter(q.ParameterType, q.Name)).ToArray();
		Expression body = Expression.Call(typeof(Program).GetMethod(nameof(Record), BindingFlags.NonPublic | BindingFlags.Static), Expression.Constant(id), Expression.Constant(label),
			Expression.NewArrayInit(typeof(object), ps.Select(q => Expression.Convert(q, typeof(object)))));
		if (invoke.ReturnType != typeof(void)) body = Expression.Block(body, Expression.Default(invoke.ReturnType));
		return Expression.Lambda(type, body, ps).Compile();
	}

	/// <summary>
	/// Counts the call for its id, keeps the arguments for $ and queues them for the next Report.
	/// </summary>
	static void Record(int id, string label, object[] args)
	{
		answered.AddOrUpdate(id, 1, (k, n) => n + 1);
		lastAnswer = args;
		received.Enqueue(new KeyValuePair<string, object[]>(label, args));
	}

	/// <summary>Prints the answers recorded, and the FSMs' events and the sounds played since last time.</summary>
	static void Report(bool events)
	{
		while (received.TryDequeue(out KeyValuePair<string, object[]> answer)) Console.WriteLine("callback " + answer.Key + " " + Json(answer.Value));
		foreach (PlayMakerFSM f in PlayMakerFSM.FsmList)
		{
			List<string> sent = f.Fsm.Events();
			int before = seen.TryGetValue(f, out int n) ? n : 0;
			if (events && sent.Count > before) Console.WriteLine("events on " + f.name + ": " + string.Join(", ", sent.Skip(before)));
			seen[f] = sent.Count;
		}
		foreach (AudioSource source in Engine.Objects().SelectMany(g => g.GetComponents<AudioSource>()))
		{
			List<string> played = source.Played();
			int before = seen.TryGetValue(source, out int n) ? n : 0;
			if (played.Count > before) Console.WriteLine("sounds on " + source.name + ": " + string.Join(", ", played.Skip(before)));
			seen[source] = played.Count;
		}
	}

	/// <summary>object [path/]Name[#Tag] Component... field=value ...: makes the object under what
	/// the path reaches (or takes the one of that name), adds the components (a game behaviour's
	/// parts filled as a scene's are) and sets the fields, then lets it wake.</summary>
	static void MakeObject(string[] w)
	{
		string spec = w[0], tag = null;
		int hash = spec.IndexOf('#');
		if (hash >= 0) { tag = spec.Substring(hash + 1); spec = spec.Substring(0, hash); }
		int slash = spec.LastIndexOf('/');
		GameObject parent = slash < 0 ? null : AsObject(Resolve(spec.Substring(0, slash).Replace('/', '.'), screen)) ?? throw new ArgumentException("no object " + spec.Substring(0, slash));
		string name = spec.Substring(slash + 1);
		GameObject go = parent != null ? parent.transform.Find(name)?.gameObject : Engine.Objects().FirstOrDefault(g => g.name == name);
		bool made = go == null;
		if (made)
		{
			go = new GameObject(name);
			go.SetActive(false);
			if (parent != null) go.transform.SetParent(parent.transform, false);
		}
		if (tag != null) go.tag = tag;
		foreach (string word in w.Skip(1).Where(x => !x.Contains('='))) Engine.Add(go, Find(word, typeof(Component)));
		foreach (string assignment in w.Skip(1).Where(x => x.Contains('='))) Assign(go, assignment);
		if (made) go.SetActive(true);
	}

	/// <summary>
	/// wire eventPath [path.]Method [argument]: without a dot the method is looked up on the
	/// screen; a third word is passed to the listener as its argument string.
	/// </summary>
	static void Wire(string[] w)
	{
		UnityEngine.Events.UnityEventBase e = Resolve(w[0], screen) as UnityEngine.Events.UnityEventBase ?? throw new ArgumentException(w[0] + " is no event");
		int dot = w[1].LastIndexOf('.');
		string method = w[1].Substring(dot + 1);
		UnityEngine.Object listener = Listener(dot < 0 ? screen : Resolve(w[1].Substring(0, dot), screen), method);
		if (w.Length > 2) e.AddPersistentListener(listener, method, w[2]);
		else e.AddPersistentListener(listener, method);
		Console.WriteLine("wired " + w[0] + " to " + listener.GetType().Name + "." + method + (w.Length > 2 ? " " + w[2] : string.Empty));
	}

	static void Click(object target)
	{
		// A GameObject is clicked through its Button, or through its Toggle when it has no Button.
		if (target is GameObject go) target = (object)go.GetComponent<Button>() ?? go.GetComponent<Toggle>();
		if (target is Button button) button.Click();
		else if (target is Toggle toggle) toggle.Click();
		else throw new ArgumentException("not a button or toggle");
	}

	/// <summary>
	/// The order of cases matters: the UI classes come before Component, and string before
	/// IEnumerable so text is not listed character by character. A GameObject holding a Text is
	/// shown as that text.
	/// </summary>
	static string Describe(object value)
	{
		switch (value)
		{
			case null: return "None";
			case GameObject go: return go.GetComponent<Text>() != null ? Describe(go.GetComponent<Text>()) : go.activeSelf ? "active" : "inactive";
			case Text text: return "\"" + text.text + "\"" + (text.gameObject.activeInHierarchy ? string.Empty : " (hidden)");
			case InputField input: return "\"" + input.text + "\"";
			case Button button: return "button, " + (button.interactable ? "interactable" : "not interactable") + (button.gameObject.activeInHierarchy ? string.Empty : " (hidden)");
			case Toggle toggle: return "toggle, " + (toggle.isOn ? "on" : "off");
			case Image image: return "image " + (image.sprite == null ? "without sprite" : image.sprite.name) + ", " + image.color + (image.enabled ? string.Empty : ", disabled");
			case Component c: return c.GetType().Name + " on " + c.name + (c.gameObject.activeInHierarchy ? string.Empty : " (inactive)");
			case Delegate d: return "callback " + d.GetType().Name;
			case Sprite sprite: return Pixels(sprite.texture, sprite.rect, sprite.name);
			case Texture2D texture: return Pixels(texture, new Rect(0, 0, texture.width, texture.height), texture.name);
			case string s: return s;
			case IEnumerable items: return "[" + string.Join(", ", items.Cast<object>().Select(x => x is GameObject g ? g.name : Describe(x))) + "]";
			default: return Convert.ToString(value, CultureInfo.InvariantCulture);
		}
	}

	/// <summary>The size, then each pixel's colour (RRGGBBAA), a row a line from the top.</summary>
	static string Pixels(Texture2D texture, Rect rect, string name)
	{
		System.Text.StringBuilder text = new System.Text.StringBuilder(name + ", " + (int)rect.width + " x " + (int)rect.height);
		for (int y = (int)rect.yMax - 1; y >= (int)rect.y; y--)
		{
			text.Append("\n ");
			for (int x = (int)rect.x; x < (int)rect.xMax; x++)
			{
				Color32 c = texture.GetPixel(x, y);
				text.Append(" " + c.r.ToString("x2") + c.g.ToString("x2") + c.b.ToString("x2") + c.a.ToString("x2"));
			}
		}
		return text.ToString();
	}

	/// <summary>A value as JSON; Unity objects and callbacks as Describe gives them.</summary>
	public static string Json(object value)
	{
		try { return JsonConvert.SerializeObject(value, new JsonSerializerSettings { ReferenceLoopHandling = ReferenceLoopHandling.Ignore, Converters = { new Described() } }); }
		catch (Exception) { return Describe(value); }
	}

	/// <summary>
	/// Write-only converter: reading throws, since the strings it writes cannot be turned back into
	/// objects.
	/// </summary>
	sealed class Described : JsonConverter
	{
		public override bool CanConvert(Type t) { return typeof(UnityEngine.Object).IsAssignableFrom(t) || typeof(Delegate).IsAssignableFrom(t); }
		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) { writer.WriteValue(Describe(value)); }
		public override object ReadJson(JsonReader reader, Type t, object existing, JsonSerializer serializer) { throw new NotSupportedException(); }
	}

	/// <summary>call path.Method word ...: the method (static, or of what the path reaches) whose
	/// parameters the words fill, taking the most of them; each callback parameter gets a recorder.
	/// Runs frames until every recorder has answered and the stand-ins' work is done.</summary>
	static void Call(string[] words)
	{
		int dot = words[0].LastIndexOf('.');
		object target = dot < 0 ? screen : Resolve(words[0].Substring(0, dot), screen);
		string name = words[0].Substring(dot + 1);
		string[] given = words.Skip(1).ToArray();
		IEnumerable<object> owners = target is GameObject go ? new object[] { go }.Concat(go.GetComponents<Component>()) : new[] { target };
		var candidates = owners.SelectMany(o => Methods(o is Static s ? s.Type : o.GetType(), o is Static).Where(m => m.Name == name && Fits(m, given.Length)).Select(m => new { owner = o, method = m }))
			.OrderByDescending(c => c.method.GetParameters().Length).ToList();
		if (candidates.Count == 0) throw new ArgumentException("no method " + words[0] + " taking " + given.Length + " words");
		List<int> mine = null;
		object[] arguments = null;
		Exception unread = null;
		// Overloads are tried in turn until one reads all the words.
		var chosen = candidates.FirstOrDefault(c =>
		{
			// mine is renewed for each attempt, so only the chosen overload's recorder ids are
			// waited on.
			try { arguments = Arguments(c.method.GetParameters(), given, mine = new List<int>()); return true; }
			catch (Exception ex) { unread = unread ?? ex; return false; }
		}) ?? throw unread;
		object returned = chosen.method.Invoke(chosen.method.IsStatic ? null : chosen.owner, arguments);
		if (returned is IEnumerator routine && chosen.owner is MonoBehaviour mb) mb.StartCoroutine(routine);
		bool settled = Engine.RunUntil(() => mine.All(id => answered.ContainsKey(id)) && Settled(), 10);
		// Unity objects and collections other than strings print through Describe, other results
		// as JSON.
		Console.WriteLine(chosen.method.ReturnType != typeof(void) ? "returned " + (returned is UnityEngine.Object || returned is IEnumerable && !(returned is string) ? Describe(returned) : Json(returned)) : "called " + words[0]);
		if (!settled) Console.WriteLine("(timed out waiting)");
	}

	/// <summary>
	/// next is shared across parameters, so callbacks take no word and a trailing object[] takes
	/// all words left. Missing words give the parameter's default: for (string a, Action&lt;int&gt;
	/// cb, int b = 3) with ["x"] the arguments are "x", a recorder and 3.
	/// </summary>
	static object[] Arguments(ParameterInfo[] ps, string[] given, List<int> mine)
	{
		int next = 0;
		return ps.Select((p, i) =>
		{
			if (IsCallback(p)) return Recorder(p.ParameterType, p.Name, mine);
			if (IsRest(p, i, ps.Length)) return given.Skip(next).Select(x => Value(x, typeof(object), screen)).ToArray();
			return next < given.Length ? Value(given[next++], p.ParameterType, screen) : p.DefaultValue;
		}).ToArray();
	}

	/// <summary>
	/// lastCompleted starts at -1, which no completed count equals, so the first Settled check is
	/// never idle.
	/// </summary>
	static long idleSince, lastCompleted = -1;
	/// <summary>
	/// The private static queue of MainThread, read by reflection so Settled can see whether work
	/// is waiting for the main thread.
	/// </summary>
	static readonly FieldInfo mainThreadQueue = typeof(MainThread).GetField("queue", BindingFlags.NonPublic | BindingFlags.Static);

	/// <summary>True once, for 50 ms, the stand-ins' tasks, the thread pool's queued and running work
	/// (the continuations on those tasks) and the main-thread queue have all been idle.</summary>
	static bool Settled()
	{
		// completed must match the previous call's count, so idleness needs two checks in a row;
		// any busy check resets idleSince, and Frequency / 20 ticks is the 50 ms.
		System.Threading.ThreadPool.GetMaxThreads(out int most, out _);
		System.Threading.ThreadPool.GetAvailableThreads(out int free, out _);
		long completed = System.Threading.ThreadPool.CompletedWorkItemCount;
		bool idle = Firebase.PendingWork.IsQuiet(TimeSpan.FromMilliseconds(50)) && System.Threading.ThreadPool.PendingWorkItemCount == 0 && free == most
			&& completed == lastCompleted && ((ICollection)mainThreadQueue.GetValue(null)).Count == 0;
		lastCompleted = completed;
		long now = System.Diagnostics.Stopwatch.GetTimestamp();
		if (!idle) idleSince = now;
		return idle && now - idleSince > System.Diagnostics.Stopwatch.Frequency / 20;
	}

	static bool IsCallback(ParameterInfo p) { return typeof(Delegate).IsAssignableFrom(p.ParameterType); }

	static bool IsRest(ParameterInfo p, int index, int count) { return index == count - 1 && p.ParameterType == typeof(object[]); }

	/// <summary>
	/// Callbacks and a trailing object[] take no counted words. For (string a, Action&lt;int&gt;
	/// cb, int b = 3) takes is 2 and required 1, so one or two words fit; more fit only when the
	/// last parameter is object[].
	/// </summary>
	static bool Fits(MethodInfo m, int words)
	{
		ParameterInfo[] ps = m.GetParameters();
		int takes = ps.Where((p, i) => !IsCallback(p) && !IsRest(p, i, ps.Length)).Count();
		int required = ps.Where((p, i) => !IsCallback(p) && !IsRest(p, i, ps.Length) && !p.IsOptional).Count();
		return words >= required && (words <= takes || ps.Length > 0 && IsRest(ps[ps.Length - 1], ps.Length - 1, ps.Length));
	}

	/// <summary>Enters a state holding the action, its variables set from name=value words; prints the
	/// event it sends and its variables afterwards.</summary>
	static void RunAction(string name, string assignments)
	{
		FsmStateAction action = (FsmStateAction)Activator.CreateInstance(Find(name, typeof(FsmStateAction)));
		foreach (string word in assignments.Split(' ', StringSplitOptions.RemoveEmptyEntries))
		{
			int eq = word.IndexOf('=');
			if (eq < 0) throw new ArgumentException("expected name=value: " + word);
			string field = word.Substring(0, eq), value = word.Substring(eq + 1);
			FieldInfo f = action.GetType().GetField(field) ?? throw new ArgumentException(name + " has no variable " + field);
			if (f.FieldType == typeof(FsmGameObject)) f.SetValue(action, new FsmGameObject { Name = field, Value = (GameObject)ObjectValue(value, typeof(GameObject), screen) });
			else if (f.FieldType == typeof(FsmOwnerDefault)) f.SetValue(action, new FsmOwnerDefault { OwnerOption = OwnerDefaultOption.SpecifyGameObject, GameObject = new FsmGameObject { Value = (GameObject)ObjectValue(value, typeof(GameObject), screen) } });
			else
			{
				NamedVariable v = (NamedVariable)Activator.CreateInstance(f.FieldType);
				v.Name = field;
				v.RawValue = value;
				f.SetValue(action, v);
			}
		}

		int before = fsm.Fsm.Events().Count;
		fsm.Fsm.EnterState(action);
		string sent = fsm.Fsm.WaitForEvent(before);
		Engine.Frame();
		List<string> events = fsm.Fsm.Events().Skip(before).ToList();
		Console.WriteLine(sent == null ? "no event (timed out)" : "event: " + string.Join(", ", events));
		foreach (FieldInfo f in Fsm.Variables(action.GetType()).Where(f => typeof(NamedVariable).IsAssignableFrom(f.FieldType)))
		{
			Console.WriteLine("  " + f.Name + " = " + Short(Convert.ToString(f.GetValue(action))));
		}
	}

	/// <summary>
	/// Strings over 120 characters keep their first 100: one of 300 prints as those 100, then "...
	/// (300 characters)".
	/// </summary>
	static string Short(string s)
	{
		if (s == null || s.Length <= 120) return s;
		return s.Substring(0, 100) + "... (" + s.Length + " characters)";
	}
}

/// <summary>Stands in for a popup scene that no file holds: keeps what its opener handed it through
/// PassDownObject and prints it, so that a handed callback can be answered with call.</summary>
public class PopupScreen : ViewController
{
	/// <summary>
	/// Starts as an empty array, so paths to it resolve before anything is handed.
	/// </summary>
	public object[] received = new object[0];

	public override void PassDownObject(object[] receiveObjects)
	{
		received = receiveObjects;
		Console.WriteLine("PopupScreen received " + Program.Json(receiveObjects));
	}
}
