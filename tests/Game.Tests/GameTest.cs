using System;
using System.IO;
using System.Threading;
using Firebase.Auth;
using Firebase.Database;
using Firebase.Storage;
using HutongGames.PlayMaker;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test starts from an empty scene holding what the game's scenes hold (a main camera and the
/// FirebaseManager object with its stores, EditorContext and PlayMakerFSM), an empty database and
/// sign-in service, and a fresh persistentDataPath.
/// </summary>
public abstract class GameTest : IDisposable
{
	protected readonly string dataPath = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
	protected readonly GameObject manager;
	protected readonly PlayMakerFSM fsm;
	protected readonly GameDataStore store;
	protected readonly EditorContext editor;
	protected readonly CellBaseStore bases;
	protected readonly CellPaletteStore palettes;

	protected GameTest()
	{
		Engine.Reset();
		Input.ResetAll();
		PlayerPrefs.DeleteAll();
		Debug.ClearLogs();
		FirebaseDatabase.DefaultInstance.LoadJson("{}");
		FirebaseAuth.DefaultInstance.Reset();
		FirebaseStorage.DefaultInstance.Reset();
		Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", dataPath);

		GameObject camera = new GameObject("Main Camera", typeof(Camera));
		camera.tag = "MainCamera";
		manager = new GameObject("FirebaseManager", typeof(FirebaseManager), typeof(GameDataStore),
			typeof(CellBaseStore), typeof(CellPaletteStore), typeof(EditorContext), typeof(PlayMakerFSM));
		fsm = manager.GetComponent<PlayMakerFSM>();
		store = manager.GetComponent<GameDataStore>();
		editor = manager.GetComponent<EditorContext>();
		bases = manager.GetComponent<CellBaseStore>();
		palettes = manager.GetComponent<CellPaletteStore>();
		Engine.Frame();
	}

	/// <summary>Enters a state holding the action and waits for the event it sends. The database's work
	/// settles first with no frame run: an event that arrives meanwhile was sent off the main thread.</summary>
	protected string Run(FsmStateAction action)
	{
		int before = fsm.Fsm.Events().Count;
		fsm.Fsm.EnterState(action);
		int sent = fsm.Fsm.Events().Count;
		Settle();
		Assert.True(sent == fsm.Fsm.Events().Count, action.GetType().Name + " sent its event off the main thread");
		return fsm.Fsm.WaitForEvent(before);
	}

	/// <summary>Waits, running no frame, until the stand-ins' tasks and what follows them have settled.</summary>
	protected static void Settle() { SpinWait.SpinUntil(() => Firebase.PendingWork.IsQuiet(TimeSpan.FromMilliseconds(50)), 5000); }

	protected static void Db(string json) { FirebaseDatabase.DefaultInstance.LoadJson(json); }

	protected static JToken Read(string path) { return JToken.Parse(FirebaseDatabase.DefaultInstance.GetJson(path)); }

	/// <summary>The folder holding README.md, examples/ and Resources/.</summary>
	protected static string RepoRoot()
	{
		DirectoryInfo d = new DirectoryInfo(AppContext.BaseDirectory);
		while (!File.Exists(Path.Combine(d.FullName, "examples", "Host", "data.json"))) d = d.Parent;
		return d.FullName;
	}

	protected static void LoadHostData()
	{
		Db(File.ReadAllText(Path.Combine(RepoRoot(), "examples", "Host", "data.json")));
	}

	public virtual void Dispose()
	{
		// The callbacks still running settle first, so that none reaches the next test.
		Engine.RunUntil(() => Firebase.PendingWork.IsQuiet(TimeSpan.FromMilliseconds(30)), 3);
		Engine.Frames(2);
		Engine.Reset();
		if (Directory.Exists(dataPath)) Directory.Delete(dataPath, true);
	}
}
