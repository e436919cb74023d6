/*
 * Two Autofac modules for app settings. One sets other modules' properties from appSettings and
 * only then registers each module, so a module's Load sees the configured values. The other
 * registers an AppSettingsReader instance.
 */
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using Autofac;

namespace Octopus.Shared.Configuration
{
    /// <summary>
    /// Sets each module's settable properties from the app settings of the same name, then
    /// registers the module.
    /// </summary>
    public class ConfiguredModules : Module
    {
        readonly IEnumerable<Module> modules;
        readonly AppSettingsReader settings = new AppSettingsReader();

        public ConfiguredModules(IEnumerable<Module> modules)
        {
            this.modules = modules;
        }

        protected override void Load(ContainerBuilder builder)
        {
            foreach (var module in modules)
            {
                foreach (var property in module.GetType().GetProperties().Where(p => p.CanWrite))
                {
                    // Only keys present in appSettings are applied, so a module keeps its own
                    // default when its key is missing. GetValue converts the string to the
                    // property's type and throws when it cannot, for example "abc" for an int.
                    if (ConfigurationManager.AppSettings[property.Name] != null)
                        property.SetValue(module, settings.GetValue(property.Name, property.PropertyType));
                }
                builder.RegisterModule(module);
            }
        }
    }

    public class ConfigurationModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterInstance(new AppSettingsReader());
        }
    }
}
