/*
 * A WPF user control that MEF exports under its view name as one shared instance; the imported
 * view model is stored as its DataContext.
 */
using System.ComponentModel.Composition;
using System.Windows.Controls;
using Garlavia.Melmedor.AS950.ViewModels;

namespace Garlavia.Melmedor.AS950.Views
{
    /// <summary>
    /// Interaction logic for AS950ImportFromUsbView.xaml
    /// </summary>
    [Export("AS950ImportFromUsbView")]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public partial class AS950ImportFromUsbView : UserControl
    {
        /// <summary>
        /// Same string as the Export contract name.
        /// </summary>
        public const string ViewName = "AS950ImportFromUsbView";


        public AS950ImportFromUsbView()
        {
            InitializeComponent();
        }

        [Import]
        public AS950ImportFromUsbViewModel ViewModel
        {
            // Returns null until the import sets DataContext, or if DataContext holds another
            // type.
            get { return DataContext as AS950ImportFromUsbViewModel; }
            set { DataContext = value; }
        }
    }
}
