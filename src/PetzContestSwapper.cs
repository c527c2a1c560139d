/*
 * Lets the player pick one of their own pets from one of four storage boxes and enter it into a
 * contest for a fee. doEnable is the entry point: it reads the contest's coin, gem and star
 * requirements, groups pet ids by box and shows box 0. SpawnPetBox builds a view for each eligible
 * pet and dims those that fail an entry rule. doChoosePet applies the same rules to set the
 * confirm button's text and state. Confirming deducts the fee on the server, asks the contest to
 * add the pet, and then fills the placement slot button that opened the swapper.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class PetzContestSwapper : MonoBehaviour
{
    [Header("Navigation")]
    public Button ButtConfirmEnterPet;
    public Image ChosenPetImg;
    public PetInfo ChosenPetInfo;
    public GameObject SwapperCageObj;
    public Button ButtonCoin;
    public Button ButtonGem;
    public Button ButtonX;
    /// <summary>
    /// Entry fees copied from the contest setting in doEnable; doEnterPet deducts both, and
    /// doChoosePet checks both against the wallet.
    /// </summary>
    public int coinCost;
    public int gemCost;
    /// <summary>
    /// Minimum star count a pet needs; pets below it are dimmed and cannot be confirmed.
    /// </summary>
    int starNeed;
    public GameObject PriceHolder;
    public RareStarSliderView StarView;

    [Header("Pet Cage")]
    List<int> activePetz = new List<int>();
    /// <summary>
    /// Pet ids grouped by box index 0 to 3, rebuilt by initSpawnPetBox.
    /// </summary>
    List<List<int>> boxPetz = new List<List<int>>();
    /// <summary>
    /// Views currently spawned under PetPool, destroyed whenever another box is shown.
    /// </summary>
    List<PetView> CachePetBox = new List<PetView>();
    Dictionary<int, int> petBox = new Dictionary<int, int>();
    public Transform PetPool;
    public GameObject PetInCagePrefab;
    public Button[] BoxButtons;

    bool isSpawningPetz = false;
    /// <summary>
    /// Box whose views are being built; pet lookups that come back for any other box are dropped.
    /// </summary>
    int shownBox;

    // Start is called before the first frame update
    void Start()
    {
        ButtonX.onClick.AddListener(doCloseSwapperX);
        ButtConfirmEnterPet.onClick.AddListener(doEnterPet);
        ButtConfirmEnterPet.gameObject.GetComponentInChildren<Text>().text = I2.Loc.LocalizationManager.GetTranslation("Contest_SelectEnter");
        refreshWallet();
    }

    Contest CacheContest;
    /// <summary>
    /// Placement slot button that opened the swapper; it is re-enabled on close by X and filled
    /// after a successful entry.
    /// </summary>
    Button addPetButton;
    public void doEnable(Contest contest, Button button)
    {
        CacheContest = contest;
        ContestSetting cs = CacheContest.GetSetting();
        // A null button keeps the slot from the previous call.
        if (button != null)
        {
            addPetButton = button;   
        }
        // Costs and stars are read before initSpawnPetBox and SpawnPetBox, because the price label
        // and pet dimming use them.
        coinCost = cs.RequiredCoins;
        gemCost = cs.RequiredGems;
        starNeed = cs.RequiredStar; 
        StarView.ResetUI();
        StarView.SetStar(starNeed);
        initSpawnPetBox();
        SpawnPetBox(0);
    }

    void initSpawnPetBox()
    {
        boxPetz.Clear();
        activePetz.Clear();
        for (int i = 0; i < 4; i++)
        {
            boxPetz.Add(new List<int>());
        }
        // Each pet id maps to its box index; ids whose box is not 0 to 3 are left out.
        petBox = DBPetMgr.Instance.SelfPetCollection.PetIdDict; // key petId, value boxid
        foreach (var id in petBox.Keys)
        {
            // Box 0 takes at most four ids: the count check passes while it holds 0 to 3, so the
            // fifth and later ids are skipped.
            if (petBox[id] == 0)
            { if (boxPetz[0].Count <= 3)
                    boxPetz[0].Add(id);
            }
            else if (petBox[id] == 1)
                boxPetz[1].Add(id);
            else if (petBox[id] == 2)
                boxPetz[2].Add(id);
            else if (petBox[id] == 3)
                boxPetz[3].Add(id);
        }
        // Each box list is reversed, so pets show in the opposite order of the dictionary's
        // enumeration.
        foreach(List<int> pl in boxPetz)
        {
            pl.Reverse();
        }

        // Only one price is shown: coins when set, otherwise gems, otherwise a coin icon with 0
        // for a free entry.
        if (coinCost > 0)
        {
            PriceHolder.transform.Find("Coin").gameObject.SetActive(true);
            PriceHolder.transform.Find("Gem").gameObject.SetActive(false);
            PriceHolder.GetComponentInChildren<Text>().text = coinCost.ToString(); 
        }
        else if (gemCost > 0)
        {
            PriceHolder.transform.Find("Coin").gameObject.SetActive(false);
            PriceHolder.transform.Find("Gem").gameObject.SetActive(true);
            PriceHolder.GetComponentInChildren<Text>().text = gemCost.ToString();
        }
        else // free spot
        {
            coinCost = 0;
            PriceHolder.transform.Find("Coin").gameObject.SetActive(true);
            PriceHolder.transform.Find("Gem").gameObject.SetActive(false); 
            PriceHolder.GetComponentInChildren<Text>().text = coinCost.ToString();
        }
    }

    #region button listener
    void doCloseSwapper()
    {
        // Closing resets the confirm button to its default disabled state and hides the chosen pet
        // and the cage.
        ButtConfirmEnterPet.interactable = false;
        ButtConfirmEnterPet.gameObject.GetComponentInChildren<Text>().text = I2.Loc.LocalizationManager.GetTranslation("Contest_SelectEnter");
        ChosenPetImg.gameObject.SetActive(false);
        SwapperCageObj.SetActive(false);
    }
    void doCloseSwapperX()
    {
        // Only the X path re-enables the slot button that opened the swapper.
        addPetButton.interactable = true;
        doCloseSwapper();
    }

    #region enter pet
    void finishEnterContest()
    { 
        Debug.Log("currently entering contest from swapper, has " + CacheContest.SelfJoinedPet.Count + " joined in this contest");
        // The slot view is cleared and then caches the chosen pet for this contest; the next slot,
        // if any, is prepared as an empty slot for the same contest.
        addPetButton.GetComponent<ContestPetPlacementSlotView>().ResetUI();
        addPetButton.GetComponent<ContestPetPlacementSlotView>().Cache(ChosenPetInfo.PetId, 0, CacheContest);
        if (addPetButton.GetComponent<ContestPetPlacementSlotView>().NextPetButton != null)
        {
            addPetButton.GetComponent<ContestPetPlacementSlotView>().NextPetButton.CacheEmpty(CacheContest);
        }
        doCloseSwapper();
    }

    void doEnterPet()
    {
        Debug.Log("YO try enter pet " + ChosenPetInfo.Name + ", go deduct fee");
        // Disabled right away so the fee is not requested twice; if either balance is short, no
        // request is made and the button stays disabled.
        ButtConfirmEnterPet.interactable = false;
         
        if (DBUserMgr.Instance.IsCoinsEnough(coinCost) &&
            DBUserMgr.Instance.IsGemsEnough(gemCost))
        {
            DBUserMgr.Instance.MutateServerBankBalance(-coinCost, -gemCost, OnFinishDeduceBankBalance);
        }

    }

    /// <summary>
    /// Server reply to the fee deduction: on success the contest joins the pet and
    /// finishEnterContest runs when that completes, otherwise the swapper closes. The wallet labels
    /// refresh in both cases.
    /// </summary>
    void OnFinishDeduceBankBalance(int coins, int gems, bool isEnough)
    {
        Debug.Log("coins " + coins + ", gems " + gems + ", isEnough " + isEnough);
        if (isEnough)
        {
            CacheContest.PetJoinContest(ChosenPetInfo, finishEnterContest);
            Debug.Log("successfully deducted entry fee, enter pet " + ChosenPetInfo.Name);
        }
        else
        {
            doCloseSwapper();
            Debug.Log("couldn't deduct entry fee, couldn't enter pet " + ChosenPetInfo.Name);
        }
        refreshWallet();
    }
    #endregion
    #endregion

    public void SpawnPetBox(int boxId)
    {
        Debug.Log("spawnpetbox boxid " + boxId);
        // Re-entry guard; the flag is cleared at the end of this method.
        if (isSpawningPetz)
            return;

        isSpawningPetz = true;
        shownBox = boxId;
        // The shown box's button is disabled and the other three are enabled, so the current box
        // cannot be reselected.
        if (boxId == 0)
        {
            BoxButtons[0].interactable = false;
            BoxButtons[1].interactable = true;
            BoxButtons[2].interactable = true;
            BoxButtons[3].interactable = true;
        }
        if (boxId == 1)
        {
            BoxButtons[1].interactable = false;
            BoxButtons[0].interactable = true;
            BoxButtons[2].interactable = true;
            BoxButtons[3].interactable = true;
        }
        if (boxId == 2)
        {
            BoxButtons[2].interactable = false;
            BoxButtons[0].interactable = true;
            BoxButtons[1].interactable = true;
            BoxButtons[3].interactable = true;
        }
        if (boxId == 3)
        {
            BoxButtons[3].interactable = false;
            BoxButtons[0].interactable = true;
            BoxButtons[1].interactable = true;
            BoxButtons[2].interactable = true;
        }

        // Views of the previous box are destroyed before new ones are requested.
        for (int i = 0; i < CachePetBox.Count; i++)
        {
            Destroy(CachePetBox[i].gameObject);
        }
        CachePetBox.Clear();
        for (int i = 0; i < boxPetz[boxId].Count; i++)
        {
            DBPetMgr.Instance.GetOnePet(boxPetz[boxId][i], false, (petInfo) =>
            {
                // Only pets the user owns that are neither working nor retired get a view, and only
                // while their box is the one shown.
                if (boxId == shownBox && petInfo.CurrentOwner == DBUserMgr.Instance.SelfUserId && !petInfo.IsWorking && !petInfo.IsRetired)
                {
                    GameObject petInCage = Instantiate(PetInCagePrefab, Vector3.zero, Quaternion.identity, PetPool);
                    PetView petView = petInCage.GetComponent<PetView>();
                    CachePetBox.Add(petView);
                     
                    petView.SetPet(petInfo);
                    petView.ImagePet.color = Color.white;  

                    // check Pet age
                    // CreationTimestamp is milliseconds since the Unix epoch in UTC, turned into
                    // local time.
                    DateTime petCreationDate = Utility.EpochStart.AddMilliseconds(petInfo.CreationTimestamp).ToLocalTime();
                    // Age in whole days, truncated: 30.9 days gives 30 and is allowed, while 31.2
                    // gives 31 and counts as too old.
                    int petAge = (int)DateTime.Now.Subtract(petCreationDate).TotalDays;

                    // Pets already entered, below the star requirement or older than 30 days are
                    // still listed but drawn semi-transparent.
                    if (!string.IsNullOrEmpty(petInfo.JoinedContest) || petInfo.Star < starNeed || petAge > 30)
                        petView.ImagePet.color = new Color(1, 1, 1, 0.4117647f); 
                     
                    // The listener captures this pet's info, image and age for doChoosePet.
                    petView.GetComponentInChildren<Button>().onClick.AddListener(() => { doChoosePet(petInfo, petView.ImagePet, petAge); });
                }
            });
        }
        isSpawningPetz = false;
    }

    /// <summary>
    /// Sets the chosen pet and uses the confirm button to say why it cannot be entered. Checks run
    /// in the order age, existing entry, stars, funds, so a 40-day-old pet already in a contest
    /// shows the too-old text.
    /// </summary>
    private void doChoosePet(PetInfo pet, Image petImg, int petAge)    // disabled button should display reason
    {
        Debug.Log("do choose pet!" + pet.Name);
        ChosenPetImg.sprite = petImg.sprite;
        ChosenPetInfo = pet;
        ChosenPetImg.gameObject.SetActive(true);
        if (petAge > 30)
        {
            ButtConfirmEnterPet.gameObject.GetComponentInChildren<Text>().text = I2.Loc.LocalizationManager.GetTranslation("Contest_TooOld");
            ButtConfirmEnterPet.interactable = false;
        }
        else if (!string.IsNullOrEmpty(pet.JoinedContest))
        {
            ButtConfirmEnterPet.gameObject.GetComponentInChildren<Text>().text = I2.Loc.LocalizationManager.GetTranslation("Contest_AlreadyEntered");
            ButtConfirmEnterPet.interactable = false;
        }
        else if (pet.Star < starNeed)
        {
            ButtConfirmEnterPet.gameObject.GetComponentInChildren<Text>().text = I2.Loc.LocalizationManager.GetTranslation("Contest_NotEnoughStar");
            ButtConfirmEnterPet.interactable = false;
        }
        else if (DBUserMgr.Instance.SelfUserId != null &&
            DBUserMgr.Instance.IsCoinsEnough(coinCost) &&
            DBUserMgr.Instance.IsGemsEnough(gemCost))
        {
            ButtConfirmEnterPet.gameObject.GetComponentInChildren<Text>().text = I2.Loc.LocalizationManager.GetTranslation("Contest_SelectEnter");
            ButtConfirmEnterPet.interactable = true;
        }
        else
        {
            ButtConfirmEnterPet.gameObject.GetComponentInChildren<Text>().text = I2.Loc.LocalizationManager.GetTranslation("Wallet_NotEnough");
            ButtConfirmEnterPet.interactable = false;
        }
    }

    void refreshWallet()
    {
        // Without a signed-in user id, both balances show 0.
        if (DBUserMgr.Instance.SelfUserId != null)
        {
            ButtonCoin.GetComponentInChildren<Text>().text = DBUserMgr.Instance.Coins.ToString();
            ButtonGem.GetComponentInChildren<Text>().text = DBUserMgr.Instance.Gems.ToString();
        }
        else
        {
            ButtonCoin.GetComponentInChildren<Text>().text = "0";
            ButtonGem.GetComponentInChildren<Text>().text = "0";
        }
    }
}
