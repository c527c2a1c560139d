/*
 * Runs a step-by-step tutorial overlay. Each step is a string of four semicolon-separated parts:
 * the area and arrow to show, then the area and arrow to hide. doAdvanceTutorial parses that
 * string to toggle children under TutorialHolder. Some step names also set listen flags, which
 * Update polls every frame against pet AI state and the job controller. When the awaited action
 * happens, Update clears the flag and advances to the next step, often after a delay through
 * WaitForTutorial. Update also keeps ButtonHolders active or inactive to match
 * doHideButtonHolders.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class TutorialView : MonoBehaviour {
    public MyHomeViewController vc;
    public GameObject ButtonHolders;
    [Header("HamQ Navigation")]
    public Button HamQHelpButton;
    public GameObject TutorialHolder;
    public GameObject FAQHolder;
    Sprite hamAwake, hamAsleep;
    [Header("JobzAndPetIcons")]
    public JobMainController jc;
    public GameObject PetIconHolder;
    bool listenForPet, listenForCall, listenForPickup, listenForJobPopup, listenForStartJob, listenForPetIcon;
    bool doHideButtonHolders, forceShowPortalHolder;
    public GameObject PetDoor;

    // Start is called before the first frame update
    void Start()
    {
        HamQHelpButton.onClick.AddListener(openCloseTutorialOptions);
    	GetSpritesUsed();
    }

    void GetSpritesUsed() {
    	string path = "Sprites/ico_main/ico_hamq";
    	Sprite[] SpriteSheet = Resources.LoadAll<Sprite>(path);
        string spriteAwake = "ico_hamq_awake";
        string spriteAsleep = "ico_hamq_asleep";

        // Single throws unless the loaded sheet holds exactly one sprite with each name.
        hamAwake = SpriteSheet.Single(s => s.name == spriteAwake);
        hamAsleep = SpriteSheet.Single(s => s.name == spriteAsleep);
    }

    void Update() {
    	// The pet listeners are checked only while this object's Image overlay is disabled, so a
    	// step shown over a blocking overlay cannot advance by touching the pet.
    	if ((listenForPet || listenForPickup || listenForCall) && !GetComponent<Image>().enabled) {
    			for (int i = 0; i < vc.CachePet3D.Count; i++)
    			{
					// Each flag is cleared as soon as it fires, so a step advances once even when
					// several pets satisfy it in the same frame.
					if (listenForPet && vc.CachePet3D[i].GetComponent<PetAI>().pettingMode) {
						listenForPet = false;
						StartCoroutine(WaitForTutorial("Newbie;PetSuccess;0;0", 1.2f));
						Debug.Log("Your petz seems to enjoy that!");
					} else if (listenForCall && vc.CachePet3D[i].GetComponent<PetAI>().userDoubleClicked) {
						listenForCall = false;
						StartCoroutine(WaitForTutorial("Newbie;Pickup;0;0", 1.5f));
					}
					else if (listenForPickup && vc.CachePet3D[i].GetComponent<PetAI>().didPickUp) {
						listenForPickup = false;
						listenForJobPopup = true;
						StartCoroutine(WaitForTutorial("Newbie;PickupSuccess;0;0", 0.25f));						
					}
				}
				// The pet door is flattened to zero height while the pet steps are waiting and is
				// restored to full height in the job-popup branch below.
				if (PetDoor.transform.localScale.y > 0) PetDoor.transform.localScale = new Vector3(1f,0f,1f);
    	} else if (listenForJobPopup && !GetComponent<Image>().enabled) {
    		if (PetDoor.transform.localScale.y < 1) PetDoor.transform.localScale = new Vector3(1f,1f,1f);
    		// The job popup counts as opened when the grandparent of GoOutsideX is active.
    		if (jc.GoOutsideX.gameObject.transform.parent.transform.parent.gameObject.activeSelf) {
    			listenForJobPopup = false;
    			listenForStartJob = true;
    			StartCoroutine(WaitForTutorial("Job;Assign1;0;0", 0.08f));
    			PetDoor.transform.localScale = new Vector3(1f,0f,1f);
    		}
    	} else if (listenForStartJob && jc.ProgressHolder.GetComponent<RectTransform>().anchoredPosition.x <= 1) {
    			listenForStartJob = false;
				doAdvanceTutorial("DarkSlice;JobReceived;Job;Assign3");
				Debug.Log("listened for pet icon, statholder is now active. so forceshowportalholder is " + forceShowPortalHolder);
				forceShowPortalHolder = true;
    	} else if (listenForPetIcon && jc.StatzHolder.activeSelf) {
			listenForPetIcon = false;
			doAdvanceTutorial("DarkSlice;Clothes;DarkSlice;PetIcon");			
    	} 	

    	if (doHideButtonHolders && ButtonHolders.activeSelf)
		{
			ButtonHolders.SetActive(false);
		} else if (!doHideButtonHolders && !ButtonHolders.activeSelf) {
			ButtonHolders.SetActive(true);
		}
    }

    IEnumerator WaitForTutorial(string tut, float time2Wait) {
    	yield return new WaitForSeconds(time2Wait);
    	Debug.Log("waitfortutorial should advance to " + tut);
    	doAdvanceTutorial(tut);
    }

    void openCloseTutorialOptions() {
    	if (FAQHolder.activeSelf) {
    		FAQHolder.SetActive(false);
    	} else {
    		FAQHolder.SetActive(true);
    		iTween.PunchScale(FAQHolder, new Vector3(0.12f,0.12f), 0.6f); // punch button 	
    	}
    }

    public void doAdvanceTutorial(string tutName) {
    	// Pet-dependent steps are rewritten to a "Normal;NoPet" step when CachePet3D is empty,
    	// keeping the previous part of the original string so the old arrow is still hidden.
    	if (tutName == "Newbie;Pet;0;0" || tutName == "Newbie;Pet;Newbie;Welcome3") {
    		Debug.Log("vc cachepet3d count " + vc.CachePet3D.Count);
    		if (vc.CachePet3D.Count > 0) {
    			doHideButtonHolders = true;
    			listenForPet = true;
    		} else if (tutName == "Newbie;Pet;0;0") {
    			tutName = "Normal;NoPet;0;0";
    		} else {
    			tutName = "Normal;NoPet;Newbie;Welcome3";
    		}
    	} else if (tutName == "DarkSlice;PetIcon;0;0") {
    		if (vc.CachePet3D.Count > 0) {
    			listenForPetIcon = true;
			} else {
				tutName = "Normal;NoPet;0;0";
			}
    	}  else if (tutName == "0;0;Newbie;DoubleTap") {
    		listenForCall = true;
    	} else if (tutName == "0;0;Newbie;Pickup") {
    		listenForPickup = true;
    	} else if (tutName == "DarkSlice;JobReceived;Job;Assign3") {
    		doHideButtonHolders = false;
    	}
    	Debug.Log("tutname " + tutName);

    	// tutName must split into at least four parts, otherwise indexing Tut throws. For example,
    	// "Newbie;Pet;0;0" gives main Newbie/Pet and prev "0", so nothing is hidden, the overlay
    	// is enabled, FAQ is closed and Newbie/Pet is shown.
    	string[] Tut = tutName.Split(';');
    	string mainArea = Tut[0];
    	string mainArrow = Tut[1];
    	string prevArea = Tut[2];
    	string prevArrow = Tut[3];

    	string mainActive = mainArrow;
    	string previousActive = prevArrow;
    	bool doShowMain = true;
        bool doShowPrev = true;
        if (mainArea == "0") {
            doShowMain = false;
        }
        if (prevArea == "0") {
            doShowPrev = false;
        }

    	// The camera is frozen for every step and unfrozen only when the main area is "0".
    	Camera.main.GetComponent<InputManager>().freezeCam = true;
    	bool doDisableImg = false;

    	if (mainArea == "Job" || mainArea == "DarkSlice") {
    		doDisableImg = true; 
    	}

    	if (doShowPrev) {
            // Find returns null for a missing child name, so an unknown area or arrow ends in a
            // NullReferenceException.
            TutorialHolder.transform.Find(prevArea).Find(previousActive).gameObject.SetActive(false);
            // The previous area stays active when it matches the main area, so only its arrow is
            // swapped.
            if (prevArea != mainArea) TutorialHolder.transform.Find(prevArea).gameObject.SetActive(false);
        } else {
            if (!doDisableImg) GetComponent<Image>().enabled = true;
            FAQHolder.SetActive(false);
        }

        if (doShowMain) {
    		TutorialHolder.transform.Find(mainArea).gameObject.SetActive(true);
    		TutorialHolder.transform.Find(mainArea).Find(mainActive).gameObject.SetActive(true);
        } else {
            Camera.main.GetComponent<InputManager>().freezeCam = false;
            GetComponent<Image>().enabled = false;
            
        }
    }
}
