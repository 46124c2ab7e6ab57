/*
 * Holds the content and scheduling fields shared by every popup and fills them from a JSON string;
 * subclasses implement ExecuteEvent, which takes an optional completion callback.
 */
using System;

[Serializable]
public abstract class IPopup
{
    public string Title;
    public string SubTitle;
    public bool ShowTimer;
    public string Description;
    public string Image;
    public DateTime StartTime;
    public DateTime EndTime;
    public PopupTypes PopupType;

    protected IPopup() {}

    /// <summary>
    /// Writes into the popup argument, not into this instance. Fields whose keys are absent keep
    /// their current values, and a null or empty json string changes nothing.
    /// </summary>
    public void FromJsonObj<T>(T popup, string json) where T : IPopup
	{
		if(!string.IsNullOrEmpty(json))
		{
	        JSONObject jsonPopup = JSONObject.Create(json);
			if(JMng._JMng.HasField("Title", jsonPopup))
			{
				popup.Title = JMng._JMng.GetStringField("Title", jsonPopup);
			}
			if(JMng._JMng.HasField("Description", jsonPopup))
			{
				popup.Description = JMng._JMng.GetStringField("Description", jsonPopup);
			}
			if(JMng._JMng.HasField("SubTitle", jsonPopup))
			{
				popup.SubTitle = JMng._JMng.GetStringField("SubTitle", jsonPopup);
			}
            if (JMng._JMng.HasField("ShowTimer", jsonPopup))
			{
                popup.ShowTimer = JMng._JMng.GetBoolField("ShowTimer", jsonPopup);
			}
            if (JMng._JMng.HasField("Image", jsonPopup))
			{
                popup.Image = JMng._JMng.GetStringField("Image", jsonPopup);
			}
			if(JMng._JMng.HasField("PopupType", jsonPopup))
			{
				// Enum.Parse here is case-sensitive and throws if the string is not a PopupTypes
				// name, which stops the method before StartTime and EndTime are read.
				popup.PopupType = (PopupTypes)Enum.Parse(typeof(PopupTypes), JMng._JMng.GetStringField("PopupType", jsonPopup));
			}
			if(JMng._JMng.HasField("StartTime", jsonPopup))
			{
				// StartTime and EndTime are millisecond numbers converted to DateTime in the same
				// way.
				popup.StartTime = DBData.DBUtils.DateTimeFromMilliseconds(JMng._JMng.GetDoubleField("StartTime", jsonPopup));
			}
			if(JMng._JMng.HasField("EndTime", jsonPopup))
			{
				popup.EndTime = DBData.DBUtils.DateTimeFromMilliseconds(JMng._JMng.GetDoubleField("EndTime", jsonPopup));
			}
		}
	}

    public abstract void ExecuteEvent(Action executedCB = null);
}
