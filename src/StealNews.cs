/*
 * Parses a steal news entry from JSON, starting from defaults and replacing only the fields
 * present, so a partial or empty entry still yields an object.
 */
using System;

public class StealNews : INews
{
    public double Cash;

    /// <summary>
    /// SenderId is left unset here, unlike the other fields; Cash starts at 0.
    /// </summary>
    private StealNews()
    {
        UserId = string.Empty;
        SenderSocialInfo = new DBData.SocialInfo(string.Empty, string.Empty);
        Date = DateTime.UtcNow;
        Cash = 0;
    }

    public static StealNews FromJson(string json)
    {
        StealNews news = new StealNews();

        if (!string.IsNullOrEmpty(json))
        {
            JSONObject jsonNews = JSONObject.Create(json);

            if (JMng._JMng.HasField("UserId", jsonNews))
            {
                news.UserId = JMng._JMng.GetStringField("UserId", jsonNews);
            }
            if (JMng._JMng.HasField("SenderId", jsonNews))
            {
                news.SenderId = JMng._JMng.GetStringField("SenderId", jsonNews);
            }
            if (JMng._JMng.HasField("SenderSocialInfo", jsonNews))
            {
                // SenderSocialInfo is a nested object, so its raw JSON text is taken and parsed
                // separately.
                news.SenderSocialInfo = DBData.SocialInfo.FromJson(JMng._JMng.GetJSONString("SenderSocialInfo", jsonNews));
            }
            if (JMng._JMng.HasField("Date", jsonNews))
            {
                news.Date = DBData.DBUtils.DateTimeFromMilliseconds(JMng._JMng.GetDoubleField("Date", jsonNews));
            }
            if (JMng._JMng.HasField("Cash", jsonNews))
            {
                news.Cash = JMng._JMng.GetDoubleField("Cash", jsonNews);
            }
        }

        return news;
    }
}
