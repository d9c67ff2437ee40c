/*
 * Lists local DCR records that are not yet submitted or have a non-zero UPDTFLG, with per-record
 * call, visit and pending counts. The rows go into a cached DataTable, and its DefaultView is
 * bound to lvGk. Tapping a row stores its GUID in m_Action_DcrGuid and opens a popup menu whose
 * choices depend on the row's submit and upload state. Those choices open child pages or run
 * delete, submit or upload. m_FormState drives the page lifecycle: OnAppearing reloads on first
 * show, or when a child page's returned info reports a change, and the page is popped whenever the
 * state is not positive. Each list cell stores its ViewCell in the row's VCELL column, so later
 * code can find its controls and force it to redraw.
 */
using Syncfusion.SfPopupLayout.XForms;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SynoRo.UI
{
  [XamlCompilation(XamlCompilationOptions.Compile)]
  public partial class entDCRGk : ContentPage
  {
    /// <summary>
    /// Used only to print the weekday abbreviation next to each row's date.
    /// </summary>
    private CultureInfo m_cInfo_India_English = CultureInfo.GetCultureInfo("en-IN");

    /// <summary>
    /// Zero or less means not loaded or load failed. MainCall sets it to 1 after a successful load,
    /// and the page is popped whenever it stays at zero or less.
    /// </summary>
    private int m_FormState;

    /// <summary>
    /// Created with its columns on the first Populate_dTblGk call, then only cleared and refilled,
    /// so the bound DefaultView keeps the same schema.
    /// </summary>
    DataTable m_dTblGk;

    /// <summary>
    /// First and last day of the current month, fixed when the table is first created. They are not
    /// recomputed on later reloads.
    /// </summary>
    DateTime m_sDate;
    DateTime m_eDate;

    /// <summary>
    /// Each one holds the InputPara of the child page last opened. OnAppearing reads its
    /// WorkDoneInfo_Retu on return to decide whether to reload.
    /// </summary>
    entDcrDt.InputParaObj m_InputPara_DCRDt;
    entDcrCallGk.InputParaObj m_InputPara_DCRCallGk;
    entDcrExpGk.InputParaObj m_InputPara_DCRExpGk;

    /// <summary>
    /// Non-null while an upload started here is in progress. The back button is blocked until
    /// uploadDialogBoxClosed clears it.
    /// </summary>
    DataSync.UploadData m_ulData;

    Xam.Plugin.PopupMenu m_ActionMenu;
    /// <summary>
    /// GUID of the row chosen from the list. The menu handler and SubmitDcr use it to find the row,
    /// and MainCall_1 uses it to scroll back after a reload.
    /// </summary>
    string m_Action_DcrGuid = "";

    public entDCRGk()
    {
      InitializeComponent();
    }

    protected override void OnAppearing()
    {
      base.OnAppearing();
      // Re-enables the page, which NavigateToBack and OnBackButtonPressed disable before leaving.
      this.IsEnabled = true;

      // Reloads on first show, or when the entry page saved, the calls page changed its list, or
      // the expense page changed its list.
      if (
          m_FormState <= 0
        ||
          (m_InputPara_DCRDt != null && m_InputPara_DCRDt.WorkDoneInfo_Retu.HasSaved)
        ||
          (m_InputPara_DCRCallGk != null && m_InputPara_DCRCallGk.WorkDoneInfo_Retu.CallListChanged)
        ||
          (m_InputPara_DCRExpGk != null && m_InputPara_DCRExpGk.WorkDoneInfo_Retu.ListChanged)
        )
      {
        this.MainCall(false);
      }

      // Cleared after being checked, so a later appearance does not reload again on the same stale
      // flags.
      m_InputPara_DCRDt = null;
      m_InputPara_DCRCallGk = null;
      m_InputPara_DCRExpGk = null;

      // Only reached with a non-positive state when the load above failed.
      if (m_FormState <= 0)
        this.NavigateToBack();
    }

    protected override bool OnBackButtonPressed()
    {
      // Returning true consumes the back press, so the page stays while an upload is running.
      if (this.m_ulData != null && m_ulData.UpLoadIsRunning)
        return true;

      this.IsEnabled = false;
      return base.OnBackButtonPressed();
    }


    /// <summary>
    /// Example: with state 0 or less, State becomes 1 and the list is loaded; if the load fails,
    /// the state drops to 0 and the page is popped. With state 1 and FromCancel_1 true, the state
    /// becomes 0 and the page leaves without loading. The method always returns true.
    /// </summary>
    bool MainCall(bool FromCancel_1)
    {
      int State = 0;
      if (this.m_FormState <= 0)
        State = 1;
      if (this.m_FormState == 1)
        State = (FromCancel_1 == true ? 0 : 1);


      if (State == 1 && MainCall_1() == false)
        State = 0;


      this.m_FormState = State;

      if (this.m_FormState <= 0)
        this.NavigateToBack();

      return true;
    }

    /// <summary>
    /// On failure it shows the error and reports false, so MainCall sets the state to 0. On success
    /// it scrolls to the last acted row and resets that GUID.
    /// </summary>
    bool MainCall_1()
    {
      try
      {
        string EStr;

        if (Fill_lvGk(out EStr) == false)
        {
          DisplayAlert("", EStr, "Ok");
          return false;
        }

        ScrollToDcrGuid(m_Action_DcrGuid);
        m_Action_DcrGuid = "";

        return true;
      }
      catch (Exception Ex)
      {
        base.DisplayAlert("", Ex.Message + " Error Occurred In MainCall_1().", "Ok");
        return false;
      }
    }

    bool Fill_lvGk(out string eStr_Retu)
    {
      eStr_Retu = "";

      try
      {
        if (Populate_dTblGk(out eStr_Retu) == false)
          return false;


        // Setting the source to null first makes the list view take the same DefaultView object as
        // a new source and rebuild its cells.
        lvGk.ItemsSource = null;
        this.lvGk.ItemsSource = this.m_dTblGk.DefaultView;

        return true;
      }
      catch (Exception Ex)
      {
        eStr_Retu = Ex.Message + " Error Occurred In Fill_lvGk().";
        return false;
      }
    }

    bool Populate_dTblGk(out string eStr_Retu)
    {
      eStr_Retu = "";

      try
      {
        string SqlCmd;

        DataTable dTbl1;
        DataTable dTbl2;
        string WatDtSql;

        // Example: if today is the 17th, AddDays(-16) gives the 1st of the month. Adding one month
        // and subtracting one day then gives the last day of this month.
        if (m_dTblGk == null)
        {
          m_sDate = DateTime.Now.Date;
          m_sDate = m_sDate.AddDays(-1 * (m_sDate.Day - 1));
          m_eDate = m_sDate.AddMonths(1).AddDays(-1);

          m_dTblGk = new DataTable();
          m_dTblGk.Columns.Add("ACDATE", typeof(DateTime));
          m_dTblGk.Columns.Add("DCRGUID", typeof(string));
          m_dTblGk.Columns.Add("SUBMITDATE", typeof(DateTime));
          m_dTblGk.Columns.Add("POSTRID", typeof(string));
          m_dTblGk.Columns.Add("SFMLINENO", typeof(int));
          m_dTblGk.Columns.Add("UPDTFLG", typeof(int));

          m_dTblGk.Columns.Add("WTCODE", typeof(string));
          m_dTblGk.Columns.Add("WORKATNAME", typeof(string));

          m_dTblGk.Columns.Add("CALLCOUNT", typeof(int));
          m_dTblGk.Columns.Add("VISITCOUNT", typeof(int));
          m_dTblGk.Columns.Add("NONVISITCOUNT", typeof(int));
          // Holds the ViewCell currently showing this row. viewCell_BindingContextChanged fills it
          // in.
          m_dTblGk.Columns.Add(new DataColumn("VCELL", typeof(object)));
        }

        // Removes the rows but keeps the columns. Any stored VCELL references go away with the
        // rows.
        m_dTblGk.Clear();

        // Builds an inline lookup table that maps each WorkAtEnum value to a short label. It is
        // joined into both queries below.
        WatDtSql = "SELECT " + (int)DataObj.WorkAtEnum.HQ + " AS WORKAT, 'HQ' AS WORKATNAME " +
                  " UNION SELECT " + (int)DataObj.WorkAtEnum.ES + " AS WORKAT, 'EX' AS WORKATNAME " +
                  " UNION SELECT " + (int)DataObj.WorkAtEnum.OS + " AS WORKAT, 'OS' AS WORKATNAME ";


        // Returns one row per DCR. Because of the LEFT JOIN, a DCR with no calls still appears
        // with counts 0, 0, 0. Example: three calls with VISITSTATUS 1, 1 and 0 give CALLCOUNT 3,
        // VISITCOUNT 2 and NONVISITCOUNT 1. Calls with any other status add only to CALLCOUNT.
        SqlCmd = "SELECT DCR.GUID AS DCRGUID, DCR.ACDATE, DCR.SUBMITDATE, DCR.POSTRID, DCR.SFMLINENO, DCR.UPDTFLG, WT.WTCODE, WAT.WORKATNAME, " +
                 "      COUNT(DC.GUID) AS CALLCOUNT, " +
                 "      SUM(CASE WHEN DC.VISITSTATUS = 1 THEN 1 ELSE 0 END) AS VISITCOUNT, " +
                 "      SUM(CASE WHEN DC.VISITSTATUS = 0 THEN 1 ELSE 0 END) AS NONVISITCOUNT " +
                 " FROM DCR " +
                 " LEFT JOIN WTMST WT ON (DCR.WTRID = WT.RID) " +
                 " LEFT JOIN (" + WatDtSql + ") WAT ON (DCR.WORKAT = WAT.WORKAT) " +
                 " LEFT JOIN DCRCALL DC ON (DCR.GUID = DC.DCRGUID) " +
                 " WHERE " +
                 " (DCR.SUBMITDATE Is Null OR DCR.UPDTFLG <> 0 ) " +
                 " Group By DCR.ACDATE, DCR.GUID, " +
                 " DCR.SUBMITDATE, DCR.POSTRID, DCR.SFMLINENO, DCR.UPDTFLG, WT.WTCODE, WAT.WORKATNAME ";

        if (RunTimeConfig.g_dAcc.GetDataTable(SqlCmd, out dTbl1, out eStr_Retu) == false)
          return false;



        // Counts MP rows per date, work type and work-at label within the month range. COUNT(*)
        // counts joined rows, so an MP with no MPCALL still counts as one.
        SqlCmd = "SELECT MP.ACDATE, WT.WTCODE, WAT.WORKATNAME, " +
                 "     COUNT(*) AS CALLCOUNT " +
                 " FROM MP " +
                 " LEFT JOIN WTMST WT ON (MP.WTRID = WT.RID) " +
                 " LEFT JOIN (" + WatDtSql + ") WAT ON (MP.WORKAT = WAT.WORKAT) " +
                 " LEFT JOIN MPCALL MPC ON (MP.GUID = MPC.MPGUID) " +
                 " WHERE (DATE(MP.ACDATE) >= DATE(" + m_sDate.ToString("yyyy-MM-dd") + ") AND DATE(MP.ACDATE) <= DATE(" + m_eDate.ToString("yyyy-MM-dd") + ")) " +
                 " Group By MP.ACDATE, WT.WTCODE, WAT.WORKATNAME ";


        if (RunTimeConfig.g_dAcc.GetDataTable(SqlCmd, out dTbl2, out eStr_Retu) == false)
          return false;





        // Only ACDATE is passed through NullTo. The other values are copied as read, so a database
        // null stays DBNull (SUBMITDATE is tested this way later). VCELL stays empty until a cell
        // binds to the row.
        foreach (DataRow drv in dTbl1.Rows)
        {
          DateTime AcDate = WelbeNia.NullTo.DateTime(drv["ACDATE"]);
          string DcrGuid = WelbeNia.NullTo.Str(drv["DCRGUID"]);

          var dr = m_dTblGk.Rows.Add();
          dr["ACDATE"] = AcDate;
          dr["DCRGUID"] = drv["DCRGUID"];
          dr["SUBMITDATE"] = drv["SUBMITDATE"];
          dr["POSTRID"] = drv["POSTRID"];
          dr["SFMLINENO"] = drv["SFMLINENO"];
          dr["UPDTFLG"] = drv["UPDTFLG"];

          dr["WTCODE"] = drv["WTCODE"];
          dr["WORKATNAME"] = drv["WORKATNAME"];


          dr["CALLCOUNT"] = drv["CALLCOUNT"];
          dr["VISITCOUNT"] = drv["VISITCOUNT"];
          dr["NONVISITCOUNT"] = drv["NONVISITCOUNT"];
        }

        return true;
      }
      catch(Exception Ex)
      {
        eStr_Retu = Ex.Message + " Error Occurred In Populate_dTblGk().";
        return false;
      }
    }

    /// <summary>
    /// Scrolls to the first row whose ACDATE exactly equals the argument, time of day included. Any
    /// exception is ignored.
    /// </summary>
    void ScrollToDate(DateTime AcDate_1)
    {
      try
      {
        foreach (DataRowView drv in m_dTblGk.DefaultView)
        {
          if (WelbeNia.NullTo.DateTime(drv["ACDATE"]) == AcDate_1)
          {
            lvGk.ScrollTo(drv, ScrollToPosition.Center, false);
            break;
          }
        }
      }
      catch
      {
      }
    }

    /// <summary>
    /// Scrolls to the first row with the given GUID. If nothing matches, it does nothing, and any
    /// exception is ignored.
    /// </summary>
    void ScrollToDcrGuid(string DcrGuid_1)
    {
      try
      {
        foreach (DataRowView drv in m_dTblGk.DefaultView)
        {
          if (WelbeNia.NullTo.Str(drv["DCRGUID"]) == DcrGuid_1)
          {
            lvGk.ScrollTo(drv, ScrollToPosition.Center, false);
            break;
          }
        }
      }
      catch
      {
      }
    }




    /// <summary>
    /// Edit mode first asks DoDCR.CanEditOrDelete and stops with a message if that fails. The
    /// page's InputPara is kept so OnAppearing can see HasSaved when this page shows again.
    /// </summary>
    private void NavigateToEntryPage(DataObj.DoOpenMode Choice_1, string DcrGuid_1, DateTime? DcrDate_1 = null)
    {
      try
      {
        if (Choice_1 == DataObj.DoOpenMode.Edit)
        {
          string EStr;

          if (DataObj.DoDCR.CanEditOrDelete(DcrGuid_1, RunTimeConfig.g_dAcc, out EStr) == false)
          {
            DisplayAlert("", EStr + " Can't Edit It.", "Ok");
            return;
          }
        }


        var p = new entDcrDt();
        p.InputPara.OpenMode = Choice_1;
        p.InputPara.DcrGuid = DcrGuid_1;

        if (DcrDate_1 != null)
          p.InputPara.DcrDate = WelbeNia.NullTo.DateTime(DcrDate_1);


        Navigation.PushAsync(p);

        this.m_InputPara_DCRDt = p.InputPara;
      }
      catch (Exception Ex)
      {
        base.DisplayAlert("", Ex.Message + " Error Occurred In NavigateToEntryPage().", "Ok");
      }
    }

    /// <summary>
    /// A successful delete calls MainCall(false). With the state at 1, that reloads the list, and a
    /// failed reload leaves the page.
    /// </summary>
    private async void DeleteDCR(string DcrGuid_1)
    {
      bool Ans = await DisplayAlert("", "Are You Sure To Delete DCR ?", "Yes", "No");
      if (Ans == false)
        return;

      DataObj.ErrorInfo Err = DataObj.DoDCR.Delete(DcrGuid_1);
      if (Err.GetErrorState != DataObj.ErrorInfo.ErrorStateEnum.NoError)
      {
        base.DisplayAlert("", Err.GetErrorString, "Ok");
        return;
      }



      MainCall(false);
    }


    /// <summary>
    /// The InputPara is stored before it is filled, so the fields are set on the object the child
    /// page holds. It is cleared on an exception so OnAppearing does not read a page that never
    /// opened.
    /// </summary>
    private void NavigateTo_entDcrCallGk(DataRow dvr_1)
    {
      try
      {
        var p = new entDcrCallGk();
        m_InputPara_DCRCallGk = p.InputPara;

        m_InputPara_DCRCallGk.DcrGuid = WelbeNia.NullTo.Str(dvr_1["DCRGUID"]);
        m_InputPara_DCRCallGk.DcrDate = WelbeNia.NullTo.DateTime(dvr_1["ACDATE"]);
        m_InputPara_DCRCallGk.SfmLineNo = WelbeNia.NullTo.Int32(dvr_1["SFMLINENO"]);
        m_InputPara_DCRCallGk.PostRid = WelbeNia.NullTo.Str(dvr_1["POSTRID"]);


        Navigation.PushAsync(p);
      }
      catch(Exception Ex)
      {
        m_InputPara_DCRCallGk = null;
        DisplayAlert("", Ex.Message + " Error Occurred In NvalidateTo_entDcrCallGk().", "Ok");
      }
    }

    private void NavigateTo_entDcrExpGk(DataRow dvr_1)
    {
      try
      {
        var p = new entDcrExpGk();
        p.InputPara.DcrGuid = WelbeNia.NullTo.Str(dvr_1["DCRGUID"]);
        p.InputPara.DcrDate = WelbeNia.NullTo.DateTime(dvr_1["ACDATE"]);

        this.m_InputPara_DCRExpGk = p.InputPara;

        Navigation.PushAsync(p);
      }
      catch (Exception Ex)
      {
        DisplayAlert("", Ex.Message + " Error Occurred In NavigateTo_entDcrExpGk().", "Ok");
      }
    }


    /// <summary>
    /// Uploads just this one DCR. It returns quietly for a null row or one already flagged
    /// UpLoaded, and it alerts when there is no network or the sync environment cannot be read.
    /// m_ulData is set before Upload so the back button is blocked, and uploadDialogBoxClosed
    /// receives the same InputPara.
    /// </summary>
    private void UploadDcr(DataRow drv_1)
    {
      try
      {
        if (drv_1 == null)
          return;

        if (WelbeNia.NullTo.Int32(drv_1["UPDTFLG"]) == (int)DataObj.UpdtFlgEnum.UpLoaded)
          return;


        if (DependencyService.Get<NetworkInfo.INetworkInfo>().NetworkIsConnected() == false)
        {
          DisplayAlert("", "Internet Connection Is Off.", "Ok");
          return;
        }


        string EStr;

        DataSync.DataSyncWorkEnvironment DSWEnv;
        if (DataSync.UtilDataSync.GetDataSyncWorkEnv(RunTimeConfig.g_dAcc, out DSWEnv, out EStr) == false)
        {
          DisplayAlert("", EStr, "Ok");
          return;
        }


        var DcrInfo = new DataSync.UploadData.DcrInfo();
        DcrInfo.Guid = WelbeNia.NullTo.Str(drv_1["DCRGUID"]);
        DcrInfo.AcDate = WelbeNia.NullTo.DateTime(drv_1["ACDATE"]);


        var UPara = new DataSync.UploadData.InputPara();
        UPara.UploadDcr = true;

        UPara.lstDcrInfo.Add(DcrInfo);


        var ulData = new DataSync.UploadData();
        this.m_ulData = ulData;

        ulData.DataSyncWEnv = DSWEnv;

        ulData.Upload(UPara, new DataSync.UploadData.DialogBoxClosedDelegate(this.uploadDialogBoxClosed));

        if (ulData.HasError == true)
          DisplayAlert("", ulData.ErrStr, "Ok");
      }
      catch(Exception Ex)
      {
        DisplayAlert("", Ex.Message + "\nError Occurred In GK.UploadOrder().", "Ok");
      }
    }

    /// <summary>
    /// Finds the uploaded row by the GUID of the first entry in lstDcrInfo and sets its UPDTFLG
    /// from IsUploaded. Exceptions are not caught here, but the finally block always clears
    /// m_ulData so the back button works again.
    /// </summary>
    private void uploadDialogBoxClosed(DataSync.UploadData.InputPara iPara_1)
    {
      try
      {
        var DcrInfo = iPara_1.lstDcrInfo[0];
        foreach (DataRow drv in m_dTblGk.Rows)
        {
          if (WelbeNia.NullTo.Str(drv["DCRGUID"]) == DcrInfo.Guid)
          {
            drv["UPDTFLG"] = (DcrInfo.UploadInfo_Retu.IsUploaded ? 3 : 1);

            // Setting BindingContext to null and back re-fires the cell's BindingContextChanged
            // handlers, so the row redraws with the new flag.
            var vc = drv["VCELL"] as ViewCell;
            var bs = vc.BindingContext as DataRowView;

            vc.BindingContext = null;
            vc.BindingContext = bs;

            break;
          }
        }
      }
      finally
      {
        m_ulData = null;
      }
    }

    /// <summary>
    /// Pops only if this page is still in the navigation stack, then disables it to block taps
    /// while it leaves. Errors are ignored.
    /// </summary>
    private void NavigateToBack()
    {
      try
      {
        if (WelbeNia.UtilNavigation.PageExistInNavigationStack(this) == false)
          return;

        this.Navigation.PopAsync();
        this.IsEnabled = false;
      }
      catch
      {
      }
    }







    /// <summary>
    /// Builds a single summary line from the three count columns. It returns early while the label
    /// has no row bound.
    /// </summary>
    private void lblCallCount_BindingContextChanged(object sender, EventArgs e)
    {
      try
      {
        var lbl = sender as Label;

        var bs = lbl.BindingContext as DataRowView;
        if (bs == null)
          return;


        lbl.Text = "Total : " + WelbeNia.NullTo.Str(bs["CALLCOUNT"]) +
                   ", Visited : " + WelbeNia.NullTo.Str(bs["VISITCOUNT"]) +
                   ", Pending : " + WelbeNia.NullTo.Str(bs["NONVISITCOUNT"]);
      }
      catch
      {
      }
    }

    /// <summary>
    /// Writes the work type code and work-at label, separated by a comma.
    /// </summary>
    private void lblWorking_BindingContextChanged(object sender, EventArgs e)
    {
      try
      {
        var lbl = sender as Label;

        var bs = lbl.BindingContext as DataRowView;
        if (bs == null)
          return;

        lbl.Text = WelbeNia.NullTo.Str(bs["WTCODE"]) + ", " +
                      WelbeNia.NullTo.Str(bs["WORKATNAME"]);
      }
      catch
      {
      }
    }


    /// <summary>
    /// Fires each time a cell is bound to a row, including the forced rebind after an upload. It
    /// records the cell in VCELL, fills the labels and colours the frame: one colour for dates
    /// before today, pink for dates after, and another for today. An ACDATE on today with a time of
    /// day falls into the after-today branch.
    /// </summary>
    private void viewCell_BindingContextChanged(object sender, EventArgs e)
    {
      try
      {
        ViewCell vc = sender as ViewCell;
        DataRowView drv = vc.BindingContext as DataRowView;

        if (drv == null)
          return;


        drv["VCELL"] = vc;

        DateTime AcDate = WelbeNia.NullTo.DateTime(drv["ACDATE"]);
        DateTime TDate = DateTime.Now.Date;

        Frame fra = vc.FindByName("fraGkMain") as Frame;

        if (AcDate < TDate)
          fra.BackgroundColor = Color.FromHex("D9F3A0");
        else if (AcDate > TDate)
          fra.BackgroundColor = Color.LightPink;
        else
          fra.BackgroundColor = Color.FromHex("CDFED5");


        (vc.FindByName("lblGkAcDate") as Label).Text = AcDate.ToString("dd/MM/yyyy") + " (" + AcDate.ToString("ddd", this.m_cInfo_India_English) + ")";
        (vc.FindByName("lblGkWorking") as Label).Text = "( " + WelbeNia.NullTo.Str(drv["WTCODE"]) + ", " +
                                                      WelbeNia.NullTo.Str(drv["WORKATNAME"]) + " )";
        (vc.FindByName("lblGkTotCalls") as Label).Text = WelbeNia.NullTo.Str(drv["CALLCOUNT"]);
        (vc.FindByName("lblGkCallsVisited") as Label).Text = WelbeNia.NullTo.Str(drv["VISITCOUNT"]);
        (vc.FindByName("lblGkCallsPending") as Label).Text = WelbeNia.NullTo.Str(drv["NONVISITCOUNT"]);
      }
      catch
      {
      }
    }

    /// <summary>
    /// A submitted DCR hides Submit, Edit, Calls and the second button row, and Upload is hidden
    /// once the row is flagged UpLoaded. The remark label is only ever hidden here, when SFMLINENO
    /// is zero or less, and never made visible again.
    /// </summary>
    private void SetGkButtons(DataRowView drv_1)
    {
      try
      {
        bool SubmitDone = (drv_1["SUBMITDATE"] == DBNull.Value ? false : true);

        var vc = drv_1["VCELL"] as ViewCell;
        (vc.FindByName("lblGkUpLoad") as View).IsVisible = (WelbeNia.NullTo.Int32(drv_1["UPDTFLG"]) == (int)DataObj.UpdtFlgEnum.UpLoaded ? false : true);
        (vc.FindByName("lblGkSubmit") as View).IsVisible = (SubmitDone == true ? false : true);
        (vc.FindByName("lblGkEdit") as View).IsVisible = (SubmitDone == true ? false : true);
        (vc.FindByName("lblGkDcrCalls") as View).IsVisible = (SubmitDone == true ? false : true);

        var sl = vc.FindByName("slGkButton2") as View;
        sl.IsVisible = (SubmitDone == true ? false : true);

        if (sl.IsVisible == true)
        {
          if (WelbeNia.NullTo.Int32(drv_1["SFMLINENO"]) <= 0)
            (vc.FindByName("lblGkDcrJwRemark") as View).IsVisible = false;
        }
      }
      catch
      {
      }
    }

    /// <summary>
    /// Returns the first row with an exactly equal ACDATE, or null if there is none.
    /// </summary>
    private DataRow Get_dRowGk_By_AcDate(DateTime AcDate_1)
    {
      DataRow drRetu_1 = null;

      foreach (DataRow drx in this.m_dTblGk.Rows)
      {
        if (WelbeNia.NullTo.DateTime(drx["ACDATE"]) == AcDate_1)
        {
          drRetu_1 = drx;
          break;
        }
      }

      return drRetu_1;
    }

    /// <summary>
    /// Returns the first row with the given DCRGUID, or null if there is none.
    /// </summary>
    private DataRow Get_dRowGk_By_DcrGuid(string DcrGuid_1)
    {
      DataRow drRetu_1 = null;

      foreach (DataRow drx in this.m_dTblGk.Rows)
      {
        if (WelbeNia.NullTo.Str(drx["DCRGUID"]) == DcrGuid_1)
        {
          drRetu_1 = drx;
          break;
        }
      }

      return drRetu_1;
    }


    /// <summary>
    /// Acts on the row named by m_Action_DcrGuid. It asks for confirmation, checks the minimum call
    /// rule, then submits. Errors from the checks are shown; any exception is swallowed.
    /// </summary>
    private async void SubmitDcr()
    {
      try
      {
        bool Ans = await DisplayAlert("", "Are You Sure To Submit DCR ?\nAfter Submission You Can't Edit It.", "Yes", "No");
        if (Ans == false)
          return;


        var drv = this.Get_dRowGk_By_DcrGuid(this.m_Action_DcrGuid);


        string EStr;
        if (CheckMinCall(this.m_Action_DcrGuid, out EStr) == false)
        {
          this.DisplayAlert("", EStr, "Ok");
          return;
        }


        DateTime? DcrSubDt;

        var DrObj = new DataObj.DoDCRSubmit();

        var Err = DrObj.SubmitIt(WelbeNia.NullTo.Str(drv["DCRGUID"]), out DcrSubDt);

        if (Err.GetErrorState != DataObj.ErrorInfo.ErrorStateEnum.NoError)
        {
          this.DisplayAlert("", Err.GetErrorString, "Ok");
          return;
        }

        // Updates the row in place rather than reloading, so the list keeps its position. The
        // Updated flag differs from UpLoaded, so UploadDcr below will not skip the row.
        drv["SUBMITDATE"] = DcrSubDt;
        drv["UPDTFLG"] = (int)DataObj.UpdtFlgEnum.Updated;

        // Checking here avoids the no-connection alert inside UploadDcr. Without a connection, a
        // successful submit finishes silently and the DCR stays unuploaded.
        if (DependencyService.Get<NetworkInfo.INetworkInfo>().NetworkIsConnected() == true)
          UploadDcr(drv);
      }
      catch
      {
      }
    }

    /// <summary>
    /// Counts only calls with VISITSTATUS 1 and a non-blank DRRID. The GUID has its quotes doubled
    /// before it goes into the SQL. Passes when no row comes back (for example, no matching WTMST)
    /// or when REQMINCALLCHECK is 0. Example: NOOFMINCALL 5 with 3 counted calls fails, because 5
    /// &gt; 3.
    /// </summary>
    private bool CheckMinCall(string DcrGuid_1, out string eStr_Retu)
    {
      eStr_Retu = "";

      try
      {
        var Sql = "SELECT WTMST.REQMINCALLCHECK, WTMST.NOOFMINCALL, " +
                  "       SUM(CASE WHEN DC.VISITSTATUS = 1 AND IFNULL(DC.DRRID,' ') <> ' ' THEN 1 ELSE 0 END) AS CALLCOUNT " +
                  " FROM DCR " +
                  " INNER JOIN WTMST ON (DCR.WTRID = WTMST.RID) " +
                  " LEFT JOIN DCRCALL DC ON (DCR.GUID = DC.DCRGUID) " +
                  " WHERE DCR.GUID = '" + (DcrGuid_1 ?? "").Replace("'", "''") + "' " +
                  " Group By WTMST.REQMINCALLCHECK, WTMST.NOOFMINCALL";

        DataTable dTbl;
        if (RunTimeConfig.g_dAcc.GetDataTable(Sql, out dTbl, out eStr_Retu) == false)
        {
          eStr_Retu += "\nError Occurred While Trying To Check Minimun Call.";
          return false;
        }

        if (dTbl.Rows.Count <= 0)
          return true;

        var dr = dTbl.Rows[0];

        if (WelbeNia.NullTo.Dbl(dr["REQMINCALLCHECK"]) == 0)
          return true;

        if (WelbeNia.NullTo.Int32(dr["NOOFMINCALL"]) > WelbeNia.NullTo.Int32(dr["CALLCOUNT"]))
        {
          eStr_Retu = "No. Of Visted Dr. Calls Must Be Greater Than Or Equal To " + WelbeNia.NullTo.Str(dr["NOOFMINCALL"]);
          return false;
        }


        return true;
      }
      catch(Exception Ex)
      {
        eStr_Retu = Ex.Message + "\nError Occurred In CheckMinCall().";
        return false;
      }
    }


    /// <summary>
    /// These strings are both the popup text and the keys that ActionMenu_ItemSelected compares
    /// against. Changing one changes both the display and the dispatch.
    /// </summary>
    private class ActionMenuItems
    {
      public static readonly string Add = "Add";
      public static readonly string Edit = "Edit";
      public static readonly string Calls = "Calls";
      public static readonly string Submit = "Submit...";
      public static readonly string Upload = "Upload";
      public static readonly string ExpenseEntry = "Expense Entry";


      public static readonly string Del = "Delete...";
    }

    /// <summary>
    /// Example: an unsubmitted, not uploaded DCR gets Calls, Edit, Upload, Expense Entry, Submit
    /// and Delete in that order. A submitted and uploaded one gets only Delete. A row with a blank
    /// GUID gets nothing, and an exception returns whatever was added so far.
    /// </summary>
    private List<string> GetActionMenuItems(DataRowView drv_1)
    {
      var MenuItems = new List<string>();

      bool SubmitDone = false;

      try
      {
        SubmitDone = (drv_1["SUBMITDATE"] == DBNull.Value ? false : true);
        bool DcrCreated = !String.IsNullOrWhiteSpace(WelbeNia.NullTo.Str(drv_1["DCRGUID"]));


        if (DcrCreated == true && SubmitDone == false)
          MenuItems.Add(ActionMenuItems.Calls);

        if (DcrCreated == true && SubmitDone == false)
          MenuItems.Add(ActionMenuItems.Edit);

        if (DcrCreated == true && WelbeNia.NullTo.Int32(drv_1["UPDTFLG"]) != (int)DataObj.UpdtFlgEnum.UpLoaded)
          MenuItems.Add(ActionMenuItems.Upload);

        if (DcrCreated == true && SubmitDone == false)
          MenuItems.Add(ActionMenuItems.ExpenseEntry);


        if (DcrCreated == true && SubmitDone == false)
          MenuItems.Add(ActionMenuItems.Submit);



        if (DcrCreated == true)
          MenuItems.Add(ActionMenuItems.Del);
      }
      catch
      {
      }

      return MenuItems;
    }


    /// <summary>
    /// Opens the entry page in Add mode with no GUID and today's date.
    /// </summary>
    private void lblGkAdd_Tapped(object sender, EventArgs e)
    {
      this.NavigateToEntryPage(DataObj.DoOpenMode.Add, "", DateTime.Now.Date);
    }

    /// <summary>
    /// Looks up the row again by GUID, because the menu passes back only the chosen text. Text that
    /// matches no item does nothing.
    /// </summary>
    private void ActionMenu_ItemSelected(string Item_1)
    {
      DataRow dr = Get_dRowGk_By_DcrGuid(this.m_Action_DcrGuid);
      if (dr == null)
      {
        DisplayAlert("", "Can't Find Record From Action Date.", "Ok");
        return;
      }


      if (Item_1 == ActionMenuItems.Edit)
      {
        NavigateToEntryPage(DataObj.DoOpenMode.Edit, WelbeNia.NullTo.Str(dr["DCRGUID"]));
      }
      else if (Item_1 == ActionMenuItems.Calls)
      {
        NavigateTo_entDcrCallGk(dr);
      }
      else if (Item_1 == ActionMenuItems.Upload)
      {
        UploadDcr(dr);
      }
      else if (Item_1 == ActionMenuItems.Submit)
      {
        SubmitDcr();
      }
      else if (Item_1 == ActionMenuItems.ExpenseEntry)
      {
        NavigateTo_entDcrExpGk(dr);
      }
      else if (Item_1 == ActionMenuItems.Del)
      {
        DeleteDCR(WelbeNia.NullTo.Str(dr["DCRGUID"]));
      }
    }

    /// <summary>
    /// An empty menu shows nothing. Otherwise the popup is anchored to the row's lblGkWorking,
    /// found through the ViewCell stored in VCELL.
    /// </summary>
    private void lvGk_ItemTapped(object sender, ItemTappedEventArgs e)
    {
      var drv = e.Item as DataRowView;
      if (drv == null)
        return;

      var mMenuItems = this.GetActionMenuItems(drv);
      if (mMenuItems.Count <= 0)
        return;


      View mSt = (drv["VCELL"] as ViewCell).FindByName("lblGkWorking") as View;


      // Must be set before the popup opens, because the selection handler reads it rather than
      // taking the row as an argument.
      m_Action_DcrGuid = WelbeNia.NullTo.Str(drv["DCRGUID"]);

      // The previous menu's handler is removed before a new menu is made for each tap.
      if (this.m_ActionMenu != null)
        this.m_ActionMenu.OnItemSelected -= new Xam.Plugin.PopupMenu.ItemSelectedDelegate(ActionMenu_ItemSelected);

      this.m_ActionMenu = new Xam.Plugin.PopupMenu();
      this.m_ActionMenu.OnItemSelected += new Xam.Plugin.PopupMenu.ItemSelectedDelegate(ActionMenu_ItemSelected);
      this.m_ActionMenu.ItemsSource = mMenuItems;

      this.m_ActionMenu.ShowPopup(mSt);
    }
  }
}
