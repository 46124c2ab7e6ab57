/*
 * Shows and hides two groups of map screen objects: the world map panel with its workers button,
 * and the three map canvas parts. Each group is toggled together by its own show and hide pair.
 */
using UnityEngine;

public class MapHUDHandler : MonoBehaviour 
{
	public GameObject worldMapPanel;
	public GameObject goToWorkersButton;

	public GameObject mapCanvasbottomPart;
	public GameObject mapCanvasUpperPart;
	public GameObject mapCanvasVariableButton;



	public void ShowMapHUD()
	{
		worldMapPanel.Activate();
		goToWorkersButton.Activate();
	}

	public void HideMapHUD()
	{
		worldMapPanel.Deactivate();
		goToWorkersButton.Deactivate();
	}

	public void HideHUDSOnComplete()
	{
		mapCanvasbottomPart.Deactivate();
		mapCanvasUpperPart.Deactivate();
		mapCanvasVariableButton.Deactivate();
	}

	public void ShowHUDSOnComplete()
	{
		mapCanvasbottomPart.Activate();
		mapCanvasUpperPart.Activate();
		mapCanvasVariableButton.Activate();
	}
}
