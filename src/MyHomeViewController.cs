using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The home screen: the pets out in the home (at most three), the wallet, and the doors to the
/// closet, a pet's page and the pet browser.
/// </summary>
public class MyHomeViewController : ViewController
{
	public Text CoinText;
	public Text GemText;
	/// <summary>
	/// The object each pet out in the home is made from; it carries a PetAI.
	/// </summary>
	public GameObject Pet3DPrefab;
	public Transform PetArea;

	/// <summary>
	/// How many popups are open over the home.
	/// </summary>
	public int HavePopups;

	public List<GameObject> CachePet3D = new List<GameObject>();

	/// <summary>
	/// Opening the home puts out the player's pets that are in box 0, at most three.
	/// </summary>
	void Start()
	{
		Dictionary<int, int> pets = DBPetMgr.Instance.SelfPetCollection.PetIdDict;
		if (pets == null)
		{
			return;
		}
		foreach (int petId in pets.Where(p => p.Value == 0).Select(p => p.Key).Take(3).ToList())
		{
			DBPetMgr.Instance.GetOnePet(petId, false, pet =>
			{
				if (pet != null)
				{
					SpawnSinglePet3D(pet);
				}
			});
		}
	}

	/// <summary>
	/// Puts the pet out in the home (box 0).
	/// </summary>
	public void SpawnSinglePet3D(PetInfo pet)
	{
		string petName = pet.PetId.ToString();
		if (CachePet3D.Exists(p => p != null && p.name == petName))
		{
			return;
		}
		GameObject pet3D = Instantiate(Pet3DPrefab, PetArea);
		pet3D.name = petName;
		pet3D.tag = "Petz";
		pet3D.SetActive(true);
		CachePet3D.Add(pet3D);
		DBRef.UserDataReference.Child("pets/" + DBUserMgr.Instance.SelfUserId + "/" + petName).SetValueAsync(0);
	}

	/// <summary>
	/// Takes the pet back from the home to the first box.
	/// </summary>
	public void DeleteSinglePet(PetInfo pet)
	{
		string petName = pet.PetId.ToString();
		GameObject pet3D = CachePet3D.Find(p => p != null && p.name == petName);
		if (pet3D != null)
		{
			CachePet3D.Remove(pet3D);
			Destroy(pet3D);
		}
		DBRef.UserDataReference.Child("pets/" + DBUserMgr.Instance.SelfUserId + "/" + petName).SetValueAsync(1);
	}

	public void refreshWallet()
	{
		CoinText.text = DBUserMgr.Instance.Coins.ToString();
		GemText.text = DBUserMgr.Instance.Gems.ToString();
	}

	public void openClothesCloset(PetInfo pet)
	{
		LoadScene(eScene.ClothesCloset, pet);
	}

	public void OnClickVisitPet(PetInfo pet)
	{
		LoadScene(eScene.PetPage, pet);
	}

	public void OnClickPetBrowser()
	{
		LoadScene(eScene.PetBrowser);
	}
}
