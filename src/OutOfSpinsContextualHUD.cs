/*
 * Out-of-spins popup that offers shop items listed in server data. Depending on login state, it
 * also shows either a friend-invite button or an account-link button. Open records an optional
 * close callback, blocks touches, and builds the shop cards on first open. When a store item
 * closes, spins are checked again and the popup closes once the player has some. Close undoes
 * Open's screen and touch changes and runs the callback once.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class OutOfSpinsContextualHUD : MVCElement
{
    public ShopItemHUD[] m_shopItems;
    public GameObject m_facebookInvite;
    public GameObject m_facebookJoin;
    public TMP_Text m_inviteButtonText;

    /// <summary>
    /// This list is null until the first Open. After that the cards are not rebuilt, so later
    /// changes to the server list are not shown.
    /// </summary>
    private List<ShopData.ShopItem> m_itemsData;

    private Action m_onClose;

    public void OnEnable()
    {
        app.hudManager.interactionManager.AddBackButtonPriority(BackButton);
    }

    public void OnDisable()
    {
        app.hudManager.interactionManager.RemoveBackButtonPriority(BackButton);
    }

    public void BackButton()
    {
        if(gameObject.activeInHierarchy)
        {
            Close();
        }
    }

    public void Open(Action onClose = null)
    {
        m_onClose = onClose;

        FlowManager.SetScreen(FlowManager.screen.OutOfSpins);

        app.hudManager.interactionManager.DisableAllTouches();

        gameObject.Activate();

        if (m_itemsData == null)
        {
            m_itemsData = new List<ShopData.ShopItem>();
            List<string> ids = app.serverJsonManager.GetStringList("OutOfSpinsShopItems");
            for (int i = 0; i < m_shopItems.Length; i++)
            {
                // Cards past the number of ids are hidden, and extra ids are ignored. For example,
                // with 3 cards and 2 ids, the third card is deactivated.
                if (i < ids.Count)
                {
                    var item = ShopData.ShopItem.LoadItem(ids[i]);
                    // The same handler is passed as both callbacks, so either outcome of the store
                    // item leads to the spins check.
                    m_shopItems[i].Setup(item, OnCloseStorePopup, OnCloseStorePopup);
                    m_itemsData.Add(item);
                }
                else
                {
                    m_shopItems[i].gameObject.Deactivate();
                }
            }
        }

        SoundManager.instance.PlaySoundEffect("Play_PopUpOpen");

        // Both buttons stay hidden until the login check answers.
        m_facebookInvite.Deactivate();
        m_facebookJoin.Deactivate();

        FacebookPlugin.Instance.CheckLogin(() =>
        {
            m_facebookInvite.Activate();

            // InviteFriendList.rewardAmount is the invite limit. Once it is reached the button is
            // disabled and the text says invites are done for today.
            if (app.model.UserModel.InviteInfo.AmountInvited < InviteFriendList.rewardAmount)
            {
                m_facebookInvite.GetComponent<Button>().interactable = true;
                m_inviteButtonText.text = Localization.Instance.GetText("store_inviteFriends");
            }
            else
            {
                m_facebookInvite.GetComponent<Button>().interactable = false;
                m_inviteButtonText.text = Localization.Instance.GetText("social_invitesDoneTomorrow");
            }

            m_facebookJoin.Deactivate();
        },
        (code) =>
        {
            m_facebookInvite.Deactivate();

            m_facebookJoin.Activate();
        });
    }


    private void OnCloseStorePopup()
    {
        app.hudManager.popUpsHandler.storePopup.gameObject.Deactivate();

        // Check if the player still doesn't have spins
        InventoryManager.instance.GetResource(DBData.UserResources.Spins, (spins) =>
        {
            // With zero or fewer spins the popup stays open and touches are disabled again;
            // otherwise it closes.
            if (spins <= 0)
            {
                // if doesn't have spins
                MVCApplication.instance.hudManager.interactionManager.DisableAllTouches();
            }
            else
            {
                Close();
            }
        }, true);
    }

    public void FacebookInvite()
    {
        // Close runs first, so any stored m_onClose callback fires before the social popup opens.
        Close();
        app.hudManager.popUpsHandler.socialPopup.ShowAndInvite(null);
    }

    public void FacebookLogin()
    {
        // The popup closes only from the association callback.
        app.hudManager.popUpsHandler.facebookPopup.Associate(() =>
        {
            Close();
        });
    }

    public void Close()
    {
        FlowManager.BackPreviousScreen();
        app.hudManager.interactionManager.EnableAllTouches();
        gameObject.Deactivate();
        SoundManager.instance.PlaySoundEffect("Play_PopUpClose");

        if (m_onClose != null)
        {
            m_onClose();
            // The callback is cleared after it runs, so a later Close without a new Open does not
            // run it a second time.
            m_onClose = null;
        }
    }

}
