using System;

/// <summary>
/// Turns the server's promotions into contextual popups (ContextualPopupModel.PopupList) and shows
/// them through PopUpsHandler.contextualPopup. Called directly, like ShopController, so it handles
/// no notifications.
/// </summary>
public class ContextualPopupController : MVCElement
{
	// Urgent in the last day before EndTime, when the popup's countdown ("{0}d {1}h {2}m {3}s")
	// reads 0 days; the sources give no other threshold.
	private const double UrgentHours = 24d;

	/// <summary>
	/// Each promotion names a bundle (OfferID), so it becomes a BundlePopup. done also runs when
	/// the request fails, so the scene load goes on without popups.
	/// </summary>
	public void PreloadPromotions(Action done)
	{
		PromotionDB.GetPromotions(promotions =>
		{
			app.model.ContextualPopupModel.PopupList.Clear();
			for (int i = 0; i < promotions.Count; i++)
			{
				BundlePopup popup = new BundlePopup();
				popup.LoadFromPromotion(promotions[i]);
				// LoadFromPromotion leaves ShowTimer out; the promotion's own flag decides, as in the store.
				popup.ShowTimer = promotions[i].ShowTimer;
				app.model.ContextualPopupModel.PopupList.Add(popup);
			}
			done();
		}, error => done());
	}

	public void CanShowPopups(PopupTypes popupType, Action<bool> canShowCB)
	{
		GetPopupToShow(popupType, popup => canShowCB(popup != null));
	}

	/// <summary>
	/// closedCB runs when the popup closes, or at once if no popup of that type can be shown.
	/// </summary>
	public void ShowPopup(PopupTypes popupType, Action closedCB)
	{
		GetPopupToShow(popupType, popup =>
		{
			if (popup != null)
				app.hudManager.popUpsHandler.contextualPopup.Setup(popup, closedCB);
			else if (closedCB != null)
				closedCB();
		});
	}

	public bool CheckIfUrgent(IPopup popup)
	{
		return (popup.EndTime - DateTime.UtcNow).TotalHours < UrgentHours;
	}

	/// <summary>
	/// The first popup of the type that is running now (StartTime to EndTime) and, for a bundle,
	/// not bought yet (the store skips bought promotions the same way); null if none.
	/// </summary>
	private void GetPopupToShow(PopupTypes popupType, Action<IPopup> popupCB)
	{
		app.controller.shopController.GetUserPurchases(purchasesInfo =>
		{
			DateTime now = DateTime.UtcNow;
			popupCB(app.model.ContextualPopupModel.PopupList.Find(p =>
				p.PopupType == popupType && p.StartTime <= now && now < p.EndTime &&
				!(p is BundlePopup && purchasesInfo.ItemsPurchased.ContainsKey((p as BundlePopup).OfferID))));
		});
	}
}
