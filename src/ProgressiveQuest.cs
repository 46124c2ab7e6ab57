/// <summary>
/// Quest that sums amounts. IncrementProgress adds the reported quantity to the pet quest's
/// Progression, does nothing when no pet quest is found, and then checks the result. If Progression
/// moved and reached Values for the quest's difficulty, it is clamped to that target and sent as a
/// completion, and the callback marks the quest Completed; otherwise the progress is sent and the
/// quest is marked Progress. For example, with a target of 10, progress 8 plus 5 becomes 10 and
/// completes. The pet quest popup is told whether the target was reached. FromJson reads only the
/// base fields.
/// </summary>
public class ProgressiveQuest : IQuest
{
    private int _lastProgress;
    #region implemented abstract members of IQuest

    public override void IncrementProgress (int quantity)
    {

        DBData.PetQuest _petQuest = GetPetQuest ();
        if (_petQuest != null)
        {
            _lastProgress = GetPetQuest ().Progression;
            GetPetQuest ().Progression += quantity;
            CheckProgress ();
        }

    }

    public override void CheckProgress ()
    {
        if (GetPetQuest ().Progression != _lastProgress)
        {

            if (GetPetQuest ().Progression >= Values [(int)GetPetQuest ().Difficulty])
            {

                GetPetQuest ().Progression = Values [(int)GetPetQuest ().Difficulty];

                // send to server
                MVCApplication.instance.controller.questController.SendProgress (this, () =>
                    {
                        this.QuestState = QuestStates.Completed;
                    });
            } else
            {
                // send to server
                MVCApplication.instance.controller.questController.SendProgress (this, () =>
                    {
                        this.QuestState = QuestStates.Progress;
                    });
            }

			MVCApplication.instance.hudManager.popUpsHandler.petQuestsPopup.ProgressIndicator (GetPetType (), GetPetQuest ().Progression >= Values [(int)GetPetQuest ().Difficulty]);

        }
    }

    public override int GetTargetProgression ()
    {
        return Values [(int)GetPetQuest ().Difficulty];
    }

    #endregion
}

#region Extension

public static class ProgressiveQuestExtension
{
    public static ProgressiveQuest FromJson(this ProgressiveQuest me, JSONObject jObc)
    {
        
        me.FromJsonObj<ProgressiveQuest>(me, jObc);


        return me;
    }

}

#endregion
