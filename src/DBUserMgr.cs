using System;
using System.Collections.Generic;
using UnityEngine;
using Firebase.Database;

/// <summary>
/// The signed-in player's data, kept following the database: the user id, the bank balances, the
/// profile, the furniture owned and the pets' jobs. One object of its own holds it, made on first
/// use; callbacks handed to it run on the main thread.
/// </summary>
public class DBUserMgr : MonoBehaviour
{
	static DBUserMgr instance;
	static readonly object instanceLock = new object();

	/// <summary>
	/// The player's profile under users/&lt;uid&gt;.
	/// </summary>
	public class UserProfile
	{
		public string Username;
		public string Email;
	}

	public string SelfUserId { get; private set; }
	public int Coins { get; private set; }
	public int Gems { get; private set; }
	public UserProfile SelfUserProfile { get; private set; } = new UserProfile();
	public Dictionary<string, int> UserOwnedFurniture { get; private set; } = new Dictionary<string, int>();
	/// <summary>
	/// Pet id to its job: the job's name and "level;minutes;stars;coins;exp;start ms".
	/// </summary>
	public Dictionary<int, KeyValuePair<string, string>> UserCurrentJobz { get; private set; } = new Dictionary<int, KeyValuePair<string, string>>();

	DatabaseReference bankReference;
	DatabaseReference profileReference;
	DatabaseReference furnitureReference;
	DatabaseReference jobzReference;

	public static DBUserMgr Instance
	{
		get
		{
			lock (instanceLock)
			{
				if (instance == null)
				{
					GameObject holder = new GameObject("DBUserMgr");
					DontDestroyOnLoad(holder);
					instance = holder.AddComponent<DBUserMgr>();
				}
				return instance;
			}
		}
	}

	/// <summary>
	/// Sets the player and keeps Coins, Gems, SelfUserProfile, UserOwnedFurniture and UserCurrentJobz
	/// following bank/&lt;uid&gt;, users/&lt;uid&gt;, user-data/furniture/&lt;uid&gt; and
	/// user-data/jobz/&lt;uid&gt;.
	/// </summary>
	public void UserIdSet(string userId)
	{
		if (userId == SelfUserId)
		{
			return;
		}
		StopFollowing();
		SelfUserId = userId;
		SelfUserProfile = new UserProfile();
		UserOwnedFurniture = new Dictionary<string, int>();
		UserCurrentJobz = new Dictionary<int, KeyValuePair<string, string>>();
		if (string.IsNullOrEmpty(userId))
		{
			return;
		}
		_ = DBPetMgr.Instance.SelfPetCollection; // the pickers read the player's pets as data already there
		bankReference = FirebaseDatabase.DefaultInstance.GetReference("bank/" + userId);
		bankReference.ValueChanged += OnBankChanged;
		profileReference = FirebaseDatabase.DefaultInstance.GetReference("users/" + userId);
		profileReference.ValueChanged += OnProfileChanged;
		furnitureReference = DBRef.UserDataReference.Child("furniture/" + userId);
		furnitureReference.ValueChanged += OnFurnitureChanged;
		jobzReference = DBRef.UserDataReference.Child("jobz/" + userId);
		jobzReference.ValueChanged += OnJobzChanged;
	}

	void StopFollowing()
	{
		if (bankReference != null)
		{
			bankReference.ValueChanged -= OnBankChanged;
			profileReference.ValueChanged -= OnProfileChanged;
			furnitureReference.ValueChanged -= OnFurnitureChanged;
			jobzReference.ValueChanged -= OnJobzChanged;
		}
		bankReference = null;
		profileReference = null;
		furnitureReference = null;
		jobzReference = null;
	}

	void OnBankChanged(object sender, ValueChangedEventArgs args)
	{
		if (args.DatabaseError != null || args.Snapshot.Value == null)
		{
			return;
		}
		UpdateCoinGem(Utility.ReadInt(args.Snapshot.Child("coins").Value), Utility.ReadInt(args.Snapshot.Child("gems").Value));
	}

	void OnProfileChanged(object sender, ValueChangedEventArgs args)
	{
		if (args.DatabaseError != null || args.Snapshot.Value == null)
		{
			return;
		}
		UserProfile profile = new UserProfile();
		profile.Username = args.Snapshot.Child("username").Value as string;
		profile.Email = args.Snapshot.Child("email").Value as string;
		SelfUserProfile = profile;
	}

	void OnFurnitureChanged(object sender, ValueChangedEventArgs args)
	{
		if (args.DatabaseError != null)
		{
			return;
		}
		Dictionary<string, int> owned = new Dictionary<string, int>();
		foreach (DataSnapshot item in args.Snapshot.Children)
		{
			owned[item.Key] = Utility.ReadInt(item.Value);
		}
		UserOwnedFurniture = owned;
	}

	void OnJobzChanged(object sender, ValueChangedEventArgs args)
	{
		if (args.DatabaseError != null)
		{
			return;
		}
		Dictionary<int, KeyValuePair<string, string>> jobz = new Dictionary<int, KeyValuePair<string, string>>();
		foreach (DataSnapshot job in args.Snapshot.Children)
		{
			jobz[int.Parse(job.Key)] = ReadJob(job);
		}
		UserCurrentJobz = jobz;
	}

	static KeyValuePair<string, string> ReadJob(DataSnapshot job)
	{
		return new KeyValuePair<string, string>(job.Child("job").Value as string, job.Child("value").Value + ";" + job.Child("time").Value);
	}

	/// <summary>
	/// Reads the pet's job back into UserCurrentJobz (or drops it), then calls back on the main thread.
	/// </summary>
	void RefreshJob(int petId, Action onFinish)
	{
		jobzReference.Child(petId.ToString()).GetValueAsync().ContinueWith(task =>
		{
			Dictionary<int, KeyValuePair<string, string>> jobz = new Dictionary<int, KeyValuePair<string, string>>(UserCurrentJobz);
			if (!task.IsFaulted && task.Result.Value != null)
			{
				jobz[petId] = ReadJob(task.Result);
			}
			else
			{
				jobz.Remove(petId);
			}
			UserCurrentJobz = jobz;
			if (onFinish != null)
			{
				MainThread.Run(onFinish);
			}
		});
	}

	/// <summary>
	/// Starts the job for the pet (user-data/jobz/&lt;uid&gt;/&lt;petId&gt;, started at the server's
	/// time) and marks the pet working.
	/// </summary>
	public void CreateJob(int petId, KeyValuePair<string, string> job, Action onFinish)
	{
		Dictionary<string, object> record = new Dictionary<string, object>();
		record["job"] = job.Key;
		record["value"] = job.Value;
		record["time"] = ServerValue.Timestamp;
		DBPetMgr.Instance.SetJobStatus(petId, true);
		jobzReference.Child(petId.ToString()).SetValueAsync(record).ContinueWith(task => RefreshJob(petId, onFinish));
	}

	/// <summary>
	/// Removes the pet's job and frees the pet.
	/// </summary>
	public void DeleteJob(int petId, Action onFinish)
	{
		DBPetMgr.Instance.SetJobStatus(petId, false);
		jobzReference.Child(petId.ToString()).RemoveValueAsync().ContinueWith(task => RefreshJob(petId, onFinish));
	}

	/// <summary>
	/// Moves the job's start back by its minutes, so that it reads complete.
	/// </summary>
	public void SetJobTimestamp(int petId)
	{
		KeyValuePair<string, string> job;
		if (!UserCurrentJobz.TryGetValue(petId, out job))
		{
			return;
		}
		long minutes = long.Parse(job.Value.Split(';')[1]);
		long start = (long)DateTime.UtcNow.Subtract(Utility.EpochStart).TotalMilliseconds - minutes * 60000 - 1000;
		jobzReference.Child(petId + "/time").SetValueAsync(start).ContinueWith(task => RefreshJob(petId, null));
	}

	/// <summary>
	/// Adds count of that furniture to what the player owns, here and in the database.
	/// </summary>
	public void AddUserOwnedFurniture(string key, int count)
	{
		Dictionary<string, int> owned = new Dictionary<string, int>(UserOwnedFurniture);
		int current;
		owned.TryGetValue(key, out current);
		owned[key] = current + count;
		UserOwnedFurniture = owned;
		DBRef.UserDataReference.Child("furniture/" + SelfUserId + "/" + key).RunTransaction(mutableData =>
		{
			mutableData.Value = Utility.ReadInt(mutableData.Value) + count;
			return TransactionResult.Success(mutableData);
		});
	}

	/// <summary>
	/// Sets the balances; a negative value leaves that balance as it is.
	/// </summary>
	public void UpdateCoinGem(int coins, int gems)
	{
		if (coins >= 0)
		{
			Coins = coins;
		}
		if (gems >= 0)
		{
			Gems = gems;
		}
	}

	public bool IsCoinsEnough(int coins)
	{
		return Coins >= coins;
	}

	public bool IsGemsEnough(int gems)
	{
		return Gems >= gems;
	}

	readonly object bankLock = new object();
	int bankCommits;

	public void MutateServerBankBalance(int coinChange, int gemChange)
	{
		MutateServerBankBalance(coinChange, gemChange, null);
	}

	/// <summary>
	/// Adds both changes to bank/&lt;uid&gt; in one transaction. When either balance would fall below 0
	/// nothing is written and the callback gets the balances with false; otherwise Coins and Gems
	/// follow and the callback gets the new balances with true.
	/// </summary>
	public void MutateServerBankBalance(int coinChange, int gemChange, Action<int, int, bool> onFinish)
	{
		int coins = Coins, gems = Gems, commit = 0;
		bool enough = false;
		FirebaseDatabase.DefaultInstance.GetReference("bank/" + SelfUserId).RunTransaction(mutableData =>
		{
			coins = Utility.ReadInt(mutableData.Child("coins").Value);
			gems = Utility.ReadInt(mutableData.Child("gems").Value);
			enough = coins + coinChange >= 0 && gems + gemChange >= 0;
			if (!enough)
			{
				return TransactionResult.Abort();
			}
			coins += coinChange;
			gems += gemChange;
			mutableData.Child("coins").Value = coins;
			mutableData.Child("gems").Value = gems;
			lock (bankLock)
			{
				commit = ++bankCommits;
			}
			return TransactionResult.Success(mutableData);
		}).ContinueWith(task =>
		{
			bool done = enough && !task.IsFaulted && !task.IsCanceled;
			if (done)
			{
				// Continuations run in no fixed order: the balance of the last committed change stands.
				lock (bankLock)
				{
					if (commit == bankCommits)
					{
						UpdateCoinGem(coins, gems);
					}
				}
			}
			else
			{
				Debug.Log("DBUserMgr::MutateServerBankBalance not done " + (task.Exception == null ? "(not enough)" : task.Exception.ToString()));
			}
			if (onFinish != null)
			{
				MainThread.Run(() => onFinish(coins, gems, done));
			}
		});
	}

	void OnDestroy()
	{
		StopFollowing();
	}
}
