// Stand-in for the host program's in-memory repository (Garlavia.Melmedor.Infrastructure); not the real one.
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Garlavia.Melmedor.DataModel;

namespace Garlavia.Melmedor.Infrastructure.Services.Repository
{
    /// <summary>
    /// The "MemoryRepository": sites live in a list for the life of the process.
    /// </summary>
    [Export(typeof(IRepositoryManager))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class MemoryRepositoryManager : IRepositoryManager
    {
        private readonly SiteRepository _sites = new SiteRepository();

        public bool IsConnected { get; private set; }

        public IRepository<Site> Sites { get { return _sites; } }

        public void Connect(string repositoryName)
        {
            if (repositoryName != "MemoryRepository")
                throw new ArgumentException(string.Format("Unknown repository '{0}'.", repositoryName), "repositoryName");
            IsConnected = true;
        }

        public void RemoveAllRepositories()
        {
            _sites.Clear();
        }

        /// <summary>
        /// Each added site gets the next id.
        /// </summary>
        private class SiteRepository : IRepository<Site>
        {
            private readonly List<Site> _entities = new List<Site>();
            private long _lastId;

            public Site GetSingle(Func<Site, bool> predicate)
            {
                lock (_entities)
                    return _entities.Single(predicate);
            }

            public Site AddEntity(Site entity)
            {
                lock (_entities)
                {
                    entity.Id = ++_lastId;
                    _entities.Add(entity);
                }
                return entity;
            }

            public void Clear()
            {
                lock (_entities)
                    _entities.Clear();
            }
        }
    }
}
