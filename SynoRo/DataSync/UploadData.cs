/*
 * Uploads a batch of DCR records to the server while showing a progress popup built in code with
 * Xamarin.Forms and a Syncfusion SfPopupLayout. Upload checks its input, builds the popup and
 * opens a data access object. It then uploads each DcrInfo in turn on a background task, appends
 * errors to the popup, and stops on a login or post failure. Results are written back into the
 * caller's DcrInfo objects, and the caller's delegate receives that same InputPara when the popup
 * closes. The activity indicator's visibility doubles as the running flag that blocks closing.
 */
using WelbeNia;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using Syncfusion.XForms.PopupLayout;
using Syncfusion.XForms.Core;
using SelnoFen;

namespace SynoRo.DataSync
{
    public class UploadData
    {
        /// <summary>
        /// One DCR to upload, found by Guid. AcDate is used only for the progress text, and
        /// UploadInfo_Retu receives the outcome.
        /// </summary>
        public class DcrInfo
        {
            public string Guid = "";
            public DateTime AcDate = DateTime.MinValue;
            public class UploadInfo
            {
                public bool IsUploaded = false;
                public int UpdtFlg = 0;
            };
            /// <summary>
            /// The reference is readonly but its fields are filled in by UploadDcr_In.
            /// </summary>
            public readonly UploadInfo UploadInfo_Retu = new UploadInfo();
        };

        public class InputPara
        {
            public bool UploadDcr = false;
            public readonly List<DcrInfo> lstDcrInfo = new List<DcrInfo>();
        };

        /// <summary>
        /// Called with the InputPara given to Upload, whose DcrInfo entries by then carry the
        /// upload results.
        /// </summary>
        public delegate void DialogBoxClosedDelegate(InputPara iPara_1);

        public DataSyncWorkEnvironment DataSyncWEnv;

        /// <summary>
        /// Set for setup failures and exceptions only; per-record errors go to the popup label and
        /// ErrCount instead.
        /// </summary>
        public bool HasError = false;
        public string ErrStr = "";

        int m_PopupDlg_Flg = 0;//0=>Not Done, 1=>Created, -1=>Creation Error
        InputPara m_iPara;
        DialogBoxClosedDelegate m_dlgCloseDelegate;
        SfPopupLayout m_PopupDlg;
        Label m_lblErrMsg;
        Label m_lblProcessMsg;
        ActivityIndicator m_aiProcess;
        Button m_btnClose;

        //********************************************************************************************
        public async void Upload(InputPara iPara_1, DialogBoxClosedDelegate dlgCloseDelegate_1)
        {
            // ErrCount counts records that failed, and ProcYn turning false stops the record loop.
            int ErrCount = 0;
            bool ProcYn = false;
            ErrInfo eInfo = null;
            DataAccess dAcc1 = null;
            int UploadProcessedCount = 0;

            try
            {
                if (iPara_1 == null)
                {
                    HasError = true;
                    ErrStr = "Input Parameter Is Null.";
                    goto ExitFunction;
                }
                m_iPara = iPara_1;

                if (DataSyncWEnv == null)
                {
                    HasError = true;
                    ErrStr = "Data Synchronization Work Environment Is Not Set.";
                    goto ExitFunction;
                }

                //Create Popup Dialog
                if (!CreatePopupDialog())
                {
                    goto ExitFunction;
                }
                // CreatePopupDialog sets the flag to 1 on success and -1 on failure, so both its
                // return value and the flag are checked.
                if (m_PopupDlg_Flg != 1)
                {
                    goto ExitFunction;
                }


                // A data access object for this upload run; the finally block closes it.
                dAcc1 = UtildAcc.GetNew_Opened_dAcc(RunTimeConfig.g_dAcc);
                if (dAcc1 == null)
                {
                    HasError = true;
                    ErrStr = "Can't Get Data Access Object.";
                    goto ExitFunction;
                }

                // The delegate is stored only after setup succeeds, so a setup failure that
                // dismisses the popup invokes nothing.
                m_dlgCloseDelegate = dlgCloseDelegate_1;
                m_PopupDlg.IsOpen = true;

                // A visible indicator is what PopupDialog_Closing and UpLoadIsRunning read as
                // "upload in progress".
                m_aiProcess.IsRunning = true;
                m_aiProcess.IsVisible = true;

                ProcYn = true;

                //---- Upload DCR Data
                if (ProcYn && iPara_1.UploadDcr)
                {
                    foreach (DcrInfo Rec in iPara_1.lstDcrInfo)
                    {
                        // Date shown as dd/MM/yy; a record left at DateTime.MinValue shows only
                        // "Uploading DCR".
                        m_lblProcessMsg.Text = "Uploading DCR" + (Rec.AcDate == DateTime.MinValue ? "" : " " + Rec.AcDate.ToString("dd/MM/yy"));

                        // Records are awaited one at a time, so only one upload runs at once.
                        eInfo = await UploadDcr_In(Rec, dAcc1);

                        SetProcYnAndShowError(eInfo, ref ErrCount, ref ProcYn);

                        if (!ProcYn)
                        {
                            break;
                        }

                        // Counts records whose result did not stop the loop, including ones with
                        // non-fatal errors.
                        UploadProcessedCount++;
                    }


                    m_lblProcessMsg.Text = "";
                }

                //Last Step
                m_lblProcessMsg.IsVisible = false;

            }
            catch (Exception e)
            {
                HasError = true;
                ErrStr = e.Message + "\nError Occurred In UploadData.Upload().";
            }
            finally
            {

                UtildAcc.ClosedAcc(dAcc1);

                try
                {
                    if (m_aiProcess != null)
                    {
                        // Hiding the indicator first lets PopupDialog_Closing allow the dismiss
                        // that follows.
                        m_aiProcess.IsRunning = false;
                        m_aiProcess.IsVisible = false;
                    }
                }
                catch
                {
                }

                // Closes at once on a setup failure or when every record succeeded. Otherwise the
                // popup stays up with its Close button so the user can read the errors.
                if (HasError || ErrCount == 0)
                {
                    CloseDialog();
                }
                else
                {
                    m_PopupDlg.StaysOpen = false;
                    m_btnClose.IsVisible = true;
                }

                // Dropping the indicator makes UpLoadIsRunning report false and stops the Closing
                // handler from cancelling later closes.
                m_lblErrMsg = null;
                m_lblErrMsg = null;
                m_aiProcess = null;
                m_btnClose = null;

            }

            ExitFunction:
            return;
        }


        //********************************************************************************************
        public bool UpLoadIsRunning
        {
            get
            {
                // False before the popup exists and after Upload has finished.
                return m_aiProcess == null ? false : m_aiProcess.IsVisible;
            }
        }


        //********************************************************************************************

        bool CreatePopupDialog()
        {
            // Builds an AbsoluteLayout that holds a full-size StackLayout (title, progress label,
            // scrollable error label, Close button) with the activity indicator centred on top. On
            // any exception it records the error, sets the flag to -1 and returns false.
            try
            {
                m_PopupDlg = new SfPopupLayout();

                m_PopupDlg.Padding = 1;
                m_PopupDlg.PopupView.IsVisible = false;
                m_PopupDlg.PopupView.ShowFooter = false;
                m_PopupDlg.PopupView.ShowHeader = false;
                m_PopupDlg.PopupView.ShowCloseButton = false;
                m_PopupDlg.Closing += PopupDialog_Closing;
                m_PopupDlg.Closed += PopupDialog_Closed;

                AbsoluteLayout alMain = new AbsoluteLayout();

                StackLayout slMain = new StackLayout();
                // Proportional bounds 0,0,1,1 with AbsoluteLayoutFlags.All make the stack fill the
                // whole popup.
                alMain.Children.Add(slMain, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);
                slMain.BackgroundColor = Color.LightGoldenrodYellow;
                slMain.Padding = new Thickness(2, 1);
                slMain.Spacing = 1;
                slMain.HorizontalOptions = LayoutOptions.Fill;
                slMain.VerticalOptions = LayoutOptions.Fill;


                Label lbl = new Label();
                slMain.Children.Add(lbl);
                lbl.Text = "Upload Data";
                lbl.HorizontalOptions = LayoutOptions.Fill;
                lbl.VerticalOptions = LayoutOptions.Start;
                lbl.HorizontalTextAlignment = TextAlignment.Center;
                lbl.VerticalTextAlignment = TextAlignment.Center;
                lbl.BackgroundColor = Color.Maroon;
                lbl.TextColor = Color.White;
                lbl.FontSize = Device.GetNamedSize(NamedSize.Medium, lbl);
                lbl.FontAttributes = FontAttributes.Bold;
                lbl.HeightRequest = 40;

                lbl = new Label();
                slMain.Children.Add(lbl);
                lbl.Text = "";
                lbl.HorizontalOptions = LayoutOptions.Fill;
                lbl.VerticalOptions = LayoutOptions.Start;
                lbl.HorizontalTextAlignment = TextAlignment.Center;
                lbl.VerticalTextAlignment = TextAlignment.Center;
                lbl.BackgroundColor = Color.LightPink;
                lbl.TextColor = Color.Navy;
                lbl.FontSize = Device.GetNamedSize(NamedSize.Small, lbl);
                lbl.FontAttributes = FontAttributes.Bold;
                lbl.HeightRequest = 30;
                m_lblProcessMsg = lbl;

                ScrollView sv = new ScrollView();
                slMain.Children.Add(sv);
                sv.VerticalOptions = LayoutOptions.StartAndExpand;
                sv.HorizontalOptions = LayoutOptions.Fill;

                lbl = new Label();
                lbl.Text = "";
                lbl.HorizontalOptions = LayoutOptions.Fill;
                lbl.VerticalOptions = LayoutOptions.Fill;
                lbl.HorizontalTextAlignment = TextAlignment.Start;
                lbl.VerticalTextAlignment = TextAlignment.Start;
                lbl.FontSize = Device.GetNamedSize(NamedSize.Small, lbl);
                sv.Content = lbl;
                m_lblErrMsg = lbl;


                m_aiProcess = new ActivityIndicator();
                m_aiProcess.IsVisible = false;
                // Only the position is proportional, so 0.5,0.5 centres it and the 50 by 50 size
                // stays absolute.
                alMain.Children.Add(m_aiProcess, new Rectangle(0.5, 0.5, 50, 50), AbsoluteLayoutFlags.PositionProportional);


                Button btn = new Button();
                slMain.Children.Add(btn);
                btn.Text = "Close";
                btn.HorizontalOptions = LayoutOptions.Fill;
                btn.VerticalOptions = LayoutOptions.Start;
                // Shown only when Upload ends with per-record errors and leaves the popup open.
                btn.IsVisible = false;
                btn.Clicked += (sender, e) =>
                {
                    CloseDialog();
                };

                m_btnClose = btn;

                //------------------------
                m_PopupDlg.PopupView.ContentTemplate = new DataTemplate(() =>
                {
                    return alMain;
                });

                m_PopupDlg_Flg = 1;

                return true;
            }
            catch (Exception e)
            {
                HasError = true;
                ErrStr = e.Message + " Error Occurred In UpLoadMasters.CreatePopupDialog().";
                m_PopupDlg_Flg = -1;
                return false;
            }
        }
        private void PopupDialog_Closing(object sender, CancelEventArgs e)
        {
            // Refuses to close while the indicator is visible, that is, while records are
            // uploading.
            e.Cancel = m_aiProcess != null && m_aiProcess.IsVisible;
        }

        /// <summary>
        /// Reports back through the delegate on close; any exception the delegate throws is
        /// swallowed.
        /// </summary>
        private void PopupDialog_Closed(object sender, EventArgs e)
        {
            //Not All Devices Recognise Closing Event
            try
            {
                m_dlgCloseDelegate?.Invoke(m_iPara);
            }
            catch
            {
            }
        }
        private void CloseDialog()
        {
            if (!(m_PopupDlg == null))
            {
                try
                {
                    // Failures from Dismiss are ignored. Clearing the field afterwards makes later
                    // calls, such as a second Close click, do nothing.
                    m_PopupDlg.Dismiss();
                }
                catch
                {
                }

                m_PopupDlg = null;
            }
        }

        /// <summary>
        /// Any nonzero code counts as an error and its text is added to the popup, with a line of
        /// asterisks between errors. LoginFailed and PostData also set ProcYn false so no further
        /// records are tried.
        /// </summary>
        void SetProcYnAndShowError(ErrInfo eInfo_1, ref int ErrCount_1, ref bool ProcYn_1)
        {
            if (eInfo_1.errcode != 0)
            {
                ErrCount_1++;

                if (eInfo_1.errcode == UtilDataSync.ErrCode.LoginFailed)
                {
                    ProcYn_1 = false;
                    eInfo_1.errdesc = eInfo_1.errdesc + (string.IsNullOrWhiteSpace(eInfo_1.errdesc) ? "" : "\n") + "Login Failed At Server.";
                }
                else if (eInfo_1.errcode == UtilDataSync.ErrCode.PostData)
                {
                    ProcYn_1 = false;
                }

                m_lblErrMsg.Text = m_lblErrMsg.Text + (string.IsNullOrWhiteSpace(m_lblErrMsg.Text) ? "" : "\n***************\n") + eInfo_1.errdesc;
            }

        }

        //Internal Functions Start
        //***********************
        async Task<ErrInfo> UploadDcr_In(DcrInfo dcrInfo_1, DataAccess dAcc_1)
        {
            // The ErrInfo is new here, so its code starts at 0 and any nonzero code below comes
            // from the upload or the catch.
            ErrInfo eInfo = new ErrInfo();

            try
            {
                UploadDcr ulDcr = new UploadDcr();

                // The blocking upload runs on a thread-pool thread so the popup stays responsive
                // while it works.
                UploadDcr.RetuInfo ulDcrRetu = await Task.Run(() =>
                {

                    return ulDcr.Upload(dcrInfo_1.Guid, DataSyncWEnv, dAcc_1);

                });

                if (ulDcrRetu.errcode == 0)
                {
                    dcrInfo_1.UploadInfo_Retu.IsUploaded = true;
                    // Success marks the caller's record as uploaded and sets its update flag to
                    // UpLoaded.
                    dcrInfo_1.UploadInfo_Retu.UpdtFlg = (int)DataObj.UpdtFlgEnum.UpLoaded;
                    goto ExitFunction;
                }

                dcrInfo_1.UploadInfo_Retu.IsUploaded = false;

                // Since eInfo.errcode is still 0, the server's code is taken, and errdesc becomes
                // the server's error text.
                eInfo.errcode = eInfo.errcode == 0 ? ulDcrRetu.errcode : eInfo.errcode;
                eInfo.errdesc = (string.IsNullOrWhiteSpace(eInfo.errdesc) ? "" : "\n") + ulDcrRetu.errstr;

            }
            catch (Exception e)
            {
                // A nonzero code, so SetProcYnAndShowError counts the exception as an error.
                // IsUploaded keeps its default of false.
                eInfo.errcode = -501;
                eInfo.errdesc = e.Message + "\nError Occurred In UploadData.UploadDcr_In().";
            }

            ExitFunction:
            return eInfo;
        }

    }
}
