/*
 * Serves one TLS request on a socket handed in by the caller. The constructor checks the socket
 * and the certificate file. ReceiveEvent then sets up an OpenSSL server session over that socket,
 * reads one request string, passes it to DoEvent and writes the returned bytes back to the client.
 * A failure anywhere from OpenSSL setup through DoEvent is logged and replaced by a server-error
 * response from CreateResponseMessage, so a reply is still written. The write is guarded by
 * m_Mutex, and the session is closed in an outer finally block.
 */
using System;
using System.Net.Sockets;
using System.IO;
using DRADEVIO.OpenAPISDK.OpenSSLNET;

namespace DRADEVIO.OpenAPISDK.BaseLayer.DevRequest
{
	/// <summary>
	/// 処理名      :DevReqSSL<br />
	/// 処理概要    :Receive Request<br />
	/// </summary>
    class DevReqSSL : DevRequest
    {
        /// <summary>
        /// Replaced on each ReceiveEvent call and closed in that call's outer finally, so it holds
        /// the TLS session for one request only.
        /// </summary>
        private OpenSSLWrapper m_OpenSSLWrapper;

        /// \name コンストラクタ
        //@{
        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="socket">受信要求データの受け取りSocket</param>
        /// <param name="certificateFilePath">証明書ファイルの絶対パス</param>
        public DevReqSSL(Socket socket, String certificateFilePath)
            : base(socket)
        {
            if (socket == null)
            {
                throw new ArgumentNullException("socket");
            }
            // The socket is also kept in m_ClientSocket, which ReceiveEvent uses both for the TLS
            // accept and for reading the peer address.
            m_ClientSocket = socket;
            if (certificateFilePath == null)
            {
                throw new ArgumentNullException("certificateFilePath");
            }
            // Only the file's existence is checked here. The path reaches OpenSSL only in
            // ReceiveEvent, so a file OpenSSL cannot use shows up there as a logged server error.
            if (!System.IO.File.Exists(certificateFilePath))
            {
                throw new FileNotFoundException("Unable to find the specified file.", certificateFilePath);
            }
            m_CertificateFile = certificateFilePath;
        }
        //@}

        private String m_CertificateFile;

        /// \name パブリック メソッド
        //@{
        /// <summary>
        /// リクエスト データの受信待ち受けを行う
        /// </summary>
        /// <param name="devReqDatList">Device Request データ リスト</param>
        public override void ReceiveEvent(ref DevReqDatList devReqDatList)
        {
            if (m_Log != null)
            {
                m_Log.Trace("UnkownHost", "-> public virtual void ReceiveEvent(ref DevReqDatList DevReqList)");
            }

            // A null list is rejected before any TLS work is done, so in this case no response is
            // written to the client.
            if (devReqDatList == null)
            {
                ArgumentNullException _e = new ArgumentNullException("devReqDatList");

                if (m_Log != null)
                {
                    m_Log.Error(m_HostIpAddr, _e.Message);
                }
                throw _e;
            }

            // Stays null unless DoEvent or the catch block assigns it; the finally block writes
            // whatever value it holds.
            Byte[] ResponseMessage = null;

            try
            {
                // The inner try turns setup, read and parse failures into an error response. The
                // outer try makes sure SSL_close runs even if writing that response throws.
                try
                {
                    //OpenSSL初期化。
                    m_OpenSSLWrapper = new OpenSSLWrapper();
                    // The order matters: the certificate path is set before InitSSLServer, and the
                    // server context must exist before BeginAccept_SSL runs the handshake on the
                    // client socket.
                    m_OpenSSLWrapper.SetCertificateFilePath(m_CertificateFile);
                    if (!m_OpenSSLWrapper.InitSSLServer())
                    {
                        InvalidOperationException e = new InvalidOperationException("SSL server initialize error.");
                        if (m_Log != null)
                        {
                            m_Log.Error(m_HostIpAddr, e.Message);
                        }
                        throw e;
                    }

                    if (!m_OpenSSLWrapper.BeginAccept_SSL(m_ClientSocket))
                    {
                        InvalidOperationException e = new InvalidOperationException("Cannot begin accept SSL.");
                        if (m_Log != null)
                        {
                            m_Log.Error(m_HostIpAddr, e.Message);
                        }
                        throw e;
                    }

                    // リクエスト データの受信
                    String RequestMsg = null;
                    int RequestMsgLength = m_OpenSSLWrapper.SSL_readDX(ref RequestMsg);
                    // A length of zero or less means nothing usable was read. It is handled like
                    // any other failure, so the client receives the server-error response.
                    if (RequestMsgLength <= 0)
                    {
                        InvalidOperationException e = new InvalidOperationException("Request length is zero.");
                        if (m_Log != null)
                        {
                            m_Log.Error(m_HostIpAddr, e.Message);
                        }
                        throw e;
                    }

                    // Form送信元情報の取得
                    String RequestIpAddress = this.GetIPAddressFromSocket(m_ClientSocket);
                    if (m_Log != null)
                    {
                        m_Log.Info(m_HostIpAddr, String.Format("Request receive complate from [{0}]", RequestIpAddress));
                    }

                    // リクエスト データの解析
                    ResponseMessage = DoEvent(RequestIpAddress, RequestMsg, ref devReqDatList);
                }
                catch (Exception e)
                {
                    if (m_Log != null)
                    {
                        m_Log.Fatal(m_HostIpAddr, "DevReqSSL.ReceiveEvent() catch Exception.", e);
                    }
                    // Replaces any result built so far, so a failure inside DoEvent also produces
                    // the fixed fault response.
                    ResponseMessage = this.CreateResponseMessage(HTTP_HEADER_SERVER_ERR, HTTP_BODY_SOAP_FAULT);
                }
                finally
                {
                    // The timer is disposed before the reply is written, whether the request
                    // succeeded or failed.
                    if (m_Timer != null)
                    {
                        m_Timer.Dispose();
                        if (m_Log != null)
                        {
                            m_Log.Trace("UnkownHost", "DevReq Timer disposed.");
                        }
                    }

                    // Writes are serialized with other holders of m_Mutex. The inner finally
                    // releases the mutex even if SSL_writeDX throws, so it is never left held.
                    m_Mutex.WaitOne();
                    try
                    {
                        m_OpenSSLWrapper.SSL_writeDX(ResponseMessage);
                    }
                    finally
                    {
                        m_Mutex.ReleaseMutex();
                    }
                }
            }
            finally
            {
                // Closes the session after the write, including when the write itself threw.
                if (m_OpenSSLWrapper != null)
                {
                    m_OpenSSLWrapper.SSL_close();

                    if (m_Log != null)
                    {
                        m_Log.Trace(m_HostIpAddr, "OpenSSLWrapper closed");
                    }
                }

                if (m_Log != null)
                {
                    m_Log.Trace("UnkownHost", "<- public virtual void ReceiveEvent(Socket socket, ref DevReqDatList DevReqList)");
                }
            }
        }
        //@}
    }
}
