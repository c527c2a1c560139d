using System;
using System.Collections.Generic;
using UnityEngine;
using Firebase.Database;
using Firebase.Storage;

/// <summary>
/// The pets: their records under pet/publishedPet (cached by id), their images in storage and the
/// player's own collection. One object of its own holds it, made on first use; callbacks run on the
/// main thread.
/// </summary>
public class DBPetMgr : MonoBehaviour
{
	static DBPetMgr instance;
	static readonly object instanceLock = new object();
	const long MaxImageBytes = 4 * 1024 * 1024;

	/// <summary>
	/// The pets the player keeps, following user-data/pets/&lt;uid&gt;: pet id to the box it is in
	/// (0 = out in the home).
	/// </summary>
	public class PetCollection : SyncData<Dictionary<int, int>>
	{
		public PetCollection(DatabaseReference reference) : base(reference) { }

		public Dictionary<int, int> PetIdDict { get { return Data; } }

		protected override void OnGetData(object sender, ValueChangedEventArgs args)
		{
			if (args.DatabaseError != null)
			{
				return;
			}
			Dictionary<int, int> pets = new Dictionary<int, int>();
			foreach (DataSnapshot pet in args.Snapshot.Children)
			{
				pets[int.Parse(pet.Key)] = Convert.ToInt32(pet.Value);
			}
			_data = pets;
		}

		public void Stop()
		{
			ClearAll();
		}
	}

	public Dictionary<int, PetInfo> PetCacheWithId = new Dictionary<int, PetInfo>();
	/// <summary>
	/// Each pet's 512 x 512 image as ARGB32 bytes.
	/// </summary>
	public Dictionary<int, byte[]> PetImageData = new Dictionary<int, byte[]>();
	/// <summary>
	/// Each post's 300 x 300 image as ARGB32 bytes.
	/// </summary>
	public Dictionary<string, byte[]> PostImageData = new Dictionary<string, byte[]>();

	PetCollection selfPetCollection;
	string collectionUserId;

	public static DBPetMgr Instance
	{
		get
		{
			lock (instanceLock)
			{
				if (instance == null)
				{
					GameObject holder = new GameObject("DBPetMgr");
					DontDestroyOnLoad(holder);
					instance = holder.AddComponent<DBPetMgr>();
				}
				return instance;
			}
		}
	}

	/// <summary>
	/// The signed-in player's collection; DBUserMgr.UserIdSet asks for it at sign-in, so that it
	/// follows the player from then on.
	/// </summary>
	public PetCollection SelfPetCollection
	{
		get
		{
			string userId = DBUserMgr.Instance.SelfUserId;
			if (selfPetCollection == null || collectionUserId != userId)
			{
				if (selfPetCollection != null)
				{
					selfPetCollection.Stop();
				}
				collectionUserId = userId;
				selfPetCollection = new PetCollection(DBRef.UserDataReference.Child("pets/" + userId));
			}
			return selfPetCollection;
		}
	}

	void OnDestroy()
	{
		if (selfPetCollection != null)
		{
			selfPetCollection.Stop();
		}
	}

	/// <summary>
	/// The pet from the cache, or (when refresh is asked for or it is not cached) from the database;
	/// null when there is no such pet.
	/// </summary>
	public void GetOnePet(int petId, bool refresh, Action<PetInfo> onGetPet)
	{
		PetInfo cached;
		lock (PetCacheWithId)
		{
			PetCacheWithId.TryGetValue(petId, out cached);
		}
		if (!refresh && cached != null)
		{
			onGetPet(cached);
			return;
		}
		DBRef.PetReference.Child("publishedPet/" + petId).GetValueAsync().ContinueWith(task =>
		{
			PetInfo pet = task.IsFaulted ? null : PetInfo.FromSnapshot(task.Result);
			if (pet != null)
			{
				lock (PetCacheWithId)
				{
					PetCacheWithId[petId] = pet;
				}
			}
			MainThread.Run(() => onGetPet(pet));
		});
	}

	/// <summary>
	/// Loads the pet's PNG into PetImageData[petId], then calls back (at once when it is there).
	/// </summary>
	public void GetPetImage(int petId, Action onFinish)
	{
		lock (PetImageData)
		{
			if (PetImageData.ContainsKey(petId))
			{
				if (onFinish != null)
				{
					onFinish();
				}
				return;
			}
		}
		LoadImage(string.Format("gs://pet-app-bucket.example/PetImage/{0}.png", petId), 512, bytes =>
		{
			lock (PetImageData)
			{
				PetImageData[petId] = bytes;
			}
		}, onFinish);
	}

	/// <summary>
	/// Loads the post's PNG into PostImageData[postKey], then calls back.
	/// </summary>
	public void GetPetPostImage(string postKey, Action onFinish)
	{
		LoadImage(string.Format("gs://pet-app-bucket.example/PetPost/{0}.png", postKey), 300, bytes =>
		{
			lock (PostImageData)
			{
				PostImageData[postKey] = bytes;
			}
		}, onFinish);
	}

	static void LoadImage(string url, int size, Action<byte[]> keep, Action onFinish)
	{
		FirebaseStorage.DefaultInstance.GetReferenceFromUrl(url).GetBytesAsync(MaxImageBytes).ContinueWith(task =>
		{
			if (task.IsFaulted || task.IsCanceled)
			{
				Debug.Log("DBPetMgr::LoadImage " + url + " " + task.Exception);
			}
			MainThread.Run(() =>
			{
				if (!task.IsFaulted && !task.IsCanceled)
				{
					Texture2D tex = new Texture2D(size, size, TextureFormat.ARGB32, false);
					if (tex.LoadImage(task.Result) && tex.width == size && tex.height == size)
					{
						keep(tex.GetRawTextureData());
					}
				}
				if (onFinish != null)
				{
					onFinish();
				}
			});
		});
	}

	/// <summary>
	/// Marks the pet working or free in its record and in the cache.
	/// </summary>
	public void SetJobStatus(int petId, bool working)
	{
		lock (PetCacheWithId)
		{
			PetInfo cached;
			if (PetCacheWithId.TryGetValue(petId, out cached))
			{
				cached.IsWorking = working;
			}
		}
		DBRef.PetReference.Child("publishedPet/" + petId + "/working").SetValueAsync(working);
	}

	/// <summary>
	/// Adds the ribbons ("gold;silver;bronze;clover;red" counts) and the show points to the pet.
	/// </summary>
	public void mutateRibbonz(PetInfo pet, string ribbonz, int showpoint)
	{
		pet.Showpoints += showpoint;
		string[] add = ribbonz.Split(';');
		DBRef.PetReference.Child("publishedPet/" + pet.PetId).RunTransaction(mutableData =>
		{
			string[] current = (mutableData.Child("ribbonz").Value as string ?? "0;0;0;0;0").Split(';');
			string[] sum = new string[5];
			for (int i = 0; i < 5; i++)
			{
				int have = i < current.Length ? int.Parse(current[i]) : 0;
				int more = i < add.Length ? int.Parse(add[i]) : 0;
				sum[i] = (have + more).ToString();
			}
			mutableData.Child("ribbonz").Value = string.Join(";", sum);
			mutableData.Child("sp").Value = Utility.ReadInt(mutableData.Child("sp").Value) + showpoint;
			return TransactionResult.Success(mutableData);
		});
	}

	/// <summary>
	/// Writes the pet's body part ids ("ears;eyes;mouth;head;body;tail") to its record.
	/// </summary>
	public void UploadPetBody(int petId, string partIds)
	{
		DBRef.PetReference.Child("publishedPet/" + petId + "/body").SetValueAsync(partIds);
	}
}
