using System;
using System.Net;
using System.Net.Sockets;
using DRADEVIO.OpenAPISDK.Common.Logging;

namespace DRADEVIO.OpenAPISDK.BaseLayer.DevRequest
{
    /// <summary>
    /// 処理名      :DevReqListener<br />
    /// 処理概要    :Listens for devices and receives their requests over SSL, one connection a call.<br />
    /// </summary>
    public class DevReqListener
    {
        private Socket m_Listener;
        private String m_CertificateFile;
        private Logger m_Log;

        /// <param name="localEndPoint">Where to listen; port 0 picks a free one</param>
        /// <param name="certificateFilePath">PEM file with the server certificate and its key</param>
        /// <param name="log">Null for no logging</param>
        public DevReqListener(IPEndPoint localEndPoint, String certificateFilePath, Logger log)
        {
            m_CertificateFile = certificateFilePath;
            m_Log = log;
            m_Listener = new Socket(localEndPoint.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
            m_Listener.Bind(localEndPoint);
            m_Listener.Listen(10);
        }

        public IPEndPoint LocalEndPoint
        {
            get { return (IPEndPoint)m_Listener.LocalEndPoint; }
        }

        /// <summary>
        /// Accepts one connection, receives its request into devReqDatList and replies.
        /// </summary>
        public void ReceiveEvent(ref DevReqDatList devReqDatList)
        {
            Socket client = m_Listener.Accept();
            try
            {
                DevReqSSL request = new DevReqSSL(client, m_CertificateFile);
                request.m_Log = m_Log;
                request.ReceiveEvent(ref devReqDatList);
            }
            finally
            {
                client.Close();
            }
        }

        public void Close()
        {
            m_Listener.Close();
        }
    }
}
