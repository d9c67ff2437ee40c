/*
 * Edits one doctor-call record that belongs to a parent DCR, held in a DoDCRCall opened in the
 * mode and for the GUID given in InputPara. OnAppearing runs MainCall, which opens the record,
 * starts the location listener and fills the form. If any of these steps fails, the record is
 * closed and the page is popped. The doctor, the four joint-work posts and the item slots are
 * picked through selection dialogs, whose close handlers write back into the record or into the
 * slot arrays. SaveForm then merges the combo value, the slot items, their quantities and the
 * current location into the record and calls SaveObj. m_dtDcrCall is shared by every method and is
 * null after CloseDo, so the handlers expect it to be open.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using GeoLocationInfo;
using WelbeNia;
using SelnoFen;
using SynoRo.DataObj;
using static SynoRo.DataObj.ErrorInfo;
using SynoRo.SelectionListDialog;

namespace SynoRo.UI
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class entDcrCallDtDr : ContentPage
    {
        /// <summary>
        /// Created in the constructor and readonly as a reference. The caller fills its fields
        /// before the page appears, and after a successful save it reads
        /// WorkDoneInfo_Retu.HasSaved.
        /// </summary>
        public readonly entDcrCallGk.InputParaObjDt InputPara;

        /// <summary>
        /// Item ids for the four input slots; index 0–3 matches txtDtIRidInput1..4. They are filled
        /// from existing items by Fill_DcrCallItemInput and replaced by the item dialog, and empty
        /// entries are skipped on save.
        /// </summary>
        string[] m_IRidInputArr = new string[4];
        /// <summary>
        /// Item ids for the four sample slots, kept the same way as m_IRidInputArr but for
        /// txtDtIRidSample1..4 and Fill_DcrCallItemSample.
        /// </summary>
        string[] m_IRidSampleArr = new string[4];
        /// <summary>
        /// Command parameter of the label that opened the item dialog, such as "SAMPLE2" or
        /// "INPUT3". m_SelDlg_IMst_CloseOnSelection routes the picked item to the slot it names.
        /// </summary>
        string m_HelpOf_IRid_Element = "";
        /// <summary>
        /// Joint-work slot (1–4) that opened the post dialog. It stays -1 until a slot is tapped,
        /// and the close handler ignores a pick while the value is outside 1–4.
        /// </summary>
        int m_HelpOf_JwPostRid_Element = -1;

        /// <summary>
        /// 0 (the default) means not loaded or closed and 1 means loaded. OnAppearing only loads
        /// while this is &lt;= 0, so coming back from a page pushed on top does not reload the form
        /// and lose edits.
        /// </summary>
        int m_FormState;

        /// <summary>
        /// Record being edited. OpenDo creates it, and CloseDo releases and nulls it.
        /// </summary>
        DoDCRCall m_dtDcrCall;

        /// <summary>
        /// Taken lazily from DependencyService in geoLocProvider_Start. It stays null if the
        /// listener was never started, which both geoLocProvider_Stop and geoLocProvider_Save
        /// check.
        /// </summary>
        IGeoLocationInfoProvider m_geoLocProvider;

        /// <summary>
        /// Rebuilt on every doctor tap, because its filter depends on the working cities and on the
        /// current joint-work posts.
        /// </summary>
        DoctorMaster m_SelDlg_DrMst;
        /// <summary>
        /// The item and post dialogs are built once per fill in Create_SelectionDialogs and reused
        /// for every slot tap.
        /// </summary>
        ItemMaster m_SelDlg_Imst;
        PostMaster m_SelDlg_PostMst;

        //*** Methods ***
        public entDcrCallDtDr()
        {
            InitializeComponent();
            // Created here so the caller can set its fields after construction but before the page
            // is shown.
            InputPara = new entDcrCallGk.InputParaObjDt();
        }

        //*** OnEvents ***
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // OnAppearing also fires when a pushed page or dialog closes; this check limits
            // loading to the first appearance.
            if (m_FormState <= 0)
            {
                if (!MainCall(false))
                {
                    // On a first load MainCall does not pop the page, because the previous state
                    // was 0, so a failed load is handled here.
                    if (Navigation.NavigationStack.Contains(this)) NavigateToBack();
                }
            }
        }

        protected override bool OnBackButtonPressed()
        {
            // Disables the page to block further taps, then releases the record without saving
            // before the base pops the page.
            this.IsEnabled = false;
            CloseDo();
            return base.OnBackButtonPressed();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Runs whenever the page is hidden, including when another page is pushed on top.
            geoLocProvider_Stop();
        }

        //*** MainCall ***
        bool MainCall(bool FromCancel_1)
        {
            // Works out the next state. From 0 (or below) the state becomes 1 and the form is
            // loaded. From 1 it stays 1, or drops to 0 when FromCancel_1 is true. Any other value
            // gives 0. In this page it is called only from OnAppearing, with false.
            int mFormState = m_FormState;
            int formState = 0;
            if (mFormState <= 0) formState = 1;
            if (mFormState == 1) formState = (FromCancel_1 ? 0 : 1);

            if (formState == 1)
            {
                if (!MainCall_1())
                {
                    // A failed load reverts to 0 so that the next OnAppearing tries again.
                    formState = 0;
                }
            }

            m_FormState = formState;

            // The page is popped only when a loaded form goes back to 0. On a failed first load
            // the caller does the popping.
            if (m_FormState <= 0 && mFormState > 0)
            {
                NavigateToBack();
            }

            return m_FormState > 0;
        }

        //*** MainCall1 ***
        bool MainCall_1()
        {
            // doClose stays true on every failure path, exceptions included, so the finally block
            // releases the record. Only a full success keeps it open for editing.
            bool doClose = true;
            try
            {
                if (!OpenDo())
                {
                    return false;
                }

                // Only a new call copies the joint-work posts from the parent DCR; an edited call
                // keeps its stored posts. This must follow OpenDo, which creates m_dtDcrCall.
                if (InputPara.OpenMode == DoOpenMode.Add)
                {
                    SetPostRidJwAsPerDcr();
                }

                // Started before filling so a location fix can be gathered while the user edits.
                geoLocProvider_Start();

                if (!Fill_1())
                {
                    return false;
                }

                doClose = false;
                return true;
            }
            catch (Exception ex)
            {
                DisplayAlert("", ex.Message + "\nError Occurred In MainCall_1().", "Ok");
                return false;
            }
            finally
            {
                if (doClose) CloseDo();
            }
        }

        //*** Fill1 ***
        bool Fill_1()
        {
            // These out targets are reused and overwritten by each of the four GetPostInfo calls.
            string jwPostName = "";
            string postName = "";
            int postHierLevel = 0;

            try
            {
                // m_FormState still holds the old value here, because MainCall assigns it after
                // this returns, so the heading is set on a first load.
                if (m_FormState <= 0)
                {
                    lblDtHeading.Text = "Dr. Call On " + InputPara.DcrDate.ToString("dd/MM/yy");
                }

                // The dialogs are created first, so a failure stops the fill before any field is
                // set. After that the doctor name is looked up by DrRid, with single quotes
                // doubled in the literal.
                if (!Create_SelectionDialogs()) return false;

                //*** DrRid
                txtDtDrRid.Text = NullTo.Str(Util.GetName("DRMST", "RID", "'" + NullTo.Str(m_dtDcrCall.DrRid).Replace("'", "''") + "'", "DRNAME", RunTimeConfig.g_dAcc));

                //*** VisitStatus
                if (!Fill_sfCmbDtCallIn()) return false;

                //*** JWPosts 
                UtilUi.GetPostInfo(m_dtDcrCall.PostRidJW1, RunTimeConfig.g_dAcc, out jwPostName, out postName, out postHierLevel);
                // Shows postName, then jwPostName in brackets. "A" and "B" give "A (B)", only "B"
                // gives "(B)", and neither gives an empty field.
                txtDtPostRidJW1.Text = postName + (string.IsNullOrWhiteSpace(postName) ? "" : " ")
                    + (string.IsNullOrEmpty(jwPostName) ? "" : "(" + jwPostName + ")");

                // Slots 2–4 are formatted the same way.
                UtilUi.GetPostInfo(m_dtDcrCall.PostRidJW2, RunTimeConfig.g_dAcc, out jwPostName, out postName, out postHierLevel);
                txtDtPostRidJW2.Text = postName + (string.IsNullOrWhiteSpace(postName) ? "" : " ")
                    + (string.IsNullOrEmpty(jwPostName) ? "" : "(" + jwPostName + ")");

                UtilUi.GetPostInfo(m_dtDcrCall.PostRidJW3, RunTimeConfig.g_dAcc, out jwPostName, out postName, out postHierLevel);
                txtDtPostRidJW3.Text = postName + (string.IsNullOrWhiteSpace(postName) ? "" : " ")
                    + (string.IsNullOrEmpty(jwPostName) ? "" : "(" + jwPostName + ")");
                UtilUi.GetPostInfo(m_dtDcrCall.PostRidJW4, RunTimeConfig.g_dAcc, out jwPostName, out postName, out postHierLevel);
                txtDtPostRidJW4.Text = postName + (string.IsNullOrWhiteSpace(postName) ? "" : " ")
                    + (string.IsNullOrEmpty(jwPostName) ? "" : "(" + jwPostName + ")");

                // Samples are filled first and inputs second; each walks the whole item collection
                // on its own.
                if (!Fill_DcrCallItemSample()) return false;
                if (!Fill_DcrCallItemInput()) return false;

                return true;
            }
            catch (Exception ex)
            {
                DisplayAlert("", ex.Message + "\nError Occurred In Fill_1().", "Ok");
                return false;
            }
        }

        //*** Create_SelectionDilogs ***
        bool Create_SelectionDialogs()
        {
            try
            {
                // Item dialog sized to the page less 50 wide and 100 high. Any dialog from an
                // earlier fill is replaced.
                if (!ItemMaster.GetItemMaster(this.Width - 50, this.Height - 100, true, out m_SelDlg_Imst, out string errMsg_1))
                {
                    DisplayAlert("", errMsg_1, "Ok");
                    return false;
                }

                // Post dialog sized to the page less 50 in each direction and filtered by
                // InputPara.PostRid.
                if (!PostMaster.GetPostMaster(this.Width - 50, this.Height - 50, InputPara.PostRid,
                        true, out m_SelDlg_PostMst, out string errMsg_4))
                {
                    DisplayAlert("", errMsg_4, "Ok");
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                DisplayAlert("", ex.Message + "\nError Occurred In Create_Selectiondialogs().", "Ok");
                return false;
            }
        }

        bool Fill_sfCmbDtCallIn()
        {
            try
            {
                // Ids 0, 1 and 2 stand for not visited, morning and evening. SaveForm maps the
                // selected id back to VisitStatus and CallIn.
                var tmpList = new List<SelectionItem<int>>();
                tmpList.Add(new SelectionItem<int>(0, "Not Visited"));
                tmpList.Add(new SelectionItem<int>(1, "Morning Call"));
                tmpList.Add(new SelectionItem<int>(2, "Evening Call"));
                sfCmbDtCallIn.DisplayMemberPath = "ItemName";
                sfCmbDtCallIn.SelectedValuePath = "Id";
                sfCmbDtCallIn.DataSource = tmpList;

                // NotVisited wins whatever CallIn holds. Otherwise CallIn chooses 1 or 2, and if
                // it matches neither, no value is selected. A new call shows 1, because OpenDo
                // presets Visited and Morning.
                if (m_dtDcrCall.VisitStatus == VisitStatusEnum.NotVisited) sfCmbDtCallIn.SelectedValue = 0;
                else if (m_dtDcrCall.CallIn == CallInEnum.Morning) sfCmbDtCallIn.SelectedValue = 1;
                else if (m_dtDcrCall.CallIn == CallInEnum.Evening) sfCmbDtCallIn.SelectedValue = 2;

                return true;
            }
            catch (Exception ex)
            {
                DisplayAlert("", ex.Message + "\nError Occurred In Fill_sfCmbDtCallIn().", "Ok");
                return false;
            }
        }

        //*** Fill_DcrCallItemSample ***
        bool Fill_DcrCallItemSample()
        {
            try
            {
                // Positions run from 1 to Count and IdNo turns a position into an id. Only Sample
                // items fill slots, in collection order. With items [Input A, Sample B, Sample C],
                // B goes to slot 1 and C to slot 2.
                int idPos = 1;  //one based
                int si = 0;

                // Stops once four slots are filled (si reaches 4) or the collection is exhausted.
                while (idPos <= m_dtDcrCall.DcrCallItem.Count() && si <= 3)
                {
                    var idNo = m_dtDcrCall.DcrCallItem.IdNo(idPos);
                    if (m_dtDcrCall.DcrCallItem.getSfmItemCat(idNo) == SfmItemCategoryEnum.Sample)
                    {
                        m_IRidSampleArr[si] = (m_dtDcrCall.DcrCallItem.getIRid(idNo));
                        if (si == 0)
                        {
                            txtDtIRidSample1.Text = m_dtDcrCall.DcrCallItem.getIName(idNo);
                            // The "0" format shows the quantity rounded to a whole number, so 2.6
                            // shows as "3".
                            txtDtIRidSampleQty1.Text = m_dtDcrCall.DcrCallItem.getQty(idNo).ToString("0");
                        }
                        else if (si == 1)
                        {
                            txtDtIRidSample2.Text = m_dtDcrCall.DcrCallItem.getIName(idNo);
                            txtDtIRidSampleQty2.Text = m_dtDcrCall.DcrCallItem.getQty(idNo).ToString("0");
                        }
                        else if (si == 2)
                        {
                            txtDtIRidSample3.Text = m_dtDcrCall.DcrCallItem.getIName(idNo);
                            txtDtIRidSampleQty3.Text = m_dtDcrCall.DcrCallItem.getQty(idNo).ToString("0");
                        }
                        else if (si == 3)
                        {
                            txtDtIRidSample4.Text = m_dtDcrCall.DcrCallItem.getIName(idNo);
                            txtDtIRidSampleQty4.Text = m_dtDcrCall.DcrCallItem.getQty(idNo).ToString("0");
                        }

                        ++si;
                    }

                    ++idPos;
                }

                return true;
            }
            catch (Exception ex)
            {
                DisplayAlert("", ex.Message + "\nError Occurred In Fill_DcrCallItemSample().", "Ok");
                return false;
            }
        }

        //*** Fill_DcrCallItemInput ***
        bool Fill_DcrCallItemInput()
        {
            try
            {
                int idPos = 1;  //one based
                int ii = 0;

                // Mirrors Fill_DcrCallItemSample, but both Gift and Input items share the four
                // input slots, in collection order.
                while (idPos <= m_dtDcrCall.DcrCallItem.Count() && ii <= 3)
                {
                    var idNo = m_dtDcrCall.DcrCallItem.IdNo(idPos);
                    var sfmItemCat = m_dtDcrCall.DcrCallItem.getSfmItemCat(idNo);
                    if (sfmItemCat == SfmItemCategoryEnum.Gift || sfmItemCat == SfmItemCategoryEnum.Input)
                    {
                        m_IRidInputArr[ii] = m_dtDcrCall.DcrCallItem.getIRid(idNo);
                        if (ii == 0)
                        {
                            txtDtIRidInput1.Text = m_dtDcrCall.DcrCallItem.getIName(idNo);
                            txtDtIRidInputQty1.Text = m_dtDcrCall.DcrCallItem.getQty(idNo).ToString("0");
                        }
                        else if (ii == 1)
                        {
                            txtDtIRidInput2.Text = m_dtDcrCall.DcrCallItem.getIName(idNo);
                            txtDtIRidInputQty2.Text = m_dtDcrCall.DcrCallItem.getQty(idNo).ToString("0");
                        }
                        else if (ii == 2)
                        {
                            txtDtIRidInput3.Text = m_dtDcrCall.DcrCallItem.getIName(idNo);
                            txtDtIRidInputQty3.Text = m_dtDcrCall.DcrCallItem.getQty(idNo).ToString("0");
                        }
                        else if (ii == 3)
                        {
                            txtDtIRidInput4.Text = m_dtDcrCall.DcrCallItem.getIName(idNo);
                            txtDtIRidInputQty4.Text = m_dtDcrCall.DcrCallItem.getQty(idNo).ToString("0");
                        }

                        ++ii;
                    }

                    ++idPos;
                }

                return true;
            }
            catch (Exception ex)
            {
                DisplayAlert("", ex.Message + "\nError Occurred In Fill_DcrCallItemSample().", "Ok");
                return false;
            }
        }

        //*** SetPostRidJwAsPerDcr ***
        void SetPostRidJwAsPerDcr()
        {
            try
            {
                DataTable dtPostRid;
                // Reads the joint-work posts of the parent DCR row by its GUID, with single quotes
                // doubled in the literal.
                string strSql = "SELECT POSTRIDJW1, POSTRIDJW2, POSTRIDJW3, POSTRIDJW4 FROM DCR WHERE GUID = '" + NullTo.Str(InputPara.DcrGuid).Replace("'", "''") + "'";
                // A query error, a missing row or an exception all return silently and leave the
                // values from OpenObj in place.
                if (!RunTimeConfig.g_dAcc.GetDataTable(strSql, out dtPostRid, out string errMsg_1))
                {
                    return;
                }

                if (dtPostRid.Rows.Count <= 0)
                {
                    return;
                }

                DataRow dr = dtPostRid.Rows[0];
                string postRid = NullTo.Str(dr["POSTRIDJW1"]);
                // Only non-blank columns overwrite, so a blank DCR column keeps the call's own
                // value.
                if (!string.IsNullOrWhiteSpace(postRid)) m_dtDcrCall.PostRidJW1 = postRid;
                postRid = NullTo.Str(dr["POSTRIDJW2"]);
                if (!string.IsNullOrWhiteSpace(postRid)) m_dtDcrCall.PostRidJW2 = postRid;
                postRid = NullTo.Str(dr["POSTRIDJW3"]);
                if (!string.IsNullOrWhiteSpace(postRid)) m_dtDcrCall.PostRidJW3 = postRid;
                postRid = NullTo.Str(dr["POSTRIDJW4"]);
                if (!string.IsNullOrWhiteSpace(postRid)) m_dtDcrCall.PostRidJW4 = postRid;
            }
            catch
            { }
        }

        //*** geoLocProvider_Start ***
        void geoLocProvider_Start()
        {
            // Editing a call that is already Visited skips the listener. m_geoLocProvider then
            // stays null and geoLocProvider_Save leaves the stored location alone. New calls and
            // NotVisited calls start it.
            if (InputPara.OpenMode != DoOpenMode.Add && m_dtDcrCall.VisitStatus == VisitStatusEnum.Visited) return;

            if (m_geoLocProvider == null) m_geoLocProvider = DependencyService.Get<IGeoLocationInfoProvider>();
            // Avoids a second start. The error text from StartLocationListener is not checked.
            if (!m_geoLocProvider.IsListenerStarted)
            {
                m_geoLocProvider.StartLocationListener(out string errMsg);
            }
        }

        //*** geoLocProvider_Stop ***
        void geoLocProvider_Stop()
        {
            // Does nothing when the listener was never obtained.
            if (m_geoLocProvider != null)
            {
                m_geoLocProvider.StopLocationListener();
            }
        }

        //*** OpenDo ***
        bool OpenDo()
        {
            try
            {
                // A fresh object on every open; OpenObj loads it by call GUID or prepares a new
                // one, depending on OpenMode.
                m_dtDcrCall = new DoDCRCall();
                var errInfo = m_dtDcrCall.OpenObj(InputPara.OpenMode, InputPara.DcrCallGuid);
                // On error the alert is shown and false is returned. The finally block in
                // MainCall_1 then calls CloseObj on this object.
                if (errInfo.GetErrorState != ErrorStateEnum.NoError)
                {
                    DisplayAlert("", errInfo.GetErrorString, "Ok");
                    return false;
                }

                if (InputPara.OpenMode == DoOpenMode.Add)
                {
                    // Defaults for a new call, which are what the combo then shows as "Morning
                    // Call".
                    m_dtDcrCall.VisitStatus = VisitStatusEnum.Visited;
                    m_dtDcrCall.CallIn = CallInEnum.Morning;
                }

                return true;
            }
            catch (Exception ex)
            {
                DisplayAlert("", ex.Message + "\nError Occurred In OpenDo().", "Ok");
                return false;
            }
        }

        //*** CloseDo ***
        void CloseDo()
        {
            // Called from the back button, from NavigateToBack and from a failed load. Once the
            // field is null, further calls do nothing.
            try
            {
                if (m_dtDcrCall != null) m_dtDcrCall.CloseObj();
            }
            finally
            {
                // Nulled even if CloseObj throws. The exception itself still propagates.
                m_dtDcrCall = null;
            }
        }

        //***  m_SelDlg_DrMst_CloseOnSelection ***
        private void m_SelDlg_DrMst_CloseOnSelection(DoctorMaster.SelectedItemInfo sItem_1)
        {
            // A cancelled or blank pick changes nothing. A valid pick writes DrRid straight into
            // the record.
            if (sItem_1 == null || !sItem_1.ItemIsSelected || string.IsNullOrWhiteSpace(sItem_1.DrRid))
            {
                return;
            }

            m_dtDcrCall.DrRid = sItem_1.DrRid;
            txtDtDrRid.Text = sItem_1.DrName;
        }

        //*** m_SelDlg_IMst_CloseOnSelection ***
        private void m_SelDlg_IMst_CloseOnSelection(ItemMaster.SelectedItemInfo sItem_1)
        {
            string iName = "";
            string iRid = "";
            if (sItem_1 == null || !sItem_1.ItemIsSelected || string.IsNullOrWhiteSpace(sItem_1.IRid))
            {
                return;
            }

            // "_CLEAR_" leaves iRid and iName empty, which empties the target slot. An emptied
            // slot is then skipped on save.
            if (sItem_1.IRid != "_CLEAR_")
            {
                iRid = sItem_1.IRid;
                iName = sItem_1.IName;
            }

            if (m_HelpOf_IRid_Element == "SAMPLE1")
            {
                // Sample picks never change the quantity text.
                m_IRidSampleArr[0] = iRid;
                txtDtIRidSample1.Text = iName;
                return;
            }

            if (m_HelpOf_IRid_Element == "SAMPLE2")
            {
                m_IRidSampleArr[1] = iRid;
                txtDtIRidSample2.Text = iName;
                return;
            }

            if (m_HelpOf_IRid_Element == "SAMPLE3")
            {
                m_IRidSampleArr[2] = iRid;
                txtDtIRidSample3.Text = iName;
                return;
            }

            if (m_HelpOf_IRid_Element == "SAMPLE4")
            {
                m_IRidSampleArr[3] = iRid;
                txtDtIRidSample4.Text = iName;
                return;
            }

            if (m_HelpOf_IRid_Element == "INPUT1")
            {
                // When the input slot was empty before, the quantity defaults to "1"; replacing an
                // existing item keeps the typed quantity. Clearing a slot empties lastIRid, so the
                // next pick into it resets the quantity to 1.
                string lastIRid = m_IRidInputArr[0];
                m_IRidInputArr[0] = iRid;
                txtDtIRidInput1.Text = iName;
                if (string.IsNullOrWhiteSpace(lastIRid)) txtDtIRidInputQty1.Text = "1";
                return;
            }

            if (m_HelpOf_IRid_Element == "INPUT2")
            {
                string lastIRid = m_IRidInputArr[1];
                m_IRidInputArr[1] = iRid;
                txtDtIRidInput2.Text = iName;
                if (string.IsNullOrWhiteSpace(lastIRid)) txtDtIRidInputQty2.Text = "1";
                return;
            }


            if (m_HelpOf_IRid_Element == "INPUT3")
            {
                string lastIRid = m_IRidInputArr[2];
                m_IRidInputArr[2] = iRid;
                txtDtIRidInput3.Text = iName;
                if (string.IsNullOrWhiteSpace(lastIRid)) txtDtIRidInputQty3.Text = "1";
                return;
            }

            if (m_HelpOf_IRid_Element == "INPUT4")
            {
                string lastIRid = m_IRidInputArr[3];
                m_IRidInputArr[3] = iRid;
                txtDtIRidInput4.Text = iName;
                if (string.IsNullOrWhiteSpace(lastIRid)) txtDtIRidInputQty4.Text = "1";
                return;
            }
        }

        //*** m_SelDlg_PostMst_CloseOnSelection ***
        private void m_SelDlg_PostMst_CloseOnSelection(PostMaster.SelectedItemInfo sItem_1)
        {
            string postInfo = "";
            string postRid = "";

            // Same rules as the item handler: a cancelled or blank pick is ignored and "_CLEAR_"
            // empties the slot.
            if (sItem_1 == null || !sItem_1.ItemIsSelected || string.IsNullOrWhiteSpace(sItem_1.PostRid))
            {
                return;
            }

            if (sItem_1.PostRid != "_CLEAR_")
            {
                postRid = sItem_1.PostRid;
                // Shown as EmpName, then PostName in brackets, built the same way as in Fill_1.
                postInfo = sItem_1.EmpName + (string.IsNullOrWhiteSpace(sItem_1.EmpName) ? "" : " ") +
                    (string.IsNullOrWhiteSpace(sItem_1.PostName) ? "" : "(" + sItem_1.PostName + ")");
            }

            // Unlike item slots, joint-work posts are written straight into the record.
            if (m_HelpOf_JwPostRid_Element == 1)
            {
                txtDtPostRidJW1.Text = postInfo;
                m_dtDcrCall.PostRidJW1 = postRid;
                return;
            }

            if (m_HelpOf_JwPostRid_Element == 2)
            {
                txtDtPostRidJW2.Text = postInfo;
                m_dtDcrCall.PostRidJW2 = postRid;
                return;
            }

            if (m_HelpOf_JwPostRid_Element == 3)
            {
                txtDtPostRidJW3.Text = postInfo;
                m_dtDcrCall.PostRidJW3 = postRid;
                return;
            }

            if (m_HelpOf_JwPostRid_Element == 4)
            {
                txtDtPostRidJW4.Text = postInfo;
                m_dtDcrCall.PostRidJW4 = postRid;
                return;
            }
        }

        //*** NavigateToBack ***
        void NavigateToBack()
        {
            try
            {
                // Releases the record first, so it is freed even when the page is no longer on the
                // stack.
                CloseDo();
                if (!Navigation.NavigationStack.Contains(this)) return;

                // PopAsync is not awaited, so the page is disabled to block taps during the
                // transition. Any exception here is swallowed.
                Navigation.PopAsync();
                this.IsEnabled = false;
            }
            catch
            { }
        }

        //*** SaveForm ***
        bool SaveForm()
        {
            try
            {
                // 0 gives NotVisited with CallIn set to Morning, 1 gives Visited with Morning, and
                // 2 gives Visited with Evening.
                var vi = NullTo.Int32(sfCmbDtCallIn.SelectedValue);
                if (vi == 0)
                {
                    m_dtDcrCall.VisitStatus = VisitStatusEnum.NotVisited;
                    m_dtDcrCall.CallIn = CallInEnum.Morning;
                }
                else
                {
                    m_dtDcrCall.VisitStatus = VisitStatusEnum.Visited;
                    m_dtDcrCall.CallIn = vi == 2 ? CallInEnum.Evening : CallInEnum.Morning;
                }

                // Must run after VisitStatus is set, because Save_DcrCallItem empties the item
                // collection for NotVisited.
                if (!Save_DcrCallItem()) return false;

                // A call that was not visited keeps no joint-work posts.
                if (m_dtDcrCall.VisitStatus == VisitStatusEnum.NotVisited)
                {
                    m_dtDcrCall.PostRidJW1 = "";
                    m_dtDcrCall.PostRidJW2 = "";
                    m_dtDcrCall.PostRidJW3 = "";
                    m_dtDcrCall.PostRidJW4 = "";
                }

                // The location is captured right before SaveObj, so it reflects the moment of
                // saving.
                geoLocProvider_Save();

                //** Save 
                var errInfo = m_dtDcrCall.SaveObj(InputPara.DcrGuid);
                if (errInfo.GetErrorState != ErrorStateEnum.NoError)
                {
                    DisplayAlert("", errInfo.GetErrorString, "Ok");
                    return false;
                }
                // Set only after SaveObj succeeds, so the caller sees true only when the record
                // was stored.
                InputPara.WorkDoneInfo_Retu.HasSaved = true;
                return true;
            }
            catch (Exception ex)
            {
                DisplayAlert("", ex.Message + "\nError Occurred In SaveForm().", "Ok");
                return false;
            }
        }

        //*** Save_DcrCalliTem ***
        bool Save_DcrCallItem()
        {
            int idPos = 0;
            int seqNo = 0;
            string idNo = "";

            try
            {
                //** Build IRidArr and QtyArr arrays
                //     First Fill Input
                var cItem = m_dtDcrCall.DcrCallItem;
                // iRidArr and qtyArr stay index-aligned: inputs come first, then samples, with
                // empty slots skipped. Each quantity is read from its own slot's text. Input slots
                // 1 and 3 filled and sample slot 2 filled give [in1, in3, smp2].
                var iRidArr = new List<string>();
                var qtyArr = new List<double>();
                seqNo = -1;
                foreach (var iRid in m_IRidInputArr)
                {
                    ++seqNo;
                    if (!string.IsNullOrEmpty(iRid))
                    {
                        iRidArr.Add(iRid);
                        qtyArr.Add(0D);

                        if (seqNo == 0) qtyArr[qtyArr.Count - 1] = NullTo.Dbl(txtDtIRidInputQty1.Text);
                        else if (seqNo == 1) qtyArr[qtyArr.Count - 1] = NullTo.Dbl(txtDtIRidInputQty2.Text);
                        else if (seqNo == 2) qtyArr[qtyArr.Count - 1] = NullTo.Dbl(txtDtIRidInputQty3.Text);
                        else if (seqNo == 3) qtyArr[qtyArr.Count - 1] = NullTo.Dbl(txtDtIRidInputQty4.Text);
                    }
                }

                //     Then Fill Samples
                seqNo = -1;
                foreach (var iRid in m_IRidSampleArr)
                {
                    ++seqNo;
                    if (!string.IsNullOrEmpty(iRid))
                    {
                        iRidArr.Add(iRid);
                        qtyArr.Add(0D);

                        if (seqNo == 0) qtyArr[qtyArr.Count - 1] = NullTo.Dbl(txtDtIRidSampleQty1.Text);
                        else if (seqNo == 1) qtyArr[qtyArr.Count - 1] = NullTo.Dbl(txtDtIRidSampleQty2.Text);
                        else if (seqNo == 2) qtyArr[qtyArr.Count - 1] = NullTo.Dbl(txtDtIRidSampleQty3.Text);
                        else if (seqNo == 3) qtyArr[qtyArr.Count - 1] = NullTo.Dbl(txtDtIRidSampleQty4.Text);
                    }
                }

                //*** Go thru the IRidArr and Apply updates to DcrCallItem
                seqNo = -1;
                idPos = 0;
                // The combined list overwrites positions 1..n, reusing existing elements and
                // adding one whenever the list runs past Count. The collection ends up holding
                // exactly the slot items, in that order.
                foreach (var iRid in iRidArr)
                {
                    ++seqNo;
                    ++idPos;

                    if (idPos > cItem.Count())
                    {
                        // The id returned by Add is only checked for blank. The element is then
                        // fetched by position like an existing one.
                        idNo = cItem.Add();
                        if (string.IsNullOrWhiteSpace(idNo))
                        {
                            DisplayAlert("", "Can't Add Element In Item Collection.", "Ok");
                            return false;
                        }
                    }

                    idNo = cItem.IdNo(idPos);
                    cItem.setIRid(idNo, iRid);
                    cItem.setQty(idNo, qtyArr[seqNo]);
                }

                //*** Remove the remaining items; if visit state = "Not Visited", all items are cleared.
                if (m_dtDcrCall.VisitStatus == VisitStatusEnum.NotVisited)
                {
                    // NotVisited removes everything from position 1. With no filled slots idPos
                    // also stays 0, so the removal likewise starts at 1.
                    idPos = 1;
                }
                else
                {
                    // The removal starts after the last written position. With 5 elements and 3
                    // written, position 4 is removed twice until Count is 3.
                    idPos = idPos + 1;
                }

                // Each removal lowers Count, so the loop keeps removing at the same position until
                // it runs past the end.
                while (cItem.Count() >= idPos)
                {
                    idNo = cItem.IdNo(idPos);
                    cItem.Remove(idNo);
                }

                return true;
            }
            catch (Exception ex)
            {
                DisplayAlert("", ex.Message + "\nError Occurred In SaveDcrCallItem().", "Ok");
                return false;
            }
        }

        //*** geoLocProvider_Save ***
        void geoLocProvider_Save()
        {
            // No provider means nothing is written and any stored location stays.
            if (m_geoLocProvider != null)
            {
                var curLoc = m_geoLocProvider.GetCurrentLocationInfo();
                if (curLoc == null || curLoc.ErrNo != 0)
                {
                    // With no fix or a non-zero ErrNo, both coordinates become 500, and the
                    // accuracy, provider and time keep their earlier values.
                    m_dtDcrCall.Latitude = 500;
                    m_dtDcrCall.Longitude = 500;
                    return;
                }

                m_dtDcrCall.Latitude = curLoc.Latitude;
                m_dtDcrCall.Longitude = curLoc.Longitude;
                m_dtDcrCall.GeoLocAccuracy = curLoc.Accuracy;
                m_dtDcrCall.GeoLocProvider = curLoc.ProviderName;
                m_dtDcrCall.GeoLocDateTime = curLoc.CapturedDateTime;
            }
        }

        //*** Events ***
        private void btnDtSave_Clicked(object sender, System.EventArgs e)
        {
            // The page closes only after a successful save; on failure it stays open with the
            // alert shown.
            if (!SaveForm()) return;
            NavigateToBack();
        }

        private void btnDtCancel_Clicked(object sender, System.EventArgs e)
        {
            // Closes the page without calling SaveObj. Changes already made to the record in
            // memory are released along with it.
            NavigateToBack();
        }

        private void DrRid_Tapped(object sender, EventArgs e)
        {
            string msg = "";
            // Working city names come from the parent DCR. A failure aborts before the dialog is
            // built.
            if (!UtilUi.GetListOfCityNameFromDcrCity(InputPara.DcrGuid, out List<string> cityNameCol, out msg))
            {
                DisplayAlert("", msg + "\nError Occurred While Trying To Get List Of Working City.", "Ok");
                return;
            }

            List<string> postRid = new List<string>();
            string prid = "";
            // Collects the distinct non-blank joint-work posts whose GetPostInfo succeeds and
            // whose third out value is below InputPara.SfmLineNo.
            for (int i = 1; i <= 4; ++i)
            {
                if (i == 1) prid = m_dtDcrCall.PostRidJW1;
                else if (i == 2) prid = m_dtDcrCall.PostRidJW2;
                else if (i == 3) prid = m_dtDcrCall.PostRidJW3;
                else if (i == 4) prid = m_dtDcrCall.PostRidJW4;

                if (!string.IsNullOrWhiteSpace(prid))
                {
                    if (UtilUi.GetPostInfo(prid, RunTimeConfig.g_dAcc, out string postName, out string empName, out int postLevel))
                    {
                        if (postLevel < InputPara.SfmLineNo)
                        {
                            if (postRid.IndexOf(prid) < 0) postRid.Add(prid);
                        }
                    }
                }
            }

            // An empty list is passed as null.
            if (postRid.Count <= 0) postRid = null;

            if (!DoctorMaster.GetDoctorMaster(this.Width - 50, this.Height - 100, cityNameCol, postRid, out m_SelDlg_DrMst, out msg))
            {
                DisplayAlert("", msg, "Ok");
                return;
            }

            m_SelDlg_DrMst.Show(m_SelDlg_DrMst_CloseOnSelection, null);
        }

        private void JwPostRid1_Tapped(object sender, EventArgs e)
        {
            // The slot index is set before Show so that the shared post dialog's close handler
            // knows which slot to fill.
            m_HelpOf_JwPostRid_Element = 1;
            m_SelDlg_PostMst.Show(m_SelDlg_PostMst_CloseOnSelection, null);
            return;
        }

        private void JwPostRid2_Tapped(object sender, EventArgs e)
        {
            m_HelpOf_JwPostRid_Element = 2;
            m_SelDlg_PostMst.Show(m_SelDlg_PostMst_CloseOnSelection, null);
            return;
        }

        private void JwPostRid3_Tapped(object sender, EventArgs e)
        {
            m_HelpOf_JwPostRid_Element = 3;
            m_SelDlg_PostMst.Show(m_SelDlg_PostMst_CloseOnSelection, null);
            return;
        }

        private void JwPostRid4_Tapped(object sender, EventArgs e)
        {
            m_HelpOf_JwPostRid_Element = 4;
            m_SelDlg_PostMst.Show(m_SelDlg_PostMst_CloseOnSelection, null);
            return;
        }

        private void IRid_Tapped(object sender, EventArgs e)
        {
            string commandParam = "";
            string drCatRid = "";

            // The slot comes from the CommandParameter of the first gesture recognizer on the
            // tapped Label. It is stored before the blank check, so a blank value also clears
            // m_HelpOf_IRid_Element.
            var lbl_1 = sender as Label; if (lbl_1 == null) return;
            if (lbl_1.GestureRecognizers.Count() <= 0) return;
            var cmdHandler = lbl_1.GestureRecognizers[0] as TapGestureRecognizer;
            if (cmdHandler == null) return;

            commandParam = NullTo.Str(cmdHandler.CommandParameter);
            m_HelpOf_IRid_Element = commandParam;

            if (string.IsNullOrWhiteSpace(commandParam)) return;

            List<int> sfmLineNo = null;
            // SAMPLE slots pass line list {2} and INPUT slots pass {3, 4}; any other prefix passes
            // null.
            if (m_HelpOf_IRid_Element.StartsWith("SAMPLE"))
            {
                sfmLineNo = new List<int>() { 2 };
            }
            else if (m_HelpOf_IRid_Element.StartsWith("INPUT"))
            {
                sfmLineNo = new List<int>() { 3, 4 };
            }

            //*** Get DrCatRid
            drCatRid = NullTo.Str(Util.GetName("DRMST", "RID", "'" + NullTo.Str(m_dtDcrCall.DrRid).Replace("'", "''") + "'",
                "DRCATRID", RunTimeConfig.g_dAcc));

            // The doctor category is looked up from the current DrRid on every tap, so changing
            // the doctor changes what this dialog is given.
            m_SelDlg_Imst.Show(m_SelDlg_IMst_CloseOnSelection, null, sfmLineNo, CallTypeEnum.Doctor, drCatRid);
        }
    }
}
