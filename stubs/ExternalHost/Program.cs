// Stand-in for IIS, which hosts the external service (src/DSAExternalService: External.svc, Web.config) and which
// cannot be had here: it opens a ServiceHost for DSAExternalService.External with Web.config's endpoint
// (basicHttpBinding, IExternal) at http://localhost:28387/External.svc (App.config), logging where
// DSA logs, until Enter is pressed (or, without a console, until the process is stopped).
using System;
using System.ServiceModel;
using System.Threading;
using DSACore;
using DSAExternalService;
using DSAUtility;

namespace ExternalHost
{
    internal static class Program
    {
        private static void Main()
        {
            DsaUtility.Logging.Initialize(DsaApp.Settings.LogDirectory, "External.log");
            using (var host = new ServiceHost(typeof(External)))
            {
                host.Open();
                Console.WriteLine($"External service at {host.Description.Endpoints[0].Address}");
                if (Console.ReadLine() == null)
                {
                    Thread.Sleep(Timeout.Infinite);
                }

                host.Close();
            }
        }
    }
}
