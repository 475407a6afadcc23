/*
 * Builds, in code, the visual template for one row of the car list. CreateCarCell lays a 3×3 grid
 * inside a ViewCell and binds each child to a property of the row's binding context. Those
 * properties include the colour flags, brand, model, battery capacity, registration number and two
 * visibility flags for the remove icons. Named children are recorded in a scope owned by the cell
 * through RegisterCellName. Styles, fonts and the image converter come from FindStaticResource,
 * which checks the page's resources before the application's. Both remove areas route taps to the
 * same RemoveCell_Tapped handler.
 */
using FFImageLoading.Svg.Forms;
using LanreDex.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace LanreDex.Views
{
    public partial class CarsPage : ContentCommonPage
    {
        /// <summary>
        /// Returns a new cell on every call, so each row gets its own controls and bindings. Rows
        /// share only the tap handler and the looked-up resources.
        /// </summary>
        private ViewCell CreateCarCell()
        {
            var cell = new ViewCell();
            // Each cell gets its own scope, so names like "CellFrame" are registered once per cell
            // rather than colliding across rows in a single page-wide scope.
            var nameScope = new NameScope();
            NameScope.SetNameScope(cell, nameScope);

            var cellGrid = new Grid
            {
                Margin = new Thickness(5, 5, 5, 2),
                ColumnSpacing = 0,
                RowSpacing = 0,
                HeightRequest = 70
            };
            // There are three equal rows, and the columns are sized 1*, 4*, 1* (a ColumnDefinition
            // defaults to one star). For example, a 300-wide grid gives 50, 200 and 50.
            cellGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            cellGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            cellGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            cellGrid.ColumnDefinitions.Add(new ColumnDefinition());
            cellGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(4, GridUnitType.Star) });
            cellGrid.ColumnDefinitions.Add(new ColumnDefinition());

            // Background frame of the cell
            var frameGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill
            };
            // The frame spans every row and column, and it is added before the other children so
            // it sits underneath them as the row background.
            Grid.SetColumnSpan(frameGrid, 3);
            Grid.SetRowSpan(frameGrid, 3);
            // A Button is used only as a rounded backdrop. With IsEnabled false it raises no
            // Clicked events.
            var cellFrame = new Button { CornerRadius = 10 };
            RegisterCellName(nameScope, "CellFrame", cellFrame);
            // No converter is used here, so IsMainColor must yield a value the bindable property
            // accepts as a Color; the same applies to the border binding below.
            cellFrame.SetBinding(VisualElement.BackgroundColorProperty, "IsMainColor");
            cellFrame.IsEnabled = false;
            cellFrame.SetBinding(Button.BorderColorProperty, "IsMainColor");
            frameGrid.Children.Add(cellFrame);
            cellGrid.Children.Add(frameGrid);

            // Car image
            var carImage = new Image
            {
                WidthRequest = 50,
                HorizontalOptions = LayoutOptions.Center,
                Margin = new Thickness(17, 0, 0, 0),
                HeightRequest = 50
            };
            Grid.SetRowSpan(carImage, 3);
            // The cast throws if "replaceConverter" resolves to something that is not an
            // IValueConverter.
            carImage.SetBinding(Image.SourceProperty, new Binding("ImageUrl", converter: (IValueConverter)FindStaticResource("replaceConverter")));
            carImage.Aspect = Aspect.AspectFit;
            cellGrid.Children.Add(carImage);

            // Brand
            var brandLabel = new Label();
            // The row is left at its default of 0. Bottom alignment pushes the brand down against
            // the model line in row 1.
            Grid.SetColumn(brandLabel, 1);
            brandLabel.Style = (Style)FindStaticResource("NormalLabelStyle");
            brandLabel.FontFamily = (string)FindStaticResource("FontsRobotMedium");
            brandLabel.SetBinding(Label.TextColorProperty, "IsMainColorText");
            brandLabel.HorizontalOptions = LayoutOptions.Center;
            brandLabel.SetBinding(Label.TextProperty, "Brand");
            brandLabel.VerticalTextAlignment = TextAlignment.End;
            brandLabel.VerticalOptions = LayoutOptions.End;
            cellGrid.Children.Add(brandLabel);

            // Model and battery capacity
            var modelStack = new StackLayout
            {
                HorizontalOptions = LayoutOptions.Center,
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.Start
            };
            Grid.SetColumn(modelStack, 1);
            Grid.SetRow(modelStack, 1);
            // The horizontal scroll lets a long model name scroll in place instead of pushing the
            // capacity label out of the cell.
            var modelScroll = new ScrollView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Orientation = ScrollOrientation.Horizontal
            };
            var modelLabel = new Label();
            modelLabel.Style = (Style)FindStaticResource("SmallLabelStyle");
            modelLabel.SetBinding(Label.TextProperty, "Model");
            modelLabel.SetBinding(Label.TextColorProperty, "IsMainColorText");
            modelScroll.Content = modelLabel;
            modelStack.Children.Add(modelScroll);
            var capacityLabel = new Label();
            capacityLabel.Style = (Style)FindStaticResource("SmallLabelStyle");
            // With BatteryCapacity 75, the format string yields "- 75 кВт∙ч".
            capacityLabel.SetBinding(Label.TextProperty, new Binding("BatteryCapacity", stringFormat: "- {0} кВт∙ч"));
            capacityLabel.SetBinding(Label.TextColorProperty, "IsMainColorText");
            modelStack.Children.Add(capacityLabel);
            cellGrid.Children.Add(modelStack);

            // Registration number
            var regNumberStack = new StackLayout
            {
                HorizontalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 0, 0, 2),
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.Start
            };
            Grid.SetColumn(regNumberStack, 1);
            Grid.SetRow(regNumberStack, 2);
            var regNumberLabel = new Label();
            regNumberLabel.Style = (Style)FindStaticResource("SmallLabelStyle");
            regNumberLabel.SetBinding(Label.TextProperty, "RegNumber");
            regNumberLabel.SetBinding(Label.TextColorProperty, "IsMainColorText");
            regNumberStack.Children.Add(regNumberLabel);
            cellGrid.Children.Add(regNumberStack);

            // Remove button
            var cancelGrid = new Grid { BackgroundColor = Color.Transparent };
            Grid.SetRowSpan(cancelGrid, 3);
            Grid.SetColumn(cancelGrid, 2);
            cancelGrid.SetBinding(VisualElement.IsVisibleProperty, "IsMainCancel");
            var cancelTap = new TapGestureRecognizer();
            cancelTap.Tapped += RemoveCell_Tapped;
            cancelGrid.GestureRecognizers.Add(cancelTap);
            var cancelIcon = new SvgCachedImage
            {
                HeightRequest = 13,
                WidthRequest = 13,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                Aspect = Aspect.AspectFit,
                Margin = new Thickness(0, 2, 17, 0)
            };
            RegisterCellName(nameScope, "CancelIcon", cancelIcon);
            // A dynamic resource makes the icon follow later changes to the "MultiplyIcon"
            // resource. The white icon below uses a fixed embedded file instead.
            cancelIcon.SetDynamicResource(SvgCachedImage.SourceProperty, "MultiplyIcon");
            cancelGrid.Children.Add(cancelIcon);
            cellGrid.Children.Add(cancelGrid);

            // Remove button on the main car
            var cancelWhiteGrid = new Grid { BackgroundColor = Color.Transparent };
            Grid.SetRowSpan(cancelWhiteGrid, 3);
            Grid.SetColumn(cancelWhiteGrid, 2);
            cancelWhiteGrid.SetBinding(VisualElement.IsVisibleProperty, "IsMainWhiteCancel");
            var cancelWhiteTap = new TapGestureRecognizer();
            cancelWhiteTap.Tapped += RemoveCell_Tapped;
            cancelWhiteGrid.GestureRecognizers.Add(cancelWhiteTap);
            var cancelWhiteIcon = new SvgCachedImage
            {
                HeightRequest = 13,
                WidthRequest = 13,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                Aspect = Aspect.AspectFit,
                Margin = new Thickness(0, 2, 17, 0)
            };
            RegisterCellName(nameScope, "CancelWhiteIcon", cancelWhiteIcon);
            // The resource URI points at an SVG embedded in the assembly, converted to an
            // ImageSource once when the cell is built.
            cancelWhiteIcon.Source = (ImageSource)new FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString("resource://LanreDex.Assets.Bar.multiply.svg");
            cancelWhiteGrid.Children.Add(cancelWhiteIcon);
            cellGrid.Children.Add(cancelWhiteGrid);

            // Every child has been added to the grid, so setting it as the view completes the
            // cell.
            cell.View = cellGrid;
            return cell;
        }

        /// <summary>
        /// Registers the element under the given name in the cell's scope. The name is copied to
        /// StyleId only when none is set, so an existing StyleId is kept.
        /// </summary>
        private static void RegisterCellName(INameScope nameScope, string name, Element element)
        {
            nameScope.RegisterName(name, element);
            if (element.StyleId == null)
            {
                element.StyleId = name;
            }
        }

        /// <summary>
        /// Looks in the page's own dictionary first, guarding against it being null, and falls back
        /// to the application dictionary.
        /// </summary>
        private object FindStaticResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
            {
                return value;
            }
            // The dictionary indexer throws KeyNotFoundException when the key exists in neither
            // dictionary.
            return Application.Current.Resources[key];
        }
    }
}
