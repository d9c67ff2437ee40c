using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static SynoRo.DataSync.DownLoadMasters;

namespace SynoRo.UI
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class pageUtilDownLoadMasters : ContentPage
	{
		private DataSync.DownLoadMasters m_dlMaster;
		private readonly List<DownLoadMastersEnum> m_lstSelected;

		public pageUtilDownLoadMasters()
		{
			InitializeComponent();
			// the joint working calls are downloaded from the call list
			m_lstSelected = Enum.GetValues(typeof(DownLoadMastersEnum)).Cast<DownLoadMastersEnum>()
				.Where(p_ => p_ != DownLoadMastersEnum.JointWorkingCalls).ToList();
			// ItemsSource gets a copy, so toggling switches changes m_lstSelected without changing
			// the rows shown.
			lvMasters.ItemsSource = m_lstSelected.ToList();
		}

		protected override bool OnBackButtonPressed()
		{
			// Back is ignored while a download is running.
			if(m_dlMaster != null && m_dlMaster.DownLoadIsRunning)
				return true;
			return base.OnBackButtonPressed();
		}

		private void viewCell_BindingContextChanged(object sender, EventArgs e)
		{
			ViewCell vc = sender as ViewCell;
			if(!(vc.BindingContext is DownLoadMastersEnum master))
				return;
			vc.FindByName<Label>("lblMaster").Text = master.ToString();
			// Switches start on for masters in the selection, so every master except
			// JointWorkingCalls first appears selected.
			vc.FindByName<Switch>("swMaster").IsToggled = m_lstSelected.Contains(master);
		}

		private void swMaster_Toggled(object sender, ToggledEventArgs e)
		{
			var master = (DownLoadMastersEnum)(sender as Switch).BindingContext;
			// Remove first, then re-add only when switched on, so the list never holds a master
			// twice.
			m_lstSelected.Remove(master);
			if(e.Value)
				m_lstSelected.Add(master);
		}

		private void btnDownLoad_Clicked(object sender, EventArgs e)
		{
			if(m_lstSelected.Count == 0)
			{
				DisplayAlert("", "Select The Masters To Download.", "Ok");
				return;
			}
			if(!DependencyService.Get<NetworkInfo.INetworkInfo>().NetworkIsConnected())
			{
				DisplayAlert("", "Internet Connection Is Off.", "Ok");
				return;
			}
			if(!DataSync.UtilDataSync.GetDataSyncWorkEnv(RunTimeConfig.g_dAcc, out DataSync.DataSyncWorkEnvironment dswEnv, out string eStr))
			{
				DisplayAlert("", eStr, "Ok");
				return;
			}

			// This is the first day of the current month, and dtTo is its last day. For example,
			// on 17 May dtFrom is 1 May and dtTo is 31 May.
			DateTime dtFrom = DateTime.Now.Date.AddDays(1 - DateTime.Now.Day);
			DateTime dtTo = dtFrom.AddMonths(1).AddDays(-1);
			// The range starts the day after the latest DCR when that day is later. For example, a
			// latest DCR of 10 May makes dtFrom 11 May.
			DateTime dtLatestDcr = DataSync.DownLoadMP.GetLatestDcrDate(dtTo, RunTimeConfig.g_dAcc).AddDays(1);
			if(dtLatestDcr > dtFrom)
				dtFrom = dtLatestDcr;

			m_dlMaster = new DataSync.DownLoadMasters();
			m_dlMaster.DataSyncWEnv = dswEnv;
			m_dlMaster.MpInputPara = new DataSync.DownLoadMP.InputPara()
			{
				logininfo = dswEnv.LogInInfo,
				fromdate = new DataSync.JSonDate() { day = dtFrom.Day, month = dtFrom.Month, year = dtFrom.Year },
				todate = new DataSync.JSonDate() { day = dtTo.Day, month = dtTo.Month, year = dtTo.Year }
			};
			// Masters are downloaded in enum order, not in the order they were toggled.
			m_dlMaster.DownLoad(m_lstSelected.OrderBy(p_ => p_).ToList(), null);
		}
	}
}
