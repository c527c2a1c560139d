/*
 * Screen with a purchase button that switches to the pet creation scene and a home button that
 * returns to the home scene, each replacing the current scene. A timer label is rewritten every
 * frame with a fixed countdown text.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using System;

public class PurchasePetzViewController : MonoBehaviour
{
    public Button ButtonPurchase;
    public Button ButtonHome;
    bool isPurchased;
    public Text TimerText;

    // Start is called before the first frame update
    void Start()
    {
        ButtonPurchase.onClick.AddListener(onClickPurchaseButton);
        ButtonHome.onClick.AddListener(onClickHomeButton);
        isPurchased = false;
    }

    // Update is called once per frame
    void Update()
    {
        string timeLeft = "3:23:12";
        TimerText.text = "Next present in: " + timeLeft;
    }

    private void onClickHomeButton()
    {
        SceneManager.LoadScene("1MyHomeScene3D", LoadSceneMode.Single);
    }

    private void onClickPurchaseButton()
    {
        isPurchased = true;
        SceneManager.LoadScene("1CreatePetzScene", LoadSceneMode.Single);
    }
}
