/*
 * Fills the six prize rows of a contest from its reward setting. Coin and gem entries are hidden
 * when their value is zero or less, while showpoints are always written with a localized label.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ContestPrizesView : MonoBehaviour
{
    public Text[] PrizeCoins;
    public Text[] PrizeGemz;
    public Text[] PrizeShowpoints;

    void Start()
    {
    }

    public void SetPrizes(ContestSetting cs)
    {
        gameObject.SetActive(true);
        List<ContestReward> rewardSetting = cs.GetRewardSetting();
        // Six ranks are read, so the three text arrays and the reward list each need at least six
        // entries.
        for (int i = 0; i < 6; i++)
        {
            // add condition when value is equal to 0, do not set it and disable panel.
            if(rewardSetting[i].Coins <= 0)
            {                
                // The whole parent panel is toggled, not just the text, so an empty reward leaves
                // no blank cell.
                PrizeCoins[i].transform.parent.gameObject.SetActive(false);                
            }
            else
            {
                PrizeCoins[i].text = rewardSetting[i].Coins.ToString();
                PrizeCoins[i].transform.parent.gameObject.SetActive(true);
            }
            
            if(rewardSetting[i].Gems <= 0){
                PrizeGemz[i].transform.parent.gameObject.SetActive(false);
            }
            else
            {
                PrizeGemz[i].text = rewardSetting[i].Gems.ToString();
                PrizeGemz[i].transform.parent.gameObject.SetActive(true);
            }

            
            // The showpoints amount is followed by a space and the translated showpoints title.
            PrizeShowpoints[i].text = rewardSetting[i].ShowPoints + " " + I2.Loc.LocalizationManager.GetTranslation("Tutorial_ShowpointsTitle");
        }
    }
}
