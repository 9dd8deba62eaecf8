using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml;
using DRADEVIO.OpenAPISDK.Common.Logging;

namespace DRADEVIO.OpenAPISDK.BaseLayer.DevRequest
{
    /// <summary>
    /// 処理名      :DevRequest<br />
    /// 処理概要    :Base of the device request receivers: parses a SOAP POST and builds the reply.<br />
    /// </summary>
    abstract class DevRequest
    {
        /// <summary>
        /// Milliseconds a client has before m_Timer shuts its socket down.
        /// </summary>
        protected const int RECEIVE_TIMEOUT = 30000;

        protected const String HTTP_HEADER_OK = "HTTP/1.1 200 OK";
        protected const String HTTP_HEADER_SERVER_ERR = "HTTP/1.1 500 Internal Server Error";
        protected const String HTTP_BODY_SOAP_RESPONSE =
            "<?xml version=\"1.0\" encoding=\"utf-8\"?>" +
            "<soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body/></soap:Envelope>";
        protected const String HTTP_BODY_SOAP_FAULT =
            "<?xml version=\"1.0\" encoding=\"utf-8\"?>" +
            "<soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body><soap:Fault>" +
            "<faultcode>soap:Server</faultcode><faultstring>Server Error</faultstring>" +
            "</soap:Fault></soap:Body></soap:Envelope>";

        private static readonly String[] SoapEnvelopeNamespaces =
            { "http://schemas.xmlsoap.org/soap/envelope/", "http://www.w3.org/2003/05/soap-envelope" };

        /// <summary>
        /// Shared by every request, so replies are written one at a time.
        /// </summary>
        protected static readonly Mutex m_Mutex = new Mutex();

        protected Socket m_ClientSocket;
        protected String m_HostIpAddr;
        protected Timer m_Timer;

        /// <summary>
        /// Null means no logging.
        /// </summary>
        internal Logger m_Log;

        /// <summary>
        /// Keeps the socket and starts the receive timeout.
        /// </summary>
        protected DevRequest(Socket socket)
        {
            m_ClientSocket = socket;
            if (socket != null)
            {
                m_HostIpAddr = ((IPEndPoint)socket.LocalEndPoint).Address.ToString();
            }
            m_Timer = new Timer(ReceiveTimeout, null, RECEIVE_TIMEOUT, Timeout.Infinite);
        }

        public abstract void ReceiveEvent(ref DevReqDatList devReqDatList);

        /// <summary>
        /// Shuts the client socket down, which wakes a receive that is still waiting.
        /// </summary>
        private void ReceiveTimeout(Object state)
        {
            try
            {
                m_ClientSocket.Shutdown(SocketShutdown.Both);
            }
            catch (Exception)
            {
                // The socket is gone already.
            }
        }

        /// <summary>
        /// The remote peer's IP address as text.
        /// </summary>
        protected String GetIPAddressFromSocket(Socket socket)
        {
            return ((IPEndPoint)socket.RemoteEndPoint).Address.ToString();
        }

        /// <summary>
        /// Status line, headers, a blank line and the body, in UTF-8.
        /// </summary>
        protected Byte[] CreateResponseMessage(String header, String body)
        {
            Byte[] bodyBytes = Encoding.UTF8.GetBytes(body);
            String head = String.Format("{0}\r\nContent-Type: text/xml; charset=utf-8\r\nContent-Length: {1}\r\nConnection: close\r\n\r\n",
                header, bodyBytes.Length);
            Byte[] headBytes = Encoding.UTF8.GetBytes(head);
            Byte[] message = new Byte[headBytes.Length + bodyBytes.Length];
            headBytes.CopyTo(message, 0);
            bodyBytes.CopyTo(message, headBytes.Length);
            return message;
        }

        /// <summary>
        /// Adds the SOAP envelope of a POST to the list and returns the 200 response. Anything
        /// else throws, and the list is left as it was.
        /// </summary>
        protected Byte[] DoEvent(String ipAddress, String requestMsg, ref DevReqDatList devReqDatList)
        {
            int headerEnd = requestMsg.IndexOf("\r\n\r\n", StringComparison.Ordinal);
            if (headerEnd < 0 || !requestMsg.StartsWith("POST ", StringComparison.Ordinal))
            {
                throw new InvalidOperationException("Request is not an HTTP POST.");
            }

            XmlDocument document = new XmlDocument();
            document.LoadXml(requestMsg.Substring(headerEnd + 4));
            XmlElement envelope = document.DocumentElement;
            if (envelope.LocalName != "Envelope" || Array.IndexOf(SoapEnvelopeNamespaces, envelope.NamespaceURI) < 0)
            {
                throw new InvalidOperationException("Request body is not a SOAP envelope.");
            }

            devReqDatList.Add(new DevReqDat(ipAddress, envelope.OuterXml));
            return CreateResponseMessage(HTTP_HEADER_OK, HTTP_BODY_SOAP_RESPONSE);
        }
    }
}
