/*
 * Builds the row template for the rules list in this popup, one row per rule item. Each row is a
 * grid holding a small circle icon, a stack with an optional days line above a "from - to" time
 * range, and a price at the far right. All text labels come from one helper so they share font,
 * size, style and colour. That helper resolves fonts and styles by looking in the page's resources
 * first and then the application's.
 */
using FFImageLoading.Forms;
using FFImageLoading.Svg.Forms;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace LanreDex.Views.MAC1.LoginView.MAC1.ChoiceCharging
{
    public partial class RulesPopUp : PopupPage
    {
        private DataTemplate CreateRuleItemTemplate()
        {
            // The factory runs each time the list creates a cell, so every row gets its own views,
            // and these bind to whatever item becomes that cell's binding context.
            return new DataTemplate(() =>
            {
                // Column 2 is Star-sized and gets no child, so it takes up the spare width and
                // pushes the price in column 3 to the right edge.
                var grid = new Grid
                {
                    ColumnSpacing = 0,
                    RowSpacing = 0,
                    RowDefinitions =
                    {
                        new RowDefinition { Height = GridLength.Auto }
                    },
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = GridLength.Auto },
                        new ColumnDefinition { Width = GridLength.Auto },
                        new ColumnDefinition { Width = GridLength.Star },
                        new ColumnDefinition { Width = GridLength.Auto }
                    }
                };
                // Each item controls its own row spacing through its "MarginIrem" property.
                grid.SetBinding(View.MarginProperty, "MarginIrem");

                var circle = new SvgCachedImage
                {
                    StyleId = "Circle",
                    Opacity = 0.3,
                    HeightRequest = 6,
                    WidthRequest = 6,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.StartAndExpand,
                    Margin = new Thickness(0, 4, 10, 0),
                    Aspect = Aspect.AspectFit
                };
                // A dynamic resource reference, so the icon updates if the "Circle" resource is
                // replaced while the app runs.
                circle.SetDynamicResource(CachedImage.SourceProperty, "Circle");
                grid.Children.Add(circle, 0, 0);

                var ruleStack = new StackLayout
                {
                    Orientation = StackOrientation.Vertical
                };

                var daysLabel = CreateRuleLabel(LayoutOptions.Start, LayoutOptions.Center);
                // When IsExistDays is false only the days line is hidden; the time range below it
                // still shows.
                daysLabel.SetBinding(VisualElement.IsVisibleProperty, "IsExistDays");
                daysLabel.SetBinding(Label.TextProperty, "DaysOfWeek");
                ruleStack.Children.Add(daysLabel);

                var timeStack = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    VerticalOptions = LayoutOptions.Center
                };

                var fromLabel = CreateRuleLabel(LayoutOptions.Center, LayoutOptions.Center);
                fromLabel.SetBinding(Label.TextProperty, "ConvertTimeIntervalFrom");
                timeStack.Children.Add(fromLabel);

                // The separator is fixed text and the only label here with no binding.
                var separatorLabel = CreateRuleLabel(LayoutOptions.Center, LayoutOptions.Center);
                separatorLabel.Text = " - ";
                timeStack.Children.Add(separatorLabel);

                var toLabel = CreateRuleLabel(LayoutOptions.Center, LayoutOptions.Center);
                toLabel.SetBinding(Label.TextProperty, "ConvertTimeIntervalTo");
                timeStack.Children.Add(toLabel);

                ruleStack.Children.Add(timeStack);
                grid.Children.Add(ruleStack, 1, 0);

                var priceLabel = CreateRuleLabel(LayoutOptions.Center, LayoutOptions.StartAndExpand);
                priceLabel.SetBinding(Label.TextProperty, "Price");
                grid.Children.Add(priceLabel, 3, 0);

                return new ViewCell { View = grid };
            });
        }

        /// <summary>
        /// Font family and style are read once when the label is built, but text colour stays
        /// linked to "mainTextColor" and follows later changes.
        /// </summary>
        private Label CreateRuleLabel(LayoutOptions horizontalOptions, LayoutOptions verticalOptions)
        {
            var label = new Label
            {
                FontFamily = (string)FindStaticResource("FontsRobotMedium"),
                FontSize = 12,
                Style = (Style)FindStaticResource("NormalLabelStyle"),
                HorizontalOptions = horizontalOptions,
                VerticalTextAlignment = TextAlignment.Center,
                VerticalOptions = verticalOptions
            };
            label.SetDynamicResource(Label.TextColorProperty, "mainTextColor");
            return label;
        }

        private object FindStaticResource(string key)
        {
            // Keys found in the page's own resources win over the application's. A key missing
            // from both makes the application dictionary's indexer throw KeyNotFoundException.
            if (Resources != null && Resources.TryGetValue(key, out var value))
            {
                return value;
            }
            return Application.Current.Resources[key];
        }
    }
}
