using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The camera's input switch: while frozen, the home's camera does not follow touches.
/// </summary>
public class InputManager : MonoBehaviour
{
	public bool freezeCam;
}

/// <summary>
/// Pans the home's camera sideways to a position.
/// </summary>
public class PanCamera : MonoBehaviour
{
	public void panToPos(Vector3 position)
	{
		transform.position = new Vector3(position.x, transform.position.y, transform.position.z);
	}
}

/// <summary>
/// A pet out in the home: what the player is doing with it.
/// </summary>
public class PetAI : MonoBehaviour
{
	public bool pettingMode;
	public bool userDoubleClicked;
	public bool didPickUp;
}

/// <summary>
/// A pet's icon in the home's pet bar; its working mark follows the player's jobs.
/// </summary>
public class PetIconPrefabView : MonoBehaviour
{
	public int PetId;
	public GameObject WorkingIcon;

	public void RecheckJobStatus()
	{
		WorkingIcon.SetActive(DBUserMgr.Instance.UserCurrentJobz.ContainsKey(PetId));
	}
}

/// <summary>
/// Shows one pet: its image and name.
/// </summary>
public class PetView : MonoBehaviour
{
	public Image ImagePet;
	public Text PetName;
	protected PetInfo Pet;

	Texture2D petTexture;
	Dictionary<string, Sprite> sprite2Render;

	public void SetPet(PetInfo pet)
	{
		Pet = pet;
		PetName.text = pet.Name;
		DBPetMgr.Instance.GetPetImage(pet.PetId, () =>
		{
			pet.RebuildAndCreatePreviewSprite(ref petTexture, ref sprite2Render);
			Sprite still;
			if (sprite2Render.TryGetValue("stillpreview", out still))
			{
				ImagePet.sprite = still;
			}
		});
	}
}

/// <summary>
/// A pet to choose: tapping it hands the pet to the chooser it sits in (UI.IClickPetInfo).
/// </summary>
public class SelectPetView : PetView
{
	public enum SelectMode
	{
		Single,
		Multiple,
	}

	public Button ButtonSelect;
	public SelectMode Mode { get; private set; }

	void Start()
	{
		ButtonSelect.onClick.AddListener(() => GetComponentInParent<UI.IClickPetInfo>().OnClickPet(Pet));
	}

	public void SetNormalPet(PetInfo pet)
	{
		SetPet(pet);
	}

	public void SetMode(SelectMode mode)
	{
		Mode = mode;
	}
}

/// <summary>
/// Takes a still picture of a pet: its image goes into the Image this shows.
/// </summary>
public class TakeGifShot : MonoBehaviour
{
	public Image image;

	Texture2D petTexture;
	Dictionary<string, Sprite> sprite2Render;

	public void takePng(int petId)
	{
		DBPetMgr.Instance.GetOnePet(petId, false, pet =>
		{
			if (pet == null)
			{
				return;
			}
			DBPetMgr.Instance.GetPetImage(petId, () =>
			{
				pet.RebuildAndCreatePreviewSprite(ref petTexture, ref sprite2Render);
				Sprite still;
				if (sprite2Render.TryGetValue("stillpreview", out still))
				{
					image.sprite = still;
				}
			});
		});
	}
}

namespace UI
{
	public interface IClickPetInfo
	{
		void OnClickPet(PetInfo petInfo);
	}
}
