using UnityEngine;

public partial class StoreConfirmationHUDHandler
{
    /// <summary>
    /// Shows what was bought rising from m_effectPivot: the item's resource and amount, or each of
    /// a bundle's items in turn. The one effect in the popup hides itself after rising for one
    /// second, so each bundle item starts a little after the one before has gone. The back button,
    /// hidden by SetupToShowFX, comes back once the effect has played.
    /// </summary>
    public void ShowFX(bool isBundle = false)
    {
        float effectTime = 1f;
        float step = effectTime + 0.2f;

        if (!isBundle) {
            m_resourceEffect.ShowEarnResourceIcon(m_item.ValueResource, m_item.Value, m_effectPivot.position, effectTime, true);
            this.ExecuteDelayed(m_backButton.Activate, effectTime);
            return;
        }

        for (int i = 0; i < m_bundleItem.Items.Count; i++) {
            ShopData.ShopItem item = ShopData.ShopItem.LoadItem(m_bundleItem.Items[i]);
            this.ExecuteDelayed(() => m_resourceEffect.ShowEarnResourceIcon(item.ValueResource, item.Value, m_effectPivot.position, effectTime, true), i * step);
        }
        this.ExecuteDelayed(m_backButton.Activate, m_bundleItem.Items.Count * step);
    }
}
