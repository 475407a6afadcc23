/*
 * Builds a Microcharts bar or line chart from the given entries and shows it in the XAML-defined
 * chartView, sizing the stacker container to the entry count. The constructor makes the chart,
 * applies the label colour, then touches stacker and chartView only after InitializeComponent has
 * created them.
 */
using System;
using System.Collections.Generic;
using Microcharts;
using Microcharts.Forms;
using SkiaSharp;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LanreDex.Views.MAC1.LoginView.MAC1.MapView
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChartView : ContentView
    {
        private const string GreenHex = "#41A250";

        Microcharts.Chart chart;

        public ChartView(List<Microcharts.Entry> entries = null,string lableColorStr = GreenHex, bool isLineChart = false)
        {
            // The bar chart is always built first and is simply discarded when a line chart is
            // requested.
            chart = new BarChart
            {
                LabelOrientation = Orientation.Horizontal,
                LabelsTypeface = SKTypeface.FromFamilyName("Roboto-Light"),
                ValueLabelOrientation = Orientation.Horizontal,
                IsAnimated = true,
                BarAreaAlpha = 60,
                BackgroundColor = SKColors.Transparent,
                LabelTextSize = 26,
                LabelColor = SKColor.Parse(GreenHex),
                PointMode = PointMode.None,
                MaxValue = 1
            };

            InitializeComponent();

            if (isLineChart)
            {
                // None of the bar-only settings, such as MaxValue or BarAreaAlpha, carry over to
                // this line chart.
                chart = new LineChart
                {
                    LabelOrientation = Orientation.Vertical,
                    IsAnimated = true,
                    LabelsTypeface = SKTypeface.FromFamilyName("Roboto-Light"),
                    ValueLabelOrientation = Orientation.Vertical,
                    BackgroundColor = SKColors.Transparent,
                    LabelTextSize = 26,
                    LabelColor = SKColor.Parse(lableColorStr),
                    PointMode = PointMode.Circle,
                    PointSize = 12,
                    LineMode = LineMode.Spline,
                    LineSize = 12,
                };
            }

            // For the bar chart this replaces the fixed green label colour with the caller's
            // colour.
            chart.LabelColor = SKColor.Parse(lableColorStr);

            if (entries != null)
            {
                // Gives 50 units of width per entry, so 6 entries request a width of 300.
                stacker.WidthRequest = (50 * entries.Count);

                // With zero or one entry, the width is fixed at 200 and the chart is centred
                // instead.
                if (entries.Count < 2)
                {
                    stacker.WidthRequest = 200;
                    chartView.HorizontalOptions = LayoutOptions.Center;
                }

                if (entries.Count < 2 & isLineChart)
                {
                    // For a line chart this undoes the fixed width: -1 clears the width request so
                    // layout decides.
                    stacker.WidthRequest = -1;
                    chartView.HorizontalOptions = LayoutOptions.CenterAndExpand;
                }

                chart.Entries = entries;

                chartView.Chart = chart;
            }
        }
    }
}
