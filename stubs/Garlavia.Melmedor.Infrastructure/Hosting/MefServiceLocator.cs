// Stand-in for the host program's service locator over MEF (Garlavia.Melmedor.Infrastructure); not the real one.
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition.Hosting;
using System.Linq;
using CommonServiceLocator;

namespace Garlavia.Melmedor.Infrastructure.Hosting
{
    /// <summary>
    /// GetInstance(type, key) returns the one export of the type under contract name key, or under
    /// the type's own contract when key is null.
    /// </summary>
    public class MefServiceLocator : ServiceLocatorImplBase
    {
        private readonly CompositionContainer _container;

        public MefServiceLocator(CompositionContainer container)
        {
            _container = container;
        }

        protected override object DoGetInstance(Type serviceType, string key)
        {
            var exports = _container.GetExports(serviceType, null, key).ToList();
            if (exports.Count != 1)
            {
                throw new ActivationException(string.Format("{0} exports of {1} named '{2}' found; one expected.", exports.Count, serviceType, key));
            }

            return exports[0].Value;
        }

        protected override IEnumerable<object> DoGetAllInstances(Type serviceType)
        {
            return _container.GetExports(serviceType, null, null).Select(e => e.Value).ToList();
        }
    }
}
