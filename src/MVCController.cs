/*
 * Holds the scene's controller references and broadcasts each notification to every registered
 * InGamePlayNotifiable in sceneControllers. After broadcasting "end.two" it clears that list, so
 * nothing is notified until the list is refilled.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/******************/

public class MVCController : MVCElement
{
    [SerializeField]
    private InGamePlayController inGameController;
	public RouletteController rouletteController;
	public DeckController deckController;
	[SerializeField]
	private IslandsController islandController;
    public TreasuresController treasureController;
    public PetController petController;
    public QuestController questController;
	public ContextualPopupController contextualPopupController;
	public ShopController shopController;

	public List <InGamePlayNotifiable> sceneControllers = new List <InGamePlayNotifiable>();
    
    public InGamePlayController InGameController {
        get {
            return inGameController;
        }
        set {
            inGameController = value;
        }
    }

    public IslandsController IslandController {
        get {
            return islandController;
        }
        set {
            islandController = value;
        }
    }

    /// <summary>
    /// Count is read once, so controllers added during a broadcast are not notified in that pass;
    /// null entries are skipped.
    /// </summary>
    public virtual void OnNotification(string action, UnityEngine.Object target, params object[] data)
    {
		// Notifies all the gameplay controllers
		for (int i = 0, j = sceneControllers.Count; i < j ; i++) {

			if(sceneControllers[i] != null)
				sceneControllers[i].OnInGamePlayNotification (action, target, data);
		}

        switch(action)
        {
            case "start.one":
                break;

            case "start.two":
                break;

            case "end.one":
                break;

            case "end.two":
				// Cleared after the loop, so the controllers still receive "end.two" themselves.
				this.sceneControllers.Clear();
                break;

            default:
                break;
        }
    }

	public void OrderControllers()
	{
	}

	/// <summary>
	/// Same broadcast as OnNotification, but without the null check or the "end.two" clearing.
	/// </summary>
	public void NotifyAllInGamePlayControllers(string action, UnityEngine.Object target, params object[] data)
	{
		for (int i = 0, j = sceneControllers.Count; i < j ; i++) {
			sceneControllers[i].OnInGamePlayNotification (action, target, data);
		}
	}
}
