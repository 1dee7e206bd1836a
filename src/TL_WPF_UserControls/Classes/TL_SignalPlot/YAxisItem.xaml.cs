/*
 * The vertical-axis counterpart of the tick control. SmallScale, HalfScale and LargeScale are kept
 * mutually exclusive, and the active one sets how far left the tick on _yAxisLine extends. A flag
 * turning true clears its two siblings under the _isInternalSet guard, and then SetYLabelPoint
 * rewrites the line's second point. The remaining properties carry the label's text, colour,
 * location and visibility.
 */
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows;

namespace TL_WPF_UserControls.Classes.TL_SignalPlot
{
    public partial class YAxisItem : UserControl
    {
        /// <summary>
        /// Guard flag: set only for the span in which a callback resets the sibling flags, so their
        /// own callbacks skip both the clearing and the redraw.
        /// </summary>
        private bool _isInternalSet;
        public YAxisItem()
        {
            _isInternalSet = false;
            // SetYLabelPoint indexes _yAxisLine.Points, which exists only after
            // InitializeComponent. With every flag false it yields a zero-length tick.
            InitializeComponent();
            SetYLabelPoint();
        }
        //Properties
        public SolidColorBrush LabelColor
        {
            get { return (SolidColorBrush)GetValue(LabelColorProperty); }
            set { SetValue(LabelColorProperty, value); }
        }
        public static readonly DependencyProperty LabelColorProperty =
        DependencyProperty.Register("LabelColor", typeof(SolidColorBrush), typeof(YAxisItem), new PropertyMetadata(Brushes.Black));

        public double LabelLocation
        {
            get { return (double)GetValue(LabelLocationProperty); }
            set { SetValue(LabelLocationProperty, value); }
        }
        /// <summary>
        /// The double literal matters: WPF throws on registration if the default value's type does
        /// not match typeof(double).
        /// </summary>
        public static readonly DependencyProperty LabelLocationProperty =
        DependencyProperty.Register("LabelLocation", typeof(double), typeof(YAxisItem), new PropertyMetadata(0.0));

        public bool SmallScale
        {
            get { return (bool)GetValue(SmallScaleProperty); }
            set { SetValue(SmallScaleProperty, value); }
        }
        public static readonly DependencyProperty SmallScaleProperty =
        DependencyProperty.Register("SmallScale", typeof(bool), typeof(YAxisItem), new PropertyMetadata(false, new PropertyChangedCallback(SmallScaleValueChanged)));
        private static void SmallScaleValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            YAxisItem s = d as YAxisItem;
            if (s != null)
                s.SmallScaleValueChanged((bool)e.OldValue, (bool)e.NewValue);
        }
        /// <summary>
        /// Turning a flag off leaves its siblings alone and just redraws. If none remains set, the
        /// point becomes (0,-0.5). WPF invokes these callbacks only when the stored value actually
        /// changes.
        /// </summary>
        protected void SmallScaleValueChanged(bool oldValue, bool newValue)
        {
            if (!_isInternalSet)
            {
                if (SmallScale)
                {
                    _isInternalSet = true;
                    HalfScale = false;
                    LargeScale = false;
                    _isInternalSet = false;
                }
                SetYLabelPoint();
            }
        }


        public bool HalfScale
        {
            get { return (bool)GetValue(HalfScaleProperty); }
            set { SetValue(HalfScaleProperty, value); }
        }
        public static readonly DependencyProperty HalfScaleProperty =
        DependencyProperty.Register("HalfScale", typeof(bool), typeof(YAxisItem), new PropertyMetadata(false, new PropertyChangedCallback(HalfScaleValueChanged)));
        private static void HalfScaleValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            YAxisItem s = d as YAxisItem;
            if (s != null)
                s.HalfScaleValueChanged((bool)e.OldValue, (bool)e.NewValue);
        }
        /// <summary>
        /// Trace: SmallScale true, then HalfScale set true. The guard is raised, SmallScale becomes
        /// false and its callback exits early, LargeScale is already false so nothing fires, the
        /// guard is lowered, and SetYLabelPoint gives (-7,-0.5).
        /// </summary>
        protected void HalfScaleValueChanged(bool oldValue, bool newValue)
        {
            if (!_isInternalSet)
            {
                if (HalfScale)
                {
                    _isInternalSet = true;
                    SmallScale = false;
                    LargeScale = false;
                    _isInternalSet = false;
                }
                SetYLabelPoint();
            }
        }

        public bool LargeScale
        {
            get { return (bool)GetValue(LargeScaleProperty); }
            set { SetValue(LargeScaleProperty, value); }
        }
        public static readonly DependencyProperty LargeScaleProperty =
        DependencyProperty.Register("LargeScale", typeof(bool), typeof(YAxisItem), new PropertyMetadata(false, new PropertyChangedCallback(LargeScaleValueChanged)));
        private static void LargeScaleValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            YAxisItem s = d as YAxisItem;
            if (s != null)
                s.LargeScaleValueChanged((bool)e.OldValue, (bool)e.NewValue);
        }
        protected void LargeScaleValueChanged(bool oldValue, bool newValue)
        {
            if (!_isInternalSet)
            {
                if (LargeScale)
                {
                    _isInternalSet = true;
                    SmallScale = false;
                    HalfScale = false;
                    _isInternalSet = false;
                }
                SetYLabelPoint();
            }
        }

        /// <summary>
        /// The tick grows leftward: x is -3, -7 or -12 for small, half or large. Every case keeps y
        /// at -0.5, and the first matching flag in that order wins.
        /// </summary>
        private void SetYLabelPoint()
        {
            if (SmallScale)
                _yAxisLine.Points[1] = new Point(-3, -0.5);
            else if (HalfScale)
                _yAxisLine.Points[1] = new Point(-7, -0.5);
            else if (LargeScale)
                _yAxisLine.Points[1] = new Point(-12, -0.5);
            else
                _yAxisLine.Points[1] = new Point(0, -0.5);
        }

        public string YAxisLabel
        {
            get { return (string)GetValue(YAxisLabelProperty); }
            set { SetValue(YAxisLabelProperty, value); }
        }
        public static readonly DependencyProperty YAxisLabelProperty =
        DependencyProperty.Register("YAxisLabel", typeof(string), typeof(YAxisItem), new PropertyMetadata(""));

        public bool YAxisLabelVisible
        {
            get { return (bool)GetValue(YAxisLabelVisibleProperty); }
            set { SetValue(YAxisLabelVisibleProperty, value); }
        }
        /// <summary>
        /// Visible by default, and YAxisLabel defaults to the empty string.
        /// </summary>
        public static readonly DependencyProperty YAxisLabelVisibleProperty =
        DependencyProperty.Register("YAxisLabelVisible", typeof(bool), typeof(YAxisItem), new PropertyMetadata(true));

        
    }
}
