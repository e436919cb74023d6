// Stand-in for the central server that commands deployment agents: calls one agent's WCF services
// with the shared contracts and binding, presenting the caller's certificate ("Octopus Portal").
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.ServiceModel;
using NuGet;
using Octopus.Shared.Contracts;
using Octopus.Shared.Security;

namespace Caller
{
    public static class Program
    {
        const string Usage = "Usage: Caller <agent url, e.g. http://localhost:10933/> health | upload <file.nupkg> | deploy <id> <version> [name=value ...] | status <ticket> | complete <ticket> | upgrade";

        static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.WriteLine(Usage);
                return 2;
            }
            var url = args[0];
            var clientCertificate = new CertificateStore().FindCertificate("cn=Octopus Portal");
            try
            {
                switch (args[1])
                {
                    case "health":
                        var health = Connect<IHealthService>(url, clientCertificate).CheckHealth();
                        Console.WriteLine("Machine: {0}\nRunning as: {1}\nVersion: {2}", health.MachineName, health.RunningAs, health.Version);
                        break;
                    case "upload":
                        var package = new ZipPackage(args[2]);
                        var metadata = new PackageMetadata(package.Id, package.Version.ToString()) { Size = new FileInfo(args[2]).Length };
                        var service = Connect<IPackageService>(url, clientCertificate);
                        Console.WriteLine(service.BeginUpload(metadata));
                        Upload(service, args[2]);
                        Console.WriteLine("Uploaded {0} {1}", metadata.PackageId, metadata.Version);
                        break;
                    case "deploy":
                        var request = new DeploymentRequest
                        {
                            Package = new PackageMetadata(args[2], args[3]),
                            Variables = args.Skip(4).Select(a => a.Split(new[] { '=' }, 2)).Select(p => new Variable(p[0], p.Length > 1 ? p[1] : "")).ToList()
                        };
                        Console.WriteLine(Connect<IJobService>(url, clientCertificate).DeployPackage(request).Reference);
                        break;
                    case "status":
                        var status = Connect<IJobService>(url, clientCertificate).CheckStatus(new JobTicket(Guid.Parse(args[2])));
                        Console.WriteLine("State: {0}\nError: {1}\nLog:\n{2}", status.State, status.ErrorMessage, status.Log);
                        break;
                    case "complete":
                        Connect<IJobService>(url, clientCertificate).CompleteJob(new JobTicket(Guid.Parse(args[2])));
                        Console.WriteLine("Completed");
                        break;
                    case "upgrade":
                        Console.WriteLine(Connect<IJobService>(url, clientCertificate).Upgrade().Reference);
                        break;
                    default:
                        Console.WriteLine(Usage);
                        return 2;
                }
                return 0;
            }
            catch (FaultException ex)
            {
                Console.WriteLine("Fault: " + ex.Message);
                return 1;
            }
        }

        /// <summary>
        /// A channel to the service under the agent's base URL at its contract's suffix.
        /// </summary>
        public static TContract Connect<TContract>(string url, X509Certificate2 clientCertificate)
        {
            var suffix = typeof(TContract).GetCustomAttributes(typeof(SuffixAttribute), false).Cast<SuffixAttribute>().Single().Suffix;
            var address = new EndpointAddress(new Uri(new Uri(url), suffix + "/"), EndpointIdentity.CreateDnsIdentity("Octopus Tentacle"));
            var factory = new ChannelFactory<TContract>(Bindings.CreateDefault(), address);
            factory.Credentials.ClientCertificate.Certificate = clientCertificate;
            factory.Credentials.ServiceCertificate.DefaultCertificate = new CertificateStore().FindCertificate("cn=Octopus Tentacle");
            return factory.CreateChannel();
        }

        /// <summary>
        /// Sends the file in 64 KB chunks, then finalizes the upload.
        /// </summary>
        public static void Upload(IPackageService service, string file)
        {
            using (var stream = File.OpenRead(file))
            {
                var buffer = new byte[64 * 1024];
                int read;
                while ((read = stream.Read(buffer, 0, buffer.Length)) > 0)
                    service.UploadChunk(buffer.Take(read).ToArray());
            }
            service.FinalizeUpload();
        }
    }
}
