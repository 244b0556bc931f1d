// Stand-in for ComponentOne's chart (C1.WPF.C1Chart); not the real one.
using System;
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;

namespace C1.WPF.C1Chart
{
    public enum ChartType
    {
        Area,
        Bar
    }

    /// <summary>
    /// A chart control. It holds its view, type and data; bindings inside them see its DataContext.
    /// </summary>
    public class C1Chart : Control
    {
        /// <summary>
        /// This stub has no template or drawing code, so the control shows nothing, unlike
        /// ComponentOne's C1Chart, which draws its series on the axes.
        /// </summary>
        public static readonly DependencyProperty ViewProperty =
            DependencyProperty.Register("View", typeof(ChartView), typeof(C1Chart));

        public static readonly DependencyProperty DataProperty =
            DependencyProperty.Register("Data", typeof(ChartData), typeof(C1Chart));

        public ChartView View
        {
            get { return (ChartView)GetValue(ViewProperty); }
            set { SetValue(ViewProperty, value); }
        }

        public ChartType ChartType { get; set; }

        public ChartData Data
        {
            get { return (ChartData)GetValue(DataProperty); }
            set { SetValue(DataProperty, value); }
        }
    }

    /// <summary>
    /// The axes of a chart.
    /// </summary>
    public class ChartView : Freezable
    {
        public static readonly DependencyProperty AxisXProperty =
            DependencyProperty.Register("AxisX", typeof(Axis), typeof(ChartView));

        public static readonly DependencyProperty AxisYProperty =
            DependencyProperty.Register("AxisY", typeof(Axis), typeof(ChartView));

        public Axis AxisX
        {
            get { return (Axis)GetValue(AxisXProperty); }
            set { SetValue(AxisXProperty, value); }
        }

        public Axis AxisY
        {
            get { return (Axis)GetValue(AxisYProperty); }
            set { SetValue(AxisYProperty, value); }
        }

        protected override Freezable CreateInstanceCore()
        {
            return new ChartView();
        }
    }

    /// <summary>
    /// A chart axis: title and range; with AutoMax the maximum follows the data.
    /// </summary>
    public class Axis : Freezable
    {
        public static readonly DependencyProperty TitleProperty =
            DependencyProperty.Register("Title", typeof(object), typeof(Axis));

        public static readonly DependencyProperty MinProperty =
            DependencyProperty.Register("Min", typeof(double), typeof(Axis), new PropertyMetadata(double.NaN));

        public static readonly DependencyProperty MaxProperty =
            DependencyProperty.Register("Max", typeof(double), typeof(Axis), new PropertyMetadata(double.NaN));

        /// <summary>
        /// In this stub AutoMax is only a stored flag and no maximum is computed from the data,
        /// unlike ComponentOne's axis, which sizes itself to the values.
        /// </summary>
        public static readonly DependencyProperty AutoMaxProperty =
            DependencyProperty.Register("AutoMax", typeof(bool), typeof(Axis), new PropertyMetadata(true));

        public object Title
        {
            get { return GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        public double Min
        {
            get { return (double)GetValue(MinProperty); }
            set { SetValue(MinProperty, value); }
        }

        public double Max
        {
            get { return (double)GetValue(MaxProperty); }
            set { SetValue(MaxProperty, value); }
        }

        public bool AutoMax
        {
            get { return (bool)GetValue(AutoMaxProperty); }
            set { SetValue(AutoMaxProperty, value); }
        }

        protected override Freezable CreateInstanceCore()
        {
            return (Freezable)Activator.CreateInstance(GetType());
        }
    }

    /// <summary>
    /// The series shown by a chart.
    /// </summary>
    [ContentProperty("Children")]
    public class ChartData : Freezable
    {
        public static readonly DependencyProperty ChildrenProperty =
            DependencyProperty.Register("Children", typeof(FreezableCollection<XYDataSeries>), typeof(ChartData));

        public ChartData()
        {
            SetValue(ChildrenProperty, new FreezableCollection<XYDataSeries>());
        }

        public FreezableCollection<XYDataSeries> Children
        {
            get { return (FreezableCollection<XYDataSeries>)GetValue(ChildrenProperty); }
        }

        protected override Freezable CreateInstanceCore()
        {
            return new ChartData();
        }
    }

    /// <summary>
    /// One series: its items, and the bindings that read each item's X and Y values.
    /// </summary>
    public class XYDataSeries : Freezable
    {
        public static readonly DependencyProperty ItemsSourceProperty =
            DependencyProperty.Register("ItemsSource", typeof(IEnumerable), typeof(XYDataSeries));

        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        /// <summary>
        /// This stub only stores the two bindings and never evaluates them on ItemsSource, unlike
        /// ComponentOne's series, which reads each item's X and Y values through them to plot the
        /// points.
        /// </summary>
        public Binding ValueBinding { get; set; }

        public Binding XValueBinding { get; set; }

        protected override Freezable CreateInstanceCore()
        {
            return new XYDataSeries();
        }
    }
}
