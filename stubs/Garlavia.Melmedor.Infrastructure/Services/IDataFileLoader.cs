// Stand-in for the host program's IDataFileLoader (Garlavia.Melmedor.Infrastructure); not the real one.
using Garlavia.Melmedor.Infrastructure.Services.Repository;
using Microsoft.Practices.Prism.Logging;

namespace Garlavia.Melmedor.Infrastructure.Services
{
    /// <summary>
    /// Loads a data file into the repository. Drivers export one per file extension, the
    /// extension (lower case, no dot) being the contract name.
    /// </summary>
    public interface IDataFileLoader
    {
        /// <returns>The id of the site the file was loaded into.</returns>
        long LoadFile(string fileName, IRepositoryManager repositoryMgr, bool overwriteExisting, ILoggerFacade appLogger);
    }
}
