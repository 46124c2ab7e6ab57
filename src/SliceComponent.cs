using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// One slice of the wheel: its data, the text that shows its value, the animator that plays the
/// multiply effect and the body image that takes the world's slice art.
/// </summary>
public class SliceComponent : MonoBehaviour
{
    public SliceData sliceData = new SliceData();
    public SliceTypes sliceType = SliceTypes.Image;
    public TextMeshProUGUI sliceTextComponent;
    public RectTransform sliceTextRect;
    public Animator sliceAnimator;
    public Image sliceBodyImage;

    public int GetSliceIntValue()
    {
        return sliceData.sliceIntValue;
    }

    /// <summary>
    /// A single-colour slice has no body art, so only an image slice takes the new sprite.
    /// </summary>
    public void ChangeSliceBodyImage(Sprite sliceSprite)
    {
        if (sliceType == SliceTypes.Image)
        {
            sliceBodyImage.sprite = sliceSprite;
        }
    }
}
