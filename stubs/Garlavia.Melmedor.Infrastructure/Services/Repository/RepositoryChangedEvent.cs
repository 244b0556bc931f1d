// Stand-in for the host program's repository change event (Garlavia.Melmedor.Infrastructure); not the real one.
using Microsoft.Practices.Prism.Events;

namespace Garlavia.Melmedor.Infrastructure.Events
{
    /// <summary>Published through the event aggregator when a repository's contents change.</summary>
    public class RepositoryChangedEvent : CompositePresentationEvent<RepositoryChangedPayload>
    {
    }

    public class RepositoryChangedPayload
    {
        public RepositoryChangedPayload(string repositoryName, object entity)
        {
            RepositoryName = repositoryName;
            Entity = entity;
        }

        /// <summary>The repository that changed, e.g. "Sites".</summary>
        public string RepositoryName { get; private set; }

        /// <summary>The entity added or changed; may be null.</summary>
        public object Entity { get; private set; }
    }
}
