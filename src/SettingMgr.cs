using System;
using System.Collections.Generic;
using UnityEngine;
using Firebase.Database;
using Newtonsoft.Json;

/// <summary>
/// The game's settings under game-setting, kept following the database: the tables fill once the
/// first value arrives. One object of its own holds it, made on first use.
/// </summary>
public class SettingMgr : MonoBehaviour
{
	static SettingMgr instance;
	static readonly object instanceLock = new object();

	public class ServerStatus
	{
		public enum OnlineStatus
		{
			Online = 0,
			Maintenance = 1,
		}

		public OnlineStatus ServerOnlineStatus;
	}

	/// <summary>
	/// Furniture key to price; a price over 1000000 is in gems (1000000 more than the gems).
	/// </summary>
	public Dictionary<string, int> FurniturePrices { get; private set; } = new Dictionary<string, int>();
	/// <summary>
	/// Job name to "level;minutes;stars;coins;exp".
	/// </summary>
	public Dictionary<string, string> JobList { get; private set; } = new Dictionary<string, string>();
	/// <summary>
	/// Level to the total experience that reaches it.
	/// </summary>
	public Dictionary<int, int> LevelExp { get; private set; } = new Dictionary<int, int>();
	/// <summary>
	/// Star to the likes that reach it.
	/// </summary>
	public Dictionary<int, int> StarLikes { get; private set; } = new Dictionary<int, int>();
	/// <summary>
	/// Title level to "points;...", the points that reach it first.
	/// </summary>
	public Dictionary<int, string> TitleDict { get; private set; } = new Dictionary<int, string>();
	/// <summary>
	/// Price name (such as PetNewPostCoins) to price.
	/// </summary>
	public Dictionary<string, int> PostPrices { get; private set; } = new Dictionary<string, int>();
	public Dictionary<string, ContestSetting> ContestSettings { get; private set; } = new Dictionary<string, ContestSetting>();
	/// <summary>
	/// Reward key to the rewards by rank, first place first.
	/// </summary>
	public Dictionary<string, List<ContestReward>> ContestRewards { get; private set; } = new Dictionary<string, List<ContestReward>>();

	ServerStatus serverStatus;
	readonly List<Action<ServerStatus>> serverStatusListeners = new List<Action<ServerStatus>>();

	public static SettingMgr Instance
	{
		get
		{
			lock (instanceLock)
			{
				if (instance == null)
				{
					GameObject holder = new GameObject("SettingMgr");
					DontDestroyOnLoad(holder);
					instance = holder.AddComponent<SettingMgr>();
				}
				return instance;
			}
		}
	}

	void Awake()
	{
		DBRef.GameSettingReference.ValueChanged += OnSettingChanged;
	}

	void OnDestroy()
	{
		DBRef.GameSettingReference.ValueChanged -= OnSettingChanged;
	}

	void OnSettingChanged(object sender, ValueChangedEventArgs args)
	{
		if (args.DatabaseError != null)
		{
			return;
		}
		DataSnapshot setting = args.Snapshot;
		FurniturePrices = ReadInts(setting.Child("furniture"));
		PostPrices = ReadInts(setting.Child("postPrice"));
		LevelExp = ByLevel(ReadInts(setting.Child("levelExp")));
		StarLikes = ByLevel(ReadInts(setting.Child("starLikes")));
		TitleDict = ByLevel(ReadStrings(setting.Child("title")));
		JobList = ReadStrings(setting.Child("jobz"));

		Dictionary<string, ContestSetting> contests = new Dictionary<string, ContestSetting>();
		foreach (DataSnapshot contest in setting.Child("contest").Children)
		{
			contests[contest.Key] = JsonConvert.DeserializeObject<ContestSetting>(contest.GetRawJsonValue());
		}
		ContestSettings = contests;
		Dictionary<string, List<ContestReward>> rewards = new Dictionary<string, List<ContestReward>>();
		foreach (DataSnapshot reward in setting.Child("contestReward").Children)
		{
			List<ContestReward> ranks = new List<ContestReward>();
			foreach (DataSnapshot rank in reward.Children)
			{
				ranks.Add(JsonConvert.DeserializeObject<ContestReward>(rank.GetRawJsonValue()));
			}
			rewards[reward.Key] = ranks;
		}
		ContestRewards = rewards;

		ServerStatus status = new ServerStatus();
		status.ServerOnlineStatus = (ServerStatus.OnlineStatus)Utility.ReadInt(setting.Child("serverStatus").Value);
		if (serverStatus == null || serverStatus.ServerOnlineStatus != status.ServerOnlineStatus)
		{
			serverStatus = status;
			Action<ServerStatus>[] listeners;
			lock (serverStatusListeners)
			{
				listeners = serverStatusListeners.ToArray();
			}
			foreach (Action<ServerStatus> listener in listeners)
			{
				MainThread.Run(() => listener(status));
			}
		}
	}

	static Dictionary<string, int> ReadInts(DataSnapshot table)
	{
		Dictionary<string, int> values = new Dictionary<string, int>();
		foreach (DataSnapshot item in table.Children)
		{
			values[item.Key] = Utility.ReadInt(item.Value);
		}
		return values;
	}

	static Dictionary<string, string> ReadStrings(DataSnapshot table)
	{
		Dictionary<string, string> values = new Dictionary<string, string>();
		foreach (DataSnapshot item in table.Children)
		{
			values[item.Key] = Convert.ToString(item.Value);
		}
		return values;
	}

	static Dictionary<int, T> ByLevel<T>(Dictionary<string, T> table)
	{
		Dictionary<int, T> values = new Dictionary<int, T>();
		foreach (KeyValuePair<string, T> item in table)
		{
			values[int.Parse(item.Key)] = item.Value;
		}
		return values;
	}

	/// <summary>
	/// Calls onChange with the server's status now (once it is known) and whenever it changes.
	/// </summary>
	public void KeepSyncServerStatus(Action<ServerStatus> onChange)
	{
		lock (serverStatusListeners)
		{
			serverStatusListeners.Add(onChange);
		}
		ServerStatus known = serverStatus;
		if (known != null)
		{
			MainThread.Run(() => onChange(known));
		}
	}
}
