/*
 * Drives one row of a friend gift list. FillSocialData copies the friend's picture, name and ids
 * and may raise two flags. ButtonState picks one of three looks: collect a spin when hasEnergy,
 * send one when canSendEnergy, or otherwise a faded or claimed icon tracked per friend id in
 * PlayerPrefs. Collecting or sending forwards the id to the social popup's gift list, clears the
 * matching flag and redraws the button.
 */
using DBData;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class FriendGiftHUDHandler : MonoBehaviour
{
    public string id, facebookId;

    public Sprite sendSpin;
    public Sprite receiveSpin;
    public Sprite noSpin;

    public UserPictureHUD userPicture;
    public TextMeshProUGUI userName;
    public TextMeshProUGUI actionText;

    public Button spinButton;

    public Transform spinEffectAnchor;

    /// <summary>
    /// FillSocialData only ever sets these to true; EnergyCollected and EnergySent set them back to
    /// false.
    /// </summary>
    public bool hasEnergy = false;
    public bool canSendEnergy = false;

    public const string LastTimeClaimed = "FriendGiftHUDHandler_TimeClaimed";
    /// <summary>
    /// The per-friend claim key is this prefix followed by the friend id.
    /// </summary>
    public const string PrefixPPClaim = "FriendGiftHUDHandler_Claimed_";

    public void FillSocialData(Friend friend)
    {
        userPicture.GetUserPicture(friend.SocialInfo);

        userName.text = ExtensionScriptData.EncodeGS(friend.SocialInfo.DisplayName);

        // Sending becomes possible once more than 20 hours have passed since LastTimeSent, a
        // millisecond timestamp. For example, 21 hours ago enables it, while 19 hours leaves the
        // flag as it was.
        if (DBUtils.DateTimeFromMilliseconds(friend.LastTimeSent).Add(new System.TimeSpan(20, 0, 0)) < System.DateTime.UtcNow)
        {
            canSendEnergy = true;
        }

        if (friend.HasEnergy)
        {
            hasEnergy = true;
        }

        this.id = friend.Id;
        this.facebookId = friend.SocialInfo.FacebookId;

        ButtonState();
    }

    public void ButtonState()
    {
        spinButton.targetGraphic.color = Color.white;
        // Old listeners are always removed; the third state adds none, so clicks then do nothing.
        spinButton.onClick.RemoveAllListeners();

        if (hasEnergy)
        {
            actionText.text = Localization.Instance.GetText("social_freeSpin");
            ((Image)spinButton.targetGraphic).sprite = receiveSpin;

            spinButton.onClick.AddListener(() =>
            {
                // The effect is parented under the social popup's spin anchor with
                // worldPositionStays false and animates one spin from this row's anchor.
                GameObject go = Object.Instantiate(MVCApplication.instance.hudManager.popUpsHandler.socialPopup.m_spinEffectPrefab);
                go.transform.SetParent(MVCApplication.instance.hudManager.popUpsHandler.socialPopup.m_spinAnchor, false);

                ResourceEffect re = go.GetComponent<ResourceEffect>();
                re.ShowEarnResourceIcon(UserResources.Spins, 1, spinEffectAnchor.position, 1f, false);
                CollectEnergy();
            });
        }
        else if(canSendEnergy)
        {
            actionText.text = Localization.Instance.GetText("social_sendSpin");
            ((Image)spinButton.targetGraphic).sprite = sendSpin;

            spinButton.onClick.AddListener(() =>
            {
                SendEnergy();
            });
        }
        else
        {
            // Stores a day of the month; when the key is missing it defaults to today, so no reset
            // happens.
            int lastTime = PlayerPrefs.GetInt(LastTimeClaimed, System.DateTime.UtcNow.Day);

            // Only the day of the month is compared. For example, stored 5 and today 6 resets this
            // friend's claim key to 0.
            if (System.DateTime.UtcNow.Day != lastTime)
            {
                PlayerPrefs.SetInt(PrefixPPClaim + id, 0);
            }

            // A zero claim key shows the receive icon faded to .25 alpha with no text; any other
            // value shows the no-spin icon and claimed text.
            if (PlayerPrefs.GetInt(PrefixPPClaim + id, 0) == 0)
            {
                actionText.text = string.Empty;
                ((Image)spinButton.targetGraphic).sprite = receiveSpin;
                spinButton.targetGraphic.color = new Color(1f, 1f, 1f, .25f);
            }
            else
            {
                actionText.text = Localization.Instance.GetText("social_spinClaimed");
                ((Image)spinButton.targetGraphic).sprite = noSpin;
            }
        }
    }

    public void CollectEnergy()
    {
        // The gift list is given a single-id list for this friend.
        MVCApplication.instance.hudManager.popUpsHandler.socialPopup.m_giftFriendList.CollectEnergy(new System.Collections.Generic.List<string> { id });
        EnergyCollected();
        // Runs after the local flag is cleared.
        MVCApplication.instance.hudManager.popUpsHandler.socialPopup.m_giftFriendList.CheckNotification();
    }

    public void SendEnergy()
    {
        // The id and Facebook id are passed as parallel one-item lists.
        MVCApplication.instance.hudManager.popUpsHandler.socialPopup.m_giftFriendList.SendEnergy(new System.Collections.Generic.List<string> { id }, new System.Collections.Generic.List<string> { facebookId });
        EnergySent();
    }

    public void EnergyCollected()
    {
        hasEnergy = false;
        ButtonState();
    }

    public void EnergySent()
    {
        canSendEnergy = false;
        ButtonState();
    }
}
