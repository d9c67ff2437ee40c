/*
 * Builds a tree of posts from the local POSTMST table, fetches today's work figures for those
 * posts from the server, and lets the user browse the figures level by level. MainCall runs
 * CreateDisplayElement and then DownLoadData on background threads, in that order, because the
 * download fills nodes that the tree step creates. The tree starts at the ISSELF=1 row, m_deMain
 * holds its root, and m_deCurrent holds the node being shown. Tapping a list row with children
 * moves down a level, the back button moves up through Parent, and tapping a missed-doctor label
 * opens rptMissedDr for that post.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using System.Net;
using System.Text;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using WelbeNia;
using NetworkInfo;

namespace SynoRo.UI
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class rptWorkInfo : ContentPage
	{
		public rptWorkInfo ()
		{
			InitializeComponent();
		}
        //----------------------------------------------------------
        public class WorkDetailInputPara
        {
            /// <summary>
            /// Request body for the WorkDetail call; DownLoadData serializes it to JSON with
            /// WebApi.SerializeInJSon.
            /// </summary>
            public SynoRo.DataSync.LoginInfo logininfo;
            public SynoRo.DataSync.JSonDate asondate;
        }
        public class WorkDetailRetuVal
        {
            /// <summary>
            /// DownLoadData fails when errinfo is missing or its errcode is non-zero, and reads lov
            /// only after both checks pass.
            /// </summary>
            public SynoRo.DataSync.ErrInfo errinfo;
            public List<WorkDetailValRecord> lov;
        }
        public class WorkDetailValRecord
        {
            /// <summary>
            /// Matched against DisplayElement.PostRid; a record whose post is not in the tree is
            /// ignored.
            /// </summary>
            public string postrid;
            public int workingdays;
            public int callcount;
            public int activedrcount;
            public int drmatecount;
        }
        //----------------------------------------------------------
        private class DisplayElement
        {
            /// <summary>
            /// One node of the post tree. The plain counters hold the post's own figures, and the
            /// Team counters hold the post's own figures plus those of every descendant.
            /// </summary>
            public string PostRid;
            public string PostName;
            public DisplayElement Parent;
            public int WorkingDays = 0;
            public int WorkingDaysTeam = 0;
            public int CallCount = 0;
            public int CallCountTeam = 0;
            public int ActiveDrCount = 0;
            public int ActiveDrCountTeam = 0;
            public int DrMateCount = 0;
            public int DrMateCountTeam = 0;
            public readonly List<DisplayElement> Children = new List<DisplayElement>();
            //--------------------------------------
            public double CallAverage
            {
                get
                {
                    double ret = 0;
                    // Zero working days gives 0 instead of dividing by zero. For example, 45 calls
                    // over 20 days gives 2.25.
                    if (WorkingDays > 0)
                        ret = Math.Round((double)CallCount / (double)WorkingDays, 2);
                    return ret;
                }
            }
            public double CallAverageTeam
            {
                get
                {
                    double ret = 0;
                    if (WorkingDaysTeam > 0)
                        ret = Math.Round((double)CallCountTeam / (double)WorkingDaysTeam, 2);
                    return ret;
                }
            }
            public double Coverage
            {
                get
                {
                    double ret = 0;
                    // Gives a percentage: 30 doctors met out of 40 active gives 75.00, and no
                    // active doctors gives 0.
                    if (ActiveDrCount > 0)
                        ret = Math.Round((double)DrMateCount / (double)ActiveDrCount * 100, 2);
                    return ret;
                }
            }
            public double CoverageTeam
            {
                get
                {
                    double ret = 0;
                    if (ActiveDrCountTeam > 0)
                        ret = Math.Round((double)DrMateCountTeam / (double)ActiveDrCountTeam * 100, 2);
                    return ret;
                }
            }
            public int MissedDr
            {
                get
                {
                    // With 40 active and 30 met this gives 10; nothing stops it going negative if
                    // more are met than are active.
                    return ActiveDrCount - DrMateCount;
                }
            }
            public int MissedDrTeam
            {
                get
                {
                    return ActiveDrCountTeam - DrMateCountTeam;
                }
            }
            //--------------------------------------
            public DisplayElement GetElement(string PostRid_1)
            {
                DisplayElement dERet = null;
                // Depth-first search over this node and its subtree. It returns the first match
                // found and null when no node has that PostRid.
                if (this.PostRid == PostRid_1)
                    return this;
                foreach (DisplayElement item in Children)
                {
                    if (item.PostRid == PostRid_1)
                    {
                        dERet = item;
                    }
                    else
                    {
                        dERet = item.GetElement(PostRid_1);
                    }
                    if (dERet != null)
                        break;
                }
                return dERet;
            }
        }
        //***************************************************************
        private int m_DownLoadFlg = -1;
        /// <summary>
        /// Error text written by the background steps and shown by MainCall when they fail.
        /// </summary>
        private string m_eStr = "";
        /// <summary>
        /// A value of 0 or below means no data has been shown yet, so OnAppearing starts a load. It
        /// becomes 1 only after a successful load.
        /// </summary>
        private int m_FormState;
        private DisplayElement m_deMain;
        private DisplayElement m_deCurrent;
        //***************************************************************
        private async void MainCall()
        {
            // Stops a second load from starting while one is already running.
            if (m_DownLoadFlg == 1)
                return;
            if (m_FormState <= 0)
            {
                // Set before the first await so that OnAppearing or the back button, arriving
                // during the load, sees it.
                m_DownLoadFlg = 1;
                slRepo.IsEnabled = false;
                gridHeadValue.IsVisible = false;
                aiDownLoadData.IsVisible = true;
                aiDownLoadData.IsRunning = true;
                bool bOk;
                bOk = await Task.Run(() =>
                {
                    return CreateDisplayElement();
                });
                // DownLoadData writes into nodes under m_deMain, so it runs only when the tree was
                // built.
                if (bOk)
                {
                    bOk = await Task.Run(() =>
                    {
                        return DownLoadData();
                    });
                }
                aiDownLoadData.IsRunning = false;
                aiDownLoadData.IsVisible = false;
                slRepo.IsEnabled = true;
                m_DownLoadFlg = 2;
                // On failure m_FormState stays at 0, so the next OnAppearing tries the whole load
                // again.
                if (bOk == false)
                {
                    await DisplayAlert("", m_eStr, "Ok");
                    return;
                }
                m_FormState = 1;
                DisplayCurrent();
                m_DownLoadFlg = 2;
            }
            return;
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Turns the page back on, because NavigateToBack disables it before popping.
            IsEnabled = true;
            if (m_FormState <= 0)
                MainCall();
        }
        protected override bool OnBackButtonPressed()
        {
            // While a download is running, the back press is consumed and does nothing.
            if (m_DownLoadFlg == 1)
                return true;
            // Returning true always overrides the default back behaviour; NavigateToBack decides
            // whether to go up a level or leave the page.
            NavigateToBack();
            return true;
        }
        //***************************************************************
        private bool DisplayCurrent()
        {
            try
            {
                lblHeadName.Text = " " + m_deCurrent.PostName;
                if (gridHeadValue.IsVisible == false)
                    gridHeadValue.IsVisible = true;
                // Team figures are shown only for a post that has subordinates. Otherwise row 2 of
                // the header grid is collapsed to zero height.
                if (m_deCurrent.Children.Count > 0)
                {
                    lblHeadTeamAvg.Text = m_deCurrent.CallAverageTeam.ToString("0.00");
                    lblHeadTeamCov.Text = m_deCurrent.CoverageTeam.ToString("0.00");
                    lblHeadTeamMissed.Text = m_deCurrent.MissedDrTeam.ToString("0");
                }
                else
                {
                    UtilUi.SetGridRowHeight(gridHeadValue, 2, (GridLength)0);
                }
                lblHeadSelfAvg.Text = m_deCurrent.CallAverage.ToString("0.00");
                lblHeadSelfCov.Text = m_deCurrent.Coverage.ToString("0.00");
                lblHeadSelfMissed.Text = m_deCurrent.MissedDr.ToString("0");
                // The list shows the current node's direct children only; deeper levels are
                // reached by tapping.
                lvRepo.ItemsSource = m_deCurrent.Children;
                return true;
            }
            catch (Exception eVal)
            {
                DisplayAlert("", eVal.Message + "\nError Occurred In DisplayCurrent().", "Ok");
                return false;
            }
        }
        private void NavigateToBack()
        {
            DisplayElement de = null;
            // Back from a node goes to its parent. At the root, or with no current node, the page
            // is disabled and popped.
            if (m_deCurrent != null)
                de = m_deCurrent.Parent;
            if (de == null)
            {
                IsEnabled = false;
                Navigation.PopAsync();
                return;
            }
            m_deCurrent = de;
            DisplayCurrent();
        }
        private bool CreateDisplayElement()
        {
            SelnoFen.DataAccess dAcc = null;
            try
            {
                // Opens its own data access object because this runs on a worker thread. The
                // finally block closes it on every path.
                dAcc = UtildAcc.GetNew_Opened_dAcc(RunTimeConfig.g_dAcc);
                if (dAcc == null)
                {
                    m_eStr = "Can't Create Data Access Object.";
                    return false;
                }
                string Qry;
                Qry = "SELECT * FROM POSTMST WHERE ISSELF=1";
                DataTable DtTab;
                if (dAcc.GetDataTable(Qry, out DtTab, out m_eStr) == false)
                    return false;
                if (DtTab.Rows.Count <= 0)
                {
                    m_eStr = "Your Post Not Found In Master.";
                    return false;
                }
                // Only the first ISSELF=1 row is used as the root.
                DataRow drNow = DtTab.Rows[0];
                DisplayElement dEMain = new DisplayElement();
                dEMain.PostRid = NullTo.Str(drNow["RID"]);
                dEMain.PostName = NullTo.Str(drNow["POSTNAME"]);
                dEMain.Parent = null;
                // The tree is published to the fields only after the whole recursive build
                // succeeds, so a failure leaves them unchanged.
                if (AddChildren(dEMain, dAcc) == false)
                    return false;
                m_deMain = dEMain;
                m_deCurrent = dEMain;
                return true;
            }
            catch (Exception eVal)
            {
                m_eStr = eVal.Message + "\nError Orrucrred In CreateDisplayElement().";
                return false;
            }
            finally
            {
                UtildAcc.ClosedAcc(dAcc);
            }
        }
        /// <summary>
        /// Recursively adds every POSTMST row whose PRID equals the parent's RID, sorted by
        /// POSTNAME, and then adds that row's own children in the same way.
        /// </summary>
        private bool AddChildren(DisplayElement deParent_1, SelnoFen.DataAccess dAcc_1)
        {
            try
            {
                string Qry;
                // Single quotes in the RID are doubled, and a null RID is replaced by an empty
                // string before being put into the SQL literal.
                Qry = "SELECT * FROM POSTMST WHERE PRID='" + (deParent_1.PostRid ?? "").Replace("'", "''") + "' Order By POSTNAME";
                DataTable DtTab;
                if (dAcc_1.GetDataTable(Qry, out DtTab, out m_eStr) == false)
                    return false;
                string PostRid;
                bool bBreak;
                DisplayElement de;
                foreach (DataRow drNow in DtTab.Rows)
                {
                    PostRid = NullTo.Str(drNow["RID"]);
                    bBreak = true;
                    de = deParent_1;
                    // Walks from the parent up to the root. A row whose RID matches any of these
                    // ancestors is skipped, which stops a loop in PRID links from recursing
                    // without end. For example, if B is under A and B's children include A, then A
                    // is not added again.
                    while (de != null && bBreak)
                    {
                        if (de.PostRid == PostRid) bBreak = false;
                        de = de.Parent;
                    }
                    if (bBreak == true)
                    {
                        de = new DisplayElement();
                        de.PostRid = PostRid;
                        de.PostName = NullTo.Str(drNow["POSTNAME"]);
                        de.Parent = deParent_1;
                        deParent_1.Children.Add(de);
                        // A failure anywhere deeper in the tree is passed straight up, which ends
                        // the whole build.
                        if (AddChildren(de, dAcc_1) == false)
                            return false;
                    }
                }
                return true;
            }
            catch (Exception eVal)
            {
                m_eStr = eVal.Message + "\nError Occurred In AddChildren().";
                return false;
            }
        }
        /// <summary>
        /// Fills each list cell by hand from its bound DisplayElement, following the same rules as
        /// the header in DisplayCurrent.
        /// </summary>
        private void vCell_BindingContextChanged(object sender, EventArgs e)
        {
            var vCell = sender as ViewCell;
            DisplayElement de = vCell.BindingContext as DisplayElement;
            if (de == null)
                return;
            (vCell.FindByName("lblDtlName") as Label).Text = de.PostName;
            if (de.Children.Count > 0)
            {
                (vCell.FindByName("lblDtlTeamAvg") as Label).Text = de.CallAverageTeam.ToString("0.00");
                (vCell.FindByName("lblDtlTeamCov") as Label).Text = de.CoverageTeam.ToString("0.00");
                (vCell.FindByName("lblDtlTeamMissed") as Label).Text = de.MissedDrTeam.ToString("0");
            }
            else
            {
                // A cell for a post with no subordinates has row 2 of its grid collapsed to zero
                // height instead of showing team figures.
                UtilUi.SetGridRowHeight(vCell.FindByName("gridDtlValue") as Grid, 2, (GridLength)0);
            }
            (vCell.FindByName("lblDtlSelfAvg") as Label).Text = de.CallAverage.ToString("0.00");
            (vCell.FindByName("lblDtlSelfCov") as Label).Text = de.Coverage.ToString("0.00");
            (vCell.FindByName("lblDtlSelfMissed") as Label).Text = de.MissedDr.ToString("0");
        }
        private void lblHeadMissedDr_Tapped(object sender, EventArgs e)
        {
            ShowMissedDr(m_deCurrent.PostRid, m_deCurrent.PostName);
        }

        private void lblDtlMissedDr_Tapped(object sender, EventArgs e)
        {
            // The label inherits its cell's BindingContext, so this is the node for the tapped
            // row.
            DisplayElement de = (sender as Label).BindingContext as DisplayElement;
            if (de == null)
                return;
            ShowMissedDr(de.PostRid, de.PostName);
        }
        private void ShowMissedDr(string PostRid_1, string PostName_1)
        {
            // The missed-doctor report is opened only when the network dependency service reports
            // a connection.
            if (DependencyService.Get<INetworkInfo>().NetworkIsConnected() == false)
            {
                DisplayAlert("", "Internet Connection Is Off.", "Ok");
                return;
            }
            rptMissedDr rMD = new rptMissedDr();
            rMD.InputPara.PostRid = PostRid_1;
            rMD.InputPara.PostName = PostName_1;
            Navigation.PushAsync(rMD);
        }
        private void lvRepo_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            DisplayElement de = e.Item as DisplayElement;
            if (de == null)
                return;
            // A post with no subordinates has nothing further to show, so tapping it does nothing.
            if (de.Children.Count <= 0)
                return;
            m_deCurrent = de;
            DisplayCurrent();
        }
        //--------------------------------------
        private bool DownLoadData()
        {
            SynoRo.DataSync.DataSyncWorkEnvironment dSWEnv;
            SelnoFen.DataAccess dAcc = null;
            HttpWebResponse cResponse = null;
            try
            {
                dAcc = UtildAcc.GetNew_Opened_dAcc(RunTimeConfig.g_dAcc);
                if (dAcc == null)
                {
                    m_eStr = "Can't Create Data Access Object.";
                    return false;
                }
                if (SynoRo.DataSync.UtilDataSync.GetDataSyncWorkEnv(dAcc, out dSWEnv, out m_eStr) == false)
                    return false;
                //--------------------------------
                string Url;
                Url = dSWEnv.ServerUrl1 + ((dSWEnv.ServerUrl1.Length > 0 && dSWEnv.ServerUrl1.Substring(dSWEnv.ServerUrl1.Length - 1, 1) != "/") ? "/" : "");
                Url = Url + "DownLoadData.SVC/WorkDetail";

                WorkDetailInputPara workInput_Obj = new WorkDetailInputPara();
                workInput_Obj.logininfo = dSWEnv.LogInInfo;
                // Asks for figures as of today's date, with the time part removed.
                workInput_Obj.asondate = SynoRo.DataSync.UtilDataSync.Date2JSonDate(DateTime.Now.Date);

                string PostData;
                if (WebApi.SerializeInJSon(workInput_Obj, out PostData, out m_eStr) == false)
                    return false;

                // The JSON text is sent as UTF-8 bytes. The same PostData variable is then reused
                // to hold the response text.
                if (WebApi.PostData(Url, System.Text.Encoding.UTF8.GetBytes(PostData), out cResponse, out m_eStr) == false)
                    return false;

                if (WebApi.WebResponse_Get_Response_String(cResponse, out PostData, out m_eStr) == false)
                    return false;
                //--------------------------------
                WorkDetailRetuVal retuVal;
                if (WebApi.DeSerializeFromJSon<WorkDetailRetuVal>(PostData, out retuVal, out m_eStr) == false)
                    return false;
                if (retuVal.errinfo == null)
                {
                    m_eStr = "Error Info. Was Not Returned From Server.";
                    return false;
                }
                if (retuVal.errinfo.errcode != 0)
                {
                    m_eStr = retuVal.errinfo.errdesc;
                    return false;
                }
                DisplayElement de, deItem;
                foreach (WorkDetailValRecord item in retuVal.lov)
                {
                    // Finds the node by a search through the whole tree. Records for posts that
                    // are not in the tree are skipped.
                    de = m_deMain.GetElement(item.postrid);
                    if (de != null)
                    {
                        // A repeated postrid overwrites the own figures but adds a second time to
                        // the team totals.
                        de.WorkingDays = item.workingdays;
                        de.CallCount = item.callcount;
                        de.ActiveDrCount = item.activedrcount;
                        de.DrMateCount = item.drmatecount;
                        //---------
                        de.WorkingDaysTeam = de.WorkingDaysTeam + item.workingdays;
                        de.CallCountTeam = de.CallCountTeam + item.callcount;
                        de.ActiveDrCountTeam = de.ActiveDrCountTeam + item.activedrcount;
                        de.DrMateCountTeam = de.DrMateCountTeam + item.drmatecount;
                        deItem = de.Parent;
                        while (deItem != null)
                        {
                            deItem.WorkingDaysTeam = deItem.WorkingDaysTeam + item.workingdays;
                            deItem.CallCountTeam = deItem.CallCountTeam + item.callcount;
                            deItem.ActiveDrCountTeam = deItem.ActiveDrCountTeam + item.activedrcount;
                            deItem.DrMateCountTeam = deItem.DrMateCountTeam + item.drmatecount;
                            deItem = deItem.Parent;
                        }
                    }
                }

                return true;
            }
            catch (Exception eVal)
            {
                m_eStr = eVal.Message + "\nError Occurred In DownLoadData().";
                return false;
            }
            finally
            {
                UtildAcc.ClosedAcc(dAcc);
            }
        }
    }
}
