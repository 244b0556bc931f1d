using System;
using System.ComponentModel.Composition;
using System.Windows.Controls;
using Garlavia.Melmedor.Infrastructure.Drivers;

namespace Garlavia.Melmedor.AS950.Views
{
    /// <summary>
    /// Interaction logic for AS950InstrumentView.xaml
    /// </summary>
    [Export("AS950_InstrumentView", typeof(IInstrumentView))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public partial class AS950InstrumentView : UserControl, IInstrumentView, IDisposable
    {
        /// <summary>
        /// Keep equal to the Export contract name above; the attribute does not read this constant.
        /// </summary>
        public const string ViewName = "AS950_InstrumentView";

        /// <summary>
        /// With the NonShared policy, MEF runs this constructor for every import of the view.
        /// </summary>
        [ImportingConstructor]
        public AS950InstrumentView()
        {
            InitializeComponent();
        }

        #region Disposable

        /// <summary>
        /// Destructor/Finalizer
        /// </summary>
        ~AS950InstrumentView()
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
            // Follows Dispose(true) so the finalizer cannot later run Dispose(false) here.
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
