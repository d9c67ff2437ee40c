/*
 * Shows one DoDCRCall record, opened in the mode given by InputPara, on a Xamarin.Forms page. The
 * page displays the chemist, a call-in choice, four JW post slots, and up to four sample items and
 * four input items. The user changes them through selection dialogs and saves them back with the
 * device location. OnAppearing calls MainCall, which opens the record, copies JW posts from the
 * DCR row in Add mode, starts the location listener and fills the controls; if any step fails, the
 * record is closed and the page is popped. Each tap handler stores which slot is being edited in
 * an m_HelpOf_* field before showing a dialog, and the dialog callback uses that field to route
 * the choice. Item picks stay in the two four-slot arrays until SaveForm rewrites the record's
 * item collection from them.
 */
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using WelbeNia;
using SelnoFen;
using JaltaLix;
using SynoRo.SelectionListDialog;
using SynoRo.DataObj;
using System;
using System.Data;
using GeoLocationInfo;
namespace SynoRo.UI
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class entDcrCallDtChem : ContentPage
    {
        /// <summary>
        /// Created in the constructor and filled by the caller before the page appears. Its
        /// OpenMode, DcrCallGuid, DcrGuid, PostRid and DcrDate are read here, and
        /// WorkDoneInfo_Retu.HasSaved is set only after SaveObj succeeds.
        /// </summary>
        public readonly entDcrCallGk.InputParaObjDt InputPara;
        /// <summary>
        /// Starts at 0 and becomes 1 once MainCall loads the record. OnAppearing loads only while
        /// it is 0 or less, so a later appearance does not reload the record and overwrite the
        /// user's edits.
        /// </summary>
        int m_FormState;
        /// <summary>
        /// Item ids for the four input slots; index 0..3 matches INPUT1..INPUT4. A null or empty
        /// entry marks an unused slot, and Save_DcrCallItem skips it.
        /// </summary>
        string[] m_IRidInputArr = new string[4];
        /// <summary>
        /// Item ids for the four sample slots; index 0..3 matches SAMPLE1..SAMPLE4 and the quantity
        /// boxes txtDtIRidSampleQty1..4 read on save.
        /// </summary>
        string[] m_IRidSampleArr = new string[4];
        /// <summary>
        /// CommandParameter of the last tapped item label, such as SAMPLE2 or INPUT3. The item
        /// dialog callback compares it exactly against the eight slot names, so any other value
        /// drops the selection.
        /// </summary>
        string m_HelpOf_IRid_Element = "";
        /// <summary>
        /// JW slot, 1..4, whose post dialog is open. It is -1 until the first tap, and while it is
        /// -1 a post selection changes nothing.
        /// </summary>
        int m_HelpOf_JwPostRid_Element = -1;
        /// <summary>
        /// The record being edited. It is null before OpenDo and after CloseDo.
        /// </summary>
        DoDCRCall m_dtDcrCall = null;
        /// <summary>
        /// Fetched from DependencyService only when geoLocProvider_Start needs it. It stays null
        /// for an already visited record opened for edit, and geoLocProvider_Save then leaves the
        /// stored coordinates untouched.
        /// </summary>
        IGeoLocationInfoProvider m_geoLocProvider = null;
        /// <summary>
        /// The three dialogs are built by Create_SelectionDialogs during Fill_1; the tap handlers
        /// call Show on them without a null check.
        /// </summary>
        ChemistMaster m_SelDlg_ChemMst = null;
        ItemMaster m_SelDlg_Imst = null;
        PostMaster m_SelDlg_PostMst = null;
        public entDcrCallDtChem()
        {
            InitializeComponent();
            InputPara = new entDcrCallGk.InputParaObjDt();
        }


        /// <summary>
        /// Runs the load only on first appearance. If the load fails, the page removes itself.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Re-enables the page; OnBackButtonPressed and NavigateToBack disable it while
            // leaving.
            IsEnabled = true;
            if (m_FormState <= 0)
            {
                if (!MainCall(false))
                {
                    // MainCall navigates back by itself only when an already loaded form drops to
                    // state 0, so a failed first load is popped here. The Contains check skips a
                    // page that is already off the stack.
                    if (Navigation.NavigationStack.Contains(this)) NavigateToBack();
                }
            }
        }


        protected override bool OnBackButtonPressed()
        {
            // Closes the record without saving before the default back handling runs;
            // OnDisappearing then stops the location listener.
            IsEnabled = false;
            CloseDo();
            return base.OnBackButtonPressed();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Runs on every hide, not only on close. Because MainCall is skipped once m_FormState
            // is 1, the listener is not restarted when the page reappears.
            geoLocProvider_Stop();
        }


        void btnDtSave_Clicked(object sender, EventArgs e)
        {
            // When SaveForm fails it has already shown the reason in an alert, and the page stays
            // open with the edits intact.
            if (!SaveForm()) return;
            NavigateToBack();
        }

        void btnDtCancel_Clicked(object sender, EventArgs e)
        {
            // Cancel closes the record without SaveObj, so no edits are written and HasSaved is
            // not set.
            NavigateToBack();
        }

        void ChemRid_Tapped(object sender, EventArgs e)
        {
            m_SelDlg_ChemMst.Show(m_SelDlg_ChemMst_CloseOnSelection, null);
        }

        void JwPostRid1_Tapped(object sender, EventArgs e)
        {
            // Records which JW slot the shared post dialog callback should fill.
            m_HelpOf_JwPostRid_Element = 1;
            m_SelDlg_PostMst.Show(m_SelDlg_PostMst_CloseOnSelection, null);
        }

        void JwPostRid2_Tapped(object sender, EventArgs e)
        {
            m_HelpOf_JwPostRid_Element = 2;
            m_SelDlg_PostMst.Show(m_SelDlg_PostMst_CloseOnSelection, null);
        }

        void JwPostRid3_Tapped(object sender, EventArgs e)
        {
            m_HelpOf_JwPostRid_Element = 3;
            m_SelDlg_PostMst.Show(m_SelDlg_PostMst_CloseOnSelection, null);
        }

        void JwPostRid4_Tapped(object sender, EventArgs e)
        {
            m_HelpOf_JwPostRid_Element = 4;
            m_SelDlg_PostMst.Show(m_SelDlg_PostMst_CloseOnSelection, null);
        }

        void IRid_Tapped(object sender, EventArgs e)
        {
            string sCmd = "";
            string sChemCatRid = "";
            Label lblEl;
            TapGestureRecognizer tgr;
            List<int> lstItemCatFilter = null;

            // The slot is read from the CommandParameter of the label's first gesture recognizer.
            // A non-label sender, or a label whose first recognizer is not a TapGestureRecognizer,
            // is ignored.
            lblEl = sender as Label;
            if (lblEl == null) return;
            if (lblEl.GestureRecognizers.Count() <= 0) return;
            tgr = lblEl.GestureRecognizers[0] as TapGestureRecognizer;
            if (tgr == null) return;

            sCmd = NullTo.Str(tgr.CommandParameter);
            // Stored before the blank check, so a blank parameter still replaces the previous slot
            // name and the next item selection then matches no slot.
            m_HelpOf_IRid_Element = sCmd;
            if (string.IsNullOrWhiteSpace(sCmd)) return;
            // SAMPLE slots filter the item list to category 2 and INPUT slots to categories 3 and
            // 4; any other prefix passes a null filter.
            if (m_HelpOf_IRid_Element.StartsWith("SAMPLE"))
            {
                lstItemCatFilter = new List<int> { 2 };
            }
            else if (m_HelpOf_IRid_Element.StartsWith("INPUT"))
            {
                lstItemCatFilter = new List<int> { 3, 4 };
            }
            // Looks up the current chemist's CHEMCATRID by RID. Single quotes are doubled so the
            // id stays a valid SQL string literal, and an unset ChemRid is queried as an empty
            // string.
            sChemCatRid = NullTo.Str(Util.GetName("CHEMMST", "RID", "'" + (m_dtDcrCall.ChemRid ?? "").Replace("'", "''") + "'", "CHEMCATRID", RunTimeConfig.g_dAcc));

            // The chosen item comes back through m_SelDlg_IMst_CloseOnSelection, which uses
            // m_HelpOf_IRid_Element to pick the slot.
            m_SelDlg_Imst.Show(m_SelDlg_IMst_CloseOnSelection, null, lstItemCatFilter, CallTypeEnum.Chemist, sChemCatRid);
            
        }
        /// <summary>
        /// Computes the next form state. From 0 or less it always tries to load (state 1). From 1
        /// it reloads unless FromCancel_1 is true, which drops it to 0. For example, on first
        /// appearance the previous state is 0, so the target is 1; if MainCall_1 succeeds the state
        /// becomes 1 and true is returned, otherwise the state is 0 and false is returned with no
        /// navigation here.
        /// </summary>
        private bool MainCall(bool FromCancel_1)
        {
            int iPrevState = 0;
            int iState = 0;
            
            iPrevState = m_FormState;
            if (iPrevState <= 0) iState = 1;
            if (iPrevState == 1) iState = FromCancel_1 ? 0 : 1;
            if (iState == 1)
            {
                if (!MainCall_1()) iState = 0;
            }
            m_FormState = iState;
            if (m_FormState <= 0) //Means Cancelled or Exception
            {
                // Navigates back only when a form that was already loaded is cancelled or fails,
                // because OnAppearing handles a failed first load itself.
                if (iPrevState > 0) NavigateToBack();
            }
            return m_FormState > 0;
        }

        /// <summary>
        /// bDispose stays true on every early return and on an exception, so the finally block
        /// closes the record. Only a full success leaves the record open for editing and saving.
        /// </summary>
        private bool MainCall_1()
        {
            bool bDispose = true;
            try
            {
                if (!OpenDo()) return false;
                // In Add mode the JW posts default from the DCR row. This runs before Fill_1 so
                // the slot labels show those posts.
                if (InputPara.OpenMode == DoOpenMode.Add) SetPostRidJwAsPerDcr();
                geoLocProvider_Start();
                if (!Fill_1()) return false;
               
                bDispose = false;
                return true;
            }
            catch (Exception excep)
            {
                DisplayAlert("", excep.Message + "\nError Occurred In MainCall_1().", "Ok");
                return false;
            }
            finally
            {
                if (bDispose) CloseDo();
            }
        }

        private bool Fill_1()
        {
            string sDev = "";
            string sPostName = "";
            int iJwType = 0;
            try
            {
                // During the first load m_FormState is still 0, because MainCall assigns the new
                // state only after MainCall_1 returns.
                if (m_FormState <= 0)
                {
                    lblDtHeading.Text = "Chemist Call On " + InputPara.DcrDate.ToString("dd/MM/yy");
                }
                if (!Create_SelectionDialogs())
                {
                    return false;
                }
                // Shows the chemist's CHEMNAME found by RID, using the same quote doubling as the
                // category lookup.
                txtDtChemRid.Text = NullTo.Str(Util.GetName("CHEMMST", "RID", "'" + (m_dtDcrCall.ChemRid ?? "").Replace("'", "''") + "'", "CHEMNAME", RunTimeConfig.g_dAcc));
                if (!Fill_sfCmbDtCallIn()) return false;

                // Each JW label reads "PostName (Dev)". The space is dropped when the name is
                // blank, and the parentheses are dropped when Dev is empty. For example, name X
                // and dev D give "X (D)", while an empty name with dev D gives "(D)".
                UtilUi.GetPostInfo(m_dtDcrCall.PostRidJW1, RunTimeConfig.g_dAcc, out sDev, out sPostName, out iJwType);
                txtDtPostRidJW1.Text = sPostName + (string.IsNullOrWhiteSpace(sPostName) ? "" : " ") + (string.IsNullOrEmpty(sDev) ? "" : "(" + sDev + ")");

                UtilUi.GetPostInfo(m_dtDcrCall.PostRidJW2, RunTimeConfig.g_dAcc, out sDev, out sPostName, out iJwType);
                txtDtPostRidJW2.Text = sPostName + (string.IsNullOrWhiteSpace(sPostName) ? "" : " ") + (string.IsNullOrEmpty(sDev) ? "" : "(" + sDev + ")");

                UtilUi.GetPostInfo(m_dtDcrCall.PostRidJW3, RunTimeConfig.g_dAcc, out sDev, out sPostName, out iJwType);
                txtDtPostRidJW3.Text = sPostName + (string.IsNullOrWhiteSpace(sPostName) ? "" : " ") + (string.IsNullOrEmpty(sDev) ? "" : "(" + sDev + ")");

                UtilUi.GetPostInfo(m_dtDcrCall.PostRidJW4, RunTimeConfig.g_dAcc, out sDev, out sPostName, out iJwType);
                txtDtPostRidJW4.Text = sPostName + (string.IsNullOrWhiteSpace(sPostName) ? "" : " ") + (string.IsNullOrEmpty(sDev) ? "" : "(" + sDev + ")");

                // Samples and inputs fill separate slot sets from the same item collection.
                if (!Fill_DcrCallItemSample()) return false;
                if (!Fill_DcrCallItemInput()) return false;

                return true;
            }
            catch (Exception excep)
            {
                DisplayAlert("", excep.Message + "\nError Occurred In Fill_1().", "Ok");
                return false;
            }
            finally
            {
            }
        }
        private bool Create_SelectionDialogs()
        {
            string sMsg;
            List<string> lstWC;

            try
            {
                // Reads the DCR's working-city names, which are passed to the chemist dialog;
                // failing to read them stops the load with an alert.
                if (!UtilUi.GetListOfCityNameFromDcrCity(InputPara.DcrGuid, out lstWC, out sMsg))
                {
                    DisplayAlert("", sMsg + "\nError Occurred While Trying To Get List Of Working City.", "Ok");
                    return false;
                }
                // Dialog sizes are taken from the page's current Width and Height, minus fixed
                // margins.
                if (!ChemistMaster.GetChemistMaster(Width - 50, Height - 100, false, lstWC, out m_SelDlg_ChemMst, out sMsg))
                {
                    DisplayAlert("", sMsg, "Ok");
                    return false;
                }
                if(!ItemMaster.GetItemMaster(Width-50,Height-100, true, out m_SelDlg_Imst,out sMsg))
                {
                    DisplayAlert("", sMsg, "Ok");
                    return false;
                }
                // The post dialog also receives InputPara.PostRid and uses a smaller height margin
                // than the other two dialogs.
                if (!PostMaster.GetPostMaster(Width - 50, Height - 50, InputPara.PostRid, true, out m_SelDlg_PostMst, out sMsg))
                {
                    DisplayAlert("", sMsg, "Ok");
                    return false;
                }
                return true;
            }
            catch (Exception excep)
            {
                DisplayAlert("", excep.Message + "\nError Occurred In Create_Selectiondialogs().", "Ok");
                return false;
            }
            finally
            {
            }
        }
        /// <summary>
        /// Builds the three-entry call-in combo: 0 Not Visited, 1 Morning Call, 2 Evening Call.
        /// SaveForm maps the selected Id back to VisitStatus and CallIn.
        /// </summary>
        private bool Fill_sfCmbDtCallIn()
        {
            try
            {
                List<SelectionItem<int>> lstComboSrc = new List<SelectionItem<int>>();
                lstComboSrc.Add(new SelectionItem<int>(0, "Not Visited"));
                lstComboSrc.Add(new SelectionItem<int>(1, "Morning Call"));
                lstComboSrc.Add(new SelectionItem<int>(2, "Evening Call"));
                sfCmbDtCallIn.DisplayMemberPath = "ItemName";
                sfCmbDtCallIn.SelectedValuePath = "Id";
                sfCmbDtCallIn.DataSource = lstComboSrc;
                // NotVisited takes precedence over CallIn. A visited record whose CallIn is
                // neither Morning nor Evening leaves the combo without a selection.
                if (m_dtDcrCall.VisitStatus == VisitStatusEnum.NotVisited) sfCmbDtCallIn.SelectedValue = 0;
                else if (m_dtDcrCall.CallIn == CallInEnum.Morning) sfCmbDtCallIn.SelectedValue = 1;
                else if (m_dtDcrCall.CallIn == CallInEnum.Evening) sfCmbDtCallIn.SelectedValue = 2;
                return true;
            }
            catch (Exception excep)
            {
                DisplayAlert("", excep.Message + "\nError Occurred In Fill_sfCmbDtCallIn().", "Ok");
                return false;
            }
            finally
            {
            }
        }

        /// <summary>
        /// Walks the record's items by 1-based position and copies the first four items of category
        /// Sample into the sample slots in order. Other categories are skipped, and samples beyond
        /// the fourth are not shown. For example, items [Gift, Sample A, Sample B] put A in slot 1
        /// and B in slot 2. Quantities are formatted with no decimals.
        /// </summary>
        private bool Fill_DcrCallItemSample()
        {
            int iCount = 0;
            int iRow = 0;
            string sIdNo;

            try
            {
                slDtSample.IsVisible = false;
                iCount = 1;
                iRow = 0;
                DoDCRCallItem oDcrCallItemList = m_dtDcrCall.DcrCallItem;
                while (iCount <= oDcrCallItemList.Count() && iRow <= 3)
                {
                    sIdNo = oDcrCallItemList.IdNo(iCount);
                    if (oDcrCallItemList.getSfmItemCat(sIdNo) == SfmItemCategoryEnum.Sample)
                    {
                        m_IRidSampleArr[iRow] = oDcrCallItemList.getIRid(sIdNo);
                        if (iRow == 0)
                        {
                            txtDtIRidSample1.Text = oDcrCallItemList.getIName(sIdNo);
                            txtDtIRidSampleQty1.Text = oDcrCallItemList.getQty(sIdNo).ToString("0");
                        }
                        else if (iRow == 1)
                        {
                            txtDtIRidSample2.Text = oDcrCallItemList.getIName(sIdNo);
                            txtDtIRidSampleQty2.Text = oDcrCallItemList.getQty(sIdNo).ToString("0");
                        }
                        else if (iRow == 2)
                        {
                            txtDtIRidSample3.Text = oDcrCallItemList.getIName(sIdNo);
                            txtDtIRidSampleQty3.Text = oDcrCallItemList.getQty(sIdNo).ToString("0");
                        }
                        else if (iRow == 3)
                        {
                            txtDtIRidSample4.Text = oDcrCallItemList.getIName(sIdNo);
                            txtDtIRidSampleQty4.Text = oDcrCallItemList.getQty(sIdNo).ToString("0");
                        }
                        iRow++;
                    }
                    iCount++;
                }
                return true;
            }
            catch (Exception excep)
            {
                DisplayAlert("", excep.Message + "\nError Occurred In Fill_DcrCallItemSample().", "Ok");
                return false;
            }
        }

        /// <summary>
        /// Works the same way as the sample fill, but both Gift and Input categories go into the
        /// four input slots, capped at four.
        /// </summary>
        private bool Fill_DcrCallItemInput()
        {
            int iCount = 0;
            int iRow = 0;
            string sIdNo;
            SfmItemCategoryEnum eSfmItemCat;

            try
            {

                iCount = 1;
                iRow = 0;
                DoDCRCallItem oDcrCallItemList = m_dtDcrCall.DcrCallItem;
                while (iCount <= oDcrCallItemList.Count() && iRow <= 3)
                {
                    sIdNo = oDcrCallItemList.IdNo(iCount);
                    eSfmItemCat = oDcrCallItemList.getSfmItemCat(sIdNo);
                    if (eSfmItemCat == SfmItemCategoryEnum.Gift || eSfmItemCat == SfmItemCategoryEnum.Input)
                    {
                        m_IRidInputArr[iRow] = oDcrCallItemList.getIRid(sIdNo);
                        if (iRow == 0)
                        {
                            txtDtIRidInput1.Text = oDcrCallItemList.getIName(sIdNo);
                            txtDtIRidInputQty1.Text = oDcrCallItemList.getQty(sIdNo).ToString("0");
                        }
                        else if (iRow == 1)
                        {
                            txtDtIRidInput2.Text = oDcrCallItemList.getIName(sIdNo);
                            txtDtIRidInputQty2.Text = oDcrCallItemList.getQty(sIdNo).ToString("0");
                        }
                        else if (iRow == 2)
                        {
                            txtDtIRidInput3.Text = oDcrCallItemList.getIName(sIdNo);
                            txtDtIRidInputQty3.Text = oDcrCallItemList.getQty(sIdNo).ToString("0");
                        }
                        else if (iRow == 3)
                        {
                            txtDtIRidInput4.Text = oDcrCallItemList.getIName(sIdNo);
                            txtDtIRidInputQty4.Text = oDcrCallItemList.getQty(sIdNo).ToString("0");
                        }
                        iRow++;
                    }
                    iCount++;
                }
                return true;
            }
            catch (Exception excep)
            {
                DisplayAlert("", excep.Message + "\nError Occurred In Fill_DcrCallItemSample().", "Ok");
                return false;
            }
        }

        /// <summary>
        /// Copies the DCR row's four JW post ids into the record, keeping the record's own value
        /// for any blank column. A failed query, a missing row or an exception ends the copy
        /// silently.
        /// </summary>
        void SetPostRidJwAsPerDcr()
        {
            try
            {
                DataTable dt;
                string sql = "SELECT POSTRIDJW1, POSTRIDJW2, POSTRIDJW3, POSTRIDJW4 FROM DCR WHERE GUID = '" + (InputPara.DcrGuid ?? "").Replace("'", "''") + "'";
                string sMsg;
                if (!RunTimeConfig.g_dAcc.GetDataTable(sql, out dt, out sMsg)) return;
                if (dt.Rows.Count <= 0) return;
                DataRow dr = dt.Rows[0];
                string s;
                s= NullTo.Str(dr["POSTRIDJW1"]);
                if (!string.IsNullOrWhiteSpace(s)) m_dtDcrCall.PostRidJW1 = s;
                s = NullTo.Str(dr["POSTRIDJW2"]);
                if (!string.IsNullOrWhiteSpace(s)) m_dtDcrCall.PostRidJW2 = s;
                s = NullTo.Str(dr["POSTRIDJW3"]);
                if (!string.IsNullOrWhiteSpace(s)) m_dtDcrCall.PostRidJW3 = s;
                s = NullTo.Str(dr["POSTRIDJW4"]);
                if (!string.IsNullOrWhiteSpace(s)) m_dtDcrCall.PostRidJW4 = s;
            }
            catch { }
        }

        /// <summary>
        /// Listens only for new calls or calls not yet marked Visited. The provider is created once
        /// per page, a listener that is already running is left alone, and the start result is not
        /// checked.
        /// </summary>
        private void geoLocProvider_Start()
        {
            bool b;
            string sMsg;

            if (InputPara.OpenMode == DoOpenMode.Add || m_dtDcrCall.VisitStatus != VisitStatusEnum.Visited)
            {
                if (m_geoLocProvider == null) m_geoLocProvider = DependencyService.Get<IGeoLocationInfoProvider>();
                if (!m_geoLocProvider.IsListenerStarted)
                {
                    b = m_geoLocProvider.StartLocationListener(out sMsg);
                }
            }
        }

        private void geoLocProvider_Stop()
        {
            if (m_geoLocProvider != null) m_geoLocProvider.StopLocationListener();
        }

        /// <summary>
        /// Opens a new DoDCRCall each time. In Add mode it defaults to Visited and Morning, so the
        /// combo shows Morning Call.
        /// </summary>
        private bool OpenDo()
        {
            try
            {
                ErrorInfo oRetu;
                
                m_dtDcrCall = new DoDCRCall();
                oRetu = m_dtDcrCall.OpenObj(InputPara.OpenMode, InputPara.DcrCallGuid);
                if (oRetu.GetErrorState != ErrorInfo.ErrorStateEnum.NoError)
                {
                    DisplayAlert("", oRetu.GetErrorString, "Ok");
                    return false;
                }
                if (InputPara.OpenMode == DoOpenMode.Add)
                {
                    m_dtDcrCall.VisitStatus = VisitStatusEnum.Visited;
                    m_dtDcrCall.CallIn = CallInEnum.Morning;
                }
                return true;
            }
            catch (Exception excep)
            {
                DisplayAlert("", excep.Message + "\nError Occurred In OpenDo().", "Ok");
                return false;
            }
        }

        /// <summary>
        /// m_dtDcrCall is cleared in the finally block, so it becomes null even if CloseObj throws,
        /// and a second call does nothing.
        /// </summary>
        private void CloseDo()
        {
            try
            {
                if (m_dtDcrCall != null) m_dtDcrCall.CloseObj();
            }
            finally
            {
                m_dtDcrCall = null;
            }
        }

        /// <summary>
        /// Ignores a null, unselected or blank selection. Unlike the item and post callbacks, this
        /// one has no _CLEAR_ handling.
        /// </summary>
        private void m_SelDlg_ChemMst_CloseOnSelection(ChemistMaster.SelectedItemInfo sItem_1)
        {
            if (sItem_1 == null) return;
            if (!sItem_1.ItemIsSelected) return;
            if (string.IsNullOrWhiteSpace(sItem_1.ChemRid)) return;
            m_dtDcrCall.ChemRid = sItem_1.ChemRid;
            txtDtChemRid.Text = sItem_1.ChemName;
        }

        private void m_SelDlg_IMst_CloseOnSelection(ItemMaster.SelectedItemInfo sItem_1)
        {
            string sIName = "";
            string sIRid = "";

            if (sItem_1 == null) return;
            if (!sItem_1.ItemIsSelected) return;
            if (string.IsNullOrWhiteSpace(sItem_1.IRid)) return;
            // _CLEAR_ leaves the id and name empty, so the slot is blanked and Save_DcrCallItem
            // then skips it; the slot's quantity text is left as it was.
            if (sItem_1.IRid != "_CLEAR_")
            {
                sIRid = sItem_1.IRid;
                sIName = sItem_1.IName;
            }
            if (m_HelpOf_IRid_Element == "SAMPLE1")
            {
                m_IRidSampleArr[0] = sIRid;
                txtDtIRidSample1.Text = sIName;
            }
            else if (m_HelpOf_IRid_Element == "SAMPLE2")
            {
                m_IRidSampleArr[1] = sIRid;
                txtDtIRidSample2.Text = sIName;
            }
            else if (m_HelpOf_IRid_Element == "SAMPLE3")
            {
                m_IRidSampleArr[2] = sIRid;
                txtDtIRidSample3.Text = sIName;
            }
            else if (m_HelpOf_IRid_Element == "SAMPLE4")
            {
                m_IRidSampleArr[3] = sIRid;
                txtDtIRidSample4.Text = sIName;
            }
            else if (m_HelpOf_IRid_Element == "INPUT1")
            {
                m_IRidInputArr[0] = sIRid;
                txtDtIRidInput1.Text = sIName;
            }
            else if (m_HelpOf_IRid_Element == "INPUT2")
            {
                m_IRidInputArr[1] = sIRid;
                txtDtIRidInput2.Text = sIName;
            }
            else if (m_HelpOf_IRid_Element == "INPUT3")
            {
                m_IRidInputArr[2] = sIRid;
                txtDtIRidInput3.Text = sIName;
            }
            else if (m_HelpOf_IRid_Element == "INPUT4")
            {
                m_IRidInputArr[3] = sIRid;
                txtDtIRidInput4.Text = sIName;
            }

        }

        private void m_SelDlg_PostMst_CloseOnSelection(PostMaster.SelectedItemInfo sItem_1)
        {
            string sName = "";
            string sRid = "";

            if (sItem_1 == null) return;
            if (!sItem_1.ItemIsSelected) return;
            if (string.IsNullOrWhiteSpace(sItem_1.PostRid)) return;
            // _CLEAR_ blanks the slot's post id and label. Otherwise the label reads "EmpName
            // (PostName)", with the space and parentheses dropped when their parts are blank.
            if (sItem_1.PostRid != "_CLEAR_")
            {
                sRid = sItem_1.PostRid;
                sName = sItem_1.EmpName + (string.IsNullOrWhiteSpace(sItem_1.EmpName) ? "" : " ")+ (string.IsNullOrWhiteSpace(sItem_1.PostName) ? "" : "("+sItem_1.PostName+")");
            }
            if (m_HelpOf_JwPostRid_Element == 1)
            {
                txtDtPostRidJW1.Text = sName;
                m_dtDcrCall.PostRidJW1=sRid;
            }
            else if (m_HelpOf_JwPostRid_Element == 2)
            {
                txtDtPostRidJW2.Text = sName;
                m_dtDcrCall.PostRidJW2 = sRid;
            }
            else if (m_HelpOf_JwPostRid_Element == 3)
            {
                txtDtPostRidJW3.Text = sName;
                m_dtDcrCall.PostRidJW3 = sRid;
            }
            else if (m_HelpOf_JwPostRid_Element == 4)
            {
                txtDtPostRidJW4.Text = sName;
                m_dtDcrCall.PostRidJW4 = sRid;
            }
        }

        /// <summary>
        /// Closes the record even when the page is no longer on the stack. PopAsync is started
        /// without awaiting, the page is disabled to stop further taps, and any exception is
        /// swallowed.
        /// </summary>
        private void NavigateToBack()
        {
            try
            {
                CloseDo();
                if (!Navigation.NavigationStack.Contains(this)) return;
                Navigation.PopAsync();
                IsEnabled = false;
            }
            catch { }
        }

        /// <summary>
        /// The order of steps matters. Visit status is set first because Save_DcrCallItem removes
        /// every item when it is NotVisited. JW posts are then cleared for a not-visited call, and
        /// the location is captured just before SaveObj writes the record.
        /// </summary>
        bool SaveForm()
        {
            try
            {
                ErrorInfo oRetu;
                int iVisitStatus = NullTo.Int32(sfCmbDtCallIn.SelectedValue);
                // Not Visited still stores CallIn as Morning.
                if (iVisitStatus == 0)
                {
                    m_dtDcrCall.VisitStatus = VisitStatusEnum.NotVisited;
                    m_dtDcrCall.CallIn = CallInEnum.Morning;
                }
                else
                {
                    m_dtDcrCall.VisitStatus = VisitStatusEnum.Visited;
                    // Only Id 2 gives Evening; 1 or any other nonzero value gives Morning.
                    m_dtDcrCall.CallIn = iVisitStatus == 2 ? CallInEnum.Evening : CallInEnum.Morning;
                }
                if (!Save_DcrCallItem()) return false;


                if (m_dtDcrCall.VisitStatus == VisitStatusEnum.NotVisited)
                {
                    m_dtDcrCall.PostRidJW1 = "";
                    m_dtDcrCall.PostRidJW2 = "";
                    m_dtDcrCall.PostRidJW3 = "";
                    m_dtDcrCall.PostRidJW4 = "";

                }
                geoLocProvider_Save();
                oRetu = m_dtDcrCall.SaveObj(InputPara.DcrGuid);
                if (oRetu.GetErrorState != ErrorInfo.ErrorStateEnum.NoError)
                {
                    DisplayAlert("", oRetu.GetErrorString, "Ok");
                    return false;
                }
                InputPara.WorkDoneInfo_Retu.HasSaved = true;
                return true;
            }
            catch (Exception excep)
            {
                DisplayAlert("", excep.Message + "\nError Occurred In SaveForm().", "Ok");
                return false;
            }
            finally
            {

            }
        }

        /// <summary>
        /// Builds one list of input ids, each with quantity 1, followed by sample ids, each with
        /// the quantity typed in its slot. It writes this list over the item collection by
        /// position, adding entries when the list is longer and removing the tail when it is
        /// shorter.
        /// </summary>
        private bool Save_DcrCallItem()
        {
            int iCount = 0;
            int iRow = 0;
            string sIdNoOfItem="";
            try
            {
                DoDCRCallItem oDcrCallItemList = m_dtDcrCall.DcrCallItem;

                List<string> olstIrid=new List<string>();
                List<double> olstQty = new List<double>();
                foreach (string sIRid in m_IRidInputArr)
                {
                    if (!string.IsNullOrEmpty(sIRid))
                    {
                        olstIrid.Add(sIRid);
                        olstQty.Add(1);
                    }
                }
                // iRow counts every sample slot, including empty ones, so each id takes the
                // quantity box of its own slot. For example, slots [empty, B, empty, D] give B the
                // Qty2 text and D the Qty4 text.
                iRow = -1;
                foreach (string sIRid in m_IRidSampleArr)
                {
                    iRow++;
                    if (!string.IsNullOrEmpty(sIRid))
                    {
                        olstIrid.Add(sIRid);
                        olstQty.Add(0);
                        if (iRow == 0)
                        {
                            olstQty[olstQty.Count - 1] = NullTo.Dbl(txtDtIRidSampleQty1.Text);
                        }
                        else if (iRow == 1)
                        {
                            olstQty[olstQty.Count - 1] = NullTo.Dbl(txtDtIRidSampleQty2.Text);
                        }
                        else if (iRow == 2)
                        {
                            olstQty[olstQty.Count - 1] = NullTo.Dbl(txtDtIRidSampleQty3.Text);
                        }
                        else if (iRow == 3)
                        {
                            olstQty[olstQty.Count - 1] = NullTo.Dbl(txtDtIRidSampleQty4.Text);
                        }
                    }
                }

                iRow = -1;
                iCount = 0;
                // Position iCount in the collection receives the iCount-th id. Existing entries
                // are overwritten in place, and Add extends the collection when the list runs past
                // its end.
                foreach (string sIRid in olstIrid)
                {
                    iRow++;
                    iCount++;
                    if (iCount > oDcrCallItemList.Count())
                    {
                        sIdNoOfItem = oDcrCallItemList.Add();

                        if (string.IsNullOrWhiteSpace(sIdNoOfItem))
                        {
                            DisplayAlert("", "Can't Add Element In Item Collection.", "Ok");
                            return false;
                        }
                    }
                    sIdNoOfItem = oDcrCallItemList.IdNo(iCount);
                    oDcrCallItemList.setIRid(sIdNoOfItem, sIRid);
                    oDcrCallItemList.setQty(sIdNoOfItem, olstQty[iRow]);
                }
                // After the loop iCount equals the number of ids written. For NotVisited it is
                // reset to 1 so every entry is removed; otherwise removal starts just past the
                // last written entry. For example, with 5 existing entries and 3 written, iCount
                // becomes 4 and entries 4 and 5 are removed.
                if (m_dtDcrCall.VisitStatus == VisitStatusEnum.NotVisited)
                {
                    iCount = 1;
                }
                else
                {
                    iCount++;
                }
                // iCount does not advance. Each Remove shrinks Count, so the next entry moves into
                // position iCount until the collection is no longer than iCount - 1.
                while (oDcrCallItemList.Count() >= iCount)
                {
                    sIdNoOfItem = oDcrCallItemList.IdNo(iCount);
                    oDcrCallItemList.Remove(sIdNoOfItem);
                }
                return true;
            }
            catch (Exception excep)
            {
                DisplayAlert("", excep.Message + "\nError Occurred In SaveDcrCallItem().", "Ok");
                return false;
            }
        }

        /// <summary>
        /// Does nothing when no provider was created. On a null result or a nonzero ErrNo it sets
        /// both coordinates to 500 and leaves accuracy, provider and time unchanged; otherwise it
        /// copies all five location values into the record.
        /// </summary>
        private void geoLocProvider_Save()
        {
            if (m_geoLocProvider != null)
            {
                LocationInfo geoLocInfo = m_geoLocProvider.GetCurrentLocationInfo();
                if (geoLocInfo == null || geoLocInfo.ErrNo != 0)
                {
                    m_dtDcrCall.Latitude = 500;
                    m_dtDcrCall.Longitude = 500;
                    return;
                }
                m_dtDcrCall.Latitude = geoLocInfo.Latitude;
                m_dtDcrCall.Longitude = geoLocInfo.Longitude;
                m_dtDcrCall.GeoLocAccuracy = geoLocInfo.Accuracy;
                m_dtDcrCall.GeoLocProvider = geoLocInfo.ProviderName;
                m_dtDcrCall.GeoLocDateTime = geoLocInfo.CapturedDateTime;
            }
        }

    }
}
