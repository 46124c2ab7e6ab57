/// <summary>
/// A chest from the old wallet, where chests were stored as a count per type (ChestsWallet,
/// indexed by (int)chestType) and sent to the server the same way (UserDB.OpenChest,
/// MoveOldChestsToRegularChest). The wallet holds no level, so an old chest is always level 0,
/// the first row of its Chest_Loot_ table.
/// </summary>
public class OldChest : IChest
{
    private Chest m_chestType;

    public OldChest(Chest chestType)
    {
        m_chestType = chestType;
    }

    public Chest chestType
    {
        get { return m_chestType; }
    }

    public int level
    {
        get { return 0; }
    }
}
