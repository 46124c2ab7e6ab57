/*
 * Builds a FeedNews item from a JSON string returned by the news feed request, starting from
 * defaults and overwriting only the fields the JSON contains.
 */
using System;
using GameSparks.Api.Responses;
using GameSparks.Core;

public class FeedNews
{
	public string Title;

    public string Description;

    public string Image;
    
    public DateTime Date;

    /// <summary>
    /// These defaults keep every field usable when the JSON is empty or a key is missing: strings
    /// are empty rather than null, and Date is the creation time in UTC.
    /// </summary>
    private FeedNews()
    {
        Title = string.Empty;
        Description = string.Empty;
        Image = string.Empty;
        Date = DateTime.UtcNow;
    }

    public static FeedNews FromJson(string json)
    {
        FeedNews feed = new FeedNews();

        if (!string.IsNullOrEmpty(json))
        {
            JSONObject jsonFeed = JSONObject.Create(json);

            if (JMng._JMng.HasField("Title", jsonFeed))
            {
                feed.Title = JMng._JMng.GetStringField("Title", jsonFeed);
            }
            if (JMng._JMng.HasField("Description", jsonFeed))
            {
                feed.Description = JMng._JMng.GetStringField("Description", jsonFeed);
            }
            if (JMng._JMng.HasField("Image", jsonFeed))
            {
                feed.Image = JMng._JMng.GetStringField("Image", jsonFeed);
            }
            if (JMng._JMng.HasField("Date", jsonFeed))
            {
                // Date arrives as a number of milliseconds, read as a double before being
                // converted to a DateTime.
                feed.Date = DBData.DBUtils.DateTimeFromMilliseconds(JMng._JMng.GetDoubleField("Date", jsonFeed));
            }
        }

        return feed;
    }
}
