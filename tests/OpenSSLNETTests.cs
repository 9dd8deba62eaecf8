using System;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading.Tasks;
using DRADEVIO.OpenAPISDK.BaseLayer.DevRequest;
using DRADEVIO.OpenAPISDK.OpenSSLNET;
using Xunit;

namespace DRADEVIO.OpenAPISDK.Tests
{
    public class OpenSSLNETTests
    {
        [DllImport("ssleay32")]
        private static extern IntPtr SSL_get_current_cipher(IntPtr ssl);

        [DllImport("ssleay32")]
        private static extern IntPtr SSL_get1_peer_certificate(IntPtr ssl);

        [Fact]
        public async Task ConnectedSessionGivesVerifyResultAndOpenSSLStrings()
        {
            DevReqListener listener = new DevReqListener(new IPEndPoint(IPAddress.Loopback, 0), DevReqListenerTests.CertificateFile, null);
            DevReqDatList list = new DevReqDatList();
            Task server = Task.Run(() => listener.ReceiveEvent(ref list));
            Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            socket.Connect(IPAddress.Loopback, listener.LocalEndPoint.Port);
            IntPtr ctx = COpenSSL.SSL_CTX_new(COpenSSL.SSLv23_method());
            IntPtr ssl = COpenSSL.SSL_new(ctx);
            try
            {
                COpenSSL.SSL_set_fd(ssl, (int)socket.Handle);
                Assert.Equal(1, COpenSSL.SSL_connect(ssl));

                COpenSSL.create_verify_table();
                int errcode = 0;
                Assert.Equal("self signed certificate", COpenSSL.verify_ssl(ssl, ref errcode));
                Assert.Equal(18, errcode);

                int unchanged = 99;
                Assert.Null(COpenSSL.verify_ssl(IntPtr.Zero, ref unchanged));
                Assert.Equal(99, unchanged);

                Assert.Equal("TLSv1.3", Marshal.PtrToStringAnsi(COpenSSL.SSL_cipher_get_version(SSL_get_current_cipher(ssl))));
                IntPtr certificate = SSL_get1_peer_certificate(ssl);
                StringBuilder subject = new StringBuilder(256);
                Assert.NotEqual(IntPtr.Zero, COpenSSL.X509_NAME_oneline(COpenSSL.X509_get_subject_name(certificate), subject, subject.Capacity));
                Assert.Equal("/CN=localhost", subject.ToString());
                COpenSSL.X509_free(certificate);
                Assert.Equal("CN", Marshal.PtrToStringAnsi(COpenSSL.OBJ_nid2sn(13)));
            }
            finally
            {
                COpenSSL.SSL_shutdown(ssl);
                COpenSSL.SSL_free(ssl);
                COpenSSL.SSL_CTX_free(ctx);
                socket.Close();
                await server;
                listener.Close();
            }
        }

        [Fact]
        public void SeedPrngFeedsOpenSSL()
        {
            COpenSSL.seed_prng();
            Assert.Equal(1, COpenSSL.RAND_status());
        }

        private enum SslErrors : long
        {
            SSL_ERROR_NONE = 10,
            SSL_ERROR_SSL = 11,
            SSL_ERROR_WANT_READ = 12,
            SSL_ERROR_WANT_WRITE = 13,
            SSL_ERROR_WANT_X509_LOOKUP = 14,
            SSL_ERROR_SYSCALL = 15,
            SSL_ERROR_ZERO_RETURN = 16,
            SSL_ERROR_WANT_CONNECT = 17
        }

        private static long[] Values(openSsl_Error_Define define)
        {
            return new long[] { define.SslErrorNone, define.SslErrorSSL, define.SslErrorWantRead, define.SslErrorWantWrite,
                define.SslErrorWantX509Lookup, define.SslErrorSyscall, define.SslErrorZeroReturn, define.SslErrorWantConnect };
        }

        [Fact]
        public void ErrorDefineTakesOpenSSLOrEnumValues()
        {
            long[] openSsl = { 0, 1, 2, 3, 4, 5, 6, 7 };
            Assert.Equal(openSsl, Values(new openSsl_Error_Define()));
            Assert.Equal(openSsl, Values(new openSsl_Error_Define(typeof(String))));
            Assert.Equal(new long[] { 10, 11, 12, 13, 14, 15, 16, 17 }, Values(new openSsl_Error_Define(typeof(SslErrors))));
        }
    }
}
