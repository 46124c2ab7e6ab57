/*
 * Declares a GameObject change-callback interface and a serializable struct pairing a card slot's
 * image and text.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UnityEngine.UI.Extensions
{
    public interface DataInfo
    {
        void OnChange(GameObject gObject);
    }
}

[System.Serializable]
public struct PetCardSlot
{
    public Image cardSlotImage;
    public TMPro.TextMeshProUGUI cardSlotText;
}
