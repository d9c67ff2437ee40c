using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SynoRo.UI
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class entSetUp : ContentPage
	{
		private DataObj.DoSetUp m_doSetUp;

		public entSetUp()
		{
			InitializeComponent();
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();
			// OnAppearing runs again when the user returns to this page. The guard opens the
			// object only once, so values already typed into the fields are not reloaded over.
			if(m_doSetUp != null)
				return;

			m_doSetUp = new DataObj.DoSetUp();
			var errInfo = m_doSetUp.OpenObj(DataObj.DoOpenMode.Edit);
			if(errInfo.GetErrorState != DataObj.ErrorInfo.ErrorStateEnum.NoError)
			{
				DisplayAlert("", errInfo.GetErrorString, "Ok");
				return;
			}
			txtDtLogInName.Text = m_doSetUp.LogInName;
			txtDtLogInPwd.Text = m_doSetUp.LogInPwd;
			txtDtSFMUrl.Text = m_doSetUp.SFMUrl;
		}

		/// <summary>
		/// Shared by the save and cancel buttons. Only save copies the fields back, and a failed
		/// save keeps the page open with the object still open.
		/// </summary>
		private void btnDtDo_Clicked(object sender, EventArgs e)
		{
			if(sender == btnDtDoSave)
			{
				// Null entry text is stored as an empty string.
				m_doSetUp.LogInName = txtDtLogInName.Text ?? "";
				m_doSetUp.LogInPwd = txtDtLogInPwd.Text ?? "";
				m_doSetUp.SFMUrl = txtDtSFMUrl.Text ?? "";
				var errInfo = m_doSetUp.SaveObj();
				if(errInfo.GetErrorState != DataObj.ErrorInfo.ErrorStateEnum.NoError)
				{
					DisplayAlert("", errInfo.GetErrorString, "Ok");
					return;
				}
			}
			m_doSetUp.CloseObj();
			Navigation.PopAsync();
		}
	}
}
