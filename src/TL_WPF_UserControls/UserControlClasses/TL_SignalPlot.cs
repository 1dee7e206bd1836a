using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using TL_WPF_UserControls.Classes.TL_SignalPlot;

namespace TL_WPF_UserControls.UserControlClasses
{
    /// <summary>
    /// Signal chart drawn in code on a Canvas: the title, the axes with XAxisItem/YAxisItem ticks
    /// and labels, each visible line of Lines clipped to the XMin..XMax, YMin..YMax area, and over
    /// it PlotMarkers, PlotPoints, PlotNotes and PlotYAxisLabels. Item positions are read by
    /// Pos_Definition: ID_DOMAIN in axis units, ID_PIXEL in pixels from the y axis (X) and from the
    /// x axis upward (Y), so a negative pixel Y lands in the BottomOffset strip under the x axis.
    /// The item classes raise no change notification: every redraw re-reads every item, and
    /// callers that change items in place call UpdateSignalPlot.
    /// </summary>
    public class TL_SignalPlot : UserControl
    {
        private const double LeftMargin = 45, RightMargin = 15, TitleHeight = 24, AxisTitleHeight = 18;
        private readonly Canvas _canvas = new Canvas { ClipToBounds = true };
        private bool _redrawQueued;

        public TL_SignalPlot()
        {
            Content = _canvas;
            SizeChanged += (s, e) => UpdateSignalPlot();
        }

        #region dependency properties

        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }
        public static readonly DependencyProperty TitleProperty = Register(nameof(Title), "");

        public string HorizontalAxisTitle
        {
            get { return (string)GetValue(HorizontalAxisTitleProperty); }
            set { SetValue(HorizontalAxisTitleProperty, value); }
        }
        public static readonly DependencyProperty HorizontalAxisTitleProperty = Register(nameof(HorizontalAxisTitle), "");

        public string VerticalAxisTitle
        {
            get { return (string)GetValue(VerticalAxisTitleProperty); }
            set { SetValue(VerticalAxisTitleProperty, value); }
        }
        public static readonly DependencyProperty VerticalAxisTitleProperty = Register(nameof(VerticalAxisTitle), "");

        public double XMin
        {
            get { return (double)GetValue(XMinProperty); }
            set { SetValue(XMinProperty, value); }
        }
        public static readonly DependencyProperty XMinProperty = Register(nameof(XMin), 0.0);

        public double XMax
        {
            get { return (double)GetValue(XMaxProperty); }
            set { SetValue(XMaxProperty, value); }
        }
        public static readonly DependencyProperty XMaxProperty = Register(nameof(XMax), 100.0);

        /// <summary>
        /// While YMax is not above YMin, the y range is taken from the visible lines' MinValue and
        /// MaxValue instead.
        /// </summary>
        public double YMin
        {
            get { return (double)GetValue(YMinProperty); }
            set { SetValue(YMinProperty, value); }
        }
        public static readonly DependencyProperty YMinProperty = Register(nameof(YMin), 0.0);

        public double YMax
        {
            get { return (double)GetValue(YMaxProperty); }
            set { SetValue(YMaxProperty, value); }
        }
        public static readonly DependencyProperty YMaxProperty = Register(nameof(YMax), 0.0);

        /// <summary>
        /// Pixel height of the strip under the x axis, which holds the x tick labels and the items
        /// placed at negative pixel Y.
        /// </summary>
        public double BottomOffset
        {
            get { return (double)GetValue(BottomOffsetProperty); }
            set { SetValue(BottomOffsetProperty, value); }
        }
        public static readonly DependencyProperty BottomOffsetProperty = Register(nameof(BottomOffset), 30.0);

        /// <summary>
        /// Output: the pixel height of the plot area, from its top to the x axis, written on each
        /// redraw. It binds two-way by default, so a bound source receives it.
        /// </summary>
        public double PlotHeight
        {
            get { return (double)GetValue(PlotHeightProperty); }
            set { SetValue(PlotHeightProperty, value); }
        }
        public static readonly DependencyProperty PlotHeightProperty = DependencyProperty.Register(nameof(PlotHeight), typeof(double), typeof(TL_SignalPlot),
                                                                        new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public IList<LineSeries> Lines
        {
            get { return (IList<LineSeries>)GetValue(LinesProperty); }
            set { SetValue(LinesProperty, value); }
        }
        public static readonly DependencyProperty LinesProperty = RegisterCollection<LineSeries>(nameof(Lines));

        public IList<PlotPoint> PlotPoints
        {
            get { return (IList<PlotPoint>)GetValue(PlotPointsProperty); }
            set { SetValue(PlotPointsProperty, value); }
        }
        public static readonly DependencyProperty PlotPointsProperty = RegisterCollection<PlotPoint>(nameof(PlotPoints));

        public IList<PlotNote> PlotNotes
        {
            get { return (IList<PlotNote>)GetValue(PlotNotesProperty); }
            set { SetValue(PlotNotesProperty, value); }
        }
        public static readonly DependencyProperty PlotNotesProperty = RegisterCollection<PlotNote>(nameof(PlotNotes));

        public IList<PlotMarker> PlotMarkers
        {
            get { return (IList<PlotMarker>)GetValue(PlotMarkersProperty); }
            set { SetValue(PlotMarkersProperty, value); }
        }
        public static readonly DependencyProperty PlotMarkersProperty = RegisterCollection<PlotMarker>(nameof(PlotMarkers));

        public IList<PlotYAxisLabel> PlotYAxisLabels
        {
            get { return (IList<PlotYAxisLabel>)GetValue(PlotYAxisLabelsProperty); }
            set { SetValue(PlotYAxisLabelsProperty, value); }
        }
        public static readonly DependencyProperty PlotYAxisLabelsProperty = RegisterCollection<PlotYAxisLabel>(nameof(PlotYAxisLabels));

        private static DependencyProperty Register<T>(string name, T defaultValue)
        {
            return DependencyProperty.Register(name, typeof(T), typeof(TL_SignalPlot),
                                               new PropertyMetadata(defaultValue, (d, e) => ((TL_SignalPlot)d).UpdateSignalPlot()));
        }

        /// <summary>
        /// A collection that raises CollectionChanged (such as an ObservableCollection) also
        /// redraws the plot when items are added, removed or cleared.
        /// </summary>
        private static DependencyProperty RegisterCollection<T>(string name)
        {
            return DependencyProperty.Register(name, typeof(IList<T>), typeof(TL_SignalPlot), new PropertyMetadata(null, OnCollectionPropertyChanged));
        }
        private static void OnCollectionPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            TL_SignalPlot plot = (TL_SignalPlot)d;
            if (e.OldValue is INotifyCollectionChanged oldCollection)
                oldCollection.CollectionChanged -= plot.Items_CollectionChanged;
            if (e.NewValue is INotifyCollectionChanged newCollection)
                newCollection.CollectionChanged += plot.Items_CollectionChanged;
            plot.UpdateSignalPlot();
        }
        /// <summary>
        /// Collections may change off the UI thread and item by item, so one redraw is queued on
        /// the control's dispatcher for a run of changes.
        /// </summary>
        private void Items_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            QueueRedraw();
        }
        private void QueueRedraw()
        {
            if (_redrawQueued)
                return;
            _redrawQueued = true;
            Dispatcher.BeginInvoke(new Action(() => { _redrawQueued = false; UpdateSignalPlot(); }));
        }

        #endregion

        /// <summary>
        /// Clears the canvas and draws everything again from the current property values and items.
        /// Nothing but the title is drawn while the control has no room or the x range is empty.
        /// </summary>
        public void UpdateSignalPlot()
        {
            _canvas.Children.Clear();
            SolidColorBrush axisBrush = Foreground as SolidColorBrush ?? Brushes.Black;

            double top = string.IsNullOrEmpty(Title) ? 8 : TitleHeight;
            double left = LeftMargin + (string.IsNullOrEmpty(VerticalAxisTitle) ? 0 : AxisTitleHeight);
            double plotWidth = ActualWidth - left - RightMargin;
            double plotHeight = ActualHeight - top - BottomOffset - (string.IsNullOrEmpty(HorizontalAxisTitle) ? 0 : AxisTitleHeight);
            double axisY = top + plotHeight;

            AddText(Title, (ActualWidth - TextSize(Title, FontSize + 2).Width) / 2, 2, axisBrush, FontSize + 2).FontWeight = FontWeights.Bold;
            if (plotWidth <= 0 || plotHeight <= 0)
                return;
            if (PlotHeight != plotHeight)
                SetCurrentValue(PlotHeightProperty, plotHeight);

            // y range: YMin..YMax, or the visible lines' own range while YMax is not above YMin.
            double yMin = YMin, yMax = YMax;
            if (yMax <= yMin && Lines != null)
            {
                yMin = double.MaxValue;
                yMax = double.MinValue;
                foreach (LineSeries line in Lines)
                {
                    if (line == null || !line.LineVisible)
                        continue;
                    yMin = Math.Min(yMin, line.MinValue);
                    yMax = Math.Max(yMax, line.MaxValue);
                }
            }
            if (XMax <= XMin || yMax <= yMin)
                return;

            double xScale = plotWidth / (XMax - XMin), yScale = plotHeight / (yMax - yMin);
            Func<double, double> toX = v => left + (v - XMin) * xScale;
            Func<double, double> toY = v => axisY - (v - yMin) * yScale;
            Func<Pos_Definition, double, double, double> posX = (type, value, pixel) => type == Pos_Definition.ID_PIXEL ? left + pixel : toX(value);
            Func<Pos_Definition, double, double, double> posY = (type, value, pixel) => type == Pos_Definition.ID_PIXEL ? axisY - pixel : toY(value);

            // titles of the axes
            Size size = TextSize(HorizontalAxisTitle, FontSize);
            AddText(HorizontalAxisTitle, left + (plotWidth - size.Width) / 2, axisY + BottomOffset, axisBrush, FontSize);
            TextBlock verticalTitle = AddText(VerticalAxisTitle, 0, 0, axisBrush, FontSize);
            verticalTitle.LayoutTransform = new RotateTransform(-90);
            size = TextSize(VerticalAxisTitle, FontSize);
            Canvas.SetTop(verticalTitle, top + (plotHeight - size.Width) / 2);

            // axes, with labelled large ticks and unlabelled half ticks between them
            _canvas.Children.Add(new Line { X1 = left, Y1 = top, X2 = left, Y2 = axisY, Stroke = axisBrush, StrokeThickness = 1 });
            _canvas.Children.Add(new Line { X1 = left, Y1 = axisY, X2 = left + plotWidth, Y2 = axisY, Stroke = axisBrush, StrokeThickness = 1 });
            double half = NiceStep(XMax - XMin, plotWidth / 60) / 2;
            for (long k = (long)Math.Ceiling(XMin / half - 1e-9); k * half <= XMax + half * 1e-9; k++)
            {
                string label = k % 2 == 0 ? (k * half).ToString("G6", CultureInfo.CurrentCulture) : "";
                XAxisItem item = new XAxisItem { LabelColor = axisBrush, LabelLocation = k * half, LargeScale = k % 2 == 0, HalfScale = k % 2 != 0, XAxisLabel = label, XAxisLabelVisible = k % 2 == 0 };
                Canvas.SetLeft(item._xAxisLabel, -TextSize(label, FontSize).Width / 2);
                Place(item, toX(k * half), axisY);
            }
            half = NiceStep(yMax - yMin, plotHeight / 40) / 2;
            for (long k = (long)Math.Ceiling(yMin / half - 1e-9); k * half <= yMax + half * 1e-9; k++)
            {
                string label = k % 2 == 0 ? (k * half).ToString("G6", CultureInfo.CurrentCulture) : "";
                AddYAxisItem(label, k * half, axisBrush, k % 2 == 0, left, toY(k * half), -14 - TextSize(label, FontSize).Width);
            }

            // lines, clipped to the plot area, with a legend check box for those that ask for one
            RectangleGeometry clip = new RectangleGeometry(new Rect(left, top - 1, plotWidth, plotHeight + 2));
            double legendTop = top;
            foreach (LineSeries line in Lines ?? new LineSeries[0])
            {
                if (line == null)
                    continue;
                if (line.CheckBoxVisible)
                {
                    CheckBox box = new CheckBox { Content = line.LineName, Foreground = line.LineBrush ?? axisBrush, IsChecked = line.LineVisible };
                    box.Click += (s, e) => { line.LineVisible = box.IsChecked == true; QueueRedraw(); };
                    Place(box, left + 8, legendTop);
                    legendTop += 18;
                }
                if (!line.LineVisible || line.LineData == null)
                    continue;
                Polyline polyline = new Polyline { Stroke = line.LineBrush ?? axisBrush, StrokeThickness = 1.5, Clip = clip };
                foreach (DataPoint p in line.LineData)
                {
                    if (p != null)
                        polyline.Points.Add(new Point(toX(p.DataIndex), toY(p.DataValue)));
                }
                _canvas.Children.Add(polyline);
            }

            // markers: line segments, dashed on request
            foreach (PlotMarker m in PlotMarkers ?? new PlotMarker[0])
            {
                if (m == null)
                    continue;
                _canvas.Children.Add(new Line
                {
                    X1 = posX(m.X_Pos_Type, m.X_Pos_Value1, m.X_Pos_Pixel1),
                    Y1 = posY(m.Y_Pos_Type, m.Y_Pos_Value1, m.Y_Pos_Pixel1),
                    X2 = posX(m.X_Pos_Type, m.X_Pos_Value2, m.X_Pos_Pixel2),
                    Y2 = posY(m.Y_Pos_Type, m.Y_Pos_Value2, m.Y_Pos_Pixel2),
                    Stroke = m.MarkerColor,
                    StrokeThickness = 1,
                    StrokeDashArray = m.DashedMarker ? new DoubleCollection { 4, 2 } : null
                });
            }

            // points: dots centred on their position, with their values as tooltip
            foreach (PlotPoint p in PlotPoints ?? new PlotPoint[0])
            {
                if (p == null)
                    continue;
                Ellipse dot = new Ellipse
                {
                    Width = p.PointSize,
                    Height = p.PointSize,
                    Fill = p.PointColor,
                    ToolTip = string.Format(CultureInfo.CurrentCulture, "{0} = {1:G6}, {2} = {3:G6}", p.XLabel, p.X_Pos_Value, p.YLabel, p.Y_Pos_Value)
                };
                Place(dot, posX(p.X_Pos_Type, p.X_Pos_Value, p.X_Pos_Pixel) - p.PointSize / 2, posY(p.Y_Pos_Type, p.Y_Pos_Value, p.Y_Pos_Pixel) - p.PointSize / 2);
            }

            // notes: text centred on their position
            foreach (PlotNote n in PlotNotes ?? new PlotNote[0])
            {
                if (n == null)
                    continue;
                double noteSize = n.NoteSize > 0 ? n.NoteSize : FontSize;
                size = TextSize(n.NoteString, noteSize);
                AddText(n.NoteString, posX(n.X_Pos_Type, n.X_Pos_Value, n.X_Pos_Pixel) - size.Width / 2,
                        posY(n.Y_Pos_Type, n.Y_Pos_Value, n.Y_Pos_Pixel) - size.Height / 2, n.NoteColor, noteSize);
            }

            // user y-axis labels: a large tick at their value, the label inside the plot area
            foreach (PlotYAxisLabel l in PlotYAxisLabels ?? new PlotYAxisLabel[0])
            {
                if (l != null)
                    AddYAxisItem(l.YAxisLabel, l.LabelLocation, l.LabelColor ?? axisBrush, true, left, toY(l.LabelLocation), 3);
            }
        }

        #region drawing helpers

        /// <summary>
        /// Adds a YAxisItem whose tick runs left from (x, y); labelLeft moves its label, which the
        /// item puts at its origin, and the label is centred on y.
        /// </summary>
        private void AddYAxisItem(string label, double value, SolidColorBrush brush, bool large, double x, double y, double labelLeft)
        {
            YAxisItem item = new YAxisItem { LabelColor = brush, LabelLocation = value, LargeScale = large, HalfScale = !large, YAxisLabel = label ?? "", YAxisLabelVisible = !string.IsNullOrEmpty(label) };
            Canvas.SetLeft(item._yAxisLabel, labelLeft);
            Canvas.SetTop(item._yAxisLabel, -TextSize(label, FontSize).Height / 2);
            Place(item, x, y);
        }

        private TextBlock AddText(string text, double x, double y, Brush brush, double fontSize)
        {
            TextBlock block = new TextBlock { Text = text ?? "", Foreground = brush, FontSize = fontSize };
            Place(block, x, y);
            return block;
        }

        private void Place(UIElement element, double x, double y)
        {
            Canvas.SetLeft(element, x);
            Canvas.SetTop(element, y);
            _canvas.Children.Add(element);
        }

        private Size TextSize(string text, double fontSize)
        {
            TextBlock block = new TextBlock { Text = text ?? "", FontFamily = FontFamily, FontSize = fontSize };
            block.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            return block.DesiredSize;
        }

        /// <summary>
        /// Tick step of 1, 2 or 5 times a power of ten giving at most about maxCount steps over the
        /// range.
        /// </summary>
        private static double NiceStep(double range, double maxCount)
        {
            double raw = range / Math.Max(1, maxCount);
            double magnitude = Math.Pow(10, Math.Floor(Math.Log10(raw)));
            double f = raw / magnitude;
            return (f <= 1 ? 1 : f <= 2 ? 2 : f <= 5 ? 5 : 10) * magnitude;
        }

        #endregion
    }
}
