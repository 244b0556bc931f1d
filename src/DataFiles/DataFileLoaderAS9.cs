using System.ComponentModel.Composition;

namespace Garlavia.Melmedor.AS950.DataFiles
{
    /// <summary>
    /// DataFileLoaderAS9 is used to load files from the AS9 (AGS950) Instrument. 
    /// If loading AS950 files you will need to create a new instance of this 
    /// object. 
    /// </summary>
    [Export(DataFileType.FileExtensionAS9, typeof(Infrastructure.Services.IDataFileLoader))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class DataFileLoaderAS9 : AS950DataFileLoader
    {
    }
}
