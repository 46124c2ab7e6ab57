/*
 * Represents a card that grants a player resource, built from JSON and made available once the
 * player has reached a set island. The inherited subType string drives the card's behaviour: it
 * selects the resource enum value, the effect name and the dismiss sound, and together with rarity
 * it forms the resource string.
 */
using System;
using UnityEngine;

public class ResourceCard : Card
{
    public int requiredIsland;

    public ResourceCard()
    { }

    public static ResourceCard FromJson(JSONObject obj)
    {
        ResourceCard card = new ResourceCard();
        card.LoadFromJson(obj);
        // Read after LoadFromJson has filled the shared fields; the cast drops any fraction in the
        // JSON number.
        card.requiredIsland = (int)obj.GetField("requiredIsland").n;
        return card;
    }

    public override bool CanBePicked()
    {
        // For example, requiredIsland 3 allows picking on island 3 or higher.
        return MVCApplication.instance.model.IslandsModel.PlayerIsland.IslandNumber >= requiredIsland;
    }

    public override DBData.UserResources GetResource()
    {
        if (subType == "Cash")
        {
            return DBData.UserResources.Cash;
        }

        if (subType == "spins")
        {
            return DBData.UserResources.Spins;
        }

        if (subType == "attack")
        {
            return DBData.UserResources.CPowerShot;
        }
        
        if (subType == "steal")
        {
            return DBData.UserResources.CEasySteal;
        }

        if (subType == "wheel")
        {
            return DBData.UserResources.CRouletteUpgrade;
        }

        // Other subTypes must match an enum name exactly, including case; anything unmatched falls
        // back to Cash.
        if (Enum.IsDefined(typeof(DBData.UserResources), subType))
        {
            return (DBData.UserResources)Enum.Parse(typeof(DBData.UserResources), subType);
        }
        return DBData.UserResources.Cash;
    }

    public override string GetResourceString()
    {
        // For example, a Rare card with subType "spins" gives "Rare_Resource_spins".
        return rarity.ToString() + "_Resource_" + subType;
    }

    public override string GetEffectName()
    {
        return subType;
    }

    public override void PlayDismissSound()
    {
        string sfx = string.Empty;
        if (subType != "Cash")
        {
            sfx = subType;
        }
        else
        {
            // A rarity not listed leaves sfx empty, so the sound played is "Treasure_Earn".
            switch (rarity)
            {
                case CardRarity.Common:
                    sfx = "SmallCash";
                    break;
                case CardRarity.Rare:
                    sfx = "MidCash";
                    break;
                case CardRarity.Epic:
                    sfx = "BigCash";
                    break;
                case CardRarity.Legendary:
                    sfx = "BigCash";
                    break;
            }
        }
        
        SoundManager.instance.PlaySoundEffect(string.Format("Treasure_Earn{0}", sfx));
    }

    public override string GetDescription()
    {
        // string.Empty: CardView shows this card as an icon and +value, never its description; no key fits.
        return string.Empty;
    }
}
