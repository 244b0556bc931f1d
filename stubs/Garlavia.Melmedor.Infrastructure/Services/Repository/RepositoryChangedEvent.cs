// Stand-in for the host program's repository change event (Garlavia.Melmedor.Infrastructure); not the real one.
using Microsoft.Practices.Prism.Events;

namespace Garlavia.Melmedor.Infrastructure.Events
{
    public class RepositoryChangedEvent : CompositePresentationEvent<RepositoryChangedPayload>
    {
    }

    public class RepositoryChangedPayload
    {
        public RepositoryChangedPayload(string repositoryName, object entity)
        {
        }
    }
}
