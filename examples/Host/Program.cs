// The start of the game on the stand-ins: loads the database from a JSON file, builds the object
// the game's scenes hold (FirebaseManager with its stores, EditorContext and PlayMakerFSM, and a
// main camera), starts it, then reads typed lines from standard input (see README.md).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Firebase.Database;
using HutongGames.PlayMaker;
using UnityEngine;

public static class Program
{
	static readonly Assembly game = typeof(FirebaseManager).Assembly;
	static PlayMakerFSM fsm;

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
			default:
				RunAction(words[0], rest);
				return;
		}
	}

	static Type Find(string name, Type baseType)
	{
		return game.GetTypes().FirstOrDefault(t => t.Name == name && baseType.IsAssignableFrom(t) && !t.IsAbstract)
			?? throw new ArgumentException("no " + baseType.Name + " named " + name);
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
