// Stand-in for UnityEngine.WWW: the old download object, a GET request that finishes as soon as its transfer is over
// (it may be polled in a loop within one frame).
using UnityEngine.Networking;

namespace UnityEngine
{
    public class WWW : CustomYieldInstruction
    {
        private readonly UnityWebRequest m_Request;

        public WWW(string url)
        {
            m_Request = UnityWebRequest.Get(url);
            m_Request.m_FinishWithinFrame = true;
            m_Request.SendWebRequest();
        }

        public bool isDone { get { return m_Request.isDone; } }

        /// <summary>
        /// Null on success; the status line for an HTTP error, the engine's message for a connection error.
        /// </summary>
        public string error
        {
            get
            {
                if (!m_Request.isDone || m_Request.result == UnityWebRequest.Result.Success)
                    return null;
                return m_Request.result == UnityWebRequest.Result.ProtocolError ? m_Request.error.Substring("HTTP/1.1 ".Length) : m_Request.error;
            }
        }

        public override bool keepWaiting { get { return !m_Request.isDone; } }
    }
}
