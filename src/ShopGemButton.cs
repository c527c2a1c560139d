/*
 * Holds an Inspector-set product id, gem count and price label; Start is empty.
 */
using UnityEngine;
using UnityEngine.UI;

public class ShopGemButton : MonoBehaviour
{
    public string productId;
    public int gem;
    public Text priceText;

    // Use this for initialization
    void Start()
    {

    }
}
