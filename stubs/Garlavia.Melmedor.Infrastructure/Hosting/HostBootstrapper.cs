// Stand-in for the host program's start-up composition (Garlavia.Melmedor.Infrastructure); not the real one.
using System;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Linq;
using System.Reflection;
using CommonServiceLocator;
using Garlavia.Melmedor.Infrastructure.Services;
using Microsoft.Practices.Prism.Modularity;

namespace Garlavia.Melmedor.Infrastructure.Hosting
{
    /// <summary>
    /// Composes the host's parts and the given module assemblies in one MEF container and makes
    /// it the ServiceLocator. Only types that load are composed, so a part that needs a library
    /// missing on this runtime (WPF under Mono) is left out and the rest still work.
    /// </summary>
    public class HostBootstrapper : IDisposable
    {
        public HostBootstrapper(params Assembly[] moduleAssemblies)
        {
            var catalog = new AggregateCatalog(new[] { typeof(HostBootstrapper).Assembly }.Concat(moduleAssemblies).Distinct().Select(CreateCatalog));
            Container = new CompositionContainer(catalog, CompositionOptions.IsThreadSafe | CompositionOptions.DisableSilentRejection);

            // Where WPF cannot load (Mono), neither can the dialog service; parts that only keep
            // a reference to it are then given null, so they can still be built.
            var dialogContract = AttributedModelServices.GetContractName(typeof(ICommonDialogService));
            if (!catalog.Parts.SelectMany(p => p.ExportDefinitions).Any(e => e.ContractName == dialogContract))
            {
                Container.ComposeExportedValue<ICommonDialogService>(null);
            }

            ServiceLocator = new MefServiceLocator(Container);
            var serviceLocator = ServiceLocator;
            CommonServiceLocator.ServiceLocator.SetLocatorProvider(() => serviceLocator);
        }

        public CompositionContainer Container { get; private set; }

        public IServiceLocator ServiceLocator { get; private set; }

        /// <summary>
        /// Calls Initialize on every module exported with [ModuleExport].
        /// </summary>
        public void InitializeModules()
        {
            foreach (var module in Container.GetExportedValues<IModule>())
            {
                module.Initialize();
            }
        }

        public void Dispose()
        {
            Container.Dispose();
        }

        /// <summary>
        /// A catalog of the assembly's types that load, with every member MEF reads.
        /// </summary>
        private static TypeCatalog CreateCatalog(Assembly assembly)
        {
            Type[] types;
            try
            {
                types = assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException ex)
            {
                types = ex.Types;
            }

            return new TypeCatalog(types.Where(t => t != null && CanLoad(t)));
        }

        private static bool CanLoad(Type type)
        {
            try
            {
                type.GetCustomAttributes(true);
                const BindingFlags all = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;
                foreach (var member in type.GetMembers(all))
                {
                    member.GetCustomAttributes(true);
                    var property = member as PropertyInfo;
                    var field = member as FieldInfo;
                    var method = member as MethodBase;
                    if (property != null)
                    {
                        property.PropertyType.TypeHandle.GetHashCode();
                    }
                    else if (field != null)
                    {
                        field.FieldType.TypeHandle.GetHashCode();
                    }
                    else if (method != null)
                    {
                        method.GetParameters().Select(p => p.ParameterType.TypeHandle).ToList();
                    }
                }

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
