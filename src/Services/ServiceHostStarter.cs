/*
 * Hosts three WCF services, for health, jobs and packages, on one HTTP port, each under a suffix
 * read from its contract's SuffixAttribute. Service instances come from the Autofac lifetime
 * scope, and each endpoint uses the default binding. Certificates come from the store: the server
 * presents the Tentacle certificate, and clients are checked by a custom validator against the
 * Portal certificate. Opened hosts are kept in a list so that Stop can close them.
 */
using System;
using System.Collections.Generic;
using System.IdentityModel.Selectors;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Security;
using Autofac;
using Autofac.Integration.Wcf;
using log4net;
using Octopus.Shared.Contracts;
using Octopus.Tentacle.Health;
using Octopus.Tentacle.Jobs;
using Octopus.Tentacle.Packages;
using Octopus.Shared.Security;

namespace Octopus.Tentacle.Services
{
    public class ServiceHostStarter : IServiceHostStarter
    {
        private readonly ILifetimeScope lifetimeScope;
        private readonly ILog log;
        private readonly ICertificateStore store;
        private readonly int port;
        /// <summary>
        /// Holds only hosts whose Open call returned, and Stop closes exactly these.
        /// </summary>
        private readonly List<ServiceHost> hosts = new List<ServiceHost>();

        public ServiceHostStarter(int port, ILifetimeScope lifetimeScope, ILog log, ICertificateStore store)
        {
            this.port = port;
            this.lifetimeScope = lifetimeScope;
            this.log = log;
            this.store = store;
        }

        public void Start()
        {
            Uri baseAddress = new Uri("http://localhost:" + port + "/");  
            LaunchServiceHost<HealthService, IHealthService>(baseAddress);
            LaunchServiceHost<JobService, IJobService>(baseAddress);
            LaunchServiceHost<PackageService, IPackageService>(baseAddress);
            
        }

        public void Stop()
        {
            foreach (ServiceHost host in hosts)
                host.Close();
        }

        void LaunchServiceHost<TImpl, TContract>(Uri address)
        {
            // Single throws unless the contract carries exactly one SuffixAttribute, so every
            // contract passed here must have one.
            var suffix = typeof (TContract)
                .GetCustomAttributes(true)
                .OfType<SuffixAttribute>()
                .Single();

            address = new Uri(address, suffix.Suffix + "/");

            ServiceHost host = new ServiceHost(typeof(TImpl), address);
            host.AddServiceEndpoint(typeof(TContract), Bindings.CreateDefault(), string.Empty);
            host.AddDependencyInjectionBehavior<TContract>(lifetimeScope);

            host.Description.Behaviors.Add(new ServiceMetadataBehavior { HttpGetEnabled = true, HttpGetUrl = address });
            // This relies on ServiceHost having already put its ServiceBehaviorAttribute into the
            // description, and faults then carry exception details back to callers.
            host.Description.Behaviors.Find<ServiceBehaviorAttribute>().IncludeExceptionDetailInFaults = true;
            host.Description.Behaviors.Add(new ServiceThrottlingBehavior());
            host.Description.Behaviors.Find<ServiceThrottlingBehavior>().MaxConcurrentSessions = 1000;
            host.Description.Behaviors.Find<ServiceThrottlingBehavior>().MaxConcurrentInstances = 1000;
            host.Description.Behaviors.Find<ServiceThrottlingBehavior>().MaxConcurrentCalls = 1000;
            host.Credentials.ServiceCertificate.Certificate = store.FindCertificate("cn=Octopus Tentacle");
            // Custom mode makes WCF call the CertificateValidator below for each client
            // certificate, and revocation checking is turned off.
            host.Credentials.ClientCertificate.Authentication.CertificateValidationMode = X509CertificateValidationMode.Custom;
            host.Credentials.ClientCertificate.Authentication.CustomCertificateValidator = new CertificateValidator(store.FindCertificate("cn=Octopus Portal"), log);
            host.Credentials.ClientCertificate.Authentication.RevocationMode = X509RevocationMode.NoCheck;
            // Mono leaves the credentials out of the description's behaviours (.NET puts them there).
            if (host.Description.Behaviors.Find<ServiceCredentials>() == null)
                host.Description.Behaviors.Add(host.Credentials);
            host.Open();
            hosts.Add(host);
            log.Info(typeof(TContract).Name + " listening on: " + address);
        }
    }
}
