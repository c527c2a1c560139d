/*
 * Table cell that shows one line of separator text, set through SetSeparatorText.
 */
using UnityEngine;
using UnityEngine.UI;
using UIWidgets;

public class SeparatorLineCellView : TableViewCell
{
    public Text SeparatorText;

    public void SetSeparatorText(string separatorText)
    {
        SeparatorText.text = separatorText;
    }
}
