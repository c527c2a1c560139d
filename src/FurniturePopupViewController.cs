/*
 * Runs a furniture picker for three slots, sofa, carpet and wall, each backed by a row of buttons.
 * At start it reads encoded prices from SettingMgr to label locked buttons, unlocks the ones in
 * the user's owned list, wires the buttons, then restores the choices saved in PlayerPrefs.
 * Picking an unlocked item shows and saves it. Picking a locked one enters a preview that shows
 * its price and a Buy button, and the next pick first puts the saved three back. Buying deducts
 * coins or gems through DBUserMgr, and its callback records ownership, unlocks the button and
 * applies the item.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using Newtonsoft.Json;
using System;

public class FurniturePopupViewController : ViewController {
    public Image WallImg;
    public Image CarpetImg;
    public Image SofaImg;

    public Button[] SofaButtons;
    public Button[] CarpetButtons;
    public Button[] WallButtons;

    public Button buttonX;

    public GameObject PreviewMode; 
    public Button BuyButton;
    public GameObject PriceHolder;

    [Header("Wallet")]
    public Button ButtonCoin;
    public Button ButtonGem;

    /// <summary>
    /// True when the current price is in gems. setPrices sets it while labelling buttons, and
    /// openPreview sets it again for the previewed item.
    /// </summary>
    private bool isGem = false;
    /// <summary>
    /// Price of the previewed item with the gem offset removed; it is shown in PriceHolder and
    /// charged by doBuyFurniture.
    /// </summary>
    private int partCost;
    private bool isPreview = false;
    /// <summary>
    /// Full key of the previewed item, later handed to AddUserOwnedFurniture and split again to
    /// find its button.
    /// </summary>
    private string partName;

    /// <summary>
    /// Last unlocked index chosen per slot, used to restore the room when a preview ends; the value
    /// is 0 until a choice is saved or loaded.
    /// </summary>
    private int sofaSaved;
    private int carpetSaved;
    private int wallSaved;

    private Dictionary<string, int> userOwnedFurniture = new Dictionary<string, int>();
    private Dictionary<string, int> furniturePrices = new Dictionary<string, int>();
    /// <summary>
    /// Maps the first three parts of a price key, such as "01;01;03", to the full key and raw
    /// price, so openPreview can find an item from slot and index alone.
    /// </summary>
    private Dictionary<string, furnDict> furnLookup = new Dictionary<string, furnDict>();
    void Start () {
        // setPrices runs before loadFurniture so that lock tags are cleared for owned items and
        // furnLookup is filled before saved choices are applied.
        setPrices();
        refreshWallet();
        setButtons();
        loadFurniture();
	}

    System.Action closeScene;
    /// <summary>
    /// Keeps the last System.Action found in the array as the close callback and ignores null
    /// entries and other types.
    /// </summary>
    public override void PassDownObject(object[] receiveObjects)
    {
        if (receiveObjects.Length == 0)
        {
            return;
        }
        for (int i = 0; i < receiveObjects.Length; i++)
        {
            if (receiveObjects[i] == null)
            {
                continue;
            }
            if (receiveObjects[i] is System.Action)
            {
                closeScene = (System.Action)(receiveObjects[i]);
            }
        }
    }

    void closeFurniturePopup() {
        // The X button doubles as a one-shot flag, so a second call from Escape or a repeated
        // click does nothing.
        if (!buttonX.interactable){
            return;
        }
        buttonX.interactable = false;

        if (closeScene != null)
        {
            closeScene();
        }
        UnloadSelfScene();
    }
    /// <summary>
    /// Reapplies slots saved by changeFurniture. A slot with no saved key keeps its default image.
    /// </summary>
    void loadFurniture() {
        if (PlayerPrefs.HasKey("sofa"))
        {
            sofaSaved = PlayerPrefs.GetInt("sofa");
            changeFurniture("sofa", PlayerPrefs.GetInt("sofa"));
        }
        if (PlayerPrefs.HasKey("carpet"))
        {
            carpetSaved = PlayerPrefs.GetInt("carpet");

            changeFurniture("carpet", PlayerPrefs.GetInt("carpet"));
        }
        if (PlayerPrefs.HasKey("wall"))
        {
            wallSaved = PlayerPrefs.GetInt("wall");
            changeFurniture("wall", PlayerPrefs.GetInt("wall"));
        }
    }

    void refreshWallet()
    {
        // With no signed-in user, both labels read 0.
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
    /// <summary>
    /// Pairs a full price key with its raw encoded price.
    /// </summary>
    class furnDict {
        public string key;
        public int val;
        public furnDict (string item, int setprice) {
            key = item;
            val = setprice;
        }
    }

    void setPrices() {
        //set prices based on furniturePrices
        Debug.Log("setclothingprices");
        furniturePrices = SettingMgr.Instance.FurniturePrices;
        // The keys are copied to an array before the loop, so the loop never enumerates the
        // dictionary itself.
        string[] ownedkeys = new string[furniturePrices.Keys.Count];
        furniturePrices.Keys.CopyTo(ownedkeys, 0);

        foreach (var item in ownedkeys) {
            Debug.Log(string.Format("item {0}, price {1}", item, furniturePrices[item]));
            // Items with a price of 0 or less are neither labelled nor added to furnLookup, so
            // they cannot be previewed with a price.
            if (furniturePrices[item] > 0) {
                // Keys have the form category;slot;index;text. Part 1 picks the row ("01" sofa,
                // "02" carpet, "03" wall) and part 2 is the button index, so "01;02;04;x" is
                // carpet button 4.
                string[] splitItem = item.Split(';');
                int setprice = furniturePrices[item];
                string furnkey = splitItem[0] + ";" + splitItem[1] + ";" + splitItem[2];
                furnDict newDict=new furnDict(item, setprice);
                Debug.Log("add furnkey "+furnkey);
                // Dictionary.Add throws if two price keys share the same first three parts.
                furnLookup.Add(furnkey, newDict);

                isGem = false;
                // A price above 1000000 is a gem price offset by 1000000: 1000050 shows as 50 with
                // the gem icon.
                if (setprice > 1000000)
                {
                    isGem = true;
                    setprice -= 1000000;
                }
                Button toModify = null;
                Debug.Log("split item :: "+int.Parse(splitItem[2]));
                if (splitItem[1]=="01")
                {

                    // Indexes beyond the row's length are skipped and leave no button to label.
                    if (int.Parse(splitItem[2]) < SofaButtons.Length)
                    {
                        Debug.Log("SofaButtons length is " + SofaButtons.Length + ", splititem[2] is " + splitItem[2]);
                        toModify = SofaButtons[int.Parse(splitItem[2])];
                    }                   
                }
                else if (splitItem[1] == "02")
                {
                    if (int.Parse(splitItem[2])<CarpetButtons.Length)
                    {
                        toModify = CarpetButtons[int.Parse(splitItem[2])];
                    }
                }               
                else if (splitItem[1] == "03")
                {
                    if (int.Parse(splitItem[2]) < WallButtons.Length)
                    {
                        toModify = WallButtons[int.Parse(splitItem[2])];
                    }                    
                }
                                
                if (toModify != null) {
                    toModify.gameObject.transform.Find("lock").GetComponentInChildren<Text>().text = setprice.ToString();
                    if (isGem)
                    {
                        toModify.gameObject.transform.Find("lock").Find("Coin").gameObject.SetActive(false);
                        toModify.gameObject.transform.Find("lock").Find("Gem").gameObject.SetActive(true);
                    }
                }
            }
        }

        //then set user owned
        if (!string.IsNullOrEmpty(DBUserMgr.Instance.SelfUserId)) {
            userOwnedFurniture = DBUserMgr.Instance.UserOwnedFurniture;
            Debug.Log("FurnPOPUP:: userownedfurniture +" + userOwnedFurniture.Count);
            string[] formKeys = new string[userOwnedFurniture.Keys.Count];
            userOwnedFurniture.Keys.CopyTo(formKeys, 0);
            
            // Owned items with a positive count lose the "Locked" tag, which changeFurniture
            // checks. Their lock label shows the fourth key part, and both currency icons are
            // hidden.
            foreach (var item in formKeys) {
                if (userOwnedFurniture[item] > 0) {
                    string[] splitItem = item.Split(';');
                    Button toModify = null;
                    
                    if (splitItem[1] == "01")
                    {
                        toModify = SofaButtons[int.Parse(splitItem[2])];
                    }
                    else if (splitItem[1] == "02")
                    {
                        toModify = CarpetButtons[int.Parse(splitItem[2])];
                    }
                    else if (splitItem[1] == "03")
                    {
                        toModify = WallButtons[int.Parse(splitItem[2])];
                    }
                    if (toModify!=null) { 
                        toModify.tag = "Untagged";
                        toModify.gameObject.transform.Find("lock").GetComponentInChildren<Text>().text = splitItem[3];
                        toModify.gameObject.transform.Find("lock").Find("Coin").gameObject.SetActive(false);
                        toModify.gameObject.transform.Find("lock").Find("Gem").gameObject.SetActive(false);
                    }                    
                }
            }
        }        
    }
    void setButtons()
    {
        for (int i = 0; i < SofaButtons.Length; i++)
        {
            // Each listener captures its own copy of the index. Otherwise every lambda would share
            // the loop variable and read its final value.
            int ix = i;
            SofaButtons[ix].onClick.AddListener(() => changeFurniture("sofa", ix));
        }
        for (int i = 0; i < CarpetButtons.Length; i++)
        {
            int ix = i;
            CarpetButtons[ix].onClick.AddListener(() => changeFurniture("carpet", ix));
        }
        for (int i = 0; i < WallButtons.Length; i++)
        {
            int ix = i;
            WallButtons[ix].onClick.AddListener(() => changeFurniture("wall", ix));
        }

        buttonX.onClick.AddListener(closeFurniturePopup);
        BuyButton.onClick.AddListener(doBuyFurniture);
        ButtonCoin.onClick.AddListener(OnClickButtonShop);
        ButtonGem.onClick.AddListener(OnClickButtonShop);
    }

    private void OnClickButtonShop()
    {
        // Gives the shop popup an action that, when invoked, copies the current balances into the
        // wallet labels.
        System.Action updateCoin = () =>
        {
            ButtonCoin.GetComponentInChildren<Text>().text = DBUserMgr.Instance.Coins.ToString();
            ButtonGem.GetComponentInChildren<Text>().text = DBUserMgr.Instance.Gems.ToString();
        };
        this.LoadPopUpScene(eScene.Shop_Popup, new object[] { updateCoin });
    }

    void changeFurniture(string type, int num)
    {
        Debug.Log("change " + type + " to " + num);

        string path = string.Empty;
        //if previewmode is true, load back saved furniture.

        if (isPreview) {
            isPreview = false;
            changeFurniture("sofa", sofaSaved);
            changeFurniture("carpet", carpetSaved);
            changeFurniture("wall", wallSaved);
        }
        if (type=="sofa") {
            // A "Locked" button only previews its item. Any other button becomes the saved choice
            // for its slot.
            if (SofaButtons[num].tag=="Locked") {
                isPreview = true;

            } else {
                sofaSaved = num;
            }
            // The sprite comes from Resources by slot and index; sofa 2 loads
            // "Sprites/toyz/Furniture/prop_sofa2".
            path = "Sprites/toyz/Furniture/" + "prop_sofa" + num;

            Sprite toOpen = Resources.Load<Sprite>(path);
            SofaImg.sprite = toOpen;
            
        } else if (type == "carpet") {
            if (CarpetButtons[num].tag == "Locked")
            {
                isPreview = true;
            } else
            {
                carpetSaved = num;
            }
            path = "Sprites/toyz/Furniture/" + "prop_carpet" + num;

            Sprite toOpen = Resources.Load<Sprite>(path);
            CarpetImg.sprite = toOpen;

        } else if (type == "wall") {
            if (WallButtons[num].tag == "Locked")
            {
                isPreview = true;
            }
            else
            {
                wallSaved = num;
            }
            path = "Sprites/toyz/Furniture/" + "bg_wall" + num;

            Sprite toOpen = Resources.Load<Sprite>(path);
            WallImg.sprite = toOpen;
        }

        if (!isPreview)
        {
            // Only non-preview choices reach PlayerPrefs, so a locked item never comes back on the
            // next load.
            PlayerPrefs.SetInt(type, num);
            openPreview(string.Empty, 0, false);
        }
        else
        {
            openPreview(type, num, true);
        }
    }


    void openPreview(string type, int num, bool doOpen) {

        if (doOpen) {
            PreviewMode.SetActive(true);
            isPreview = true;
            string itemName = string.Empty;
            if (type == "sofa")
            {
                // Builds the furnLookup key from slot and index padded to two digits: sofa 3 gives
                // "01;01;03".
                itemName = "01" + ";" + "01" + ";" + num.ToString("00");
            }
            else if (type == "carpet")
            {
                itemName = "01" + ";" + "02" + ";" + num.ToString("00");
            }
            else if (type == "wall")
            {
                itemName = "01" + ";" + "03" + ";" + num.ToString("00");
            }
            Debug.Log("lookup furnkey "+itemName);
            if (itemName!=string.Empty && furnLookup.ContainsKey(itemName))
            {
                furnDict item = furnLookup[itemName];
                int setprice = item.val;
                string tryItem=item.key;
                partName = tryItem;
                // Decodes the gem offset the same way as setPrices and enables Buy only when
                // DBUserMgr reports enough of that currency.
                if (setprice > 1000000)
                {
                    isGem = true;
                    partCost = setprice - 1000000;
                    PriceHolder.transform.Find("Coin").gameObject.SetActive(false);
                    PriceHolder.transform.Find("Gem").gameObject.SetActive(true);                   
                    if (DBUserMgr.Instance.IsGemsEnough(partCost))
                    {
                        BuyButton.interactable = true;
                    }
                    else
                    {
                        BuyButton.interactable = false;
                    }
                }
                else
                {
                    isGem = false;
                    partCost = setprice;
                    PriceHolder.transform.Find("Coin").gameObject.SetActive(true);
                    PriceHolder.transform.Find("Gem").gameObject.SetActive(false);
                    if (DBUserMgr.Instance.IsCoinsEnough(partCost))
                    {
                        BuyButton.interactable = true;
                    }
                    else
                    {
                        BuyButton.interactable = false;
                    }
                }
            } else
            {
                // An item missing from furnLookup shows 999 with the coin icon, and Buy stays
                // disabled.
                partCost = 999;
                PriceHolder.transform.Find("Coin").gameObject.SetActive(true);
                PriceHolder.transform.Find("Gem").gameObject.SetActive(false);
                BuyButton.interactable = false;
            }
            PriceHolder.GetComponentInChildren<Text>().text = partCost.ToString();
        }
        else
        {
            PreviewMode.SetActive(false);
            isPreview = false;
        }
    }
    void doBuyFurniture() {
        // Buying only works during a preview with a known item and a positive price. The button is
        // disabled at once so a second click cannot start another charge.
        if (isPreview && partName!=string.Empty && partCost>0) {
            BuyButton.interactable = false;
            int currentprice = partCost;
            if (isGem)
            {
                if (!string.IsNullOrEmpty(DBUserMgr.Instance.SelfUserId) && DBUserMgr.Instance.IsGemsEnough(currentprice))
                {
                    // The first argument of MutateServerBankBalance is the coin change and the
                    // second the gem change. The label is lowered right away, and refreshWallet
                    // rewrites it from DBUserMgr when the callback runs.
                    DBUserMgr.Instance.MutateServerBankBalance(0, -currentprice, OnFinishDeduceBankBalance);
                    Debug.Log("user has enough gem");
                    ButtonGem.GetComponentInChildren<Text>().text = (int.Parse(ButtonGem.GetComponentInChildren<Text>().text) - currentprice).ToString();
                }
                else
                {
                    Debug.Log("not enough gems!");
                    BuyButton.interactable = false;
                    return;
                }
            }
            else 
            {
                if (!string.IsNullOrEmpty(DBUserMgr.Instance.SelfUserId) && DBUserMgr.Instance.IsCoinsEnough(currentprice))
                {
                    DBUserMgr.Instance.MutateServerBankBalance(-currentprice, 0, OnFinishDeduceBankBalance);
                    Debug.Log("user has enough coin");
                    ButtonCoin.GetComponentInChildren<Text>().text = (int.Parse(ButtonCoin.GetComponentInChildren<Text>().text) - currentprice).ToString();
                }
                else
                {
                    Debug.Log("not enough coins!");
                    BuyButton.interactable = false;
                }
            }
        }        
    }
    private void OnFinishDeduceBankBalance(int coins, int gems, bool isEnough)
    {
        // The wallet is refreshed from DBUserMgr whether or not the charge went through.
        refreshWallet();
        if (!isEnough)
        {            
            Debug.Log("not enough gems!");
            BuyButton.interactable = false;

            return;
        }
        else
        {
            // Ownership is recorded, the preview is closed, and the button is unlocked before
            // changeFurniture runs. That way changeFurniture sees an unlocked button, saves the
            // item and writes it to PlayerPrefs instead of previewing it again.
            string toUnlock = partName;
            DBUserMgr.Instance.AddUserOwnedFurniture(toUnlock, 1);
            openPreview(string.Empty, 0, false);
            string[] splitItem = toUnlock.Split(';');
            Button toModify = null;
            string type = string.Empty;
            if (splitItem[1] == "01")
            {
                toModify = SofaButtons[int.Parse(splitItem[2])];
                type = "sofa";
            }
            else if (splitItem[1] == "02")
            {
                toModify = CarpetButtons[int.Parse(splitItem[2])];
                type = "carpet";
            }
            else if (splitItem[1] == "03")
            {
                toModify = WallButtons[int.Parse(splitItem[2])];
                type = "wall";
            }
            if (toModify != null)
            {
                toModify.tag = "Untagged";
                toModify.gameObject.transform.Find("lock").GetComponentInChildren<Text>().text = splitItem[3];
                toModify.gameObject.transform.Find("lock").Find("Coin").gameObject.SetActive(false);
                toModify.gameObject.transform.Find("lock").Find("Gem").gameObject.SetActive(false);
                changeFurniture(type, int.Parse(splitItem[2]));
            }
        }
    }
    #region Input
    void Update()
    {
        // Escape follows the same path as the X button, including its one-shot guard.
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            closeFurniturePopup();
        }
    }
    #endregion
}
