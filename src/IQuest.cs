/*
 * Base for quests: it holds the definition fields, fills them from a JSON object, and ties quest
 * state to the quest controller and to the user's pet quests in the model. Setting QuestState
 * makes the controller re-check quest status, while GetEmptyQuest writes the backing field
 * directly so that creating a placeholder does not.
 */
using System.Collections.Generic;
using System;

[Serializable]
public abstract class IQuest
{
	public string Id;
	public string Title;
	public ConditionType Condition;
	public ObjectiveType Objective;
	public QuestType Type;
	public string Subtype;
	public CountType CountType;
	public QuestSources Source;
	public List<int> Values;
    public List<int> Steps;
    public int UnlockIsland;
	private QuestStates questState;

	/// <summary>
	/// Every assignment, even of the same value, calls CheckQuestStatus on the application's quest
	/// controller, so the application instance must exist before this is set.
	/// </summary>
	public QuestStates QuestState 
    { 
        get
        {
            return questState;
        }
        set
        {
            questState = value;
			MVCApplication.instance.controller.questController.CheckQuestStatus();
        }
    }

	public static IQuest GetEmptyQuest()
	{
		// The placeholder is an InstantQuest with an empty Id, which is what IsEmptyQuest tests
		// for; Title and Steps are left null.
		IQuest quest = new InstantQuest();
		quest.Id = string.Empty;
		quest.questState = QuestStates.Empty;
		quest.Values = new List<int>();
		quest.Type = QuestType.AttackAction;
		quest.Source = QuestSources.Any;
		quest.Subtype = string.Empty;
		return quest;
	}

	public abstract void CheckProgress();

	public abstract void IncrementProgress(int quantity);

    public abstract int GetTargetProgression();

    protected IQuest() { }
	

	public void FromJsonObj<T>(T quest, JSONObject jObc) where T : IQuest
	{
		if(JMng._JMng.HasField("Id", jObc))
		{
			quest.Id = Localization.Instance.GetText(JMng._JMng.GetStringField("Id", jObc));
		}
		if(JMng._JMng.HasField("Title", jObc))
		{
			quest.Title = JMng._JMng.GetStringField("Title", jObc);
		}
		// Condition and Objective fall back to their empty members when absent, unlike the other
		// fields, which keep their previous values; Enum.Parse throws on an unknown name.
		if(JMng._JMng.HasField("Condition", jObc))
		{
			quest.Condition = (ConditionType)Enum.Parse(typeof(ConditionType), JMng._JMng.GetStringField("Condition", jObc));
		}
		else
		{
			quest.Condition = ConditionType.empty;
		}
		if(JMng._JMng.HasField("Objective", jObc))
		{
			quest.Objective = (ObjectiveType)Enum.Parse(typeof(ObjectiveType), JMng._JMng.GetStringField("Objective", jObc));
		}
		else
		{
			quest.Objective = ObjectiveType.empty;
		}
		if(JMng._JMng.HasField("Values", jObc))
		{
			quest.Values = JMng._JMng.GetIntList("Values", jObc);
		}
		if(JMng._JMng.HasField("Type", jObc))
		{
			quest.Type = (QuestType)Enum.Parse(typeof(QuestType), JMng._JMng.GetStringField("Type", jObc));
		}
		if(JMng._JMng.HasField("Source", jObc))
		{
			quest.Source = (QuestSources)Enum.Parse(typeof(QuestSources), JMng._JMng.GetStringField("Source", jObc));
		}
		if(JMng._JMng.HasField("Subtype", jObc))
		{
			quest.Subtype = JMng._JMng.GetStringField("Subtype", jObc);
		}
        if (JMng._JMng.HasField("UnlockIsland", jObc))
        {
            quest.UnlockIsland = JMng._JMng.GetIntField("UnlockIsland", jObc);
        }
		if(JMng._JMng.HasField("CountType", jObc))
		{
			quest.CountType = (CountType)Enum.Parse(typeof(CountType), JMng._JMng.GetStringField("CountType", jObc));
		}
	}

	/// <summary>
	/// Returns the pet quest whose Id matches this quest, but only under the key that GetPetType
	/// picks for that Id; returns null when nothing matches.
	/// </summary>
	public virtual DBData.PetQuest GetPetQuest()
	{
		DBData.UserQuests userQuests = MVCApplication.instance.model.UserModel.UserQuests;
		foreach(PetType key in userQuests.PetQuestList.Keys)
		{
			if(userQuests.PetQuestList[key].Id == this.Id && key == this.GetPetType())
			{
				return userQuests.PetQuestList[key];
			}
		}	
		return null;
	}

	/// <summary>
	/// Scans all pet quests and keeps the last key whose quest Id matches. It falls back to Pig
	/// when none does, so a miss looks the same as a real Pig match.
	/// </summary>
	public virtual PetType GetPetType()
	{
		PetType type = PetType.Pig;
		DBData.UserQuests userQuests = MVCApplication.instance.model.UserModel.UserQuests;
		foreach(PetType key in userQuests.PetQuestList.Keys)
		{
			if(userQuests.PetQuestList[key].Id == this.Id)
			{
				type = key;
			}
		}	
		return type;
	}

	public virtual bool IsGeneralQuest()
	{
		// Subtype must equal the exact string "Any"; an empty Subtype, as GetEmptyQuest sets, is
		// not general even when Source is Any.
		if(this.Source == QuestSources.Any && this.Subtype == "Any")
		{
			return true;
		}
		return false;
	}

	public virtual bool IsEmptyQuest()
	{
		if(string.IsNullOrEmpty(Id))
		{
			return true;
		}
		return false;
	}
}
