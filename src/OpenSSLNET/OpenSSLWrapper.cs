using System;
using System.IO;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;

namespace DRADEVIO.OpenAPISDK.OpenSSLNET
{
    /// <summary>
    /// 処理名      :OpenSSLWrapper<br />
    /// 処理概要    :SSL server session over COpenSSL: one context, one accepted connection.<br />
    /// </summary>
    public class OpenSSLWrapper
    {
        /// <summary>
        /// OpenSSL's SSL_FILETYPE_PEM.
        /// </summary>
        private const int SSL_FILETYPE_PEM = 1;

        private const int READ_BUFFER_SIZE = 4096;

        private static readonly Regex ContentLengthPattern = new Regex(@"^Content-Length:\s*(\d+)", RegexOptions.IgnoreCase | RegexOptions.Multiline);

        private String m_CertificateFilePath;
        private IntPtr m_ctx = IntPtr.Zero;
        private IntPtr m_ssl = IntPtr.Zero;
        private openSsl_Error_Define m_ErrorDefine = new openSsl_Error_Define();

        /// <summary>
        /// The PEM file holding the server certificate and its private key.
        /// </summary>
        public void SetCertificateFilePath(String certificateFilePath)
        {
            m_CertificateFilePath = certificateFilePath;
        }

        /// <summary>
        /// Creates the server context with the certificate and key. False when any step fails.
        /// </summary>
        public bool InitSSLServer()
        {
            COpenSSL.SSL_library_init();
            COpenSSL.SSL_load_error_strings();
            COpenSSL.seed_prng();

            m_ctx = COpenSSL.SSL_CTX_new(COpenSSL.SSLv23_method());
            if (m_ctx == IntPtr.Zero)
            {
                return false;
            }
            return COpenSSL.SSL_CTX_use_certificate_file(m_ctx, m_CertificateFilePath, SSL_FILETYPE_PEM) == 1
                && COpenSSL.SSL_CTX_use_PrivateKey_file(m_ctx, m_CertificateFilePath, SSL_FILETYPE_PEM) == 1
                && COpenSSL.SSL_CTX_check_private_key(m_ctx) == 1;
        }

        /// <summary>
        /// Runs the server handshake on the socket. True only when it completed.
        /// </summary>
        public bool BeginAccept_SSL(Socket socket)
        {
            m_ssl = COpenSSL.SSL_new(m_ctx);
            if (m_ssl == IntPtr.Zero)
            {
                return false;
            }
            if (COpenSSL.SSL_set_fd(m_ssl, (int)socket.Handle) != 1)
            {
                return false;
            }
            return COpenSSL.SSL_accept(m_ssl) == 1;
        }

        /// <summary>
        /// Reads until the HTTP header block and a body of its Content-Length have arrived, or the
        /// peer ends. Returns the byte count and sets message to the text read (UTF-8).
        /// </summary>
        public int SSL_readDX(ref String message)
        {
            MemoryStream received = new MemoryStream();
            IntPtr buffer = Marshal.AllocHGlobal(READ_BUFFER_SIZE);
            try
            {
                while (!IsRequestComplete(received))
                {
                    int length = COpenSSL.SSL_read(m_ssl, buffer, READ_BUFFER_SIZE);
                    if (length > 0)
                    {
                        Byte[] chunk = new Byte[length];
                        Marshal.Copy(buffer, chunk, 0, length);
                        received.Write(chunk, 0, length);
                        continue;
                    }
                    long error = COpenSSL.SSL_get_error(m_ssl, length);
                    if (error != m_ErrorDefine.SslErrorWantRead && error != m_ErrorDefine.SslErrorWantWrite)
                    {
                        break;
                    }
                }
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }
            message = Encoding.UTF8.GetString(received.ToArray());
            return (int)received.Length;
        }

        /// <summary>
        /// Writes all the bytes. Returns quietly with no SSL session or when the write fails.
        /// </summary>
        public void SSL_writeDX(Byte[] data)
        {
            if (m_ssl == IntPtr.Zero || data == null)
            {
                return;
            }
            IntPtr buffer = Marshal.AllocHGlobal(data.Length);
            try
            {
                Marshal.Copy(data, 0, buffer, data.Length);
                int offset = 0;
                while (offset < data.Length)
                {
                    int written = COpenSSL.SSL_write(m_ssl, buffer + offset, data.Length - offset);
                    if (written <= 0)
                    {
                        return;
                    }
                    offset += written;
                }
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }
        }

        /// <summary>
        /// Shuts the SSL session down and frees the SSL and its context.
        /// </summary>
        public void SSL_close()
        {
            if (m_ssl != IntPtr.Zero)
            {
                COpenSSL.SSL_shutdown(m_ssl);
                COpenSSL.SSL_free(m_ssl);
                m_ssl = IntPtr.Zero;
            }
            if (m_ctx != IntPtr.Zero)
            {
                COpenSSL.SSL_CTX_free(m_ctx);
                m_ctx = IntPtr.Zero;
            }
        }

        /// <summary>
        /// True once the header block has ended and the body holds Content-Length bytes (none
        /// without that header).
        /// </summary>
        private static bool IsRequestComplete(MemoryStream received)
        {
            String text = Encoding.Latin1.GetString(received.GetBuffer(), 0, (int)received.Length);
            int headerEnd = text.IndexOf("\r\n\r\n", StringComparison.Ordinal);
            if (headerEnd < 0)
            {
                return false;
            }
            Match contentLength = ContentLengthPattern.Match(text.Substring(0, headerEnd));
            int bodyLength = contentLength.Success ? int.Parse(contentLength.Groups[1].Value) : 0;
            return text.Length >= headerEnd + 4 + bodyLength;
        }
    }
}
