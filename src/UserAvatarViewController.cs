/*
 * Shows the user's coin and gem totals from DBUserMgr when the view starts, and wires the back
 * button to load the Settings scene.
 */
using UnityEngine;
using UnityEngine.UI;
public class UserAvatarViewController : ViewController
{
    public Text UserCoins;
    public Text UserGems;
    public Text UserName;
    public Text LoadingText;

    public Button ButtonNavigateBack;

    public GameObject LoadingGO;

    [SerializeField]
    void Start ()
    {
        SetDefaultUI();
    }

    void SetDefaultUI()
    {
        // This runs once from Start, so the back button gets a single listener; calling
        // SetDefaultUI again would add a duplicate.
        ButtonNavigateBack.onClick.AddListener (OnClickButtonBack);

        var instanceDBUserMgr = DBUserMgr.Instance;

        // The totals are read once here and are not refreshed if DBUserMgr changes later.
        UserCoins.text = instanceDBUserMgr.Coins.ToString();
        UserGems.text = instanceDBUserMgr.Gems.ToString();
    }
    /*
    ##########
    button events
    ##########
    */

    void OnClickButtonBack()
    {
        LoadScene(eScene.Settings);
    }


    /*
    ##########
    ViewController
    ##########
    */


    public override void PassDownObject(object[] receiveObjects)
    {
        if (receiveObjects.Length == 0)
        {
            return;
        }

        for (int i = 0; i < receiveObjects.Length; ++i)
        {
            if (receiveObjects[i] == null)
            {
                continue;
            }
        }
    }
}
