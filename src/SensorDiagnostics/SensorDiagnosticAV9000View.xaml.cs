/*
 * Hosts the AV9000 sensor diagnostics screen, creating its own view model as DataContext and
 * reacting to that model's property-change notifications. A change of sub-measurements rebuilds
 * the grid's columns from the keys of the row dictionaries, and a change of graph type switches
 * the FFT chart between area and bar. A copy request set on the view model renders the graph area
 * to a high-resolution bitmap, puts it on the clipboard and clears the request. Disposal only sets
 * a flag, after which ViewModel yields null.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Dynamic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Garlavia.Melmedor.DataModel;
using Garlavia.Melmedor.Infrastructure.Drivers;
using C1.WPF;

namespace Garlavia.Melmedor.AS950.SensorDiagnostics
{
    /// <summary>
    /// Interaction logic for SensorDiagnosticAV9000View.xaml
    /// </summary>
    public partial class SensorDiagnosticAV9000View : UserControl, ISensorDiagnosticsView, IDisposable
    {
        #region Constants
        /// <summary>
        /// 384 is 96 × 4, so with the 4× size factor the bitmap keeps the area's on-screen
        /// proportions at four times the pixel density.
        /// </summary>
        private const int BitmapDpi = 384;
        /// <summary>
        /// Example: a 200 × 100 graph area becomes an 800 × 400 pixel bitmap.
        /// </summary>
        private const double BitmapScaleFactor = 4d;
        #endregion

        #region Constructor
        public SensorDiagnosticAV9000View()
        {
            InitializeComponent();
            DataContext = new SensorDiagnosticAV9000ViewModel();
            ViewModel.PropertyChanged += ViewModelOnPropertyChanged;
            // Set once here because PropertyChanged only reports later changes; value 0 gives
            // Area, any other value gives Bar.
            FftChart.ChartType = ViewModel.GraphTypeSelected.Value == 0 ? C1.WPF.C1Chart.ChartType.Area : C1.WPF.C1Chart.ChartType.Bar;
        }
        #endregion

        #region Event Handlers

        void ViewModelOnPropertyChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
        {
            switch (propertyChangedEventArgs.PropertyName)
            {
                case "SubMeasurements":
                    GridSubMeasurements_SourceUpdated();
                    break;

                case "GraphTypeSelected":
                    FftChart.ChartType = ViewModel.GraphTypeSelected.Value == 0 ? C1.WPF.C1Chart.ChartType.Area : C1.WPF.C1Chart.ChartType.Bar;
                    break;

                // Setting the flag back to false raises this notification again, but that pass
                // does nothing because the flag is then false, so the copy runs once per request.
                case "IsCopyToClipboardInProgress":
                    if (ViewModel.IsCopyToClipboardInProgress)
                    {
                        CopyToClipboard();
                        ViewModel.IsCopyToClipboardInProgress = false;
                    }
                    break;
            }
        }

        #endregion

        #region Properties
        private SensorDiagnosticAV9000ViewModel ViewModel
        {
            // Returns null once Disposed is set, and the members below dereference it without a
            // check.
            get { return Disposed ? null : (SensorDiagnosticAV9000ViewModel) DataContext; }
        }

        public SensorDiagnosticRecord SelectedDiagnosticRecord
        {
            set { ViewModel.SelectedDiagnosticRecord = value; }
            get { return ViewModel.SelectedDiagnosticRecord; }
        }
        #endregion

        #region Methods
        private void CopyToClipboard()
        {
            Clipboard.SetImage(CopyGraphToBitmap());
        }

        private RenderTargetBitmap CopyGraphToBitmap()
        {
            var size = new Size(GraphArea.ActualWidth, GraphArea.ActualHeight);
            // Pixel sizes are truncated by the int cast after scaling.
            var rtb = new RenderTargetBitmap((int)(size.Width * BitmapScaleFactor), (int)(size.Height * BitmapScaleFactor), BitmapDpi, BitmapDpi, PixelFormats.Pbgra32);

            var dv = new DrawingVisual();
            using (DrawingContext dc = dv.RenderOpen())
            {
                // Painting GraphArea through a VisualBrush into a rectangle at the origin captures
                // it without its offset inside the parent layout.
                dc.DrawRectangle(new VisualBrush(GraphArea), null, new Rect(new Point(), size));
                dc.Close();
            }
            rtb.Render(dv);
            return rtb;
        }

        private void GridSubMeasurements_SourceUpdated()
        {
            // Columns are cleared before the null check, so a null collection leaves an empty
            // grid.
            if (gridSubMeasurements.Columns != null)
            {
                gridSubMeasurements.Columns.Clear();
            }

            if (ViewModel.SubMeasurements == null)
            {
                return;
            }

            // Each row is treated as a string-keyed dictionary, and the columns are the union of
            // all rows' keys with case-insensitive duplicates dropped and the first spelling kept.
            // Example: rows {A, b} and {B, C} give columns A, b, C. Each binding path is the key
            // itself.
            foreach (var column in ViewModel.SubMeasurements.SelectMany(d => ((IDictionary<string, object>) d).Keys).Distinct(StringComparer.OrdinalIgnoreCase))
            {
                var dtc = new DataGridTextColumn
                {
                    Header = column,
                    Binding = new System.Windows.Data.Binding(column),
                    MinWidth = 100
                };

                gridSubMeasurements.Columns.Add(dtc);
            }
        }

        private void Y_AxisSelector_OnSelectedItemChanged(object sender, PropertyChangedEventArgs<object> e)
        {
            // Until both selectors have a choice, the axis is left as it is.
            if (Y_AxisSelector.SelectedItem == null || GraphTypeSelector.SelectedItem == null)
            {
                return;
            }

            // Only when both selected items have Value 1 is the maximum pinned at 0.0; every other
            // pair returns to automatic scaling.
            if (((AV9000Item) Y_AxisSelector.SelectedItem).Value == 1 && ((AV9000Item) GraphTypeSelector.SelectedItem).Value == 1)
            {
                FftYAxis.AutoMax = false;
                FftYAxis.Max = 0.0;
            }
            else
            {
                FftYAxis.AutoMax = true;
            }
        }
        #endregion

        #region IDisposable Members
        protected bool Disposed { get; set; }

        /// <summary>
        /// The finalizer and Dispose both lead to the same method, which only marks the control as
        /// disposed.
        /// </summary>
        ~SensorDiagnosticAV9000View()
        {
            Dispose(false);
        }


        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this); // this tells the GC that this object is already being managed.
        }


        protected virtual void Dispose(bool disposing)
        {
            //if Disposed bool is already set, then this object has already been disposed and we don't need to redispose it.
            //this only happens if a caller explicitly calls Dispose.
            if (Disposed)
            {
                return;
            }
            Disposed = true;
        }
        #endregion
    }
}
