using System;
using System.Collections.Generic;
using UnityEngine;
using Firebase.Database;

/// <summary>
/// The pets' records under pet/publishedPet. One object of its own holds it, made on first use.
/// </summary>
public class DBPetMgr : MonoBehaviour
{
	static DBPetMgr instance;
	static readonly object instanceLock = new object();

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
	/// Writes the pet's body part ids ("ears;eyes;mouth;head;body;tail") to its record.
	/// </summary>
	public void UploadPetBody(int petId, string partIds)
	{
		DBRef.PetReference.Child("publishedPet/" + petId + "/body").SetValueAsync(partIds);
	}
}
