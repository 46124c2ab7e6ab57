/*
 * Shows a sprite with a count and can decrease that count by one.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class MultipleActionsIndicator : MonoBehaviour {
    public TextMeshProUGUI m_amount;
    public Image m_icon;

    public void ShowIcon(int amount, Sprite icon)
    {
        gameObject.Activate();
        m_amount.text = amount.ToString();
        m_icon.sprite = icon;
    }

    public void ReduceValue()
    {
        // The displayed text serves as the stored counter; "3" becomes "2".
        m_amount.text = (int.Parse(m_amount.text) - 1).ToString();
    }

    public void HideIcon()
    {
        gameObject.Deactivate();
    }
}
