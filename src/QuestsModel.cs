/*
 * Holds quest JSON keyed by string and an initially empty quest list.
 */
using System.Collections.Generic;
using UnityEngine;

public class QuestsModel : MVCElement
{
    public Dictionary<string, JSONObject> AllQuests;
    public List<IQuest> QuestList = new List<IQuest>();
}
