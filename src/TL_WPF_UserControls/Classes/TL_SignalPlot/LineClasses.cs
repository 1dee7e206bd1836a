using MVVMFramework;
using System.Windows.Media;

namespace TL_WPF_UserControls.Classes.TL_SignalPlot
{
    /// <summary>
    /// One line of TL_SignalPlot, drawn through LineData with LineBrush while LineVisible is set.
    /// MinValue and MaxValue give the data's range; the plot takes its y range from them when its
    /// YMax is not above YMin. CheckBoxVisible shows a legend check box, labelled LineName, that
    /// switches LineVisible.
    /// </summary>
    public class LineSeries : ObservableObject
    {
        public LineSeries()
        {
            LineVisible = true;
        }

        //Properties
        public string LineName { get; set; }
        public SolidColorBrush LineBrush { get; set; }
        public DataPoint[] LineData { get; set; }
        public bool LineVisible { get; set; }
        public bool CheckBoxVisible { get; set; }
        public double MinValue { get; set; }
        public double MaxValue { get; set; }
    }

    /// <summary>
    /// One sample of a LineSeries: DataIndex is its x position and DataValue its y, both in
    /// domain units.
    /// </summary>
    public class DataPoint : ObservableObject
    {
        public DataPoint() { }

        //Properties
        public int DataIndex { get; set; }
        public double DataValue { get; set; }
    }
}
