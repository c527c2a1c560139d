/*
 * Configures one option button's label, icons and confirmation behaviour from an eOptionButton
 * value. SetButton records the type and lays out the UI through SwitchButton. SetListener attaches
 * the click handler, which reads NeedConfirm only when clicked, so the two calls can come in
 * either order. Only Delete sets NeedConfirm. Its first click switches to the confirmation look
 * through SetConfirmedUI and holds back the callback, and the next click runs it.
 */
using System;

using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.UI;

using UI;

public class OptionButtonView : MonoBehaviour
{
    public eOptionButton ButtonType;
    public Text PrefixText;
    public Image CoinIcon;
    public Image GemIcon;
    public Text SuffixText;
    public Button OptionButton;
    public ColorScriptableObj AllColor;

    /// <summary>
    /// True only after SetButton(Delete). The first click clears it, so the second click reaches
    /// the listener. Calling SetButton(Delete) again sets it once more.
    /// </summary>
    bool NeedConfirm;

    public void SetButton(eOptionButton name)
    {
        ButtonType = name;
        SwitchButton(name);
    }

    public void SetListener(Action listener)
    {
        // AddListener appends, so each call to SetListener adds another handler to the same
        // button.
        OptionButton.onClick.AddListener(delegate
        {
            if (NeedConfirm)
            {
                NeedConfirm = false;
                SetConfirmedUI(ButtonType);
            }
            else
            {
                listener();
            }
        });
    }
    /// <summary>
    /// Called only from the click handler while NeedConfirm is set. Delete becomes a white REALLY
    /// DELETE label on red normal and highlighted colors, and any other type deactivates the
    /// GameObject.
    /// </summary>
    void SetConfirmedUI(eOptionButton buttonType)
    {
        switch (buttonType)
        {
            case eOptionButton.Delete:
                CoinIcon.gameObject.SetActive(false);
                GemIcon.gameObject.SetActive(false);
                SuffixText.gameObject.SetActive(false);
                PrefixText.text = "REALLY DELETE";
                PrefixText.color = Color.white;
                ColorBlock a = OptionButton.colors;
                a.normalColor = Color.red;
                a.highlightedColor = Color.red;
                OptionButton.colors = a;

                break;
            default:
                gameObject.SetActive(false); // Finally Remove object. 
                break;
        }
    }

    /// <summary>
    /// Every listed type hides both icons and the suffix and writes a fixed label. A value without
    /// a case deactivates the whole GameObject instead.
    /// </summary>
    void SwitchButton(eOptionButton buttonType)
    {
        switch (buttonType)
        {
            case eOptionButton.Delete:
                CoinIcon.gameObject.SetActive(false);
                GemIcon.gameObject.SetActive(false);
                SuffixText.gameObject.SetActive(false);
                PrefixText.text = "DELETE";
                PrefixText.color = Color.red;
                NeedConfirm = true;
                ColorBlock a = OptionButton.colors;
                OptionButton.colors = a;
                break;
            case eOptionButton.EditPet:
                CoinIcon.gameObject.SetActive(false);
                GemIcon.gameObject.SetActive(false);
                SuffixText.gameObject.SetActive(false);
                // No text color is set in this case, so the label keeps whatever color it already
                // had.
                PrefixText.text = "EDIT INFO";
                NeedConfirm = false;
                ColorBlock b = OptionButton.colors;
                OptionButton.colors = b;
                break;
            case eOptionButton.TradeAccept:
                CoinIcon.gameObject.SetActive(false);
                GemIcon.gameObject.SetActive(false);
                SuffixText.gameObject.SetActive(false);
                PrefixText.text = "ACCEPT TRADE";
                PrefixText.color = Color.white;
                NeedConfirm = false;
                ColorBlock c = OptionButton.colors;
                OptionButton.colors = c;
                break;
            case eOptionButton.TradeSend:
                CoinIcon.gameObject.SetActive(false);
                GemIcon.gameObject.SetActive(false);
                SuffixText.gameObject.SetActive(false);
                PrefixText.text = "SEND TRADE";
                PrefixText.color = Color.white;
                NeedConfirm = false;
                ColorBlock d = OptionButton.colors;
                OptionButton.colors = d;
                break;
            case eOptionButton.TradeCancel:
                CoinIcon.gameObject.SetActive(false);
                GemIcon.gameObject.SetActive(false);
                SuffixText.gameObject.SetActive(false);
                PrefixText.text = "CANCEL TRADE";
                PrefixText.color = Color.red;
                NeedConfirm = false;
                ColorBlock e = OptionButton.colors;
                OptionButton.colors = e;
                break;
            default:
                gameObject.SetActive(false); // Finally Remove object. 
                break;
        }
    }
}
