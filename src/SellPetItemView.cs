/*
 * Keeps a pet's sell-listing row consistent: the price field and two toggles are read to recompute
 * the tax and profit labels and the currency icons. UpdateSellPrice previews tax while the price
 * is typed, and FinishUpdatePrice sets a minimum price and calls updateServerPrice when selling is
 * on. CheckIsGem and ForceSellCheck both end in FinishUpdatePrice, after swapping icons or seeding
 * a default price. The tax rule is written out in both price methods, so a change to it must be
 * made in both.
 */
using UnityEngine;
using UnityEngine.UI;
using UIWidgets;
using Firebase.Auth;
using Newtonsoft.Json;

public class SellPetItemView : MonoBehaviour
{
    public Text PetName;
    public Text PetLv;
    public Text PetId;
    public Image PetImg;

    public Button CancelSellPetButton;
    public InputField SellPrice;
    public Text TaxText;
    public Text ProfitText;
    public GameObject TaxCoinIco;
    public GameObject TaxGemIco;
    public GameObject ProfitCoinIco;
    public GameObject ProfitGemIco;
    /// <summary>
    /// When on, a finished price edit goes to updateServerPrice; FinishUpdatePrice turns it off for
    /// a blank or zero price.
    /// </summary>
    public Toggle IsSelling;
    /// <summary>
    /// Selects the currency, which switches the tax rule, the minimum price and the visible icon
    /// pair.
    /// </summary>
    public Toggle IsGemToggle;

    void Start()
    {

    }

    public void UpdateSellPrice()
    {
        // Blank or "0" only zeroes the labels; unlike FinishUpdatePrice it leaves the selling
        // toggle alone.
        if (string.IsNullOrEmpty(SellPrice.text) || SellPrice.text == "0")
        {
            TaxText.text = "0";
            ProfitText.text = "0";
        }
        else
        {
            int neededAmount;
            // A lone minus sign or a number past int's range shows nothing new yet.
            if (!int.TryParse(SellPrice.text, out neededAmount))
                return;
            // Negative input is made positive and written back, so typing -40 leaves 40 in the
            // field with tax 6 and profit 34.
            if(neededAmount < 0)
            {
                neededAmount *= (-1);
            }
            // Coin tax is 15% truncated, e.g. 200 gives tax 30 and profit 170; gem tax is 10%
            // truncated then clamped to 1..100, so 5 gems give tax 1 and 2000 gems give tax 100.
            int taxAmount = (int)((neededAmount) * 0.15f);
            if (IsGemToggle.isOn)
            {
                taxAmount = (int)((neededAmount) * 0.1f);
                taxAmount = Mathf.Clamp(taxAmount, 1, 100);
            }
            int profitAmount = neededAmount - taxAmount;
            SellPrice.text = neededAmount.ToString();
            TaxText.text = taxAmount.ToString();
            ProfitText.text = profitAmount.ToString();
        }
    }

    public void FinishUpdatePrice()
    {
        if (string.IsNullOrEmpty(SellPrice.text) || SellPrice.text == "0")
        {
            IsSelling.isOn = false;
            TaxText.text = "0";
            ProfitText.text = "0";
        }
        else
        {
            int neededAmount;
            int.TryParse(SellPrice.text, out neededAmount);
            // Minimums are 50 for coins and 2 for gems; a negative value, or text that is no
            // number (read as 0), also lands here and is raised to the minimum.
            if (neededAmount < 50 && !IsGemToggle.isOn)
            {
                // Example: 30 coins becomes 50, with tax 7 (7.5 truncated) and profit 43.
                neededAmount = 50;

            }
            else if (neededAmount < 2)
            {
                neededAmount = 2;
            }
            int taxAmount = (int)((neededAmount) * 0.15f);
            if (IsGemToggle.isOn)
            {
                taxAmount = (int)((neededAmount) * 0.1f);
                taxAmount = Mathf.Clamp(taxAmount, 1, 100);
            }
            int profitAmount = neededAmount - taxAmount;
            SellPrice.text = neededAmount.ToString();
            TaxText.text = taxAmount.ToString();
            ProfitText.text = profitAmount.ToString();
            // The server update runs only after the price has been raised to its minimum and
            // written back.
            if (IsSelling.isOn)
            {
                updateServerPrice();
            }
        }
    }

    public void CheckIsGem()
    {
        if (IsGemToggle.isOn)
        {
            TaxGemIco.SetActive(true);
            ProfitGemIco.SetActive(true);
            TaxCoinIco.SetActive(false);
            ProfitCoinIco.SetActive(false);
        }
        else
        {
            TaxGemIco.SetActive(false);
            ProfitGemIco.SetActive(false);
            TaxCoinIco.SetActive(true);
            ProfitCoinIco.SetActive(true);
        }
        // Reapplies the minimum and tax rule for the new currency, e.g. a gem price of 10 becomes
        // 50 when switched to coins.
        FinishUpdatePrice();
    }


    public void ForceSellCheck()
    {
        if (IsSelling.isOn)
        {
            // A blank price is seeded first, 2 gems or 150 coins, since FinishUpdatePrice would
            // otherwise see an empty field and switch selling back off.
            if (string.IsNullOrEmpty(SellPrice.text) || SellPrice.text == "0")
            {
                if (IsGemToggle.isOn)
                {
                    SellPrice.text = "2";
                }
                else
                {
                    SellPrice.text = "150";
                }
            }
            FinishUpdatePrice();
        }
        else
        {
            turnOffServerSell();
        }
    }

    private void turnOffServerSell()
    {
       
    }

    private void updateServerPrice()
    {
        
    }

    void Update()
    {
        
    }


}
