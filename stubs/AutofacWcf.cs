// Stand-in for Autofac.Integration.Wcf, which no registry serves: service instances come from the
// container, one lifetime scope per instance, disposed when WCF releases the instance.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;

namespace Autofac.Integration.Wcf
{
    public static class ServiceHostExtensions
    {
        public static void AddDependencyInjectionBehavior<TContract>(this ServiceHostBase serviceHost, ILifetimeScope lifetimeScope)
        {
            // Autofac's AddDependencyInjectionBehavior throws ArgumentException at this call when
            // the contract type is not registered in the lifetime scope, and ArgumentNullException
            // on a null host or scope. This stub checks neither, so a missing registration fails
            // only when WCF first asks for an instance.
            serviceHost.Description.Behaviors.Add(new DependencyInjectionBehavior(typeof(TContract), lifetimeScope));
        }
    }

    class DependencyInjectionBehavior : IServiceBehavior
    {
        readonly Type contractType;
        readonly ILifetimeScope lifetimeScope;

        public DependencyInjectionBehavior(Type contractType, ILifetimeScope lifetimeScope)
        {
            this.contractType = contractType;
            this.lifetimeScope = lifetimeScope;
        }

        public void ApplyDispatchBehavior(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
        {
            foreach (ChannelDispatcher channelDispatcher in serviceHostBase.ChannelDispatchers)
            {
                foreach (var endpoint in channelDispatcher.Endpoints)
                {
                    if (endpoint.ContractName == ContractDescription.GetContract(contractType).Name)
                        endpoint.DispatchRuntime.InstanceProvider = new LifetimeScopeInstanceProvider(contractType, lifetimeScope);
                }
            }
        }

        public void AddBindingParameters(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase, Collection<ServiceEndpoint> endpoints, BindingParameterCollection bindingParameters)
        {
        }

        public void Validate(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
        {
        }
    }

    class LifetimeScopeInstanceProvider : IInstanceProvider
    {
        readonly Type contractType;
        readonly ILifetimeScope lifetimeScope;
        readonly Dictionary<object, ILifetimeScope> scopes = new Dictionary<object, ILifetimeScope>();

        public LifetimeScopeInstanceProvider(Type contractType, ILifetimeScope lifetimeScope)
        {
            this.contractType = contractType;
            this.lifetimeScope = lifetimeScope;
        }

        public object GetInstance(InstanceContext instanceContext)
        {
            var scope = lifetimeScope.BeginLifetimeScope();
            var instance = scope.Resolve(contractType);
            lock (scopes) scopes[instance] = scope;
            return instance;
        }

        public object GetInstance(InstanceContext instanceContext, Message message)
        {
            return GetInstance(instanceContext);
        }

        public void ReleaseInstance(InstanceContext instanceContext, object instance)
        {
            ILifetimeScope scope;
            lock (scopes)
            {
                if (!scopes.TryGetValue(instance, out scope)) return;
                scopes.Remove(instance);
            }
            scope.Dispose();
        }
    }
}
