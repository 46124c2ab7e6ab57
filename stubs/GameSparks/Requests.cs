// Stand-in for the GameSparks SDK's request classes (GameSparks.Api.Requests): each one fills its JSON and is answered by the in-process GameSparksServer.
using System.Collections.Generic;
using GameSparks.Core;
using GameSparks.Api.Responses;

namespace GameSparks.Api.Requests
{
    // The attributes sit at the top level of the request, beside "eventKey".
    public class LogEventRequest : GSTypedRequest<LogEventRequest, LogEventResponse>
    {
        public LogEventRequest() : base("LogEventRequest") { }

        public LogEventRequest SetEventKey(string eventKey)
        {
            m_request.AddString("eventKey", eventKey);
            return this;
        }

        public LogEventRequest SetEventAttribute(string attribute, string value)
        {
            m_request.AddString(attribute, value);
            return this;
        }

        public LogEventRequest SetEventAttribute(string attribute, long value)
        {
            m_request.AddNumber(attribute, (double)value);
            return this;
        }

        public LogEventRequest SetEventAttribute(string attribute, GSData value)
        {
            m_request.AddObject(attribute, value);
            return this;
        }

        public LogEventRequest SetEventAttribute(string attribute, List<string> value)
        {
            m_request.AddStringList(attribute, value);
            return this;
        }

        internal override LogEventResponse Build(GSData response) { return new LogEventResponse(response); }
    }

    public class LeaderboardDataRequest : GSTypedRequest<LeaderboardDataRequest, LeaderboardDataResponse>
    {
        public LeaderboardDataRequest() : base("LeaderboardDataRequest") { }

        public LeaderboardDataRequest SetLeaderboardShortCode(string shortCode)
        {
            m_request.AddString("leaderboardShortCode", shortCode);
            return this;
        }

        public LeaderboardDataRequest SetEntryCount(long entryCount)
        {
            m_request.AddNumber("entryCount", (double)entryCount);
            return this;
        }

        internal override LeaderboardDataResponse Build(GSData response) { return new LeaderboardDataResponse(response); }
    }

    public class FacebookConnectRequest : GSTypedRequest<FacebookConnectRequest, AuthenticationResponse>
    {
        public FacebookConnectRequest() : base("FacebookConnectRequest") { }

        public FacebookConnectRequest SetAccessToken(string accessToken)
        {
            m_request.AddString("accessToken", accessToken);
            return this;
        }

        public FacebookConnectRequest SetDoNotLinkToCurrentPlayer(bool doNotLinkToCurrentPlayer)
        {
            m_request.AddBoolean("doNotLinkToCurrentPlayer", doNotLinkToCurrentPlayer);
            return this;
        }

        public FacebookConnectRequest SetSwitchIfPossible(bool switchIfPossible)
        {
            m_request.AddBoolean("switchIfPossible", switchIfPossible);
            return this;
        }

        public FacebookConnectRequest SetErrorOnSwitch(bool errorOnSwitch)
        {
            m_request.AddBoolean("errorOnSwitch", errorOnSwitch);
            return this;
        }

        internal override AuthenticationResponse Build(GSData response) { return new AuthenticationResponse(response); }
    }

    public class PushRegistrationRequest : GSTypedRequest<PushRegistrationRequest, PushRegistrationResponse>
    {
        public PushRegistrationRequest() : base("PushRegistrationRequest") { }

        public PushRegistrationRequest SetDeviceOS(string deviceOS)
        {
            m_request.AddString("deviceOS", deviceOS);
            return this;
        }

        public PushRegistrationRequest SetPushId(string pushId)
        {
            m_request.AddString("pushId", pushId);
            return this;
        }

        internal override PushRegistrationResponse Build(GSData response) { return new PushRegistrationResponse(response); }
    }

    // The game subclasses this as ExtendedDeviceAuthentication, which calls SetDeviceId.
    public class DeviceAuthenticationRequest : GSTypedRequest<DeviceAuthenticationRequest, AuthenticationResponse>
    {
        public DeviceAuthenticationRequest() : base("DeviceAuthenticationRequest") { }

        public DeviceAuthenticationRequest SetDeviceId(string deviceId)
        {
            m_request.AddString("deviceId", deviceId);
            return this;
        }

        internal override AuthenticationResponse Build(GSData response) { return new AuthenticationResponse(response); }
    }
}
