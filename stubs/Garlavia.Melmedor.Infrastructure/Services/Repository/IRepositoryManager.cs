// Stand-in for the host program's repository interfaces (Garlavia.Melmedor.Infrastructure); not the real one.
using System;
using Garlavia.Melmedor.DataModel;

namespace Garlavia.Melmedor.Infrastructure.Services.Repository
{
    public interface IRepository<T> where T : class
    {
        /// <exception cref="InvalidOperationException">No entity, or more than one, matches.</exception>
        T GetSingle(Func<T, bool> predicate);

        /// <summary>Stores the entity and returns it.</summary>
        T AddEntity(T entity);
    }

    public interface IRepositoryManager
    {
        bool IsConnected { get; }

        /// <exception cref="ArgumentException">No repository of that name.</exception>
        void Connect(string repositoryName);

        /// <summary>Empties every repository.</summary>
        void RemoveAllRepositories();

        IRepository<Site> Sites { get; }
    }
}
