/*
 * Shows one running pet job as a list item: a countdown with a progress slider, the pet and job
 * artwork, and three popups for cancelling, hurrying and collecting. SetUI reads the job's
 * semicolon-separated value and the pet, then fills the row. After that, Update drives a
 * one-second tick coroutine until the slider reaches 1, and setJobComplete reveals the collect
 * button. Server calls on DBUserMgr (gem deductions, job deletion, coin grants) finish through
 * callbacks that update the popups. Reward-ad results only set the AdWatched flag, and Update acts
 * on it on the next frame.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using I2.Loc;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class JobProgressItemView : MonoBehaviour
{
	public Slider TimeSlider;
	[HeaderAttribute("UiSetup")]
	public Text CoinRwd, ExpRwd;
	public Button ButtonHurry;
	public GameObject IcoGem;
	public GameObject IcoAd;
	public Button ButtonCollect, ButtonX;
	public Image PetImage, JobImage;
	public Text PetName, JobTitle;

	[HeaderAttribute("CancelPopup")]
	public GameObject CancelPopup;
	public Button ButtConfirmCancel, ButtCancelX;
	public Text CancelDesc;
	public Image CancelJobIcon;

	[HeaderAttribute("HurryPopup")]
	public GameObject HurryPopup;
	public Button ButtConfirmHurry, ButtCancelHurryX;
	public Text HurryDesc, HurryCost, HurryCoinRwd, HurryExpRwd;
	public Image HurryJobIcon;

	[HeaderAttribute("CollectPopoup")]
	public GameObject CollectSuccessPopup;
	public Button ButtDoubleGem,ButtDoubleAd,ButtCollectOk;
	public Text CollectTitleText;
	public Slider CollectLevelSlider;
	public Text CollectCoinRwd, CollectExpRwd;
	public Image CollectIco, CollectPet;
	public Text CollectLevelText;
	[HeaderAttribute("Wallet")]
	public Text CoinText;
	public Text GemText;

	private PetInfo petCache;
	private Dictionary<string, string> jobList = new Dictionary<string, string>();
	private int expToGain;
	private int coinToGain;
	private KeyValuePair<string, string> jobkvp;
	/// <summary>
	/// Guards Update so only one tickDownTime coroutine is waiting at a time.
	/// </summary>
	private bool isTicking;
	/// <summary>
	/// Required job length in seconds, from the minutes field; tickDownTime uses it to turn the
	/// remaining time into a slider fraction.
	/// </summary>
	private int timeReqSec;

	/// <summary>
	/// Set by the ad callbacks and read in Update; doubleReward decides whether a watched ad
	/// doubles the reward or finishes a hurry.
	/// </summary>
	private bool AdWatched = false;
	private bool doubleReward = false;

	public JobMainController vc;

	// Use this for initialization
	void Start ()
	{
		LayoutRebuilder.ForceRebuildLayoutImmediate (PetName.transform.parent.GetComponent<RectTransform> ());
		ButtonCollect.onClick.AddListener (() => {
			ButtonCollect.interactable = false;
			onCollectJob (false);
		});

		ButtonX.onClick.AddListener (openCloseCancelJob);
	}

	void Update ()
	{
		// An empty label means SetUI has not filled the timer yet, so nothing ticks.
		if (!string.IsNullOrEmpty (TimeSlider.GetComponentInChildren<Text> ().text)) {
			if (!isTicking && TimeSlider.value < 1f) {
				isTicking = true;
				StartCoroutine (tickDownTime (1f));
			}
		}

		// The flag is cleared before acting so each watched ad is handled once.
		if (AdWatched) {
			Debug.Log ("ADWATCHED CALLED, doublereward" + doubleReward);
			AdWatched = false;
			if (doubleReward) {
				doubleReward = false;
				doDoubleReward (0, 0, true);
			} else {
				onHurryFinish ();
			}

		}
	}

	void OnApplicationPause(bool pause){
		if (pause) {
			//Application hibernate
			Debug.Log("job do pause");
		} else {
			//App is resumed
			if (!string.IsNullOrEmpty (TimeSlider.GetComponentInChildren<Text> ().text)) {
				if (TimeSlider.value < 1f) {
					Debug.Log("job do unpause");
					string[] v = jobkvp.Value.Split (';');
					int reqtimemin = int.Parse (v [1]);
					timeReqSec = reqtimemin * 60;
					long stamp = 0;
					if (v.Length >= 6) {
						stamp = long.Parse (v [5].Substring (0, v [5].Length - 3));
					}
					DateTime startTime = FromUnixTime (stamp);
					TimeSpan span = DateTime.UtcNow.Subtract (startTime);
					int totalsec = (int)Math.Round (span.TotalSeconds, 0);
					if (totalsec < timeReqSec) {
					
						int timeleftsec = timeReqSec - totalsec;
						int hours = Mathf.FloorToInt (timeleftsec / 60 / 60);
						int minutes = Mathf.FloorToInt ((timeleftsec - hours * 60 * 60) / 60);
						int seconds = Mathf.FloorToInt (timeleftsec - hours * 60 * 60 - minutes * 60);
						string output = hours.ToString ("00") + ":" + minutes.ToString ("00") + ":" + seconds.ToString ("00");

						TimeSlider.GetComponentInChildren<Text> ().text = output;
						TimeSlider.value = (float)totalsec / timeReqSec;
						Debug.Log ("set new time to " + output);
					} else {
						setJobComplete ();
					}
				}
			}

		}
	}

	void OnEnable ()
	{
		// Coroutines stop when the object is disabled, so isTicking is reset here; otherwise
		// Update would never start a new tick.
		StopAllCoroutines ();
		isTicking = false;
	}

	public void SetUI (PetInfo pet, KeyValuePair<string, string> job)
	{
		petCache = pet;
		jobkvp = job;
		string jobName = job.Key;
		// Fields used: [1] required minutes, [3] coin reward, [4] exp reward and, when present,
		// [5] start stamp.
		string[] jobValue = job.Value.Split (new string[] { ";" }, StringSplitOptions.None);
		int reqTime = int.Parse (jobValue [1]);
		int coinRwd = int.Parse (jobValue [3]);
		int expRwd = int.Parse (jobValue [4]);

		long unixtimePet = pet.CreationTimestamp;
		DateTime dtPet = Utility.EpochStart.AddMilliseconds (unixtimePet).ToLocalTime ();
		DateTime dtNow = DateTime.Now;
		int ageDiff = (int)dtNow.Subtract (dtPet).TotalDays;
		//post skip rule. Pet retired or age > 30
		if (pet.IsRetired || ageDiff > 30 ) {
			expRwd = 0;
		}

		timeReqSec = reqTime * 60;
		expToGain = expRwd;
		coinToGain = coinRwd;
		long stamp = 0;
		if (jobValue.Length >= 6) {
			// Dropping the last three characters turns a millisecond stamp into seconds. With
			// fewer than six fields the stamp stays 0, so the start is Utility.EpochStart itself.
			stamp = long.Parse (jobValue [5].Substring (0, jobValue [5].Length - 3));
		}
		if (expRwd == 0) {
			ExpRwd.transform.parent.gameObject.SetActive (false);
		}
		string spritePath = "Sprites/ico_main/ico_jobz";
		Sprite[] jobSprites = Resources.LoadAll<Sprite> (spritePath);
		// Single throws unless exactly one sprite in the sheet has the lowercased job key as its
		// name.
		JobImage.sprite = jobSprites.Single (sprite => sprite.name == jobName.ToLower ());
		CoinRwd.text = coinRwd.ToString ();
		ExpRwd.text = expRwd.ToString ();
		JobTitle.text = jobName;
		DateTime startTime = FromUnixTime (stamp);
		TimeSpan span = DateTime.UtcNow.Subtract (startTime);
		int totalsec = (int)Math.Round (span.TotalSeconds, 0);
		if (totalsec < timeReqSec) {
			int timeleftsec = timeReqSec - totalsec;
			// Example: 3725 seconds left gives hours 1, minutes 2, seconds 5, shown as "01:02:05".
			int hours = Mathf.FloorToInt (timeleftsec / 60 / 60);
			int minutes = Mathf.FloorToInt ((timeleftsec - hours * 60 * 60) / 60);
			int seconds = Mathf.FloorToInt (timeleftsec - hours * 60 * 60 - minutes * 60);
			string output = hours.ToString ("00") + ":" + minutes.ToString ("00") + ":" + seconds.ToString ("00");

			TimeSlider.GetComponentInChildren<Text> ().text = output;
			// Fraction already done, e.g. 900 of 3600 seconds gives 0.25.
			TimeSlider.value = (float)totalsec / timeReqSec;
		
			int hurryCost = 1;
			bool watchAd = false;
			if (timeReqSec - totalsec > 3600) {
				// One gem for each hour left, rounded up: 7199 seconds left costs 2 gems; anything
				// at or under an hour costs 1.
				hurryCost = Mathf.CeilToInt ((timeReqSec - totalsec) / 3600f);
			} else if (timeReqSec - totalsec < 900) {
				// Under 15 minutes left there is a 22% chance, if a reward video is ready, that
				// hurrying costs an ad instead of a gem; the icons swap to match.
				if (UnityEngine.Random.value < .22f && Advertisements.Instance.IsRewardVideoAvailable ()) {
					watchAd = true;
					IcoAd.SetActive (true);
					IcoGem.SetActive (false);
				}
			}

			ButtonHurry.onClick.AddListener (() => {
				onHurryJob (hurryCost, watchAd);
			});

			// The hurry button stays usable only for a signed-in user who can pay, or when the ad
			// route was chosen.
			if (string.IsNullOrEmpty (DBUserMgr.Instance.SelfUserId) || (!DBUserMgr.Instance.IsGemsEnough (hurryCost) && !watchAd)) {
				ButtonHurry.interactable = false;
			}
		} else {
			setJobComplete ();
		}

		setPet (pet);
	}

	/// <summary>
	/// Takes seconds, unlike the pet creation stamp, which is read as milliseconds.
	/// </summary>
	static DateTime FromUnixTime (long unixTime)
	{
		return Utility.EpochStart.AddSeconds (unixTime);
	}

	void setCancelPopUI ()
	{
		CancelJobIcon.sprite = JobImage.sprite;
		CancelDesc.text = string.Format (LocalizationManager.GetTranslation ("Jobz_CancelDesc"), PetName.text);
	}

	IEnumerator tickDownTime (float time2wait)
	{
		yield return new WaitForSeconds (time2wait);
		isTicking = false;
		if (TimeSlider.value < 1f) {
			// Steps the shown "hh:mm:ss" down by one second and borrows across fields: "00:01:00"
			// becomes "00:00:59". A label without three fields is left alone.
			string[] s = TimeSlider.GetComponentInChildren<Text> ().text.Split (':');
			if (s.Length > 2) {
				int seconds = int.Parse (s [2]) - 1;
				int minutes = int.Parse (s [1]);
				int hours = int.Parse (s [0]);
				if (seconds < 0) {
					seconds = 59;
					minutes--;
					if (minutes < 0) {
						minutes = 59;
						hours--;
					}
				}
				string output = hours.ToString ("00") + ":" + minutes.ToString ("00") + ":" + seconds.ToString ("00");
				TimeSlider.GetComponentInChildren<Text> ().text = output;
				int realseconds = seconds + (minutes * 60) + (hours * 60 * 60);
				// Slider shows elapsed over required, so when the label reaches "00:00:00" the
				// value is 1 and the job completes below.
				TimeSlider.value = (float)(timeReqSec - realseconds) / timeReqSec;
			}

			if (TimeSlider.value >= 1f) {
				setJobComplete ();
			}
		}

	}

	void setJobComplete ()
	{
		// The collect button's visibility doubles as a completed flag, so the tab switch happens
		// only once.
		if (!ButtonCollect.gameObject.activeSelf) {
			ButtonCollect.gameObject.SetActive (true);
			TimeSlider.value = 1;
			TimeSlider.GetComponentInChildren<Text> ().text = LocalizationManager.GetTranslation ("COMPLETE");
			vc.toggleTabs (1);
		}
	}

	void setPet (PetInfo pet)
	{
		// Fills PetTexture and Sprite2Render through ref; GetDefaultImage then reads that
		// dictionary.
		pet.RebuildAndCreatePreviewSprite(ref PetTexture,ref Sprite2Render);
		PetImage.sprite = GetDefaultImage (pet);	
		PetName.text = pet.Name;
		if (pet.GenderIsMale) {
			PetName.color = new Color (111.0f / 255.0f, 183.0f / 255.0f, 1);
		}
	}

	protected Texture2D PetTexture ;
	protected Dictionary<string,Sprite> Sprite2Render;

	Sprite GetDefaultImage (PetInfo pet)
	{
		// Returns null when neither preview is present. It uses "stillpreview" when the pet wears
		// nothing ("-----" or empty) or has no "default" sprite.
		if (!Sprite2Render.ContainsKey("default") && !Sprite2Render.ContainsKey("stillpreview")){
			return null;
		}
		if (string.IsNullOrEmpty (pet.WearingClothesAsString) || pet.WearingClothesAsString == "-----" || !Sprite2Render.ContainsKey("default")) {
			return Sprite2Render["stillpreview"];
		}
		return Sprite2Render["default"];
	}

	void openCloseCancelJob ()
	{
		Debug.Log ("openclosecanceljob");
		// Listeners are cleared on every toggle so repeated opens do not stack handlers.
		ButtCancelX.onClick.RemoveAllListeners ();
		ButtConfirmCancel.onClick.RemoveAllListeners ();
		if (CancelPopup.activeSelf) {
			Debug.Log ("CLOSE cancel job");
			CancelPopup.SetActive (false);
		} else {
			Debug.Log ("OPEN cancel job");
			ButtCancelX.onClick.AddListener (openCloseCancelJob);
			// Confirming closes the popup, deletes the job while the pet stays out of the main
			// scene for now, and destroys this row.
			ButtConfirmCancel.onClick.AddListener (()=>{
				openCloseCancelJob();
				doStopJob(true);
				Destroy(gameObject);
			});
			setCancelPopUI ();
			CancelPopup.SetActive (true);
		}
	}

	void doStopJob (bool spawnPetNow)
	{
		//make sure pet is updated in main
		Action onComplete = () => {
			petCache.IsWorking = false;
			if(spawnPetNow) {
				vc.updateInProgressText();
				spawnPetInMain(petCache);
			}

			ButtCollectOk.gameObject.SetActive(true);
			ButtDoubleGem.gameObject.SetActive(true);
			if(Advertisements.Instance.IsRewardVideoAvailable()){
				Debug.Log("do show REWARD AD BUTTON");
				ButtDoubleAd.gameObject.SetActive (true);
			}else{
				Debug.Log("do NOT show REWARD AD BUTTON");
				ButtDoubleAd.gameObject.SetActive (false);
			}
			// Doubling with gems costs exactly 1 gem, matching onDoubleReward's deduction.
			if (DBUserMgr.Instance.IsGemsEnough (1)) {
				ButtDoubleGem.interactable = true;
			} else {
				ButtDoubleGem.interactable = false;
			}
		};
		DBUserMgr.Instance.DeleteJob (petCache.PetId, onComplete);
	}

	void onHurryFinish ()
	{
		ButtonHurry.interactable = false;
		ButtonHurry.gameObject.SetActive (false);
		ButtonCollect.gameObject.SetActive(true);
		TimeSlider.value = 1;
		TimeSlider.GetComponentInChildren<Text> ().text = LocalizationManager.GetTranslation ("COMPLETE");
		// Marks the job finished both locally and through DBUserMgr, so a reload should not show
		// the countdown again.
		DBUserMgr.Instance.SetJobTimestamp(petCache.PetId);
	}
	void onMutateFinish (int coin, int gem, bool isEnough)
	{
		vc.refreshWallet ();
	}
		
	void OnFinishDeduceBankBalance (int coins, int gems, bool isEnough)
	{
		vc.refreshWallet ();
		// When the gems were short, the popup stays open with confirm disabled and only the close
		// button usable.
		if (!isEnough) {
			ButtonHurry.interactable = false;
			// The popup can still be closed.
			ButtCancelHurryX.interactable = true;
			return;	
		}
		HurryPopup.SetActive (false);
		onHurryFinish ();
	}

	void onHurryJob (int hurryCost, bool watchAd)
	{
		if (watchAd) {
			playRewardAd ();
		} else {
			HurryCost.text = hurryCost.ToString ();
			HurryDesc.text = string.Format (LocalizationManager.GetTranslation ("Jobz_HurryDesc"), PetName.text);
			HurryJobIcon.sprite = JobImage.sprite;
			HurryCoinRwd.text = CoinRwd.text;
			HurryExpRwd.text = ExpRwd.text;
		
			HurryPopup.SetActive (true);
			// Old listeners are removed so each open binds just the current hurryCost.
			ButtConfirmHurry.onClick.RemoveAllListeners ();
			ButtCancelHurryX.onClick.RemoveAllListeners ();
			ButtCancelHurryX.onClick.AddListener (() => {
				HurryPopup.SetActive (false);
			});
			ButtCancelHurryX.interactable = true;
			if (!string.IsNullOrEmpty (DBUserMgr.Instance.SelfUserId) && DBUserMgr.Instance.IsGemsEnough (hurryCost)) {
				ButtConfirmHurry.interactable = true;
				ButtConfirmHurry.onClick.AddListener (() => {
					doHurryJob (hurryCost);
				});
			} else {
				ButtConfirmHurry.interactable = false;
				ButtonHurry.interactable = false;
			}
		}
	}

	void doHurryJob (int hurryCost)
	{
		// Both popup buttons stay disabled until OnFinishDeduceBankBalance answers, which blocks a
		// second deduction.
		ButtConfirmHurry.interactable = false;
		ButtCancelHurryX.interactable = false;
		DBUserMgr.Instance.MutateServerBankBalance (0, -hurryCost, OnFinishDeduceBankBalance);
		// The shown gem count drops at once; the callback then calls vc.refreshWallet.
		GemText.text = (int.Parse (GemText.text) - hurryCost).ToString ();
	}

	void playRewardAd(){
		float timeWatchAdStart = Time.time;
		Debug.Log (Time.time);
		try{
			Advertisements.Instance.ShowRewardedVideo(getRewardsFromVideo);
		}catch(Exception e){
			Debug.Log (Time.time);
			Debug.Log (e.GetType ());
			// When showing the ad throws, at least 28 seconds of elapsed game time still counts as
			// a completed view.
			if(Time.time - timeWatchAdStart > 28) { //saw ad for 28 sec
				AdWatched = true;
			}
		}					
	}

	void getRewardsFromVideo(bool completed, string advertiser){
		try{
				AdWatched = completed;

		}catch(Exception e){
			Debug.Log (e.GetType ());
			Debug.Log (Time.time);
		}

		// A skipped ad re-enables the OK button that onDoubleReward disabled.
		if (!completed) {ButtCollectOk.interactable = true;}
	}

	void onDoubleReward (bool watchAd)
	{
		// Both double buttons are hidden so the reward can be doubled at most once per popup.
		ButtCollectOk.interactable = false;

		ButtDoubleAd.gameObject.SetActive (false);
		ButtDoubleGem.gameObject.SetActive (false);
		if (watchAd) {
			doubleReward = true;
			playRewardAd ();
		} else {
			DBUserMgr.Instance.MutateServerBankBalance (0, -1, doDoubleReward);
			GemText.text = (int.Parse (GemText.text) - 1).ToString ();
		}
	}


	/// <summary>
	/// Also called from Update as (0, 0, true) after a watched ad, so isEnough is true on that
	/// path.
	/// </summary>
	void doDoubleReward(int coin, int gem, bool isEnough){
		vc.refreshWallet ();
		if (!isEnough) {
			return;
		}
		// With secondTime true, onCollectJob grants coins and exp again but does not stop the job
		// or reopen the popup.
		onCollectJob (true);
		ButtCollectOk.interactable = true;
	}

	void onCollectJob (bool secondTime)
	{
		int oldLv = petCache.Level;
		int oldExp = petCache.TotalExpCount;
		// Level is clamped to 1–5 and exp floored at 0 before they feed the slider math.
		oldLv = Mathf.Clamp (oldLv, 1, 5);
		if (oldExp < 0) {
			oldExp = 0;
		}
		Action onPetLevelComplete = () => {
			onPetLevelUp (oldLv, oldExp);
		};

		long unixtimePet = petCache.CreationTimestamp;
		DateTime dtPet = Utility.EpochStart.AddMilliseconds (unixtimePet).ToLocalTime ();
		DateTime dtNow = DateTime.Now;
		int diff = (int)dtNow.Subtract (dtPet).TotalDays;
		// Same 30-day and retired rule as SetUI; no exp is granted and the level bar graphic is
		// hidden.
		if (petCache.IsRetired || diff > 30) {
			CollectLevelSlider.targetGraphic.gameObject.SetActive (false);
		} else {
			CollectLevelSlider.targetGraphic.gameObject.SetActive (true);
			petCache.GainExp (expToGain, onPetLevelComplete);
		}
		// Coins are credited on every collect, including the doubled one.
		DBUserMgr.Instance.MutateServerBankBalance (coinToGain, 0, onMutateFinish);
		if (!secondTime) {
			doStopJob (false);
			setCollectJobPopupUI (oldLv, oldExp);
			openCloseCollectPopup ();
		}
	}

	public void spawnPetInMain (PetInfo pet)
	{
		// Only spawns while fewer than 3 pets are cached in the main scene.
		if (vc.mc.CachePet3D.Count < 3) {
			vc.mc.SpawnSinglePet3D (pet);
		} 
	}

	void openCloseCollectPopup ()
	{
		// Closing is the final step: the pet returns to the main scene and this row is destroyed.
		if (CollectSuccessPopup.activeSelf) {
			vc.updateInProgressText ();
			spawnPetInMain (petCache);
			CollectSuccessPopup.SetActive (false);
			Destroy (gameObject);
		} else {
			ButtCollectOk.onClick.RemoveAllListeners ();
			ButtDoubleAd.onClick.RemoveAllListeners ();
			ButtDoubleGem.onClick.RemoveAllListeners ();
			ButtCollectOk.onClick.AddListener (openCloseCollectPopup);
			ButtDoubleAd.onClick.AddListener (() => {
				onDoubleReward (true);
			});
			ButtDoubleGem.onClick.AddListener (()=>{
				onDoubleReward (false);
			});
			// The buttons start hidden; the doStopJob callback shows them once the job is deleted.
			ButtCollectOk.gameObject.SetActive (false);
			ButtDoubleGem.gameObject.SetActive (false);
			ButtDoubleAd.gameObject.SetActive (false);
			CollectSuccessPopup.SetActive (true);
		}
	}

	void onPetLevelUp (int oldLv, int oldExp)
	{
		Dictionary<int, int> levelExp = SettingMgr.Instance.LevelExp;
		// Progress is measured against the next level's LevelExp entry, with the index clamped to
		// 2–5.
		int lv = oldLv + 1;
		lv = Mathf.Clamp (lv, 2, 5);

		float origValue = 1;
		float newValue = 0;

		if (oldLv < 5) {
			// Example: oldLv 2, oldExp 30, new total 130 and LevelExp[3] of 100 animate from 0.3
			// toward 1.3. At level 5 the bar is just shown full.
			origValue = (float)oldExp / levelExp [lv];
			newValue = (float)petCache.TotalExpCount / levelExp [lv];
			CollectLevelSlider.value = origValue;
			StartCoroutine (updateExpSlider (.02f, origValue, newValue));
		} else {
			CollectLevelSlider.value = origValue;
		}
	}

	IEnumerator updateExpSlider (float time2wait, float origValue, float newValue)
	{
		yield return new WaitForSeconds (time2wait);
		// Adds 0.01 every step until the target is reached.
		origValue = origValue + .01f;
		if (origValue >= newValue) {
			origValue = newValue;
		}
		CollectLevelSlider.value = origValue;

		// On filling, the bar restarts at 0 and the target drops by 1, so a target of 1.3 fills
		// once and then runs on to 0.3.
		if (origValue >= 1f) {
			iTween.PunchScale (CollectLevelSlider.GetComponentInChildren<Text> ().gameObject, new Vector3 (.3f, .3f), 1.2f);
			iTween.PunchScale (CollectPet.gameObject, new Vector3 (.3f, .3f), .6f);
			setLevelTextColor (petCache.Level);
			origValue = 0;
			newValue--;
			StartCoroutine (updateExpSlider (time2wait, origValue, newValue));
		} else if (origValue < newValue) {
			StartCoroutine (updateExpSlider (time2wait, origValue, newValue));
		}
	}

	void setCollectJobPopupUI (int oldLv, int oldExp)
	{
		Dictionary<int, int> levelExp = SettingMgr.Instance.LevelExp;
		int lv = oldLv + 1;
		lv = Mathf.Clamp (lv, 2, 5);
		CollectTitleText.text = string.Format (LocalizationManager.GetTranslation ("Jobz_Complete"), PetName.text);
		// exp
		float newValue = (float)oldExp / levelExp [lv];
		newValue = Mathf.Clamp (newValue, 0, 1);
		CollectLevelSlider.value = newValue;
		setLevelTextColor (oldLv);

		// coin and exp reward
		CollectCoinRwd.text = CoinRwd.text;
		CollectExpRwd.text = ExpRwd.text;
		//pet pic and job icon
		CollectPet.sprite = PetImage.sprite;
		CollectIco.sprite = JobImage.sprite;
	}

	void setLevelTextColor(int lv){
		// Levels 2–5 get their own outline colour; level 1 keeps the existing outline.
		if(lv <= 0){lv = 1;}
		//outline effect color
		//2
		if (lv == 2) {
			CollectLevelSlider.GetComponentInChildren<Text> ().gameObject.GetComponent<Outline> ().effectColor = new Color (83.0f / 255.0f, 153.0f / 255.0f, 0);
		//3
		} else if (lv == 3) {
			CollectLevelSlider.GetComponentInChildren<Text> ().gameObject.GetComponent<Outline> ().effectColor = new Color (224.0f / 255.0f, 153.0f / 255.0f, 0);
		//	4
		} else if (lv == 4) {
		CollectLevelSlider.GetComponentInChildren<Text> ().gameObject.GetComponent<Outline> ().effectColor = new Color (0, 52.0f / 255.0f, 156.0f / 255.0f);
		//5
		} else if (lv == 5) {
		CollectLevelSlider.GetComponentInChildren<Text> ().gameObject.GetComponent<Outline> ().effectColor = new Color (156.0f / 255.0f, 64.0f / 255.0f, 249.0f / 255.0f);
		}
		CollectLevelSlider.GetComponentInChildren<Text> ().text = "Lv." + lv;
	}
}
