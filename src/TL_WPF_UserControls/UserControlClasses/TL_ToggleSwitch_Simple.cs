using System;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace TL_WPF_UserControls.UserControlClasses
{
    /// <summary>
    /// Two-state switch: a ToggleButton (click toggles IsChecked, which binds two-way by default)
    /// drawn by its Generic.xaml template as a rounded track with a round knob. The knob, template
    /// part "PART_Thumb", sits left when unchecked and right when checked, and slides there over
    /// AnimationDuration seconds.
    /// </summary>
    public class TL_ToggleSwitch_Simple : ToggleButton
    {
        private FrameworkElement _thumb;
        private readonly TranslateTransform _shift = new TranslateTransform();

        // AnimationDuration
        /// <summary>
        /// Seconds the knob takes to slide; the default 0 moves it at once.
        /// </summary>
        public static readonly DependencyProperty AnimationDurationProperty = DependencyProperty.Register(nameof(AnimationDuration), typeof(double), typeof(TL_ToggleSwitch_Simple),
                                                                                new PropertyMetadata(0.0));
        public double AnimationDuration
        {
            get { return (double)GetValue(AnimationDurationProperty); }
            set { SetValue(AnimationDurationProperty, value); }
        }

        static TL_ToggleSwitch_Simple()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(TL_ToggleSwitch_Simple), new FrameworkPropertyMetadata(typeof(TL_ToggleSwitch_Simple)));
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            _thumb = GetTemplateChild("PART_Thumb") as FrameworkElement;
            if (_thumb != null)
                _thumb.RenderTransform = _shift;
            MoveThumb(0);
        }
        protected override void OnChecked(RoutedEventArgs e)
        {
            base.OnChecked(e);
            MoveThumb(AnimationDuration);
        }
        protected override void OnUnchecked(RoutedEventArgs e)
        {
            base.OnUnchecked(e);
            MoveThumb(AnimationDuration);
        }
        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            // The checked offset depends on the width, known only after layout.
            base.OnRenderSizeChanged(sizeInfo);
            MoveThumb(0);
        }

        /// <summary>
        /// Checked puts the knob against the right inner edge of the border; unchecked (or null)
        /// puts it back at its template position.
        /// </summary>
        private void MoveThumb(double seconds)
        {
            if (_thumb == null)
                return;
            double to = 0;
            if (IsChecked == true)
                to = Math.Max(0, ActualWidth - BorderThickness.Left - BorderThickness.Right - _thumb.ActualWidth - _thumb.Margin.Left - _thumb.Margin.Right);
            _shift.BeginAnimation(TranslateTransform.XProperty, new DoubleAnimation(to, TimeSpan.FromSeconds(Math.Max(0, seconds))));
        }
    }
}
