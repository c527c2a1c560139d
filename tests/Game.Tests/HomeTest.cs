/*
 * Builds the shared player home every derived test starts from. It loads the host settings, writes
 * the bank, pets and box assignments, stores pet pictures, signs in u1 and adds camera input, then
 * waits until the coins and the six jobs have loaded. Helpers write JSON blocking, build pet
 * records with ages relative to now, fetch one loaded pet, and add or reparent UI objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Firebase.Database;
using Firebase.Storage;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The home's data: a signed-in player u1 (500 coins, 3 gems) owning pets 1 (out in the home),
/// 2 (box 1) and 4 (box 2); pet 3 belongs to u2. Pets 1 and 3 have their pictures in storage; the
/// settings are examples/Host/data.json's.
/// </summary>
public abstract class HomeTest : GameTest
{
	/// <summary>
	/// Milliseconds since Utility.EpochStart for a moment the given number of days before now.
	/// DaysAgo(1) is about now minus 86,400,000 ms, and a negative value gives a future time.
	/// </summary>
	protected static long DaysAgo(double days) { return (long)DateTime.UtcNow.AddDays(-days).Subtract(Utility.EpochStart).TotalMilliseconds; }

	/// <summary>
	/// Wait blocks until the write finishes, so the data is present before the caller continues.
	/// </summary>
	protected static void Put(string path, string json) { FirebaseDatabase.DefaultInstance.GetReference(path).SetRawJsonValueAsync(json).Wait(); }

	/// <summary>
	/// Every pet record gets exp 150 and male true. Working and retired default to false.
	/// </summary>
	protected static string Pet(string name, string owner, double days, int level, int likes, int star, int sp = 0, bool working = false, bool retired = false)
	{
		return "{\"name\":\"" + name + "\",\"owner\":\"" + owner + "\",\"time\":" + DaysAgo(days) + ",\"level\":" + level + ",\"exp\":150,\"likes\":" + likes +
			",\"star\":" + star + ",\"sp\":" + sp + ",\"male\":true,\"working\":" + (working ? "true" : "false") + ",\"retired\":" + (retired ? "true" : "false") + "}";
	}

	protected HomeTest()
	{
		LoadHostData();
		Put("bank/u1", "{\"coins\":500,\"gems\":3}");
		Put("pet/publishedPet", "{\"1\":" + Pet("Mochi", "u1", 2, 2, 40, 2, 70) + ",\"2\":" + Pet("Bean", "u1", 40, 1, 5, 0) + ",\"3\":" + Pet("Other", "u2", 1, 1, 0, 0) + ",\"4\":" + Pet("Pip", "u1", 1, 1, 0, 0) + "}");
		// Maps each owned pet id to its box number: 0 is out in the home, 1 and 2 are boxes.
		Put("user-data/pets/u1", "{\"1\":0,\"2\":1,\"4\":2}");
		Texture2D picture = new Texture2D(512, 512);
		picture.SetPixel(0, 0, Color.red);
		FirebaseStorage.DefaultInstance.PutBytes("gs://pet-app-bucket.example/PetImage/1.png", picture.EncodeToPNG());
		FirebaseStorage.DefaultInstance.PutBytes("gs://pet-app-bucket.example/PetImage/3.png", picture.EncodeToPNG());
		DBUserMgr.Instance.UserIdSet("u1");
		Camera.main.gameObject.AddComponent<InputManager>();
		Camera.main.gameObject.AddComponent<PanCamera>();
		// Both conditions are needed. Coins show the bank has loaded for u1, and six jobs show the
		// host settings have loaded.
		Assert.True(Engine.RunUntil(() => DBUserMgr.Instance.Coins == 500 && SettingMgr.Instance.JobList.Count == 6));
	}

	protected static PetInfo Load(int petId)
	{
		PetInfo found = null;
		// The callback fills found, so the engine runs until the pet arrives.
		DBPetMgr.Instance.GetOnePet(petId, true, p => found = p);
		Assert.True(Engine.RunUntil(() => found != null));
		return found;
	}


	/// <summary>
	/// Inserts a new holder object between the text and its former parent and returns the same
	/// text.
	/// </summary>
	protected static Text Under(Text text)
	{
		GameObject holder = new GameObject(text.name + "Holder");
		holder.transform.SetParent(text.transform.parent);
		text.transform.SetParent(holder.transform);
		return text;
	}

	protected static T With<T>(Component c) where T : Component { return c.gameObject.AddComponent<T>(); }

	protected static Text TextUnder(Component c) { Text t = new GameObject("Text", typeof(Text)).GetComponent<Text>(); t.transform.SetParent(c.transform); return t; }
}
