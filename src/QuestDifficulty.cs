/// <summary>
/// One member per "Pet_Mission_Levels" threshold: QuestController.GetQuestDifficulty casts the
/// index of the last threshold reached, and its doc example has three thresholds ([1,5,10]).
/// The index also picks a quest's Values and Steps entry.
/// </summary>
public enum QuestDifficulty
{
    Easy,
    Medium,
    Hard
}
