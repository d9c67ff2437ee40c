/*
 * Loads, on the page's first appearance, a list of doctor names for one post from a server and
 * shows them in a list view. OnAppearing calls MainCall, which runs DownLoadData on a background
 * task under a spinner while the back button is blocked, then DisplayCurrent binds the result. The
 * methods share state through fields: m_DownLoadFlg (-1 not started, 1 downloading, 2 done),
 * m_FormState (0 until a load succeeds, then 1), m_eStr for error text and m_lstDr for the names.
 * InputPara must be filled before the page appears, since the request and the header read it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Threading.Tasks;
using System.Data;
using System.Net;
using System.Text;
using SynoRo.DataSync;
using WelbeNia;
using SelnoFen;

namespace SynoRo.UI 
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class rptMissedDr : ContentPage
    {
        #region Private Fields 

        /// <summary>
        /// Stays 0 after a failed download, so the next appearance retries; once 1, later
        /// appearances keep the shown list without reloading.
        /// </summary>
        int m_FormState;
        private int m_DownLoadFlg = -1;
        /// <summary>
        /// Set through out parameters by DownLoadData and its helpers, then read by MainCall after
        /// the await to show the alert.
        /// </summary>
        string m_eStr = "";
        List<string> m_lstDr;

        #endregion Private Fields 

        #region Public Constructors 

        public rptMissedDr()
        {
            InitializeComponent();
        }
        public readonly InputParaObj InputPara = new InputParaObj();
        #endregion Public Constructors 

        #region Protected Methods 

        protected override void OnAppearing()
        {
            base.OnAppearing();
            IsEnabled = true;
            if (m_FormState <= 0)
            {
                MainCall();
            }
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true swallows the back press while a download is running, so the page is
            // not popped mid-request.
            if (m_DownLoadFlg == 1)
                return true;
            return base.OnBackButtonPressed();
        }

        #endregion Protected Methods 

        #region Private Methods 

        private async void MainCall()
        {
            // Guards against a second download starting while one is in progress or after one has
            // succeeded.
            if (m_DownLoadFlg == 1) return;
            if (m_FormState > 0) return;
            m_DownLoadFlg = 1;
            slRepo.IsEnabled = false;
            aiDownLoadData.IsVisible = true;
            aiDownLoadData.IsRunning = true;
            // DownLoadData runs off the UI thread and touches no controls; its result travels
            // through fields and is bound by DisplayCurrent after the await resumes.
            bool dwStatus = await Task.Run(() => { return DownLoadData(); });
            aiDownLoadData.IsRunning = false;
            aiDownLoadData.IsVisible = false;
            slRepo.IsEnabled = true;
            m_DownLoadFlg = 2;
            // On failure m_FormState is left at 0, so the next OnAppearing tries again.
            if (!dwStatus)
            {
                await DisplayAlert("", m_eStr, "Ok"); return;
            }
            m_FormState = 1;
            DisplayCurrent();
            m_DownLoadFlg = 2;
        }
        
        /// <summary>
        /// Request body for the MissedDoctors call, serialized to JSON by WebApi.SerializeInJSon.
        /// </summary>
        public class MissedDoctorInputPara
        {
            public LoginInfo logininfo;
            public string postrid;
            public JSonDate asondate;
        }

        /// <summary>
        /// Server reply: errinfo with errcode 0 means success, and lov holds the names.
        /// </summary>
        public class MissedDrRetuVal
        {
            public ErrInfo errinfo;
            public List<string> lov;
        }

        private bool DownLoadData()
        {
            DataSyncWorkEnvironment dataSyncWorkEnv;
            DataAccess dAcc=null;
            HttpWebResponse webResponse = null;
            try
            {
                // The local data access is needed only to read the sync settings; the finally
                // block closes it on every return path.
                dAcc = UtildAcc.GetNew_Opened_dAcc(RunTimeConfig.g_dAcc);
                if (dAcc == null)
                    return false;
                if (!UtilDataSync.GetDataSyncWorkEnv(dAcc, out dataSyncWorkEnv, out m_eStr))
                    return false;
                string requestUri = dataSyncWorkEnv.ServerUrl1;
                // Adds a slash only when the base URL is non-empty and lacks one, so "srv/api"
                // becomes "srv/api/DownLoadData.SVC/MissedDoctors" and "srv/api/" gets no double
                // slash.
                requestUri += (requestUri.Length > 0 && requestUri.Substring(requestUri.Length - 1, 1) != "/" ? "/" : "");
                requestUri += "DownLoadData.SVC/MissedDoctors";
                string jSonString;
                // The as-of date is today's date with the time dropped.
                if (!WebApi.SerializeInJSon(new MissedDoctorInputPara()
                {
                    logininfo=dataSyncWorkEnv.LogInInfo,
                    asondate=UtilDataSync.Date2JSonDate(System.DateTime.Now.Date),
                    postrid=InputPara .PostRid 
                },out jSonString ,out m_eStr ))
                    return false;

                if (!WebApi.PostData(requestUri, Encoding.UTF8.GetBytes(jSonString), out webResponse, out m_eStr))
                    return false;
                if (!WebApi.WebResponse_Get_Response_String(webResponse, out jSonString, out m_eStr))
                    return false;
                MissedDrRetuVal mSMRetuVal;
                if (!WebApi.DeSerializeFromJSon<MissedDrRetuVal>(jSonString, out mSMRetuVal, out m_eStr))
                    return false;
                // A reply with no error block is treated as a failure rather than as success.
                if (mSMRetuVal.errinfo == null)
                {
                    m_eStr = "Error Info. Was Not Returned From Server."; return false;
                }
                if (mSMRetuVal.errinfo .errcode !=0)
                {
                    m_eStr = mSMRetuVal.errinfo.errdesc; return false ;
                }
                
                m_lstDr = mSMRetuVal.lov;
                return true;
            }
            catch (Exception Ex)
            {
                m_eStr = Ex.Message + "\nError Occurred In DownLoadData().";
                return false;
            }
            finally
            {
                UtildAcc.ClosedAcc(dAcc);
            }
        }

        private bool DisplayCurrent()
        {
            try
            {
                lblHeadName.Text = InputPara.PostName + " (Missed Dr.)";
                // Each list item is a plain string, which becomes the BindingContext that
                // vCell_BindingContextChanged copies into its label.
                lvRepo.ItemsSource = m_lstDr;
                return true;
            }
            catch (Exception Ex)
            {
                this.DisplayAlert("", Ex.Message + "\nError Occurred In DisplayCurrent().", "Ok");
                return false;
            }
        }

        private void NavigateToBack()
        {
            try
            {
                // Pops only while this page is still on the stack, then disables it so no further
                // input reaches it.
                if (!this.Navigation.NavigationStack.Contains(this))
                {
                    return;
                }
                this.Navigation.PopAsync();
                this.IsEnabled = false;
            }
            catch
            {
            }
        }

        #endregion Private Methods 

        private void vCell_BindingContextChanged(object sender, EventArgs e)
        {
            var viewCell = sender as ViewCell;
            var drName = viewCell.BindingContext as string;
            // Returns when the context is not a string, such as null.
            if (drName == null) return;
            var tt = (viewCell.FindByName("lblDtlName") as Label);
            tt.Text = drName; 
        }

        /// <summary>
        /// PostRid is sent to the server, and PostName is shown in the header.
        /// </summary>
        public class InputParaObj
        {
            public string PostRid = "";
            public string PostName = "";
        }

    }
}
