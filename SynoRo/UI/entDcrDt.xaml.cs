/*
 * Loads one DCR record into an edit page, lets the user change it and saves it back, signalling
 * the outcome to the caller through InputPara. On its first appearance the page opens a DoDCR in
 * the mode and guid given in InputPara; in Add mode it first copies defaults and cities from the
 * MP rows of the same date. It then fills the date, two combo boxes, four JW post fields and a
 * city list whose cells share the record's city collection. Post taps reuse one PostMaster dialog
 * and remember which slot to write. Saving copies the controls back, appends a headquarters city
 * by the WorkAt rules, saves, and in Add mode copies MP calls into DCRCALL.
 */
using SelnoFen;
using WelbeNia;
using SynoRo.DataObj;
using SynoRo.SelectionListDialog;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;

namespace SynoRo.UI
{
    public partial class entDcrDt : ContentPage
    {
        /// <summary>
        /// Carries the caller's inputs into the page and the result back out; OpenDo reads the
        /// inputs on the first appearance, so they must be set before the page is shown.
        /// </summary>
        public class InputParaObj
        {
            public string DcrGuid;
            public DateTime DcrDate;
            public int SfmLineNo;
            public DoOpenMode OpenMode;

            /// <summary>
            /// Written only by a successful SaveForm, so HasSaved stays false after a cancel, a
            /// failed save or a failed load.
            /// </summary>
            public readonly WorkDoneInfo WorkDoneInfo_Retu = new WorkDoneInfo();
            public class WorkDoneInfo
            {
                public bool HasSaved = false;
                public string DcrGuid_Saved = "";
            }
        }
        /// <summary>
        /// The reference is readonly but its fields stay writable, which lets the caller fill them
        /// after construction.
        /// </summary>
        public readonly InputParaObj InputPara;

        public entDcrDt()
        {
            InitializeComponent();
            InputPara = new InputParaObj();
        }

        /// <summary>
        /// The page is re-enabled here because the back button and NavigateToBack disable it.
        /// Loading runs only while m_FormState is 0, so later appearances keep the user's edits
        /// instead of reopening the record. A failed first load pops the page itself, since
        /// MainCall pops only when leaving an already loaded state.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            IsEnabled = true;

            if (m_FormState <= 0)
            {
                if (!MainCall(false))
                {
                    if (Navigation.NavigationStack.Contains(this))
                    {
                        NavigateToBack();
                    }
                    return;
                }
            }
        }

        protected override bool OnBackButtonPressed()
        {
            // Disabling before the base handler stops further taps from reaching the handlers
            // while the page is being popped.
            IsEnabled = false;

            return base.OnBackButtonPressed();
        }

        private void btnDtSave_Clicked(object sender, EventArgs e)
        {
            // On failure the page stays open so the user can correct the input; SaveForm has
            // already shown the error.
            if (!SaveForm())
            {
                return;
            }

            NavigateToBack();
        }

        private void btnDtCancel_Clicked(object sender, EventArgs e)
        {
            // The record is closed before the pop, so nothing edited here is kept.
            CloseDo();

            NavigateToBack();
        }

        private void SfCmbDtWorkType_DropDownOpen(object sender, EventArgs e)
        {
            if (sfCmbDtWorkType == null)
            {
                return;
            }
        }

        /// <summary>
        /// 0 means not loaded and 1 means loaded; only MainCall assigns it, and it assigns nothing
        /// else.
        /// </summary>
        private int m_FormState;
        /// <summary>
        /// Created by OpenDo and nulled by CloseDo; every Fill and Save method reads it and needs
        /// it to be open.
        /// </summary>
        private DoDCR m_dtDcr = null;

        /// <summary>
        /// Built during loading and reused for every selection; the city dialog is handed to each
        /// list cell.
        /// </summary>
        private CityMaster m_Sel_Dlg_CityMaster = null;
        private PostMaster m_SelDlg_PostMst = null;

        /// <summary>
        /// Works out the next state from the current one. For example, state 0 gives 1 and triggers
        /// MainCall_1, which becomes 1 on success or stays 0 on failure. State 1 with FromCancel_1
        /// gives 0 and pops the page; without it the record is reloaded. The return value tells the
        /// caller whether the page ended up loaded.
        /// </summary>
        private bool MainCall(bool FromCancel_1)
        {
            int M_FORM_STATE = m_FormState;
            int NewState_1 = 0;
            if (M_FORM_STATE <= 0) NewState_1 = 1;
            if (M_FORM_STATE == 1)
            {
                if (FromCancel_1)
                {
                    NewState_1 = 0;
                }
                else
                {
                    NewState_1 = 1;
                }
            }

            if (NewState_1 == 1)
            {
                if (!MainCall_1())
                {
                    NewState_1 = 0;
                }
            }

            m_FormState = NewState_1;

            // The pop happens only when a loaded page drops back to 0; a failed first load leaves
            // the pop to the caller.
            if (m_FormState <= 0 && M_FORM_STATE > 0)
            {
                if (Navigation.NavigationStack.Contains(this))
                {
                    NavigateToBack();
                }
            }

            return m_FormState > 0;
        }

        private bool MainCall_1()
        {
            // Stays true on every failure or exception so the finally releases a half-opened
            // record; it is cleared only just before a successful return, leaving the record open
            // for editing.
            bool Reqd_CloseDo = true;
            try
            {
                if (!OpenDo())
                {
                    return false;
                }

                if (!Fill_1())
                {
                    return false;
                }

                Reqd_CloseDo = false;
                return true;
            }
            catch (Exception excp_1)
            {
                DisplayAlert($"", excp_1.Message + "\nError Occurred In MainCall_1().", "Ok");
                return false;
            }
            finally
            {
                if (Reqd_CloseDo)
                {
                    CloseDo();
                }
            }
        }

        /// <summary>
        /// Steps stop at the first failure, and MainCall_1 then closes the record. The work type
        /// combo must be filled before the city list, because the city cells ask GetWtCateHandler
        /// for the selected work type's category.
        /// </summary>
        private bool Fill_1()
        {
            try
            {
                dateDtDcrDate.Date = m_dtDcr.AcDate;

                if (!Fill_sfCmbDtWorkAt())
                {
                    return false;
                }

                if (!Fill_sfCmbDtWorkType())
                {
                    return false;
                }

                if (!Fill_PostRidJw())
                {
                    return false;
                }

                if (!Fill_lvDtCity())
                {
                    return false;
                }

                txtDtChangeReason.Text = m_dtDcr.ChangeReason;
                txtDtRemark.Text = m_dtDcr.Remark;

                return true;
            }
            catch (Exception excp_1)
            {
                DisplayAlert($"", excp_1.Message + "\nError Occurred In Fill_1().", "Ok");
                return false;
            }
        }

        /// <summary>
        /// The item ids 0, 1 and 2 are matched against the integer value of m_dtDcr.WorkAt, and
        /// SaveForm casts the selected id back to WorkAtEnum. A WorkAt value outside 0 to 2
        /// therefore selects no entry.
        /// </summary>
        private bool Fill_sfCmbDtWorkAt()
        {
            try
            {
                List<SelectionItem<int>> ds = new List<SelectionItem<int>>();
                ds.Add(new SelectionItem<int>(0, "Head Quater"));
                ds.Add(new SelectionItem<int>(1, "Ex. Station"));
                ds.Add(new SelectionItem<int>(2, "Out Station"));

                sfCmbDtWorkAt.DisplayMemberPath = "ItemName";
                sfCmbDtWorkAt.SelectedValuePath = "Id";
                sfCmbDtWorkAt.DataSource = ds;
                sfCmbDtWorkAt.SelectedValue = (int)m_dtDcr.WorkAt;

                return true;
            }
            catch (Exception excp_1)
            {
                DisplayAlert($"", excp_1.Message + "\nError Occurred In Fill_sfCmbDtWorkAt().", "Ok");
                return false;
            }
        }
        /// <summary>
        /// Each item keeps RID as its id and WTNAME as its text, with WTCATE passed as the third
        /// argument. GetWtCateHandler later reads the category back from the selected item's Tag.
        /// </summary>
        private bool Fill_sfCmbDtWorkType()
        {
            try
            {
                string SQLCommand_1 =
                    "SELECT RID, WTNAME, WTCATE FROM WTMST Order By WTNAME";

                string ErrorMsg_1;
                System.Data.DataTable tbl_1;
                // A failed query aborts the whole load, because the work type cannot be shown or
                // saved without this list.
                if (!RunTimeConfig.g_dAcc.GetDataTable(SQLCommand_1, out tbl_1, out ErrorMsg_1))
                {
                    DisplayAlert($"", ErrorMsg_1 + "\nError Occurred While Trying To Retrieve Work Type Records.", "Ok");
                    return false;
                }
                List<SelectionItem<string>> ds = new List<SelectionItem<string>>();
                foreach (System.Data.DataRow dr1 in tbl_1.Rows)
                {
                    ds.Add(new SelectionItem<string>(
                                    NullTo.Str(dr1["RID"]), NullTo.Str(dr1["WTNAME"]),
                                    NullTo.Int32(dr1["WTCATE"])
                                ));
                }
                sfCmbDtWorkType.DisplayMemberPath = "ItemName";
                sfCmbDtWorkType.SelectedValuePath = "Id";
                sfCmbDtWorkType.DataSource = ds;
                // The selection is matched by RID string against each item's Id; a RID not in
                // WTMST selects nothing.
                sfCmbDtWorkType.SelectedValue = m_dtDcr.WTrid;

                return true;
            }
            catch (Exception excp_1)
            {
                DisplayAlert($"", excp_1.Message + "\nError Occurred In Fill_sfCmbDtWorkType().", "Ok");
                return false;
            }
        }

        /// <summary>
        /// Holds one entry per list row: the IdNo of a DoDCRCity row, or an empty string for a
        /// blank row not yet tied to a city. Each CityViewCell receives this same collection.
        /// </summary>
        ObservableCollection<string> m_ds_lvDtCity = null;
        private bool Fill_lvDtCity()
        {
            try
            {
                string ErrorMsg_1;
                // The dialog is sized 100 units smaller than the page in each direction. It is
                // built before the rows because every cell is given it.
                if (!CityMaster.GetCityMaster(Width - 100, Height - 100, out m_Sel_Dlg_CityMaster, out ErrorMsg_1))
                {
                    DisplayAlert($"", ErrorMsg_1 + "\nError Occurred While Trying To Create City Selection Dialog Box.", "Ok");
                    return false;
                }

                DoDCRCity DCRCity_1 = m_dtDcr.dtDcrCity;

                m_ds_lvDtCity = new ObservableCollection<string>();
                // DoDCRCity is indexed from 1 to Count(), so the loop is 1-based and inclusive.
                for (int I_1 = 1; I_1 <= DCRCity_1.Count(); I_1++)
                {
                    string IdNo_1 = DCRCity_1.IdNo(I_1);
                    m_ds_lvDtCity.Add(IdNo_1);
                }
                // With no cities a single blank row is shown, so the user always has an entry to
                // pick a city into.
                if (m_ds_lvDtCity.Count <= 0)
                {
                    m_ds_lvDtCity.Add("");
                }

                // The effect is looked up by its registered string name.
                lvDtCity.Effects.Add(Effect.Resolve("EI.Effects.View_NestedScrollingEnabled"));
                lvDtCity.ItemTemplate = new DataTemplate(GetItem_lvDtCity);
                lvDtCity.ItemsSource = m_ds_lvDtCity;

                return true;
            }
            catch (Exception excp_1)
            {
                DisplayAlert($"", excp_1.Message + "\nError Occurred In Fill_lvDtCity().", "Ok");
                return false;
            }
        }

        /// <summary>
        /// Called by the ItemTemplate for each cell. All cells share the record's city collection,
        /// the list, its source and the city dialog. The delegate lets a cell read the current work
        /// type category when it needs it, not when it is built.
        /// </summary>
        private ViewCell GetItem_lvDtCity()
        {
            return new CityViewCell
            {
                dtDcrCity = m_dtDcr.dtDcrCity,
                ParentListView = lvDtCity,
                DataSource = m_ds_lvDtCity,

                Sel_Dlg_CityMaster = m_Sel_Dlg_CityMaster,

                GetWtCateDelegateHandler = new CityViewCell.GetWtCateDelegate(GetWtCateHandler)
            };

        }

        /// <summary>
        /// Slot 1 to 4 that the open post dialog writes to. While it is -1, before any tap, the
        /// callback matches no slot and changes nothing.
        /// </summary>
        int m_HelpOf_JwPostRid_Element = -1;
        /// <summary>
        /// Loading fails without the account-level post RID, because the post dialog is scoped to
        /// it. Each JW field shows Pm followed by Cdm in parentheses. For example, Pm "Rep" and Cdm
        /// "R1" give "Rep (R1)"; an empty Pm gives "(R1)"; both empty give "".
        /// </summary>
        private bool Fill_PostRidJw()
        {
            try
            {
                string ErrorMsg_1;
                string strPostRid_AcLvl_1, strPostRid_Self_1;
                bool IsAdmin_1;
                int PostLvl_1;

                UtilUi.GetSelfPostInfo(RunTimeConfig.g_dAcc, out strPostRid_AcLvl_1, out strPostRid_Self_1, out IsAdmin_1, out PostLvl_1);

                if (String.IsNullOrWhiteSpace(strPostRid_AcLvl_1))
                {
                    DisplayAlert($"", "Self Post Information Is Not Found.", "Ok");
                    return false;
                }

                // This dialog is sized 50 units smaller than the page, and it is shared by all
                // four JW slots.
                if (!PostMaster.GetPostMaster(Width - 50, Height - 50, strPostRid_AcLvl_1, true, out m_SelDlg_PostMst, out ErrorMsg_1))
                {
                    DisplayAlert("", ErrorMsg_1, "Ok");
                    return false;
                }

                string Cdm_1, Pm_1;
                int DisplayPriority_1;

                UtilUi.GetPostInfo(m_dtDcr.PostRidJW1, RunTimeConfig.g_dAcc, out Cdm_1, out Pm_1, out DisplayPriority_1);
                txtDtPostRidJW1.Text = Pm_1 + (String.IsNullOrWhiteSpace(Pm_1) ? ("") : (" "))
                    + (String.IsNullOrWhiteSpace(Cdm_1) ? ("") : ("(" + Cdm_1 + ")"));

                UtilUi.GetPostInfo(m_dtDcr.PostRidJW2, RunTimeConfig.g_dAcc, out Cdm_1, out Pm_1, out DisplayPriority_1);
                txtDtPostRidJW2.Text = Pm_1 + (String.IsNullOrWhiteSpace(Pm_1) ? ("") : (" "))
                    + (String.IsNullOrWhiteSpace(Cdm_1) ? ("") : ("(" + Cdm_1 + ")"));

                UtilUi.GetPostInfo(m_dtDcr.PostRidJW3, RunTimeConfig.g_dAcc, out Cdm_1, out Pm_1, out DisplayPriority_1);
                txtDtPostRidJW3.Text = Pm_1 + (String.IsNullOrWhiteSpace(Pm_1) ? ("") : (" "))
                    + (String.IsNullOrWhiteSpace(Cdm_1) ? ("") : ("(" + Cdm_1 + ")"));

                UtilUi.GetPostInfo(m_dtDcr.PostRidJW4, RunTimeConfig.g_dAcc, out Cdm_1, out Pm_1, out DisplayPriority_1);
                txtDtPostRidJW4.Text = Pm_1 + (String.IsNullOrWhiteSpace(Pm_1) ? ("") : (" "))
                    + (String.IsNullOrWhiteSpace(Cdm_1) ? ("") : ("(" + Cdm_1 + ")"));

                return true;
            }
            catch (Exception excp_1)
            {
                DisplayAlert($"", excp_1.Message + "\nError Occurred In Fill_PostRidJw()", "Ok");
                return false;
            }
        }

        /// <summary>
        /// Returns the WTCATE stored with the selected work type. It returns 0 when nothing is
        /// selected, when the item is of another type, or when the conversion throws, so callers
        /// always get a number.
        /// </summary>
        private int GetWtCateHandler()
        {
            int r_cate = 0;
            try
            {
                SelectionItem<string> selItem_1 = sfCmbDtWorkType.SelectedItem as SelectionItem<string>;
                if (selItem_1 != null)
                {
                    r_cate = NullTo.Int32(selItem_1.Tag);
                }
                else
                {
                    r_cate = 0;
                }
            }
            catch
            {
                r_cate = 0;
            }

            return r_cate;
        }

        /// <summary>
        /// A new DoDCR is created on every call, so a reload discards the previous instance's
        /// edits. In Add mode AcDate is set before AddFromMP because that method queries MP by this
        /// date. The default work type lookup runs only when neither the new record nor the MP data
        /// supplied one.
        /// </summary>
        private bool OpenDo()
        {
            try
            {
                m_dtDcr = new DoDCR();

                ErrorInfo Err_1 = m_dtDcr.OpenObj(InputPara.OpenMode, InputPara.DcrGuid);
                if (Err_1.GetErrorState != ErrorInfo.ErrorStateEnum.NoError)
                {
                    DisplayAlert($"", Err_1.GetErrorString, "Ok");
                    return false;
                }

                if (InputPara.OpenMode == DoOpenMode.Add)
                {
                    // DateTime.MinValue means no date was given, in which case the date set by
                    // OpenObj is kept.
                    if (InputPara.DcrDate != DateTime.MinValue)
                    {
                        m_dtDcr.AcDate = InputPara.DcrDate;
                    }

                    AddFromMP();

                    if (String.IsNullOrWhiteSpace(m_dtDcr.WTrid))
                    {
                        m_dtDcr.WTrid = NullTo.Str(Util.GetName("WTMST", "RTRIM(WTCODE)", "'FW'", "RID", RunTimeConfig.g_dAcc));
                    }
                }

                return true;
            }
            catch (Exception excp_1)
            {
                DisplayAlert($"", excp_1.Message + "\nError Occurred In OpenDo().", "Ok");
                return false;
            }
        }

        /// <summary>
        /// Errors while closing are swallowed so cancel and failure paths always continue. The
        /// field is cleared anyway, and calling again is harmless because of the null check.
        /// </summary>
        private void CloseDo()
        {
            try
            {
                if (m_dtDcr != null)
                {
                    m_dtDcr.CloseObj();
                }
            }
            catch { }

            m_dtDcr = null;
        }


        /// <summary>
        /// Each JW tap records its slot first, because the single shared dialog reports back
        /// through one callback that needs to know which field to fill.
        /// </summary>
        private void JwPostRid1_Tapped(object sender, EventArgs e)
        {
            m_HelpOf_JwPostRid_Element = 1;
            m_SelDlg_PostMst.Show(m_SelDlg_PostMst_CloseOnSelection, null);
        }

        private void JwPostRid2_Tapped(object sender, EventArgs e)
        {
            m_HelpOf_JwPostRid_Element = 2;
            m_SelDlg_PostMst.Show(m_SelDlg_PostMst_CloseOnSelection, null);
        }

        private void JwPostRid3_Tapped(object sender, EventArgs e)
        {
            m_HelpOf_JwPostRid_Element = 3;
            m_SelDlg_PostMst.Show(m_SelDlg_PostMst_CloseOnSelection, null);
        }

        private void JwPostRid4_Tapped(object sender, EventArgs e)
        {
            m_HelpOf_JwPostRid_Element = 4;
            m_SelDlg_PostMst.Show(m_SelDlg_PostMst_CloseOnSelection, null);
        }

        /// <summary>
        /// Nothing happens when the dialog returns null, no selection or a blank PostRid. "_CLEAR_"
        /// leaves PostRid_1 and ActualMsg_1 empty, so the slot and its text are cleared. Otherwise
        /// the text is EmpName followed by the post name in parentheses, for example "Name (Post)".
        /// </summary>
        private void m_SelDlg_PostMst_CloseOnSelection(PostMaster.SelectedItemInfo sItem_1)
        {
            string ActualMsg_1 = "";
            string PostRid_1 = "";
            if (sItem_1 != null && sItem_1.ItemIsSelected && !String.IsNullOrWhiteSpace(sItem_1.PostRid))
            {
                if (sItem_1.PostRid != "_CLEAR_")
                {
                    PostRid_1 = sItem_1.PostRid;
                    ActualMsg_1 = sItem_1.EmpName + (String.IsNullOrWhiteSpace(sItem_1.EmpName) ? ("") : (" "))
                          + (String.IsNullOrWhiteSpace(sItem_1.PostName) ? ("") : ("(" + sItem_1.PostName + ")"));
                }

                if (m_HelpOf_JwPostRid_Element == 1)
                {
                    txtDtPostRidJW1.Text = ActualMsg_1;
                    m_dtDcr.PostRidJW1 = PostRid_1;
                }
                else if (m_HelpOf_JwPostRid_Element == 2)
                {
                    txtDtPostRidJW2.Text = ActualMsg_1;
                    m_dtDcr.PostRidJW2 = PostRid_1;
                }
                else if (m_HelpOf_JwPostRid_Element == 3)
                {
                    txtDtPostRidJW3.Text = ActualMsg_1;
                    m_dtDcr.PostRidJW3 = PostRid_1;
                }
                else if (m_HelpOf_JwPostRid_Element == 4)
                {
                    txtDtPostRidJW4.Text = ActualMsg_1;
                    m_dtDcr.PostRidJW4 = PostRid_1;
                }
            }
        }

        /// <summary>
        /// Adds a blank row only when none exists yet. Repeated taps therefore leave at most one
        /// unfilled row.
        /// </summary>
        private void lblDtCityAdd_Tapped(object sender, EventArgs e)
        {
            bool Reqd_Add_1 = true;
            foreach (string cityRid_1 in m_ds_lvDtCity)
            {
                if (String.IsNullOrWhiteSpace(cityRid_1))
                {
                    Reqd_Add_1 = false;
                    break;
                }
            }

            if (Reqd_Add_1)
            {
                m_ds_lvDtCity.Add("");
            }
        }

        /// <summary>
        /// Prefills a new DCR from the MP of the same date and is best-effort: a failed query or an
        /// exception keeps whatever OpenObj set. The LEFT JOIN repeats the MP columns on every city
        /// row. "X____" marks that these have not yet been copied, so they are taken only from the
        /// first row, and the marker is then replaced. An MP without cities gives one row with an
        /// empty CITYRID, which adds no city.
        /// </summary>
        private void AddFromMP()
        {
            string NewRow_idno_1 = "X____";
            try
            {
                // The date is written as a yyyy-MM-dd literal, and the cities come back in DISPORD
                // order, which becomes the DCR city order.
                string SQLCommand_1 =
$@"SELECT MP.WORKAT, MP.WTRID,
       MP.POSTRIDJW1, MP.POSTRIDJW2, MP.POSTRIDJW3, MP.POSTRIDJW4,
       MPCITY.CITYRID 
  FROM MP 
  LEFT JOIN MPCITY ON (MP.GUID = MPCITY.MPGUID) 
 WHERE MP.ACDATE = '{m_dtDcr.AcDate.ToString("yyyy-MM-dd")}' Order By MPCITY.DISPORD";

                string ErrorMsg_1;
                System.Data.DataTable tbl_1;
                if (!RunTimeConfig.g_dAcc.GetDataTable(SQLCommand_1, out tbl_1, out ErrorMsg_1))
                {
                    return;
                }

                DoDCRCity DCRCity_1 = m_dtDcr.dtDcrCity;

                string cityRid_1;
                foreach (System.Data.DataRow dr1 in tbl_1.Rows)
                {
                    if (NewRow_idno_1 == "X____")
                    {
                        NewRow_idno_1 = "";

                        m_dtDcr.WorkAt = (WorkAtEnum)NullTo.Int32(dr1["WORKAT"]);
                        m_dtDcr.WTrid = NullTo.Str(dr1["WTRID"]);
                        m_dtDcr.PostRidJW1 = NullTo.Str(dr1["POSTRIDJW1"]);
                        m_dtDcr.PostRidJW2 = NullTo.Str(dr1["POSTRIDJW2"]);
                        m_dtDcr.PostRidJW3 = NullTo.Str(dr1["POSTRIDJW3"]);
                        m_dtDcr.PostRidJW4 = NullTo.Str(dr1["POSTRIDJW4"]);
                    }

                    cityRid_1 = NullTo.Str(dr1["CITYRID"]);
                    if (!String.IsNullOrWhiteSpace(cityRid_1))
                    {
                        NewRow_idno_1 = DCRCity_1.Add();
                        // A blank IdNo from Add means no row could be created, so the copy of the
                        // remaining cities stops.
                        if (String.IsNullOrWhiteSpace(NewRow_idno_1))
                        {
                            break;
                        }

                        DCRCity_1.setCityRid(NewRow_idno_1, cityRid_1);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Copies the controls into the record, with the picker's date overriding the opened date.
        /// AddEndCity runs before SaveObj so any added city row is saved with the record. The MP
        /// calls are copied only after the save, because they need the saved Guid. Failures inside
        /// AddCallFromMP are swallowed, so the save still reports success.
        /// </summary>
        private bool SaveForm()
        {
            try
            {
                DateTime DcrDate_1 = dateDtDcrDate.Date;
                m_dtDcr.AcDate = DcrDate_1;

                // The SelectedValue fields hold the item Ids: the WTMST RID string and the WorkAt
                // integer.
                m_dtDcr.WTrid = NullTo.Str(sfCmbDtWorkType.SelectedValue);
                m_dtDcr.WorkAt = (WorkAtEnum)NullTo.Int32(sfCmbDtWorkAt.SelectedValue);
                m_dtDcr.Remark = txtDtRemark.Text;
                m_dtDcr.ChangeReason = txtDtChangeReason.Text;

                AddEndCity();

                ErrorInfo Err_1 = m_dtDcr.SaveObj();
                if (Err_1.GetErrorState != ErrorInfo.ErrorStateEnum.NoError)
                {
                    DisplayAlert($"", Err_1.GetErrorString, "Ok");
                    return false;
                }

                string DcrGuid_1 = m_dtDcr.Guid;

                if (InputPara.OpenMode == DoOpenMode.Add)
                {
                    AddCallFromMP(DcrGuid_1, DcrDate_1);
                }

                InputPara.WorkDoneInfo_Retu.HasSaved = true;
                InputPara.WorkDoneInfo_Retu.DcrGuid_Saved = DcrGuid_1;
                return true;
            }
            catch (Exception excp_1)
            {
                DisplayAlert($"", excp_1.Message + "\nError Occurred In SaveForm().", "Ok");
                return false;
            }
        }

        /// <summary>
        /// Adds the headquarters city at save time and does nothing when none is configured.
        /// firstCity_1 holds the city of the row at index Count(), which is the last row. For HQ
        /// work the city is added only when the list is empty. For ES work it is added when the
        /// last city differs from headquarters; for example [A, B] becomes [A, B, HQ], while [A,
        /// HQ] stays as it is. Other WorkAt values are left unchanged.
        /// </summary>
        private void AddEndCity()
        {
            string firstCity_1 = "";
            string currCity_1 = "";
            string cityHq_1 = "";
            DoDCRCity DCRCity_1;
            int rows_1 = 0;

            cityHq_1 = UtilUi.GetHQCity(RunTimeConfig.g_dAcc);
            if (String.IsNullOrWhiteSpace(cityHq_1))
            {
                return;
            }

            DCRCity_1 = m_dtDcr.dtDcrCity;
            rows_1 = DCRCity_1.Count();
            currCity_1 = DCRCity_1.IdNo(rows_1);
            firstCity_1 = DCRCity_1.getCityRid(currCity_1);

            if (m_dtDcr.WorkAt == WorkAtEnum.HQ)
            {
                if (rows_1 <= 0)
                {
                    currCity_1 = DCRCity_1.Add();
                    if (String.IsNullOrWhiteSpace(currCity_1))
                    {
                        return;
                    }
                    DCRCity_1.setCityRid(currCity_1, cityHq_1);
                }
            }
            else if (m_dtDcr.WorkAt == WorkAtEnum.ES)
            {
                if (cityHq_1 != firstCity_1)
                {
                    currCity_1 = DCRCity_1.Add();
                    if (String.IsNullOrWhiteSpace(currCity_1))
                    {
                        return;
                    }
                    DCRCity_1.setCityRid(currCity_1, cityHq_1);
                }
            }
        }

        /// <summary>
        /// Copies the MP calls of the date into a new DCR at most once. It skips when the count
        /// query fails, returns no row, or finds any DCRCALL already on this guid. Each MPCALL row,
        /// in DISPORD order, becomes a DoDCRCall with either a doctor or a chemist RID. The first
        /// failure to open or save stops the remaining rows, and all errors are swallowed.
        /// </summary>
        private void AddCallFromMP(string DcrGuid_1, DateTime DcrDate_1)
        {
            string SQLCommand_1;
            System.Data.DataTable tbl_1, tbl_2;
            DoDCRCall DCRCall_1 = null;

            try
            {
                // Single quotes in the guid are doubled so it stays one SQL string literal; for
                // example a'b becomes 'a''b'.
                SQLCommand_1 = "SELECT COUNT(*) AS CCC FROM DCRCALL WHERE DCRGUID = '" + (DcrGuid_1 ?? "").Replace("'", "''") + "'";

                string ErrorMsg_1;
                if (!RunTimeConfig.g_dAcc.GetDataTable(SQLCommand_1, out tbl_2, out ErrorMsg_1))
                {
                    return;
                }
                if (tbl_2.Rows.Count <= 0 || NullTo.Int32(tbl_2.Rows[0]["CCC"]) > 0)
                {
                    return;
                }

                SQLCommand_1 =
$@"SELECT MPC.CALLTYPE, MPC.CALLTIME, MPC.DRRID, MPC.CHEMRID FROM MP 
 INNER JOIN MPCALL MPC ON (MP.GUID = MPC.MPGUID) 
 LEFT JOIN DRMST DM ON (MPC.DRRID = DM.RID) 
 LEFT JOIN CHEMMST CM ON (MPC.CHEMRID = CM.RID) 
 WHERE MP.ACDATE = '{DcrDate_1.ToString("yyyy-MM-dd")}' Order By MPC.DISPORD";

                if (!RunTimeConfig.g_dAcc.GetDataTable(SQLCommand_1, out tbl_1, out ErrorMsg_1))
                {
                    return;
                }
                foreach (System.Data.DataRow dr1 in tbl_1.Rows)
                {
                    DCRCall_1 = new DoDCRCall();

                    ErrorInfo Err_1 = DCRCall_1.OpenObj(DoOpenMode.Add, InputPara.DcrGuid);
                    if (Err_1.GetErrorState != ErrorInfo.ErrorStateEnum.NoError)
                    {
                        break;
                    }

                    int calltime_1 = NullTo.Int32(dr1["CALLTIME"]);

                    // A non-blank DRRID makes this a doctor call; otherwise the row's CHEMRID is
                    // used.
                    if (NullTo.Str(dr1["DRRID"]).Trim() != "")
                    {
                        DCRCall_1.DrRid = NullTo.Str(dr1["DRRID"]);
                    }
                    else
                    {
                        DCRCall_1.ChemRid = NullTo.Str(dr1["CHEMRID"]);
                    }

                    // A CALLTIME of 1 gives Evening, and any other value gives Morning.
                    DCRCall_1.CallIn = (calltime_1 == 1 ? CallInEnum.Evening : CallInEnum.Morning);

                    if (DCRCall_1.SaveObj(DcrGuid_1).GetErrorState != ErrorInfo.ErrorStateEnum.NoError)
                    {
                        break;
                    }
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                try
                {
                    // Closes the DoDCRCall still held when the loop ends, whether it ended
                    // normally, by break or by exception.
                    if (DCRCall_1 != null)
                    {
                        DCRCall_1.CloseObj();
                    }
                }
                catch { }
            }
        }

        /// <summary>
        /// Pops only while this page is still on the stack, so a second call cannot pop another
        /// page. The page is disabled straight after the pop request so taps during the transition
        /// are ignored, and navigation errors are swallowed.
        /// </summary>
        private void NavigateToBack()
        {
            try
            {
                if (!Navigation.NavigationStack.Contains(this))
                {
                    return;
                }

                Navigation.PopAsync();
                IsEnabled = false;
            }
            catch { }
        }
    }
}
