/*
 * Runs a side options panel. It fills the panel with the player's social profile, resources and
 * island progress, slides it in and out, and toggles the social submenu and the notification
 * badges. FillDataOptionsMenu first activates every object in listToDeactivate. It then starts a
 * login check, a social info request and a resources request, and each one updates its labels when
 * its callback returns. MovePanel places panelRect either at once or through an iTween value tween
 * that calls MoveMainGuiElement on every update. When closing, it deactivates the panel objects
 * only after the slide has ended.
 */
using System.Collections.Generic;
using DBData;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public partial class MainOptionsHUDHandler : MonoBehaviour
{
    public GameObject pnlMain;
    public Button mainButton;

    public RectTransform panelRect;

    public SocialMenuHUDManager socialPanel;

    public UserPictureHUD pictureHud;
    public TextMeshProUGUI userName;

    public TextMeshProUGUI starsTxt;
    public TextMeshProUGUI spinsTxt;
    public TextMeshProUGUI cashTxt;

    public GameObject m_keyNotificationIcon;
    public GameObject m_idleNotificationIcon;

    public GameObject genericNotificationIcon;
    public List<GameObject> genericNotificationIcons;

    public Image currentIslandSprite;
    public Slider progressionMap;

    public List<GameObject> listToDeactivate;

    private bool isEnabled;
    public bool IsEnabled
    {
        get
        {
            return isEnabled;
        }
    }

    private bool canShow;
    private bool isSocialEnabled;

    public GameObject[] m_notSocialGO;
    public GameObject[] m_socialGO;

    /// <summary>
    /// The panel objects start hidden and stay hidden until FillDataOptionsMenu or a caller of
    /// SetPanelsActive turns them on.
    /// </summary>
    private void Start()
    {
        SetPanelsActive(false);
    }

    #region Buttons
    public void MoveSocialMenuHUD()
    {
        // When opening, the social panel object is activated before ShowSocialMenu and FillData
        // run, so it is already active when it is filled. When closing, the main navigation panel
        // is reactivated.
        if(!isSocialEnabled) 
        {
            socialPanel.gameObject.SetActive(true);
            ShowSocialMenu(true);
            socialPanel.FillData();
        }
        else
        {
            ShowSocialMenu(false);
            MVCApplication.instance.hudManager.screenNavigationHandler.pnlMain.gameObject.Activate();
        }
    }

    #endregion Buttons

    public void FillDataOptionsMenu()
    {
        SetPanelsActive(true);
        // The social submenu is always reset to hidden whenever the options data is refilled.
        socialPanel.gameObject.SetActive(false);

        // The login check takes two callbacks. On success, the m_socialGO objects are shown and
        // the m_notSocialGO objects are hidden. The failure callback, which receives a code, does
        // the reverse. Both arrays must be assigned, because each loop reads Length.
        FacebookPlugin.Instance.CheckLogin(() =>
        {
            for (int i = 0; i < m_socialGO.Length; i++)
            {
                m_socialGO[i].Activate();
            }

            for (int i = 0; i < m_notSocialGO.Length; i++)
            {
                m_notSocialGO[i].Deactivate();
            }
        },
        (code) =>
        {
            for (int i = 0; i < m_socialGO.Length; i++)
            {
                m_socialGO[i].Deactivate();
            }

            for (int i = 0; i < m_notSocialGO.Length; i++)
            {
                m_notSocialGO[i].Activate();
            }
        });

        SocialManager.instance.GetSocialInfo(this.addAction<SocialInfo>((socialInfo) =>
        {
            pictureHud.GetUserPicture(socialInfo);
            // The display name is passed through EncodeGS before it is shown.
            userName.text = ExtensionScriptData.EncodeGS(socialInfo.DisplayName);
        }));

        Island currentIsland = MVCApplication.instance.model.IslandsModel.PlayerIsland;
        // The sprite is read from a child named "IslandBase" of the player island. Transform.Find
        // returns null when that child is absent, which would throw here.
        currentIslandSprite.sprite = currentIsland.transform.Find("IslandBase").GetComponent<Image>().sprite;
        progressionMap.value = IslandUtils.PlayerIslandCompletedPercentage();

        // The resources dictionary must contain the Exp, Spins and Cash keys. Values are doubles
        // cast to int, which truncates them, so 1234.9 cash is formatted as 1234.
        InventoryManager.instance.GetResources(this.addAction<Dictionary<UserResources, double>>((resources) =>
        {
            starsTxt.text = ((int)resources[UserResources.Exp]).ToString();
            spinsTxt.text = ((int)resources[UserResources.Spins]).ToString();
            cashTxt.text = NumberFormatter.ToFormattedString((int)resources[UserResources.Cash], false);
        }), true, true);
    }

    private void MainGo(Vector2 position)
    {
        RectTransform trans = panelRect.GetComponent<RectTransform>();
        trans.anchoredPosition = position;
    }

    public void MovePanel(bool goOpen, bool goHide, bool instant)
    {
        // The button stays non-interactable until the move ends, so a second press cannot start
        // another move partway through.
        mainButton.interactable = false;
        int side = goOpen ? 1 : -1;
        // goHide takes precedence over goOpen. With a width of 400, hiding gives -800, opening
        // gives 200 and closing gives -200.
        float finalPos = goHide ? panelRect.rect.width * -2f : panelRect.rect.width * .5f * side;
        if(instant)
        {
            panelRect.anchoredPosition = new Vector2(finalPos, 0);
            if(!goOpen)
            {
                SetPanelsActive(false);
            }
            mainButton.interactable = true;
        }
        else
        {
            // iTween calls MoveMainGuiElement on this gameObject by name on every update, so
            // renaming that method or changing its parameter type stops the motion.
            iTween.ValueTo(panelRect.gameObject, iTween.Hash("from", panelRect.anchoredPosition, "to", new Vector2(finalPos, 0), "time", .5f, "easeType", "EaseInSine", "onupdatetarget", gameObject, "onupdate", "MoveMainGuiElement"));

            // The 0.6 s delay is longer than the 0.5 s tween, so panels are hidden and the button
            // is re-enabled only after the slide is complete.
            this.ExecuteDelayed(() => 
            {
                if(!goOpen)
                {
                    SetPanelsActive(false);
                }
                mainButton.interactable = true;
            }, .6f);
        }
    }

    public void MoveMainGuiElement(Vector2 position)
    {
        panelRect.anchoredPosition = position;
    }

    private void OnCompleteMenuMovement()
    {
        if(!canShow)
        {
            SetPanelsActive(false);
        }
    }

    public void SetPanelsActive(bool status)
    {
        for(int i = 0; i < listToDeactivate.Count; i++)
        {
            listToDeactivate[i].SetActive(status);
        }
    }


    #region NotificationIcons

    public void ShowKeyButton()
    {
        m_keyNotificationIcon.Activate();
        genericNotificationIcon.Activate();
    }

    /// <summary>
    /// Only the key icon is hidden here. The generic icon that ShowKeyButton turned on stays as it
    /// is.
    /// </summary>
    public void DismissKeyButton()
	{
		m_keyNotificationIcon.Deactivate();
	}

    /// <summary>
    /// The icon is activated at the first true flag and the loop stops there. Each false flag
    /// before it deactivates the icon. The net effect is shown if any flag is true and hidden if
    /// all are false; an empty list leaves the icon unchanged.
    /// </summary>
    public void TryToShowGenericNotificationIcon()
    {
        for (int i = 0; i < MVCApplication.instance.model.InGameplayModel.canNotify.Count; i++)
        {
            if (MVCApplication.instance.model.InGameplayModel.canNotify[i])
            {
                genericNotificationIcon.Activate();
                break;
            }
            else
            {
                genericNotificationIcon.Deactivate();
            }
        }
        TryToShowSideMenuGenericNotificationIcons();
    }

    public void TryToShowSideMenuGenericNotificationIcons()
    {
        // genericNotificationIcons is indexed with the same index as canNotify, so it must have at
        // least as many entries.
        for (int i = 0; i < MVCApplication.instance.model.InGameplayModel.canNotify.Count; i++)
        {
            if (MVCApplication.instance.model.InGameplayModel.canNotify[i])
            {
                genericNotificationIcons[i].Activate();
            }
            else
            {
                genericNotificationIcons[i].Deactivate();
            }
        }
    }
    #endregion
}
