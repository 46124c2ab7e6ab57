/*
 * Card granting a power-up, available once the player's island number reaches requiredIsland.
 * FromJson reads the base card data plus requiredIsland, the resource key and two description
 * keys. GetResource turns the resource key into a UserResources value, and the resource string and
 * effect name are derived from that value. The dismiss sound uses the raw key, and GetDescription
 * localizes both description keys.
 */
using DBData;
using UnityEngine;
using SimpleJSON;

public class PowerUpCard : Card
{

    public string description1;
    public string description2;

    public int requiredIsland;
    private string resource;

    #region implemented abstract members of Card

    /// <summary>
    /// Sets the data from JObject
    /// </summary>
    /// <returns>The from json.</returns>
    /// <param name="obj">Object.</param>
    public static PowerUpCard FromJson (JSONObject obj)
    {    
        PowerUpCard card = new PowerUpCard ();
        card.LoadFromJson (obj);
        card.requiredIsland = (int)obj.GetField ("requiredIsland").n;
        card.resource = obj.GetField ("resource").str;

        card.description1 = obj.GetField ("description1").str;
        card.description2 = obj.GetField ("description2").str;

        return card;
    }

    /// <summary>
    /// Tells if card can be picked on roulette based on player's current island
    /// </summary>
    /// <returns><c>true</c>, if be picked was caned, <c>false</c> otherwise.</returns>
    public override bool CanBePicked ()
    {
        // Compares against PlayerIsland.IslandNumber; with requiredIsland 3, islands 3 and above
        // allow the card.
        return MVCApplication.instance.model.IslandsModel.PlayerIsland.IslandNumber >= requiredIsland;
    }

    public override UserResources GetResource ()
    {
        // The short keys attack, steal and wheel map to their C-prefixed resources. Any other
        // string is parsed as a UserResources name, case-sensitively, and strings that match no
        // member fall back to CPowerShot.
        if (resource == "attack")
        {
            return UserResources.CPowerShot;
        } else if (resource == "steal")
        {
            return UserResources.CEasySteal;
        } else if (resource == "wheel")
        {
            return UserResources.CRouletteUpgrade;
        } else
        {
            if (System.Enum.IsDefined (typeof(UserResources), resource))
            {
                return (UserResources)System.Enum.Parse (typeof(UserResources), resource);
            } else
            {
                return UserResources.CPowerShot;
            }

        }

    }

    public override string GetResourceString ()
    {
        string _sufixName = string.Empty;
        // Only the three power-up resources get a suffix. A resource parsed to any other member
        // leaves the suffix empty, giving rarity followed by _Powerup_; for steal the result is
        // rarity followed by _Powerup_Steal.
        switch (GetResource ())
        {
            case UserResources.CEasySteal:
                _sufixName = "Steal";
                break;
            case UserResources.CPowerShot:
                _sufixName = "Attack";
                break;
            case UserResources.CRouletteUpgrade:
                _sufixName = "Wheel";
                break;
        }


        return rarity+"_Powerup_" + _sufixName;
    }

    public override string GetEffectName ()
    {
        string _resourceName = string.Empty;
        // Returns the same lower-case keys as the attack, steal and wheel entries in
        // Constants.Cards, or an empty string for any other resource.
        switch (GetResource ())
        {
            case UserResources.CEasySteal:
                _resourceName = "steal";
                break;
            case UserResources.CPowerShot:
                _resourceName = "attack";
                break;
            case UserResources.CRouletteUpgrade:
                _resourceName = "wheel";
                break;
        }

        return _resourceName;
    }

    public override void PlayDismissSound ()
    {
        // Uses the raw resource key rather than GetResource, so steal plays Treasure_Earnsteal.
        SoundManager.instance.PlaySoundEffect (string.Format ("Treasure_Earn{0}", resource));
    }

    public override string GetDescription ()
    {
        return Localization.Instance.GetText ("cards_" + description1) + "\n" + Localization.Instance.GetText ("cards_" + description2);
    }

    #endregion

}
