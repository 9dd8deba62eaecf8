using System;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using DRADEVIO.OpenAPISDK.BaseLayer.DevRequest;
using DRADEVIO.OpenAPISDK.Common.Logging;
using Xunit;

namespace DRADEVIO.OpenAPISDK.Tests
{
    public class DevReqListenerTests
    {
        internal static readonly String CertificateFile = Path.Combine(AppContext.BaseDirectory, "test-server.pem");

        private const String Envelope =
            "<soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body><Ping /></soap:Body></soap:Envelope>";

        private static String Post(String body)
        {
            return String.Format("POST / HTTP/1.1\r\nHost: localhost\r\nContent-Length: {0}\r\n\r\n", Encoding.UTF8.GetByteCount(body));
        }

        /// <summary>
        /// Runs one receive on 127.0.0.1, sends each part as its own write and returns the reply.
        /// </summary>
        private static String Exchange(String certificateFile, DevReqDatList list, StringWriter log, params String[] parts)
        {
            DevReqListener listener = new DevReqListener(new IPEndPoint(IPAddress.Loopback, 0), certificateFile, new Logger(log));
            try
            {
                Task server = Task.Run(() => listener.ReceiveEvent(ref list));
                String reply;
                using (TcpClient client = new TcpClient("127.0.0.1", listener.LocalEndPoint.Port))
                using (SslStream ssl = new SslStream(client.GetStream(), false, (sender, cert, chain, errors) => true))
                {
                    try
                    {
                        ssl.AuthenticateAsClient("localhost");
                        foreach (String part in parts)
                        {
                            ssl.Write(Encoding.UTF8.GetBytes(part));
                            ssl.Flush();
                        }
                        reply = new StreamReader(ssl).ReadToEnd();
                    }
                    catch (IOException)
                    {
                        reply = null;
                    }
                }
                server.Wait();
                return reply;
            }
            finally
            {
                listener.Close();
            }
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void SoapPostIsListedAndAnswered200(bool bodyInSecondWrite)
        {
            DevReqDatList list = new DevReqDatList();
            StringWriter log = new StringWriter();
            String reply = bodyInSecondWrite
                ? Exchange(CertificateFile, list, log, Post(Envelope), Envelope)
                : Exchange(CertificateFile, list, log, Post(Envelope) + Envelope);

            Assert.StartsWith("HTTP/1.1 200 OK\r\n", reply);
            Assert.EndsWith("<soap:Body/></soap:Envelope>", reply);
            DevReqDat request = Assert.Single(list);
            Assert.Equal("127.0.0.1", request.IpAddress);
            Assert.Equal(Envelope, request.Envelope);
            Assert.Contains("Request receive complate from [127.0.0.1]", log.ToString());
        }

        [Theory]
        [InlineData("hello")]
        [InlineData("<Envelope><Body /></Envelope>")]
        public void OtherBodyGets500WithSoapFault(String body)
        {
            DevReqDatList list = new DevReqDatList();
            StringWriter log = new StringWriter();
            String reply = Exchange(CertificateFile, list, log, Post(body) + body);

            Assert.StartsWith("HTTP/1.1 500 Internal Server Error\r\n", reply);
            Assert.Contains("<soap:Fault>", reply);
            Assert.Empty(list);
            Assert.Matches("\tFATAL\t127.0.0.1\tDevReqSSL.ReceiveEvent\\(\\) catch Exception.\t\\S", log.ToString());
        }

        [Fact]
        public void CertificateFileWithoutKeyFailsInitialization()
        {
            String certificateOnly = Path.GetTempFileName();
            String pem = File.ReadAllText(CertificateFile);
            File.WriteAllText(certificateOnly, pem.Substring(0, pem.IndexOf("-----BEGIN PRIVATE KEY", StringComparison.Ordinal)));
            DevReqDatList list = new DevReqDatList();
            StringWriter log = new StringWriter();
            try
            {
                Assert.Null(Exchange(certificateOnly, list, log, Post(Envelope) + Envelope));
            }
            finally
            {
                File.Delete(certificateOnly);
            }
            Assert.Empty(list);
            Assert.Contains("\tERROR\t127.0.0.1\tSSL server initialize error.", log.ToString());
        }

        [Fact]
        public void MissingCertificateFileThrowsFileNotFound()
        {
            DevReqListener listener = new DevReqListener(new IPEndPoint(IPAddress.Loopback, 0), "/nonexistent/server.pem", null);
            try
            {
                using (TcpClient client = new TcpClient("127.0.0.1", listener.LocalEndPoint.Port))
                {
                    DevReqDatList list = new DevReqDatList();
                    Assert.Throws<FileNotFoundException>(() => listener.ReceiveEvent(ref list));
                }
            }
            finally
            {
                listener.Close();
            }
        }
    }
}
