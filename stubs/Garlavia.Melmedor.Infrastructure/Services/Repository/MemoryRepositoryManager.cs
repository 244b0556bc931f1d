// Stand-in for the host program's in-memory repository (Garlavia.Melmedor.Infrastructure); not the real one.
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Garlavia.Melmedor.DataModel;

namespace Garlavia.Melmedor.Infrastructure.Services.Repository
{
    /// <summary>
    /// The "MemoryRepository": entities live in lists for the life of the process.
    /// </summary>
    [Export(typeof(IRepositoryManager))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class MemoryRepositoryManager : IRepositoryManager
    {
        public const string MemoryRepositoryName = "MemoryRepository";

        private readonly MemoryRepository<Site> _sites = new MemoryRepository<Site>((site, id) => site.Id = id);

        public bool IsConnected { get; private set; }

        public IRepository<Site> Sites { get { return _sites; } }

        public void Connect(string repositoryName)
        {
            if (repositoryName != MemoryRepositoryName)
                throw new ArgumentException(string.Format("Unknown repository '{0}'.", repositoryName), "repositoryName");
            IsConnected = true;
        }

        public void RemoveAllRepositories()
        {
            _sites.Clear();
        }
    }

    /// <summary>
    /// A list of entities; each added entity gets the next id through the given setter.
    /// </summary>
    public class MemoryRepository<T> : IRepository<T> where T : class
    {
        private readonly List<T> _entities = new List<T>();
        private readonly Action<T, long> _setId;
        private long _lastId;

        public MemoryRepository(Action<T, long> setId)
        {
            _setId = setId;
        }

        public T GetSingle(Func<T, bool> predicate)
        {
            lock (_entities)
                return _entities.Single(predicate);
        }

        public T AddEntity(T entity)
        {
            if (entity == null)
                throw new ArgumentNullException("entity");
            lock (_entities)
            {
                _setId(entity, ++_lastId);
                _entities.Add(entity);
            }
            return entity;
        }

        public IList<T> GetAll()
        {
            lock (_entities)
                return _entities.ToList();
        }

        public void Clear()
        {
            lock (_entities)
                _entities.Clear();
        }
    }
}
