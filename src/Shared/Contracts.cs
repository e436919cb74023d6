/*
 * WCF contracts shared by the agent and its caller. They cover three service interfaces, each
 * tagged with the address suffix it is hosted under, the data-contract types those services
 * exchange, and the binding that both sides build with the same settings. DeployPackage and
 * Upgrade hand back a JobTicket, whose Reference is what CheckStatus and CompleteJob take.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.ServiceModel;

namespace Octopus.Shared.Contracts
{
    /// <summary>
    /// The relative address of a service contract under the agent's base address.
    /// </summary>
    [AttributeUsage(AttributeTargets.Interface)]
    public class SuffixAttribute : Attribute
    {
        public SuffixAttribute(string suffix)
        {
            Suffix = suffix;
        }

        public string Suffix { get; private set; }
    }

    [ServiceContract, Suffix("health")]
    public interface IHealthService
    {
        [OperationContract]
        HealthResult CheckHealth();
    }

    [ServiceContract, Suffix("jobs")]
    public interface IJobService
    {
        [OperationContract]
        JobTicket DeployPackage(DeploymentRequest request);

        [OperationContract]
        JobTicket Upgrade();

        [OperationContract]
        JobStatus CheckStatus(JobTicket ticket);

        [OperationContract]
        void CompleteJob(JobTicket ticket);
    }

    [ServiceContract, Suffix("packages")]
    public interface IPackageService : IDisposable
    {
        [OperationContract]
        PackageExistance BeginUpload(PackageMetadata metadata);

        /// <summary>
        /// Chunk bytes travel inside the message, so one chunk is bounded by MaxArrayLength and
        /// MaxReceivedMessageSize in CreateDefault.
        /// </summary>
        [OperationContract]
        void UploadChunk(byte[] data);

        [OperationContract]
        void FinalizeUpload();
    }

    /// <summary>
    /// DataContractSerializer fills DataMember properties through their private setters without
    /// running the constructor, so members that look read-only still round-trip.
    /// </summary>
    [DataContract]
    public class Variable
    {
        public Variable(string name, string value)
        {
            Name = name;
            Value = value;
        }

        [DataMember]
        public string Name { get; private set; }

        [DataMember]
        public string Value { get; set; }
    }

    [DataContract]
    public class PackageMetadata
    {
        public PackageMetadata(string packageId, string version)
        {
            PackageId = packageId;
            Version = version;
        }

        [DataMember]
        public string PackageId { get; private set; }

        [DataMember]
        public string Version { get; private set; }

        /// <summary>
        /// Size is not a constructor argument, so it stays 0 unless it is set.
        /// </summary>
        [DataMember]
        public long Size { get; set; }
    }

    [DataContract]
    public class JobTicket
    {
        public JobTicket(Guid reference)
        {
            Reference = reference;
        }

        [DataMember]
        public Guid Reference { get; private set; }
    }

    /// <summary>
    /// Only members marked EnumMember belong to the contract. A new state added without the
    /// attribute cannot be serialized.
    /// </summary>
    [DataContract]
    public enum JobQueueState
    {
        [EnumMember] Queued,
        [EnumMember] Executing,
        [EnumMember] Succeeded,
        [EnumMember] Failed
    }

    [DataContract]
    public class JobStatus
    {
        [DataMember]
        public JobQueueState State { get; set; }

        [DataMember]
        public string ErrorMessage { get; set; }

        /// <summary>
        /// Log carries the whole log text in the reply, so its length counts against
        /// MaxStringContentLength and MaxReceivedMessageSize.
        /// </summary>
        [DataMember]
        public string Log { get; set; }
    }

    [DataContract]
    public class DeploymentRequest
    {
        [DataMember]
        public PackageMetadata Package { get; set; }

        [DataMember]
        public List<Variable> Variables { get; set; }
    }

    [DataContract]
    public class HealthResult
    {
        [DataMember]
        public string MachineName { get; set; }

        [DataMember]
        public string RunningAs { get; set; }

        [DataMember]
        public string Version { get; set; }
    }

    [DataContract]
    public enum PackageExistance
    {
        [EnumMember] NotFound,
        [EnumMember] AlreadyExists
    }

    public static class Bindings
    {
        /// <summary>
        /// Message security with client certificates, sessionless so that Mono's client accepts it,
        /// with quotas large enough for a 64 KB upload chunk.
        /// </summary>
        public static WSHttpBinding CreateDefault()
        {
            // Message security signs and encrypts each SOAP message with certificates, independent
            // of the HTTP transport.
            var binding = new WSHttpBinding(SecurityMode.Message);
            binding.Security.Message.ClientCredentialType = MessageCredentialType.Certificate;
            // With negotiation off, the client must already hold the service's certificate, set as
            // ServiceCertificate.DefaultCertificate on its channel factory.
            binding.Security.Message.NegotiateServiceCredential = false;
            // With no security context, each message is secured on its own and no security session
            // is set up.
            binding.Security.Message.EstablishSecurityContext = false;
            // Each limit is 4 * 1024 * 1024 = 4,194,304 bytes. A 65,536-byte chunk base64-encodes
            // to about 87,382 bytes plus security headers, well inside that.
            binding.MaxReceivedMessageSize = 4 * 1024 * 1024;
            binding.ReaderQuotas.MaxArrayLength = 4 * 1024 * 1024;
            binding.ReaderQuotas.MaxStringContentLength = 4 * 1024 * 1024;
            return binding;
        }
    }
}
