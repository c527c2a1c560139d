// The start of the game on the stand-ins: loads the database from a JSON file, builds the objects
// the game's scenes hold (FirebaseManager with its stores, EditorContext and PlayMakerFSM, the sound
// player and a main camera), starts them, then reads typed lines from standard input (see README.md).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using Firebase.Database;
using HutongGames.PlayMaker;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.UI;

public static class Program
{
	static readonly Assembly game = typeof(FirebaseManager).Assembly;
	static PlayMakerFSM fsm;
	static Component screen;

	public static int Main(string[] args)
	{
		if (args.Length < 1 || !File.Exists(args[0]))
		{
			Console.Error.WriteLine("usage: Host <database.json>");
			return 2;
		}
		FirebaseDatabase.DefaultInstance.LoadJson(File.ReadAllText(args[0]));

		GameObject camera = new GameObject("Main Camera", typeof(Camera));
		camera.tag = "MainCamera";
		GameObject manager = new GameObject("FirebaseManager", typeof(FirebaseManager), typeof(GameDataStore),
			typeof(CellBaseStore), typeof(CellPaletteStore), typeof(EditorContext), typeof(PlayMakerFSM));
		fsm = manager.GetComponent<PlayMakerFSM>();
		new GameObject("AudioManager", typeof(AudioManager));
		SettingMgr settings = SettingMgr.Instance; // starts following the game's settings
		Engine.Frame();

		string line;
		while ((line = Console.In.ReadLine()) != null)
		{
			line = line.Trim();
			if (line.Length == 0 || line.StartsWith("#")) continue;
			Console.WriteLine("> " + line);
			try
			{
				Run(line);
			}
			catch (Exception ex)
			{
				Console.WriteLine("error: " + ex.Message);
			}
		}
		return 0;
	}

	static void Run(string line)
	{
		string[] words = line.Split(' ', 2);
		string rest = words.Length > 1 ? words[1].Trim() : string.Empty;
		switch (words[0])
		{
			case "db":
				Console.WriteLine(FirebaseDatabase.DefaultInstance.GetJson(rest));
				return;
			case "frame":
				Engine.Frames(rest.Length == 0 ? 1 : int.Parse(rest));
				Console.WriteLine("frame " + Time.frameCount);
				return;
			case "screen":
				string[] parts = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries);
				screen = Engine.Build(Find(parts[0], typeof(MonoBehaviour)));
				foreach (string prefab in parts.Skip(1)) SetPrefab(prefab);
				Engine.Frame();
				Console.WriteLine("screen " + screen.GetType().Name);
				return;
			case "click":
				Click(Member(rest));
				Engine.Frame();
				Console.WriteLine("clicked " + rest);
				return;
			case "type":
				string[] typed = rest.Split(' ', 2);
				((InputField)Member(typed[0])).Type(typed.Length > 1 ? typed[1] : string.Empty);
				Engine.Frame();
				Console.WriteLine("typed into " + typed[0]);
				return;
			case "show":
				Console.WriteLine(rest + ": " + Describe(Member(rest)));
				return;
			case "wire":
				string[] wiring = rest.Split(' ', 2);
				((UnityEngine.Events.UnityEventBase)Member(wiring[0])).AddPersistentListener((UnityEngine.Object)screen, wiring[1].Trim());
				Console.WriteLine("wired " + wiring[0] + " to " + wiring[1].Trim());
				return;
			case "call":
				Call(rest);
				return;
			case "prefab":
				string[] cellWords = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries);
				Component cell = Engine.Build(Find(cellWords[1], typeof(MonoBehaviour)));
				cell.gameObject.name = cellWords[0];
				cell.gameObject.SetActive(false);
				Resources.Register(cellWords[0], cell.gameObject);
				Console.WriteLine("prefab " + rest);
				return;
			case "set":
				string[] setting = rest.Split(' ', 2);
				SetField(setting[0], setting[1]);
				Console.WriteLine("set " + setting[0]);
				return;
			case "object":
				string[] kinds = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries);
				new GameObject(kinds[0], kinds.Skip(1).Select(k => Find(k, typeof(Component))).ToArray());
				Engine.Frame();
				Console.WriteLine("object " + rest);
				return;
			default:
				RunAction(words[0], rest);
				return;
		}
	}

	/// <summary>The game's class of that name, or else the stand-ins' (Unity's components).</summary>
	static Type Find(string name, Type baseType)
	{
		return game.GetTypes().Concat(typeof(GameObject).Assembly.GetTypes()).FirstOrDefault(t => t.Name == name && baseType.IsAssignableFrom(t) && !t.IsAbstract)
			?? throw new ArgumentException("no " + baseType.Name + " named " + name);
	}

	/// <summary>A field of the screen by name, or else an object under it by that name; a dotted
	/// name goes on through the fields of what the first part holds.</summary>
	static object Member(string name)
	{
		if (screen == null) throw new ArgumentException("no screen: use screen ClassName first");
		int dot = name.IndexOf('.');
		if (dot > 0)
		{
			object value = Member(name.Substring(0, dot));
			foreach (string part in name.Substring(dot + 1).Split('.'))
				value = value.GetType().GetField(part)?.GetValue(value) ?? value.GetType().GetProperty(part)?.GetValue(value) ?? throw new ArgumentException("no " + part + " in " + name);
			return value;
		}
		for (Type t = screen.GetType(); t != null; t = t.BaseType)
		{
			FieldInfo f = t.GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
			if (f != null) return f.GetValue(screen);
		}
		Transform found = screen.GetComponentsInChildren<Transform>(true).FirstOrDefault(c => c.name == name);
		return found != null ? found.gameObject : throw new ArgumentException(screen.GetType().Name + " has no " + name);
	}

	/// <summary>field=ClassName: sets that field (dotted as in Member) to a prefab holding that
	/// MonoBehaviour, built as Engine.Build builds it, as a scene's prefab reference would be.</summary>
	static void SetPrefab(string assignment)
	{
		string[] sides = assignment.Split('=', 2);
		Component prefab = Engine.Build(Find(sides[1], typeof(MonoBehaviour)));
		Engine.MakePrefab(prefab.gameObject);
		SetField(sides[0], prefab);
	}

	/// <summary>Sets the screen's field of that name (dotted as in Member) to the value.</summary>
	static void SetField(string path, object value)
	{
		int dot = path.LastIndexOf('.');
		object owner = dot < 0 ? screen : Member(path.Substring(0, dot));
		FieldInfo f = owner.GetType().GetField(path.Substring(dot + 1)) ?? throw new ArgumentException("no field " + path);
		f.SetValue(owner, value is string text ? Convert.ChangeType(text, f.FieldType) : value);
	}

	static void Click(object target)
	{
		if (target is GameObject go) target = (object)go.GetComponent<Button>() ?? go.GetComponent<Toggle>();
		if (target is Button button) button.Click();
		else if (target is Toggle toggle) toggle.Click();
		else throw new ArgumentException("not a button or toggle");
	}

	static string Describe(object value)
	{
		switch (value)
		{
			case null: return "None";
			case GameObject go: return go.GetComponent<Text>() != null ? Describe(go.GetComponent<Text>()) : go.activeSelf ? "active" : "inactive";
			case Text text: return "\"" + text.text + "\"" + (text.gameObject.activeInHierarchy ? string.Empty : " (hidden)");
			case InputField input: return "\"" + input.text + "\"";
			case Button button: return "button, " + (button.interactable ? "interactable" : "not interactable");
			case Toggle toggle: return "toggle, " + (toggle.isOn ? "on" : "off");
			case Image image: return "image " + (image.sprite == null ? "without sprite" : image.sprite.name) + ", " + image.color + (image.enabled ? string.Empty : ", disabled");
			case Component c: return c.GetType().Name + " on " + c.name + (c.gameObject.activeInHierarchy ? string.Empty : " (inactive)");
			default: return Convert.ToString(value);
		}
	}

	/// <summary>Calls a static method of the game (or a method of what a static member holds, as in
	/// DBPetMgr.Instance.GetOnePet), its words converted to its parameters and each
	/// callback parameter given one that records what it receives; runs frames until every callback
	/// has answered and the stand-ins' work is done, then prints the answers as JSON.</summary>
	static void Call(string text)
	{
		string[] words = text.Split(' ', StringSplitOptions.RemoveEmptyEntries);
		string[] path = words[0].Split('.');
		Type type = game.GetTypes().FirstOrDefault(t => t.Name == path[0]) ?? throw new ArgumentException("no class " + path[0]);
		object target = null;
		foreach (string part in path.Skip(1).Take(path.Length - 2))
		{
			BindingFlags flags = BindingFlags.Public | (target == null ? BindingFlags.Static : BindingFlags.Instance);
			target = (object)type.GetProperty(part, flags)?.GetValue(target) ?? type.GetField(part, flags)?.GetValue(target) ?? throw new ArgumentException("no " + part + " in " + words[0]);
			type = target.GetType();
		}
		string[] given = words.Skip(1).ToArray();
		MethodInfo method = type.GetMethods(BindingFlags.Public | (target == null ? BindingFlags.Static : BindingFlags.Instance)).Where(m => m.Name == path[path.Length - 1])
			.FirstOrDefault(m => m.GetParameters().Count(p => !typeof(Delegate).IsAssignableFrom(p.ParameterType) && !p.IsOptional) <= given.Length)
			?? throw new ArgumentException("no method " + words[0] + " taking " + given.Length + " words");
		ConcurrentQueue<object[]> answers = new ConcurrentQueue<object[]>();
		int callbacks = 0, next = 0;
		object[] arguments = method.GetParameters().Select(p =>
		{
			if (typeof(Delegate).IsAssignableFrom(p.ParameterType))
			{
				callbacks++;
				ParameterExpression[] ps = p.ParameterType.GetMethod("Invoke").GetParameters().Select(q => Expression.Parameter(q.ParameterType, q.Name)).ToArray();
				NewArrayExpression received = Expression.NewArrayInit(typeof(object), ps.Select(q => Expression.Convert(q, typeof(object))));
				return Expression.Lambda(p.ParameterType, Expression.Call(Expression.Constant(answers), typeof(ConcurrentQueue<object[]>).GetMethod("Enqueue"), received), ps).Compile();
			}
			if (next >= given.Length) return p.DefaultValue;
			string word = given[next++];
			return p.ParameterType.IsEnum ? Enum.Parse(p.ParameterType, word) : Convert.ChangeType(word, p.ParameterType);
		}).ToArray();
		object returned = method.Invoke(target, arguments);
		bool settled = Engine.RunUntil(() => answers.Count >= callbacks && Firebase.PendingWork.IsQuiet(TimeSpan.FromMilliseconds(50)), 10);
		Console.WriteLine(method.ReturnType != typeof(void) ? "returned " + JsonConvert.SerializeObject(returned) : "called " + words[0]);
		foreach (object[] answer in answers) Console.WriteLine("callback " + JsonConvert.SerializeObject(answer));
		if (!settled) Console.WriteLine("(timed out waiting)");
	}

	static GameObject FindObject(string name)
	{
		return GameObject.Find(name) ?? Engine.Objects().FirstOrDefault(g => g.name == name)
			?? throw new ArgumentException("no object named " + name);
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
			if (f.FieldType == typeof(FsmGameObject)) f.SetValue(action, new FsmGameObject { Name = field, Value = FindObject(value) });
			else if (f.FieldType == typeof(FsmOwnerDefault)) f.SetValue(action, new FsmOwnerDefault { OwnerOption = OwnerDefaultOption.SpecifyGameObject, GameObject = new FsmGameObject { Value = FindObject(value) } });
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

	static string Short(string s)
	{
		if (s == null || s.Length <= 120) return s;
		return s.Substring(0, 100) + "... (" + s.Length + " characters)";
	}
}
