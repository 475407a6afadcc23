/*
 * Applies a theme to the whole app. It saves the requested theme and turns the system option into
 * a concrete light or dark look. It then overwrites many entries in the shared application
 * resource dictionary: colors, image and animation paths, a label style, a boolean and a font
 * name. Shared state is static: CurrTheme, the persisted "Theme" property, App.currTheme, the menu
 * and port-circle flags, App.WasCultureChanged and Application.Current.Resources. The notification
 * is queued only after every resource write, so handlers see the complete new set. This part of
 * the partial page class holds only the static SetTheme method, which runs without a page
 * instance.
 */
using System.ComponentModel;
using Plugin.Connectivity;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LanreDex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettingsView : ContentCommonPage, INotifyPropertyChanged
    {
	    /// <summary>
	    /// Works in three stages: record and persist the request, resolve SystemTheme against the
	    /// OS setting, then write one of two resource sets. Example: SetTheme(Theme.SystemTheme) on
	    /// a device reporting OSAppTheme.Light saves SystemTheme, reassigns the local theme to
	    /// White and writes the light set. CurrTheme still reads SystemTheme afterwards.
	    /// </summary>
	    public static void SetTheme(Theme theme)
	    {
		    // CurrTheme gets the value as requested, before any resolution, so it can hold
		    // SystemTheme even though only White or the dark set is ever applied to resources.
		    CurrTheme = theme;

		    // Persists the requested enum value under the "Theme" key. For the system option this
		    // stores SystemTheme, not the light or dark look it resolves to below.
		    App.SetProperty("Theme", CurrTheme);

		    // Set to true on every call, even when the same theme is applied again. Nothing in
		    // this method sets it back to false.
		    IsThemeChangedForMenu = true;

		    // Same rule as the menu flag: raised on every call and never cleared here.
		    IsThemeChangedForPortCircles = true;

		    // Only the system option needs resolving. The reassignments below change just the
		    // local parameter, so CurrTheme and the persisted value keep SystemTheme.
		    if (theme == Theme.SystemTheme)
		    {
			    App.SetProperty("Theme", Theme.SystemTheme);
			    // App.currTheme is written only on this path. A call with White or Black leaves it
			    // holding whatever string it had before.
			    App.currTheme = Theme.SystemTheme.ToString();

			    // RequestedTheme is read once, at call time. A later change of the OS appearance
			    // is not picked up unless SetTheme runs again.
			    var osTheme = Xamarin.Forms.Application.Current.RequestedTheme;

			    if (osTheme == OSAppTheme.Dark)
			    {

				    // OS dark mode maps to the Black look, which uses the dark resource branch
				    // below.
				    theme = Theme.Black;

			    }
			    else if (osTheme == OSAppTheme.Light)
			    {

				    // OS light mode maps to White, the only value that selects the light resource
				    // branch.
				    theme = Theme.White;
			    }
			    else
			    {

				    // OSAppTheme.Unspecified, or any other value, falls back to Black, the same as
				    // dark mode.
				    theme = Theme.Black; 
			    }

		    }

		    // Only White enters this branch. Black, a system theme resolved to dark, and any other
		    // enum value all take the else branch. Resource entries persist across calls, so a key
		    // set in only one branch keeps its old value after a switch. Keep the two key lists in
		    // step when adding entries.
		    if (theme == Theme.White)
		    {
			    // Color.FromHex parses each "#RRGGBB" string into a Color. Entries like this one
			    // replace the earlier value in place, so elements that look the key up as a
			    // dynamic resource receive the new color.
			    Application.Current.Resources["chargingInfoTextColor"] = Color.FromHex("#707180");

			    Application.Current.Resources["mainBackgroundColor"] = Color.FromHex("#E4E4E4");
			    Application.Current.Resources["mainTextColor"] = Color.FromHex("#414957");
			    // This key is assigned again near the end of this branch. That later assignment is
			    // the value left in the dictionary.
			    Application.Current.Resources["HistoryAndStatisticSwitch"] = Color.FromHex("#262F3d");

			    // A named Color constant, unlike the hex-parsed colors around it.
			    Application.Current.Resources["shadowColor"] = Color.DarkGray;

			    Application.Current.Resources["pncAnimation"] = "gray plug.json";
			    Application.Current.Resources["rfidAnimation"] = "graytouchRFID_2.json";

			    Application.Current.Resources["PNCImage"] = "resource://LanreDex.Assets.plug_gray.svg";
			    Application.Current.Resources["RfidImg"] = "resource://LanreDex.Assets.RFID_gray.svg";

			    // The Show and Hide pair is swapped as a unit; the dark branch assigns the same
			    // two keys.
			    Application.Current.Resources["Show"] = "show_black.png";
			    Application.Current.Resources["Hide"] = "hide_black.png";

			    Application.Current.Resources["Parking"] = "resource://LanreDex.Assets.parkingDark.svg";

			    // Ten menu icon keys are set here. The dark branch writes the same ten keys with
			    // their non-suffixed file names.
			    Application.Current.Resources["ProfileIcon"] = "resource://LanreDex.Assets.Menu.ProfileB.svg";
			    Application.Current.Resources["MapIcon"] = "resource://LanreDex.Assets.Menu.mapNewB.svg";
			    Application.Current.Resources["StationsIcon"] = "resource://LanreDex.Assets.Menu.enegeryB.svg";
			    Application.Current.Resources["LoginIcon"] = "resource://LanreDex.Assets.Menu.loginB.svg";
			    Application.Current.Resources["RegistrationIcon"] = "resource://LanreDex.Assets.Menu.addUserNewB.svg";
			    Application.Current.Resources["SessionsIcon"] = "resource://LanreDex.Assets.Menu.SessionsB.svg";
			    Application.Current.Resources["ReportsIcon"] = "resource://LanreDex.Assets.Menu.clockNewB.svg";
			    Application.Current.Resources["QRIcon"] = "resource://LanreDex.Assets.Menu.qrSuperB.svg";
			    Application.Current.Resources["HelpIcon"] = "resource://LanreDex.Assets.Menu.infoNNB.svg";
			    Application.Current.Resources["ExitIcon"] = "resource://LanreDex.Assets.Menu.logoutB.svg";

			    //token list
			    Application.Current.Resources["activeCellBackground"] = Color.FromHex("#D8D8D8");
			    // In the light set only the right-hand line of an active cell is colored and the
			    // other line is made transparent. The dark branch sets both lines to white.
			    Application.Current.Resources["activeCellLineRightBackground"] = Color.FromHex("#41A250");
			    Application.Current.Resources["activeCellLineBackground"] = Color.Transparent;
			    //information block
			    Application.Current.Resources["cardColor"] = Color.FromHex("#f2f2f2");
			    Application.Current.Resources["shadowCardColor"] = Color.FromHex("#d9d7d7");
			    // frameCardColor gets the same hex value in both branches, so it does not actually
			    // vary with the theme.
			    Application.Current.Resources["frameCardColor"] = Color.FromHex("#41A250");

			    //token image
			    Application.Current.Resources["rfidImage"] = "resource://LanreDex.Assets.rfidBlack.svg";

			    //offer contract
			    Application.Current.Resources["ChartIconSvg"] = "resource://LanreDex.Assets.chart_dark.svg";

			    //offer as a client
			    Application.Current.Resources["customButtonOff"] = "custom_radio_button_offB.png";
			    Application.Current.Resources["customButtonOn"] = "custom_radio_button_onB.png";

			    //history sessions
			    Application.Current.Resources["sadCloud"] = "sadcloudBlack.png";

			    //top bar
			    Application.Current.Resources["MenuIcon"] = "resource://LanreDex.Assets.Bar.menuB.svg";
			    Application.Current.Resources["personalButtonBackground"] = Color.FromHex("#FFFFFF"); //button next & save & sign bg

			    // The top-bar back, bell and trash icons are set here. The bell and trash entries
			    // take the "_white" files in this branch and the "_black" files in the dark one.
			    Application.Current.Resources["BackIcon"] = "resource://LanreDex.Assets.Bar.backB.svg";
			    Application.Current.Resources["BellIcon"] = "resource://LanreDex.Assets.bell_white.svg";
			    Application.Current.Resources["TrashIcon"] = "resource://LanreDex.Assets.trash_white.svg";
			    Application.Current.Resources["LogoIcon"] = "resource://LanreDex.Assets.logo.svg";
			    // Both logo keys are replaced per theme. The dark branch points them at the
			    // "White" variants.
			    Application.Current.Resources["LogoIconGreen"] = "resource://LanreDex.Assets.logoGreen.svg";



			    //Payment methods images
			    Application.Current.Resources["rfid_card"] = "resource://LanreDex.Assets.rfid_cardWhite.svg";
			    // Several payment keys resolve to the same file. They differ only by key, so
			    // changing one key's path leaves the others as they are.
			    Application.Current.Resources["american_express"] = "resource://LanreDex.Assets.rfid_cardWhite.svg";
			    Application.Current.Resources["maestro"] = "resource://LanreDex.Assets.rfid_cardWhite.svg";
			    Application.Current.Resources["add_card_b"] = "resource://LanreDex.Assets.rfid_cardWhite.svg";
			    Application.Current.Resources["add_card"] = "resource://LanreDex.Assets.rfid_cardWhite.svg";
			    // AddCard and WriteCard3 have identical paths in both branches. WriteCard,
			    // WriteCard2 and WriteCard4 are the payment images that change.
			    Application.Current.Resources["AddCard"] = "resource://LanreDex.Assets.AddCard.svg";
			    Application.Current.Resources["WriteCard2"] = "resource://LanreDex.Assets.WriteCard2.svg";
			    Application.Current.Resources["WriteCard"] = "resource://LanreDex.Assets.WriteCard.svg";
			    Application.Current.Resources["WriteCard3"] = "resource://LanreDex.Assets.stripe.svg";
			    Application.Current.Resources["WriteCard4"] = "resource://LanreDex.Assets.monopay_light_bg.svg";




			    //personal info

			    Application.Current.Resources["CoinsIcon"] = "resource://LanreDex.Assets.Personal.coinsB.svg";
			    Application.Current.Resources["CarsIcon"] = "resource://LanreDex.Assets.Personal.carrB.svg";
			    Application.Current.Resources["CardsIcon"] = "resource://LanreDex.Assets.Personal.creditCardB.svg";
			    Application.Current.Resources["PencilIcon"] = "resource://LanreDex.Assets.Bar.pencilB.svg";
			    Application.Current.Resources["SettingsIcon"] = "resource://LanreDex.Assets.Bar.settingsB.svg";
			    Application.Current.Resources["CalendarIcon"] = "resource://LanreDex.Assets.Bar.calendarB.svg";
			    // InfoChargingIcon points at the same JSON asset in both branches.
			    Application.Current.Resources["InfoChargingIcon"] = "resource://LanreDex.Assets.INFO.json";
			    Application.Current.Resources["StarEmptyIcon"] = "resource://LanreDex.Assets.starEmptyB.svg";
			    Application.Current.Resources["CancelIcon"] = "resource://LanreDex.Assets.cancelB.svg";
			    Application.Current.Resources["EarthIcon"] = "resource://LanreDex.Assets.earth-grid-symbolB.svg";
			    Application.Current.Resources["PhoneIcon"] = "resource://LanreDex.Assets.Personal.phoneB.svg";
			    Application.Current.Resources["EmailIcon"] = "resource://LanreDex.Assets.Personal.emailB.svg";
			    Application.Current.Resources["BDIcon"] = "resource://LanreDex.Assets.Personal.idcardB.svg";
			    Application.Current.Resources["SexIcon"] = "resource://LanreDex.Assets.Personal.peopleB.svg";
			    Application.Current.Resources["CountryIcon"] = "resource://LanreDex.Assets.Personal.flagB.svg";
			    Application.Current.Resources["CityIcon"] = "resource://LanreDex.Assets.Personal.cityB.svg";
			    Application.Current.Resources["AddressIcon"] = "resource://LanreDex.Assets.Personal.pointB.svg";
			    Application.Current.Resources["InfinityIcon"] = "resource://LanreDex.Assets.Personal.infinityB.svg";
			    Application.Current.Resources["PaymentArchiveIcon"] = "resource://LanreDex.Assets.Personal.invoiceB.svg";
			    Application.Current.Resources["Lock"] = "resource://LanreDex.Assets.Personal.lockB.svg";
			    Application.Current.Resources["RefreshIcon"] = "resource://LanreDex.Assets.Bar.updateArrowsB.svg";
			    Application.Current.Resources["MultiplyIcon"] = "resource://LanreDex.Assets.Bar.multiplyB.svg";
			    Application.Current.Resources["CheckIcon"] = "resource://LanreDex.Assets.Bar.checkB.svg";
			    Application.Current.Resources["ControlsIcon"] = "resource://LanreDex.Assets.Bar.controlsB.svg";

			    // These connector icons are bare PNG names with a "B" suffix. The dark branch uses
			    // the names without the suffix.
			    Application.Current.Resources["CCSIcon"] = "CCSB.png";
			    Application.Current.Resources["CHAdeMOIcon"] = "CHAdeMOB.png";
			    Application.Current.Resources["J1772Icon"] = "J1772B.png";
			    Application.Current.Resources["Type2Icon"] = "Type2B.png";

			    // menuIos is a bare PNG name set in both branches, pointing at a different file in
			    // each.
			    Application.Current.Resources["menuIos"] = "MenuWhite.png";

			    //Logo
			    Application.Current.Resources["LogoImage"] = "chargersB.png";
			    // Both logo image keys switch between the "B"-suffixed and plain PNG names.
			    Application.Current.Resources["LogoSmallImage"] = "smallChargersB.png";

			    //plugs
			    Application.Current.Resources["CCSSmallIcon"] = "resource://LanreDex.Assets.Plugins.ccsB.svg";
			    Application.Current.Resources["CHAdeMOSmallIcon"] = "resource://LanreDex.Assets.Plugins.chademoB.svg";
			    Application.Current.Resources["J1772SmallIcon"] = "resource://LanreDex.Assets.Plugins.j1772B.svg";
			    Application.Current.Resources["Type2SmallIcon"] = "resource://LanreDex.Assets.Plugins.type2B.svg";
			    Application.Current.Resources["ShukoSmallIcon"] = "resource://LanreDex.Assets.Plugins.shukoB.svg";
			    Application.Current.Resources["GBTSmallIcon"] = "resource://LanreDex.Assets.Plugins.GBT.svg";
			    Application.Current.Resources["J1772AndType2SmallIcon"] = "resource://LanreDex.Assets.Plugins.j1772andType2.svg";


			    // Preparing-state icons are bare PNG names. The combined J1772/Type2 entry and
			    // GBTDcPreparing use the same file in both branches.
			    Application.Current.Resources["CCSIconPreparing"] = "ccs_preparingB.png";
			    Application.Current.Resources["CHAdeMOIconPreparing"] = "chademo_preparingB.png";
			    Application.Current.Resources["J1772IconPreparing"] = "j1772_preparingB.png";
			    Application.Current.Resources["Type2IconPreparing"] = "type2_preparingB.png";
			    Application.Current.Resources["ShukoIconPreparing"] = "shuko_preparingB.png";
			    Application.Current.Resources["J1772AndType2IconPreparing"] = "j1772_preparing_type2.png";
			    Application.Current.Resources["GBTDcPreparing"] = "GBTDCPreparing.png";

			    //Connectivity
			    Application.Current.Resources["AnimationLoader"] = "simple_loaderB.json.svg";

			    //Travel
			    Application.Current.Resources["CardAdd"] = "add_card_b.png";
			    // The travel images follow the same pattern as the connector icons: "B"-suffixed
			    // PNGs here, plain names in the dark branch.
			    Application.Current.Resources["EObig"] = "EObigB.png";
			    Application.Current.Resources["EBbig"] = "EBbigB.png";
			    Application.Current.Resources["EGbig"] = "EGbigB.png";
			    Application.Current.Resources["ERbig"] = "ERbigB.png";
			    Application.Current.Resources["EPbig"] = "EPbigB.png";
			    Application.Current.Resources["EOpurse"] = "EOpurseB.png";

			    //Statistics
			    Application.Current.Resources["StatisticsIcon"] = "resource://LanreDex.Assets.chartB.svg";
			    Application.Current.Resources["ClockIcon"] = "resource://LanreDex.Assets.clockB.svg";
			    Application.Current.Resources["PadlockIcon"] = "resource://LanreDex.Assets.padlockB.svg";
			    Application.Current.Resources["CreditCardIcon"] = "resource://LanreDex.Assets.creditCardB.svg";
			    Application.Current.Resources["UsbIcon"] = "resource://LanreDex.Assets.usbPortB.svg";
			    Application.Current.Resources["TickIcon"] = "resource://LanreDex.Assets.tickB.svg";
			    Application.Current.Resources["VoltageIcon"] = "resource://LanreDex.Assets.highVoltageB.svg";
			    Application.Current.Resources["PlugIcon"] = "resource://LanreDex.Assets.plugB.svg";
			    Application.Current.Resources["CoinsMIcon"] = "resource://LanreDex.Assets.coinsB.svg";

			    //MyChargingSessions
			    Application.Current.Resources["LightIcon"] = "resource://LanreDex.Assets.Bar.lightB.svg";
			    // LightIconReverse takes the file the dark branch uses for LightIcon. In the dark
			    // branch both keys share one file.
			    Application.Current.Resources["LightIconReverse"] = "resource://LanreDex.Assets.Bar.light.svg";

			    //Contacts
			    Application.Current.Resources["SupportIcon"] = "resource://LanreDex.Assets.Personal.supportB.svg";
			    // Contact icons switch between the "B"-suffixed and plain SVG files.
			    Application.Current.Resources["PhoneSupportIcon"] = "resource://LanreDex.Assets.Personal.phoneSupportB.svg";

			    Application.Current.Resources["CheckMark"] = "resource://LanreDex.Assets.check-markB.svg";
			    // Battery icons come in steps of 20, from 0 to 100. Each of the six keys is
			    // reassigned in both branches.
			    Application.Current.Resources["Battery_0"] = "resource://LanreDex.Assets.battery_0B.svg";
			    Application.Current.Resources["Battery_20"] = "resource://LanreDex.Assets.battery_20B.svg";
			    Application.Current.Resources["Battery_40"] = "resource://LanreDex.Assets.battery_40B.svg";
			    Application.Current.Resources["Battery_60"] = "resource://LanreDex.Assets.battery_60B.svg";
			    Application.Current.Resources["Battery_80"] = "resource://LanreDex.Assets.battery_80B.svg";
			    Application.Current.Resources["Battery_100"] = "resource://LanreDex.Assets.battery_100B.svg";
			    Application.Current.Resources["ArrowDown"] = "resource://LanreDex.Assets.arrow_down.svg";

			    // StopWatch and Circle are also reassigned in the dark branch, which uses the
			    // "stopwatch" and "circle-solid-white" files.
			    Application.Current.Resources["StopWatch"] = "resource://LanreDex.Assets.stopwatchDark.svg";
			    Application.Current.Resources["Circle"] = "resource://LanreDex.Assets.circle-solid.svg";

			    // A boolean rather than a path. Both branches set it to true, so it stays the same
			    // whichever theme is applied.
			    Application.Current.Resources["FrameMainMenu"] = true;

			    Application.Current.Resources["AddCardIcon"] = "resource://LanreDex.Assets.Personal.addCardB.svg";
			    // The personal-info add-card and car icons end in "B" here and in "W" in the dark
			    // branch.
			    Application.Current.Resources["CarIcon"] = "resource://LanreDex.Assets.Personal.carB.svg";

			    // Replaces the HistoryAndStatisticSwitch color written at the top of this branch.
			    // This hex value is the one that remains.
			    Application.Current.Resources["HistoryAndStatisticSwitch"] = Color.FromHex("#414957");

			    // Device.RuntimePlatform is compared with the literal "iOS". Every other platform
			    // takes the else branch.
			    if (Xamarin.Forms.Device.RuntimePlatform == "iOS")
			    {
				    // On iOS the font is referenced by its family name alone.
				    Application.Current.Resources["FontsRobotLight"] = "Roboto-Regular";
			    }
			    else
			    {
				    // On other platforms the value uses the "file.ttf#Family" form. The light set
				    // uses the Regular face; the dark branch uses Light under the same key.
				    Application.Current.Resources["FontsRobotLight"] = "Roboto-Regular.ttf#Roboto-Regular";
			    }
		    }
		    else
		    {
			    // Dark branch, also reached by Black, by a system theme resolved to dark, and by
			    // the unspecified fallback. It writes the same keys as the light branch plus
			    // NormalLabelStyle. It copies the entry currently stored under "BuffStyle", so
			    // that entry must already exist in the application resources. The light branch
			    // never assigns NormalLabelStyle, so after switching back it keeps the dark-branch
			    // value.
			    Application.Current.Resources["Parking"] = "resource://LanreDex.Assets.parkingWhite.svg";

			    Application.Current.Resources["chargingInfoTextColor"] = Color.FromHex("#bdbdbd");

			    Application.Current.Resources["mainBackgroundColor"] = Color.FromHex("#262F3d");

			    Application.Current.Resources["cardColor"] = Color.FromHex("#3d4552");
			    Application.Current.Resources["shadowCardColor"] = Color.FromHex("#3E3F40");
			    Application.Current.Resources["frameCardColor"] = Color.FromHex("#41A250");

			    // mainTextColor uses the named White constant here, while the light set parses a
			    // hex string.
			    Application.Current.Resources["mainTextColor"] = Color.White;

			    Application.Current.Resources["Show"] = "show.png";
			    Application.Current.Resources["Hide"] = "hide.png";

			    Application.Current.Resources["shadowColor"] = Color.FromHex("#262626");

			    // Animation file names without the "gray" prefix used in the light set.
			    Application.Current.Resources["pncAnimation"] = "white plug.json";
			    Application.Current.Resources["PNCImage"] = "resource://LanreDex.Assets.plug_white.svg";
			    Application.Current.Resources["RfidImg"] = "resource://LanreDex.Assets.RFID.svg";

			    // rfidAnimation is set apart from pncAnimation here, but both branches assign the
			    // same keys.
			    Application.Current.Resources["rfidAnimation"] = "touchRFID_2.json";

			    //menu
			    Application.Current.Resources["ProfileIcon"] = "resource://LanreDex.Assets.Menu.Profile.svg";
			    // The dark branch writes the same ten menu keys as the light set, in a different
			    // order. Order does not matter because each write replaces one key.
			    Application.Current.Resources["MapIcon"] = "resource://LanreDex.Assets.Menu.mapNew.svg";
			    Application.Current.Resources["StationsIcon"] = "resource://LanreDex.Assets.Menu.enegery.svg";
			    Application.Current.Resources["SessionsIcon"] = "resource://LanreDex.Assets.Menu.Sessions.svg";
			    Application.Current.Resources["LoginIcon"] = "resource://LanreDex.Assets.Menu.login.svg";
			    Application.Current.Resources["RegistrationIcon"] = "resource://LanreDex.Assets.Menu.addUserNew.svg";
			    Application.Current.Resources["ReportsIcon"] = "resource://LanreDex.Assets.Menu.clockNew.svg";
			    Application.Current.Resources["LogoIcon"] = "resource://LanreDex.Assets.logoWhite.svg";
			    Application.Current.Resources["LogoIconGreen"] = "resource://LanreDex.Assets.logoWhiteGreen.svg";
			    Application.Current.Resources["QRIcon"] = "resource://LanreDex.Assets.Menu.qrSuper.svg";
			    Application.Current.Resources["HelpIcon"] = "resource://LanreDex.Assets.Menu.infoNN.svg";
			    Application.Current.Resources["ExitIcon"] = "resource://LanreDex.Assets.Menu.logout.svg";

			    //list of active tokens
			    Application.Current.Resources["activeCellBackground"] = Color.FromHex("#1B212B");
			    // Both active-cell lines are white in this set, whereas the light set colors only
			    // the right-hand line.
			    Application.Current.Resources["activeCellLineBackground"] = Color.White;
			    Application.Current.Resources["activeCellLineRightBackground"] = Color.White;

			    // The token image switches between the rfidWhite and rfidBlack files.
			    Application.Current.Resources["rfidImage"] = "resource://LanreDex.Assets.rfidWhite.svg";

			    //offer contract
			    Application.Current.Resources["ChartIconSvg"] = "resource://LanreDex.Assets.chart_white.svg";

			    //offer as a client
			    Application.Current.Resources["customButtonOff"] = "custom_radio_button_off.png";
			    Application.Current.Resources["customButtonOn"] = "custom_radio_button_on.png";

			    //history sessions
			    Application.Current.Resources["sadCloud"] = "sadcloudWhite.png";

			    //top bar
			    Application.Current.Resources["MenuIcon"] = "resource://LanreDex.Assets.Bar.menu.svg";
			    // In the light set this key is white, so the button color inverts with the theme.
			    Application.Current.Resources["personalButtonBackground"] = Color.FromHex("#414957");
			    Application.Current.Resources["BackIcon"] = "resource://LanreDex.Assets.Bar.back.svg";
			    // Bell and trash take the "_black" files here, the opposite of the light branch.
			    Application.Current.Resources["BellIcon"] = "resource://LanreDex.Assets.bell_black.svg";
			    Application.Current.Resources["TrashIcon"] = "resource://LanreDex.Assets.trash_black.svg";


			    //personal info
			    Application.Current.Resources["CoinsIcon"] = "resource://LanreDex.Assets.Personal.coins.svg";
			    // The personal-info icons drop the "B" suffix used in the light set. The file
			    // names are otherwise identical.
			    Application.Current.Resources["CarsIcon"] = "resource://LanreDex.Assets.Personal.carr.svg";
			    Application.Current.Resources["CardsIcon"] = "resource://LanreDex.Assets.Personal.creditCard.svg";
			    Application.Current.Resources["PencilIcon"] = "resource://LanreDex.Assets.Bar.pencil.svg";
			    Application.Current.Resources["SettingsIcon"] = "resource://LanreDex.Assets.Bar.settings.svg";
			    Application.Current.Resources["CalendarIcon"] = "resource://LanreDex.Assets.Bar.calendar.svg";
			    Application.Current.Resources["InfoChargingIcon"] = "resource://LanreDex.Assets.INFO.json";
			    Application.Current.Resources["StarEmptyIcon"] = "resource://LanreDex.Assets.starEmpty.svg";

			    //Payment methods images
			    Application.Current.Resources["rfid_card"] = "resource://LanreDex.Assets.rfid_card.svg";
			    // As in the light set, five payment keys share one file here. Unlike the light
			    // set, that file has no "White" suffix.
			    Application.Current.Resources["american_express"] = "resource://LanreDex.Assets.rfid_card.svg";
			    Application.Current.Resources["maestro"] = "resource://LanreDex.Assets.rfid_card.svg";
			    Application.Current.Resources["add_card_b"] = "resource://LanreDex.Assets.rfid_card.svg";
			    Application.Current.Resources["add_card"] = "resource://LanreDex.Assets.rfid_card.svg";
			    Application.Current.Resources["AddCard"] = "resource://LanreDex.Assets.AddCard.svg";
			    // WriteCard points at a different file name in each branch, so its asset is not a
			    // simple suffix variant.
			    Application.Current.Resources["WriteCard2"] = "resource://LanreDex.Assets.WriteCard2Dark.svg";
			    Application.Current.Resources["WriteCard"] = "resource://LanreDex.Assets.icon-logo_lp_white.svg";
			    Application.Current.Resources["WriteCard3"] = "resource://LanreDex.Assets.stripe.svg";
			    Application.Current.Resources["WriteCard4"] = "resource://LanreDex.Assets.monopay_dark_bg.svg";
			    // CancelIcon through ControlsIcon mirror the personal-info and bar icons of the
			    // light set, but without the "B" suffix.
			    Application.Current.Resources["CancelIcon"] = "resource://LanreDex.Assets.cancel.svg";
			    Application.Current.Resources["EarthIcon"] = "resource://LanreDex.Assets.earth-grid-symbol.svg";
			    Application.Current.Resources["PhoneIcon"] = "resource://LanreDex.Assets.Personal.phone.svg";
			    Application.Current.Resources["EmailIcon"] = "resource://LanreDex.Assets.Personal.email.svg";
			    Application.Current.Resources["BDIcon"] = "resource://LanreDex.Assets.Personal.idcard.svg";
			    Application.Current.Resources["SexIcon"] = "resource://LanreDex.Assets.Personal.people.svg";
			    Application.Current.Resources["CountryIcon"] = "resource://LanreDex.Assets.Personal.flag.svg";
			    Application.Current.Resources["CityIcon"] = "resource://LanreDex.Assets.Personal.city.svg";
			    Application.Current.Resources["AddressIcon"] = "resource://LanreDex.Assets.Personal.point.svg";
			    Application.Current.Resources["PaymentArchiveIcon"] = "resource://LanreDex.Assets.Personal.invoice.svg";
			    Application.Current.Resources["InfinityIcon"] = "resource://LanreDex.Assets.Personal.infinity.svg";
			    Application.Current.Resources["Lock"] = "resource://LanreDex.Assets.Personal.lock.svg";
			    Application.Current.Resources["RefreshIcon"] = "resource://LanreDex.Assets.Bar.updateArrows.svg";
			    Application.Current.Resources["MultiplyIcon"] = "resource://LanreDex.Assets.Bar.multiply.svg";
			    Application.Current.Resources["CheckIcon"] = "resource://LanreDex.Assets.Bar.check.svg";
			    Application.Current.Resources["ControlsIcon"] = "resource://LanreDex.Assets.Bar.controls.svg";

			    // Connector icons without the "B" suffix used in the light set.
			    Application.Current.Resources["CCSIcon"] = "CCS.png";
			    Application.Current.Resources["CHAdeMOIcon"] = "CHAdeMO.png";
			    Application.Current.Resources["J1772Icon"] = "J1772.png";
			    Application.Current.Resources["Type2Icon"] = "Type2.png";

			    // menuIos flips between the MenuWhite and MenuBlack files.
			    Application.Current.Resources["menuIos"] = "MenuBlack.png";

			    //Logo
			    Application.Current.Resources["LogoImage"] = "chargers.png";
			    // Logo images without the "B" suffix.
			    Application.Current.Resources["LogoSmallImage"] = "smallChargers.png";

			    //plugs
			    Application.Current.Resources["CCSSmallIcon"] = "resource://LanreDex.Assets.Plugins.ccs.svg";
			    Application.Current.Resources["CHAdeMOSmallIcon"] = "resource://LanreDex.Assets.Plugins.chademo.svg";
			    Application.Current.Resources["J1772SmallIcon"] = "resource://LanreDex.Assets.Plugins.j1772.svg";
			    Application.Current.Resources["Type2SmallIcon"] = "resource://LanreDex.Assets.Plugins.type2.svg";
			    Application.Current.Resources["ShukoSmallIcon"] = "resource://LanreDex.Assets.Plugins.shuko.svg";
			    // GBT and the combined J1772/Type2 small icons use the "White" files here. The
			    // other plug icons just drop the "B" suffix.
			    Application.Current.Resources["GBTSmallIcon"] = "resource://LanreDex.Assets.Plugins.GBTWhite.svg";
			    Application.Current.Resources["J1772AndType2SmallIcon"] = "resource://LanreDex.Assets.Plugins.j1772andType2White.svg";

			    //connectivity
			    Application.Current.Resources["AnimationLoader"] = "simple_loader.json.svg";

			    // Preparing icons without the "B" suffix. The last two entries are identical in
			    // both branches.
			    Application.Current.Resources["CCSIconPreparing"] = "ccs_preparing.png";
			    Application.Current.Resources["CHAdeMOIconPreparing"] = "chademo_preparing.png";
			    Application.Current.Resources["J1772IconPreparing"] = "j1772_preparing.png";
			    Application.Current.Resources["Type2IconPreparing"] = "type2_preparing.png";
			    Application.Current.Resources["ShukoIconPreparing"] = "shuko_preparing.png";
			    Application.Current.Resources["J1772AndType2IconPreparing"] = "j1772_preparing_type2.png";
			    Application.Current.Resources["GBTDcPreparing"] = "GBTDCPreparing.png";


			    //Travel
			    Application.Current.Resources["CardAdd"] = "add_card.png";
			    // Travel images without the "B" suffix.
			    Application.Current.Resources["EObig"] = "EObig.png";
			    Application.Current.Resources["EBbig"] = "EBbig.png";
			    Application.Current.Resources["EGbig"] = "EGbig.png";
			    Application.Current.Resources["ERbig"] = "ERbig.png";
			    Application.Current.Resources["EPbig"] = "EPbig.png";
			    Application.Current.Resources["EOpurse"] = "EOpurse.png";

			    //Statistics
			    Application.Current.Resources["StatisticsIcon"] = "resource://LanreDex.Assets.chart.svg";
			    // Statistics icons without the "B" suffix.
			    Application.Current.Resources["ClockIcon"] = "resource://LanreDex.Assets.clock.svg";
			    Application.Current.Resources["PadlockIcon"] = "resource://LanreDex.Assets.padlock.svg";
			    Application.Current.Resources["CreditCardIcon"] = "resource://LanreDex.Assets.creditCard.svg";
			    Application.Current.Resources["UsbIcon"] = "resource://LanreDex.Assets.usbPort.svg";
			    Application.Current.Resources["TickIcon"] = "resource://LanreDex.Assets.tick.svg";
			    Application.Current.Resources["VoltageIcon"] = "resource://LanreDex.Assets.highVoltage.svg";
			    Application.Current.Resources["PlugIcon"] = "resource://LanreDex.Assets.plug.svg";
			    Application.Current.Resources["CoinsMIcon"] = "resource://LanreDex.Assets.coins.svg";

			    //MyChargingSessions
			    Application.Current.Resources["LightIcon"] = "resource://LanreDex.Assets.Bar.light.svg";
			    // Both light keys resolve to the same file in this set, so the "Reverse" key shows
			    // no difference here.
			    Application.Current.Resources["LightIconReverse"] = "resource://LanreDex.Assets.Bar.light.svg";

			    //Contacts
			    Application.Current.Resources["SupportIcon"] = "resource://LanreDex.Assets.Personal.support.svg";
			    // Contact icons without the "B" suffix.
			    Application.Current.Resources["PhoneSupportIcon"] = "resource://LanreDex.Assets.Personal.phoneSupport.svg";

			    //PersonalInformation
			    Application.Current.Resources["AddCardIcon"] = "resource://LanreDex.Assets.Personal.addCardW.svg";
			    // The add-card and car icons use the "W" suffix here, instead of the "B" suffix in
			    // the light set.
			    Application.Current.Resources["CarIcon"] = "resource://LanreDex.Assets.Personal.carW.svg";

			    Application.Current.Resources["CheckMark"] = "resource://LanreDex.Assets.check-mark.svg";
			    // Battery levels 0 to 100 in steps of 20, matching the light set's six keys.
			    Application.Current.Resources["Battery_0"] = "resource://LanreDex.Assets.battery_0.svg";
			    Application.Current.Resources["Battery_20"] = "resource://LanreDex.Assets.battery_20.svg";
			    Application.Current.Resources["Battery_40"] = "resource://LanreDex.Assets.battery_40.svg";
			    Application.Current.Resources["Battery_60"] = "resource://LanreDex.Assets.battery_60.svg";
			    Application.Current.Resources["Battery_80"] = "resource://LanreDex.Assets.battery_80.svg";
			    Application.Current.Resources["Battery_100"] = "resource://LanreDex.Assets.battery_100.svg";
			    // ArrowDown takes the "_white" file here and the plain file in the light set.
			    Application.Current.Resources["ArrowDown"] = "resource://LanreDex.Assets.arrow_down_white.svg";

			    // StopWatch switches from the "Dark" file of the light set to the plain file.
			    Application.Current.Resources["StopWatch"] = "resource://LanreDex.Assets.stopwatch.svg";

			    // A single write with the named White constant. The light branch writes this key
			    // twice.
			    Application.Current.Resources["HistoryAndStatisticSwitch"] = Color.White;

			    // Circle takes the "white" variant of the solid-circle asset.
			    Application.Current.Resources["Circle"] = "resource://LanreDex.Assets.circle-solid-white.svg";

			    //Label base style
			    Application.Current.Resources["NormalLabelStyle"] = Application.Current.Resources["BuffStyle"];  

			    // Set to true, the same as in the light branch.
			    Application.Current.Resources["FrameMainMenu"] = true;

			    // Same platform test as in the light branch, but this branch selects the Light
			    // font face.
			    if (Xamarin.Forms.Device.RuntimePlatform == "iOS")
			    {
				    // On iOS, the family name alone.
				    Application.Current.Resources["FontsRobotLight"] = "Roboto-Light";
			    }
			    else
			    {
				    // On other platforms, the "file.ttf#Family" form with the Light face, under
				    // the same key the light set fills with Regular.
				    Application.Current.Resources["FontsRobotLight"] = "Roboto-Light.ttf#Roboto-Light";
			    }
		    }

		    //text langs
		    App.WasCultureChanged = true;
		    // Runs after every resource write and after WasCultureChanged is set, whichever branch
		    // ran. The handlers are queued for the UI thread rather than run inline, so SetTheme
		    // returns before they execute, even when called from the main thread.
		    Device.BeginInvokeOnMainThread(() =>
		    {
			    // Passes null as both the sender and the event arguments. Handlers therefore get
			    // no property name and cannot tell which value changed. The null-conditional call
			    // skips the raise when no handler is attached.
			    PropertyChanged?.Invoke(null, null);
		    });
	    }
    }
}
