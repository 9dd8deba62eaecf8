using System;
using System.Collections.Generic;

namespace DRADEVIO.OpenAPISDK.BaseLayer.DevRequest
{
    /// <summary>
    /// One received device request: the sender's IP address and the SOAP envelope.
    /// </summary>
    public class DevReqDat
    {
        public DevReqDat(String ipAddress, String envelope)
        {
            m_IpAddress = ipAddress;
            m_Envelope = envelope;
        }

        #region Data objects

        private String m_IpAddress = null;
        public String IpAddress
        {
            get { return m_IpAddress; }
            set { m_IpAddress = value; }
        }

        private String m_Envelope = null;
        public String Envelope
        {
            get { return m_Envelope; }
            set { m_Envelope = value; }
        }

        #endregion
    }

    /// <summary>
    /// The list of received device requests.
    /// </summary>
    public class DevReqDatList : List<DevReqDat>
    {
    }
}
