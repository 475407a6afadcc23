/*
 * Builds in code the visual tree for one row of the active sessions list: a ViewCell holding a
 * card with station, port status, time, energy and a status ring, each bound to properties of the
 * row's binding context. ActiveSessionCellTemplate keeps a reference to the page and calls
 * LoadSessionCellTemplate, which returns a new cell with its own name scope on every call.
 * CreateLabel gives each label a style found through FindResource, which looks in the page's
 * resources before the application's. OnPlatformValue picks per-platform sizes. RegisterName files
 * chosen elements in the cell's name scope.
 */
using System.Collections.Generic;
using Sharpnado.Shades;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace LanreDex.Views
{
    public partial class ActiveSessionsPage : ContentCommonPage
    {
        /// <summary>
        /// Each call builds a separate element tree, so cells never share views. The root grid has
        /// two columns and five rows, with the card's parts placed by row and column.
        /// </summary>
        private object LoadSessionCellTemplate()
        {
            var cell = new ViewCell();
            // The scope belongs to this cell, so the six names registered below only need to be
            // unique within one row, not across the list.
            INameScope nameScope = new NameScope();
            NameScope.SetNameScope(cell, nameScope);

            var rootGrid = new Grid
            {
                RowSpacing = 0,
                ColumnSpacing = 0,
                HeightRequest = 130,
                Margin = new Thickness(0, 5, 0, 5)
            };
            // The 0.9 and 2.1 star widths split the width 30% and 70%: the status ring sits on the
            // left and the text on the right.
            rootGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.9, GridUnitType.Star) });
            rootGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2.1, GridUnitType.Star) });
            // The stars total 5.1, so the 130 high grid gives row 0 about 38 units, rows 1 and 2
            // about 20 each, and rows 3 and 4 about 25 each, with zero spacing.
            rootGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1.5, GridUnitType.Star) });
            rootGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(0.8, GridUnitType.Star) });
            rootGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(0.8, GridUnitType.Star) });
            rootGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            rootGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

            // Card background with its shadow
            var firstShade = new Shade
            {
                BlurRadius = 10,
                Opacity = 0.1,
                Offset = new Point(0, -0.5),
                Color = Color.Black
            };
            // Offset down by 0.5 where the first shade is offset up by 0.5, so the soft shadow
            // shows on both the top and bottom edges of the card.
            var secondShade = new Shade
            {
                BlurRadius = 10,
                Opacity = 0.1,
                Offset = new Point(0, 0.5),
                Color = Color.Black
            };

            var backgroundFrame = new Frame
            {
                InputTransparent = false,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HasShadow = false,
                CornerRadius = 10
            };
            // Dynamic resources follow later changes to the personalButtonBackground entry, so
            // border and fill stay in step with the resource.
            backgroundFrame.SetDynamicResource(Frame.BorderColorProperty, "personalButtonBackground");
            backgroundFrame.SetDynamicResource(VisualElement.BackgroundColorProperty, "personalButtonBackground");
            Grid.SetRow(backgroundFrame, 1);
            Grid.SetRowSpan(backgroundFrame, 3);
            Grid.SetColumnSpan(backgroundFrame, 2);

            // Spans all five rows and both columns, so the shadowed card lies behind every other
            // child added after it.
            var shadowMain = new Shadows
            {
                CornerRadius = 20,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Shades = new List<Shade> { firstShade, secondShade }.AsReadOnly(),
                Content = backgroundFrame
            };
            Grid.SetRow(shadowMain, 0);
            Grid.SetRowSpan(shadowMain, 5);
            Grid.SetColumnSpan(shadowMain, 2);
            rootGrid.Children.Add(shadowMain);

            // Station name
            var nameLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 1,
                VerticalOptions = LayoutOptions.Start,
                Margin = OnPlatformValue(new Thickness(0, 7, 0, 0), new Thickness(0, 4, 0, 0))
            };
            Grid.SetColumn(nameLayout, 1);

            var stationNameLabel = CreateLabel("BoldLabelStyle", 0.9, "StationNameStr");
            stationNameLabel.VerticalOptions = LayoutOptions.Start;
            nameLayout.Children.Add(stationNameLabel);
            rootGrid.Children.Add(nameLayout);

            // Station town and address
            var addressLayout = new StackLayout
            {
                Spacing = 0
            };
            Grid.SetRow(addressLayout, 1);
            Grid.SetRowSpan(addressLayout, 2);
            Grid.SetColumn(addressLayout, 1);

            var townLabel = CreateLabel("NormalLabelStyle", 0.75, null);
            townLabel.VerticalOptions = LayoutOptions.End;
            townLabel.VerticalTextAlignment = TextAlignment.End;
            townLabel.FontSize = 14;
            // The format appends a comma, so a town value X shows as "X," above the address line.
            townLabel.SetBinding(Label.TextProperty, "StationTownStr", stringFormat: "{0},");
            townLabel.Margin = OnPlatformValue(new Thickness(0), new Thickness(0));
            addressLayout.Children.Add(townLabel);

            var addressLabel = CreateLabel("NormalLabelStyle", 0.75, "StationAddressStr");
            addressLabel.VerticalOptions = LayoutOptions.Start;
            addressLabel.VerticalTextAlignment = TextAlignment.Start;
            addressLabel.FontSize = 14;
            addressLabel.Margin = OnPlatformValue(new Thickness(0), new Thickness(0));
            addressLayout.Children.Add(addressLabel);
            rootGrid.Children.Add(addressLayout);

            // Port status
            var statusLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 0,
                Margin = OnPlatformValue(new Thickness(0, 5, 0, 0), new Thickness(0, 5, 0, 0))
            };
            Grid.SetRow(statusLayout, 3);
            Grid.SetColumn(statusLayout, 1);

            // Bound to StatusStr, and also registered below under the name StatusPort.
            var statusPort = CreateLabel("BoldLabelStyle", 0.9, "StatusStr");
            statusPort.FontSize = 14;
            statusLayout.Children.Add(statusPort);
            rootGrid.Children.Add(statusLayout);

            // Port type, time and energy
            var detailsGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                ColumnSpacing = 0,
                Margin = OnPlatformValue(new Thickness(0, 5, 0, 0), new Thickness(0))
            };
            // The stars total 3.0, so the first column takes 30% of the full card width, the same
            // share as the root's first column, which keeps the port type under the status ring.
            detailsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.9, GridUnitType.Star) });
            detailsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1.15, GridUnitType.Star) });
            detailsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.95, GridUnitType.Star) });
            Grid.SetColumn(detailsGrid, 0);
            Grid.SetColumnSpan(detailsGrid, 2);
            Grid.SetRow(detailsGrid, 4);

            var portTypeGrid = new Grid
            {
                Margin = OnPlatformValue(new Thickness(0, 0, 0, 5), new Thickness(0, -5, 0, 5))
            };
            Grid.SetColumn(portTypeGrid, 0);

            var portTypeLabel = CreateLabel("BoldLabelStyle", 0.9, "PortTypeStr");
            portTypeLabel.HorizontalOptions = LayoutOptions.Center;
            portTypeLabel.FontSize = 14;
            portTypeGrid.Children.Add(portTypeLabel);
            detailsGrid.Children.Add(portTypeGrid);

            var timeLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(0, 0, 0, 5)
            };
            Grid.SetColumn(timeLayout, 1);

            var timeNameLabel = CreateLabel("NormalLabelStyle", 0.75, "PassOrLessTimeName");
            // The negative right margin pulls the value label closer than the stack's spacing
            // alone would.
            timeNameLabel.Margin = new Thickness(0, 0, -3, 0);
            timeNameLabel.FontSize = 14;
            timeNameLabel.HorizontalOptions = LayoutOptions.Start;
            timeLayout.Children.Add(timeNameLabel);

            var timeValueLabel = CreateLabel("BoldLabelStyle", 0.9, "PassedOrLessTimeStr");
            timeValueLabel.FontSize = 14;
            timeValueLabel.HorizontalOptions = LayoutOptions.Start;
            timeValueLabel.Margin = new Thickness(0, 0, -4, 0);
            timeLayout.Children.Add(timeValueLabel);
            detailsGrid.Children.Add(timeLayout);

            var energyLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(0, 0, 0, 5)
            };
            Grid.SetColumn(energyLayout, 2);
            // The energy group shows only while the bound IsReserved value is true.
            energyLayout.SetBinding(VisualElement.IsVisibleProperty, "IsReserved");

            var energyNameLabel = CreateLabel("NormalLabelStyle", 0.75, null);
            // Fixed text with no binding, since CreateLabel was given a null path.
            energyNameLabel.Text = "P:";
            energyNameLabel.FontSize = 14;
            energyNameLabel.HorizontalOptions = LayoutOptions.Start;
            energyLayout.Children.Add(energyNameLabel);

            var passedEnergyLabel = CreateLabel("BoldLabelStyle", 0.9, "PassedKWHourStr");
            passedEnergyLabel.FontSize = 14;
            passedEnergyLabel.HorizontalOptions = LayoutOptions.Start;
            energyLayout.Children.Add(passedEnergyLabel);

            var energyUnitLabel = CreateLabel("BoldLabelStyle", 0.9, "KWHStr");
            energyUnitLabel.FontSize = 14;
            energyUnitLabel.HorizontalOptions = LayoutOptions.Start;
            energyLayout.Children.Add(energyUnitLabel);
            detailsGrid.Children.Add(energyLayout);
            rootGrid.Children.Add(detailsGrid);

            // Status ring with the port name
            var statusGrid = new Grid
            {
                Padding = new Thickness(5),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Margin = OnPlatformValue(new Thickness(0, 15, 0, 0), new Thickness(0, 15, 0, 0)),
                WidthRequest = 120,
                HeightRequest = 120
            };
            // A single row, so the image and the port name share the same cell; the label is added
            // later and draws on top of the image.
            statusGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(2, GridUnitType.Star) });
            Grid.SetRowSpan(statusGrid, 4);

            // The 130 size request is larger than the grid's 120 request less its padding of 5;
            // AspectFit scales the image without distortion to whatever space it is given.
            var imageStatus = new Image
            {
                Aspect = Aspect.AspectFit,
                Margin = new Thickness(0, 0, 0, 3),
                WidthRequest = 130,
                HeightRequest = 130
            };
            imageStatus.SetBinding(Image.SourceProperty, "StatusCircle");
            statusGrid.Children.Add(imageStatus);

            var portNameLabel = CreateLabel("BoldLabelStyle", 0.9, "PortNameStr");
            portNameLabel.HorizontalOptions = LayoutOptions.Center;
            portNameLabel.VerticalOptions = LayoutOptions.Center;
            portNameLabel.FontSize = 22;
            portNameLabel.Margin = new Thickness(0, 0, 0, 3);
            statusGrid.Children.Add(portNameLabel);
            rootGrid.Children.Add(statusGrid);

            // Registered after the whole tree is built; each name is stored once in the cell's
            // scope.
            RegisterName(nameScope, "ShadowMain", shadowMain);
            RegisterName(nameScope, "Sh1", firstShade);
            RegisterName(nameScope, "Sh2", secondShade);
            RegisterName(nameScope, "BackgroundGrid", backgroundFrame);
            RegisterName(nameScope, "StatusPort", statusPort);
            RegisterName(nameScope, "ImageStatus", imageStatus);

            // The grid becomes the cell's content; the cell is returned as object so the template
            // loader can hand it back unchanged.
            cell.View = rootGrid;
            return cell;
        }

        /// <summary>
        /// The list's row template: each row is a session card that LoadSessionCellTemplate builds.
        /// </summary>
        private sealed class ActiveSessionCellTemplate
        {
            internal object[] parentValues;
            /// <summary>
            /// Must be set before LoadDataTemplate is called, since that call goes through this
            /// reference.
            /// </summary>
            internal ActiveSessionsPage root;

            /// <summary>
            /// Returns a fresh cell for each row the list asks to create.
            /// </summary>
            internal object LoadDataTemplate()
            {
                return root.LoadSessionCellTemplate();
            }
        }

        /// <summary>
        /// Style comes from the resource found under styleKey and is cast to Style, so a missing
        /// key or a resource of another type fails here. The text color follows the mainTextColor
        /// resource. A null textPath leaves Text unbound for the caller to set.
        /// </summary>
        private Label CreateLabel(string styleKey, double opacity, string textPath)
        {
            var label = new Label
            {
                Style = (Style)FindResource(styleKey),
                Opacity = opacity
            };
            label.SetDynamicResource(Label.TextColorProperty, "mainTextColor");
            if (textPath != null)
            {
                label.SetBinding(Label.TextProperty, textPath);
            }
            return label;
        }

        /// <summary>
        /// Page resources win over application resources for the same key. If the page has no
        /// dictionary or lacks the key, the application dictionary's indexer is used, which throws
        /// when the key is absent there too.
        /// </summary>
        private object FindResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
            {
                return value;
            }
            return Application.Current.Resources[key];
        }

        /// <summary>
        /// Compares against Device.RuntimePlatform; platforms other than iOS and Android get
        /// default(T), which is a zero Thickness for the margins passed here.
        /// </summary>
        private static T OnPlatformValue<T>(T iOS, T android)
        {
            switch (Device.RuntimePlatform)
            {
                case Device.iOS:
                    return iOS;
                case Device.Android:
                    return android;
                default:
                    return default(T);
            }
        }

        /// <summary>
        /// StyleId is set to the name only when it is still null, so a StyleId given earlier is
        /// kept.
        /// </summary>
        private static void RegisterName(INameScope nameScope, string name, Element element)
        {
            nameScope.RegisterName(name, element);
            if (element.StyleId == null)
            {
                element.StyleId = name;
            }
        }
    }
}
