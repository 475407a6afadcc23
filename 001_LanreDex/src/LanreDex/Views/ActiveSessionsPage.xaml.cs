/*
 * Builds the active-sessions page in code. The header holds a menu icon wired to ButtonBack_Tapped
 * and a title. Below it is a pull-to-refresh list bound to the page's own RefreshCommand and
 * IsRefreshing, plus a hidden no-sessions label.
 */
using System.Collections.Generic;

using FFImageLoading.Forms;
using FFImageLoading.Svg.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Internals;


namespace LanreDex.Views
{
    public partial class ActiveSessionsPage : ContentCommonPage
    {
        /// <summary>
        /// The root rows are a fixed GridSize row, then a 7.5/92.5 star split; the header
        /// background spans the first two rows.
        /// </summary>
        private void InitializeComponent()
        {
            var rootGrid = new Grid();
            var contentGrid = new Grid();
            var listView = new ListView(ListViewCachingStrategy.RecycleElement);
            var labelNoSessions = new Label();
            var menuGrid = new Grid();
            var menuIcon = new SvgCachedImage();
            var labelTitle = new Label();

            INameScope nameScope = NameScope.GetNameScope(this) ?? new NameScope();
            NameScope.SetNameScope(this, nameScope);
            RegisterElementName(nameScope, "This", this);
            RegisterElementName(nameScope, "ListViewActiveSessions", listView);
            RegisterElementName(nameScope, "LabelNoActiveSessions", labelNoSessions);
            RegisterElementName(nameScope, "MenuGrid", menuGrid);
            RegisterElementName(nameScope, "MenuIcon", menuIcon);
            RegisterElementName(nameScope, "LabelActiveSessions", labelTitle);

            This = this;
            ListViewActiveSessions = listView;
            LabelNoActiveSessions = labelNoSessions;
            MenuGrid = menuGrid;
            MenuIcon = menuIcon;
            LabelActiveSessions = labelTitle;

            Title = "Активные сессии";
            NavigationPage.SetHasNavigationBar(this, false);
            SetDynamicResource(VisualElement.BackgroundColorProperty, "mainBackgroundColor");

            rootGrid.RowSpacing = 0;
            rootGrid.ColumnSpacing = 0;
            rootGrid.RowDefinitions.Add(new RowDefinition
            {
                Height = (GridLength)GetStaticResource("GridSize")
            });
            rootGrid.RowDefinitions.Add(new RowDefinition
            {
                Height = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("7.5*")
            });
            rootGrid.RowDefinitions.Add(new RowDefinition
            {
                Height = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("92.5*")
            });

            Grid.SetRow(contentGrid, 2);

            listView.ItemTapped += ListViewActiveSessions_ItemTapped;
            listView.HasUnevenRows = true;
            listView.IsPullToRefreshEnabled = true;
            listView.SeparatorVisibility = SeparatorVisibility.None;
            listView.SetDynamicResource(VisualElement.BackgroundColorProperty, "mainBackgroundColor");
            listView.SetBinding(ListView.RefreshCommandProperty, "RefreshCommand");
            listView.SetBinding(ListView.IsRefreshingProperty, "IsRefreshing");
            listView.SetDynamicResource(ListView.RefreshControlColorProperty, "mainTextColor");
            OnPlatform<Xamarin.Forms.Thickness> onPlatform = new OnPlatform<Xamarin.Forms.Thickness>();
            onPlatform.iOS = new Xamarin.Forms.Thickness(5.0, 3.0, 5.0, 5.0);
            onPlatform.Android = new Xamarin.Forms.Thickness(5.0, 4.0, 5.0, 5.0);
            listView.SetValue(View.MarginProperty, (Xamarin.Forms.Thickness)onPlatform);
            listView.BindingContext = this;

            var itemTemplate = new DataTemplate();
            var cellTemplate = new ActiveSessionCellTemplate
            {
                parentValues = new object[] { itemTemplate, listView, contentGrid, rootGrid, this },
                root = this
            };
            ((IDataTemplate)itemTemplate).LoadTemplate = cellTemplate.LoadDataTemplate;
            listView.ItemTemplate = itemTemplate;
            contentGrid.Children.Add(listView);

            labelNoSessions.InputTransparent = true;
            labelNoSessions.IsVisible = false;
            labelNoSessions.HorizontalOptions = LayoutOptions.Center;
            labelNoSessions.Margin = new Thickness(0.0, 10.0, 0.0, 0.0);
            labelNoSessions.SetDynamicResource(Label.TextColorProperty, "mainTextColor");
            labelNoSessions.Style = (Style)GetStaticResource("NormalLabelStyle");
            contentGrid.Children.Add(labelNoSessions);
            rootGrid.Children.Add(contentGrid);

            var headerBackgroundGrid = new Grid();
            Grid.SetRowSpan(headerBackgroundGrid, 2);
            headerBackgroundGrid.Margin = new Thickness(-5.0, -5.0, -5.0, 0.0);

            var headerButton = new Button();
            headerButton.SetDynamicResource(Button.BorderColorProperty, "personalButtonBackground");
            headerButton.HorizontalOptions = LayoutOptions.FillAndExpand;
            headerButton.VerticalOptions = LayoutOptions.FillAndExpand;
            headerButton.SetDynamicResource(VisualElement.BackgroundColorProperty, "personalButtonBackground");
            headerButton.IsEnabled = false;
            headerButton.IsVisible = new OnPlatform<bool>
            {
                Android = false,
                iOS = false
            };
            headerBackgroundGrid.Children.Add(headerButton);

            var headerFrame = new Helpers.MaterialFrame();
            headerFrame.Elevation = 2.0;
            headerFrame.SetDynamicResource(Frame.BorderColorProperty, "personalButtonBackground");
            headerFrame.HasShadow = false;
            headerFrame.HorizontalOptions = LayoutOptions.FillAndExpand;
            headerFrame.VerticalOptions = LayoutOptions.FillAndExpand;
            headerFrame.SetDynamicResource(VisualElement.BackgroundColorProperty, "personalButtonBackground");
            headerFrame.IsVisible = new OnPlatform<bool>
            {
                Android = true,
                iOS = true
            };
            var elevation = new OnPlatform<double>();
            elevation.Platforms.Add(new On
            {
                Platform = new List<string>(1) { "Android" },
                Value = "12"
            });
            elevation.Platforms.Add(new On
            {
                Platform = new List<string>(1) { "iOS" },
                Value = "2"
            });
            headerFrame.Elevation = (double)elevation;
            headerBackgroundGrid.Children.Add(headerFrame);
            rootGrid.Children.Add(headerBackgroundGrid);

            var headerGrid = new Grid
            {
                RowSpacing = 0,
                ColumnSpacing = 0
            };
            Grid.SetRow(headerGrid, 1);
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("1.6*") });
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("14*") });
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("78.6*") });
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("14*") });
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("1.6*") });

            Grid.SetColumn(menuGrid, 1);
            var menuTap = new TapGestureRecognizer();
            menuTap.Tapped += ButtonBack_Tapped;
            menuTap.NumberOfTapsRequired = 1;
            menuGrid.GestureRecognizers.Add(menuTap);

            menuIcon.WidthRequest = 18.0;
            menuIcon.HorizontalOptions = LayoutOptions.Center;
            menuIcon.VerticalOptions = LayoutOptions.Center;
            menuIcon.SetValue(CachedImage.AspectProperty, Aspect.AspectFit);
            menuIcon.SetDynamicResource(CachedImage.SourceProperty, "MenuIcon");
            menuGrid.Children.Add(menuIcon);
            headerGrid.Children.Add(menuGrid);

            var titleGrid = new Grid();
            Grid.SetColumn(titleGrid, 2);
            labelTitle.Margin = new Thickness(9.0, 0.0);
            labelTitle.SetDynamicResource(Label.TextColorProperty, "mainTextColor");
            labelTitle.Style = (Style)GetStaticResource("TopLabelStyle");
            titleGrid.Children.Add(labelTitle);
            headerGrid.Children.Add(titleGrid);
            rootGrid.Children.Add(headerGrid);

            Content = rootGrid;
        }

        /// <summary>
        /// Only sets StyleId when it is unset, so an existing one is kept.
        /// </summary>
        private static void RegisterElementName(INameScope nameScope, string name, Element element)
        {
            nameScope.RegisterName(name, element);
            if (element.StyleId == null)
            {
                element.StyleId = name;
            }
        }

        /// <summary>
        /// Checks page resources before application resources, and throws if neither has the key.
        /// </summary>
        private object GetStaticResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out object value))
            {
                return value;
            }
            if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
            {
                return value;
            }
            throw new KeyNotFoundException($"StaticResource not found for key {key}");
        }
    }
}
