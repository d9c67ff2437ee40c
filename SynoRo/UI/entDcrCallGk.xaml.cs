/*
 * Shows the calls stored for one DCR record, each with its joint-work names and item names, and
 * lets the user add doctor or chemist calls, edit or delete a call, or download joint-working
 * calls for the DCR date. OnAppearing calls MainCall, which calls MainCall_1, which calls
 * Fill_lvGkDcrCall. Fill_lvGkDcrCall runs two queries, merges the item names into each call row
 * and binds the result to the list. The cell handlers then format each row. m_FormState records
 * whether the list has loaded; if the first load fails, the page pops itself. When a detail page
 * is opened, its InputPara is kept so that OnAppearing can reload the list after a save.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using WelbeNia;
using SynoRo.DataSync;

namespace SynoRo.UI
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class entDcrCallGk : ContentPage
	{
		/// <summary>
		/// The caller fills this before pushing the page. CallListChanged is set after a delete or
		/// a saved detail page, so the caller can read it once this page closes.
		/// </summary>
		public readonly InputParaObj InputPara;

		/// <summary>
		/// InputPara of the detail page opened last. OnAppearing checks its HasSaved flag and then
		/// clears the reference, so one save triggers only one reload.
		/// </summary>
		private InputParaObjDt m_InputParaObj_CallDt;
		private int m_FormState;  // <= 0 -- On Loading , 1 -- loaded.
		/// <summary>
		/// Set by the tap handlers just before NavigateTo_entDcrCallDtDr. It chooses between the
		/// chemist and the doctor detail page.
		/// </summary>
		private int m_CallType;
		/// <summary>
		/// Non-null only while a download started by DownLoadJwCalls is pending. A null value lets
		/// m_dlMst_Closed ignore late callbacks.
		/// </summary>
		private DownLoadMasters m_dlMst = null;

		public entDcrCallGk()
		{
			InitializeComponent();
			InputPara = new InputParaObj();
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();
			IsEnabled = true;

			// Reloads on first appearance or after a detail page saved. Returning without a save
			// keeps the current list as it is.
			if (m_FormState <= 0 || (m_InputParaObj_CallDt != null && m_InputParaObj_CallDt.WorkDoneInfo_Retu.HasSaved))
			{
				if (m_InputParaObj_CallDt != null && m_InputParaObj_CallDt.WorkDoneInfo_Retu.HasSaved)
				{
					InputPara.WorkDoneInfo_Retu.CallListChanged = true;
				}
				MainCall(false);
			}
			m_InputParaObj_CallDt = null;

			// State still 0 means the load failed, so the page removes itself instead of showing
			// an empty list.
			if (m_FormState <= 0 && this.Navigation.NavigationStack.Contains(this))
			{
				NavigateToBack();
			}
		}

		protected override bool OnBackButtonPressed()
		{
			// Returning true consumes the back press, so the page cannot close while a download
			// runs.
			if ((m_dlMst != null) && (m_dlMst.DownLoadIsRunning))
			{ return true; }

			IsEnabled = false;
			return base.OnBackButtonPressed();
		}

		/// <summary>
		/// State moves from 0 to 1 on a successful load and stays 0 if the load fails. It stays at
		/// 1 on a reload. It drops to 0 when FromCancel_1 is true or a reload fails. Example:
		/// prvState 1, FromCancel_1 false, fill fails, so currState becomes 0 and the page
		/// navigates back.
		/// </summary>
		private bool MainCall(bool FromCancel_1)
		{
			int prvState = 0;
			int currState = 0;

			prvState = m_FormState;

			if (prvState <= 0)
			{ currState = 1; };

			if (prvState == 1)
			{ currState = FromCancel_1 ? 0 : 1; };

			if (currState == 1)
			{ if (!this.MainCall_1()) { currState = 0; } }

			m_FormState = currState;

			if (m_FormState <= 0 && prvState > 0)  // From 1 to 0, NavigateToBack.
			{ NavigateToBack(); }

			return (m_FormState > 0);
		}

		private bool MainCall_1()
		{
			try
			{
				// m_FormState is updated only after this returns, so the title is set on the first
				// load only.
				if (m_FormState <= 0)
				{
					lblGkTitle.Text = "Call(s) On " + InputPara.DcrDate.ToString("dd/MM/yy");
				}

				if (!Fill_lvGkDcrCall()) { return false; }

				return true;
			}
			catch (Exception ex)
			{ DisplayAlert("", ex.Message + " Error Occurred In MainCall_1().", "Ok"); return false; }
		}

		private bool Fill_lvGkDcrCall()
		{
			try
			{
				System.Data.DataTable dt;
				System.Data.DataTable dt_Itm;

				// Doubling single quotes lets the GUID sit inside an SQL string literal. A null
				// GUID becomes an empty string.
				string dcrGuidSql = (InputPara.DcrGuid ?? "").Replace("'", "''");

				// Returns one row per call in DISPORD order. LEFT JOINs keep a call even when its
				// doctor, chemist or post is missing. DRCHEMNAME takes the chemist name when
				// CALLTYPE is 1, otherwise the doctor name. CALLIN 1 gives 'EVE.', any other value
				// gives 'MOR.'.
				string cmdText =
					"SELECT DC.GUID, DC.VISITSTATUS, DC.CALLTYPE," +
					 "        PM1.POSTNAME AS POSTNAME1, PM1.EMPNAME AS EMPNAME1, PM2.POSTNAME AS POSTNAME2, PM2.EMPNAME AS EMPNAME2," +
					 "        PM3.POSTNAME AS POSTNAME3, PM3.EMPNAME AS EMPNAME3, PM4.POSTNAME AS POSTNAME4, PM4.EMPNAME AS EMPNAME4," +
					 "        CASE WHEN DC.CALLTYPE=1 THEN CM.CHEMNAME ELSE DM.DRNAME END AS DRCHEMNAME," +
					 "        CASE WHEN DC.CALLIN = 1 THEN 'EVE.' ELSE 'MOR.' END AS CALLINNAME" +
					 "  FROM DCRCALL DC" +
					 "  LEFT JOIN DRMST DM ON (DC.DRRID = DM.RID)" +
					 "  LEFT JOIN CHEMMST CM ON (DC.CHEMRID = CM.RID)" +
					 "  LEFT JOIN POSTMST PM1 ON (DC.POSTRIDJW1 = PM1.RID)" +
					 "  LEFT JOIN POSTMST PM2 ON (DC.POSTRIDJW2 = PM2.RID)" +
					 "  LEFT JOIN POSTMST PM3 ON (DC.POSTRIDJW3 = PM3.RID)" +
					 "  LEFT JOIN POSTMST PM4 ON (DC.POSTRIDJW4 = PM4.RID)" +
					 "  WHERE DC.DCRGUID = '" + dcrGuidSql + "' Order By DC.DISPORD";
				string errMsg;
				if (!RunTimeConfig.g_dAcc.GetDataTable(cmdText, out dt, out errMsg))
				{ DisplayAlert("", errMsg + " Error Occurred While Trying To Retrieve DCR Call Records.", "Ok"); return false; }

				// Ordering by DCRCALLGUID keeps each call's items next to each other, which the
				// merge loop below depends on. INNER JOINs drop items that have no IMST match.
				cmdText =
					"SELECT DCI.DCRCALLGUID, IMST.INAME" +
					 "  FROM DCRCALL DC" +
					 "  INNER JOIN DCRCALLITEM DCI ON (DC.GUID = DCI.DCRCALLGUID)" +
					 "  INNER JOIN IMST ON (DCI.IRID = IMST.RID)" +
					 "  WHERE DC.DCRGUID = '" + dcrGuidSql + "' Order By DCI.DCRCALLGUID, DCI.DISPORD ";
				if (!RunTimeConfig.g_dAcc.GetDataTable(cmdText, out dt_Itm, out errMsg))
				{
					DisplayAlert("", errMsg + "\nError Occurred While Trying To Retrieve DCR Call Input Item Records.", "Ok");
					return false;
				}

				// These two columns are added after loading and filled per row below. Set_JWInfo
				// and Set_GiftInfo read them.
				dt.Columns.Add("JWINFO", typeof(string));
				dt.Columns.Add("GIFTINFO", typeof(string));

				string strDcrCallGuid;
				System.Text.StringBuilder sb = new System.Text.StringBuilder();
				foreach (System.Data.DataRow dr in dt.Rows)
				{
					strDcrCallGuid = NullTo.Str(dr["GUID"]);
					sb.Clear();
					// A joint-work slot adds text only when its post name is not blank. The
					// employee name is used first, and the post name when the employee name is
					// blank. Example: POSTNAME1 "A" with a blank EMPNAME1, then POSTNAME2 "B" with
					// EMPNAME2 "X", gives "A, X".
					if (NullTo.Str(dr["POSTNAME1"]).Trim() != "")
					{ sb.Append((sb.Length > 0 ? ", " : "") + (string.IsNullOrWhiteSpace(NullTo.Str(dr["EMPNAME1"])) ? NullTo.Str(dr["POSTNAME1"]) : NullTo.Str(dr["EMPNAME1"]))); }
					if (NullTo.Str(dr["POSTNAME2"]).Trim() != "")
					{ sb.Append((sb.Length > 0 ? ", " : "") + (string.IsNullOrWhiteSpace(NullTo.Str(dr["EMPNAME2"])) ? NullTo.Str(dr["POSTNAME2"]) : NullTo.Str(dr["EMPNAME2"]))); }
					if (NullTo.Str(dr["POSTNAME3"]).Trim() != "")
					{ sb.Append((sb.Length > 0 ? ", " : "") + (string.IsNullOrWhiteSpace(NullTo.Str(dr["EMPNAME3"])) ? NullTo.Str(dr["POSTNAME3"]) : NullTo.Str(dr["EMPNAME3"]))); }
					if (NullTo.Str(dr["POSTNAME4"]).Trim() != "")
					{ sb.Append((sb.Length > 0 ? ", " : "") + (string.IsNullOrWhiteSpace(NullTo.Str(dr["EMPNAME4"])) ? NullTo.Str(dr["POSTNAME4"]) : NullTo.Str(dr["EMPNAME4"]))); }

					dr["JWINFO"] = sb.ToString();

					sb.Clear();
					// Item rows are grouped by call GUID, so the first non-matching row after a
					// match ends the scan. Example: item rows G, G, H for call G give "n1, n2",
					// and the loop stops at H. A call with no items scans the whole table.
					foreach (System.Data.DataRow drItm in dt_Itm.Rows)
					{
						if (NullTo.Str(drItm["DCRCALLGUID"]) == strDcrCallGuid)
						{ sb.Append((sb.Length > 0 ? ", " : "") + NullTo.Str(drItm["INAME"])); }
						else if (sb.Length > 0) { break; }
					}

					dr["GIFTINFO"] = sb.ToString();
				}

				// DefaultView supplies DataRowView items, which the cell and tap handlers cast
				// BindingContext to.
				lvGkDcrCall.ItemsSource = dt.DefaultView;

				return true;
			}
			catch (Exception ex)
			{ DisplayAlert("", ex.Message + " Error Occurred In Fill_lvGkDcrCall().", "Ok"); return false; }
		}

		private void NavigateTo_entDcrCallDtDr(DataObj.DoOpenMode OpenMode_1, string DcrCallGuid_1)
		{
			try
			{
				entDcrCallDtDr FrmDCrCallD;
				entDcrCallDtChem FrmDCrCallChemD;

				Page PageDCrCall;
				// Both branches copy the same fields. The detail page's InputPara is kept so
				// OnAppearing can read its HasSaved flag later.
				if (m_CallType == (int)DataObj.CallTypeEnum.Chemist)
				{
					FrmDCrCallChemD = new entDcrCallDtChem();
					FrmDCrCallChemD.InputPara.OpenMode = OpenMode_1;
					FrmDCrCallChemD.InputPara.DcrGuid = InputPara.DcrGuid;
					FrmDCrCallChemD.InputPara.DcrDate = InputPara.DcrDate;
					FrmDCrCallChemD.InputPara.DcrCallGuid = DcrCallGuid_1;
					FrmDCrCallChemD.InputPara.SfmLineNo = InputPara.SfmLineNo;
					FrmDCrCallChemD.InputPara.PostRid = InputPara.PostRid;
					m_InputParaObj_CallDt = FrmDCrCallChemD.InputPara;
					PageDCrCall = FrmDCrCallChemD;
				}
				else
				{
					FrmDCrCallD = new entDcrCallDtDr();
					FrmDCrCallD.InputPara.OpenMode = OpenMode_1;
					FrmDCrCallD.InputPara.DcrGuid = InputPara.DcrGuid;
					FrmDCrCallD.InputPara.DcrDate = InputPara.DcrDate;
					FrmDCrCallD.InputPara.DcrCallGuid = DcrCallGuid_1;
					FrmDCrCallD.InputPara.SfmLineNo = InputPara.SfmLineNo;
					FrmDCrCallD.InputPara.PostRid = InputPara.PostRid;
					m_InputParaObj_CallDt = FrmDCrCallD.InputPara;
					PageDCrCall = FrmDCrCallD;
				}

				// PushAsync is not awaited. Disabling the page at once blocks further taps until
				// OnAppearing enables it again.
				this.Navigation.PushAsync(PageDCrCall);

				IsEnabled = false;
			}
			catch (Exception ex)
			{ DisplayAlert("", ex.Message + " Error Occurred In NavigateTo_entDcrCallDtDr().", "Ok"); }
		}

		private async void DeleteDCRCall(string DcrCallGuid_1)
		{
			// Nothing is deleted unless the user answers Yes.
			if (!await DisplayAlert("", "Are You Sure To Delete This Call ?", "Yes", "No")) { return; }


			var ei = DataObj.DoDCRCall.Delete(DcrCallGuid_1);
			if (ei.GetErrorState != DataObj.ErrorInfo.ErrorStateEnum.NoError)
			{ DisplayAlert("", ei.GetErrorString, "Ok"); return; }

			// Set before the reload, so the caller sees the change even if the reload fails.
			InputPara.WorkDoneInfo_Retu.CallListChanged = true;

			MainCall(false);
		}

		/// <summary>
		/// Builds the sync environment and asks DownLoadMasters for JointWorkingCalls on this DCR
		/// date, with m_dlMst_Closed as the dialog-closed callback.
		/// </summary>
		private void DownLoadJwCalls()
		{
			try
			{
				DataSyncWorkEnvironment dataSyncWEnv;
				string errStr;
				if (!UtilDataSync.GetDataSyncWorkEnv(RunTimeConfig.g_dAcc, out dataSyncWEnv, out errStr))
				{
					DisplayAlert("", errStr + "\nError Occurred While Trying To Create Data Download Work Environment.", "Ok"); return;
				}

				this.m_dlMst = new DownLoadMasters();
				this.m_dlMst.DataSyncWEnv = dataSyncWEnv;

				m_dlMst.JWCallInputPara = new DownLoadJWCalls.InputPara();
				m_dlMst.JWCallInputPara.logininfo = dataSyncWEnv.LogInInfo;
				m_dlMst.JWCallInputPara.dcrdate = UtilDataSync.Date2JSonDate(InputPara.DcrDate);

				List<DownLoadMasters.DownLoadMastersEnum> lstDownLoadMastersEnum = new List<DownLoadMasters.DownLoadMastersEnum>();
				lstDownLoadMastersEnum.Add(DownLoadMasters.DownLoadMastersEnum.JointWorkingCalls);

				m_dlMst.DownLoad(lstDownLoadMastersEnum, new DownLoadMasters.DialogBoxClosedDelegate(m_dlMst_Closed));
				// An error reported straight away clears m_dlMst, so the back button is no longer
				// blocked.
				if (m_dlMst.HasError) { DisplayAlert("", m_dlMst.ErrStr, "Ok"); m_dlMst = null; }
			}
			catch (Exception ex)
			{ DisplayAlert("", ex.Message + " Error Occurred In DownLoadJwCalls().", "Ok"); }
		}

		/// <summary>
		/// Runs when the download dialog closes. It clears m_dlMst and reloads the list so
		/// downloaded calls appear.
		/// </summary>
		private void m_dlMst_Closed()
		{
			if (this.m_dlMst == null) { return; }

			m_dlMst = null;
			this.MainCall(false);
		}

		private void NavigateToBack()
		{
			try
			{
				// Skips the pop when the page is no longer on the stack. Any exception is
				// swallowed.
				if (!this.Navigation.NavigationStack.Contains(this)) { return; }
				this.Navigation.PopAsync();
				IsEnabled = false;
			}
			catch { }
		}

		/// <summary>
		/// A cell's BindingContext can be something other than a row, and such cells are left
		/// untouched.
		/// </summary>
		private void viewCell_BindingContextChanged(object sender, EventArgs e)
		{
			try
			{
				ViewCell vc = sender as ViewCell;
				var drv = vc.BindingContext as System.Data.DataRowView;
				if (drv == null) { return; }

				Set_lblGkCall(vc.FindByName<Label>("lblGkCall"), drv);
				Set_JWInfo(vc.FindByName<StackLayout>("slGkJWInfo"), drv);
				Set_GiftInfo(vc.FindByName<StackLayout>("slGkGiftInfo"), drv);
			}
			catch { }
		}

		/// <summary>
		/// Example: DRCHEMNAME "Abc", CALLTYPE 1, VISITSTATUS 1 and CALLINNAME "EVE." give "Abc
		/// (Chem.) (EVE.)". Any VISITSTATUS other than 1 shows "Not Visited".
		/// </summary>
		private void Set_lblGkCall(Label lbl_1, System.Data.DataRowView drv_1)
		{
			int callType = NullTo.Int32(drv_1["CALLTYPE"]);
			int visitStatus = NullTo.Int32(drv_1["VISITSTATUS"]);
			lbl_1.Text =
				NullTo.Str(drv_1["DRCHEMNAME"]) +
				" (" + (callType == 1 ? "Chem." : "Dr.") + ")" +
				" (" + (visitStatus == 1 ? NullTo.Str(drv_1["CALLINNAME"]) : "Not Visited") + ")";
		}

		private void Set_JWInfo(StackLayout sl_1, System.Data.DataRowView drv_1)
		{
			string jwinfo = NullTo.Str(drv_1["JWINFO"]);

			// A blank value hides the whole joint-work section of the cell.
			if (string.IsNullOrWhiteSpace(jwinfo))
			{ sl_1.IsVisible = false; return; }


			sl_1.FindByName<Label>("lblGkJWInfo").Text = jwinfo;
		}

		private void Set_GiftInfo(StackLayout sl_1, System.Data.DataRowView drv_1)
		{
			string giftInfo = NullTo.Str(drv_1["GIFTINFO"]);

			// A blank value hides the whole item section of the cell.
			if (string.IsNullOrWhiteSpace(giftInfo))
			{ sl_1.IsVisible = false; return; }


			sl_1.FindByName<Label>("lblGkGiftInfo").Text = giftInfo;
		}

		private void lblGkChoiceDel_Tapped(object sender, EventArgs e)
		{
			try
			{
				var lbl = sender as Label;
				var drv = lbl.BindingContext as System.Data.DataRowView;
				if (drv == null) { return; }

				this.DeleteDCRCall(NullTo.Str(drv["GUID"]));
			}
			catch { }
		}

		private void lblGkChoiceEdit_Tapped(object sender, EventArgs e)
		{
			try
			{
				var lbl = sender as Label;
				var drv = lbl.BindingContext as System.Data.DataRowView;
				if (drv == null) { return; }

				// The stored CALLTYPE decides which detail page opens for editing.
				m_CallType = NullTo.Int32(drv["CALLTYPE"]);
				this.NavigateTo_entDcrCallDtDr(DataObj.DoOpenMode.Edit, NullTo.Str(drv["GUID"]));
			}
			catch { }
		}

		private void lblGkChoiceAddChem_Tapped(object sender, EventArgs e)
		{
			try
			{
				m_CallType = (int)DataObj.CallTypeEnum.Chemist;
				this.NavigateTo_entDcrCallDtDr(DataObj.DoOpenMode.Add, null);
			}
			catch { }
		}

		private void lblGkChoiceAddDr_Tapped(object sender, EventArgs e)
		{
			try
			{
				m_CallType = (int)DataObj.CallTypeEnum.Doctor;
				this.NavigateTo_entDcrCallDtDr(DataObj.DoOpenMode.Add, null);
			}
			catch { }
		}

		private void lblGkAddCallOf_Tapped(object sender, EventArgs e)
		{
			// The tap does nothing when SfmLineNo is zero or negative.
			if (InputPara.SfmLineNo <= 0) { return; }

			// A platform service checks connectivity before any download is attempted.
			if (!DependencyService.Get<NetworkInfo.INetworkInfo>().NetworkIsConnected())
			{ DisplayAlert("", "Internet Connection Is Off.", "Ok"); return; }


			this.DownLoadJwCalls();
		}

		/// <summary>
		/// Filled by the caller before the page opens. WorkDoneInfo_Retu carries the result back to
		/// the caller.
		/// </summary>
		public class InputParaObj
		{
			public string DcrGuid;
			public DateTime DcrDate;
			public int SfmLineNo;
			public string PostRid;

			public readonly WorkDoneInfo WorkDoneInfo_Retu = new WorkDoneInfo();
			public class WorkDoneInfo
			{
				public bool CallListChanged;
			}
		}

		/// <summary>
		/// Passed to the detail pages. OnAppearing reads WorkDoneInfo_Retu.HasSaved from it to
		/// decide whether to reload the list.
		/// </summary>
		public class InputParaObjDt
		{
			public DataObj.DoOpenMode OpenMode;

			public string DcrGuid;
			public DateTime DcrDate;
			public string DcrCallGuid;
			public int SfmLineNo;
			public string PostRid = "";

			public readonly WorkDoneInfo WorkDoneInfo_Retu = new WorkDoneInfo();
			public class WorkDoneInfo
			{
				public bool HasSaved;
				public string DcrCallGuid_Saved = "";
			}
		}
	}
}
