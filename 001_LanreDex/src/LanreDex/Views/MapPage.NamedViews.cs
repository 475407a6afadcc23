/*
 * Declares the map page's named views as fields, among them the Google map, the loader, the
 * station cards, the search bar and the active-sessions buttons with their badges.
 */
using Xamarin.Forms;

namespace LanreDex.Views
{
	/// <summary>
	/// The named views that MapPage.Layout's InitializeComponent builds.
	/// </summary>
	public partial class MapPage
	{
		/// <summary>
		/// Unlike the This field of the login and active-sessions pages, this one is typed as
		/// MapPage itself.
		/// </summary>
		MapPage This;
		Grid GridActiveButton;
		ActivityIndicator Loader;
		RowDefinition Row7;
		Xamarin.Forms.GoogleMaps.Map MapStations;
		Grid NoFoundStations;
		Grid GridCircleList;
		Image StarIcon;
		Grid GridCircleInfo;
		StackLayout AccountStack;
		Label LabelAcc;
		Label LabelAccount;
		Grid GridCircleInfo2;
		Grid GridFrameList;
		Frame FrameList;
		Grid GridStar;
		Grid InfoFrame;
		/// <summary>
		/// Several views come in pairs, one with an Android suffix; each member of a pair is its
		/// own field.
		/// </summary>
		StackLayout AccountStackAndroid;
		Label LabelAccAndroid;
		Label LabelAccountAndroid;
		Grid HelpAndroid;
		Grid ActiveSessionsButton;
		BadgeView.Shared.BadgeView ActiveSessionsButtonBadge;
		NativeStationInfoView NativeStationInfoView;
		OtherStationInfoView OtherStationInfoView;
		Grid SearchScroll;
		/// <summary>
		/// Here ListViewActiveSessions is a StackLayout, not a ListView as on ActiveSessionsPage.
		/// </summary>
		StackLayout ListViewActiveSessions;
		AbsoluteLayout GridCircleActiveSessions;
		BadgeView.Shared.BadgeView ActiveSessionsButtonBadge2;
		AbsoluteLayout GridCircleActiveSessionsAndroid;
		BadgeView.Shared.BadgeView ActiveSessionsButtonBadgeAndroid;
		SearchBar SearchFuel;
		Grid OpenStationsFilter;
	}
}
