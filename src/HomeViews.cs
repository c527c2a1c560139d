using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The camera's input switch: while frozen, the home's camera does not follow touches. Otherwise a
/// press on a pet or a toy (tagged Petz or Toyz) picks it up (doPickUp) until its release (doDrop);
/// two presses on a pet within half a second call it, and dragging across a pet while pressed pets it.
/// </summary>
public class InputManager : MonoBehaviour
{
	public bool freezeCam;

	GameObject held, lastTapped;
	float lastTapTime = -1f;
	Vector3 pressedAt;

	void Update()
	{
		if (freezeCam)
		{
			return;
		}
		if (Input.GetMouseButtonDown(0))
		{
			GameObject pressed = Pressed();
			if (pressed == null)
			{
				return;
			}
			held = pressed;
			pressedAt = Input.mousePosition;
			PetAI pet = held.GetComponent<PetAI>();
			if (pet != null && lastTapped == held && Time.time - lastTapTime <= 0.5f)
			{
				pet.userDoubleClicked = true;
			}
			lastTapped = held;
			lastTapTime = Time.time;
			held.SendMessage("doPickUp", held, SendMessageOptions.DontRequireReceiver);
		}
		else if (held != null && Input.GetMouseButton(0))
		{
			PetAI pet = held.GetComponent<PetAI>();
			if (pet != null && Input.mousePosition != pressedAt && Pressed() == held)
			{
				pet.pettingMode = true;
			}
		}
		else if (held != null)
		{
			held.SendMessage("doDrop", held, SendMessageOptions.DontRequireReceiver);
			held = null;
		}
	}

	/// <summary>The pet or toy under the pointer, or null.</summary>
	static GameObject Pressed()
	{
		RaycastHit hit;
		if (Physics.Raycast(Camera.main.ScreenPointToRay(Input.mousePosition), out hit) && (hit.transform.CompareTag("Petz") || hit.transform.CompareTag("Toyz")))
		{
			return hit.transform.gameObject;
		}
		return null;
	}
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

	public void doPickUp(GameObject obj)
	{
		didPickUp = true;
	}

	public void doDrop(GameObject obj)
	{
		didPickUp = false;
	}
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
/// Takes a still picture of a pet: its image, at a post's 300 x 300, goes into the Image this shows.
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
				if (sprite2Render.ContainsKey("stillpreview"))
				{
					// A post's picture is 300 x 300 (Post.BuildPreviewSprite), so the pet's 512 x 512 image is scaled down to it.
					Color[] source = petTexture.GetPixels(), pixels = new Color[300 * 300];
					for (int i = 0; i < pixels.Length; i++)
					{
						pixels[i] = source[i / 300 * 512 / 300 * 512 + i % 300 * 512 / 300];
					}
					Texture2D shot = new Texture2D(300, 300, TextureFormat.ARGB32, false) { filterMode = FilterMode.Point };
					shot.SetPixels(pixels);
					shot.Apply();
					image.sprite = Sprite.Create(shot, new Rect(0, 0, 300, 300), new Vector2(0.5f, 0.5f));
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
