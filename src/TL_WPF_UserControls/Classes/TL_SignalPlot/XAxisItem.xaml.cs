/*
 * A tick mark for a horizontal axis whose length comes from three mutually exclusive flags:
 * SmallScale, HalfScale and LargeScale. Whenever a flag turns true, its callback clears the other
 * two. SetXLabelPoint then moves the second point of _xAxisLine straight down by 3, 7 or 12 units,
 * or by 0 when no flag is set. The _isInternalSet field stops the clearing from running the other
 * callbacks. Label text, colour, location and visibility are plain dependency properties with no
 * callbacks.
 */
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows;

namespace TL_WPF_UserControls.Classes.TL_SignalPlot
{
    public partial class XAxisItem : UserControl
    {
        /// <summary>
        /// True only while one callback is clearing the other two flags. The callbacks those clears
        /// trigger see it and do nothing, so each outside change runs SetXLabelPoint once.
        /// </summary>
        private bool _isInternalSet;
        public XAxisItem()
        {
            _isInternalSet = false;
            // InitializeComponent must run first, because it creates _xAxisLine, which
            // SetXLabelPoint indexes. All flags start false, so the tick starts at zero length.
            InitializeComponent();
            SetXLabelPoint();
        }
        //Properties
        public SolidColorBrush LabelColor
        {
            get { return (SolidColorBrush)GetValue(LabelColorProperty); }
            set { SetValue(LabelColorProperty, value); }
        }
        public static readonly DependencyProperty LabelColorProperty =
        DependencyProperty.Register("LabelColor", typeof(SolidColorBrush), typeof(XAxisItem), new PropertyMetadata(Brushes.Black));

        public double LabelLocation
        {
            get { return (double)GetValue(LabelLocationProperty); }
            set { SetValue(LabelLocationProperty, value); }
        }
        /// <summary>
        /// The default is written as 0.0 because WPF rejects a registration whose default value's
        /// type differs from the property type, and an int 0 would fail.
        /// </summary>
        public static readonly DependencyProperty LabelLocationProperty =
        DependencyProperty.Register("LabelLocation", typeof(double), typeof(XAxisItem), new PropertyMetadata(0.0));

        public bool SmallScale
        {
            get { return (bool)GetValue(SmallScaleProperty); }
            set { SetValue(SmallScaleProperty, value); }
        }
        public static readonly DependencyProperty SmallScaleProperty =
        DependencyProperty.Register("SmallScale", typeof(bool), typeof(XAxisItem), new PropertyMetadata(false, new PropertyChangedCallback(SmallScaleValueChanged)));
        private static void SmallScaleValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            XAxisItem s = d as XAxisItem;
            if (s != null)
                s.SmallScaleValueChanged((bool)e.OldValue, (bool)e.NewValue);
        }
        /// <summary>
        /// Setting SmallScale to false clears nothing and only recomputes the point, so with all
        /// flags false the tick collapses to (0,0). Callbacks fire only on real value changes, so
        /// clearing an already-false flag triggers nothing.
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
                SetXLabelPoint();
            }
        }


        public bool HalfScale
        {
            get { return (bool)GetValue(HalfScaleProperty); }
            set { SetValue(HalfScaleProperty, value); }
        }
        public static readonly DependencyProperty HalfScaleProperty =
        DependencyProperty.Register("HalfScale", typeof(bool), typeof(XAxisItem), new PropertyMetadata(false, new PropertyChangedCallback(HalfScaleValueChanged)));
        private static void HalfScaleValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            XAxisItem s = d as XAxisItem;
            if (s != null)
                s.HalfScaleValueChanged((bool)e.OldValue, (bool)e.NewValue);
        }
        /// <summary>
        /// Example: with LargeScale true, setting HalfScale true raises the flag, leaves SmallScale
        /// unchanged, and sets LargeScale false, whose callback returns at the guard. The flag is
        /// then dropped, and SetXLabelPoint sets (0,7).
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
                SetXLabelPoint();
            }
        }

        public bool LargeScale
        {
            get { return (bool)GetValue(LargeScaleProperty); }
            set { SetValue(LargeScaleProperty, value); }
        }
        public static readonly DependencyProperty LargeScaleProperty =
        DependencyProperty.Register("LargeScale", typeof(bool), typeof(XAxisItem), new PropertyMetadata(false, new PropertyChangedCallback(LargeScaleValueChanged)));
        private static void LargeScaleValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            XAxisItem s = d as XAxisItem;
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
                SetXLabelPoint();
            }
        }

        /// <summary>
        /// Checks the flags in order small, half, large. Only Points[1] is replaced, and Points[0]
        /// is left where the XAML put it.
        /// </summary>
        private void SetXLabelPoint()
        {
            if (SmallScale)
                _xAxisLine.Points[1] = new Point(0, 3);
            else if (HalfScale)
                _xAxisLine.Points[1] = new Point(0, 7);
            else if (LargeScale)
                _xAxisLine.Points[1] = new Point(0, 12);
            else
                _xAxisLine.Points[1] = new Point(0, 0);
        }

        public string XAxisLabel
        {
            get { return (string)GetValue(XAxisLabelProperty); }
            set { SetValue(XAxisLabelProperty, value); }
        }
        public static readonly DependencyProperty XAxisLabelProperty =
        DependencyProperty.Register("XAxisLabel", typeof(string), typeof(XAxisItem), new PropertyMetadata(""));

        public bool XAxisLabelVisible
        {
            get { return (bool)GetValue(XAxisLabelVisibleProperty); }
            set { SetValue(XAxisLabelVisibleProperty, value); }
        }
        /// <summary>
        /// The label starts visible, with empty text.
        /// </summary>
        public static readonly DependencyProperty XAxisLabelVisibleProperty =
        DependencyProperty.Register("XAxisLabelVisible", typeof(bool), typeof(XAxisItem), new PropertyMetadata(true));

        
    }
}
