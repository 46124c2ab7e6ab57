/*
 * Shows a user's profile picture. Both GetUserPicture overloads hide the loading image and call
 * LoadPicture. LoadPicture sets the default picture first and, for a non-empty Facebook id,
 * replaces it when Social.GetPicture returns a sprite.
 */
using UnityEngine;
using UnityEngine.UI;
using DBData;

public class UserPictureHUD : MonoBehaviour
{
    public Image userPicture;
    public GameObject loadingImage;

    void Start()
    {
        
    }

    #region Facebook Photos

    public void GetUserPicture(SocialInfo socialInfo)
    {
        if (loadingImage)
        {
            loadingImage.Deactivate();
        }  

        // A null SocialInfo becomes an empty id, which leaves the default picture in place.
        LoadPicture((socialInfo != null) ? socialInfo.FacebookId : string.Empty);
    }

    public void GetUserPicture(string facebookId)
    {
        if (loadingImage)
        {
            loadingImage.Deactivate();
        }

        LoadPicture(facebookId);
    }

    #endregion

    void LoadPicture(string facebookId)
    {
        // The default is set first, so it shows while a request is pending and stays if no id is
        // given.
        userPicture.sprite = MVCApplication.instance.inGameObjectReferences.defaultProfilePicture;
        
        if (!string.IsNullOrEmpty(facebookId))
        {
            Social.GetPicture(
                facebookId,
                DActionExtension.addAction<Sprite>(this,
                    (sprite) =>
                    {
                        if (loadingImage)
                        {
                            loadingImage.Deactivate();
                        }

                        // The picture object is activated when the sprite arrives, in case it was
                        // hidden.
                        userPicture.gameObject.Activate();

                        userPicture.sprite = sprite;
                    }));
        }
    }
}
