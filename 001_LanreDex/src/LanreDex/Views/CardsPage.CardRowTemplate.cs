/*
 * Builds, in code, the row view for one card in a list: a ViewCell whose grid stacks a rounded
 * colored backdrop, a card-type image, the masked card number and a remove button. Every visible
 * value comes from bindings on the row's binding context, so the cell holds no card state of its
 * own. The remove button exists twice in the same column, as a themed icon and a fixed icon, and
 * which one shows is decided by two bindings. Named static resources are looked up on root first
 * and then on the running application. Warning 1591 about missing XML comments is turned off for
 * the whole file.
 */
#pragma warning disable 1591

using Xamarin.Forms;

namespace LanreDex.Views {
    public partial class CardsPage : global::Xamarin.Forms.ContentPage {
        
        private sealed partial class CardRowTemplate {
            
            /// <summary>
            /// Returns a new ViewCell on each call, so every row gets its own controls and
            /// handlers. The cell's view is set only at the end, after all children are attached
            /// and names are registered.
            /// </summary>
            internal object LoadDataTemplate() {
                global::Xamarin.Forms.ViewCell cell = new global::Xamarin.Forms.ViewCell();

                // Two rows of 35 add up to 70, the same height as the backdrop button, and the
                // bottom margin of 5 leaves a gap between rows.
                global::Xamarin.Forms.Grid cellGrid = new global::Xamarin.Forms.Grid();
                cellGrid.Margin = new global::Xamarin.Forms.Thickness(0, 0, 0, 5);
                cellGrid.ColumnSpacing = 0D;
                cellGrid.RowSpacing = 0D;
                cellGrid.RowDefinitions.Add(new global::Xamarin.Forms.RowDefinition { Height = new global::Xamarin.Forms.GridLength(35) });
                cellGrid.RowDefinitions.Add(new global::Xamarin.Forms.RowDefinition { Height = new global::Xamarin.Forms.GridLength(35) });
                // Five columns share the width by star weights 1, 3, 1, 1, 1, for 7 parts in all.
                // On a 350-wide row, column 1 gets 150 and each other column gets 50.
                cellGrid.ColumnDefinitions.Add(new global::Xamarin.Forms.ColumnDefinition());
                cellGrid.ColumnDefinitions.Add(new global::Xamarin.Forms.ColumnDefinition { Width = new global::Xamarin.Forms.GridLength(3, global::Xamarin.Forms.GridUnitType.Star) });
                cellGrid.ColumnDefinitions.Add(new global::Xamarin.Forms.ColumnDefinition());
                cellGrid.ColumnDefinitions.Add(new global::Xamarin.Forms.ColumnDefinition());
                cellGrid.ColumnDefinitions.Add(new global::Xamarin.Forms.ColumnDefinition());

                // The backdrop spans all five columns and both rows and is added to the grid
                // first, so the later children draw on top of it.
                global::Xamarin.Forms.StackLayout frameLayout = new global::Xamarin.Forms.StackLayout();
                global::Xamarin.Forms.Grid.SetColumnSpan(frameLayout, 5);
                global::Xamarin.Forms.Grid.SetRowSpan(frameLayout, 2);
                global::Xamarin.Forms.Button cellFrame = new global::Xamarin.Forms.Button();
                cellFrame.CornerRadius = 10;
                cellFrame.SetBinding(global::Xamarin.Forms.VisualElement.BackgroundColorProperty, "IsMainColor");
                // The button is disabled so it works only as a rounded, colored shape and does not
                // take taps from the row. Background and border bind to the same IsMainColor
                // value, so the border blends into the fill.
                cellFrame.IsEnabled = false;
                cellFrame.HeightRequest = 70D;
                cellFrame.SetBinding(global::Xamarin.Forms.Button.BorderColorProperty, "IsMainColor");
                frameLayout.Children.Add(cellFrame);
                cellGrid.Children.Add(frameLayout);

                global::Xamarin.Forms.Image cardTypeImage = new global::Xamarin.Forms.Image();
                global::Xamarin.Forms.Grid.SetRowSpan(cardTypeImage, 2);
                cardTypeImage.HorizontalOptions = global::Xamarin.Forms.LayoutOptions.Center;
                cardTypeImage.SetBinding(global::Xamarin.Forms.Image.SourceProperty, "CardType");
                cardTypeImage.Aspect = global::Xamarin.Forms.Aspect.AspectFit;
                // The image sits in column 0 only, across both rows. The left margin of 17 matches
                // the right margin of the remove icon, giving the row even insets.
                cardTypeImage.Margin = new global::Xamarin.Forms.Thickness(17, 10, 5, 10);
                cellGrid.Children.Add(cardTypeImage);

                global::Xamarin.Forms.Label cardNumberLabel = new global::Xamarin.Forms.Label();
                // Spanning columns 1 to 3 gives the number 5 of the 7 width parts, 250 of a
                // 350-wide row.
                global::Xamarin.Forms.Grid.SetColumn(cardNumberLabel, 1);
                global::Xamarin.Forms.Grid.SetColumnSpan(cardNumberLabel, 3);
                global::Xamarin.Forms.Grid.SetRowSpan(cardNumberLabel, 2);
                // A font family set directly here takes precedence over one set by
                // NormalLabelStyle. If a key is missing, null is assigned. If a key holds a value
                // of another type, the cast throws.
                cardNumberLabel.FontFamily = (string)FindStaticResource("FontsRobotMedium");
                cardNumberLabel.Style = (global::Xamarin.Forms.Style)FindStaticResource("NormalLabelStyle");
                cardNumberLabel.SetBinding(global::Xamarin.Forms.Label.TextColorProperty, "IsMainColorText");
                cardNumberLabel.HorizontalOptions = global::Xamarin.Forms.LayoutOptions.Center;
                cardNumberLabel.SetBinding(global::Xamarin.Forms.Label.TextProperty, "SecureCardNumber");
                cardNumberLabel.VerticalTextAlignment = global::Xamarin.Forms.TextAlignment.Center;
                cardNumberLabel.VerticalOptions = global::Xamarin.Forms.LayoutOptions.Center;
                cellGrid.Children.Add(cardNumberLabel);

                // Both remove grids sit in column 4 across both rows. If IsMainCancel and
                // IsMainWhiteCancel are both true, the two overlap and either one can take the
                // tap.
                global::Xamarin.Forms.Grid cancelGrid = new global::Xamarin.Forms.Grid();
                global::Xamarin.Forms.Grid.SetRowSpan(cancelGrid, 2);
                global::Xamarin.Forms.Grid.SetColumn(cancelGrid, 4);
                cancelGrid.BackgroundColor = global::Xamarin.Forms.Color.Transparent;
                cancelGrid.SetBinding(global::Xamarin.Forms.VisualElement.IsVisibleProperty, "IsMainCancel");
                global::Xamarin.Forms.TapGestureRecognizer cancelTap = new global::Xamarin.Forms.TapGestureRecognizer();
                // Both remove variants call the same handler on root, so the handler must work out
                // the row from the tapped element and not from which icon was shown.
                cancelTap.Tapped += new global::System.EventHandler(root.RemoveCell_Tapped);
                cancelGrid.GestureRecognizers.Add(cancelTap);
                global::FFImageLoading.Svg.Forms.SvgCachedImage cancelIcon = new global::FFImageLoading.Svg.Forms.SvgCachedImage();
                cancelIcon.HeightRequest = 13D;
                cancelIcon.WidthRequest = 13D;
                cancelIcon.HorizontalOptions = global::Xamarin.Forms.LayoutOptions.End;
                cancelIcon.VerticalOptions = global::Xamarin.Forms.LayoutOptions.Center;
                cancelIcon.SetValue(global::FFImageLoading.Forms.CachedImage.AspectProperty, global::Xamarin.Forms.Aspect.AspectFit);
                cancelIcon.Margin = new global::Xamarin.Forms.Thickness(0, 2, 17, 0);
                // This icon's source is a dynamic resource, so it follows later changes to the
                // MultiplyIcon entry.
                cancelIcon.SetDynamicResource(global::FFImageLoading.Forms.CachedImage.SourceProperty, "MultiplyIcon");
                cancelGrid.Children.Add(cancelIcon);
                cellGrid.Children.Add(cancelGrid);

                global::Xamarin.Forms.Grid cancelWhiteGrid = new global::Xamarin.Forms.Grid();
                global::Xamarin.Forms.Grid.SetRowSpan(cancelWhiteGrid, 2);
                global::Xamarin.Forms.Grid.SetColumn(cancelWhiteGrid, 4);
                cancelWhiteGrid.BackgroundColor = global::Xamarin.Forms.Color.Transparent;
                cancelWhiteGrid.SetBinding(global::Xamarin.Forms.VisualElement.IsVisibleProperty, "IsMainWhiteCancel");
                global::Xamarin.Forms.TapGestureRecognizer cancelWhiteTap = new global::Xamarin.Forms.TapGestureRecognizer();
                cancelWhiteTap.Tapped += new global::System.EventHandler(root.RemoveCell_Tapped);
                cancelWhiteGrid.GestureRecognizers.Add(cancelWhiteTap);
                global::FFImageLoading.Svg.Forms.SvgCachedImage cancelWhiteIcon = new global::FFImageLoading.Svg.Forms.SvgCachedImage();
                cancelWhiteIcon.HeightRequest = 13D;
                cancelWhiteIcon.WidthRequest = 13D;
                cancelWhiteIcon.HorizontalOptions = global::Xamarin.Forms.LayoutOptions.End;
                cancelWhiteIcon.VerticalOptions = global::Xamarin.Forms.LayoutOptions.Center;
                cancelWhiteIcon.SetValue(global::FFImageLoading.Forms.CachedImage.AspectProperty, global::Xamarin.Forms.Aspect.AspectFit);
                cancelWhiteIcon.Margin = new global::Xamarin.Forms.Thickness(0, 2, 17, 0);
                // Unlike the other icon, this source is fixed to one embedded SVG and does not
                // change with resources.
                cancelWhiteIcon.SetValue(global::FFImageLoading.Forms.CachedImage.SourceProperty, new global::FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString("resource://LanreDex.Assets.Bar.multiply.svg"));
                cancelWhiteGrid.Children.Add(cancelWhiteIcon);
                cellGrid.Children.Add(cancelWhiteGrid);

                // Each cell gets its own name scope, so the same three names can be registered in
                // every row without clashing.
                global::Xamarin.Forms.Internals.INameScope nameScope = new global::Xamarin.Forms.Internals.NameScope();
                global::Xamarin.Forms.Internals.NameScope.SetNameScope(cell, nameScope);
                nameScope.RegisterName("CellFrame", cellFrame);
                // StyleId is set to the registered name only when nothing has already set it.
                if ((cellFrame.StyleId == null)) {
                    cellFrame.StyleId = "CellFrame";
                }
                nameScope.RegisterName("CancelIcon", cancelIcon);
                if ((cancelIcon.StyleId == null)) {
                    cancelIcon.StyleId = "CancelIcon";
                }
                nameScope.RegisterName("CancelWhiteIcon", cancelWhiteIcon);
                if ((cancelWhiteIcon.StyleId == null)) {
                    cancelWhiteIcon.StyleId = "CancelWhiteIcon";
                }

                cell.View = cellGrid;
                return cell;
            }

            /// <summary>
            /// Returns the value for key from root's resources when root and its dictionary exist.
            /// Otherwise it tries Application.Current's resources, and it returns null when neither
            /// has the key.
            /// </summary>
            private object FindStaticResource(string key) {
                object value;
                if (root != null && root.Resources != null && root.Resources.TryGetValue(key, out value)) {
                    return value;
                }
                if (global::Xamarin.Forms.Application.Current != null && global::Xamarin.Forms.Application.Current.Resources != null && global::Xamarin.Forms.Application.Current.Resources.TryGetValue(key, out value)) {
                    return value;
                }
                return null;
            }
        }
    }
}
