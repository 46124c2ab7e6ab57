/*
 * Runs the purchase confirmation popup for both single items and bundles. ShowConfirmation fills
 * the matching view and price, dims the store's spine and shows the lower popup. Its confirm
 * button hides itself and calls onConfirm. SetupToShowFX reopens the popup without the lower
 * popup, blocks the back button and calls ShowFX half a second later. SetupItem and SetupBundle
 * switch between the two views and set the StoreConfirmation screen. Close undoes all of this,
 * then calls the onClose stored by the latest Show or SetupToShowFX call.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public partial class StoreConfirmationHUDHandler : MVCElement
{

    string m_id;
    public ShopItemView m_itemView;
    public BundleItemView m_bundleItemView;
    public TextMeshProUGUI m_priceText;
    public TextMeshProUGUI m_coinsText;
    public TextMeshProUGUI m_gemsText;
    public Button m_Button;
    public GameObject m_lowerPopup;
    public GameObject m_backButton;
    public Transform m_effectPivot;
    public ResourceEffect m_resourceEffect;
    public GameObject m_fullPriceObject;

    ShopData.ShopItem m_item;
    ShopData.BundleItem m_bundleItem;

    System.Action m_onClose;

    public void OnEnable()
    {
        app.hudManager.interactionManager.AddBackButtonPriority(BackButton);
    }
    public void OnDisable()
    {
        app.hudManager.interactionManager.RemoveBackButtonPriority(BackButton);
    }
    /// <summary>
    /// The hardware back button is routed here only while the popup is enabled, and it closes the
    /// popup like its own back button.
    /// </summary>
    public void BackButton()
    {
        Close();
    }
    
    public void ShowConfirmation(ShopData.BundleItem item, System.Action onConfirm, System.Action onClose = null)
    {
        // Each show replaces m_onClose, so only the latest caller's callback runs on Close.
        m_onClose = onClose;        
        SetupBundle(item);
        
        SetupHud();
        // The full-price object is shown for bundles and hidden for single items.
        m_fullPriceObject.Activate();
        
        SoundManager.instance.TransitionAudioSnapshots("Shop Screen Overlay", SoundManager.instance.shortSnapshotTransitionTime, true);
        SoundManager.instance.PlaySoundEffect("Play_ButtonPressGeneric");

        m_lowerPopup.Activate();
        app.hudManager.popUpsHandler.storePopup.EnableSpine(false);
        gameObject.Activate();
        m_Button.gameObject.Activate();
        // Clearing the listeners first keeps repeated opens from stacking several confirm actions.
        m_Button.onClick.RemoveAllListeners();
        m_Button.onClick.AddListener(
            () =>
            {
                // The button hides on the first tap, so onConfirm can't run twice until the next
                // show reactivates it.
                m_Button.gameObject.Deactivate();
                onConfirm();
                SoundManager.instance.PlaySoundEffect("Play_ButtonPressGeneric");
            });
    }
    public void ShowConfirmation(ShopData.ShopItem item, System.Action onConfirm, System.Action onClose = null)
    {
        m_onClose = onClose;        
        SetupItem(item);
        
        SetupHud();
        m_fullPriceObject.Deactivate();
        // Only the single-item path refreshes the gem and coin counts here.
        app.controller.shopController.CountUpGemsCoins();

        SoundManager.instance.TransitionAudioSnapshots("Shop Screen Overlay", SoundManager.instance.shortSnapshotTransitionTime, true);
        SoundManager.instance.PlaySoundEffect("Play_PopUpOpen");
        m_lowerPopup.Activate();
        app.hudManager.popUpsHandler.storePopup.EnableSpine(false);
        gameObject.Activate();
        m_Button.gameObject.Activate();
        m_Button.onClick.RemoveAllListeners();
        m_Button.onClick.AddListener( 
            () =>
            {
                m_Button.gameObject.Deactivate();
                onConfirm();
            });
    }

    public void SetupItem(ShopData.ShopItem item)
    {
        FlowManager.SetScreen(FlowManager.screen.StoreConfirmation); 
        m_item = item;
        m_id = item.ID;

        m_bundleItemView.gameObject.Deactivate();
        m_itemView.gameObject.Activate();
        m_itemView.Setup(item);
        
        SetupPrice(item.Price);
    }
    public void SetupBundle(ShopData.BundleItem bundleItem)
    {
        FlowManager.SetScreen(FlowManager.screen.StoreConfirmation);
        m_bundleItem = bundleItem;
        m_id = bundleItem.Id;

        m_bundleItemView.gameObject.Activate();
        m_itemView.gameObject.Deactivate();
        m_bundleItemView.Setup(bundleItem);

        SetupPrice(bundleItem.Price);
    }
    private void SetupPrice(double price)
    {
        // The price turns red when the player's gems are below it, white otherwise. For example,
        // 40 gems against a price of 50 shows red. The text is set inside the callback.
        InventoryManager.instance.GetResource(DBData.UserResources.Gems, (amount) =>
            {
                if (amount >= price)
                {
                    m_priceText.color = Color.white;
                }
                else
                {
                    m_priceText.color = Color.red;
                }
                m_priceText.text = NumberFormatter.ToFormattedString(price);
            });
        
    }

    public void SetupToShowFX(ShopData.ShopItem item, System.Action onClose = null)
    {
        m_onClose = onClose;         
        m_backButton.Deactivate();
        // The back button stays blocked during the effect until Close unblocks it.
        MVCApplication.instance.hudManager.interactionManager.BlockBackButton = true;
        app.hudManager.popUpsHandler.storePopup.EnableSpine(false);
        gameObject.Activate();
        // With the lower popup hidden, no confirm button shows during the effect.
        m_lowerPopup.Deactivate();
        SetupItem(item);        
        SetupHud();
        // ShowFX runs half a second later with false for items; the bundle path passes true.
        this.ExecuteDelayed(ShowFX, false, 0.5f);        
    }
    public void SetupToShowFX(ShopData.BundleItem data, System.Action onClose = null)
    {
        m_onClose = onClose;        
       
        m_backButton.Deactivate();
        MVCApplication.instance.hudManager.interactionManager.BlockBackButton = true;
        app.hudManager.popUpsHandler.storePopup.EnableSpine(false);
        gameObject.Activate();
        m_lowerPopup.Deactivate();
        SetupBundle(data);
        SetupHud();
        this.ExecuteDelayed(ShowFX, true, 0.5f);
    }

    public void SetupHud()
    {
        InventoryManager.instance.GetResources((usrResources) =>
            {
                m_coinsText.text = NumberFormatter.ToFormattedString(usrResources[DBData.UserResources.Cash]);
                m_gemsText.text = NumberFormatter.ToFormattedString(usrResources[DBData.UserResources.Gems]);
            }, true, true);
    }

    

    public void Close()
    {
        FlowManager.BackPreviousScreen();

        app.hudManager.popUpsHandler.storePopup.EnableSpine(true);
        MVCApplication.instance.hudManager.interactionManager.BlockBackButton = false;
        SoundManager.instance.TransitionBackSnapshot(SoundManager.instance.shortSnapshotTransitionTime);
        SoundManager.instance.PlaySoundEffect("Play_PopUpClose");
        gameObject.Deactivate();

        // The callback runs after the popup is hidden and the flow has stepped back.
        if (m_onClose != null)
            m_onClose();
    }
}
