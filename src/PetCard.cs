/*
 * Card that rewards a pet token or resource and can be picked only when its pet has reached the
 * required level. FromJson builds the card through the base loader, then reads requiredPetLevel
 * and the resource tier. The pet is taken from a static PetType shared by all pet cards, which
 * falls back to the user's active pet while unset, so setting it changes every pet card at once.
 */
using UnityEngine;
using SimpleJSON;
using DBData;

public class PetCard : Card
{
		
    public int requiredPetLevel;

    private string resource;
    public bool m_petHasBeenChosen;

    /// <summary>
    /// Null means no pet is forced, and the getter then reads activePet from the user model on
    /// every access.
    /// </summary>
    private static PetType? m_petType;
    public static PetType PetType
    {
        get
        {
            if (!m_petType.HasValue)
                return MVCApplication.instance.model.UserModel.activePet;
            return m_petType.Value;
        }
        set
        {
            m_petType = value;
        }
    }


    #region implemented abstract members of Card

    /// <summary>
    /// Sets the data from JObject
    /// </summary>
    /// <returns>The from json.</returns>
    /// <param name="obj">Object.</param>
    public static PetCard FromJson (JSONObject obj)
    {    
        PetCard card = new PetCard ();
        card.LoadFromJson (obj);
        // The JSON number is cast to int, which drops any fraction: 3.9 becomes 3.
        card.requiredPetLevel = (int)obj.GetField ("requiredPetLevel").n;
        card.resource = obj.GetField ("resource").str;

        return card;
    }

    /// <summary>
    /// Tells if card can be picked on roulette
    /// </summary>
    /// <returns><c>true</c>, if be picked was caned, <c>false</c> otherwise.</returns>
    public override bool CanBePicked ()
    {
        return MVCApplication.instance.model.UserModel.pets.Find (p => PetType == p.PetType).Level >= requiredPetLevel;

    }

    public override UserResources GetResource ()
    {
        // A subType that names a UserResources member wins. Otherwise resource picks the token
        // tier, and any value other than gold or silver, including null, gives Bronze.
        if (System.Enum.IsDefined (typeof(UserResources), subType))
        {
            return (UserResources)System.Enum.Parse (typeof(UserResources), subType);
        } else
        {
            if (resource == "gold")
            {
                return ExtensionScriptData.GetToken (PetType, TokenType.Gold);
            } else if (resource == "silver")
            {
                return ExtensionScriptData.GetToken (PetType, TokenType.Silver);
            } else
            {
                return ExtensionScriptData.GetToken (PetType, TokenType.Bronze);
            }
        }
    }

    public override string GetResourceString ()
    {
        return "PetCard_" + PetType.ToString ();
    }

    public override string GetEffectName ()
    {
        return "pet";
    }

    public override void PlayDismissSound ()
    {
        string suffix;

        if (resource == "gold")
        {
            suffix = "Gold";
        } else if (resource == "silver")
        {
            suffix = "Silver";
        } else
        {
            suffix = "Bronze";
        }
        // With resource silver this plays Treasure_EarnSilverPet; any other unknown tier plays the
        // Bronze variant.
        SoundManager.instance.PlaySoundEffect (string.Format ("Treasure_Earn{0}Pet", suffix));
    }

    public override string GetDescription ()
    {
        // string.Empty: CardView shows this card as an icon and +value, never its description; no key fits.
        return string.Empty;
    }

    #endregion

}
