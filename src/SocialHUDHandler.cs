/*
 * Shows a social user's picture and name. StartSocialPanel stores the SocialInfo, then
 * FillSocialPanelData loads the picture and sets the name, and subclasses can override that fill
 * step.
 */
using UnityEngine;
using UnityEngine.UI;
using DBData;
using TMPro;

public class SocialHUDHandler : MonoBehaviour
{
    public UserPictureHUD userPicture;
    public TextMeshProUGUI userName;
    public TextMeshProUGUI userCash;
    public TextMeshProUGUI userStars;

    public SocialInfo socialInfo;

    public void StartSocialPanel(SocialInfo socialInfo, bool shortName = false)
    {
        this.socialInfo = socialInfo;
        FillSocialPanelData(shortName);
    }

    protected virtual void FillSocialPanelData(bool shortName)
    {
        userPicture.GetUserPicture(socialInfo);
        GetUserName(shortName);
    }


    protected void GetUserCash()
    {

    }

    /// <summary>
    /// A missing stars label is skipped rather than failing, and the name label is handled the same
    /// way below.
    /// </summary>
    public void SetUserStars(int stars)
    {
        if (userStars != null)
        {
            userStars.text = stars.ToString();
        }
    }

    protected void GetUserName(bool shortName)
    {
        if (userName != null)
        {
            // The display name is encoded and then passed through NameFormatter before it is
            // shown.
            userName.text = NameFormatter.SupressLastName(socialInfo.DisplayName.EncodeGS());
        }
    }

}
