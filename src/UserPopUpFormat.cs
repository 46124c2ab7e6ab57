/*
 * Turns a bundle promotion into a popup. LoadFromPromotion copies the promotion's fields and its
 * offer ID. ExecuteEvent loads the bundle by that ID: for IAI bundles it checks the gem balance
 * and opens either a purchase confirmation or the out-of-gems popup, and other kinds go straight
 * to purchase. BuyProduct buys through the shop controller. On success it shows the effect,
 * refreshes the counters, runs the caller's callback after a delay and records the purchase,
 * storing the returned info in the user model. FromJson fills the shared popup fields and then
 * OfferID when it is present.
 */
using System;
using UnityEngine;



public class BundlePopup : IPopup
{
    public DBData.Promotion popupPromotion;
    public string OfferID;
    private Action _executedCB;
    

    public void LoadFromPromotion(DBData.Promotion promotion)
    {
        popupPromotion = promotion;
        Title = popupPromotion.Title;
        Description = popupPromotion.Description;
        OfferID = popupPromotion.OfferID;
        Image = popupPromotion.Image;
        StartTime = popupPromotion.StartDate;
        EndTime = popupPromotion.EndDate;
        PopupType = PopupTypes.Bundle;
    }
    public override void ExecuteEvent(Action executedCB=null)
    {
        ShopData.BundleItem bundle = ShopData.BundleItem.Load(OfferID);
        // Kept so BuyProduct can run it later; it runs only after a successful purchase.
        _executedCB = executedCB;
        if (bundle.Kind == ShopData.ItemKind.IAI)
        {
            // Gem-priced bundles check the gem balance against bundle.Price before anything is
            // bought.
            InventoryManager.instance.CanBuy(DBData.UserResources.Gems, bundle.Price,
                MVCApplication.instance.addAction<bool>(
                    delegate (bool canBuy)
                        {
                            if (canBuy)
                            {
                                MVCApplication.instance.hudManager.popUpsHandler.storePopup.OpenConfirmation(
                                    bundle, delegate()
                                        {
                                            BuyProduct();
                                        },
                                    null
                                );
                            }
                            else
                            {
                                MVCApplication.instance.hudManager.popUpsHandler.storePopup
                                    .OpenOutOfGems(delegate()
                                    {
                                        // When the out-of-gems popup is closed, all touches are
                                        // disabled.
                                        MVCApplication.instance.hudManager.interactionManager.DisableAllTouches();
                                    });
                            }
                        }
                    )
                );
        }
        else
        {
            BuyProduct();
        }
    }
    
    private void BuyProduct()
    {
        // The bundle is loaded again from OfferID rather than passed in from ExecuteEvent.
        ShopData.BundleItem bundle = ShopData.BundleItem.Load(OfferID);
        // The purchase is always made as ItemKind.BUNDLE, whatever bundle.Kind is.
        MVCApplication.instance.controller.shopController.BuyProduct(ShopData.ItemKind.BUNDLE, bundle.Id, delegate(bool success)
            {
                if (success)
                {
                    // IAI bundles set up the confirmation popup's effect with the bundle; other
                    // kinds only show the effect.
                    if (bundle.Kind == ShopData.ItemKind.IAI)
                    {
                        MVCApplication.instance.hudManager.popUpsHandler.storePopup.m_confirmationPopup.SetupToShowFX(bundle, null);
                    } else
                    {
                        MVCApplication.instance.hudManager.popUpsHandler.storePopup.m_confirmationPopup.ShowFX();
                    }
                    MVCApplication.instance.hudManager.upperHUDHandler.UpdateMainTexts(0.0f,0.0f);
                    MVCApplication.instance.controller.shopController.CountUpGemsCoins();
                    // The stored callback runs after a delay of 2, while the purchase record is
                    // saved at the same time.
                    MVCApplication.instance.ExecuteDelayed(_executedCB, 2);
                    UserDB.SetItemPurchased(bundle.Id, DBData.ItemPurchased.FromBundle(bundle), delegate(DBData.PurchasesInfo purchaseInfo)
                        {
                            MVCApplication.instance.model.UserModel.PurchasesInfo = purchaseInfo;
                        });
                }
            }
        );
    }
}

public static class BundlePopupExtension {
    public static BundlePopup FromJson(this BundlePopup me, string json)
    {
        // The shared popup fields come from FromJsonObj. The JSON is then parsed again for
        // OfferID, and without that field the existing OfferID is kept.
        me.FromJsonObj<BundlePopup>(me, json);
        var obj = JSONObject.Create(json);
        // OfferID
        if (JMng._JMng.HasField("OfferID", obj))
            me.OfferID = JMng._JMng.GetStringField("OfferID", obj);
        return me;

    }
}
