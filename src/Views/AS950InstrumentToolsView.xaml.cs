using System;
using System.ComponentModel.Composition;
using System.Windows.Controls;

using Garlavia.Melmedor.AS950.ViewModels;
using Garlavia.Melmedor.Infrastructure;
using Garlavia.Melmedor.Infrastructure.Drivers;


namespace Garlavia.Melmedor.AS950.Views
{
    /// <summary>
    /// Interaction logic for AS950InstrumentToolsView.xaml
    /// </summary>
    [Export("AS950_InstrumentToolsView", typeof(IInstrumentToolsView))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public partial class AS950InstrumentToolsView : UserControl, IInstrumentToolsView, IDisposable
    {
        /// <summary>
        /// Keep equal to the Export contract name above; the attribute does not read this constant.
        /// </summary>
        public const string ViewName = "AS950_InstrumentToolsView";

        /// <summary>
        /// With the NonShared policy, MEF runs this constructor for every import of the view.
        /// </summary>
        [ImportingConstructor]
        public AS950InstrumentToolsView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// MEF assigns the view model as DataContext; the getter returns null while DataContext
        /// holds another type.
        /// </summary>
        [Import]
        public AS950InstrumentToolsViewModel ViewModel
        {
            get { return DataContext as AS950InstrumentToolsViewModel; }
            set { DataContext = value; }
        }

        #region Disposable
        /// <summary>
        /// Destructor/Finalizer
        /// </summary>
        ~AS950InstrumentToolsView()
        {
            // Runs only if Dispose was never called, and passes false to mark the finalizer path.
            Dispose(false);
        }

        /// <summary>
        /// IDisposable Implementation
        /// 1. Calls internal Dispose(true) which performs the actual dispose
        /// 2. Tells the GC to not bother finalizing this instance, because it's already been disposed.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            // Follows Dispose(true) so the finalizer cannot later run Dispose(false) on this
            // instance.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Indicates whether this instance has already been disposed
        /// </summary>
        protected bool Disposed { get; set; }

        /// <summary>
        /// Performs the actual dispose
        /// </summary>
        /// <param name="disposing"></param>
        protected virtual void Dispose(bool disposing)
        {
            // Check to see if Dispose has already been called.
            if (!Disposed)
            {
            }
            // Set on every call, so repeated Dispose calls leave the flag true.
            Disposed = true;
        }
        #endregion
    }
}
