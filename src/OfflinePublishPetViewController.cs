using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class OfflinePublishPetViewController : ViewController
{
	public Button ButtonNavigateBack;

	public Button ButtonPublish;

	public Text ButtonText;

	public InputField PetName;

	public Image PetImage;

	public Button ButtonGenderToggle;

	// pet gender toggling
	public GameObject icoFemale;
	public GameObject icoMale;

	public Texture2D changedDog;
	public Texture2D originalDog;

	private bool gender;
	void Start()
	{
		// prep the publish event
		ButtonPublish.onClick.AddListener(OnClickButtonPublish);
		// goback
		ButtonNavigateBack.onClick.AddListener(OnClickButtonBack);

		// random gender
		setRandomGender();

		// add listener (in start()) for toggling pet gender
		ButtonGenderToggle.onClick.AddListener(toggleGender);
	}

	// set the random gender
	private void setRandomGender()
	{
		// Range(1f,2f) on floats is inclusive at both ends, so values below 1.5 keep female and
		// the rest flip to male, roughly half each way.
		float randNum = UnityEngine.Random.Range(1f,2f);
		Debug.Log("rand got "+randNum);
		if(randNum < 1.5f)
		{
			// keep the female icon shown
			return;
		}else
		{
			// toggle everything - male is off as it was in start
			toggleGender();
		}

	}

	/// <summary>
	/// gender false means female is shown; each call flips the flag and both icons together, so
	/// they must start as female on, male off for the flag to match.
	/// </summary>
	void toggleGender()
	{
		// toggle the gender icons visible vs. invisible
		if(gender == false)
		{
			gender = true;
			icoFemale.SetActive(false);
			icoMale.SetActive(true);
		}else
		{
			gender = false;
			icoFemale.SetActive(true);
			icoMale.SetActive(false);
		}
	}

	// start publishing the pet
	void OnClickButtonPublish()
	{
		// disable publish button so we can't hit twice
		ButtonPublish.interactable = false;

		// change text on button
		ButtonText.text = I2.Loc.LocalizationManager.GetTranslation("LOADING");

		// disable go back
		ButtonNavigateBack.interactable = false;
	}

	// go back - to edit color scene
	void OnClickButtonBack()
	{
		// Scene name must match the build settings entry exactly or loading fails at runtime.
		SceneManager.LoadScene("2EditColorScene");
	}
}
