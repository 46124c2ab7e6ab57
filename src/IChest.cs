/// <summary>
/// A chest the player receives or opens. chestType is the kind (wallet index, skin, card rarity);
/// level picks the row of TreasuresModel.ChestLoot[chestType] that gives its keys and cards.
/// </summary>
public interface IChest
{
    Chest chestType { get; }
    int level { get; }
}
