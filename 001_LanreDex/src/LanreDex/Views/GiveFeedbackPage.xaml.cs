/*
 * A feedback form with separate guest and logged-in layouts. Each time it appears it fills in
 * localized labels, shows the grid and send button that match the login state, and shows either a
 * menu icon or a back icon depending on how the page was opened. The editors' unfocus handlers
 * enable a send button only when its editor holds text. Sending checks the guest email, submits
 * through the data manager, then clears the form and leaves the page.
 */
using System;
using System.Reflection;
using LanreDex.Helpers;
using LanreDex.Res;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace LanreDex.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class GiveFeedbackPage : ContentCommonPage
	{
		/// <summary>
		/// Chooses the icon shown and the exit route: true goes through App.OpenMainMenu, false
		/// through App.PopAsync.
		/// </summary>
		bool isFromMainMenu;
		public GiveFeedbackPage(bool isFromMainMenu)
		{
			InitializeComponent();
			this.isFromMainMenu = isFromMainMenu;
		}

    public System.Reflection.Assembly SvgAssembly
    {
      get { return typeof(App).GetTypeInfo().Assembly; }
    }

    protected override void OnAppearing()
		{
			SetStaticLabels();
			// After a resume, the button visibility set earlier is kept and the flag is reset, so
			// the next appearance works it out again.
			if (!App.IsApplicationAfterResume)
			{
				if (!App.DataManager.IsLoggedIn)
				{
					ButtonSendMessageGuest.IsVisible = true;
					ButtonSendMessageLoggined.IsVisible = false;
				}
				else
				{
					ButtonSendMessageGuest.IsVisible = false;
					ButtonSendMessageLoggined.IsVisible = true;

				}
			}
			else
				App.IsApplicationAfterResume = false;

			// Runs on every appearance, including right after a resume.
			if (!App.DataManager.IsLoggedIn)
				GuestGrid.IsVisible = true;
			else
				LoginedGrid.IsVisible = true;

		}
		protected override bool OnBackButtonPressed()
		{
			// The result of App.OpenMainMenu is reported as whether the back press was handled.
			return App.OpenMainMenu();
		}
		private void SetStaticLabels()
		{ 
			EntryName.Placeholder = MenuResource.NameLastname;
			LabelTextMessage.Text = MenuResource.EnterMessageText+ ":";
			LabelTextMessageAgain.Text =MenuResource.EnterMessageText + ":";
			LabelPostAReview.Text = MenuResource.LeaveFeedback;
			ButtonSendMessageLoggined.Text = MenuResource.Send;
			ButtonSendMessageGuest.Text = MenuResource.Send;
			SendMessageLabel.Text = MenuResource.Send;
			SendMessageLabelGuest.Text = MenuResource.Send;
			MessageEditorGuest.Placeholder = MenuResource.Message + ":";
			MessageEditorLogined.Placeholder = MenuResource.Message + ":";
			if (isFromMainMenu)
			{
				menuIcon.IsVisible = true;
				backIcon.IsVisible = false;
			}
			else
			{
				menuIcon.IsVisible = false;
				backIcon.IsVisible = true;
			}
		}

		/// <summary>
		/// Runs only on focus loss, so typing alone does not enable the button. For example, text
		/// "hi" enables it with the label at opacity 1, and empty text disables it with the label
		/// at 0.5.
		/// </summary>
		private void MessageEditorLogined_Unfocused(object sender, FocusEventArgs e)
		{
			if (!string.IsNullOrEmpty(MessageEditorLogined.Text))
			{
				ButtonSendMessageLoggined.IsEnabled = true;
				SendMessageLabel.Opacity = 1;
			}
			else
			{
				ButtonSendMessageLoggined.IsEnabled = false;
				SendMessageLabel.Opacity = 0.5;
			}
		}
		private void MessageEditorGuest_Unfocused(object sender, FocusEventArgs e)
		{
				if (!string.IsNullOrEmpty(MessageEditorGuest.Text))
				{
					ButtonSendMessageGuest.IsEnabled = true;
					SendMessageLabelGuest.Opacity = 1;
				}
				else
				{
					ButtonSendMessageGuest.IsEnabled = false;
					SendMessageLabelGuest.Opacity = 0.5;
				}
		}

		/// <summary>
		/// When App.IsClickDelayed returns true, the tap is ignored.
		/// </summary>
		private async void ButtonBack_Tapped(object sender, EventArgs e)
		{
			if (App.IsClickDelayed())
			{
				return;
			}
			else
			{
				if (isFromMainMenu)
					OnBackButtonPressed();
				else
					await App.PopAsync();
			}
		}
		/// <summary>
		/// Leaves the page the same way as ButtonBack_Tapped.
		/// </summary>
		private async void OnSwipedLeft(object sender, System.EventArgs e)
		{
		
			if (App.IsClickDelayed())
			{
				return;
			}
			else
			{
				if (isFromMainMenu)
					OnBackButtonPressed();
				else
					await App.PopAsync();
			}
		}
		/// <summary>
		/// Both send buttons share this handler, which branches on login state rather than on the
		/// sender.
		/// </summary>
		private async void ButtonSendMessage_Clicked(object sender, EventArgs e)
		{
			bool isFeedbackSent;
			if (!App.DataManager.IsLoggedIn)
			{
        // Only guests are checked; logged-in users send App.CustomerData.Email.
        if (!App.IsValidEmail(this.EntryEmail.Text))
        {
          Helpers.Toast.ToastShort(this.Navigation, Resource.TextToastInvalidInputFormstEMail);
          return;
        }
				isFeedbackSent = await App.RunTaskWithDelay(App.DataManager.SendFeedbackMessage(EntryEmail.Text, EntryName.Text, MessageEditorGuest.Text), this.Navigation);
			}
			else
			{
				isFeedbackSent = await App.RunTaskWithDelay(App.DataManager.SendFeedbackMessage(App.CustomerData.Email, App.CustomerData.FirstName + " " + App.CustomerData.LastName, MessageEditorLogined.Text), this.Navigation);
			}

			// On failure nothing is cleared and no toast is shown here.
			if (isFeedbackSent)
			{
				Toast.ToastShort(this.Navigation, MenuResource.FeedbackSent);
				if (App.DataManager.IsLoggedIn)
				{
					MessageEditorLogined.Text = string.Empty;
					// If the click delay is active, the page stays open with the cleared fields.
					if (App.IsClickDelayed())
					{
						return;
					}
					else
					{
						if(isFromMainMenu)
						  OnBackButtonPressed();
						else
						  await App.PopAsync();
					}
				}
				else
				{
					EntryName.Text = string.Empty;
					EntryEmail.Text = string.Empty;
					MessageEditorGuest.Text = string.Empty;
					if (App.IsClickDelayed())
					{
						return;
					}
					else
					{
						if (isFromMainMenu)
							OnBackButtonPressed();
						else
							await App.PopAsync();

					}
				}

			}

		}
	}
}
