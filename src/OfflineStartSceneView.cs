using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class OfflineStartSceneView : ViewController
{
	public Button StartButton;

	void Start()
	{
		// eventhandler for the button click
		StartButton.onClick.AddListener(OnClickStart);
	}

	// sends us to the first scene
	void OnClickStart()
	{
		// Loads by name, so renaming the scene in build settings breaks this button.
		SceneManager.LoadScene("1CreatePetzScene");
	}

}
