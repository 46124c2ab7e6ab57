// Stand-in for the GameSparks SDK's typed requests and responses (GameSparks.Core.GSTypedRequest, GSTypedResponse): Send hands the request to the in-process GameSparksServer, which answers on the next frame.
using System;
using System.Collections.Generic;

namespace GameSparks.Core
{
    public abstract class GSTypedRequest<IN, OUT>
        where IN : GSTypedRequest<IN, OUT>
        where OUT : GSTypedResponse
    {
        internal readonly GSRequestData m_request = new GSRequestData();

        internal GSTypedRequest(string requestType)
        {
            m_request.AddString("@class", "." + requestType);
        }

        public IDictionary<string, object> JSONData { get { return m_request.BaseData; } }

        public string JSONString { get { return m_request.JSON; } }

        // The in-process server always answers on the next frame, well within any limit.
        public IN SetMaxResponseTimeInMillis(int millis)
        {
            return (IN)this;
        }

        public void Send(Action<OUT> callback)
        {
            GameSparksServer.Receive(m_request, (response) =>
            {
                if (callback != null)
                    callback(Build(response));
            });
        }

        internal abstract OUT Build(GSData response);
    }

    public class GSTypedResponse
    {
        internal readonly GSData m_response;

        internal GSTypedResponse(GSData response)
        {
            m_response = response;
        }

        public bool HasErrors { get { return m_response.ContainsKey("error"); } }

        public GSData Errors { get { return m_response.GetGSData("error"); } }

        public GSData ScriptData { get { return m_response.GetGSData("scriptData"); } }
    }
}
