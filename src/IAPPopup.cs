/*
 * Runs an in-app offer popup by buying the shop item named by OfferID straight away, with no
 * confirmation step. On a successful reply it plays the purchase FX, refreshes the upper HUD and
 * counts up gems and coins, and executedCB then runs on success and failure alike. FromJson fills
 * the base fields, then sets OfferID only if the JSON carries it.
 */
using UnityEngine;

public class IAPPopup: IPopup
{
    public string OfferID;

    #region implemented abstract members of IPopup

    public override void ExecuteEvent(System.Action executedCB = null)
    {

        ShopData.ShopItem shopItem = ShopData.ShopItem.LoadItem(this.OfferID);

        MVCApplication.instance.controller.shopController.BuyProduct(shopItem.Type,shopItem.ID, (success) =>
        {
            // perform fx and money update
            if (success)
            {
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
    }

    #endregion
}

#region Extension

public static class IAPPopupExtension
{
    public static IAPPopup FromJson(this IAPPopup me, string json)
    {
        
        me.FromJsonObj<IAPPopup>(me, json);

        JSONObject jObc = JSONObject.Create(json);

        // An absent OfferID leaves the field as it was, which is null on a new instance.
        if (JMng._JMng.HasField("OfferID", jObc))
            me.OfferID = JMng._JMng.GetStringField("OfferID", jObc);

        return me;
    }

}

#endregion
