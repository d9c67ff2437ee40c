/*
 * Lists the expense rows of one DCR, chosen by InputPara.DcrGuid, and lets the user add, edit or
 * delete them. The caller must set DcrGuid and DcrDate before the page appears. m_FormState drives
 * MainCall, which loads the DCREXP rows into lvGk or pops the page when loading fails. Add and
 * edit push entDcrExpDt with its own InputPara and keep a reference to it. When that page reports
 * HasSaved, OnAppearing reloads the list and raises ListChanged, which the caller reads back
 * through InputPara.
 */
using System;
using System.Data;
using System.Linq;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using SynoRo.DataObj;
using WelbeNia;

namespace SynoRo.UI
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class entDcrExpGk : ContentPage
    {
        #region Input Para Object

        /// <summary>
        /// Parameters passed in by the caller, plus WorkDoneInfo_Retu, which carries results back
        /// to the caller once this page is popped.
        /// </summary>
        public class InputParaObj
        {
            public string DcrGuid;

            public DateTime DcrDate;

            public WorkDoneInfo WorkDoneInfo_Retu = new WorkDoneInfo(); //Return

            public class WorkDoneInfo
            {
                /// <summary>
                /// Set after a delete here or after the detail page saved; OnAppearing ORs into it,
                /// so once true it stays true for this page instance.
                /// </summary>
                public bool ListChanged;
            }

            public InputParaObj()
            {
            }
        }

        /// <summary>
        /// The reference is readonly and created in the constructor, but its fields are filled by
        /// the caller after construction.
        /// </summary>
        public readonly InputParaObj InputPara;

        #endregion Input Para Object

        public entDcrExpGk()
        {
            InitializeComponent();

            InputPara = new InputParaObj();
        }

        /// <summary>
        /// Starts at 0 (initialisation); 1 means the list is shown; 0 or less after a MainCall
        /// means the page should leave.
        /// </summary>
        private int m_FormState;

        private DataTable m_dTblDcrExp;

        #region Page Event
        protected override void OnAppearing()
        {
            base.OnAppearing();

            IsEnabled = true;

            // Loads on the first appearance (state 0) and again on returning from a detail page
            // that saved, so the list shows its changes.
            if (m_FormState <= 0 || (m_InputPara_Dt != null && m_InputPara_Dt.WorkDoneInfo_Retu.HasSaved))
                MainCall(false);


            InputPara.WorkDoneInfo_Retu.ListChanged =  InputPara.WorkDoneInfo_Retu.ListChanged || (m_InputPara_Dt != null && m_InputPara_Dt.WorkDoneInfo_Retu.HasSaved);//Current Page AND/OR Return Page SaveChanged Will Be True

            // Cleared so a later appearance, such as one caused by returning from some other page,
            // does not reload again for the same save.
            m_InputPara_Dt = null;

            // Loading failed and left the state at 0. The page is popped only when it is already
            // on the stack. Otherwise the state stays 0 and the next appearance retries the load.
            if (m_FormState <= 0 && Navigation.NavigationStack.Contains(this))//Formstate Is Negative AND Current Page Is In The Page Stack (Current Page Was Displayed (Many Times)//First Time Current Page Is still Not Pushed)
                NavigateToBack();
        }

        protected override bool OnBackButtonPressed()
        {
            // Blocks further taps while the page is being popped.
            IsEnabled = false;
            return base.OnBackButtonPressed();
        }
        #endregion Page Event

        #region Main Functions
        /// <summary>
        /// Traces: entry 0 gives next state 1 and loads; a failed load drops it to 0. Entry 1 with
        /// FromCancel_1 false reloads and stays 1. Entry 1 with true gives 0, and the page pops.
        /// Returns true only when the list is shown.
        /// </summary>
        private bool MainCall(bool FromCancel_1)
        {
            int EntryFormState = m_FormState;

            //FORM STATE : 
            //LESS THAN ZERO = NEGATIVE = MOVE TO PREVIOUS FORM
            //0 = FORM INITIALISATION
            //1 = SHOW FORM

            int NextFormState= 0;

            //Initialise The State For Entry
            if (EntryFormState <= 0)
                NextFormState = 1;

            if (EntryFormState == 1)
                NextFormState = FromCancel_1 ? 0 : 1;

            if (NextFormState == 1)
                if (!MainCall_1())
                	NextFormState = 0;

            m_FormState = NextFormState;

            if (m_FormState <= 0)
            {
                // Pops only a page that was already shown; a failed first load is left to
                // OnAppearing.
                if (EntryFormState > 0)
                    if (Navigation.NavigationStack.Contains(this))
                        NavigateToBack();
            }

            return (m_FormState > 0);
        }
        #endregion Main Functions

        #region Events (All Specific Event Functions)

        private void btnGkChoiceCancel_Clicked(object sender, EventArgs e)
        {
            NavigateToBack();
        }

        private void lblGkChoiceAdd_Tapped(object sender, EventArgs e)
        {
            NavigateTo_entDcrExpDt(DataObj.DoOpenMode.Add, "");
        }

        private void lblGkChoiceEdit_Tapped(object sender, EventArgs e)
        {
            // lvGk is bound to a DataView, so each cell's BindingContext is the DataRowView of its
            // row.
            DataRowView dRowV = (sender as View).BindingContext as DataRowView;

            if (dRowV == null)
                return;

            string GuidS = NullTo.Str(dRowV["GUID"]);

            NavigateTo_entDcrExpDt(DataObj.DoOpenMode.Edit, GuidS);
        }

        private void lblGkChoiceDel_Tapped(object sender, EventArgs e)
        {
            DataRowView dRowV = (sender as View).BindingContext as DataRowView;

            if (dRowV == null)
                return;

            DeleteDCRExp(NullTo.Str(dRowV["GUID"]));
        }

        /// <summary>
        /// Builds a cell's text from its row. Line one is the expense type, then an optional
        /// transaction mode line. The last line joins doc number, date and amount with spaces.
        /// Example: DOCNO "A1", TRANSDATE equal to DateTime.MinValue and AMOUNT 12.5 give "Doc. No.
        /// : A1 Amount : 12.50". Amount is always shown.
        /// </summary>
        private void lblGkExpInfo_BindingContextChanged(object sender, EventArgs e)
        {
            try
            {
                Label lblG = sender as Label;

                if (lblG == null)
                    return;

                if (lblG.BindingContext == null)
                    return;

                DataRowView dRowV = lblG.BindingContext as DataRowView;

                if (dRowV == null)
                    return;

                string s = "Exp. Type : " + NullTo.Str(dRowV["EXPTYPE"]);

                string sTrans = NullTo.Str(dRowV["TRANSMODE"]).Trim();

                if (sTrans != "")
                    s = s + "\nMode Of Transaction : " + sTrans;

                // sTrans is reused to build the last line.
                sTrans = "";

                if (NullTo.Str(dRowV["DOCNO"]).Trim() != "")
                    sTrans = sTrans + (string.IsNullOrWhiteSpace(sTrans) ? "" : " ") + "Doc. No. : " + NullTo.Str(dRowV["DOCNO"]).Trim();

                if (NullTo.DateTime(dRowV["TRANSDATE"]) != DateTime.MinValue)
                    sTrans = sTrans + (string.IsNullOrWhiteSpace(sTrans) ? "" : " ") + "Date : " + NullTo.DateTime(dRowV["TRANSDATE"]).ToString("dd/MM/yy");

                sTrans = sTrans + (string.IsNullOrWhiteSpace(sTrans) ? "" : " ") + "Amount : " + NullTo.Dbl(dRowV["AMOUNT"]).ToString("0.00");

                s = s + "\n" + sTrans;

                lblG.Text = s;
            }
            catch
            {
                //Just Catch No Handling
            }
        }
        #endregion Events (All Specific Event Functions)

        #region Other Functions To Help Events

        /// <summary>
        /// Held across the push so OnAppearing can read HasSaved after the detail page returns;
        /// null when no detail page is pending.
        /// </summary>
        private entDcrExpDt.InputParaObj m_InputPara_Dt;
        
        private void NavigateTo_entDcrExpDt(DataObj.DoOpenMode openMode_1, string Guid_1)
        {
            try
            {
                entDcrExpDt eni_Dt = new entDcrExpDt();

                //Input Parameter//

                eni_Dt.InputPara.OpenMode = openMode_1;

                eni_Dt.InputPara.Guid = Guid_1;

                eni_Dt.InputPara.DcrGuid = InputPara.DcrGuid;

                eni_Dt.InputPara.DcrDate = InputPara.DcrDate;

                // Stored before the push, because OnAppearing runs when the detail page is popped
                // and needs this reference.
                m_InputPara_Dt = eni_Dt.InputPara;

                // PushAsync is not awaited. Disabling the page stops a second tap from pushing
                // another page, and OnAppearing enables it again on return.
                Navigation.PushAsync(eni_Dt);

                IsEnabled = false;
            }
            catch (Exception ex)
            {
                DisplayAlert("", ex.Message + "\nError Occurred While Trying To Navigate To Entry Page.", "Ok");
            }
        }

        /// <summary>
        /// Asks for confirmation first. On an error the message is shown and the list is left as it
        /// is. On success the caller is told the list changed, and MainCall with state 1 keeps the
        /// state at 1 and refills the list.
        /// </summary>
        private async void DeleteDCRExp(string DcrExpGuid_1)
        {
            if (!await DisplayAlert("", "Are You Sure To Delete This Expense ?", "Yes", "No"))
                return;

            ErrorInfo Err = DoDCRExp.Delete(DcrExpGuid_1);

            if (Err.GetErrorState != ErrorInfo.ErrorStateEnum.NoError)
            {
                DisplayAlert("", Err.GetErrorString, "Ok");
                return;
            }

            InputPara.WorkDoneInfo_Retu.ListChanged = true;

            MainCall(false);
        }

        private bool MainCall_1()
        {
            try
            {
                // m_FormState is still the entry state here, so the title is set only on the first
                // load, not on each refill.
                if (m_FormState <= 0)
                    lblGkTitle.Text = "Expense Entry As On " + InputPara.DcrDate.ToString("dd/MM/yy");

                if (!Fill_1())
                    return false;

                return true;
            }
            catch (Exception ex)
            {
                DisplayAlert("", ex.Message + "\nError Occurred In MianCall_1().", "Ok");
                return false;
            }
        }

        private void NavigateToBack()
        {
            try
            {
                // Pops only when this page is on the stack, so another page is never popped in its
                // place.
                if (!Navigation.NavigationStack.Contains(this))
                    return;

                Navigation.PopAsync();

                IsEnabled = false;
            }
            catch { }
        }
        #endregion Other Functions To Help Events

        #region Fill Functions

        private bool Fill_1()
        {
            try
            {
                if (!Fill_lvGk())
                    return false;

                return true;
            }
            catch (Exception ex)
            {
                DisplayAlert("", ex.Message + "\nError Occurred In Fill_1().", "Ok");
                return false;
            }
        }

        private bool Fill_lvGk()
        {
            try
            {
                // SQL CASE that turns each known expense type number into display text; any other
                // value shows as 'Other'.
                string sExpType = "CASE WHEN DE.EXPTYPE = " + ((int)DataObj.ExpenseTypeEnum.PhoneFax).ToString() + " THEN 'Phone' WHEN DE.EXPTYPE = " + ((int)DataObj.ExpenseTypeEnum.Postage).ToString() + " THEN 'Postage' WHEN DE.EXPTYPE = " + ((int)DataObj.ExpenseTypeEnum.Stationary).ToString() + " THEN 'Staionary' WHEN DE.EXPTYPE = " + ((int)DataObj.ExpenseTypeEnum.CustomerMeet).ToString() + " THEN 'Customer Meet' ELSE 'Other' END";

                string sSql = "SELECT DE.GUID, DE.TRANSMODE, DE.DOCNO, DE.TRANSDATE, DE.AMOUNT, " + sExpType + " AS EXPTYPE ";
                sSql = sSql + " FROM DCREXP DE ";
                // Single quotes in DcrGuid are doubled so the value stays inside the SQL string
                // literal; a null DcrGuid becomes an empty string.
                sSql = sSql + " WHERE DE.DCRGUID = '" + (InputPara.DcrGuid ?? "").Replace("'", "''") + "' Order By DE.DISPORD";

                string Errs;

                // GetDataTable returns false and fills Errs when the query fails; the alert then
                // shows that text.
                if(!RunTimeConfig.g_dAcc.GetDataTable(sSql, out m_dTblDcrExp, out Errs))
                {
                    DisplayAlert("", Errs + "\nError Occurred While Trying To Retrieve Expense Records.", "Ok");
                    return false;
                }

                // Binding DefaultView gives each cell a DataRowView, which the tap and label
                // handlers cast to read GUID and the other columns.
                lvGk.ItemsSource = m_dTblDcrExp.DefaultView;

                return true;
            }
            catch (Exception ex)
            {
                DisplayAlert("", ex.Message + "\nError Occurred In Fill_lvGk().", "Ok");
                return false;
            }
        }
        #endregion Fill Functions
    }
}
