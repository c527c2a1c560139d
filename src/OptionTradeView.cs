/*
 * Holds inspector references for a trade option panel: title, description, trade-type image and a
 * message input field, with no behaviour.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Todo/OptionArea/Title
/// Todo/OptionArea/Description
/// Todo/OptionArea/TradeTypeImage
/// Todo/OptionArea/MessageInput
/// </summary>
public class OptionTradeView : MonoBehaviour
{
    public Text Title;
    public Text Description;
    public Image TradeTypeImage;
    public InputField TradeMessage;
}
