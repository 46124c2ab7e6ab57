/// <summary>
/// A chest from the drop cycle, the island reward or a chest slot. The server keeps these chests
/// by type name only (UserDB.UpdateRegularChests, OpenRegularChest, DiscardRegularChest send
/// chestType.ToString() and nothing else), so a regular chest has no level of its own: it is
/// always level 0, the first row of its Chest_Loot_ table.
/// </summary>
public class RegularChest : IChest
{
    private Chest m_chestType;

    public RegularChest(Chest chestType)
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
