/*
 * Fills one row of a job list with a job's requirements and rewards for a given pet, and lets the
 * player assign that pet to the job. SetUI parses the job's semicolon-separated value, adjusts the
 * row's colours, stars, time unit and experience, loads the matching icon, and enables assignment
 * only for a qualifying pet. Clicking passes the pet and the stored job to the controller and
 * closes the outside popup.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Linq;

public class JobItemView : TableViewCell
{
    public Text TimeReq;
    public Text LvReq;
    public Transform StarArea;
    public Text CoinRwd;
    public Text ExpRwd;
    public Button ButtonAssign;
    public Image JobImage;
    public Text JobTitle;
    public JobMainController vc;
    public GameObject GoOutsidePopup;
    /// <summary>
    /// Set by SetUI and read by OnChoosePet, so SetUI must run before the button can be clicked.
    /// </summary>
    KeyValuePair<string, string> job;
    Dictionary<string, string> jobList = new Dictionary<string, string>();

    void Start()
    {
    }

    public void SetUI (KeyValuePair<string, string> kvp, PetInfo pet)
    {
        job = kvp;
        string jobName = kvp.Key;
        // The value must be level;time;star;coin;exp in that order, e.g. "3;90;2;50;10"; a missing
        // or non-numeric field makes int.Parse throw.
        string[] jobRequirements = kvp.Value.Split(';');
        Debug.Log("SETUI in job item view pet is "+pet.Name);
        int jobLevel = int.Parse (jobRequirements [0]);
        int jobTime = int.Parse (jobRequirements [1]);
        int jobStar = int.Parse (jobRequirements [2]);
        int jobCoin = int.Parse (jobRequirements [3]);
        int jobExp = int.Parse (jobRequirements [4]);


        //check if pet will expire this job
        // CreationTimestamp is taken as Unix epoch milliseconds, e.g. 86400000 is one day after
        // the epoch.
        System.DateTime created = Utility.EpochStart.AddMilliseconds(pet.CreationTimestamp).ToLocalTime();
        System.DateTime today = System.DateTime.Now;
        // Whole days only, truncated: a pet 30.9 days old counts as 30 and still earns experience,
        // while 31 days or retirement sets it to 0.
        int daysold = (int)today.Subtract (created).TotalDays;
        if (pet.IsRetired || daysold > 30) {
            jobExp = 0;
        }

        string tlabel = "m";
        // Time is in minutes; 90 becomes 1 with "h" by integer division, dropping the leftover 30
        // minutes, while 59 stays "59m".
        if (jobTime > 59) {
            jobTime = jobTime / 60;
            tlabel = "h";
        }

        // Only levels 2 to 5 recolour the outlines; any other level keeps the colour already on
        // the components.
        if (jobLevel == 2) {
            LvReq.gameObject.GetComponent<Outline> ().effectColor = new Color (0.32718894f, 0.6f, 0f);
            JobTitle.gameObject.GetComponent<Outline> ().effectColor = new Color (0.32718894f, 0.6f, 0f);
        } else if (jobLevel == 3) {
            LvReq.gameObject.GetComponent<Outline> ().effectColor = new Color (0.8784314f, 0.6f, 0f);
            JobTitle.gameObject.GetComponent<Outline> ().effectColor = new Color (0.8784314f, 0.6f, 0f);
        } else if (jobLevel == 4) {
            LvReq.gameObject.GetComponent<Outline> ().effectColor = new Color (0f, 0.20392157f, 0.6117647f);
            JobTitle.gameObject.GetComponent<Outline> ().effectColor = new Color (0f, 0.20392157f, 0.6117647f);
        } else if (jobLevel == 5) {
            LvReq.gameObject.GetComponent<Outline> ().effectColor = new Color (0.6117647f, 0.2509804f, 0.9764706f);
            JobTitle.gameObject.GetComponent<Outline> ().effectColor = new Color (0.6117647f, 0.2509804f, 0.9764706f);
        }

        //check if EXP should be given
        if (jobExp == 0) {
            // A zero reward hides the whole parent group, not just the text.
            ExpRwd.transform.parent.gameObject.SetActive (false);
        }

        //check stars
        if (jobStar == 0) {
            if(StarArea != null)
                StarArea.gameObject.SetActive (false);
        } else {
            if (StarArea != null) {
                // Every child is hidden first, then the first jobStar children are shown, so
                // jobStar must not exceed the number of children under StarArea.
                List<GameObject> stars = new List<GameObject> ();
                foreach (Transform star in StarArea) {
                    star.gameObject.SetActive (false);
                    stars.Add (star.gameObject);
                }
                for (int i = 0; i < jobStar; i++) {
                    stars [i].SetActive (true);
                }
                // Tints the star area red when the pet has fewer stars than the job needs.
                if (jobStar > pet.Star) {
                    StarArea.GetComponent<Image> ().color = new Color (0.5803922f, 0f, 0f, 0.5019608f);
                }
            }
        }

        //set text fields
        LvReq.text = "Lv." + jobLevel;
        TimeReq.text = jobTime + tlabel;
        CoinRwd.text = jobCoin.ToString ();
        ExpRwd.text = jobExp.ToString ();
        JobTitle.text = jobName;

        string jobFolder = "Sprites/ico_main/ico_jobz";
        Sprite[] jobSprites = Resources.LoadAll<Sprite> (jobFolder);
        // Single throws unless exactly one sprite in the folder is named the lower-cased job name.
        Sprite jobSprite = jobSprites.Single (s => s.name == jobName.ToLower());
        JobImage.sprite = jobSprite;


        // The click listener is attached only when the pet meets the level and star needs and is
        // not working; otherwise the button is disabled.
        if (pet.Level >= jobLevel) {
            if (pet.Star >= jobStar) {
                if (pet.IsWorking == false) {
                    ButtonAssign.onClick.AddListener (() => {
                        OnChoosePet (pet);
                    });
                } else {
                    ButtonAssign.interactable = false;
                }

            } else {
                ButtonAssign.interactable = false;
            }
        } else {
            ButtonAssign.interactable = false;
        }


    }

    void OnChoosePet(PetInfo pet)
    {
        Debug.Log ("CLICKED OnChoosePet--pet is " + pet);
        if (pet == null)
            return;
        // Disabling first stops a second click from assigning the same pet again.
        ButtonAssign.interactable = false;
        Debug.Log ("assign pet " + pet.Name);
        vc.toggleTabs (1);
        vc.GenerateJob (pet, job);
        GoOutsidePopup.SetActive(false);
        // Unfreezes camera input on the main camera once the popup closes.
        Camera.main.GetComponent<InputManager> ().freezeCam = false;

    }

    void Update ()
    {

    }
}
