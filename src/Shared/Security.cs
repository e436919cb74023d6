/*
 * Certificate lookup and caller checking for the WCF endpoints. CertificateStore loads a
 * certificate from the machine store and throws when none matches. CertificateValidator pins one
 * certificate by thumbprint, so a caller passes only by presenting exactly that certificate, not
 * merely one from the same issuer.
 */
using System;
using System.IdentityModel.Selectors;
using System.IdentityModel.Tokens;
using System.Security.Cryptography.X509Certificates;
using Autofac;
using log4net;

namespace Octopus.Shared.Security
{
    public interface ICertificateStore
    {
        X509Certificate2 FindCertificate(string subjectName);
    }

    /// <summary>
    /// Finds certificates by subject name ("cn=...") in the local machine's My store.
    /// </summary>
    public class CertificateStore : ICertificateStore
    {
        public X509Certificate2 FindCertificate(string subjectName)
        {
            var store = new X509Store(StoreName.My, StoreLocation.LocalMachine);
            store.Open(OpenFlags.ReadOnly);
            try
            {
                // With validOnly false, expired certificates and those with unverifiable chains
                // are returned too. When several match, the first in the collection is taken.
                var found = store.Certificates.Find(X509FindType.FindBySubjectDistinguishedName, subjectName, false);
                if (found.Count == 0)
                    throw new InvalidOperationException(string.Format("No certificate with subject '{0}' was found in the local machine's My certificate store.", subjectName));
                return found[0];
            }
            finally
            {
                // The store is closed in finally, so its handle is released even when the lookup
                // throws.
                store.Close();
            }
        }
    }

    /// <summary>
    /// Accepts only the trusted certificate; any other is logged and refused.
    /// </summary>
    public class CertificateValidator : X509CertificateValidator
    {
        readonly X509Certificate2 trusted;
        readonly ILog log;

        public CertificateValidator(X509Certificate2 trusted, ILog log)
        {
            this.trusted = trusted;
            this.log = log;
        }

        public override void Validate(X509Certificate2 certificate)
        {
            // Thumbprints are compared as ordinal strings, both taken from the same property. A
            // missing certificate (null) is always refused.
            if (certificate != null && certificate.Thumbprint == trusted.Thumbprint)
                return;
            var message = string.Format("Refused a caller's certificate: {0} ({1})", certificate == null ? "none" : certificate.Subject, certificate == null ? "" : certificate.Thumbprint);
            log.Warn(message);
            // Returning normally accepts the certificate; throwing this exception makes WCF reject
            // the message.
            throw new SecurityTokenValidationException(message);
        }
    }

    public class SecurityModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            // Only the store is registered here. CertificateValidator needs its pinned certificate
            // and ILog passed in.
            builder.RegisterType<CertificateStore>().As<ICertificateStore>();
        }
    }
}
