// Stand-in for the GameSparks SDK's response classes (GameSparks.Api.Responses): typed views over the JSON that GameSparksServer answers.
using System.Collections.Generic;
using GameSparks.Core;

namespace GameSparks.Api.Responses
{
    public class LogEventResponse : GSTypedResponse
    {
        internal LogEventResponse(GSData response) : base(response) { }
    }

    public class PushRegistrationResponse : GSTypedResponse
    {
        internal PushRegistrationResponse(GSData response) : base(response) { }
    }

    public class AuthenticationResponse : GSTypedResponse
    {
        internal AuthenticationResponse(GSData response) : base(response) { }

        // The account that the request would switch to; null when there is none.
        public _Player SwitchSummary
        {
            get
            {
                GSData summary = m_response.GetGSData("switchSummary");
                return summary != null ? new _Player(summary) : null;
            }
        }

        public class _Player
        {
            private readonly GSData m_data;

            internal _Player(GSData data)
            {
                m_data = data;
            }

            public string Id { get { return m_data.GetString("id"); } }
        }
    }

    public class LeaderboardDataResponse : GSTypedResponse
    {
        internal LeaderboardDataResponse(GSData response) : base(response) { }

        public IEnumerable<_LeaderboardData> Data
        {
            get
            {
                List<_LeaderboardData> entries = new List<_LeaderboardData>();
                List<GSData> data = m_response.GetGSDataList("data");
                if (data != null)
                    foreach (GSData entry in data) entries.Add(new _LeaderboardData(entry));
                return entries;
            }
        }

        public class _LeaderboardData
        {
            private readonly GSData m_data;

            internal _LeaderboardData(GSData data)
            {
                m_data = data;
            }

            public long? Rank { get { return m_data.GetLong("rank"); } }

            public string UserName { get { return m_data.GetString("userName"); } }

            public GSData ExternalIds { get { return m_data.GetGSData("externalIds"); } }

            public long? GetNumberValue(string name)
            {
                return m_data.GetNumber(name);
            }
        }
    }
}
