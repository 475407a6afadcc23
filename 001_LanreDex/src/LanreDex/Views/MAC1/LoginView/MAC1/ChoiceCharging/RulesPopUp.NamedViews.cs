using Xamarin.Forms;

namespace LanreDex.Views.MAC1.LoginView.MAC1.ChoiceCharging
{
	/// <summary>
	/// The named views that RulesPopUp.Layout's InitializeComponent builds.
	/// </summary>
	public partial class RulesPopUp
	{
		Frame Main;
		Label TitleLabel;
		ListView ListViewItem;
		StackLayout OriginStack;
		Label TariffLabelOrigin;
		Label TariffLabelOriginPrice;
		StackLayout IdleStack;
		Label TariffLabel;
		Label TariffLabelPrice;
		Button ButtonOK;
		Label ButtonDontShow;
	}
}
