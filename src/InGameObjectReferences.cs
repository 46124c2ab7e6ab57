/*
 * Holds Inspector-assigned scene objects, sprites and lookup tables used by gameplay code. It
 * registers itself on app.scene 0.1 seconds after each enable and finds resource visuals and
 * rarity colors by linear search.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using UnityEngine.UI;

[Serializable]
public class InGameObjectReferences : MVCElement
{
    public GameObject expStar;
    public GameObject builders;
    public GameObject island;
    public GameObject cardBackgroundFXs;
    public GameObject consumeCardFX;
    public KeyMovementBehaviour key;
    public GameObject easyStealSpine;

    public Sprite houseAttackIcon;
    public Sprite sceneryAttackIcon;
    public Sprite mascotAttackIcon;
    public Sprite vehicleAttackIcon;
    public Sprite statueAttackIcon;
    public Sprite defaultProfilePicture;
    public Sprite repairIcon;
    public Sprite attackIcon;
    public Sprite stealIcon;

    public MissionConditions[] missionConditions;
    public MissionObjectives[] missionObjectives;
    public ResourceImgColor[] resourcesReferences;
    public CardRarityColor[] cardRarityColor;

    public Sprite[] cardIcons;
    public GameObject boatCollider;
    public GameObject powerShotText;
    public GameObject easyStealText;
    public GameObject petsButtonReference;
    public Sprite[] completedIslandSprites;
    public Material disabledImageMaterial;

    public List<BundlesImages> bundleImages;

    public ChestReference[] chestReference;
    public Sprite EmptyChestSprite;

    void OnEnable()
    {
        // The method is invoked by name, and until it runs app.scene.inGameObjectReferences still
        // holds whatever was there before.
        Invoke("RegisterInGameObjectReferencesToApplication", 0.1f);
    
    }

	void RegisterInGameObjectReferencesToApplication(){
        // Each enable re-registers, so the most recently enabled instance wins.
        app.scene.inGameObjectReferences = this;
    }

    /// <summary>
    /// Returns the first entry whose resource matches, or null when none does.
    /// </summary>
    public ResourceImgColor GetResourceImageColor(DBData.UserResources userResources)
    {
        for (int i = 0; i < resourcesReferences.Length; i++)
        {
            if (resourcesReferences[i].resource == userResources)
            {
                return resourcesReferences[i];
            }
        }
        return null;
    }

    public Color GetRarityColor(CardRarity rarity)
    {
        for (int i = 0; i < cardRarityColor.Length; i++)
        {
            if (cardRarityColor[i].rarity == rarity)
            {
                return cardRarityColor[i].color;
            }
        }
        // Fallback when no entry matches, which callers cannot tell apart from a configured black.
        return Color.black;
    }
}
