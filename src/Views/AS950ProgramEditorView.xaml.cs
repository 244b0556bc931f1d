using System;
using System.ComponentModel.Composition;
using System.Windows.Controls;

namespace Garlavia.Melmedor.AS950.Views
{
    /// <summary>
    /// Interaction logic for AS950ProgramEditorView.xaml
    /// </summary>
    [Export("AS950_ProgramEditorView")]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public partial class AS950ProgramEditorView : UserControl
    {
        /// <summary>
        /// Keep equal to the Export contract name above; the export has no contract type, so it is
        /// this class.
        /// </summary>
        public const string ViewName = "AS950_ProgramEditorView";

        /// <summary>
        /// With the NonShared policy, MEF runs this constructor for every import of the view.
        /// </summary>
        [ImportingConstructor]
        public AS950ProgramEditorView()
        {
            InitializeComponent();
        }

        #region Disposable

        /// <summary>
        /// Destructor/Finalizer
        /// </summary>
        ~AS950ProgramEditorView()
        {
            // Runs only if Dispose was never called, and passes false to mark the finalizer path.
            Dispose(false);
        }

        /// <summary>
        /// Calls internal Dispose(true) which performs the actual dispose
        /// and tells the GC to not bother finalizing this instance, because it's already been disposed.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            // The class does not declare IDisposable, so this runs only when called on the
            // concrete type.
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
            Disposed = true;
        }

        #endregion
    }
}
