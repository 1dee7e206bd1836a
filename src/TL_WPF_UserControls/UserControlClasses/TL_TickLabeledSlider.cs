/*
 * A WPF Slider subclass that adds dependency properties for track, thumb and tick-label styling,
 * records whether its thumb is being dragged, and keeps ThumbToolTip set to either the formatted
 * value or a user-supplied label. OnApplyTemplate finds the "TopTick" tick bar, and SetTickBar
 * copies the ApplyUserTickLabels flag and the UserTickLabels strings into it. SetTickBar runs
 * again whenever the label collection raises CollectionChanged. Until the template has been
 * applied, _tickBar is null and SetTickBar does nothing. Changing the gradient colours or the
 * background style rebuilds TrackBackground as a LinearGradientBrush, but only while
 * LinearGradientFill is selected.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace TL_WPF_UserControls.UserControlClasses
{
    public enum _TrackStyle
    {
        RectangularTrack,
        RectangularTrack2,
    }
    public enum _ThumbStyle
    {
        HairthinThumb,
        SquareThumb,
        RoundThumb
    }
    public enum _TrackBackgroundStyle
    {
        SolidBrush,
        LinearGradientFill
    }

    public class TL_TickLabeledSlider : Slider
    {
        /// <summary>
        /// Null until OnApplyTemplate finds a TickBar named "TopTick" in the template, so
        /// SetTickBar is a no-op before then or if the template lacks that part.
        /// </summary>
        private TickBar _tickBar;
        /// <summary>
        /// Holds the lambda subscribed to the current label collection, so the same delegate
        /// instance can be unsubscribed when the collection is replaced.
        /// </summary>
        private NotifyCollectionChangedEventHandler _userTickLabelsChangedHandler;
        /// <summary>
        /// Numeric format for the tooltip, rebuilt from DecimalPlace; "F0" matches DecimalPlace's
        /// default of 0, so values show with no decimals until it changes.
        /// </summary>
        private string _formatString = "F0";

        // TrackStyle
        public static readonly DependencyProperty TrackStyleProperty = DependencyProperty.Register(nameof(TrackStyle), typeof(_TrackStyle), typeof(TL_TickLabeledSlider),
                                                                                                   new PropertyMetadata(_TrackStyle.RectangularTrack));
        public _TrackStyle TrackStyle
        {
            get { return (_TrackStyle)GetValue(TrackStyleProperty); }
            set { SetValue(TrackStyleProperty, value); }
        }

        // TrackBackground
        public static readonly DependencyProperty TrackBackgroundProperty = DependencyProperty.Register(nameof(TrackBackground), typeof(Brush), typeof(TL_TickLabeledSlider),
                                                                                                                new PropertyMetadata(Brushes.Gray));
        public Brush TrackBackground
        {
            get { return (Brush)GetValue(TrackBackgroundProperty); }
            set { SetValue(TrackBackgroundProperty, value); }
        }

        // TrackBackgroundStyle
        public static readonly DependencyProperty TrackBackgroundStyleProperty = DependencyProperty.Register(nameof(TrackBackgroundStyle), typeof(_TrackBackgroundStyle), typeof(TL_TickLabeledSlider),
                                                                                new PropertyMetadata(_TrackBackgroundStyle.SolidBrush, OnTrackBackgroundStyleChanged));
        public _TrackBackgroundStyle TrackBackgroundStyle
        {
            get { return (_TrackBackgroundStyle)GetValue(TrackBackgroundStyleProperty); }
            set { SetValue(TrackBackgroundStyleProperty, value); }
        }
        /// <summary>
        /// Only the switch to LinearGradientFill does anything. Switching back to SolidBrush leaves
        /// the last gradient brush in TrackBackground until a brush is set again.
        /// </summary>
        private static void OnTrackBackgroundStyleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            switch ((d as TL_TickLabeledSlider).TrackBackgroundStyle)
            {
                case _TrackBackgroundStyle.SolidBrush:
                    break;
                case _TrackBackgroundStyle.LinearGradientFill:
                    (d as TL_TickLabeledSlider).CalculateLinearGradient();
                    break;
            }
        }

        // LinearGradientStartColor
        public static readonly DependencyProperty LinearGradientStartColorProperty = DependencyProperty.Register(nameof(LinearGradientStartColor), typeof(Color), typeof(TL_TickLabeledSlider),
                                                                                                    new PropertyMetadata(Colors.Gray, OnLinearGradientChanged));
        public Color LinearGradientStartColor
        {
            get { return (Color)GetValue(LinearGradientStartColorProperty); }
            set { SetValue(LinearGradientStartColorProperty, value); }
        }

        // LinearGradientStopColor
        public static readonly DependencyProperty LinearGradientStopColorProperty = DependencyProperty.Register(nameof(LinearGradientStopColor), typeof(Color), typeof(TL_TickLabeledSlider),
                                                                                                    new PropertyMetadata(Colors.Gray, OnLinearGradientChanged));
        public Color LinearGradientStopColor
        {
            get { return (Color)GetValue(LinearGradientStopColorProperty); }
            set { SetValue(LinearGradientStopColorProperty, value); }

        }
        /// <summary>
        /// Shared by both colour properties; a colour change while SolidBrush is selected is stored
        /// but not drawn until the style switches to LinearGradientFill.
        /// </summary>
        private static void OnLinearGradientChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if ((d as TL_TickLabeledSlider).TrackBackgroundStyle == _TrackBackgroundStyle.LinearGradientFill)
                (d as TL_TickLabeledSlider).CalculateLinearGradient();
        }

        // IsDragging
        public static readonly DependencyProperty IsDraggingProperty = DependencyProperty.Register(nameof(IsDragging), typeof(bool), typeof(TL_TickLabeledSlider),
                                                                                    new PropertyMetadata(false));
        /// <summary>
        /// Set to true and false by the class handlers for the thumb's DragStarted and
        /// DragCompleted events, so it reflects an active mouse drag rather than any change of
        /// Value.
        /// </summary>
        public bool IsDragging
        {
            get { return (bool)GetValue(IsDraggingProperty); }
            set { SetValue(IsDraggingProperty, value); }
        }

        // ThumbToolTip
        public static readonly DependencyProperty ThumbToolTipProperty = DependencyProperty.Register(nameof(ThumbToolTip), typeof(Object), typeof(TL_TickLabeledSlider));
        /// <summary>
        /// Written by OnApplyTemplate and OnValueChanged on every value change, so a value assigned
        /// from outside is replaced at the next value change.
        /// </summary>
        public Object ThumbToolTip
        {
            get { return GetValue(ThumbToolTipProperty); }
            set { SetValue(ThumbToolTipProperty, value); }
        }

        // ThumbStyle
        public static readonly DependencyProperty ThumbStyleProperty = DependencyProperty.Register(nameof(ThumbStyle), typeof(_ThumbStyle), typeof(TL_TickLabeledSlider),
                                                                                                   new PropertyMetadata(_ThumbStyle.RoundThumb));
        public _ThumbStyle ThumbStyle
        {
            get { return (_ThumbStyle)GetValue(ThumbStyleProperty); }
            set { SetValue(ThumbStyleProperty, value); }
        }

        public static readonly DependencyProperty ThumbBrushProperty = DependencyProperty.Register(nameof(ThumbBrush), typeof(Brush), typeof(TL_TickLabeledSlider),
                                                                                                    new PropertyMetadata(Brushes.Red));
        public Brush ThumbBrush
        {
            get { return (Brush)GetValue(ThumbBrushProperty); }
            set { SetValue(ThumbBrushProperty, value); }
        }
        public static readonly DependencyProperty RoundThumbInactiveBorderBrushProperty = DependencyProperty.Register(nameof(RoundThumbInactiveBorderBrush), typeof(Brush), typeof(TL_TickLabeledSlider),
                                                                                                    new PropertyMetadata(Brushes.Green));
        public Brush RoundThumbInactiveBorderBrush
        {
            get { return (Brush)GetValue(RoundThumbInactiveBorderBrushProperty); }
            set { SetValue(RoundThumbInactiveBorderBrushProperty, value); }
        }
        public static readonly DependencyProperty RoundThumbActiveBorderBrushProperty = DependencyProperty.Register(nameof(RoundThumbActiveBorderBrush), typeof(Brush), typeof(TL_TickLabeledSlider),
                                                                                                    new PropertyMetadata(Brushes.Green));
        public Brush RoundThumbActiveBorderBrush
        {
            get { return (Brush)GetValue(RoundThumbActiveBorderBrushProperty); }
            set { SetValue(RoundThumbActiveBorderBrushProperty, value); }
        }

        public static readonly DependencyProperty RoundThumbBorderThicknessProperty = DependencyProperty.Register(nameof(RoundThumbBorderThickness), typeof(int), typeof(TL_TickLabeledSlider),
                                                                                                    new PropertyMetadata(1));
        public int RoundThumbBorderThickness
        {
            get { return (int)GetValue(RoundThumbBorderThicknessProperty); }
            set { SetValue(RoundThumbBorderThicknessProperty, value); }
        }

        public static readonly DependencyProperty RoundThumbDiameterProperty = DependencyProperty.Register(nameof(RoundThumbDiameter), typeof(int), typeof(TL_TickLabeledSlider),
                                                                                                    new PropertyMetadata(16));
        public int RoundThumbDiameter
        {
            get { return (int)GetValue(RoundThumbDiameterProperty); }
            set { SetValue(RoundThumbDiameterProperty, value); }
        }

        // ApplyUserTickLabels
        public static readonly DependencyProperty ApplyUserTickLabelsProperty = DependencyProperty.Register(nameof(ApplyUserTickLabels), typeof(bool), typeof(TL_TickLabeledSlider),
                                                                                                    new PropertyMetadata(false));
        /// <summary>
        /// Read at each tooltip update and each SetTickBar call. Toggling it alone does not push
        /// the new flag to the tick bar until one of those runs.
        /// </summary>
        public bool ApplyUserTickLabels
        {
            get { return (bool)GetValue(ApplyUserTickLabelsProperty); }
            set { SetValue(ApplyUserTickLabelsProperty, value); }
        }

        // TickBar
        public static readonly DependencyProperty TickBarVisibilityProperty = DependencyProperty.Register(nameof(TickBarVisibility), typeof(Visibility), typeof(TL_TickLabeledSlider),
                                                                                                    new PropertyMetadata(Visibility.Visible));
        public Visibility TickBarVisibility
        {
            get { return (Visibility)GetValue(TickBarVisibilityProperty); }
            set { SetValue(TickBarVisibilityProperty, value); }
        }

        // UserTickLabels
        public static readonly DependencyProperty UserTickLabelsProperty = DependencyProperty.Register(nameof(UserTickLabels), typeof(ObservableCollection<string>), typeof(TL_TickLabeledSlider),
                                                                        new UIPropertyMetadata(null, OnUserTickLabelsChanged));
        public ObservableCollection<string> UserTickLabels
        {
            get { return (ObservableCollection<string>)GetValue(UserTickLabelsProperty); }
            set { SetValue(UserTickLabelsProperty, value); }
        }
        /// <summary>
        /// Replacing the collection does not refresh the tick bar by itself; the tick bar picks up
        /// the new strings on the collection's first CollectionChanged or the next template
        /// application.
        /// </summary>
        private static void OnUserTickLabelsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The previous handler is read before the new one is assigned, because the
            // subscription below overwrites the field. Reading it afterwards would unsubscribe the
            // new delegate instead of the old one.
            TL_TickLabeledSlider slider = d as TL_TickLabeledSlider;
            // The handler added to the old collection, kept so that it can be removed below.
            NotifyCollectionChangedEventHandler oldHandler = slider._userTickLabelsChangedHandler;

            // Add CollectionChanged handler
            if (e.NewValue != null)
            {
                // The lambda both subscribes and is stored in the field. It captures the slider,
                // so every change to this collection calls SetTickBar on that slider.
                if (e.NewValue is INotifyCollectionChanged)
                    (e.NewValue as INotifyCollectionChanged).CollectionChanged += slider._userTickLabelsChangedHandler = (collection, args) => UserTickLabels_CollectionChanged(slider, args, (IEnumerable<string>)e.NewValue);
            }

            // Remove CollectionChanged handler
            if (e.OldValue != null)
            {
                // Unsubscribing from the old collection stops its later edits from updating this
                // slider's tick bar.
                if (e.OldValue is INotifyCollectionChanged)
                    (e.OldValue as INotifyCollectionChanged).CollectionChanged -= oldHandler;
            }
        }
        /// <summary>
        /// Only the sender is used: each change rebuilds the whole tick-bar label list, whatever
        /// the change was.
        /// </summary>
        private static void UserTickLabels_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e, IEnumerable<string> labels)
        {
            TL_TickLabeledSlider control = (TL_TickLabeledSlider)sender;
            control.SetTickBar();
        }

        // DecimalPlace
        public static readonly DependencyProperty DecimalPlaceProperty = DependencyProperty.Register(nameof(DecimalPlace), typeof(int), typeof(TL_TickLabeledSlider),
                                                                                                    new PropertyMetadata(0, OnDecimalPlaceChanged));
        public int DecimalPlace
        {
            get { return (int)GetValue(DecimalPlaceProperty); }
            set
            {
                SetValue(DecimalPlaceProperty, value);
            }
        }
        /// <summary>
        /// Builds a standard .NET fixed-point format, e.g. DecimalPlace 2 gives "F2", so 3.14159
        /// shows as "3.14". The tooltip keeps its old text until the value next changes.
        /// </summary>
        private static void OnDecimalPlaceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as TL_TickLabeledSlider)._formatString = "F" + e.NewValue.ToString();
        }

        /// <summary>
        /// Overriding DefaultStyleKey makes WPF look up the theme style keyed by this type instead
        /// of the plain Slider style.
        /// </summary>
        static TL_TickLabeledSlider()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(TL_TickLabeledSlider), new FrameworkPropertyMetadata(typeof(TL_TickLabeledSlider)));

            // Class handlers receive the DragStarted and DragCompleted events that bubble up from
            // the Thumb inside the template, for every instance of the slider, without a
            // per-instance subscription.
            EventManager.RegisterClassHandler(typeof(TL_TickLabeledSlider), Thumb.DragStartedEvent, new DragStartedEventHandler(OnDragStartedEvent));
            EventManager.RegisterClassHandler(typeof(TL_TickLabeledSlider), Thumb.DragCompletedEvent, new DragCompletedEventHandler(OnDragCompletedEvent));
        }
        /// <summary>
        /// Runs each time a template is applied, so _tickBar is re-fetched and the tooltip and tick
        /// labels are set for the current value before any value change happens.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Set the TickBar
            _tickBar = this.GetTemplateChild("TopTick") as TickBar;

            // Set the ThumbToolTip
            int labelIndex = (int)((Value - Minimum) / TickFrequency) + 1;
            if ((Value - Minimum) % TickFrequency == 0)
                labelIndex -= 1;
            // User labels are used only when the flag is on and a collection exists. Otherwise the
            // value is formatted with _formatString.
            if (ApplyUserTickLabels && UserTickLabels != null)
                ThumbToolTip = UserTickLabels[labelIndex];
            else
                ThumbToolTip = Value.ToString(_formatString);

            SetTickBar();
        }
        /// <summary>
        /// Repeats the index calculation from OnApplyTemplate, so both must stay in step for the
        /// tooltip to show the same label at load and after a move.
        /// </summary>
        protected override void OnValueChanged(double oldValue, double newValue)
        {
            base.OnValueChanged(oldValue, newValue);
            // A value exactly on a tick uses that tick's label, and a value just past it uses the
            // next tick's label, e.g. 10 gives index 1 and 10.5 gives index 2 with TickFrequency
            // 10.
            int labelIndex = (int)((newValue - Minimum) / TickFrequency) + 1;
            if ((newValue - Minimum) % TickFrequency == 0)
                labelIndex -= 1;
            if (ApplyUserTickLabels && UserTickLabels != null)
                ThumbToolTip = UserTickLabels[labelIndex];
            else
                ThumbToolTip = newValue.ToString(_formatString);
        }
        /// <summary>
        /// The static class handler fires for any sender registered under this type. The pattern
        /// test forwards only to a TL_TickLabeledSlider instance.
        /// </summary>
        private static void OnDragStartedEvent(object sender, DragStartedEventArgs e)
        {
            if (sender is TL_TickLabeledSlider t)
            {
                t.OnDragStartedEvent(e);
            }
        }
        private void OnDragStartedEvent(DragStartedEventArgs e)
        {
            IsDragging = true;
        }
        /// <summary>
        /// Paired with the drag-start handler so that IsDragging returns to false when the thumb is
        /// released.
        /// </summary>
        private static void OnDragCompletedEvent(object sender, DragCompletedEventArgs e)
        {
            if (sender is TL_TickLabeledSlider t)
            {
                t.OnDragCompletedEvent(e);
            }
        }
        private void OnDragCompletedEvent(DragCompletedEventArgs e)
        {
            IsDragging = false;
        }

        /// <summary>
        /// Replaces TrackBackground outright, so any brush set earlier is lost while the gradient
        /// style is active. The orientation is read only when a colour or the style changes, so switching
        /// orientation later keeps the old direction.
        /// </summary>
        private void CalculateLinearGradient()
        {                

            LinearGradientBrush lbr = new LinearGradientBrush();

            // Relative coordinates: horizontal runs left to right, so the start colour sits at the
            // Minimum end of a normal horizontal slider.
            if (Orientation == System.Windows.Controls.Orientation.Horizontal)
            {
                lbr.StartPoint = new Point(0, 0.5);
                lbr.EndPoint = new Point(1, 0.5);

                lbr.GradientStops.Add(new GradientStop(LinearGradientStartColor, 0));
                lbr.GradientStops.Add(new GradientStop(LinearGradientStopColor, 1));
            }
            else
            {
                // Y = 1 is the bottom edge, so the vertical gradient runs bottom to top, with the
                // start colour at the bottom where a vertical slider normally has its Minimum.
                lbr.StartPoint = new Point(0.5, 1);
                lbr.EndPoint = new Point(0.5, 0);

                lbr.GradientStops.Add(new GradientStop(LinearGradientStartColor, 0));
                lbr.GradientStops.Add(new GradientStop(LinearGradientStopColor, 1));
            }

            // Setting the property from code replaces any brush bound or set on TrackBackground,
            // as noted in the summary.
            TrackBackground = lbr;
        }

        /// <summary>
        /// Pushes the ApplyUserTickLabels flag and a fresh copy of the labels to the template's
        /// tick bar, which is treated as Classes.TL_TickBar.
        /// </summary>
        private void SetTickBar()
        {
            if (_tickBar != null)
            {
                (_tickBar as Classes.TL_TickBar).ApplyUserTickLabels = ApplyUserTickLabels;

                // A new List is built on each call, so the tick bar holds a snapshot. Later edits
                // reach it only through another CollectionChanged-triggered call. A null
                // collection yields an empty list, not null.
                List<string> labels = new List<string>();
                if (UserTickLabels != null)
                    foreach (string ticklabel in UserTickLabels)
                        labels.Add(ticklabel);

                (_tickBar as Classes.TL_TickBar).UserTickLabels = labels;
            }
        }
    }
}
