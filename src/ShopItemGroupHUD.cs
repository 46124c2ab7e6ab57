using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Groups shop items under a key.
/// </summary>
public class ShopItemGroupHUD : MVCElement
{
    public string keyGroup;
    
    List<GameObject> m_items = new List<GameObject>();

    /// <summary>
    /// Makes a card for every IAI and IAP entry of the game config whose id holds keyGroup (e.g.
    /// "g_coins" picks "prefix_g_coins_1", "prefix_g_coins_2"), in config order. The store calls this
    /// on every open, so the cards are made on the first call only, as OutOfSpinsContextualHUD does.
    /// </summary>
    public void FillGroup()
    {
        if (m_items.Count > 0)
            return;

        StoreHUDHandler store = app.hudManager.popUpsHandler.storePopup;
        // A group in the Gems tab's scroll content reopens that tab; any other the Items tab.
        System.Action reopen = transform.parent == store.m_gemsGroup.content ? (System.Action)store.OpenGems : store.OpenItems;
        foreach (ShopData.ItemKind kind in new[] { ShopData.ItemKind.IAI, ShopData.ItemKind.IAP })
        {
            List<string> ids = app.serverJsonManager.GetJSONObject(kind.ToString()).keys;
            for (int i = 0; i < ids.Count; i++)
            {
                if (!ids[i].Contains(keyGroup))
                    continue;

                ShopItemHUD item = Instantiate(kind == ShopData.ItemKind.IAI ? store.IAIPrefab : store.IAPPrefab, transform, false);
                // ShopItemHUD hides the store while its confirmation shows, so closing it opens the
                // store again on this group's tab; out of gems needs nothing more once the store closes.
                item.Setup(ShopData.ShopItem.LoadItem(kind, ids[i]), reopen, null);
                m_items.Add(item.gameObject);
            }
        }
    }
}
