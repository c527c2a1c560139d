using System;
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json;
using Firebase.Database;

/// <summary>
/// A pet's record under pet/publishedPet/&lt;petId&gt;; the pet's image is the PNG that DBPetMgr
/// loads into PetImageData.
/// </summary>
public class PetInfo
{
	[JsonIgnore]
	public int PetId;
	[JsonProperty(PropertyName = "name")]
	public string Name;
	[JsonProperty(PropertyName = "owner")]
	public string CurrentOwner;
	/// <summary>
	/// Creation time in milliseconds since 1970 UTC.
	/// </summary>
	[JsonProperty(PropertyName = "time")]
	public long CreationTimestamp;
	[JsonProperty(PropertyName = "level")]
	public int Level = 1;
	[JsonProperty(PropertyName = "exp")]
	public int TotalExpCount;
	[JsonProperty(PropertyName = "likes")]
	public int TotalLikeCount;
	[JsonProperty(PropertyName = "star")]
	public int Star;
	[JsonProperty(PropertyName = "sp")]
	public int Showpoints;
	[JsonProperty(PropertyName = "male")]
	public bool GenderIsMale;
	[JsonProperty(PropertyName = "retired")]
	public bool IsRetired;
	[JsonProperty(PropertyName = "working")]
	public bool IsWorking;
	/// <summary>
	/// The key of the contest the pet is entered in, or empty.
	/// </summary>
	[JsonProperty(PropertyName = "contest")]
	public string JoinedContest;
	[JsonProperty(PropertyName = "clothes")]
	public string WearingClothesAsString;

	static readonly Rect rect = new Rect(0, 0, 512, 512);
	static readonly Vector2 pivot = new Vector2(0.5f, 0.5f);

	/// <summary>
	/// The pet stored under that snapshot, or null when it holds none.
	/// </summary>
	public static PetInfo FromSnapshot(DataSnapshot snapshot)
	{
		if (snapshot.Value == null)
		{
			return null;
		}
		PetInfo pet = JsonConvert.DeserializeObject<PetInfo>(snapshot.GetRawJsonValue());
		pet.PetId = int.Parse(snapshot.Key);
		return pet;
	}

	/// <summary>
	/// Builds the "stillpreview" sprite from the pet's image (and "default" when it wears clothes),
	/// as Post.BuildPreviewSprite does for a post; without the image the sprites stay empty.
	/// </summary>
	public void RebuildAndCreatePreviewSprite(ref Texture2D tex, ref Dictionary<string, Sprite> sprite2Render)
	{
		if (sprite2Render == null)
		{
			sprite2Render = new Dictionary<string, Sprite>();
		}
		byte[] rawData;
		if (!DBPetMgr.Instance.PetImageData.TryGetValue(PetId, out rawData) || rawData == null)
		{
			return;
		}
		if (tex == null)
		{
			tex = new Texture2D(512, 512, TextureFormat.ARGB32, false);
			tex.filterMode = FilterMode.Point;
		}
		if (tex.width != 512 || tex.height != 512)
		{
			tex.Resize(512, 512);
		}
		string texName = PetId.ToString();
		if (tex.name != texName)
		{
			tex.LoadRawTextureData(rawData);
			tex.Apply(false);
			tex.name = texName;
		}
		sprite2Render.Clear();
		Sprite still = Sprite.Create(tex, rect, pivot, 100f, 0, SpriteMeshType.Tight);
		still.name = "stillpreview";
		sprite2Render.Add(still.name, still);
		if (!string.IsNullOrEmpty(WearingClothesAsString) && WearingClothesAsString != "-----")
		{
			Sprite dressed = Sprite.Create(tex, rect, pivot, 100f, 0, SpriteMeshType.Tight);
			dressed.name = "default";
			sprite2Render.Add(dressed.name, dressed);
		}
	}

	/// <summary>
	/// Adds experience and raises the level while the total reaches the next level's total
	/// (SettingMgr.LevelExp), saves both to the record, then calls back on the main thread.
	/// </summary>
	public void GainExp(int exp, Action onFinish)
	{
		TotalExpCount += exp;
		Dictionary<int, int> levelExp = SettingMgr.Instance.LevelExp;
		while (levelExp.ContainsKey(Level + 1) && TotalExpCount >= levelExp[Level + 1])
		{
			Level++;
		}
		Dictionary<string, object> update = new Dictionary<string, object>();
		update["exp"] = TotalExpCount;
		update["level"] = Level;
		DBRef.PetReference.Child("publishedPet/" + PetId).UpdateChildrenAsync(update).ContinueWith(task =>
		{
			if (onFinish != null)
			{
				MainThread.Run(onFinish);
			}
		});
	}
}
