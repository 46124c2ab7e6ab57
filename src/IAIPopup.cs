/*
 * Runs an in-app offer that asks the player to confirm first. ExecuteEvent loads the shop item
 * named by OfferID and opens the store's confirmation popup, and the shop controller is asked to
 * buy the item only when the player accepts. A successful purchase shows the confirmation FX,
 * refreshes the upper HUD and counts up gems and coins. executedCB runs after the purchase reply,
 * whether the purchase succeeded or not. FromJson fills the base popup fields and then OfferID.
 */
using UnityEngine;

public class IAIPopup: IPopup
{

    public string OfferID;

    #region implemented abstract members of IPopup

    public override void ExecuteEvent(System.Action executedCB = null)
    {

        ShopData.ShopItem shopItem = ShopData.ShopItem.LoadItem(this.OfferID);

        MVCApplication.instance.hudManager.popUpsHandler.storePopup.OpenConfirmation(shopItem,
            () =>
            {
                MVCApplication.instance.controller.shopController.BuyProduct(shopItem.Type,shopItem.ID, (success) =>
                {
                    // perform fx and money update
                    if (success)
                    {
                        // Cash-valued items get FX prepared with the item; any other resource only
                        // calls ShowFX(false).
                        if (shopItem.ValueResource == DBData.UserResources.Cash)
                        {
                            MVCApplication.instance.hudManager.popUpsHandler.storePopup.m_confirmationPopup.SetupToShowFX (shopItem, null);
                        }
                        else
                        {
                            MVCApplication.instance.hudManager.popUpsHandler.storePopup.m_confirmationPopup.ShowFX (false);
                        }

                        MVCApplication.instance.hudManager.upperHUDHandler.UpdateMainTexts (0f, 0f);
                        MVCApplication.instance.controller.shopController.CountUpGemsCoins ();
                    }

                    if (executedCB != null)
                        executedCB ();
                });
            }, 
            null);

    }

    #endregion
}

#region Extension

public static class IAIPopupExtension
{

    public static IAIPopup FromJson(this IAIPopup me, string json)
    {

        me.FromJsonObj<IAIPopup>(me, json);

        JSONObject jObc = JSONObject.Create(json);

        if (JMng._JMng.HasField("OfferID", jObc))
            me.OfferID = JMng._JMng.GetStringField("OfferID", jObc);

        return me;
    }

}

#endregion
