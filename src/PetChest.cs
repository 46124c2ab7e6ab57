/// <summary>
/// A pet's reward chest. Its kind is always Chest.Pet; the level is the index of the pet-level
/// threshold reached (PetQuestItem, PetController.GetPetChestLevel), which picks the row of
/// Chest_Loot_Pet. petType keeps which pet the chest belongs to.
/// </summary>
public class PetChest : IChest
{
    private int m_level;

    public PetChest(PetType petType, int level)
    {
        this.petType = petType;
        m_level = level;
    }

    public PetType petType { get; private set; }

    public Chest chestType
    {
        get { return Chest.Pet; }
    }

    public int level
    {
        get { return m_level; }
    }
}
