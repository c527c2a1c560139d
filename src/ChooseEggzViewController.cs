/*
 * Shows the user's coin and gem counts from DBUserMgr.Instance in two text fields. Start fetches
 * the BottomPageBarView on the same object and fills the fields once, and OnGetSelfBankBalance
 * repeats that same refresh whenever it is invoked.
 */
using UnityEngine;
using UnityEngine.UI;

public class ChooseEggzViewController : ViewController {
    public Text UserCoins;
    public Text UserGems;

    private BottomPageBarView BottomPageBar;

    // Start is called before the first frame update
    void Start() {
        BottomPageBar = base.gameObject.GetComponent<BottomPageBarView>();

        SetUpDefaultUI();
    }

    void OnGetSelfBankBalance() {
        DBUserMgr DBUser = DBUserMgr.Instance;
        UserCoins.text = DBUser.Coins.ToString();
        UserGems.text = DBUser.Gems.ToString();
    }


    void SetUpDefaultUI() {
        DBUserMgr DBUser = DBUserMgr.Instance;
        UserCoins.text = DBUser.Coins.ToString();
        UserGems.text = DBUser.Gems.ToString();
    }
}
