/*
 * Shows a download notice with a localized title and the two given body texts; pressing the
 * confirmation button runs the supplied callback and then hides the popup.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class DownloadPopup : MonoBehaviour
{
    public TextMeshProUGUI txTitle;
    public TextMeshProUGUI txUpperBody;
    public TextMeshProUGUI txLowerBody;
    public TextMeshProUGUI txConfirmation;
    public Button btConfirmation;

    public void ShowDownloadPopup(string upperText, string lowerText, System.Action onClose)
    {
        txTitle.text = Localization.Instance.GetText("network_downloadTitle");
        txUpperBody.text = upperText;
        txLowerBody.text = lowerText;

        // Clearing old listeners first means repeat calls replace the earlier callback rather than
        // stacking them, so one press runs only the latest onClose.
        btConfirmation.onClick.RemoveAllListeners();
        btConfirmation.onClick.AddListener(() =>
        {
            onClose();
            gameObject.Deactivate();
        });

        gameObject.Activate();
    }
}
