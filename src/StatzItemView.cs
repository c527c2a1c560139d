/*
 * Fills a pet's stats panel from the PetInfo passed to setStatz, which caches it for the repost
 * popup. setStatz prepares the popup's publish button, starts a PNG capture through takeGifShot,
 * then sets the name outline by gender. It goes on to set an age stage and slider from days since
 * creation, star icons and a like bar from SettingMgr.StarLikes, and a title, bar and ribbon
 * sprite from SettingMgr.TitleDict and the pet's show points. setPopupUI and its click handler
 * read petInfoCache, so the cache must be set before setPopupUI runs.
 */
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;
using System;
using System.Linq;
using System.Collections.Generic;

public class StatzItemView : MonoBehaviour
{
    public TakeGifShot takeGifShot;
    public Text PetName;

    public Slider AgeSlider;
    public Slider TitleSlider;
    public Image TitleIco;

    [Header("PublishPostPopup")]
    public Text CreatePostTitle;
    public Button PublishPostButton;
    public GameObject icoCoin;
    public GameObject icoGem;
    public Text PostCoinCost;
    public Image popupImage;
    public InputField commentInput;



    public JobMainController jc;

    public Transform SpawnJobArea;

    public Transform StarArea;
    public Slider LikeSlider;


    private PetInfo petInfoCache;
    /// <summary>
    /// Name outline colours, blue for male pets and pink otherwise, given as 0–255 channels scaled
    /// to Unity's 0–1 range.
    /// </summary>
    Color colorPink = new Color(255f / 255, 118f / 255, 118f / 255);
    Color colorBlue = new Color(111f / 255, 183f / 255, 1f);

    void Start()
    {
    }

    private void setPopupUI()
    {
        string petType = petInfoCache.Name;
        if (string.IsNullOrEmpty(petType))
        {
            petType = "Unnamed";
        }

        CreatePostTitle.text = "Post about " + petType;

        // A fixed cost of 75 coins, used both for the label and for the coin check below.
        var finalPrice = 75;
        PostCoinCost.text = finalPrice.ToString();

        // On success it opens the pet browser through jc.mc; on failure it re-enables the button
        // the click disabled, so publishing can be retried.
        System.Action<bool> finishPublish = delegate (bool didPublish)
        {
            if (didPublish)
            {
                jc.mc.OnClickPetBrowser();
            }
            else
            {
                PublishPostButton.interactable = true;
            }
        };

        // setPopupUI runs on each setStatz call, so old listeners are cleared; otherwise every
        // call would add another publish handler.
        PublishPostButton.onClick.RemoveAllListeners();

        // Coins are checked when the popup is set up; without enough, the button stays disabled
        // and gets no handler.
        if (DBUserMgr.Instance.IsCoinsEnough(finalPrice))
        {
            PublishPostButton.onClick.AddListener(() =>
            {
                // Stays disabled until finishPublish reports a failure, which blocks repeat clicks
                // while publishing.
                PublishPostButton.interactable = false;

                var png = popupImage.sprite.texture.EncodeToPNG();
                var comment = commentInput.text;

                Post.PublishPetRePost(petInfoCache.PetId, png, comment, finishPublish);

            });

            PublishPostButton.interactable = true;
        }
        else
        {
            PublishPostButton.interactable = false;
        }
    }

    private void onStopJob()
    {
        jc.updateInProgressText();
        jc.closeJobHolder();
    }

    public void setStatz(PetInfo pet)
    {
        petInfoCache = pet;

        setPopupUI();

        takeGifShot.takePng(pet.PetId);


        PetName.text = pet.Name;
        if (pet.GenderIsMale)
        {
            PetName.GetComponent<Outline>().effectColor = colorBlue;
        }
        else
        {
            PetName.GetComponent<Outline>().effectColor = colorPink;
        }

        // CreationTimestamp counts milliseconds from Utility.EpochStart; both times are local, and
        // the truncation gives whole days, so 7.9 days counts as 7.
        DateTime dateTime = Utility.EpochStart.AddMilliseconds(pet.CreationTimestamp).ToLocalTime();

        DateTime now = DateTime.Now;
        int difference = (int)((now - dateTime).TotalDays);

        float ageIndex = 0f;
        int ageLv = 0;

        // Reactivated on every call, so a view last used for a retired pet shows this graphic
        // again.
        AgeSlider.targetGraphic.gameObject.SetActive(true);


        // Days map to stages 2 (up to 5), 3 (6–18), 4 (19–30) and 5 (over 30, full bar), with the
        // fill being days over the stage's upper bound, e.g. 12 days gives stage 3 and 12/18 ≈
        // 0.67; a future creation time also lands in stage 2.
        if (pet.IsRetired)
        {
            ageLv = 6;
            AgeSlider.targetGraphic.gameObject.SetActive(false);
        }
        else if (difference <= 5)
        {
            ageLv = 2;
            ageIndex = (float)difference / 5;
        }
        else if (difference <= 18)
        {
            ageLv = 3;
            ageIndex = (float)difference / 18;
        }
        else if (difference <= 30)
        {
            ageLv = 4;
            ageIndex = (float)difference / 30;
        }
        else
        {
            ageLv = 5;
            ageIndex = 1f;
        }


        string ageText = string.Empty;
        // The stage number picks the localization key, e.g. stage 3 looks up Age_3.
        string headerName = "Age_" + ageLv;

        ageText = I2.Loc.LocalizationManager.GetTranslation(headerName);
        AgeSlider.transform.GetComponentInChildren<Text>().text = ageText;


        AgeSlider.value = ageIndex;

        //star and like

        Dictionary<int, int> starLikes = SettingMgr.Instance.StarLikes;

        // Stars and likes are filled only when both references are assigned; starLikes must hold
        // key 5, which is always read.
        if (StarArea != null && LikeSlider != null)
        {
            Debug.Log("STATZITEMVIEW GET STARZ::star is " + pet.Star);

            List<GameObject> allPetStarz = new List<GameObject>();
            // Every star child is hidden, then the first pet.Star are shown by child order, so
            // pet.Star must not exceed the number of children.
            foreach (Transform star in StarArea)
            {
                star.gameObject.SetActive(false);
                allPetStarz.Add(star.gameObject);
            }

            for (int i = 0; i < pet.Star; i++)
            {
                allPetStarz[i].SetActive(true);
            }

            float calSliderValue = 1f;

            int needLikes = starLikes[5];

            // For 0–4 stars the bar shows likes toward the next star's threshold, e.g. 3 stars and
            // 40 likes against a threshold of 100 give 0.4 and "40/100"; otherwise it stays full
            // against the star-5 threshold.
            if (pet.Star < 5 && pet.Star >= 0)
            {
                needLikes = starLikes[pet.Star + 1];
                calSliderValue = ((float)pet.TotalLikeCount / needLikes);
            }


            LikeSlider.value = calSliderValue;
            LikeSlider.GetComponentInChildren<Text>().text = pet.TotalLikeCount + "/" + needLikes;
        }



        Dictionary<int, string> allTitleString = SettingMgr.Instance.TitleDict;
        Dictionary<int, int> allTitlePoint = new Dictionary<int, int>();

        // Only the text before the first ';' is used, as the title's point threshold; int.Parse
        // throws if it is not a number.
        foreach (KeyValuePair<int, string> titleData in allTitleString)
        {
            string[] split = titleData.Value.Split(';');
            int titlePoint = int.Parse(split[0]);

            allTitlePoint.Add(titleData.Key, titlePoint);
        }

        int titleLv = 0;
        string petTitle = "Fresh Pixel";
        int getpoint = pet.Showpoints;

        // Checks from level 8 down and takes the first threshold the show points reach, leaving
        // level 0 below level 1's threshold; key 8 is always read, and reaching a missing key
        // throws.
        if (getpoint >= allTitlePoint[8])
        {
            titleLv = 8;
        }
        else if (getpoint >= allTitlePoint[7])
        {
            titleLv = 7;
        }
        else if (getpoint >= allTitlePoint[6])
        {
            titleLv = 6;
        }
        else if (getpoint >= allTitlePoint[5])
        {
            titleLv = 5;
        }
        else if (getpoint >= allTitlePoint[4])
        {
            titleLv = 4;
        }
        else if (getpoint >= allTitlePoint[3])
        {
            titleLv = 3;
        }
        else if (getpoint >= allTitlePoint[2])
        {
            titleLv = 2;
        }
        else if (getpoint >= allTitlePoint[1])
        {
            titleLv = 1;
        }

        Debug.Log("titleLv is " + titleLv + ", petTitle is " + petTitle);

        // The bar measures progress toward the next level, kept in 1..8, so level 8 measures
        // against its own threshold and the value is capped at 1; e.g. 120 points at level 2 with
        // a level-3 threshold of 200 gives 0.6.
        int nextTitleLv = titleLv + 1;
        nextTitleLv = Mathf.Clamp(nextTitleLv, 1, 8);

        float calculateV = (float)getpoint / allTitlePoint[nextTitleLv];
        calculateV = Mathf.Clamp(calculateV, 0f, 1f);

        string headerTitleName = "Title_" + titleLv;
        petTitle = I2.Loc.LocalizationManager.GetTranslation(headerTitleName);
        TitleSlider.transform.GetComponentInChildren<Text>().text = petTitle;
        TitleSlider.value = calculateV;

        // The ribbon is picked from the loaded sheet by titleLv + 6, so level 0 uses
        // ico_contestribbonz_6 and level 8 uses ico_contestribbonz_14; Single throws unless
        // exactly one sprite has that name.
        string TitleSpriteName = "Sprites/ico_main/ico_contestribbonz";
        Sprite[] normalSpriteArray = Resources.LoadAll<Sprite>(TitleSpriteName);
        string ribbonSpriteName = "ico_contestribbonz_" + (titleLv + 6);
        Debug.Log("spritename for ribbon is " + ribbonSpriteName);

        Sprite ribbonSprite = normalSpriteArray.Single(s => s.name == ribbonSpriteName);
        TitleIco.sprite = ribbonSprite;
    }
}
