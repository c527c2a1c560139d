/*
 * Drives one slot in a contest's pet list. While the contest runs it shows a pet's image with a
 * price tag, name or placement; once the contest has ended it shows the final placement and a
 * collect button; an empty slot opens the pet swapper instead. Cache and CacheEmpty fill the slot,
 * and ResetUI clears PetId, CacheContest and the button listeners so the slot can be reused.
 * Collecting opens a popup and pays the reward for the pet's rank. It then animates the title bar,
 * with onPetTitleUp and updateExpSlider calling each other across title levels until the OK button
 * appears.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Firebase.Database;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;


public class ContestPetPlacementSlotView : MonoBehaviour
{
    public Image PetImage;
    public Text PlusSign;
    public PriceTagView PriceTag;
    public Button PetButton;
    public ContestPetPlacementSlotView NextPetButton;
    public Button CollectButton;
    public Text FinalPlacement;
    
    /// <summary>
    /// A value of -1 means no pet. Cache sets it, and the collect callback compares against it to
    /// tell whether the slot still shows the same pet.
    /// </summary>
    int PetId = -1;
    /// <summary>
    /// Holds the contest last given to Cache or CacheEmpty; the add-pet button does nothing while
    /// it is null.
    /// </summary>
    Contest CacheContest;

    public PetzContestSwapper petzContestSwapper;

    [Header("CollectPopup")]
    public Image collectPet;
    public GameObject collectPopup;
    public Image collectRibbon;
    public Image collectTrophyIco;
    public Slider collectTrophySlider;
    public Text collectCoin;
    public Text collectGem;
    public Button collectOKButton;
    public Text collectPopupTitle;

    /// <summary>
    /// Returns the slot to a hidden, empty state. Listeners are removed here because Cache and
    /// CacheEmpty only add them, so a reused slot would otherwise stack old handlers.
    /// </summary>
    public void ResetUI()
    {
        PetImage.sprite = null;
        PetImage.enabled = false;
        PlusSign.gameObject.SetActive(false);
        PriceTag.ResetUI();
        gameObject.SetActive(false);
        PetId = -1;
        CacheContest = null;
        FinalPlacement.gameObject.SetActive(false);
        PetButton.onClick.RemoveAllListeners();
        CollectButton.onClick.RemoveAllListeners();
    }

    public void SetPrice(int gemsAmount, int coinsAmount)
    {
        PriceTag.SetPrice(gemsAmount, coinsAmount);
    }
    
    /// <summary>
    /// Shows a joined pet in this slot. The image and pet data arrive through callbacks, so the
    /// slot stays hidden until the image has loaded, and the collect listener appears only after
    /// the pet is fetched.
    /// </summary>
    public void Cache(int petId, int placement, Contest contest)
    {
        Debug.Log("ContestPet Cache for "+petId);

        PetId = petId;
        CacheContest = contest;
            
        DBPetMgr.Instance.GetPetImage(petId, () =>
        {
            // The raw data must fill a 512×512 ARGB32 texture without mipmaps. The sprite uses
            // only the 256×256 square starting at x 256, y 0, and point filtering keeps its pixels
            // sharp.
            Texture2D texture = new Texture2D(512, 512, TextureFormat.ARGB32, false) { filterMode = FilterMode.Point };
            texture.LoadRawTextureData(DBPetMgr.Instance.PetImageData[petId]);
            texture.Apply();
            PetImage.sprite = Sprite.Create (texture, new Rect (256, 0, 256, 256), new Vector2 (0, 0));
            PetImage.enabled = true;
            this.gameObject.SetActive(true);
        });
        
        // The result view is used only after the contest has ended and the player has joined at
        // least one pet; otherwise the slot shows the running-contest price tag.
        if (contest.Stage == Contest.eContestStages.End && contest.SelfJoinedPet.Count > 0)
        {
            FinalPlacement.gameObject.SetActive(true);

            FinalPlacement.text = "#" + placement;
            this.PriceTag.gameObject.SetActive(false);
            int totalVote = 0;
            if (contest.VoteCountAllUser.ContainsKey(petId))
            {
                totalVote = contest.VoteCountAllUser[petId];
            }

            Debug.Log("vote total is " + totalVote + " for pet id " + petId + " in contest id " + contest.Key);
            
            //title 1 = 0 (gold) 2 = 1 (silver) 3 = 2 (bronze) "4th-5th" = 3 (clover) 6-10 = 4 (redribbon)
            int rank = 0;
            // A pet with no votes gets rank 5 whatever its placement. Otherwise placement 1 gives
            // rank 0, 2 gives 1, 3 gives 2, 4–5 give 3, 6–10 give 4, and any other placement gives
            // 5. For example, placement 7 with 3 votes gives rank 4.
            if (totalVote < 1)
            {
                rank = 5;
            }
            else if (placement == 1)
            {
                rank = 0;
            }
            else if (placement == 2)
            {
                rank = 1;
            }
            else if (placement == 3)
            {
                rank = 2;
            }
            else if (placement >= 4 && placement <= 5)
            {
                rank = 3;
            }
            else if (placement >= 6 && placement <= 10)
            {
                rank = 4;
            }
            else
            {
                rank = 5;
            }

            // Ranks 0–4 put the matching sprite ico_contestribbonz_0 to _4 on the button's trophy
            // child; rank 5 shows the check child instead. Single throws unless exactly one sprite
            // has that name.
            if (rank < 5)
            {
                string stemPath = "Sprites/ico_main/ico_contestribbonz";
                Sprite[] possibleSprites = Resources.LoadAll<Sprite>(stemPath);
                string ribbonSpriteName = "ico_contestribbonz_"+rank;
                this.CollectButton.transform.Find("trophy").gameObject.GetComponentInChildren<Image>(true).sprite 
                    = possibleSprites.Single(s => s.name == ribbonSpriteName);
                this.CollectButton.transform.Find("trophy").gameObject.SetActive(true);
                this.CollectButton.transform.Find("check").gameObject.SetActive(false);
            }
            else
            {
                this.CollectButton.transform.Find("check").gameObject.SetActive(true);
                this.CollectButton.transform.Find("trophy").gameObject.SetActive(false);
            }

            DBPetMgr.Instance.GetOnePet(petId, false, pingedPet =>
            {
                // The last cache of this slot holds the one listener; an answer for a pet the slot
                // no longer shows is dropped.
                CollectButton.onClick.RemoveAllListeners();
                if (PetId == petId)
                    CollectButton.onClick.AddListener(() => collectContestPrize(pingedPet, rank, contest));
            });
        }
        else
        {
            this.PriceTag.gameObject.SetActive(true);
            // A positive placement replaces the price tag content. With no placement, the tag is
            // cleared and then filled with the pet's name once the pet is fetched.
            if (placement > 0)
            {
                PriceTag.SetPlacement(placement);
            }
            else
            {
                PriceTag.ResetUI();
                DBPetMgr.Instance.GetOnePet(petId, false, pingedPet =>
                {
                    this.PriceTag.SetName(pingedPet.Name);
                });
            }
        }
    }

    /// <summary>
    /// Pays out one pet's prize and drives the popup. The collect button is cleared and hidden
    /// first so the prize cannot be collected twice from this slot. The OK button stays hidden
    /// until the slider animation ends.
    /// </summary>
    void collectContestPrize(PetInfo pet, int rank, Contest contest)
    {
        #region check self
        // With no signed-in user id, nothing is shown or paid.
        if (string.IsNullOrEmpty(DBUserMgr.Instance.SelfUserId)) 
        { 
            return;
        }
        #endregion

        collectOKButton.gameObject.SetActive(false);
        collectPopup.SetActive(true);
        #region add collect event
        this.CollectButton.onClick.RemoveAllListeners();
        this.CollectButton.gameObject.SetActive(false);
        #endregion
        ContestSetting cs = contest.GetSetting();

        List<ContestReward> prize = cs.GetRewardSetting();
        // The reward list and the popup titles are both indexed by rank 0–5, so the setting needs
        // at least six rewards.
        int gem = (int)prize[rank].Gems;
        int coin = (int)prize[rank].Coins;
        int showpoint = (int)prize[rank].ShowPoints;

        collectPet.sprite = PetImage.sprite;
        
        List<string> popupTitles = new List<string>();
        popupTitles.Add("You are the CHAMPION!");
        popupTitles.Add("Superb Performance!");
        popupTitles.Add("Congratulations!");
        popupTitles.Add("Nicely done!");
        popupTitles.Add("Well deserved!");
        popupTitles.Add("Good effort!");
        collectPopupTitle.text = popupTitles[rank];
        
        // The collect button was just hidden, so its trophy image is looked up among inactive objects.
        collectRibbon.sprite = this.CollectButton.transform.Find("trophy").gameObject.GetComponentInChildren<Image>(true).sprite;

        // Rank 5 has no ribbon, so the copied sprite is hidden.
        if (rank >= 5)
        {
            this.collectRibbon.gameObject.SetActive(false);
        }
        #region reward coin and gem popup
        collectGem.text = gem.ToString();
        collectCoin.text = coin.ToString();
        #endregion
        // The prize is marked collected and the coins and gems are credited before any animation
        // runs.
        contest.PetPrizeCollected(pet.PetId);
        DBUserMgr.Instance.MutateServerBankBalance(coin, gem);
        #region title calculations
        //each title progress increase RequiredSp
        Dictionary<int, string> titleValue = SettingMgr.Instance.TitleDict;
        Dictionary<int, int> rankUpRequirement = new Dictionary<int, int>();
        // The first ';'-separated field of each title entry is the SP needed to reach that title.
        // Keys 1 to 8 must be present, or the lookups below throw.
        foreach (KeyValuePair<int, string> aTitle in titleValue)
        {
            string[] aValue = aTitle.Value.Split(';');
            int rankUpRequiredSp = int.Parse(aValue[0]);
            rankUpRequirement.Add(aTitle.Key, rankUpRequiredSp);
        }

        //by current sp determine title lvl
        int titleLevel = 0;
        string originalTitle = "Fresh Pixel";
        string nextTitle = string.Empty;
        int oldSp = pet.Showpoints;
        // This is the SP the pet will have after this prize, and the animation runs toward it.
        int maxSp = oldSp + showpoint;

        // The title level is the highest level whose requirement oldSp meets, or 0 if it is below
        // level 1. With requirements of 100 for level 1 and 300 for level 2, oldSp 150 gives level
        // 1 and a bar ratio of 150 / 300 = 0.5.
        if (oldSp >= rankUpRequirement[8])
        {
            titleLevel = 8;
        }
        else if (oldSp >= rankUpRequirement[7])
        {
            titleLevel = 7;
        }
        else if (oldSp >= rankUpRequirement[6])
        {
            titleLevel = 6;
        }
        else if (oldSp >= rankUpRequirement[5])
        {
            titleLevel = 5;
        }
        else if (oldSp >= rankUpRequirement[4])
        {
            titleLevel = 4;
        }
        else if (oldSp >= rankUpRequirement[3])
        {
            titleLevel = 3;
        }
        else if (oldSp >= rankUpRequirement[2])
        {
            titleLevel = 2;
        }
        else if (oldSp >= rankUpRequirement[1])
        {
            titleLevel = 1;
        }
        
        //get the next sp value to progress to display on bar. cap at 8 since there are 8 lvls only.
        int nextTitleLvl = titleLevel + 1;
        nextTitleLvl = Mathf.Clamp(nextTitleLvl, 1, 8);
        float titleLvRatio = (float)oldSp / rankUpRequirement[nextTitleLvl];
        titleLvRatio = Mathf.Clamp(titleLvRatio, 0, 1);
        
        string originalTitleName = "Title_" + titleLevel;
        originalTitle = I2.Loc.LocalizationManager.GetTranslation(originalTitleName);
        if (titleLevel < 8)
        {
            string nextTitleName = "Title_" + titleLevel + 1;
            nextTitle = I2.Loc.LocalizationManager.GetTranslation(originalTitleName);
        }
        //apply original title and slider bar (set to start and don't add ribbon)
        this.collectTrophySlider.GetComponentInChildren<Text>().text = originalTitle;
        this.collectTrophySlider.value = titleLvRatio;

        // Passing gainedLv false starts the animation from the pet's current ratio rather than
        // from an empty bar.
        onPetTitleUp(oldSp, maxSp, titleLevel, false);
        #endregion
        #region set title ribbon
        string stemPath = "Sprites/ico_main/ico_contestribbonz";
        Sprite[] possibleSprites = Resources.LoadAll<Sprite>(stemPath);
        // Title ribbons follow the rank ribbons in the same sprite sheet: levels 0 to 8 map to
        // sprites 6 to 14.
        string ribbonSpriteName = "ico_contestribbonz_"+(titleLevel+6);
        
        Debug.Log("spritename for ribbon is " + ribbonSpriteName);
        
        Sprite colRibbonSp =  possibleSprites.Single(s => s.name == ribbonSpriteName);
        this.collectTrophyIco.sprite = colRibbonSp;
        #endregion
        #region update show points to pet
        // Five counters, one per rank 0–4, with a 1 in the position for this rank. Rank 2 gives
        // "0;0;1;0;0", and rank 5 leaves all zeros.
        String trophyString = "0;0;0;0;0";
        if (rank == 0)
        {
            trophyString = "1;0;0;0;0";
        }
        else if (rank == 1)
        {
            trophyString = "0;1;0;0;0";
        }
        else if (rank == 2)
        {
            trophyString = "0;0;1;0;0";
        }
        else if (rank == 3)
        {
            trophyString = "0;0;0;1;0";
        }
        else if (rank == 4)
        {
            trophyString = "0;0;0;0;1";
        }
        
        DBPetMgr.Instance.mutateRibbonz(pet, trophyString, showpoint);
        #endregion
    }
    
    /// <summary>
    /// Shows the title name and ribbon for a level reached during the animation, using the same
    /// sprite offset of 6 as the popup setup.
    /// </summary>
    void setRankRibbon(int titleLv){
        
        string nextTitleName = "Title_" + titleLv;
        string nextTitle = I2.Loc.LocalizationManager.GetTranslation(nextTitleName);
        this.collectTrophySlider.GetComponentInChildren<Text>().text = nextTitle;
        
        
        string stemPath = "Sprites/ico_main/ico_contestribbonz";
        Sprite[] possibleSprites = Resources.LoadAll<Sprite>(stemPath);
        string ribbonSpriteName = "ico_contestribbonz_"+(titleLv+6);
        
        Debug.Log("spritename for ribbon is " + ribbonSpriteName);
        
        Sprite colRibbonSp =  possibleSprites.Single(s => s.name == ribbonSpriteName);
        this.collectTrophyIco.sprite = colRibbonSp;
    }

    /// <summary>
    /// Animates the bar for one title level. Both ratios divide by the SP needed for the next
    /// level: oldSp gives the start and maxSp gives the target. newValue is not clamped, so a value
    /// above 1 means this level fills and the next may follow.
    /// </summary>
    void onPetTitleUp(int oldSp, int maxSp, int currentRank, bool gainedLv)
    {
        Debug.Log("ON PET TITLE UP:: old sp " + oldSp + ", maxSp " + maxSp + ", currentRank " + currentRank);
        
        Dictionary<int,string> titleValue = SettingMgr.Instance.TitleDict;
        Dictionary<int, int> rankUpRequirement = new Dictionary<int, int>();
        foreach (KeyValuePair<int, string> aTitle in titleValue)
        {
            string[] aValue = aTitle.Value.Split(';');
            int rankUpRequiredSp = int.Parse(aValue[0]);
            rankUpRequirement.Add(aTitle.Key, rankUpRequiredSp);
        }
        
        // At level 8 there is no next requirement. The 0 is never used as a divisor, because that
        // case takes the else branch.
        int nextTitleRequiredSp = currentRank < 8 ? rankUpRequirement[currentRank+1] : 0;
        if (currentRank < 8)
        {
            float origValue = (float)oldSp / nextTitleRequiredSp;
            origValue = Mathf.Clamp(origValue, 0, 1);
            float newValue = (float)maxSp / nextTitleRequiredSp;

            //reset bar to be origValue
            collectTrophySlider.value = origValue;
            
            //check if we can level up again
            bool canStillLevel = false;
            // Chaining to another level happens only from levels below 7, when maxSp reaches this
            // level's target. For example, level 2 with a target of 300 and maxSp 450 gives
            // newValue 1.5 and canStillLevel true.
            if (currentRank < 7)
            {
                if (maxSp >= nextTitleRequiredSp)
                {
                    Debug.Log("can totally still level after the next one, so should call this function again. nexttitlesp "+nextTitleRequiredSp+", max sp "+maxSp+", current rank "+currentRank);
                    canStillLevel = true;
                }    
            }

            //animate to newValue
            if (gainedLv == true)
            {
                // After a level-up, the bar restarts from empty instead of from the carried-over
                // ratio.
                StartCoroutine(updateExpSlider(0.02f, 0, newValue, canStillLevel, currentRank, nextTitleRequiredSp, maxSp));    
            }
            else
            {
                StartCoroutine(updateExpSlider(0.02f, origValue, newValue, canStillLevel, currentRank, nextTitleRequiredSp, maxSp));
            }
            
        }
        else
        {
            //max lvl, just fill bar to 100%, enable button
            collectTrophySlider.value = 1;
            collectOKButton.gameObject.SetActive(true);
        }
    }
    
    /// <summary>
    /// Each pass waits time2wait, adds 0.01 to the bar and schedules the next pass as a new
    /// coroutine. Going from 0.5 to 1.0 therefore takes about 50 passes.
    /// </summary>
    IEnumerator updateExpSlider(float time2wait, float origValue, float newValue, bool canStillLevel, int currentRank, int nextLvSp, int maxSp)
    {
        yield return new WaitForSeconds(time2wait);
        float addingPoint = 0.01f;
        
        origValue += addingPoint;
        // Reaching the target shows OK and stops this behaviour's other coroutines, but the rest
        // of this pass still runs.
        if (origValue >= newValue)
        {
            origValue = newValue;
            collectOKButton.gameObject.SetActive(true);
            StopAllCoroutines();
        }

        collectTrophySlider.value = origValue;
        
        // A full bar punches the title text and the pet. With canStillLevel, the next level starts
        // with oldSp set to this level's target; otherwise the animation ends here.
        if (origValue >= 1)
        {
            iTween.PunchScale(collectTrophySlider.GetComponentInChildren<Text>().gameObject, new Vector3(0.3f, 0.3f), 1.2f);
            iTween.PunchScale(collectPet.gameObject, new Vector3(0.3f, 0.3f), 0.6f);
            
            if(canStillLevel == true)
            {
                onPetTitleUp(nextLvSp, maxSp, currentRank + 1, true);
                setRankRibbon(currentRank+1);
            }
            else
            {
                collectOKButton.gameObject.SetActive(true);
                StopAllCoroutines();
            }
        }
        else if (origValue < newValue)
        {
            StartCoroutine(updateExpSlider(time2wait, origValue, newValue, canStillLevel, currentRank, nextLvSp, maxSp));
        }
        
        Debug.Log("finished adding origValue " + origValue + " out of newValue " + newValue);
    }

    /// <summary>
    /// Sets up a slot with no pet: the entry price comes from the contest setting, and clicking the
    /// button opens the swapper. ResetUI removes the listener added here.
    /// </summary>
    public void CacheEmpty(Contest contest)
    {
        CacheContest = contest;
        this.PetButton.onClick.AddListener(OnClickAddPetButton);
        this.PlusSign.gameObject.SetActive(true);
        
        ContestSetting cs = CacheContest.GetSetting();
        int coins = cs.RequiredCoins;
        int gems = cs.RequiredGems;
        this.PriceTag.SetPrice(gems,coins);
        this.gameObject.SetActive(true);
    }

    /// <summary>
    /// The button is made non-interactable and handed to the swapper along with the contest.
    /// </summary>
    void OnClickAddPetButton()
    {
        if (CacheContest == null)
        {
            return;
        }
        this.PetButton.interactable = false;
        this.petzContestSwapper.gameObject.SetActive(true);
        petzContestSwapper.doEnable(CacheContest, this.PetButton);
    }
}
