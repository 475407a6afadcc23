/*
 * Builds a popup that explains one charging option as a bulleted list. Its title and text come
 * from localized resources, chosen by checking the refill flag, then the RFID type, then the
 * charging mode. The constructor splits the chosen text at newline characters and turns each piece
 * into a grid row with an 8-unit circle icon beside a label, then puts that grid into MainScroll.
 * When the page appears, the "don't remind" button is shown or hidden according to a constructor
 * argument. The shown click handlers all close the popup, and the don't-remind one first stores a
 * preference and sets IsSaved.
 */
using System;
using System.Linq;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Norrivio.Chargers.FrontendCommon;
using Norrivio.Chargers.BackendCommon;
using LanreDex.Res;
using Xamarin.Essentials;
using FFImageLoading.Svg.Forms;

namespace LanreDex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InfoCharge : PopupPage
    {
        /// <summary>
        /// Holds the constructor's isShowLabel for OnAppearing; the true initializer is always
        /// overwritten in the constructor.
        /// </summary>
        private bool iShow = true;
        /// <summary>
        /// Becomes true only in ButtonDontShow_Clicked, after the preference is written, so a
        /// caller holding this page can read it once the popup is dismissed; nothing here sets it
        /// back to false.
        /// </summary>
        public bool IsSaved { get; set; }
        /// <summary>
        /// isRefill takes precedence over everything else. Otherwise, type Undefined selects text
        /// by chargingMode, while RFID and PnC use their own text. If type is Undefined and
        /// chargingMode is not OpenCharge, Kilowatt or Minute, or if type is none of those three
        /// values, this constructor sets neither MainScroll.Content nor LabelChargeMode.Text.
        /// </summary>
        public InfoCharge(ChargingMode chargingMode, bool isShowLabel = true, RfidType type = RfidType.Undefined, bool isRefill = false)
        {
            // Must run first, since it creates ButtonOK, ButtonDontShow, LabelChargeMode and
            // MainScroll, which the rest of the constructor writes to.
            InitializeComponent();

            ButtonOK.Text = "OK";

            ButtonDontShow.Text = LanreDex.Res.ChargingResource.DontRemind;

            iShow = isShowLabel;
            string[] paragraph = MenuResource.DescripPnc.Split('\n');

            // The two star columns share the width in the ratio 0.2 : 2, so the icon column gets
            // 1/11 of it; a 330-unit wide grid gives 30 for icons and 300 for text. RowSpacing
            // puts 20 units between bullets.
            Grid gridInfo = new Grid()
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition() { Width = new GridLength(0.2, GridUnitType.Star) },
                    new ColumnDefinition() { Width = new GridLength(2, GridUnitType.Star) }
                },
                RowSpacing = 20,
            }

            ;

            // Refill layout: one formatted header row at row 0, followed by one row per line of
            // descriptionRefill.
            if (isRefill)
            {
                // Split('\n') keeps empty pieces, so text such as "a\nb\n" yields "a", "b" and ""
                // and the last one still becomes a bullet with blank text; "\r\n" endings would
                // leave a '\r' on each piece.
                paragraph = MenuResource.descriptionRefill.Split('\n');

                FormattedString fmstrText = new FormattedString();

                // The 7-unit top margin moves the 8x8 dot down from the top of its row, because
                // VerticalOptions Start pins it to the top of a row that may be several text lines
                // tall. Source reads the "Circle" application resource, and the ResourceDictionary
                // indexer throws if that key is missing.
                SvgCachedImage icon = new SvgCachedImage()
                {
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Start,
                    CacheDuration = TimeSpan.FromDays(30),
                    HeightRequest = 8,
                    WidthRequest = 8,
                    Aspect = Aspect.Fill,
                    Margin = new Thickness(0, 7, 0, 0),
                    Source = Application.Current.Resources["Circle"].ToString()
                };

                // TextColor is cast from the mainTextColor application resource, so a resource
                // that is not a Color makes the cast throw. StartAndExpand lets the label fill
                // column 1 so that long text wraps inside it.
                Label label = new Label
                {
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalTextAlignment = TextAlignment.Center,
                    TextColor = (Color)Application.Current.Resources["mainTextColor"]
                };

                // The header is made of three spans so that only the middle Necessarily text is
                // bold and underlined, while the DescCharg and descriptionBold pieces around it
                // keep the label's plain style.
                fmstrText.Spans.Add(new Span { Text = MenuResource.DescCharg });

                fmstrText.Spans.Add(new Span { Text = MenuResource.Necessarily, FontAttributes = FontAttributes.Bold, TextDecorations = TextDecorations.Underline });

                fmstrText.Spans.Add(new Span { Text = MenuResource.descriptionBold });

                label.FormattedText = fmstrText;

                // Row 0 holds the header; Auto height lets the row grow to fit the wrapped label.
                gridInfo.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                // A view can have only one parent, so a separate icon instance is created for
                // every row rather than reusing one.
                gridInfo.Children.Add(icon);
                Grid.SetColumn(icon, 0);
                Grid.SetRow(icon, 0);
                gridInfo.Children.Add(label);
                Grid.SetColumn(label, 1);
                Grid.SetRow(label, 0);

                // num is the number of split pieces; three lines give num = 3 and fill rows 1 to
                // 3.
                var num = paragraph.Count();

                for (int i = 0; i < num; i++)
                {
                    SvgCachedImage icon2 = new SvgCachedImage()
                    {
                        HorizontalOptions = LayoutOptions.Start,
                        VerticalOptions = LayoutOptions.Start,
                        CacheDuration = TimeSpan.FromDays(30),
                        HeightRequest = 8,
                        WidthRequest = 8,
                        Aspect = Aspect.Fill,
                        Margin = new Thickness(0, 7, 0, 0),
                        Source = Application.Current.Resources["Circle"].ToString()
                    };

                    Label valueInfo = new Label
                    {
                        Text = paragraph[i],
                        HorizontalOptions = LayoutOptions.StartAndExpand,
                        VerticalOptions = LayoutOptions.CenterAndExpand,
                        HorizontalTextAlignment = TextAlignment.Start,
                        VerticalTextAlignment = TextAlignment.Center,
                        TextColor = (Color)Application.Current.Resources["mainTextColor"]
                    };

                    gridInfo.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                    gridInfo.Children.Add(icon2);
                    Grid.SetColumn(icon2, 0);
                    // Rows are shifted by one because row 0 holds the header. With
                    // descriptionRefill "x\ny", "x" lands in row 1 and "y" in row 2, and the grid
                    // ends with three row definitions.
                    Grid.SetRow(icon2, i + 1);
                    gridInfo.Children.Add(valueInfo);
                    Grid.SetColumn(valueInfo, 1);
                    Grid.SetRow(valueInfo, i + 1);
                }

                // Replaces the scroll view's content with the finished grid; this assignment is
                // what makes the refill list visible.
                MainScroll.Content = gridInfo;

                // ToUpper uses the current culture's casing rules.
                LabelChargeMode.Text = MenuResource.Top.ToUpper();
            }

            else if (type == RfidType.Undefined)
            {
                // Each case sets the title and builds rows with the same icon-and-label layout,
                // but without a header row, so bullets start at row index 0.
                switch (chargingMode)
                {
                    case ChargingMode.OpenCharge:
                        LabelChargeMode.Text = LanreDex.Res.ChargingResource.UnlimitCharge.ToUpper();

                        // Listing '\n' twice splits exactly as listing it once; "a\nb" gives two
                        // bullets, in rows 0 and 1.
                        paragraph = Resource.TextOpenChargeInfo.Split('\n', '\n');

                        for (int i = 0; i < paragraph.Count(); i++)
                        {
                            SvgCachedImage icon2 = new SvgCachedImage()
                            {
                                HorizontalOptions = LayoutOptions.Start,
                                VerticalOptions = LayoutOptions.Start,
                                CacheDuration = TimeSpan.FromDays(30),
                                HeightRequest = 8,
                                WidthRequest = 8,
                                Aspect = Aspect.Fill,
                                Margin = new Thickness(0, 7, 0, 0),
                                Source = Application.Current.Resources["Circle"].ToString()
                            };

                            Label valueInfo = new Label
                            {
                                Text = paragraph[i],
                                HorizontalOptions = LayoutOptions.StartAndExpand,
                                VerticalOptions = LayoutOptions.CenterAndExpand,
                                HorizontalTextAlignment = TextAlignment.Start,
                                VerticalTextAlignment = TextAlignment.Center,
                                TextColor = (Color)Application.Current.Resources["mainTextColor"]
                            };



                            gridInfo.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                            gridInfo.Children.Add(icon2);
                            Grid.SetColumn(icon2, 0);
                            // The row index equals the piece index because there is no header, so
                            // bullet i sits in row i once i + 1 row definitions exist.
                            Grid.SetRow(icon2, i);
                            gridInfo.Children.Add(valueInfo);
                            Grid.SetColumn(valueInfo, 1);
                            Grid.SetRow(valueInfo, i);
                        }

                        // The grid is assigned only after all rows are added, so the scroll view
                        // receives the complete list at once.
                        MainScroll.Content = gridInfo;

                        break;

                    // Per-kilowatt-hour mode: same rows as the open-charge case, with the kWh
                    // title and text.
                    case ChargingMode.Kilowatt:

                        LabelChargeMode.Text = Resource.TextChargeByKwh.ToUpper();

                        paragraph = Resource.TextChargeByKwhInfo.Split('\n', '\n');

                        for (int i = 0; i < paragraph.Count(); i++)
                        {
                            SvgCachedImage icon2 = new SvgCachedImage()
                            {
                                HorizontalOptions = LayoutOptions.Start,
                                VerticalOptions = LayoutOptions.Start,
                                CacheDuration = TimeSpan.FromDays(30),
                                HeightRequest = 8,
                                WidthRequest = 8,
                                Aspect = Aspect.Fill,
                                Margin = new Thickness(0, 7, 0, 0),
                                Source = Application.Current.Resources["Circle"].ToString()
                            };

                            Label valueInfo = new Label
                            {
                                Text = paragraph[i],
                                HorizontalOptions = LayoutOptions.StartAndExpand,
                                VerticalOptions = LayoutOptions.CenterAndExpand,
                                HorizontalTextAlignment = TextAlignment.Start,
                                VerticalTextAlignment = TextAlignment.Center,
                                TextColor = (Color)Application.Current.Resources["mainTextColor"]
                            };

                            gridInfo.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                            gridInfo.Children.Add(icon2);
                            Grid.SetColumn(icon2, 0);
                            Grid.SetRow(icon2, i);
                            gridInfo.Children.Add(valueInfo);
                            Grid.SetColumn(valueInfo, 1);
                            Grid.SetRow(valueInfo, i);
                        }

                        MainScroll.Content = gridInfo;
                        break;

                    // Per-time mode: same rows again. Here both children are added before their
                    // row and column are set, which gives the same placement as setting them right
                    // after each add.
                    case ChargingMode.Minute:

                        LabelChargeMode.Text = Resource.TextChargeByTime.ToUpper();

                        paragraph = Resource.TextChargeByTimeInfo.Split('\n', '\n');

                        for (int i = 0; i < paragraph.Count(); i++)
                        {
                            SvgCachedImage icon2 = new SvgCachedImage()
                            {
                                HorizontalOptions = LayoutOptions.Start,
                                VerticalOptions = LayoutOptions.Start,
                                CacheDuration = TimeSpan.FromDays(30),
                                HeightRequest = 8,
                                WidthRequest = 8,
                                Aspect = Aspect.Fill,
                                Margin = new Thickness(0, 7, 0, 0),
                                Source = Application.Current.Resources["Circle"].ToString()
                            };

                            Label valueInfo = new Label
                            {
                                Text = paragraph[i],
                                HorizontalOptions = LayoutOptions.StartAndExpand,
                                VerticalOptions = LayoutOptions.CenterAndExpand,
                                HorizontalTextAlignment = TextAlignment.Start,
                                VerticalTextAlignment = TextAlignment.Center,
                                TextColor = (Color)Application.Current.Resources["mainTextColor"]
                            };

                            gridInfo.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                            gridInfo.Children.Add(icon2);
                            gridInfo.Children.Add(valueInfo);
                            Grid.SetColumn(icon2, 0);
                            Grid.SetRow(icon2, i);
                            Grid.SetColumn(valueInfo, 1);
                            Grid.SetRow(valueInfo, i);
                        }

                        MainScroll.Content = gridInfo;
                        break;
                }
            }
            else if (type == RfidType.RFID)
            {
                // RFID card type: title from CreateRFID, bullets from DescripRfid, rows starting
                // at index 0 with no header.
                LabelChargeMode.Text = MenuResource.CreateRFID.ToUpper();

                paragraph = MenuResource.DescripRfid.Split('\n');

                for (int i = 0; i < paragraph.Count(); i++)
                {
                    SvgCachedImage icon2 = new SvgCachedImage()
                    {
                        HorizontalOptions = LayoutOptions.Start,
                        VerticalOptions = LayoutOptions.Start,
                        CacheDuration = TimeSpan.FromDays(30),
                        HeightRequest = 8,
                        WidthRequest = 8,
                        Aspect = Aspect.Fill,
                        Margin = new Thickness(0, 7, 0, 0),
                        Source = Application.Current.Resources["Circle"].ToString()
                    };

                    Label valueInfo = new Label
                    {
                        Text = paragraph[i],
                        HorizontalOptions = LayoutOptions.StartAndExpand,
                        VerticalOptions = LayoutOptions.CenterAndExpand,
                        HorizontalTextAlignment = TextAlignment.Start,
                        VerticalTextAlignment = TextAlignment.Center,
                        TextColor = (Color)Application.Current.Resources["mainTextColor"]
                    };

                    gridInfo.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                    gridInfo.Children.Add(icon2);
                    gridInfo.Children.Add(valueInfo);
                    Grid.SetColumn(icon2, 0);
                    Grid.SetRow(icon2, i);
                    Grid.SetColumn(valueInfo, 1);
                    Grid.SetRow(valueInfo, i);
                }

                MainScroll.Content = gridInfo;
            }
            else if (type == RfidType.PnC)
            {
                // Plug&Charge type: the title is a fixed literal, not a resource, and upper-cases
                // to "PLUG&CHARGE"; the bullets come from DescripPnc.
                LabelChargeMode.Text = "Plug&Charge".ToUpper();

                paragraph = MenuResource.DescripPnc.Split('\n');

                for (int i = 0; i < paragraph.Count(); i++)
                {
                    SvgCachedImage icon2 = new SvgCachedImage()
                    {
                        HorizontalOptions = LayoutOptions.Start,
                        VerticalOptions = LayoutOptions.Start,
                        CacheDuration = TimeSpan.FromDays(30),
                        HeightRequest = 8,
                        WidthRequest = 8,
                        Aspect = Aspect.Fill,
                        Margin = new Thickness(0, 7, 0, 0),
                        Source = Application.Current.Resources["Circle"].ToString()
                    };

                    Label valueInfo = new Label
                    {
                        Text = paragraph[i],
                        HorizontalOptions = LayoutOptions.StartAndExpand,
                        VerticalOptions = LayoutOptions.CenterAndExpand,
                        HorizontalTextAlignment = TextAlignment.Start,
                        VerticalTextAlignment = TextAlignment.Center,
                        TextColor = (Color)Application.Current.Resources["mainTextColor"]
                    };

                    gridInfo.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                    gridInfo.Children.Add(icon2);
                    gridInfo.Children.Add(valueInfo);
                    Grid.SetColumn(icon2, 0);
                    Grid.SetRow(icon2, i);
                    Grid.SetColumn(valueInfo, 1);
                    Grid.SetRow(valueInfo, i);
                }

                MainScroll.Content = gridInfo;
            }
        }

        /// <summary>
        /// Visibility is reapplied each time the page appears, so it follows the isShowLabel value
        /// given to the constructor.
        /// </summary>
        protected override void OnAppearing()
        {
            if (iShow)
                ButtonDontShow.IsVisible = true;
            else
                ButtonDontShow.IsVisible = false;
        }

        /// <summary>
        /// PopPopupAsync removes the topmost page from the Rg.Plugins popup stack, which is this
        /// page while it is shown; nothing is saved.
        /// </summary>
        private async void CloseType_Clicked(object sender, EventArgs e)
        {
            await Navigation.PopPopupAsync();
        }

        /// <summary>
        /// Closes the popup the same way as the close handler, leaving IsSaved and the preference
        /// unchanged.
        /// </summary>
        private async void ButtonOK_Clicked(object sender, EventArgs e)
        {
            await Navigation.PopPopupAsync();
        }

        private async void ButtonDontShow_Clicked(object sender, EventArgs e)
        {
            // Xamarin.Essentials Preferences keeps the value across app restarts; it is stored as
            // the string "false" under the key "IsShow", not as a bool.
            Preferences.Set("IsShow", "false");

            // Set before the pop so the flag is already true by the time the popup is gone and any
            // code waiting on its dismissal reads it.
            IsSaved = true;

            // As an async void handler, the awaited pop finishes this method, and any exception it
            // raises is not returned to a caller.
            await Navigation.PopPopupAsync();
        }
    }
}
