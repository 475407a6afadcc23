// Stand-in for the Microcharts and Microcharts.Forms packages (not served by NuGet here): only the members LanreDex calls; charts keep their entries and settings, and draw nothing.
using System.Collections.Generic;
using SkiaSharp;
using Xamarin.Forms;

namespace Microcharts
{
    public enum LineMode
    {
        Spline
    }

    public enum PointMode
    {
        None,
        Circle
    }

    public enum Orientation
    {
        Horizontal,
        Vertical
    }

    public class Entry
    {
        public Entry(float value)
        {
            Value = value;
        }

        public float Value { get; }

        public string Label { get; set; }

        public string ValueLabel { get; set; }

        public SKColor Color { get; set; }
    }

    public abstract class Chart
    {
        public IEnumerable<Entry> Entries { get; set; } = new List<Entry>();

        public SKColor LabelColor { get; set; }

        public SKColor BackgroundColor { get; set; }

        public float LabelTextSize { get; set; }

        public bool IsAnimated { get; set; }

        public Orientation LabelOrientation { get; set; }

        public Orientation ValueLabelOrientation { get; set; }

        public SKTypeface LabelsTypeface { get; set; }

        public PointMode PointMode { get; set; }
    }

    public class LineChart : Chart
    {
        public LineMode LineMode { get; set; }

        public float LineSize { get; set; }

        public float PointSize { get; set; }
    }

    public class BarChart : Chart
    {
        public byte BarAreaAlpha { get; set; }

        public float MaxValue { get; set; }
    }
}

namespace Microcharts.Forms
{
    public class ChartView : View
    {
        public static readonly BindableProperty ChartProperty = BindableProperty.Create(nameof(Chart), typeof(Chart), typeof(ChartView));

        public Chart Chart
        {
            get
            {
                return (Chart)GetValue(ChartProperty);
            }
            set
            {
                SetValue(ChartProperty, value);
            }
        }

        /// <summary>
        /// What the chart would draw, as the phone shows it: each entry's label and value label.
        /// </summary>
        public string Text => Chart == null ? null : string.Join("; ", System.Linq.Enumerable.Select(Chart.Entries, e => e.Label + ": " + (e.ValueLabel ?? e.Value.ToString())));
    }
}
