/*
 * Pet loading screen whose back and test buttons both run an optional close callback and then
 * unload this scene.
 */
using System;
using I2.Loc;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class LoadPetViewController : ViewController
{
	public GameObject PetViewPrefab;
	public Transform Transform2SpawnPet;
	public Button ButtonBack;
	public Button TestPetButton;
	public PetBrowserTableViewController BrowserTableView;
	/// <summary>
	/// Holds the last non-null Action from PassDownObject; either button calls it before
	/// UnloadSelfScene.
	/// </summary>
	private Action closeScene;

	void Start ()
	{
		ButtonBack.onClick.AddListener (OnClickButtonBack);
		TestPetButton.onClick.AddListener (loadThisPet);
	}

	void loadThisPet(){
		if(closeScene != null){
			closeScene ();
		}
		UnloadSelfScene ();
	}

	public override void PassDownObject(object[] receiveObjects)
	{
		if (receiveObjects.Length == 0) {
			return;
		}

		for (int i = 0; i < receiveObjects.Length; i++) {
			if (receiveObjects [i] == null) {
				continue;
			}

			// When several Actions are passed, the last one wins.
			if (receiveObjects [i] is Action) {
				closeScene = (Action)receiveObjects [i];
			} 

		}
	}

	void OnClickButtonBack ()
	{
		if(closeScene != null){
			closeScene ();
		}
		UnloadSelfScene ();
	}
}
