/*
 * Holds a news entry about a user, with its sender's id and social info and a date. AttackNews
 * adds a building id and a defense flag, and it can only be built through FromJson, which sets
 * defaults first and then overwrites them with whichever keys the JSON contains.
 */
using System;
using DBData;

public class INews
{
    public string UserId;
    public string SenderId;
    public SocialInfo SenderSocialInfo;
    public DateTime Date;
    
    public INews()
    {
        
    }
}


public class AttackNews : INews
{
    public int BuildingId;
    public bool Defense;

    /// <summary>
    /// The private constructor forces callers through FromJson. Its defaults are an empty user id,
    /// empty social info, the current UTC time, BuildingId -1 and Defense false. SenderId is left
    /// null.
    /// </summary>
    AttackNews() : base()
    {
        UserId = string.Empty;
        SenderSocialInfo = new SocialInfo(string.Empty, string.Empty);
        Date = DateTime.UtcNow;
        BuildingId = -1;
        Defense = false;
    }
    
    public static AttackNews FromJson(string json)
    {
        AttackNews ret = new AttackNews();
        if(!String.IsNullOrEmpty(json))
        {
            JSONObject j = JSONObject.Create(json);
        
            if(JMng._JMng.HasField("UserId", j))
                ret.UserId = JMng._JMng.GetStringField("UserId", j);
            if(JMng._JMng.HasField("SenderId", j))
                ret.SenderId = JMng._JMng.GetStringField("SenderId", j);
            if(JMng._JMng.HasField("SenderSocialInfo", j))
                ret.SenderSocialInfo = SocialInfo.FromJson(JMng._JMng.GetJSONString("SenderSocialInfo", j));
            // Date is stored as milliseconds and converted by DBUtils. If the key is absent, the
            // construction time set by the constructor remains.
            if(JMng._JMng.HasField("Date", j))
                ret.Date = DBUtils.DateTimeFromMilliseconds(JMng._JMng.GetDoubleField("Date", j));
            if(JMng._JMng.HasField("BuildingId", j))
                ret.BuildingId = JMng._JMng.GetIntField("BuildingId", j);
            if(JMng._JMng.HasField("Defense", j))
                ret.Defense = JMng._JMng.GetBoolField("Defense", j);
        }
        
        return ret;
    }
}
