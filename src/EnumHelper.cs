namespace EnumHelper
{
    // One member per HUD that HUDManager holds; nothing reads NotifiableHUD.hudIndex, so the values are not relied on.
    public enum HUDIndex { Upper, Roulette, MysteryGuess, Treasures, PowerUp, MultipleActionsIndicator, PopUps }
}
