/*
 * Runs a welcome-pack popup with a gift roulette. openGetGift stores the gift number and starts
 * scrambleIcos, which cycles ico1 to ico2 to ico3 with a sound and restarts itself with a
 * shrinking delay. When the roulette finishes, receiveGift shows the matching icon and text and
 * reveals the OK button, and OK or X closes and resets the popup.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class WelcomePackPrefabController : MonoBehaviour
{
    public Button ButtonBuy, ButtonX;
    public GameObject WelcomeHolder;
    public GameObject GetGiftArea;
    public Text TextReceived;
    public Button ButtonOK;
    public GameObject ico1, ico2, ico3, giftbox;
    /// <summary>
    /// lastLoop counts roulette passes made at the floor delay.
    /// </summary>
    int randGift, lastLoop;

    AudioClip sfxBloop, sfxPetPublish;

    // Start is called before the first frame update
    void Start()
    {
        sfxBloop = Resources.Load<AudioClip>("Sound/uisfx/sfxpopin");
        sfxPetPublish = Resources.Load<AudioClip>("Sound/uisfx/sfxpetpublish");
        ButtonOK.onClick.AddListener(closeWelcomePack);
        ButtonX.onClick.AddListener(closeWelcomePack);
    }

    void OnEnable() {
        iTween.PunchScale(WelcomeHolder, new Vector3(0.15f,0.15f), 0.6f);
    }

    public void openGetGift(int rand) {
    	GetGiftArea.SetActive(true);
        giftbox.SetActive(true);
    	randGift = rand;
    	Debug.Log("should get randgift " + randGift);
    	StartCoroutine(scrambleIcos(1.08f));
    }


    void closeWelcomePack() {
    	gameObject.SetActive(false);
    	GetGiftArea.SetActive(false);
    	// Resetting lastLoop makes the next roulette run its full length.
    	lastLoop = 0;
    	TextReceived.text = string.Empty;
    	ButtonOK.gameObject.SetActive(false);
    }

    IEnumerator scrambleIcos(float time2wait) {
    	yield return new WaitForSeconds(time2wait);
        // Sounds play only when the AudioManager object carries an AudioSource.
        if (AudioManager.Instance.GetComponent<AudioSource>() != null) { 
            Debug.Log("play BLOOP");
            AudioManager.Instance.GetComponent<AudioSource>().PlayOneShot(sfxBloop,0.4f);
        }
    	// If none of the three icons is active, the cycle makes no change on that pass.
    	if (ico1.activeSelf) {
    		ico2.SetActive(true);
    		ico1.SetActive(false);
    	} else if (ico2.activeSelf) {
    		ico3.SetActive(true);
    		ico2.SetActive(false);
    	} else if (ico3.activeSelf) {
    		ico1.SetActive(true);
    		ico3.SetActive(false);
    	}

    	// The delay starts at 1.08 s and drops by 0.12 while above 0.35, then by 0.02 while above
    	// 0.1. It then stays at the floor for twelve counted passes before the next pass calls
    	// receiveGift.
    	if (lastLoop >= 12) {
    		receiveGift();
    	} else if (time2wait > 0.35f) {
    		time2wait -= 0.12f;
    		StartCoroutine(scrambleIcos(time2wait));
    	} else if (time2wait > 0.1) {
    		time2wait -= 0.02f;
    		StartCoroutine(scrambleIcos(time2wait));
    	} else {
    		lastLoop++;
    		StartCoroutine(scrambleIcos(time2wait));
    	}


    }

    void receiveGift() {
    	// Any randGift other than 1 or 2 falls through to the third icon.
    	if (randGift == 1) {
    		ico1.SetActive(true);
			ico2.SetActive(false);
			ico3.SetActive(false);
			TextReceived.text = "You received x1 Unicorn Head!";
    	} else if (randGift == 2) {
    		ico1.SetActive(false);
			ico2.SetActive(true);
			ico3.SetActive(false);
			TextReceived.text = "You received x1 Winged Body!";
    	} else {
    		ico1.SetActive(false);
			ico2.SetActive(false);
			ico3.SetActive(true);
			TextReceived.text = "You received x1 Unicorn Tail!";
    	}
        if (AudioManager.Instance.GetComponent<AudioSource>() != null) {
            AudioManager.Instance.GetComponent<AudioSource>().PlayOneShot(sfxPetPublish,0.8f);
        }
    	ButtonOK.gameObject.SetActive(true);
    	// The OK button appears only after the roulette ends, so the popup can be closed with OK
    	// only once the gift is shown.
    	iTween.PunchScale(ButtonOK.gameObject, new Vector3(0.4f,0.4f), 0.5f);
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
