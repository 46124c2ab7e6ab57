/*
 * Drives a building purchase pop-up with five category lists of items, each list tied by its
 * position to one building base of the player's island. Opening goes through
 * SetUnlockedAndCurrentBuy. On the first call it assigns sprites and base references, and on every
 * call it recomputes each item's state, cost text and repair wrench from its base's damage flag
 * and active building number. Items must hold a base reference before that check runs, so
 * population has to come first. Closing returns to the previous screen and hides the body and the
 * pop-up, and while enabled the handler holds back-button priority.
 */
using System.Collections.Generic;
using UnityEngine;

public class BuildPopUpHandler : MVCElement
{
    /// <summary>
    /// Count of items processed per category; each list, and each base's sprite and building lists,
    /// must hold at least this many entries.
    /// </summary>
    public int numberOfBuildings = 5;

    public List<BuildPopUpItem> categoryOneItems;
    public List<BuildPopUpItem> categoryTwoItems;
    public List<BuildPopUpItem> categoryThreeItems;
    public List<BuildPopUpItem> categoryFourItems;
    public List<BuildPopUpItem> categoryFiveItems;
    public GameObject wrenchObject;
    public UIScaler uiScaler;
    public GameObject popUpBody;

    /// <summary>
    /// Cleared after the first open, so images and base references are assigned only once.
    /// </summary>
    bool isFirstOpen = true;

    public void OnEnable()
    {
        // Registers BackButton so the back button closes this pop-up while it is enabled;
        // OnDisable removes it again.
        app.hudManager.interactionManager.AddBackButtonPriority(BackButton);
    }

    public void OnDisable()
    {
        app.hudManager.interactionManager.RemoveBackButtonPriority(BackButton);
    }
    #region Functions Called By Mediator
    public void BackButton()
    {
        // A back press is ignored while the pop-up is not active in the hierarchy.
        if (gameObject.activeInHierarchy)
        {
            CloseWindow();
        }
    }

    public void CloseWindow()
    {
        SoundManager.instance.PlaySoundEffect("Play_PopUpClose");

        app.hudManager.interactionManager.EnableGestures();

        FlowManager.BackPreviousScreen();

        popUpBody.Deactivate();
        gameObject.Deactivate();
    }

    public void CloseOnBuyWindow()
    {
        // Gestures are re-enabled only while MoneySpentCache is below ChestIndexValue plus
        // IndexIncreasePerIsland times the island number. For example, 1000 + 500 × 2 = 2000, so a
        // cache of 1500 re-enables them and 2000 leaves them unchanged. Unlike CloseWindow, no
        // close sound plays here.
        if (!(app.model.TreasuresModel.MoneySpentCache >= app.model.TreasuresModel.ChestIndexValue + (app.model.TreasuresModel.IndexIncreasePerIsland * app.model.IslandsModel.PlayerIsland.IslandNumber)))
        {
            app.hudManager.interactionManager.EnableGestures();
        }
        FlowManager.BackPreviousScreen();

        popUpBody.Deactivate();
        gameObject.Deactivate();
    }

    public void SetUnlockedAndCurrentBuy()
    {
        FlowManager.SetScreen(FlowManager.screen.BuildingPopup);

        gameObject.Activate();
        SoundManager.instance.PlaySoundEffect("Play_PopUpOpen");

        // On the first open the body is filled, then kept hidden until the per-item checks below
        // have run.
        if (isFirstOpen)
        {
            PopulateAllImages();
            isFirstOpen = false;

            popUpBody.Deactivate();
        }

        CheckUnlockedAndCurrentBuy(categoryOneItems);
        CheckUnlockedAndCurrentBuy(categoryTwoItems);
        CheckUnlockedAndCurrentBuy(categoryThreeItems);
        CheckUnlockedAndCurrentBuy(categoryFourItems);
        CheckUnlockedAndCurrentBuy(categoryFiveItems);

        // The body is shown only after every category has been refreshed, so items never appear
        // with the previous state.
        popUpBody.Activate();
    }

    #endregion

    #region Setting Functions
    public void PopulateAllImages()
    {
        // Category position n uses building base n and sprite set n.
        PopulateImages(0, categoryOneItems);
        PopulateImages(1, categoryTwoItems);
        PopulateImages(2, categoryThreeItems);
        PopulateImages(3, categoryFourItems);
        PopulateImages(4, categoryFiveItems);

    }

    public void PopulateImages(int index, List<BuildPopUpItem> popItemList)
    {
        List<Sprite> buildingImages = app.model.IslandsModel.PlayerIsland.BuildingBases[index].GetBuildingSprites(index);
        for (int i = 0; i < numberOfBuildings; i++)
        {
            // Throws if the item list or the sprite list holds fewer than numberOfBuildings
            // entries.
            popItemList[i].SetItemImage(buildingImages[i]);
            popItemList[i].buildingBaseReference = app.model.IslandsModel.PlayerIsland.BuildingBases[index];
            popItemList[i].SetItemLocked(false);
        }
    }

    public void CheckUnlockedAndCurrentBuy(List<BuildPopUpItem> popItemList)
    {
        for (int i = 0; i < numberOfBuildings; i++)
        {
            // The flags are cleared first so nothing from a previous open carries over.
            popItemList[i].isCurrentBuy = false;
            popItemList[i].wasPurchased = false;
            // On a damaged base, the item at the active building number becomes the repair
            // purchase: clickable, wrenched and priced at half. Earlier items show as owned but
            // not clickable, and later ones are greyed.
            if (popItemList[i].buildingBaseReference.IsDamaged)
            {
                if (i == popItemList[i].buildingBaseReference.CurrentActiveBuildingNumber)
                {
                    popItemList[i].SetItemLocked(true);
                    CheckForWrenchImage(popItemList[i], popItemList[i].buildingBaseReference.Buildings[i].Price);
                    popItemList[i].isCurrentBuy = true;
                    popItemList[i].wasPurchased = true;
                }
                else if (i < popItemList[i].buildingBaseReference.CurrentActiveBuildingNumber)
                {
                    popItemList[i].SetItemLocked(true);
                    popItemList[i].LockInteration();
                    popItemList[i].wasPurchased = true;
                }
                else
                {
                    popItemList[i].SetItemLocked(false);

                }
            }
            else
            {
                // On an intact base, the item after the active one is the purchase. With active
                // number 2, items 0 to 2 are owned and disabled, item 3 is the current buy and
                // item 4 is greyed. The i < 5 test matters only when numberOfBuildings exceeds
                // five; those extra items fall into the owned branch.
                if (i == popItemList[i].buildingBaseReference.CurrentActiveBuildingNumber + 1 && i < 5)
                {
                    popItemList[i].SetItemLocked(true);
                    popItemList[i].isCurrentBuy = true;
                }
                else if (i > popItemList[i].buildingBaseReference.CurrentActiveBuildingNumber + 1 && i < 5)
                {
                    popItemList[i].SetItemLocked(false);
                }
                else
                {
                    popItemList[i].SetItemLocked(true);
                    popItemList[i].LockInteration();
                    popItemList[i].wasPurchased = true;
                }
                // Runs for every item of an intact base, which removes any wrench left from a
                // damaged state.
                CheckForWrenchImage(popItemList[i], popItemList[i].buildingBaseReference.Buildings[i].Price);
            }
            // Runs after the flags are set, because the text chosen depends on wasPurchased,
            // isCurrentBuy and the wrench.
            popItemList[i].SetProductCostText(popItemList[i].buildingBaseReference.Buildings[i].Price);
        }
    }

    void CheckForWrenchImage(BuildPopUpItem popUpItem, double price)
    {
        // One wrench is created per item and then reused; it is parented under the item image with
        // its transform reset so it lines up with the image.
        if (popUpItem.buildingBaseReference.IsDamaged)
        {
            if (!popUpItem.wrench)
            {
                GameObject wrench = Instantiate(wrenchObject);
                wrench.transform.SetParent(popUpItem.itemImage.transform);
                wrench.transform.ResetScale();
                wrench.transform.ResetPosition();
                popUpItem.wrench = wrench;
            }
            popUpItem.SetItemLocked(true);
            popUpItem.SetProductDamagedCostText(price);
        }
        else
        {
            // DestroyImmediate makes the wrench reference compare as missing at once, so
            // SetProductCostText in the same pass shows the normal cost or the check mark.
            if (popUpItem.wrench)
                DestroyImmediate(popUpItem.wrench);
        }
    }


    #endregion

    #region Reset

    public void ResetAllItems()
    {
        ResetPopUpItems(categoryOneItems);
        ResetPopUpItems(categoryTwoItems);
        ResetPopUpItems(categoryThreeItems);
        ResetPopUpItems(categoryFourItems);
        ResetPopUpItems(categoryFiveItems);
    }

    void ResetPopUpItems(List<BuildPopUpItem> popUpItems)
    {
        // Clears the flags across the whole list, not just the first numberOfBuildings items.
        for (int i = 0; i < popUpItems.Count; i++)
        {
            popUpItems[i].ResetItem();
        }
    }


    #endregion
}
