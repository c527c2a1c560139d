/*
 * Runs a pet job screen. It ranks jobs from a settings table, lists the jobs a chosen pet may
 * take, starts new jobs and restores running ones as progress rows, and slides a progress panel
 * between two positions. Start ranks the jobs once. Each enable waits two seconds, then reads the
 * user's current jobs: it spawns a progress row for each pet the user still owns and deletes the
 * job of any pet owned by someone else. Tapping a pet icon opens a stats panel and an options menu
 * whose buttons are rebound to that pet. GenerateJob refuses a new job once the job count reaches
 * maxJob.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Firebase.Database;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Firebase.Storage;

public class JobMainController : MonoBehaviour
{
    [Header("AssignJobz")] public JobItemView jobItemView;
    public Text AssignTitleText;

    /// <summary>
    /// Once true, doCheckJobStatus returns at once, so enabling the object again does not spawn the
    /// stored jobs a second time.
    /// </summary>
    public bool didSpawnProgress;

    private GameObject currentActivePetIcon;
    /// <summary>
    /// Zero means no pet is selected; closeJobHolder resets it to zero.
    /// </summary>
    private int currentPetId;

    public Transform PetIconArea;

    public Button GoOutsideX;


    [Header("ProgressJobz")] public JobProgressItemView jobProgressView;
    public Button ButtViewProgress;
    public GameObject ProgressHolder;
    public Text InProgressText;

    [Header("ExtraStuff")] public MyHomeViewController mc;


    //stats holder
    public GameObject StatzHolder;
    public StatzItemView statzItemView;

    public Button ButtStatzHolderX;


    public RectTransform PetzOptionsMenu;

    public Button ButtOpenCloset;
    public Button ButtGoToPetPage;
    public Button ButtRecallPet;

    public GameObject TooManyPopup;
    public Button ButtonTooManyX;

    /// <summary>
    /// Set to 5 in Start and compared with the size of userJobList, both in the counter text and in
    /// GenerateJob.
    /// </summary>
    private int maxJob;

    /// <summary>
    /// Job rows built for the selected pet, destroyed and cleared each time another pet's list is
    /// built.
    /// </summary>
    private List<GameObject> CacheJob = new List<GameObject>();
    private Dictionary<string, string> jobList = new Dictionary<string, string>();
    private Dictionary<int, KeyValuePair<string, string>> userJobList = new Dictionary<int, KeyValuePair<string, string>>();

    // An equal score counts as greater, so jobs that score the same are all kept, in the order read.
    private SortedList<int, KeyValuePair<string, string>> sortedJobList =
        new SortedList<int, KeyValuePair<string, string>>(Comparer<int>.Create((a, b) => a == b ? 1 : a.CompareTo(b)));

    // Start is called before the first frame update
    void Start()
    {
        maxJob = 5;
        currentPetId = 0;
        
        ButtStatzHolderX.onClick.AddListener(closeJobHolder);
        // With the default argument of 0, toggleTabs flips the panel between x=0 and x=420.
        ButtViewProgress.onClick.AddListener(()=> toggleTabs(0));

        ButtonTooManyX.onClick.AddListener(openCloseTooManyJobz);
        
        //get list of jobs
        getJobs();
    }

    private void getJobs()
    {
        jobList = SettingMgr.Instance.JobList;
        foreach (var kvp in jobList)
        {
            var splitValue = kvp.Value.Split(';');
            var diffKeyValue = int.Parse(splitValue[0]) * 500 + int.Parse(splitValue[1]) * 10 +
                               int.Parse(splitValue[2]) * 30 - int.Parse(splitValue[3])*2-int.Parse(splitValue[4]);
            sortedJobList.Add(diffKeyValue, kvp);
        }
    }

    private void OnEnable()
    {
        // Coroutines stop when the object is deactivated, so the check runs only if the object
        // stays enabled for the whole two seconds.
        StartCoroutine(waitForJobStatus(2));
    }

    IEnumerator waitForJobStatus(float time2wait)
    {
        yield return new WaitForSeconds(time2wait);
        doCheckJobStatus();
    }
    
    public void refreshWallet()
    {
        mc.refreshWallet();
    }

    public void doCheckJobStatus()
    {
        userJobList = DBUserMgr.Instance.UserCurrentJobz;

        // Does nothing when the user has no jobs or when rows were already spawned.
        if (userJobList.Count <= 0 || didSpawnProgress)
        {
            return;
        }

        foreach (KeyValuePair<int, KeyValuePair<string, string>> userKvp in userJobList)
        {
            Debug.Log("KEYVALUEPAIR PET " + userKvp.Key);
            // A null pet is ignored; an owned pet gets a progress row, and any other pet's job is
            // deleted.
            DBPetMgr.Instance.GetOnePet(userKvp.Key, false, (petInfo) =>
            {
                if (petInfo != null)
                {
                    if (petInfo.CurrentOwner == DBUserMgr.Instance.SelfUserId)
                    {
                        SpawnExistingJob(petInfo, userKvp.Value);
                        didSpawnProgress = true;
                    }
                    else
                    {
                        DBUserMgr.Instance.DeleteJob(petInfo.PetId, null);
                    }
                }
            });
        }
        // Uses userJobList as read above, so the counter reflects every stored job, including
        // those being deleted.
        updateInProgressText();
    }

    public void SpawnStatzForPet(PetInfo pet, GameObject petIcon)
    {
        Debug.Log("Spawn Statz for pet " + pet.Name);
        if (currentActivePetIcon != null)
        {
            Debug.Log("currentactivepeticon not null");
            currentActivePetIcon.transform.localScale = new Vector3(1, 1, 1);
        }

        // A second tap on the already selected pet while the menu is open closes the menu and
        // stats instead of reopening them.
        if (currentPetId > 0 && currentPetId == pet.PetId && PetzOptionsMenu.gameObject.activeSelf)
        {
            Debug.Log("currentpetid same as petid and job holder active " + StatzHolder.activeSelf + " so closejob holder??");
            
            toggleTabs(2);
            closeJobHolder();
            return;
        }

        currentPetId = pet.PetId;
        currentActivePetIcon = petIcon;
        currentActivePetIcon.transform.localScale = new Vector3(1.2f, 1.2f, 2f);
        // Clearing listeners before adding them makes each button act only on the pet now
        // selected.
        ButtOpenCloset.onClick.RemoveAllListeners();
        ButtGoToPetPage.onClick.RemoveAllListeners();
        ButtRecallPet.onClick.RemoveAllListeners();

        ButtOpenCloset.onClick.AddListener(() =>
        {
            closeJobHolder();
            mc.openClothesCloset(pet);
        });
        
        ButtRecallPet.onClick.AddListener(() =>
        {
            closeJobHolder();
            mc.DeleteSinglePet(pet);
        });
        
        ButtGoToPetPage.onClick.AddListener(() =>
        {
            mc.OnClickVisitPet(pet);
        });
        
        
        
        PetzOptionsMenu.gameObject.SetActive(true);
        
        statzItemView.setStatz(pet);

        Debug.Log("StatzHolder is active:" + StatzHolder.activeSelf);
        if (!StatzHolder.activeSelf)
        {
            StatzHolder.SetActive(true);
            Debug.Log("pet is " + pet.Name);
            iTween.PunchScale(StatzHolder, new Vector3(0.15f, 0.15f), 0.6f);
        }
        // Icons are matched by name against the pet id; if several match, the camera pans to each
        // in turn and the last match wins.
        GameObject[] petzIconArray = GameObject.FindGameObjectsWithTag("Petz");
        Debug.Log("petzlist count " + petzIconArray.Length);
        for (int i = 0; i < petzIconArray.Length; i++)
        {
            if (petzIconArray[i].name == pet.PetId.ToString())
            {
                Camera.main.GetComponent<PanCamera>().panToPos(petzIconArray[i].transform.localPosition);
            }
        }

        toggleTabs(2);
    }

    public void SpawnAvailableJobzForPet(PetInfo pet)
    {
        // Rebound for each pet so the close button returns that pet to the main view.
        GoOutsideX.onClick.RemoveAllListeners();
        GoOutsideX.onClick.AddListener(()=> jobProgressView.spawnPetInMain(pet));

        for (int i = 0; i < CacheJob.Count; i++)
        {
            Destroy(CacheJob[i]);
        }
        CacheJob.Clear();

        int petLevel = pet.Level;

        AssignTitleText.text = "Assign Jobz for " + pet.Name;
        // A working pet gets no rows, so its list is only cleared.
        if (!pet.IsWorking)
        {
            // Clamping lets a level 8 pet see jobs up to level 5 and a level 0 pet see level 1
            // jobs.
            petLevel = Mathf.Clamp(pet.Level, 1, 5);
            // Rebuilds the ranking if it is empty.
            if (sortedJobList.Count <= 0)
            {
                getJobs();
            }
            for (int i = 0; i < sortedJobList.Count; i++)
            {
                var splitValue = sortedJobList.Values[i].Value.Split(';');
                if (int.Parse(splitValue[0]) <= petLevel)
                {
                    var temp_row = Instantiate(jobItemView.gameObject, Vector3.zero, Quaternion.identity,
                        jobItemView.transform.parent);
                    temp_row.GetComponent<JobItemView>().SetUI(sortedJobList.Values[i], pet);
                    temp_row.SetActive(true);
                    CacheJob.Add(temp_row);
                }
            }
        }
    }

    public void closeJobHolder()
    {
        Debug.Log("close job holder");
        currentPetId = 0;
        PetzOptionsMenu.gameObject.SetActive(false);

        if (currentActivePetIcon != null)
        {
            currentActivePetIcon.transform.localScale = new Vector3(1f, 1f, 1f);
        }

        StatzHolder.SetActive(false);
    }

    public void updateInProgressText()
    {
        userJobList = DBUserMgr.Instance.UserCurrentJobz;
        // Shows, for example, "IN PROGRESS 3/5".
        InProgressText.text = string.Format("IN PROGRESS {0}/{1}", userJobList.Count, maxJob);
        PetIconPrefabView[] petIconz = PetIconArea.GetComponentsInChildren<PetIconPrefabView>();
        foreach (var petIcon in petIconz)
        {
            petIcon.RecheckJobStatus();
        }

        // With no jobs, the panel is moved to x=420 and then hidden.
        if (userJobList.Count <= 0)
        {
            toggleTabs(2);
            ProgressHolder.SetActive(false);
        }

        mc.refreshWallet();
    }

    private void openCloseTooManyJobz()
    {
        if (TooManyPopup.activeSelf)
        {
            TooManyPopup.SetActive(false);
        }
        else
        {
            TooManyPopup.SetActive(true);
        }
    }

    /// <summary>
    /// With 0, a panel beyond x=20 moves to x=0; otherwise, one below x=400 moves to x=420. With 1,
    /// the panel is activated and moves only toward x=0, which also closes the stats panel. With 2,
    /// it moves only toward x=420. A panel already at the target stays put.
    /// </summary>
    public void toggleTabs(int forceOpen = 0)
    {
        if (forceOpen == 1)
        {
            ProgressHolder.SetActive(true);
        }
        Vector3 closePos = new Vector3(0, -120f, 0);
        Vector3 openPos = new Vector3(420, -120f, 0);
        Vector3 shakeVal = new Vector3(100, 0, 0);

        if (ProgressHolder.GetComponent<RectTransform>().anchoredPosition.x > 20 && forceOpen != 2)
        {
            Debug.Log("force open the tab");
            ProgressHolder.GetComponent<RectTransform>().anchoredPosition = closePos;
            iTween.PunchPosition(ProgressHolder, shakeVal, 0.6f);
            if (forceOpen == 1)
            {
                closeJobHolder();
            }
        }

        else if (ProgressHolder.GetComponent<RectTransform>().anchoredPosition.x < 400 && forceOpen != 1)
        {
            Debug.Log("force close the tab");
            ProgressHolder.GetComponent<RectTransform>().anchoredPosition = openPos;
            iTween.PunchPosition(ProgressHolder, shakeVal, 0.3f);
        }
    }

    public void GenerateJob(PetInfo pet, KeyValuePair<string, string> job)
    {
        // The count comes from the last read of userJobList. At the limit, the pet is spawned back
        // in 3D and the popup is toggled.
        if (userJobList.Count >= maxJob)
        {
            Debug.Log("toooo many jobz");
            mc.SpawnSinglePet3D(pet);
            openCloseTooManyJobz();
            return;
        }
        StatzHolder.SetActive(false);

        // Milliseconds since Utility.EpochStart are appended as an extra field; only the progress
        // row gets this value, and CreateJob receives the job as passed in.
        var currentTime = (long)(DateTime.UtcNow.Subtract(Utility.EpochStart)).TotalMilliseconds;

        string v = job.Value + ";" + currentTime;
        KeyValuePair<string, string> jobKeyValue = new KeyValuePair<string, string>(job.Key, v);

        var temp_row = Instantiate(jobProgressView.gameObject, Vector3.zero, Quaternion.identity,
            jobProgressView.transform.parent);
        temp_row.GetComponent<JobProgressItemView>().SetUI(pet, jobKeyValue);
        // Named by pet id, the same naming used to find pet icons.
        temp_row.name = pet.PetId.ToString();
        temp_row.SetActive(true);

        pet.IsWorking = true;
        didSpawnProgress = true;
        Debug.Log("start pet " + pet.Name + " on job " + job.Key);

        //write into database to start countdown
        Action callback = () =>
        {
            updateInProgressText();
        };
        // Refreshes the counter, the icons and the wallet after the database call.
        DBUserMgr.Instance.CreateJob(pet.PetId, job, callback);
    }

    void SpawnExistingJob(PetInfo pet, KeyValuePair<string, string> job)
    {
        Debug.Log("spawn existing pet " + pet.Name + " on job " + job.Key);
        // Restored rows need the panel active to be seen.
        if (!ProgressHolder.activeSelf)
        {
            ProgressHolder.SetActive(true);
        }

        var temp_row = Instantiate(jobProgressView.gameObject, Vector3.zero, Quaternion.identity,
            jobProgressView.transform.parent);
        temp_row.GetComponent<JobProgressItemView>().SetUI(pet, job);
        temp_row.name = pet.PetId.ToString();
        temp_row.SetActive(true);

    }
    
    private void Update()
    {
    }
}
