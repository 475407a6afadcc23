using System;
using LanreDex.Models;
using Microsoft.AppCenter.Crashes;
using Xamarin.Forms;

namespace LanreDex.Views
{
    /// <summary>
    /// One row of the charging history (ReportsPage, StatisticAndHistory): start time, station and
    /// session type, energy and cost of the session.
    /// </summary>
    public class ReportsStackCell : ContentView
    {
        public ReportsStackCell(ChargingSession session)
        {
            var grid = new Grid { Padding = new Thickness(10, 5), ColumnSpacing = 10 };
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            grid.Children.Add(Column(Value(() => session.StartTimeStr), Value(() => session.SessionTypeStr)), 0, 0);
            grid.Children.Add(Column(Value(() => session.StationNameStr), Value(() => session.PortNameStr)), 1, 0);
            grid.Children.Add(Column(Value(() => session.PassedKWHourHistoryStr), Value(() => session.CostStr)), 2, 0);
            Content = grid;
        }

        static StackLayout Column(string top, string bottom)
        {
            var stack = new StackLayout { Spacing = 2 };
            foreach (var text in new[] { top, bottom })
            {
                var label = new Label { Text = text };
                label.SetDynamicResource(Label.TextColorProperty, "mainTextColor");
                stack.Children.Add(label);
            }
            return stack;
        }

        /// <summary>
        /// The session's display getters read Station, Tariff or Payment without null checks; a
        /// value that cannot be computed is shown empty.
        /// </summary>
        static string Value(Func<string> get)
        {
            try
            {
                return get();
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                return string.Empty;
            }
        }
    }
}
