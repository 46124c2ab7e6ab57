/*
 * Drives one store card and its purchase flow. Setup fills the shared view, then sets the price.
 * IAP items get the store's localized price string asynchronously and hide the resource icon. IAI
 * items, and any other kind, get a formatted in-game price with the icon shown. OpenConfirmation
 * checks whether the player can afford the item. If so, it hides the store and opens the
 * confirmation with BuyProduct as the confirm action; otherwise it opens the out-of-gems popup. On
 * a successful purchase, BuyProduct plays the effect and refreshes the coin and gem counters.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using UnityEngine.Purchasing;

public class ShopItemHUD : ShopItemView
{
    public TextMeshProUGUI m_priceText;
    public Image m_resourceImage;
    /// <summary>
    /// Both callbacks are only passed on to the store's confirmation and out-of-gems popups; either
    /// may be null.
    /// </summary>
    System.Action m_oncloseConfirmation;
    System.Action m_onCloseOutOfGems;

    public void Setup(ShopData.ShopItem shopItem, System.Action onCloseConfirmation, System.Action onCloseOutOfGems)
    {
        m_oncloseConfirmation = onCloseConfirmation;
        m_onCloseOutOfGems = onCloseOutOfGems;

        Setup(shopItem);
        switch (ShopItem.Type)
        {
            case ShopData.ItemKind.IAP:
                InAppPlugin.Instance.GetProduct(ShopItem.ID, 
                    (product) =>
                {
                    m_priceText.text = product.metadata.localizedPriceString;                   
                });

                if(m_resourceImage)
                {
                    m_resourceImage.gameObject.Deactivate();
                }

                break;
            case ShopData.ItemKind.IAI:
            // Any kind other than IAP falls through to in-game pricing.
            default:
                m_priceText.text = NumberFormatter.ToFormattedString(ShopItem.Price);

                m_resourceImage.gameObject.Activate();
                break;
        }
    }

    public void OpenConfirmation()
    {
        InventoryManager.instance.CanBuy(ShopItem.PriceResource, ShopItem.Price, this.addAction<bool>((canBuy) =>
            {
                if (canBuy)
                {
                    // The store is hidden before the confirmation opens, and m_oncloseConfirmation
                    // becomes that popup's onClose.
                    app.hudManager.popUpsHandler.storePopup.gameObject.Deactivate();
                    app.hudManager.popUpsHandler.storePopup.OpenConfirmation(ShopItem, BuyProduct, m_oncloseConfirmation);
                }
                else
                {
                    app.hudManager.popUpsHandler.storePopup.OpenOutOfGems(m_onCloseOutOfGems);
                }
            }));
    }

    //Called by button press event
    public void BuyProduct()
    {
        app.controller.shopController.BuyProduct(ShopItem.Type, ShopItem.ID, (success) =>
        {
            if (success)
            {
                // An IAP success hides the store and reopens the confirmation in effect mode. An
                // IAI success plays the effect on the confirmation that is already open.
                if (ShopItem.Type == ShopData.ItemKind.IAP)
                {
                    app.hudManager.popUpsHandler.storePopup.gameObject.Deactivate();
                    app.hudManager.popUpsHandler.storePopup.m_confirmationPopup.SetupToShowFX(ShopItem, m_oncloseConfirmation);
                }
                else
                {
                    app.hudManager.popUpsHandler.storePopup.m_confirmationPopup.ShowFX(false);
                }
                // The counters refresh after every successful purchase, whatever the item type.
                app.hudManager.upperHUDHandler.UpdateMainTexts();
                app.controller.shopController.CountUpGemsCoins();
            }
        });
    }
}
