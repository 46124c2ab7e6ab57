/*
 * Runs one building slot on an island. It owns the list of building variants, tracks which one is
 * active, holds the slot's damage and built state, and drives one UI button. The button's click
 * action and icon are swapped for each phase: attack target, repair or mystery guess. Each Enable
 * method first rebinds the click handler through SetButtonAction, then sets the icon and shows the
 * button only when the slot's state allows it. Clicks become app notifications that carry this
 * base as the payload. The mystery guess is answered by UserDB.GuessSecret in a callback, and
 * Island is resolved from the parents in Start.
 */
using DG.Tweening;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class BuildingBase : MVCElement
{
    #region SerializeFields
    [SerializeField] private List<Building> buildings;
    [SerializeField] private GameObject buttonPosition;
    [SerializeField] private Building currentActiveBuilding;
    [SerializeField] private int currentActiveBuildingNumber;
    /// <summary>
    /// This field is static, so every base shares it. The MaxBuildingsPerBase getter reports one
    /// less than this value.
    /// </summary>
    [SerializeField] private static int maxBuildingsPerBase = 5;

    [SerializeField] private float hp;
    [SerializeField] private bool isDamaged;
    [SerializeField] private bool isRecentlyDamaged;
    [SerializeField] private bool isBuilt;
    [SerializeField] private Island island;
    [SerializeField] private bool holdsMysteryTreasure;
    #endregion

    #region Properties
    public bool HoldsMysteryTreasue
    {
        get { return holdsMysteryTreasure; }
        set { holdsMysteryTreasure = value; }
    }

    public List<Building> Buildings
    {
        get { return buildings; }
        set { buildings = value; }
    }

    public GameObject ButtonPosition
    {
        get { return buttonPosition; }
        set { buttonPosition = value; }
    }

    public Building CurrentActiveBuilding
    {
        get { return currentActiveBuilding; }
        set { currentActiveBuilding = value; }
    }

    public int CurrentActiveBuildingNumber
    {
        get { return currentActiveBuildingNumber; }
        set { currentActiveBuildingNumber = value; }
    }

    public float HP
    {
        get { return hp; }
        set { hp = value; }
    }

    public bool IsDamaged
    {
        get { return isDamaged; }
        set { isDamaged = value; }
    }

    public bool IsRecentlyDamaged
    {
        get { return isRecentlyDamaged; }
        set { isRecentlyDamaged = value; }
    }

    public bool IsBuilt
    {
        get { return isBuilt; }
        set { isBuilt = value; }
    }
    
    public Island Island
    {
        get { return island; }
        set { island = value; }
    }
    
    /// <summary>
    /// Returns the highest valid building index rather than the count. With 5 it returns 4, and the
    /// setter stores the raw count, so setting 5 reads back as 4.
    /// </summary>
    public static int MaxBuildingsPerBase
    {
        get { return maxBuildingsPerBase-1; }
        set { maxBuildingsPerBase = value; }
    }
    #endregion

    private void Start()
    {
        // Building.GetBuildingPrice goes through this Island, so prices are only valid after Start
        // has run.
        island = transform.GetComponentInParent<Island>();
    }

    #region Target Buildings

    public void EnableTargetButton()
    {       
        // The click action is rebound even when the slot is not built, but the button is shown
        // only when isBuilt is true.
        SetToAttackBuilding();
        if (isBuilt)
        {
            // The icon always comes from the first building's type, not from the active building's
            // type.
            SetButtonSprite(buttonPosition.GetComponent<Image>(), buildings[0].BuildingType);
            buttonPosition.Activate();
        }
    }

    public void SetToAttackBuilding()
    {
        SetButtonAction(AttackBuilding);
    }

    private void AttackBuilding()
    {
        // Passing this lets the "choose.target" handler know which base was picked.
        app.InGamePlayNotify("choose.target", null, this);
    }
    #endregion

    #region Upgrade Buildings

    public void EnableRepairButton()
    {
        SetToRepairBuilding();
        if (isDamaged)
        {
            // The repair icon goes on the first child of the button's image, the same child that
            // SetButtonSprite uses.
            buttonPosition.GetComponent<Image>().transform.GetChild(0).GetComponent<Image>().sprite = app.inGameObjectReferences.repairIcon;
            buttonPosition.Activate();
        }
    }

    public void SetToRepairBuilding()
    {
        SetButtonAction(RepairBuilding);
    }

    public void RepairBuilding()
    {
        app.InGamePlayNotify("try.to.upgrade.building", null, this);
    }
    #endregion

    #region Mystery Guess

    public void EnableChooseMysteryButton()
    {
        SetButtonToChooseMystery();
        buttonPosition.SetActive(true);
    }

    private void SetButtonToChooseMystery()
    {
        SetButtonAction(ChooseIslandMysteryGuess);
        SetButtonSprite(buttonPosition.GetComponent<Image>(), buildings[0].BuildingType);
        buttonPosition.Activate();

    }

    private void ChooseIslandMysteryGuess()
    {
        // Hides the button and blocks touches until the server answers; the callback lifts the
        // block.
        buttonPosition.SetActive(false);
        app.hudManager.interactionManager.EnableTouchBlocker();
        // The guess sends the active building's type as an int, so currentActiveBuilding must be
        // set before the button is clicked.
        UserDB.GuessSecret((int)currentActiveBuilding.BuildingType, 
            island =>
            {
                app.hudManager.interactionManager.DisableTouchBlocker();
                // The model's Secret is replaced from the response whether the guess was right or
                // wrong.
                app.model.IslandsModel.Secret = island.Secret;

                // Right or wrong is decided from this base's own holdsMysteryTreasure flag, not
                // from the response.
                if (holdsMysteryTreasure)
                {
                    Shaker explosion = new Shaker(base.gameObject, 0.4f, 1.5f);
                    app.hudManager.mysteryGuessHUD.RightGuess();

                    app.Notify("disable.mystery");
                    app.Notify("mystery.over", null, true);
                }
                else
                {
                    Shaker explosion = new Shaker(base.gameObject, 1.0f, 0.5f);
                    app.Notify("mystery.wrong");                    
                }
            }
        );
    }

    #endregion

    #region Utils

    private void SetButtonAction(System.Action action)
    {
        UnityEngine.UI.Button button = buttonPosition.GetComponent<UnityEngine.UI.Button>();
        // Clearing the listeners first leaves exactly one action per click. Without it, each phase
        // switch would stack another handler.
        button.onClick.RemoveAllListeners();
        button.onClick.AddListener(() => action());
    }

    private void SetButtonSprite(Image image, BuildingType buildingType) {
        image.transform.GetChild(0).GetComponent<Image>().sprite = GetIconSprite(buildingType);
    }

    /// <summary>
    /// The default case covers House and any type not listed, returning the house icon.
    /// </summary>
    private Sprite GetIconSprite(BuildingType buildingType) {
        Sprite icon;
        switch (buildingType) {
            case BuildingType.Scenery:
                icon = app.inGameObjectReferences.sceneryAttackIcon;
                break;
            case BuildingType.Vehicle:
                icon = app.inGameObjectReferences.vehicleAttackIcon;
                break;
            case BuildingType.Mascot:
                icon = app.inGameObjectReferences.mascotAttackIcon;
                break;
            case BuildingType.Statue:
                icon = app.inGameObjectReferences.statueAttackIcon;
                break;
            default:
                icon = app.inGameObjectReferences.houseAttackIcon;
                break;
        }
        return icon;
    }

    public void DisableTargetButton()
    {
        buttonPosition.Deactivate();
    }
    #endregion

    #region Current Building
    public void UpdateCurrentActiveBuildingNumber()
    {
        // The number stops at maxBuildingsPerBase-1; with 5 it climbs to 4 and stays there.
        if (currentActiveBuildingNumber < maxBuildingsPerBase-1)
        {
            currentActiveBuildingNumber++;
        }
    }

    public void UpdateCurrentActiveBuilding()
    {
        int currentNumber = currentActiveBuildingNumber;
        UpdateCurrentActiveBuildingNumber();
        // The active building changes only when the number actually moved. For example, 2 becomes
        // 3 and buildings[3] becomes active, while at the cap nothing happens. The buildings list
        // needs an entry at every index up to the cap.
        if (currentNumber != currentActiveBuildingNumber)
        {
            currentActiveBuilding = buildings[CurrentActiveBuildingNumber];
        }
    }

    public List<Sprite> GetBuildingSprites(int index)
    {
        // Returns the undamaged sprite of every building, in list order.
        List<Sprite> sprites = new List<Sprite>();

        for (int i = 0; i < buildings.Count; i++)
        {
            sprites.Add(buildings[i].buildingSprite);
        }

        return sprites;
    }

    public void UpdateCurrentSprite()
    {
        // The Unity object check skips this when there is no active building, and the sprite
        // follows IsDamaged.
        if (currentActiveBuilding)
        {
            currentActiveBuilding.buildingImage.sprite = IsDamaged ? currentActiveBuilding.buildingDamagedSprite : currentActiveBuilding.buildingSprite;
        }
    }    
    #endregion
}
