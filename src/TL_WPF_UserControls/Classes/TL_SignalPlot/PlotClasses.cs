/*
 * Plain data objects for the items drawn on a signal plot: markers spanning two positions per
 * axis, text notes, single points and Y-axis labels. Each class derives from ObservableObject, but
 * its auto-properties call nothing on it when set. For each axis, Pos_Definition says whether the
 * Pixel fields or the Value fields hold the position, so both kinds of field coexist on every
 * item.
 */
using MVVMFramework;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using TL_WPF_UserControls.Classes;

namespace TL_WPF_UserControls.Classes.TL_SignalPlot
{
    /// <summary>
    /// A marker is given by two positions per axis (…1 and …2). The constructor sets nothing, so
    /// MarkerColor starts null until a caller assigns it.
    /// </summary>
    public class PlotMarker:ObservableObject
    {
        public PlotMarker() { }

        //Properties
        public System.Windows.Media.SolidColorBrush MarkerColor { get; set; }
        public bool DashedMarker { get; set; }
        /// <summary>
        /// Both position types start as ID_DOMAIN, the zero member of Pos_Definition, unless set
        /// to ID_PIXEL.
        /// </summary>
        public Pos_Definition X_Pos_Type { get; set; }
        public Pos_Definition Y_Pos_Type { get; set; }
        public double X_Pos_Pixel1 { get; set; }
        public double X_Pos_Pixel2 { get; set; }
        public double X_Pos_Value1 { get; set; }
        public double X_Pos_Value2 { get; set; }
        /// <summary>
        /// Y pixel positions are int while X pixel positions are double, in the marker, note and
        /// point classes alike.
        /// </summary>
        public int Y_Pos_Pixel1 { get; set; }
        public int Y_Pos_Pixel2 { get; set; }
        public double Y_Pos_Value1 { get; set; }
        public double Y_Pos_Value2 { get; set; }
    }

    public class PlotNote:ObservableObject
    {
        public PlotNote()
        {
            // Notes default to size 12 in black. The position types keep their zero default of
            // ID_DOMAIN.
            NoteSize = 12;
            NoteColor = Brushes.Black;
        }

        //Properties
        public string NoteString { get; set; }
        public System.Windows.Media.SolidColorBrush NoteColor { get; set; }
        public int NoteSize { get; set; }
        public Pos_Definition X_Pos_Type { get; set; }
        public Pos_Definition Y_Pos_Type { get; set; }
        public double X_Pos_Pixel { get; set; }
        public double X_Pos_Value { get; set; }
        public int Y_Pos_Pixel { get; set; }
        public double Y_Pos_Value { get; set; }
    }

    public class PlotPoint:ObservableObject
    {
        public PlotPoint()
        {
            // Only the colour gets a default. PointSize starts at 0 and PathPoints starts null.
            PointColor = Brushes.Black;
        }

        //Properties
        public System.Windows.Media.SolidColorBrush PointColor { get; set; }
        public double PointSize { get; set; }
        public Pos_Definition X_Pos_Type { get; set; }
        public Pos_Definition Y_Pos_Type { get; set; }
        public double X_Pos_Pixel { get; set; }
        public double X_Pos_Value { get; set; }
        public int Y_Pos_Pixel { get; set; }
        public double Y_Pos_Value { get; set; }
        public string XLabel { get; set; }
        public string YLabel { get; set; }
        public System.Windows.Media.PointCollection PathPoints { get; set; }
    }

    public class PlotYAxisLabel:ObservableObject
    {
        public PlotYAxisLabel() { }

        //Properties
        public System.Windows.Media.SolidColorBrush LabelColor { get; set; }
        public double LabelLocation { get; set; }
        public string YAxisLabel { get; set; }
    }

    /// <summary>
    /// ID_DOMAIN is the zero member, so it is the default for every position-type property above.
    /// </summary>
    public enum Pos_Definition
    {
        ID_DOMAIN,
        ID_PIXEL
    }
}
