/*
 * Lets the player pick one of their own idle pets for a job that has minimum level and like
 * requirements. The caller supplies a "level;likes" string and a callback through PassDownObject.
 * Start reads the owned pet ids, and SetUI spawns a view for each pet that is owned and not
 * working. Clicking a pet either marks it working, passes it to the callback and unloads the
 * scene, or opens a popup naming the first unmet requirement. Back and Escape pass null to the
 * callback instead.
 */
using System; 
using UnityEngine;
using UnityEngine.UI;
using System.Linq;
using System.Collections.Generic;

public class SelectPetPopupViewController : ViewController, UI.IClickPetInfo
{
    public GameObject PetViewPrefab;
    public Transform Transform2SpawnPet;
    public Button ButtonBack; 
    /// <summary>
    /// Keys of the user's pet collection, filled in Start before SetUI walks them.
    /// </summary>
    List<int> petIdList;
    List<SelectPetView> CacheAllView = new List<SelectPetView>();

    // callback after select
    Action<PetInfo> closeScene;

    int lvReq, likeReq;
    public GameObject likeIco, lvIco;
    public Text notEnoughText;
    public Button buttCloseNotEnoughX;
    public GameObject notEnoughPopup;
    void Start()
    {
        ButtonBack.onClick.AddListener(closeJobPopup);
        buttCloseNotEnoughX.onClick.AddListener(closeNotEnough);

        var petIdDict = DBPetMgr.Instance.SelfPetCollection.PetIdDict;
        petIdList = new List<int>(petIdDict.Keys);
        Debug.Log("on pet ownership update");

        SetUI();
    }
    public override void PassDownObject(object[] receiveObjects)
    {
        if(receiveObjects.Length == 0) { return; }
        for(int i = 0; i < receiveObjects.Length; i++)
        {
            var receive = receiveObjects[i];
            if(receive == null) { continue; }
            if(receive is string)
            {
                var recString = (string)receive;
                // Expects a string such as "3;10", which gives lvReq 3 and likeReq 10; it needs at
                // least two parts.
                var recText = recString.Split(new char[]{';'});

                lvReq = int.Parse(recText[0]);
                likeReq = int.Parse(recText[1]);
            }
            else if(receive is Action<PetInfo>)
            {
                closeScene = (Action<PetInfo>)receive;
            }
        }
    }

    void Update() 
    {
        if(Input.GetKeyDown(KeyCode.Escape))
        {
            closeJobPopup();
        }    
    }

    void closeJobPopup()
    {
        // A second call returns here, so the callback and unload run once whether Back or Escape
        // came first.
        if(ButtonBack.interactable == false) { return; }
        ButtonBack.interactable = false; // to prevent double click

        if (closeScene != null) { closeScene(null); }
        UnloadSelfScene();
    }

    void SetUI()
    {
        Debug.Log("select pet popup set ui");
        var userId = DBUserMgr.Instance.SelfUserId;
        for(int i = 0; i < petIdList.Count; i++)
        {
            // Each pet's view is created inside this callback, and only for pets owned by the
            // current user that are not working.
            DBPetMgr.Instance.GetOnePet(petIdList[i], true, (pet)=>
            {
                if(pet.CurrentOwner == userId && !pet.IsWorking)
                {
                    var petViewGO = GameObject.Instantiate(PetViewPrefab, Vector3.zero, Quaternion.identity, Transform2SpawnPet);
                    var selectPetView = petViewGO.GetComponent<SelectPetView>();
                    CacheAllView.Add(selectPetView);

                    selectPetView.SetNormalPet(pet);
                    selectPetView.SetMode(SelectPetView.SelectMode.Single);
                }
            });
        }
    }

    void closeNotEnough()
    {
        if(notEnoughPopup.activeSelf)
        {
            notEnoughPopup.SetActive(false);
        }        
    }
    void openNotEnoughPopup(string type)
    {
        // Ignored while the popup is open, so the shown text stays unchanged.
        if(notEnoughPopup.activeSelf) { return; }
        var notEnough = string.Empty;
        if(type == "level")
        {
            notEnough = "This job requires a minimum level of " + lvReq + ".";
            likeIco.SetActive(false); lvIco.SetActive(true);
        }
        else if(type == "like")
        {
            notEnough = "This job requires a minimum of " + likeReq + " likes.";
            likeIco.SetActive(true); lvIco.SetActive(false);
        }
        else
        {
            notEnough = "Something went wrong! Try again later.";
        }
        notEnoughText.text = notEnough;
        notEnoughPopup.SetActive(true);
    }

    void UI.IClickPetInfo.OnClickPet(PetInfo petInfo)
    {
        var lv = petInfo.Level;
        // Clamped to 1..5 before comparing, so a level 7 pet counts as 5 and fails a requirement
        // of 6.
        lv = Mathf.Clamp(lv, 1, 5);
        if(petInfo.TotalLikeCount >= likeReq && lv >= lvReq)
        {
            // Marks the pet working both locally and through DBPetMgr, so SetUI's IsWorking filter
            // excludes it next time.
            petInfo.IsWorking = true;
            DBPetMgr.Instance.SetJobStatus(petInfo.PetId, true);
            if (closeScene != null) { closeScene(petInfo); }
            UnloadSelfScene();
        }
        else
        {
            var string2Pass = string.Empty;
            // Level is checked first, so a pet that misses both requirements gets the level
            // message.
            if(lv < lvReq)
            {
                string2Pass = "level";
            }
            else if(petInfo.TotalLikeCount < likeReq)
            {
                string2Pass = "like";
            }

            openNotEnoughPopup(string2Pass);
        }
    }
}
