/// <summary>
/// Quest that counts qualifying single events rather than summing amounts. IncrementProgress stores
/// the reported quantity and the previous Progression, and CheckProgress adds one step only when
/// that quantity reaches Values for the quest's difficulty, then clears the quantity. When
/// Progression changed, the progress is sent to the server, and the callback sets the state to
/// Completed once Progression reaches Steps for that difficulty, or to Progress otherwise; the pet
/// quest popup is also told. For example, with Values 500 and Steps 3, three reports of 500 or more
/// complete the quest, while 499 counts nothing. FromJson also reads Steps.
/// </summary>
public class InstantQuest : IQuest
{
    private int _lastProgress;
    private int _tmpProgress;

    public InstantQuest ()
    {
    }

    #region implemented abstract members of IQuest

    public override void IncrementProgress (int quantity)
    {
        _lastProgress = GetPetQuest ().Progression;
        _tmpProgress = quantity;
        CheckProgress ();
    }

    public override void CheckProgress ()
    {

        if (_tmpProgress >= Values[(int)GetPetQuest ().Difficulty])
        {
            GetPetQuest ().Progression++;
        }

        if (GetPetQuest ().Progression != _lastProgress)
        {

            if (GetPetQuest ().Progression >= Steps[(int)GetPetQuest ().Difficulty])
            {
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

            // send progress to hud
            MVCApplication.instance.hudManager.popUpsHandler.petQuestsPopup.ProgressIndicator (GetPetType (), GetPetQuest ().Progression != _lastProgress);
        }

        _tmpProgress = 0;
    }

    public override int GetTargetProgression ()
    {
        return this.Steps [(int)GetPetQuest ().Difficulty];
    }

    #endregion
}

#region Extension

public static class InstantQuestExtension
{
    public static InstantQuest FromJson(this InstantQuest me, JSONObject jObc)
    {
        
        me.FromJsonObj<InstantQuest>(me, jObc);

        if (JMng._JMng.HasField("Steps", jObc))
            me.Steps = JMng._JMng.GetIntList("Steps", jObc);

        return me;
    }

}

#endregion
