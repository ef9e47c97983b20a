// Stand-in for the imaging platform's curve library (NovelMedical.Curves), which can't be had here.
// The chart shows its title and each curve's name and values as text.
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Media;

using NovelMedical.Curves.Common;
using NovelMedical.Curves.Plotter.Base;

namespace NovelMedical.Curves.Plotter.Base
{
    public class PointC
    {
        public double X { get; set; }
        public double Y { get; set; }
    }
}

namespace NovelMedical.Curves.Common
{
    public class NovelCurveStruct
    {
        public class NovelCurveChartInfo
        {
            public string CurveTitle { get; set; }
            public double XMinValue { get; set; }
            public double YMinValue { get; set; }
        }

        public class NovelCurveInfo
        {
            public Brush CurveColor { get; set; }
            public string Name { get; set; }
            public List<PointC> CurvePointCollection { get; set; }
        }
    }
}

namespace NovelMedical.Curves.Controls
{
    public class NovelCurveChart : UserControl
    {
        public void AddCurves(List<NovelCurveStruct.NovelCurveInfo> curves, NovelCurveStruct.NovelCurveChartInfo chartInfo)
        {
            StackPanel legend = new StackPanel();
            legend.Children.Add(new TextBlock { Text = chartInfo.CurveTitle });
            foreach (NovelCurveStruct.NovelCurveInfo curve in curves)
            {
                legend.Children.Add(new TextBlock { Text = curve.Name + ": " + string.Join(" ", curve.CurvePointCollection.Select(p => p.Y.ToString("F1"))), Foreground = curve.CurveColor });
            }
            Content = legend;
        }
    }
}
