using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Panel to hire the next worker on the island shown in the idle scroll, with its price. The
/// purchase itself runs in IslandsIdleController ("try.to.buy.worker").
/// </summary>
public class BuyWorkerHUDHandler : MVCElement {
	public TextMeshProUGUI priceText;
	public Button buyButton;
	// Shown after a hire, outside this panel, to announce the next worker's cost.
	public GameObject star;

	private int m_islandNumber;

	/// <summary>
	/// The island is the current page of the idle scroll, as for the worker slots. An island whose
	/// worker rates are all hired has no next price, so nothing can be bought there.
	/// </summary>
	public void InitiateBuyWorkerHUD() {
		m_islandNumber = app.hudManager.screenNavigationHandler.workersHUDHandler.idleScrollManager.GetCurrentSliderPage();
		int workersOnIsland = app.model.IslandsIdleModel.WorkersPerIslands[m_islandNumber];
		bool canHire = workersOnIsland < app.model.IslandsIdleModel.InitialWorkerRates.Count;

		// The panel shows the cost now, so the star that announced it goes away.
		star.Deactivate();
		gameObject.Activate();

		buyButton.interactable = canHire;
		priceText.text = canHire ? NumberFormatter.ToFormattedString(app.model.IslandsIdleModel.GetWorkerPrice(m_islandNumber, workersOnIsland)) : string.Empty;
	}

	public void BuyWorker() {
		app.InGamePlayNotify("try.to.buy.worker", null, m_islandNumber);
	}

	public void CloseBuyWorkersPanel() {
		gameObject.Deactivate();
	}

	public void SpawnStar() {
		star.Activate();
	}
}
