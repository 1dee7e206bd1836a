/*
 * Draws caller-supplied text labels next to the ticks of a WPF TickBar. Both properties use
 * AffectsRender, so assigning either one schedules a new OnRender. OnRender draws the base ticks
 * first. It then walks the labels in order and gives each one a value along the bar, Minimum plus
 * its index times TickFrequency. Each value becomes a pixel position and is drawn as text beside
 * the bar.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Media;

namespace TL_WPF_UserControls.Classes
{
    /// <summary>
    /// TickBar that, while ApplyUserTickLabels is set, writes UserTickLabels beside its ticks: the
    /// first label at Minimum, the next ones every TickFrequency, on the Placement side of the bar
    /// (above for Top, below for Bottom, left for Left, right for Right).
    /// </summary>
    public class TL_TickBar : TickBar
    {
        public static readonly DependencyProperty ApplyUserTickLabelsProperty = DependencyProperty.Register(nameof(ApplyUserTickLabels), typeof(bool), typeof(TL_TickBar),
                                                                                new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsRender));
        public bool ApplyUserTickLabels
        {
            get { return (bool)GetValue(ApplyUserTickLabelsProperty); }
            set { SetValue(ApplyUserTickLabelsProperty, value); }
        }

        /// <summary>
        /// Only a new collection assigned here re-renders; adding to or removing from the current
        /// collection does not change the property value.
        /// </summary>
        public static readonly DependencyProperty UserTickLabelsProperty = DependencyProperty.Register(nameof(UserTickLabels), typeof(IEnumerable<string>), typeof(TL_TickBar),
                                                                                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));
        public IEnumerable<string> UserTickLabels
        {
            get { return (IEnumerable<string>)GetValue(UserTickLabelsProperty); }
            set { SetValue(UserTickLabelsProperty, value); }
        }

        /// <summary>
        /// Labels past Maximum are not drawn. Positions follow TickBar's own rule: ReservedSpace/2
        /// in from each end, Minimum at the left (horizontal) or bottom (vertical) unless
        /// IsDirectionReversed.
        /// </summary>
        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);
            // With TickFrequency 0 every label would fall on Minimum, and with Maximum equal to
            // Minimum the fraction below would divide by zero.
            if (!ApplyUserTickLabels || UserTickLabels == null || TickFrequency <= 0 || Maximum <= Minimum)
                return;

            bool horizontal = Placement == TickBarPlacement.Top || Placement == TickBarPlacement.Bottom;
            double length = (horizontal ? ActualWidth : ActualHeight) - ReservedSpace;
            Typeface typeface = new Typeface(TextElement.GetFontFamily(this), FontStyles.Normal, FontWeights.Normal, FontStretches.Normal);
            double pixelsPerDip = VisualTreeHelper.GetDpi(this).PixelsPerDip;
            int i = 0;
            foreach (string label in UserTickLabels)
            {
                // Labels are matched to values by order. With Minimum 0, TickFrequency 2.5 and
                // Maximum 10, five labels fit (0 to 10); the sixth would sit at 12.5 and ends the
                // loop.
                double value = Minimum + i++ * TickFrequency;
                if (value > Maximum)
                    break;

                double fraction = (value - Minimum) / (Maximum - Minimum);
                // Screen y grows downward, so a vertical bar flips the fraction unless reversed.
                // Example: ActualHeight 110, ReservedSpace 10, range 0..10, value 2.5 gives
                // fraction 0.25, flipped to 0.75, so pos = 5 + 0.75 * 100 = 80.
                if (IsDirectionReversed == horizontal)
                    fraction = 1 - fraction;
                double pos = ReservedSpace / 2 + fraction * length;

                // A null label draws as empty text, and a null Fill falls back to black.
                FormattedText text = new FormattedText(label ?? "", CultureInfo.CurrentCulture, FlowDirection.LeftToRight, typeface,
                                                       TextElement.GetFontSize(this), Fill ?? Brushes.Black, pixelsPerDip);
                Point origin;
                switch (Placement)
                {
                    // Each label is centred on pos along the bar and placed just outside the bar's
                    // bounds, 1 pixel above or below or 2 pixels to the side.
                    case TickBarPlacement.Top: origin = new Point(pos - text.Width / 2, -text.Height - 1); break;
                    case TickBarPlacement.Bottom: origin = new Point(pos - text.Width / 2, ActualHeight + 1); break;
                    case TickBarPlacement.Left: origin = new Point(-text.Width - 2, pos - text.Height / 2); break;
                    default: origin = new Point(ActualWidth + 2, pos - text.Height / 2); break;
                }
                dc.DrawText(text, origin);
            }
        }
    }
}
