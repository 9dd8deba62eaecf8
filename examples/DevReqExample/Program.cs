using System;
using System.Net;
using DRADEVIO.OpenAPISDK.BaseLayer.DevRequest;
using DRADEVIO.OpenAPISDK.Common.Logging;

namespace DRADEVIO.OpenAPISDK.Examples
{
    /// <summary>
    /// Receives device requests over SSL on a port and prints each one.
    /// Usage: DevReqExample PORT CERTIFICATE_PEM
    /// </summary>
    class Program
    {
        static int Main(String[] args)
        {
            if (args.Length != 2)
            {
                Console.Error.WriteLine("usage: DevReqExample PORT CERTIFICATE_PEM");
                return 2;
            }

            DevReqListener listener = new DevReqListener(new IPEndPoint(IPAddress.Any, int.Parse(args[0])),
                args[1], new Logger(Console.Out));
            Console.WriteLine("Listening on {0}", listener.LocalEndPoint);

            DevReqDatList requests = new DevReqDatList();
            while (true)
            {
                int received = requests.Count;
                listener.ReceiveEvent(ref requests);
                for (int i = received; i < requests.Count; i++)
                {
                    Console.WriteLine("Request from {0}: {1}", requests[i].IpAddress, requests[i].Envelope);
                }
            }
        }
    }
}
