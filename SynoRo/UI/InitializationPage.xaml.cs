/*
 * Shows a startup screen that waits for app initialization to finish, then either shows the close
 * message with a Close button or runs a structure check off the UI thread. An error text from the
 * check is shown with an Ok button. Otherwise, or after Ok, the main page is installed.
 */
using System;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SynoRo.UI
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class InitializationPage : ContentPage
	{
		App m_app;
		/// <summary>
		/// Starts false, so Back is swallowed until initialization ends and again during the
		/// structure check.
		/// </summary>
		bool m_AllowBackButton;

		//Private Methods
		async void WaitForInitialization()
		{
			await Task.Run(() =>
			{
				// Spins on a pool thread so the UI thread stays responsive until the completion
				// flag is set.
				do { } while (!App.InitializationInfo.Completed);
			});

			m_AllowBackButton = true;

			if (App.InitializationInfo.RequiredToCloseApp)
			{
				lblMsg.FontAttributes = FontAttributes.None;
				lblMsg.Text = App.InitializationInfo.Message;
				lblMsg.TextColor = Color.Red;
				btnAction.Text = "Close";
				btnAction.IsVisible = true;
				return;
			}

			CheckStructure();
		}

		async void CheckStructure()
		{
			string eStr = "";

			lblMsg.Text = "Checking Structure";
			m_AllowBackButton = false;
			await Task.Run(() =>
			{
				// eStr is written inside the lambda but read only after the await.
				UtilStructureChecking.CheckStructure(out eStr);
			});
			m_AllowBackButton = true;

			if (!string.IsNullOrWhiteSpace(eStr))
			{
				lblMsg.FontAttributes = FontAttributes.None;
				lblMsg.VerticalTextAlignment = TextAlignment.Start;
				lblMsg.HorizontalTextAlignment = TextAlignment.Start;

				lblMsg.Text = eStr;
				btnAction.Text = "Ok";
				btnAction.IsVisible = true;
				return;
			}

			SetMainPage();
		}
		private void SetMainPage()
		{
			Application.Current.MainPage = new NavigationPage(new MainPage());
			// Must follow the assignment above, since it reads the new MainPage's Navigation.
			WelbeNia.UtilNavigation.Navigation = Application.Current.MainPage.Navigation;
		}

		//Constructor
		public InitializationPage()
		{
			InitializeComponent();
			m_app = Application.Current as App;
		}

		//Overridden Methods
		protected override void OnAppearing()
		{
			base.OnAppearing();
			WaitForInitialization();
		}
		protected override bool OnBackButtonPressed()
		{
			if (!m_AllowBackButton)
			{
				return true;
			}

			return base.OnBackButtonPressed();
		}

		//Event Handlers
		private void btnAction_Clicked(object sender, EventArgs e)
		{
			// One button serves both outcomes, and this flag decides which.
			if (App.InitializationInfo.RequiredToCloseApp)
			{
				App.StopApp();
				return;
			}

			SetMainPage();
		}
	}
}
