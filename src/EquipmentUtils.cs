/*
 * Serializable pairs that link a card rarity or user resource to sprites, colours and materials.
 */
using UnityEngine;

[System.Serializable]
public class CardIcon
{
    public CardRarity cardType;
    public Sprite Sprite;
}

[System.Serializable]
public class ResourceImgColor
{
    public DBData.UserResources resource;
    public Sprite sprite;
    public Color textColor;
    public Material titleMaterial;
}
