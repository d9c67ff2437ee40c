/*
 * Shows the home dashboard and menu. On the first layout pass it starts a once-a-day master
 * download, and each time the page appears it may ask the platform to start a location-capture
 * service. The "LASTDOWNLOAD" key/value entry ties the automatic download to the pinch gesture:
 * the download writes it and the pinch deletes it. Navigating away disables the page, and
 * OnAppearing enables it again once the automatic download has been triggered.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

using Xamarin.Forms;

using Syncfusion.SfComboBox.XForms;

using WelbeNia;

using System.Linq;
using static WelbeNia.CaptureLocationTimeSetting;

namespace SynoRo.UI
{
    public partial class MainPage : ContentPage
    {
        string m_PostRidSelf = "";

        string m_PostNameSelf = "";

        /// <summary>
        /// Set by the first LayoutChanged. OnAppearing reads it to decide whether the page may be
        /// enabled.
        /// </summary>
        bool m_Auto_DownLoad_Called = false;

        DataSync.DownLoadMasters m_dlMaster;

        List<DashBoard.IDashBoardItem> m_lstDB;

        bool m_HasChildPost = false;

        async void DownLoadAuto()
        {
            bool lbRet = true;
            string lstrkey, lstrValue;
            // Used when no stored date exists. Being a past day, it lets the download run.
            DateTime ldtLastDownload = new DateTime(2018, 1, 1);
            DataSync.DataSyncWorkEnvironment ldswEnv = null;
            try
            {
                this.IsEnabled = true;
                lbRet = DependencyService.Get<NetworkInfo.INetworkInfo>().NetworkIsConnected();
                if (lbRet)
                {
                    // The stored date text is read from the first out value, lstrkey. An empty key
                    // keeps the default date.
                    if (UtilKeyValPair.GetKeyValue(RunTimeConfig.g_dAcc, "LASTDOWNLOAD", out lstrkey, out lstrValue) && !string.IsNullOrWhiteSpace(lstrkey))
                    {
                        // Parsed with en-GB, the same culture and day-first layout used when the
                        // value is saved below.
                        ldtLastDownload = Convert.ToDateTime(lstrkey, CultureInfo.GetCultureInfo("en-GB"));
                    }
                    // Only a change of calendar day matters. A download earlier today blocks a
                    // second one, whatever the hour. When offline, lbRet stays false and every
                    // later step is skipped.
                    lbRet = DateTime.Now.Date != ldtLastDownload.Date;
                }

                if (lbRet)
                {
                    string lstrErrMsg;
                    lbRet = DataSync.UtilDataSync.GetDataSyncWorkEnv(RunTimeConfig.g_dAcc, out ldswEnv, out lstrErrMsg);
                }

                if (lbRet)
                {
                    // The flag is written before the download starts, so a download that fails
                    // still counts as today's run. Only the pinch reset clears it.
                    UtilKeyValPair.SaveValue(RunTimeConfig.g_dAcc, "LASTDOWNLOAD", DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss", CultureInfo.GetCultureInfo("en-GB")), out lstrValue);
                }

                if (lbRet)
                {
                    // Not awaited. The download proceeds while this method returns.
                    DownLoadData(ldswEnv);
                }
            }
            catch (Exception)
            {

            }
        }

        void DownLoadData(DataSync.DataSyncWorkEnvironment dswEnv_1)
        {
            try
            {
                // These seven masters are passed in this order to a single DownLoad call.
                List<DataSync.DownLoadMasters.DownLoadMastersEnum> lEnumMasters = new List<DataSync.DownLoadMasters.DownLoadMastersEnum>();
                lEnumMasters.Add(DataSync.DownLoadMasters.DownLoadMastersEnum.SetUp);
                lEnumMasters.Add(DataSync.DownLoadMasters.DownLoadMastersEnum.ItemMaster);
                lEnumMasters.Add(DataSync.DownLoadMasters.DownLoadMastersEnum.DrCatGift);
                lEnumMasters.Add(DataSync.DownLoadMasters.DownLoadMastersEnum.ChemCatGift);
                lEnumMasters.Add(DataSync.DownLoadMasters.DownLoadMastersEnum.PostMaster);
                lEnumMasters.Add(DataSync.DownLoadMasters.DownLoadMastersEnum.WorkTypeMaster);
                lEnumMasters.Add(DataSync.DownLoadMasters.DownLoadMastersEnum.MonthlyPlan);

                // Kept in a field so OnBackButtonPressed can check whether the download is still
                // running.
                m_dlMaster = new DataSync.DownLoadMasters();
                m_dlMaster.DataSyncWEnv = dswEnv_1;

                DateTime ldtFrom = DateTime.Now.Date;
                // Moves back to the first of the month. On the 17th, AddDays(-16) gives the 1st.
                ldtFrom = ldtFrom.AddDays(-1 * (ldtFrom.Day - 1));
                // The first of next month minus one day is the last day of this month.
                DateTime ldtTo = ldtFrom.AddMonths(1).AddDays(-1);

                DateTime ldtLatestDcrDate = DataSync.DownLoadMP.GetLatestDcrDate(ldtTo, RunTimeConfig.g_dAcc);
                // The day after the latest DCR date within the month up to ldtTo.
                ldtLatestDcrDate = ldtLatestDcrDate.AddDays(1);
                // The range start moves forward only. If the latest DCR is on the 10th, the range
                // becomes 11th to month end; an earlier or missing DCR keeps the 1st.
                if (ldtLatestDcrDate > ldtFrom)
                {
                    ldtFrom = ldtLatestDcrDate;
                }

                DataSync.DownLoadMP.InputPara lInput = new DataSync.DownLoadMP.InputPara();
                lInput.logininfo = dswEnv_1.LogInInfo;
                lInput.fromdate = new DataSync.JSonDate() { day = ldtFrom.Day, month = ldtFrom.Month, year = ldtFrom.Year };
                lInput.todate = new DataSync.JSonDate() { day = ldtTo.Day, month = ldtTo.Month, year = ldtTo.Year };

                // The monthly-plan download uses this from/to range, built from the day, month and
                // year of each date.
                m_dlMaster.MpInputPara = lInput;
                m_dlMaster.DownLoad(lEnumMasters, null);
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// pushing the page and disabling this page
        /// </summary>
        /// <param name="pg_1">page to navigate to</param>
        void NavigateToPage(Page pg_1)
        {
            // PushAsync is not awaited. Disabling the page blocks further taps until OnAppearing
            // enables it again.
            this.Navigation.PushAsync(pg_1);
            this.IsEnabled = false;
            return;
        }

        /// <summary>
        /// Starts at DateTime.MinValue, so the first call always passes the five-minute check.
        /// </summary>
        DateTime m_Last_Start_Service_Call_CapLoc;

        void StartService_LocationCapture()
        {
            try
            {
                string lstrErrMsg;
                CaptureLocationTimeSetting lcSetting;
                // Load setting 🡺 LatLongCapTimeSet
                CaptureLocationTimeSetting.Get(out lcSetting, out lstrErrMsg);
                // period setting is satisfied 🡺 Proceed
                if (!lcSetting.CurrentTimeIsInRange())
                {
                    return;
                }

                ServiceStartStop.IServiceStartStop lSerStartStop;
                lSerStartStop = DependencyService.Get<ServiceStartStop.IServiceStartStop>();

                // Limits start requests to one per five minutes. The timestamp changes only when
                // Start is actually called.
                if (DateTime.Now.Subtract(m_Last_Start_Service_Call_CapLoc).TotalMinutes > 5)
                {
                    lSerStartStop.Start("SYNORO.Droid.CaptureGeoLocationService");
                    m_Last_Start_Service_Call_CapLoc = DateTime.Now;
                }
            }
            catch (Exception)
            {

            }
        }

        public MainPage()
        {
            InitializeComponent();

            // Three dashboard items, each routing its taps to DashBoard_ItemTapped with a string
            // id.
            m_lstDB = new List<DashBoard.IDashBoardItem>();
            m_lstDB.Add(new DashBoard.DBSalesSummary());
            m_lstDB[m_lstDB.Count - 1].ItemTapped += DashBoard_ItemTapped;
            m_lstDB.Add(new DashBoard.DBOutStandingSummary());
            m_lstDB[m_lstDB.Count - 1].ItemTapped += DashBoard_ItemTapped;
            m_lstDB.Add(new DashBoard.DBWorkSummary());
            m_lstDB[m_lstDB.Count - 1].ItemTapped += DashBoard_ItemTapped;
            // Cells are created empty. Their content is filled in once a binding context arrives.
            lvDashBoard.ItemTemplate = new DataTemplate(() => { return GetDashBoardViewCell(); });
            // LayoutChanged starts the one-time automatic download, after the page has been laid
            // out.
            this.LayoutChanged += this_LayoutChanged;
        }

        ViewCell GetDashBoardViewCell()
        {
            ViewCell vc = new ViewCell();
            vc.BindingContextChanged += lvDashBoard_ViewCell_BindingContextChanged;
            return vc;
        }

        private void lvDashBoard_ViewCell_BindingContextChanged(object s, EventArgs e)
        {
            ViewCell lVC = s as ViewCell;
            // A cell can get a null or non-dashboard context, and then it is left unchanged.
            DashBoard.IDashBoardItem l = (lVC.BindingContext as DashBoard.IDashBoardItem);
            if (l == null) return;
            // The view is rebuilt from the item each time the cell's context changes, then
            // refreshed.
            lVC.View = l.GetView();
            l.RefreshView(); 
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // The version label is filled only once.
            if (string.IsNullOrWhiteSpace(lblVerName.Text))
            {
                lblVerName.Text = App.VersionName;
            }

            if (m_Auto_DownLoad_Called)
            {
                this.IsEnabled = true;
            }
            else
            {
                // Before the first layout has started the automatic download, the page stays
                // disabled.
                this.IsEnabled = false;
            }

            // The own-post id, name and child-post flag are looked up once. The lookup is repeated
            // only while the id is still blank.
            if (string.IsNullOrWhiteSpace(m_PostRidSelf))
            {
                int lI;
                UtilUi.GetSelfPostInfo(RunTimeConfig.g_dAcc, out m_PostRidSelf, out m_PostNameSelf, out m_HasChildPost, out lI);
            }

            // The first appearance binds the list. Later appearances refresh each item in place;
            // All returns true every time, so every item is visited.
            if (lvDashBoard.ItemsSource == null)
            {
                lvDashBoard.ItemsSource = m_lstDB;
            }
            else
            {
                m_lstDB.All(p_ =>
                {
                    p_.RefreshView();
                    return true;
                });
            }
            StartService_LocationCapture();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }

        protected override bool OnBackButtonPressed()
        {
            // While a download is running, back presses are consumed so the page cannot be left.
            if (m_dlMaster != null && m_dlMaster.DownLoadIsRunning)
            {
                return true;
            }
            return base.OnBackButtonPressed();
        }

        private void DashBoard_ItemTapped(string Id_1)
        {
            // Every tile needs the network, so nothing opens while offline.
            if(! Xamarin.Forms.DependencyService.Get<NetworkInfo.INetworkInfo>().NetworkIsConnected())
            {
                this.DisplayAlert("", "Internet Connection Is Off.", "Ok");
                return;
            }
            // Repeated here because a tap may come before OnAppearing has found the post id.
            if (string.IsNullOrWhiteSpace(m_PostRidSelf))
            {
                int lI;
                UtilUi.GetSelfPostInfo(RunTimeConfig.g_dAcc, out m_PostRidSelf, out m_PostNameSelf, out m_HasChildPost, out lI);
            }

            if (Id_1 == "SALESAMOUNT")
            {
                NavigateToPage(new UI.rptSalesDetail());
                return;
            }
            if (Id_1 == "OSAMOUNT")
            {
                NavigateToPage(new UI.rptOsDetail());
                return;
            }
            if (Id_1 == "WORKINFO_CALLAVG")
            {
                // Users with child posts get the work-info report. Others go to rptMissedDr for
                // their own post, but only if a post id was found; otherwise the tap does nothing.
                if (m_HasChildPost)
                {
                    NavigateToPage(new UI.rptWorkInfo());
                    return;
                }
                else
                {
                    if (!string.IsNullOrWhiteSpace(m_PostRidSelf))
                    {
                        rptMissedDr rptMedr = new rptMissedDr();
                        rptMedr.InputPara.PostRid = m_PostRidSelf;
                        rptMedr.InputPara.PostName = m_PostNameSelf;
                        NavigateToPage(rptMedr);
                        return;
                    }
                }
            }
        }

        private void this_LayoutChanged(object sender, EventArgs e)
        {
            // LayoutChanged can fire many times. The flag limits the automatic download to once
            // per page instance.
            if (!m_Auto_DownLoad_Called)
            {
                DownLoadAuto();
            }
            m_Auto_DownLoad_Called = true;
        }

        private void BtnMenuDCR_Clicked(object sender, EventArgs e)
        {
            // Any failure while building or pushing the page is ignored, and the page stays as it
            // is.
            try
            {
                UI.entDCRGk page = new entDCRGk();
                this.NavigateToPage(page);
            }
            catch
            {

            }
        }

        private void btnMenuDownLoadMaster_Clicked(object sender, EventArgs e)
        {
            try
            {
                UI.pageUtilDownLoadMasters page = new pageUtilDownLoadMasters();
                this.NavigateToPage(page);
            }
            catch
            {

            }
        }

        private void BtnMenuSetup_Clicked(object sender, EventArgs e)
        {
            try
            {
                UI.entSetUp page = new entSetUp();
                this.NavigateToPage(page);
            }
            catch
            {

            }
        }

        private async void PinchGestureRecognizer_PinchUpdated(object sender, PinchGestureUpdatedEventArgs e)
        {
            // Acts only when the pinch completes, not on each update.
            if (e.Status != GestureStatus.Completed)
            {
                return;
            }
            bool lbYes = await this.DisplayAlert("", "Reset Last Download Flag ?", "Yes", "No");
            if (lbYes)
            {
                string lstrValue;
                // With the key removed, the next automatic download check falls back to the
                // default date and runs again. Here that means the next time a MainPage is
                // created, since this instance has already used its one try.
                UtilKeyValPair.DeleteValue(RunTimeConfig.g_dAcc, "LASTDOWNLOAD", out lstrValue);
            }
        }
    }
}
