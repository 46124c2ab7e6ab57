using DBData;

public class TieredBundleItemView : BundleItemView
{
	private ShopData.TieredItem m_tieredItem;

	/// <summary>
	/// The tier item must be set before the base Setup runs, because BuyProduct reads m_tieredItem.
	/// </summary>
	public void Setup(ShopData.TieredItem tieredItem, ShopData.BundleItem bundleItem)
	{
		m_tieredItem = tieredItem;
		Setup(bundleItem);
	}

	public override void BuyProduct()
	{
		// The bundle bought is the current tier fetched from the server, not the one the view was
		// set up with.
		app.controller.shopController.GetCurrentTierItem(m_tieredItem.Id, (bundleId) =>
		{
			app.controller.shopController.BuyProduct(m_tieredItem.Type, bundleId, (success) =>
			{
				if (success)
				{
					// This must be done after every buy of a TieredItemView
					app.controller.shopController.MoveIndex(m_tieredItem.Id, (purchased) =>
					{
						UserDB.SetItemPurchased(m_tieredItem.Id, purchased, purchaseInfo =>
						{
							// If this method was not called, TieredItemItemViews would not move their current indexes.
							app.model.UserModel.PurchasesInfo = purchaseInfo;
						});
					});
				}
			});
		});
	}
}
