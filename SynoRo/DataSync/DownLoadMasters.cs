/*
 * Downloads a caller-chosen list of master and plan tables from the sync server into the local
 * database, with a modal progress popup on screen. DownLoad checks its inputs and builds the popup
 * through CreatePopupDialog. It then opens one data access object and walks the list in order,
 * calling one private _In helper per entry. Each helper fetches on a background task, writes
 * through the shared data access object and returns an ErrInfo. Per-item failures collect in the
 * popup's error label, while setup failures and exceptions go to HasError and ErrStr. The popup
 * closes itself on success; with item errors it stays up until Close is pressed, and the caller's
 * delegate runs whenever it closes.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using SelnoFen;
using WelbeNia;
using Syncfusion.XForms.PopupLayout;
using System.Threading.Tasks;
using JaltaLix;

namespace SynoRo.DataSync
{
    /// <summary>
    /// One instance drives one run at a time. The popup controls live in fields from
    /// CreatePopupDialog until the end of DownLoad. DownLoad cannot be awaited, so
    /// DownLoadIsRunning is how callers see whether a run is still going.
    /// </summary>
    public class DownLoadMasters
    {
        /// <summary>
        /// Selects what DownLoad fetches. The numeric values play no part in ordering: items are
        /// processed in the order they appear in the list passed to DownLoad, and a value listed
        /// twice is downloaded twice.
        /// </summary>
        public enum DownLoadMastersEnum
        {
            ItemMaster = 1,
            DoctorMaster = 2,
            ChemistMaster = 3,
            CityMaster = 4,
            PostMaster = 5,
            WorkTypeMaster = 6,
            MonthlyPlan = 7,
            JointWorkingCalls = 8,
            DrCatGift = 9,
            ChemCatGift = 10,
            PostDr = 11,
            SetUp = 12
        }

        /// <summary>
        /// ErrStr and HasError report failures of the run as a whole: bad input, popup or data
        /// access setup, or an unexpected exception. Errors from individual items are shown only in
        /// the popup. HasError is set to true in this class but never cleared.
        /// </summary>
        public string ErrStr = "";
        /// <summary>
        /// Must be set before DownLoad. Its ServerUrl1 and byteArrLogInInfo are handed to every
        /// item download.
        /// </summary>
        public DataSyncWorkEnvironment DataSyncWEnv = null;
        /// <summary>
        /// Required only when the list contains MonthlyPlan; it is sent to the monthly plan
        /// download in place of the login bytes.
        /// </summary>
        public DownLoadMP.InputPara MpInputPara = null;
        /// <summary>
        /// Sent to the joint working calls download in place of the login bytes.
        /// </summary>
        public DownLoadJWCalls.InputPara JWCallInputPara = null;
        public bool HasError = false;

        /// <summary>
        /// The popup and its controls are created afresh by CreatePopupDialog on each run. DownLoad
        /// drops the control references at the end, and CloseDialog drops the popup.
        /// </summary>
        private SfPopupLayout m_PopupDlg = null;
        private Label m_lblErrMsg = null;
        private Label m_lblProcessMsg = null;
        private ActivityIndicator m_aiProcess = null;
        private Button m_btnClose = null;
        /// <summary>
        /// Backing value for DownLoadIsRunning.
        /// </summary>
        private bool m_DownLoadIsRunning = false;

        public delegate void DialogBoxClosedDelegate();
        /// <summary>
        /// The caller's callback, invoked from PopupDialog_Closed; DownLoad stores it only after
        /// every setup check has passed.
        /// </summary>
        private DialogBoxClosedDelegate m_dlgCloseDelegate = null;

        //1. Data Sync.
        public async void DownLoad(List<DownLoadMastersEnum> lstDownLoadOpt_1, DialogBoxClosedDelegate dlgCloseDelegate_1 = null)
        {
            // This is async void, so the caller cannot await it; completion is signalled through
            // the close delegate and DownLoadIsRunning. ProcYn gates the loop, and
            // DownLoadErrCount decides in finally whether the popup closes by itself.
            int DownLoadErrCount = 0;
            bool ProcYn = false;
            ErrInfo s = null;
            DataAccess dAcc1 = null;
            try
            {
                // Set before the checks so it is true for the whole call; the finally block clears
                // it on every exit, including the early returns.
                m_DownLoadIsRunning = true;
                if (lstDownLoadOpt_1 == null)
                {
                    HasError = true;
                    ErrStr = "List Of Master To Be Download Is Null.";
                    return;
                }
                
                if(DataSyncWEnv == null)
                {
                    HasError = true;
                    ErrStr = "Data Synchronization Work Environment Is Not Set.";
                    return;
                }
                // A missing monthly plan parameter is rejected before any UI is built, so nothing
                // is shown to the user.
                if (lstDownLoadOpt_1.Contains(DownLoadMastersEnum.MonthlyPlan) && this.MpInputPara == null)
                {
                    HasError = true;
                    ErrStr = "Monthly Plan Input Parameter Is Not Set.";
                    return;
                }
                // CreatePopupDialog records its own failure in HasError and ErrStr, so this branch
                // only returns.
                if (!this.CreatePopupDialog())
                {
                    return;
                }
                // A single opened data access object, derived from the global one, is shared by
                // every item's write step and closed in finally.
                dAcc1 = UtildAcc.GetNew_Opened_dAcc(RunTimeConfig.g_dAcc);
                if(dAcc1 == null)
                {
                    this.HasError = true;
                    this.ErrStr = "Can't Get Data Access Object.";
                    return;
                }

                ProcYn = true;
                m_dlgCloseDelegate = dlgCloseDelegate_1;
                // The popup opens only after validation and setup succeed, so an early return
                // never shows it.
                m_PopupDlg.IsOpen = true;
                // While the indicator is visible, PopupDialog_Closing cancels any close request,
                // so the popup cannot be dismissed mid-run.
                m_aiProcess.IsRunning = true;
                m_aiProcess.IsVisible = true;
                foreach (DownLoadMastersEnum dme in lstDownLoadOpt_1)
                {
                    // ProcYn is cleared after a login failure or a PostData error, which skips all
                    // remaining items.
                    if (!ProcYn)
                    {
                        break;
                    }
                    // Each value matches at most one branch. The label is set on the UI context
                    // before each await, and the awaits resume there, so the labels can be changed
                    // directly.
                    if (dme == DownLoadMastersEnum.ItemMaster)
                    {
                        this.m_lblProcessMsg.Text = "Downloading Item Master";
                        s = await DownLoadItemMaster_In(dAcc1);
                    }
                    if (dme == DownLoadMastersEnum.DoctorMaster)
                    {
                        this.m_lblProcessMsg.Text = "Downloading Doctor Master";
                        s = await DownLoadDoctorMaster_In(dAcc1);
                    }
                    if (dme == DownLoadMastersEnum.ChemistMaster)
                    {
                        this.m_lblProcessMsg.Text = "Downloading Chemist Master";
                        s = await DownLoadChemistMaster_In(dAcc1);
                    }
                    if (dme == DownLoadMastersEnum.CityMaster)
                    {
                        this.m_lblProcessMsg.Text = "Downloading City Master";
                        s = await DownLoadCityMaster_In(dAcc1);
                    }
                    if (dme == DownLoadMastersEnum.PostMaster)
                    {
                        this.m_lblProcessMsg.Text = "Downloading Post Master";
                        s = await DownLoadPostMaster_In(dAcc1);
                    }
                    if (dme == DownLoadMastersEnum.WorkTypeMaster)
                    {
                        this.m_lblProcessMsg.Text = "Downloading Work Type Master";
                        s = await DownLoadWorkTypeMaster_In(dAcc1);
                    }
                    if (dme == DownLoadMastersEnum.MonthlyPlan)
                    {
                        this.m_lblProcessMsg.Text = "Downloading Monthly Plan";
                        s = await DownLoadMP_In(dAcc1);
                    }
                    if (dme == DownLoadMastersEnum.JointWorkingCalls)
                    {
                        this.m_lblProcessMsg.Text = "Downloading Joint Working Calls";
                        s = await DownLoadJWCalls_In(dAcc1);
                    }
                    if (dme == DownLoadMastersEnum.DrCatGift)
                    {
                        this.m_lblProcessMsg.Text = "Downloading Doctor Category Wise Gift";
                        s = await DownLoadDrCatGift_In(dAcc1);
                    }
                    if (dme == DownLoadMastersEnum.ChemCatGift)
                    {
                        this.m_lblProcessMsg.Text = "Downloading Chemist Category Wise Gift";
                        s = await DownLoadChemCatGift_In(dAcc1);
                    }
                    if (dme == DownLoadMastersEnum.PostDr)
                    {
                        this.m_lblProcessMsg.Text = "Downloading Post Dr.";
                        s = await DownLoadPostDr_In(dAcc1);
                    }
                    if (dme == DownLoadMastersEnum.SetUp)
                    {
                        this.m_lblProcessMsg.Text = "Downloading Setup.";
                        s = await DownLoadSetup_In(dAcc1);
                    }
                    // s holds the result from this iteration's helper, where errcode 0 means
                    // success. Any other error is counted, and unless the check below stops the
                    // run, the loop goes on to the next item.
                    if (s.errcode != 0)//Error Occurred In Any Process.
                    {
                        DownLoadErrCount += 1;
                        // Example: for ItemMaster, DoctorMaster, CityMaster, a DoctorMaster result
                        // with loginfail set stops the run before CityMaster, and its description
                        // gains the login failed line.
                        if (s.loginfail != 0 || s.errcode == UtilDataSync.ErrCode.PostData)
                        {
                            //No Use Of Proceeding For Further Downloading Process. Since The Error Occurred In The Step 
                            //Might Block Further. So Exiting The Sync Immediatly.
                            ProcYn = false;
                            s.errdesc = s.errdesc + (s.loginfail != 0 ? "\nLogin Failed At Server." : "");
                        }
                        // A separator line is added only between entries: one failure shows just
                        // its text, and two give "first\n***************\nsecond".
                        m_lblErrMsg.Text = m_lblErrMsg.Text + (string.IsNullOrWhiteSpace(m_lblErrMsg.Text) ? "" : "\n***************\n") + s.errdesc;
                    }
                }
                // Hides the progress text once the loop ends, so only the error text remains
                // visible.
                m_lblProcessMsg.IsVisible = false;
            }
            catch (Exception ex)
            {
                // Exceptions are not rethrown, since nothing can observe them from an async void
                // method; the caller reads ErrStr instead.
                HasError = true;
                ErrStr = ex.Message + " Error Occurred In DownLoadMasters.DownLoad().";
            }
            finally
            {
                m_DownLoadIsRunning = false;
                // Also runs on the early returns, when dAcc1 was never obtained and is still null.
                UtildAcc.ClosedAcc(dAcc1);
                try
                {
                    // Hiding the indicator must happen before CloseDialog, because
                    // PopupDialog_Closing cancels the close while it is visible.
                    if (this.m_aiProcess != null)
                    {
                        m_aiProcess.IsRunning = false;
                        m_aiProcess.IsVisible = false;
                    }
                }
                catch { }
                // Closes automatically when every item succeeded or when the run failed as a whole
                // (HasError). Only when items failed without HasError does the popup stay up with
                // its Close button so the errors can be read. An empty list counts as success, so
                // the popup opens and closes at once.
                if (this.HasError || DownLoadErrCount == 0)
                {
                    CloseDialog();
                }
                else
                {
                    // StaysOpen is turned off and the Close button shown, so the user can dismiss
                    // the popup after reading the errors.
                    this.m_PopupDlg.StaysOpen = false;
                    m_btnClose.IsVisible = true;
                }
                // Drops the control references; with m_aiProcess null, PopupDialog_Closing no
                // longer blocks a later close from the Close button.
                this.m_lblErrMsg = null;
                this.m_lblErrMsg = null;
                this.m_aiProcess = null;
                this.m_btnClose = null;
            }
        }
        /// <summary>
        /// True from the start of DownLoad until its finally block runs, including runs that return
        /// early.
        /// </summary>
        public bool DownLoadIsRunning
        {
            get
            {
                return m_DownLoadIsRunning;
            }
        }

        //2. Popup Dialog Box.
        private bool CreatePopupDialog()
        {
            // Builds a new popup on each call and returns true, or records the exception in
            // HasError and ErrStr and returns false. An AbsoluteLayout holds a full-size
            // StackLayout, with the activity indicator floated on top. The stack holds the title,
            // the progress label, the scrolling error label and a hidden Close button.
            AbsoluteLayout alMain = null;
            try
            {
                m_PopupDlg = new SfPopupLayout();
                m_PopupDlg.Padding = 1;
                m_PopupDlg.PopupView.IsVisible = false;
                m_PopupDlg.PopupView.ShowFooter = false;
                m_PopupDlg.PopupView.ShowHeader = false;
                m_PopupDlg.PopupView.ShowCloseButton = false;
                // Closing is used to block dismissal during a download; Closed forwards to the
                // caller's delegate.
                m_PopupDlg.Closing += PopupDialog_Closing;
                m_PopupDlg.Closed += PopupDialog_Closed;

                alMain = new AbsoluteLayout();
                StackLayout mainLay = new StackLayout()
                {
                    BackgroundColor = Color.LightGoldenrodYellow,
                    Padding = new Thickness(2, 1, 2, 1),
                    Spacing = 1,
                    HorizontalOptions = LayoutOptions.Fill,
                    VerticalOptions = LayoutOptions.Fill
                };
                // Rectangle (0, 0, 1, 1) with AbsoluteLayoutFlags.All is read proportionally, so
                // the stack fills the whole popup.
                alMain.Children.Add(mainLay, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);

                Label lbl = new Label()
                {
                    Text = "Download Data",
                    HorizontalOptions = LayoutOptions.Fill,
                    VerticalOptions = LayoutOptions.Start,
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Center,
                    BackgroundColor = Color.Maroon,
                    TextColor = Color.White,
                    FontSize = Xamarin.Forms.Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                    FontAttributes = FontAttributes.Bold,
                    HeightRequest = 40
                };
                mainLay.Children.Add(lbl);

                lbl = new Label()
                {
                    Text = "",
                    HorizontalOptions = LayoutOptions.Fill,
                    VerticalOptions = LayoutOptions.Start,
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Center,
                    BackgroundColor = Color.LightPink,
                    TextColor = Color.Navy,
                    FontSize = Xamarin.Forms.Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                    FontAttributes = FontAttributes.Bold,
                    HeightRequest = 30
                };
                mainLay.Children.Add(lbl);
                // DownLoad writes the name of the item being fetched into this label.
                m_lblProcessMsg = lbl;

                // StartAndExpand gives the scroll view the spare height, so accumulated error text
                // scrolls inside it.
                ScrollView sv = new ScrollView()
                {
                    VerticalOptions = LayoutOptions.StartAndExpand,
                    HorizontalOptions = LayoutOptions.Fill
                };
                mainLay.Children.Add(sv);

                lbl = new Label()
                {
                    Text = "",
                    HorizontalOptions = LayoutOptions.Fill,
                    VerticalOptions = LayoutOptions.Fill,
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalTextAlignment = TextAlignment.Start,
                    FontSize = Xamarin.Forms.Device.GetNamedSize(NamedSize.Small, typeof(Label))
                };
                sv.Content = lbl;
                // DownLoad appends each failed item's description to this label.
                m_lblErrMsg = lbl;

                m_aiProcess = new ActivityIndicator()
                {
                    IsVisible = false
                };
                // With PositionProportional, x and y of 0.5 center the indicator, while width and
                // height stay at 50 device units.
                alMain.Children.Add(m_aiProcess, new Rectangle(0.5, 0.5, 50, 50), AbsoluteLayoutFlags.PositionProportional);

                // Stays hidden unless DownLoad finishes with item errors and no HasError.
                Button btnClose = new Button()
                {
                    Text = "Close",
                    HorizontalOptions = LayoutOptions.Fill,
                    VerticalOptions = LayoutOptions.Start,
                    IsVisible = false
                };
                btnClose.Clicked +=
                (s, e) =>
                {
                    this.CloseDialog();
                };
                mainLay.Children.Add(btnClose);
                m_btnClose = btnClose;

                // The template returns the same alMain instance each time rather than building a
                // new layout.
                m_PopupDlg.PopupView.ContentTemplate = new DataTemplate(() => alMain);

                return true;
            }
            catch (Exception ex)
            {
                HasError = true;
                ErrStr = ex.Message + " Error Occurred In DownLoadMasters.CreatePopupDialog().";
                return false;
            }
        }
        private void PopupDialog_Closing(object sender, Syncfusion.XForms.Core.CancelEventArgs e)
        {
            // Refuses to close while the indicator is visible, so the popup can only close once
            // DownLoad has hidden the indicator or released it.
            e.Cancel = (this.m_aiProcess != null && this.m_aiProcess.IsVisible);
        }
        private void PopupDialog_Closed(object sender, EventArgs e)
        {
            try
            {
                // Exceptions from the caller's callback are swallowed so they do not escape the
                // event handler.
                this.m_dlgCloseDelegate?.Invoke();
            }
            catch { }
        }
        /// <summary>
        /// Called from DownLoad's finally block and from the Close button. Nulling the field makes
        /// a second call do nothing, and any exception from Dismiss is ignored.
        /// </summary>
        private void CloseDialog()
        {
            if (m_PopupDlg != null)
            {
                try
                {
                    m_PopupDlg.Dismiss();
                }
                catch { }
                m_PopupDlg = null;
            }
        }

        /// <summary>
        /// Each _In helper follows the same pattern. It downloads on a thread-pool task and returns
        /// the server result unchanged if errcode is nonzero. It then writes to the local table on
        /// another task and appends a table-specific message if that fails. Any exception becomes
        /// errcode -501 with the method name in errdesc. A fresh downloader object per call carries
        /// the fetched data from DownLoadData to WriteData.
        /// </summary>
        private async Task<ErrInfo> DownLoadItemMaster_In(DataAccess dAcc_1)
        {
            ErrInfo eInfo = new ErrInfo();
            DownLoadItemMaster dlImst = null;
            try
            {
                dlImst = new DownLoadItemMaster();

                // Task.Run keeps the network call off the UI thread; the await resumes on the
                // caller's context.
                eInfo = await Task.Run<ErrInfo>(
                    () =>
                    {
                        return dlImst.DownLoadData(this.DataSyncWEnv.ServerUrl1, this.DataSyncWEnv.byteArrLogInInfo);
                    }
                    );
                // Download errors are returned untouched so DownLoad can inspect loginfail and
                // errcode.
                if (eInfo.errcode != 0) { return eInfo; }
                eInfo = await Task.Run<ErrInfo>(
                    () =>
                    {
                        return dlImst.WriteData(dAcc_1);
                    }
                );
                if (eInfo.errcode != 0)
                {
                    eInfo.errdesc = eInfo.errdesc + " Error Occurred While Trying To Write Downloaded Data To Item Master Table."; return eInfo;
                }
            }
            catch (Exception ex)
            {
                // A fixed -501 marks a local exception, in contrast to codes reported by the
                // downloader itself.
                eInfo.errcode = -501;
                eInfo.errdesc = ex.Message + " Error Occurred In DownLoadItemMaster_In().";
            }
            return eInfo;
        }
        /// <summary>
        /// Same download-then-write pattern as DownLoadItemMaster_In, for the doctor master.
        /// </summary>
        private async Task<ErrInfo> DownLoadDoctorMaster_In(DataAccess dAcc_1)
        {
            ErrInfo eInfo = new ErrInfo();
            DownLoadDoctorMaster dlDrMst = null;
            try
            {
                dlDrMst = new DownLoadDoctorMaster();

                eInfo = await Task.Run<ErrInfo>(
                    () =>
                    {
                        return dlDrMst.DownLoadData(this.DataSyncWEnv.ServerUrl1, this.DataSyncWEnv.byteArrLogInInfo);
                    }
                    );
                if (eInfo.errcode != 0) { return eInfo; }
                eInfo = await Task.Run<ErrInfo>(
                    () =>
                    {
                        return dlDrMst.WriteData(dAcc_1);
                    }
                );
                if (eInfo.errcode != 0)
                {
                    eInfo.errdesc = eInfo.errdesc + " Error Occurred While Trying To Write Downloaded Data To Doctor Master Table."; return eInfo;
                }
            }
            catch (Exception ex)
            {
                eInfo.errcode = -501;
                eInfo.errdesc = ex.Message + " Error Occurred In DownLoadDoctorMaster_In().";
            }
            return eInfo;
        }
        /// <summary>
        /// Same pattern, for the chemist master.
        /// </summary>
        private async Task<ErrInfo> DownLoadChemistMaster_In(DataAccess dAcc_1)
        {
            ErrInfo eInfo = new ErrInfo();
            DownLoadChemistMaster dlChemMst = null;
            try
            {
                dlChemMst = new DownLoadChemistMaster();

                eInfo = await Task.Run<ErrInfo>(
                    () =>
                    {
                        return dlChemMst.DownLoadData(this.DataSyncWEnv.ServerUrl1, this.DataSyncWEnv.byteArrLogInInfo);
                    }
                    );
                if (eInfo.errcode != 0) { return eInfo; }
                eInfo = await Task.Run<ErrInfo>(
                    () =>
                    {
                        return dlChemMst.WriteData(dAcc_1);
                    }
                );
                if (eInfo.errcode != 0)
                {
                    eInfo.errdesc = eInfo.errdesc + " Error Occurred While Trying To Write Downloaded Data To Chemist Master Table."; return eInfo;
                }
            }
            catch (Exception ex)
            {
                eInfo.errcode = -501;
                eInfo.errdesc = ex.Message + " Error Occurred In DownLoadChemistMaster_In().";
            }
            return eInfo;
        }
        /// <summary>
        /// Same pattern, for the city master.
        /// </summary>
        private async Task<ErrInfo> DownLoadCityMaster_In(DataAccess dAcc_1)
        {
            ErrInfo eInfo = new ErrInfo();
            DownLoadCityMaster dlCityMst = null;
            try
            {
                dlCityMst = new DownLoadCityMaster();

                eInfo = await Task.Run<ErrInfo>(
                    () =>
                    {
                        return dlCityMst.DownLoadData(this.DataSyncWEnv.ServerUrl1, this.DataSyncWEnv.byteArrLogInInfo);
                    }
                    );
                if (eInfo.errcode != 0) { return eInfo; }
                eInfo = await Task.Run<ErrInfo>(
                    () =>
                    {
                        return dlCityMst.WriteData(dAcc_1);
                    }
                );
                if (eInfo.errcode != 0)
                {
                    eInfo.errdesc = eInfo.errdesc + " Error Occurred While Trying To Write Downloaded Data To City Master Table."; return eInfo;
                }
            }
            catch (Exception ex)
            {
                eInfo.errcode = -501;
                eInfo.errdesc = ex.Message + " Error Occurred In DownLoadCityMaster_In().";
            }
            return eInfo;
        }
        /// <summary>
        /// Same pattern, using the DownLoadPostMst downloader.
        /// </summary>
        private async Task<ErrInfo> DownLoadPostMaster_In(DataAccess dAcc_1)
        {
            ErrInfo eInfo = new ErrInfo();
            DownLoadPostMst dlPostMst = null;
            try
            {
                dlPostMst = new DownLoadPostMst();

                eInfo = await Task.Run<ErrInfo>(
                    () =>
                    {
                        return dlPostMst.DownLoadData(this.DataSyncWEnv.ServerUrl1, this.DataSyncWEnv.byteArrLogInInfo);
                    }
                    );
                if (eInfo.errcode != 0) { return eInfo; }
                eInfo = await Task.Run<ErrInfo>(
                    () =>
                    {
                        return dlPostMst.WriteData(dAcc_1);
                    }
                );
                if (eInfo.errcode != 0)
                {
                    eInfo.errdesc = eInfo.errdesc + " Error Occurred While Trying To Write Downloaded Data To Post Master Table."; return eInfo;
                }
            }
            catch (Exception ex)
            {
                eInfo.errcode = -501;
                eInfo.errdesc = ex.Message + " Error Occurred In DownLoadPostMaster_In().";
            }
            return eInfo;
        }
        /// <summary>
        /// Same pattern, for the work type master.
        /// </summary>
        private async Task<ErrInfo> DownLoadWorkTypeMaster_In(DataAccess dAcc_1)
        {
            ErrInfo eInfo = new ErrInfo();
            DownLoadWorkTypeMaster dlWtMst = null;
            try
            {
                dlWtMst = new DownLoadWorkTypeMaster();

                eInfo = await Task.Run<ErrInfo>(
                    () =>
                    {
                        return dlWtMst.DownLoadData(this.DataSyncWEnv.ServerUrl1, this.DataSyncWEnv.byteArrLogInInfo);
                    }
                    );
                if (eInfo.errcode != 0) { return eInfo; }
                eInfo = await Task.Run<ErrInfo>(
                    () =>
                    {
                        return dlWtMst.WriteData(dAcc_1);
                    }
                );
                if (eInfo.errcode != 0)
                {
                    eInfo.errdesc = eInfo.errdesc + " Error Occurred While Trying To Write Downloaded Data To Work Type Master Table."; return eInfo;
                }
            }
            catch (Exception ex)
            {
                eInfo.errcode = -501;
                eInfo.errdesc = ex.Message + " Error Occurred In DownLoadWorkTypeMaster_In().";
            }
            return eInfo;
        }
        /// <summary>
        /// Sends MpInputPara instead of the login bytes; DownLoad has already rejected a null value
        /// when MonthlyPlan is listed.
        /// </summary>
        private async Task<ErrInfo> DownLoadMP_In(DataAccess dAcc_1)
        {
            ErrInfo eInfo = new ErrInfo();
            DownLoadMP dlMP = null;
            try
            {
                dlMP = new DownLoadMP();

                eInfo = await Task.Run<ErrInfo>(
                    () =>
                    {
                        return dlMP.DownLoadData(this.DataSyncWEnv.ServerUrl1, this.MpInputPara);
                    }
                    );
                if (eInfo.errcode != 0) { return eInfo; }
                eInfo = await Task.Run<ErrInfo>(
                    () =>
                    {
                        return dlMP.WriteData(dAcc_1);
                    }
                );
                if (eInfo.errcode != 0)
                {
                    eInfo.errdesc = eInfo.errdesc + " Error Occurred While Trying To Write Downloaded Data To Monthly Plan Table."; return eInfo;
                }
            }
            catch (Exception ex)
            {
                eInfo.errcode = -501;
                eInfo.errdesc = ex.Message + " Error Occurred In DownLoadMP_In().";
            }
            return eInfo;
        }
        /// <summary>
        /// Sends JWCallInputPara instead of the login bytes, as it currently stands on the
        /// instance.
        /// </summary>
        private async Task<ErrInfo> DownLoadJWCalls_In(DataAccess dAcc_1)
        {
            ErrInfo eInfo = new ErrInfo();
            DownLoadJWCalls dlJWCalls = null;
            try
            {
                dlJWCalls = new DownLoadJWCalls();

                eInfo = await Task.Run<ErrInfo>(
                    () =>
                    {
                        return dlJWCalls.DownLoadData(this.DataSyncWEnv.ServerUrl1, this.JWCallInputPara);
                    }
                    );
                if (eInfo.errcode != 0) { return eInfo; }
                eInfo = await Task.Run<ErrInfo>(
                    () =>
                    {
                        return dlJWCalls.WriteData(dAcc_1);
                    }
                );
                if (eInfo.errcode != 0)
                {
                    eInfo.errdesc = eInfo.errdesc + " Error Occurred While Trying To Write Downloaded Data To Call Table."; return eInfo;
                }
            }
            catch (Exception ex)
            {
                eInfo.errcode = -501;
                eInfo.errdesc = ex.Message + " Error Occurred In DownLoadJWCalls_In().";
            }
            return eInfo;
        }
        /// <summary>
        /// Same pattern, for doctor category wise gifts, with the login bytes from DataSyncWEnv.
        /// </summary>
        private async Task<ErrInfo> DownLoadDrCatGift_In(DataAccess dAcc_1)
        {
            ErrInfo eInfo = new ErrInfo();
            DownLoadDrCatGift dlDrCatGift = null;
            try
            {
                dlDrCatGift = new DownLoadDrCatGift();

                eInfo = await Task.Run<ErrInfo>(
                    () =>
                    {
                        return dlDrCatGift.DownLoadData(this.DataSyncWEnv.ServerUrl1, this.DataSyncWEnv.byteArrLogInInfo);
                    }
                    );
                if (eInfo.errcode != 0) { return eInfo; }
                eInfo = await Task.Run<ErrInfo>(
                    () =>
                    {
                        return dlDrCatGift.WriteData(dAcc_1);
                    }
                );
                if (eInfo.errcode != 0)
                {
                    eInfo.errdesc = eInfo.errdesc + " Error Occurred While Trying To Write Downloaded Data To Call Table."; return eInfo;
                }
            }
            catch (Exception ex)
            {
                eInfo.errcode = -501;
                eInfo.errdesc = ex.Message + " Error Occurred In DownLoadDrCatGift_In().";
            }
            return eInfo;
        }
        /// <summary>
        /// Same pattern, using the DownLoadChemistCatGift downloader.
        /// </summary>
        private async Task<ErrInfo> DownLoadChemCatGift_In(DataAccess dAcc_1)
        {
            ErrInfo eInfo = new ErrInfo();
            DownLoadChemistCatGift dlChemCatGift = null;
            try
            {
                dlChemCatGift = new DownLoadChemistCatGift();

                eInfo = await Task.Run<ErrInfo>(
                    () =>
                    {
                        return dlChemCatGift.DownLoadData(this.DataSyncWEnv.ServerUrl1, this.DataSyncWEnv.byteArrLogInInfo);
                    }
                    );
                if (eInfo.errcode != 0) { return eInfo; }
                eInfo = await Task.Run<ErrInfo>(
                    () =>
                    {
                        return dlChemCatGift.WriteData(dAcc_1);
                    }
                );
                if (eInfo.errcode != 0)
                {
                    eInfo.errdesc = eInfo.errdesc + " Error Occurred While Trying To Write Downloaded Data To Chemist Category Wise Gift Item Table."; return eInfo;
                }
            }
            catch (Exception ex)
            {
                eInfo.errcode = -501;
                eInfo.errdesc = ex.Message + " Error Occurred In DownLoadChemCatGift_In().";
            }
            return eInfo;
        }
        /// <summary>
        /// Same pattern, for post doctor data.
        /// </summary>
        private async Task<ErrInfo> DownLoadPostDr_In(DataAccess dAcc_1)
        {
            ErrInfo eInfo = new ErrInfo();
            DownLoadPostDr dlPostDr = null;
            try
            {
                dlPostDr = new DownLoadPostDr();

                eInfo = await Task.Run<ErrInfo>(
                    () =>
                    {
                        return dlPostDr.DownLoadData(this.DataSyncWEnv.ServerUrl1, this.DataSyncWEnv.byteArrLogInInfo);
                    }
                    );
                if (eInfo.errcode != 0) { return eInfo; }
                eInfo = await Task.Run<ErrInfo>(
                    () =>
                    {
                        return dlPostDr.WriteData(dAcc_1);
                    }
                );
                if (eInfo.errcode != 0)
                {
                    eInfo.errdesc = eInfo.errdesc + " Error Occurred While Trying To Write Downloaded Data To Post Dr. Table."; return eInfo;
                }
            }
            catch (Exception ex)
            {
                eInfo.errcode = -501;
                eInfo.errdesc = ex.Message + " Error Occurred In DownLoadPostDr_In().";
            }
            return eInfo;
        }
        /// <summary>
        /// Same pattern, for the setup table; it runs wherever SetUp appears in the caller's list.
        /// </summary>
        private async Task<ErrInfo> DownLoadSetup_In(DataAccess dAcc_1)
        {
            ErrInfo eInfo = new ErrInfo();
            DownLoadSetup dlSetup = null;
            try
            {
                dlSetup = new DownLoadSetup();

                eInfo = await Task.Run<ErrInfo>(
                    () =>
                    {
                        return dlSetup.DownLoadData(this.DataSyncWEnv.ServerUrl1, this.DataSyncWEnv.byteArrLogInInfo);
                    }
                    );
                if (eInfo.errcode != 0) { return eInfo; }
                eInfo = await Task.Run<ErrInfo>(
                    () =>
                    {
                        return dlSetup.WriteData(dAcc_1);
                    }
                );
                if (eInfo.errcode != 0)
                {
                    eInfo.errdesc = eInfo.errdesc + " Error Occurred While Trying To Write Downloaded Data To Setup Table."; return eInfo;
                }
            }
            catch (Exception ex)
            {
                eInfo.errcode = -501;
                eInfo.errdesc = ex.Message + " Error Occurred In DownLoadSetup_In().";
            }
            return eInfo;
        }
    }
}
