/*
 * Builds the live charging readings for the charging page in code: a grid whose top row holds
 * caption-and-unit pairs and whose bottom row holds bold values bound to the binding context.
 * CreateChargingDataView drives the other helpers, which create labels, apply shared colour, size
 * and style, and resolve converters and styles through FindResource. FindResource checks the
 * page's own resources first and then the application's. The finished labels are registered in a
 * name scope attached to the grid, so they can be found by name within that grid.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using LanreDex.Views;
using Xamarin.Essentials;
using LanreDex.Helpers;
using System.Net.Http;
using Newtonsoft.Json;
using Xamarin.Forms.Internals;

namespace LanreDex.Views
{
    public partial class ChargingProcessView : ContentPage
    {
        public ChargingProcessView()
        {
            InitializeComponent();
        }

        private View CreateChargingDataView()
        {
            var grid = new Grid
            {
                RowSpacing = 0,
                ColumnSpacing = 10,
                Margin = new Thickness(0, 0, 0, 0),
                VerticalOptions = LayoutOptions.Start
            };
            // This row index only takes effect in whatever parent Grid this view is added to.
            Grid.SetRow(grid, 2);

            // There are six columns: the four readings use columns 1 to 4, and columns 0 and 5
            // stay empty on either side.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition());
            grid.ColumnDefinitions.Add(new ColumnDefinition());
            grid.ColumnDefinitions.Add(new ColumnDefinition());
            grid.ColumnDefinitions.Add(new ColumnDefinition());
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            // Row 0 holds the captions with units and row 1 holds the values; both rows size to
            // their content.
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            var labelVolt = CreateCaptionLabel("V");
            var labelA = CreateCaptionLabel("A");
            // Passing null leaves Text unset, so the KwhData binding on the next line supplies the
            // unit text instead of a fixed string.
            var labelKwh = CreateCaptionLabel(null);
            labelKwh.SetBinding(Label.TextProperty, "KwhData");

            // Each stack's visibility binds to the path passed here, not to its own value path.
            // Columns 1, 3 and 4 follow CurrVoltStr and column 2 follows CurrAmpereStr. Column 2
            // gets its own unregistered "A" label, so the name LabelA refers to the Imax unit in
            // column 3.
            grid.Children.Add(CreateDataStack(1, "CurrVoltStr", CreateCaptionLabel("U, "), labelVolt));
            grid.Children.Add(CreateDataStack(2, "CurrAmpereStr", CreateCaptionLabel("I, "), CreateCaptionLabel("A")));
            grid.Children.Add(CreateDataStack(3, "CurrVoltStr", CreateCaptionLabel("Imax, "), labelA));
            grid.Children.Add(CreateDataStack(4, "CurrVoltStr", CreateCaptionLabel("P, "), labelKwh));

            // Each value label sits in row 1, under the caption stack with the same column number.
            var labelCurrVolt = CreateValueLabel(1, "CurrVoltStr");
            var labelCurrAmpere = CreateValueLabel(2, "CurrAmpereStr");
            var labelMaxCurrent = CreateValueLabel(3, "MaxCurrent");
            var labelCurrPower = CreateValueLabel(4, "CurrPowerStr");

            grid.Children.Add(labelCurrVolt);
            grid.Children.Add(labelCurrAmpere);
            grid.Children.Add(labelMaxCurrent);
            grid.Children.Add(labelCurrPower);

            // The scope set on the grid keeps these names in the grid's own scope, apart from the
            // page's XAML name scope.
            var nameScope = new NameScope();
            NameScope.SetNameScope(grid, nameScope);
            RegisterName(nameScope, "LabelVolt", labelVolt);
            RegisterName(nameScope, "LabelA", labelA);
            RegisterName(nameScope, "LabelKWH", labelKwh);
            RegisterName(nameScope, "LabelCurrVolt", labelCurrVolt);
            RegisterName(nameScope, "LabelCurrAmpere", labelCurrAmpere);
            RegisterName(nameScope, "LabelMaxCurrent", labelMaxCurrent);
            RegisterName(nameScope, "LabelCurrPower", labelCurrPower);

            return grid;
        }

        private StackLayout CreateDataStack(int column, string visibilityPath, View caption, View unit)
        {
            var stack = new StackLayout
            {
                HorizontalOptions = LayoutOptions.Center,
                Orientation = StackOrientation.Horizontal
            };
            Grid.SetColumn(stack, column);
            // The converter is resolved each time a stack is built, and the stack shows or hides
            // according to what it returns for the bound value.
            stack.SetBinding(VisualElement.IsVisibleProperty,
                new Binding(visibilityPath, converter: (IValueConverter)FindResource("chargingDataVisibleConverter")));
            stack.Children.Add(caption);
            stack.Children.Add(unit);
            return stack;
        }

        private Label CreateCaptionLabel(string text)
        {
            var label = new Label
            {
                Opacity = 0.75,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            // With null, Text stays unset, so a binding the caller adds afterwards provides it.
            if (text != null)
            {
                label.Text = text;
            }
            // Colour and font size are set on the label itself before Style is assigned, and
            // values set directly take precedence over the style's setters for the same
            // properties.
            label.SetDynamicResource(Label.TextColorProperty, "mainTextColor");
            SetPlatformFontSize(label, 14);
            label.Style = (Style)FindResource("NormalLabelStyle");
            return label;
        }

        private Label CreateValueLabel(int column, string textPath)
        {
            var label = new Label
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                FontAttributes = FontAttributes.Bold
            };
            Grid.SetColumn(label, column);
            Grid.SetRow(label, 1);
            label.SetBinding(Label.TextProperty, textPath);
            label.SetDynamicResource(Label.TextColorProperty, "mainTextColor");
            SetPlatformFontSize(label, 16);
            label.Style = (Style)FindResource("NormalLabelStyle");
            return label;
        }

        private static void SetPlatformFontSize(Label label, double size)
        {
            // On any other platform FontSize is left to the style or the default.
            if (Device.RuntimePlatform == Device.iOS || Device.RuntimePlatform == Device.Android)
            {
                label.FontSize = size;
            }
        }

        private static void RegisterName(INameScope nameScope, string name, Element element)
        {
            nameScope.RegisterName(name, element);
            // An existing StyleId is kept; only elements without one take the registered name.
            if (element.StyleId == null)
            {
                element.StyleId = name;
            }
        }

        private object FindResource(string key)
        {
            // A key in the page's resources wins over the same key at application level, and the
            // null check covers a page that defines no resources.
            if (Resources != null && Resources.TryGetValue(key, out var value))
            {
                return value;
            }
            return Application.Current.Resources[key];
        }
    }
}
