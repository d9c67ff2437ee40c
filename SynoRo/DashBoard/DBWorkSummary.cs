/*
 * Shows a dashboard tile with team and self values for call average, coverage and missed calls,
 * read from local DASHBOARDINFO rows tagged WORKSUMMARY. GetView builds the frame and keeps its
 * value labels in fields. RefreshView fills those labels from the local table on its first call,
 * then starts a download. CallDownLoad runs DownLoadData on a worker task, which posts to the
 * server's WorkSummary endpoint and rewrites the stored rows, then calls FillView again on
 * success. GetView must run before RefreshView, because FillView and CallDownLoad write to the
 * labels it creates.
 */
using System;
using System.Text;
using System.Data;
using System.Threading.Tasks;
using System.Net;

using Xamarin.Forms;
using SynoRo;
using SynoRo.DataSync;
using WelbeNia;
using SelnoFen;

namespace DashBoard
{
	/// <summary>
	/// Dashboard item whose view is built once by GetView and later updated in place through the
	/// label fields below.
	/// </summary>
	public class DBWorkSummary : IDashBoardItem
	{
		private const double c_FontSize_Caption = 20;
		private const double c_FontSize_Value = 25;
		private const double c_FontSize_LastUpdate = 14;

		/// <summary>
		/// Fixed width of the caption column, also applied as WidthRequest on each caption label so
		/// all captions line up.
		/// </summary>
		private const double c_Width_Caption = 107;

		/// <summary>
		/// Column indexes in grdInfo: Self sits in column 1, left of Team in column 2, even though
		/// the Team header is added first.
		/// </summary>
		private const int c_grdInfo_ColNo_Caption = 0;
		private const int c_grdInfo_ColNo_SelfValue = 1;
		private const int c_grdInfo_ColNo_TeamValue = 2;

		/// <summary>
		/// INFOID keys used in DASHBOARDINFO; DownLoadData writes these keys and FillView matches
		/// them, so both must use the same strings.
		/// </summary>
		private static class InfoIds
		{
			public static string DashBoardId = "WORKSUMMARY";
			public static string DrCallAverage = "DRCALLAVERAGE";
			public static string DrCoverage = "DRCOVERAGE";
			public static string DrMissed = "DRMISSED";

            public static string DrCallAverageSelf = "DRCALLAVERAGESELF";
            public static string DrCoverageSelf = "DRCOVERAGESELF";
            public static string DrMissedSelf = "DRMISSEDSELF";

            public static string DownLoadDateTime = "DOWNLOADDATETIME";
		}

		/// <summary>
		/// Raised with "WORKINFO_CALLAVG" when either call-average value is tapped; no other label
		/// raises it.
		/// </summary>
		public event System.Action<string> ItemTapped;

		/// <summary>
		/// Returns null if building fails, with HasError and ErrStr set; each call builds a new
		/// frame and repoints the label fields at it.
		/// </summary>
		public Xamarin.Forms.View GetView()
		{
			Frame o_Retu;
			if (!CreateView(out o_Retu)) { return null; }
			return o_Retu;
		}

		/// <summary>
		/// Local values are shown only on the first call; every call then asks for a download,
		/// which is skipped if one already succeeded today.
		/// </summary>
		public void RefreshView()
		{
			try
			{
				if (!m_RefreshViewCalled)
				{
					m_RefreshViewCalled = true;
					FillView();
				}

				CallDownLoad(true);
			}
			catch(Exception) { }
		}

		public bool HasError { get { return p_HasErr; } }
		public string ErrStr { get { return p_ErrStr; } }

		/// <summary>
		/// Set only by CreateView's catch and never cleared afterwards.
		/// </summary>
		private bool p_HasErr;
		private string p_ErrStr = "";

		/// <summary>
		/// Builds a header row (row 0) and three value rows, then a divider line and a tappable
		/// last-update label below the grid.
		/// </summary>
		private bool CreateView(out Frame fraMain_Retu)
		{
			bool blnRetu = false;

			fraMain_Retu = null;

			try
			{
				Frame o_Frame = new Frame { CornerRadius = 5, Padding = new Thickness(5), BackgroundColor = Color.White, BorderColor = Color.FromHex("A2B5D5") };

				StackLayout s_Main = new StackLayout { Spacing = 1 };
				o_Frame.Content = s_Main;

				Grid grdInfo = new Grid { ColumnSpacing = 1, RowSpacing = 0 };
				grdInfo.ColumnDefinitions.Add(new ColumnDefinition { Width = c_Width_Caption });
				grdInfo.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
				grdInfo.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
				s_Main.Children.Add(grdInfo);

				// Starts at -1 so the first increment places the header in row 0.
				int iRowNo = -1;

				iRowNo++;
				Label o_Label = new Label();
				// Keeps the platform's default label colour so FillView can restore it when a
				// missed count drops back to zero.
				m_LabelTextColor = o_Label.TextColor;
				grdInfo.Children.Add(o_Label, c_grdInfo_ColNo_Caption, iRowNo);
				// A blank caption keeps the header row aligned with the caption column below it.
				o_Label.Text = " ";
				o_Label.HorizontalOptions = LayoutOptions.Start;
				o_Label.VerticalOptions = LayoutOptions.Center;
				o_Label.FontAttributes = FontAttributes.Bold;
				o_Label.VerticalTextAlignment = TextAlignment.Center;
				o_Label.HorizontalTextAlignment = TextAlignment.End;
				o_Label.FontSize = c_FontSize_Caption;
				o_Label.WidthRequest = c_Width_Caption;

				o_Label = new Label();
				grdInfo.Children.Add(o_Label, c_grdInfo_ColNo_TeamValue, iRowNo);
				o_Label.Text = "Team";
				o_Label.HorizontalOptions = LayoutOptions.FillAndExpand;
				o_Label.VerticalOptions = LayoutOptions.Center;
				o_Label.FontAttributes = FontAttributes.Bold;
				o_Label.VerticalTextAlignment = TextAlignment.Center;
				o_Label.HorizontalTextAlignment = TextAlignment.Start;
				o_Label.FontSize = 17;

				o_Label = new Label();;
				grdInfo.Children.Add(o_Label, c_grdInfo_ColNo_SelfValue, iRowNo);
				o_Label.Text = "Self";
				o_Label.HorizontalOptions = LayoutOptions.FillAndExpand;
				o_Label.VerticalOptions = LayoutOptions.Center;
				o_Label.FontAttributes = FontAttributes.Bold;
				o_Label.VerticalTextAlignment = TextAlignment.Center;
				o_Label.HorizontalTextAlignment = TextAlignment.Start;
				o_Label.FontSize = 17;

				TapGestureRecognizer o_TapG = null;

				iRowNo++;
				o_Label = new Label();
				grdInfo.Children.Add(o_Label, c_grdInfo_ColNo_Caption, iRowNo);
				o_Label.Text = "Call Avg. : ";
				o_Label.HorizontalOptions = LayoutOptions.Start;
				o_Label.VerticalOptions = LayoutOptions.Center;
				o_Label.FontAttributes = FontAttributes.Bold;
				o_Label.VerticalTextAlignment = TextAlignment.Center;
				o_Label.HorizontalTextAlignment = TextAlignment.End;
				o_Label.FontSize = c_FontSize_Caption;
				o_Label.WidthRequest = c_Width_Caption;

				o_Label = new Label();
				m_lblDrCallAverage = o_Label;
				grdInfo.Children.Add(o_Label, c_grdInfo_ColNo_TeamValue, iRowNo);
				o_Label.Text = "0.00";
				o_Label.HorizontalOptions = LayoutOptions.FillAndExpand;
				o_Label.VerticalOptions = LayoutOptions.Center;
				o_Label.FontAttributes = FontAttributes.Bold;
				o_Label.VerticalTextAlignment = TextAlignment.Center;
				o_Label.HorizontalTextAlignment = TextAlignment.Start;
				o_Label.FontSize = c_FontSize_Value;

				// One recognizer is shared by both call-average labels, so tapping either value
				// raises ItemTapped.
				o_TapG = new TapGestureRecognizer();
				o_TapG.Tapped += lblCallAverage_Tapped;
				o_Label.GestureRecognizers.Add(o_TapG);

				o_Label = new Label();
				m_lblDrCallAverageSelf = o_Label;
				grdInfo.Children.Add(o_Label, c_grdInfo_ColNo_SelfValue, iRowNo);
				o_Label.Text = "0.00";
                o_Label.HorizontalOptions = LayoutOptions.FillAndExpand;
				o_Label.VerticalOptions = LayoutOptions.Center;
				o_Label.FontAttributes = FontAttributes.Bold;
				o_Label.VerticalTextAlignment = TextAlignment.Center;
				o_Label.HorizontalTextAlignment = TextAlignment.Start;
				o_Label.FontSize = c_FontSize_Value;
				o_Label.GestureRecognizers.Add(o_TapG);

				iRowNo++;
				o_Label = new Label();
				grdInfo.Children.Add(o_Label, c_grdInfo_ColNo_Caption, iRowNo);
				o_Label.Text = "Cov'age : ";
				o_Label.HorizontalOptions = LayoutOptions.Start;
				o_Label.VerticalOptions = LayoutOptions.Center;
				o_Label.FontAttributes = FontAttributes.Bold;
				o_Label.VerticalTextAlignment = TextAlignment.Center;
				o_Label.HorizontalTextAlignment = TextAlignment.End;
				o_Label.FontSize = c_FontSize_Caption;
				o_Label.WidthRequest = c_Width_Caption;

				o_Label = new Label();
				m_lblDrCoverage = o_Label;
				grdInfo.Children.Add(o_Label, c_grdInfo_ColNo_TeamValue, iRowNo);
				o_Label.Text = "0.00 %";
                o_Label.HorizontalOptions = LayoutOptions.FillAndExpand;
				o_Label.VerticalOptions = LayoutOptions.Center;
				o_Label.FontAttributes = FontAttributes.Bold;
				o_Label.VerticalTextAlignment = TextAlignment.Center;
				o_Label.HorizontalTextAlignment = TextAlignment.Start;
				o_Label.FontSize = c_FontSize_Value;

				o_Label = new Label();
				m_lblDrCoverageSelf = o_Label;
				grdInfo.Children.Add(o_Label, c_grdInfo_ColNo_SelfValue, iRowNo);
				o_Label.Text = "0.00 %";
                o_Label.HorizontalOptions = LayoutOptions.FillAndExpand;
				o_Label.VerticalOptions = LayoutOptions.Center;
				o_Label.FontAttributes = FontAttributes.Bold;
				o_Label.VerticalTextAlignment = TextAlignment.Center;
				o_Label.HorizontalTextAlignment = TextAlignment.Start;
				o_Label.FontSize = c_FontSize_Value;

				iRowNo++;
				o_Label = new Label();
				grdInfo.Children.Add(o_Label, c_grdInfo_ColNo_Caption, iRowNo);
				o_Label.Text = "MS. Calls : ";
				o_Label.HorizontalOptions = LayoutOptions.Start;
				o_Label.VerticalOptions = LayoutOptions.Center;
				o_Label.FontAttributes = FontAttributes.Bold;
				o_Label.VerticalTextAlignment = TextAlignment.Center;
				o_Label.HorizontalTextAlignment = TextAlignment.End;
				o_Label.FontSize = c_FontSize_Caption;
				o_Label.WidthRequest = c_Width_Caption;

				o_Label = new Label();
				m_lblDrMissed = o_Label;
				grdInfo.Children.Add(o_Label, c_grdInfo_ColNo_TeamValue, iRowNo);
				o_Label.Text = "0";
                o_Label.HorizontalOptions = LayoutOptions.FillAndExpand;
				o_Label.VerticalOptions = LayoutOptions.Center;
				o_Label.FontAttributes = FontAttributes.Bold;
				o_Label.VerticalTextAlignment = TextAlignment.Center;
				o_Label.HorizontalTextAlignment = TextAlignment.Start;
				o_Label.FontSize = c_FontSize_Value;

				o_Label = new Label();
				m_lblDrMissedSelf = o_Label;
				grdInfo.Children.Add(o_Label, c_grdInfo_ColNo_SelfValue, iRowNo);
				o_Label.Text = "0";
                o_Label.HorizontalOptions = LayoutOptions.FillAndExpand;
				o_Label.VerticalOptions = LayoutOptions.Center;
				o_Label.FontAttributes = FontAttributes.Bold;
				o_Label.VerticalTextAlignment = TextAlignment.Center;
				o_Label.HorizontalTextAlignment = TextAlignment.Start;
				o_Label.FontSize = c_FontSize_Value;

				BoxView o_BoxView = new BoxView();
                s_Main.Children.Add(o_BoxView);
				o_BoxView.Color = Color.Black;
				o_BoxView.VerticalOptions = LayoutOptions.Start;
				o_BoxView.HorizontalOptions = LayoutOptions.FillAndExpand;
				o_BoxView.HeightRequest = 0.5;

				StackLayout sLastUpdate = new StackLayout { Orientation = StackOrientation.Horizontal, Spacing = 1 };
				sLastUpdate.VerticalOptions = LayoutOptions.Start;
				sLastUpdate.HorizontalOptions = LayoutOptions.FillAndExpand;
                s_Main.Children.Add(sLastUpdate);

				o_Label = new Label();
				m_lblLastUpdate = o_Label;
				sLastUpdate.Children.Add(o_Label);
				// Spaces hold the place of the download time until FillView finds a
				// DOWNLOADDATETIME row and replaces the whole text; NoWrap keeps it on one line.
				o_Label.Text = "Updated On " + new String(' ', 19) + new String(' ', 5) + "(TAP To Refresh)";
				o_Label.HorizontalOptions = LayoutOptions.FillAndExpand;
				o_Label.VerticalOptions = LayoutOptions.CenterAndExpand;
				o_Label.HorizontalTextAlignment = TextAlignment.Center;
				o_Label.VerticalTextAlignment = TextAlignment.Center;
				o_Label.FontAttributes = FontAttributes.Bold;
				o_Label.FontSize = c_FontSize_LastUpdate;
				o_Label.HeightRequest = 30;
				o_Label.Margin = new Thickness(6, 0);
				o_Label.LineBreakMode = LineBreakMode.NoWrap;

				o_TapG = new TapGestureRecognizer();
				// Passing false skips the once-a-day check, so a tap downloads again unless a
				// download is already running.
				o_TapG.Tapped += (object s, EventArgs e) => { CallDownLoad(false); };
				m_lblLastUpdate.GestureRecognizers.Add(o_TapG);

				fraMain_Retu = o_Frame;
				blnRetu = true;
			}
			catch (Exception oe)
			{
				p_HasErr = true;
				p_ErrStr = oe.Message + "\nError Occurred In CreateView().";
				blnRetu = false;
			}

			return blnRetu;
		}

		/// <summary>
		/// Reads this tile's rows from the local table and writes them to the labels; if the query
		/// fails, the labels keep their old text, and any exception is ignored.
		/// </summary>
		private void FillView()
		{
			DataAccess o_DAcc = null;

			double dVal_DrCallAverage = 0;
			double dVal_DrCallAverageSelf = 0;
			double dVal_DrCoverage = 0;
			double dVal_DrCoverageSelf = 0;
			double dVal_DrMissed = 0;
			double dVal_DrMissedSelf = 0;

			try
			{
				o_DAcc = UtildAcc.GetNew_Opened_dAcc(RunTimeConfig.g_dAcc);

				// Rows with an INFOID not listed below are ignored; if an ID repeats, the last row
				// read wins.
				string sSql = "SELECT * FROM DASHBOARDINFO WHERE DASHBOARDID='" + InfoIds.DashBoardId + "'";

				DataTable dTblInfo;
				string sErrMsg;

				if (!o_DAcc.GetDataTable(sSql, out dTblInfo, out sErrMsg))
				{
					return;
				}

				// Values whose row is missing stay at 0, so an empty table shows zeros everywhere.
				foreach (DataRow drInfo in dTblInfo.Rows)
				{
					string sInfoId = NullTo.Str(drInfo["INFOID"]);
					string sInfoVal = NullTo.Str(drInfo["INFOVAL"]);

					if (sInfoId == InfoIds.DrCallAverage)
					{
						dVal_DrCallAverage = NullTo.Dbl(sInfoVal);
					}
					else if (sInfoId == InfoIds.DrCallAverageSelf)
					{
						dVal_DrCallAverageSelf = NullTo.Dbl(sInfoVal);
					}
					else if (sInfoId == InfoIds.DrCoverage)
					{
						dVal_DrCoverage = NullTo.Dbl(sInfoVal);
					}
					else if (sInfoId == InfoIds.DrCoverageSelf)
					{
						dVal_DrCoverageSelf = NullTo.Dbl(sInfoVal);
					}
					else if (sInfoId == InfoIds.DrMissed)
					{
						dVal_DrMissed = NullTo.Dbl(sInfoVal);
					}
					else if (sInfoId == InfoIds.DrMissedSelf)
					{
						dVal_DrMissedSelf = NullTo.Dbl(sInfoVal);
					}
					else if (sInfoId == InfoIds.DownLoadDateTime)
					{
						m_lblLastUpdate.Text = "Updated On " + sInfoVal + new String(' ', 5) + "(TAP To Refresh)";
					}
				}

				// For example, 12.345 shows as "12.35", coverage 87.5 as "87.50 %", and missed 3
				// as "3".
				m_lblDrCallAverage.Text = dVal_DrCallAverage.ToString("0.00");
				m_lblDrCallAverageSelf.Text = dVal_DrCallAverageSelf.ToString("0.00");
				m_lblDrCoverage.Text = dVal_DrCoverage.ToString("0.00") + " %";
				m_lblDrCoverageSelf.Text = dVal_DrCoverageSelf.ToString("0.00") + " %";
				m_lblDrMissed.Text = dVal_DrMissed.ToString("0");
				m_lblDrMissedSelf.Text = dVal_DrMissedSelf.ToString("0");

				// Missed counts above zero turn red; zero restores the colour captured in
				// CreateView.
				m_lblDrMissed.TextColor = dVal_DrMissed > 0 ? Color.Red : m_LabelTextColor;
				m_lblDrMissedSelf.TextColor = dVal_DrMissedSelf > 0 ? Color.Red : m_LabelTextColor;
			}
			catch (Exception) { }
			finally
			{
				UtildAcc.ClosedAcc(o_DAcc);
			}
		}
		
		private Color m_LabelTextColor = Color.Black;

		private Label m_lblDrCallAverage;
        private Label m_lblDrCallAverageSelf;
        private Label m_lblDrCoverage;
        private Label m_lblDrCoverageSelf;
        private Label m_lblDrMissed;
        private Label m_lblDrMissedSelf;

        private Label m_lblLastUpdate;
		private Grid m_grdInfo;
		/// <summary>
		/// Set for the whole of CallDownLoad, so a second tap or refresh during a download returns
		/// at once.
		/// </summary>
		private bool m_InDownLoad = false;
		/// <summary>
		/// Holds only the date of the last successful download; its default of DateTime.MinValue
		/// lets the first automatic call go through.
		/// </summary>
		private DateTime m_DownLoadDate;

		private bool m_RefreshViewCalled = false;

		/// <summary>
		/// Async void on the caller's context: the flag is set before the await, and the label
		/// colour and FillView are touched after it on the same context.
		/// </summary>
		private async void CallDownLoad(bool CheckDownLoadDate_1)
		{
			Color? o_Color = null;

			if (m_InDownLoad) { return; }

			try
			{
				m_InDownLoad = true;

				if (CheckDownLoadDate_1)
				{
					// If a download already succeeded today, this returns; finally still clears
					// the flag, and since o_Color is null no colour is restored.
					if(m_DownLoadDate >= DateTime.Now.Date) { return; }
				}

				o_Color = m_lblLastUpdate.BackgroundColor;
				// The label turns light green while the download runs.
				m_lblLastUpdate.BackgroundColor = Color.LightGreen;
				Task<bool> o_tRunTask = Task.Run(() => { return DownLoadData(); });
				bool blnRetu = await o_tRunTask;
				m_lblLastUpdate.BackgroundColor = o_Color.Value;
				// Clearing o_Color stops finally from restoring the colour again; if the await
				// throws, finally restores it instead.
				o_Color = null;
				if (blnRetu)
				{
					// Only a successful download moves the date forward, so a failed one lets the
					// next RefreshView try again the same day.
					m_DownLoadDate = DateTime.Now.Date;
					FillView();
				}
			}
			catch { }
			finally
			{
				m_InDownLoad = false;
				try
				{
					if (o_Color.HasValue)
					{
						m_lblLastUpdate.BackgroundColor = o_Color.Value;
					}
				}
				catch { }
			}
		}

		/// <summary>
		/// Request body serialized to JSON; the lowercase field names are the JSON member names
		/// sent.
		/// </summary>
		public class WorkSummaryInputPara
		{
			public LoginInfo logininfo;
			public JSonDate asondate;
		}

		/// <summary>
		/// Server reply; a null errinfo or a nonzero errcode is treated as failure before any row
		/// is written.
		/// </summary>
		public class WorkSummaryRetuVal
		{
			public ErrInfo errinfo;
			public double drcallaverage;
			public double drcoverage;
			public double drmissed;
			public double drcallaverageself;
			public double drcoverageself;
			public double drmissedself;

		}

		/// <summary>
		/// Runs on a worker thread and touches no UI. It returns false at the first failed step (no
		/// network, no connection, no work settings, a failed post, or a server error) and closes
		/// the response and the connection in finally.
		/// </summary>
		private bool DownLoadData()
		{
			DataSyncWorkEnvironment o_WorkEnv;
			DataAccess o_dAccAccess = null;
			HttpWebResponse o_Response = null;

			try
			{
				if (!DependencyService.Get<NetworkInfo.INetworkInfo>().NetworkIsConnected()) { return false; }

				o_dAccAccess = UtildAcc.GetNew_Opened_dAcc(RunTimeConfig.g_dAcc);

				if (o_dAccAccess == null) { return false; }

				string sUrl;
				string sSql;
				string sPostData;
				string sErrMsg;

				if (!UtilDataSync.GetDataSyncWorkEnv(o_dAccAccess, out o_WorkEnv, out sErrMsg)) { return false; }

				sUrl = o_WorkEnv.ServerUrl1;
				// Adds a trailing slash only if one is missing: a URL ending "api" becomes "api/",
				// one ending "/" stays as it is, and an empty URL stays empty.
				sUrl = sUrl + ((sUrl.Length > 0 && (sUrl.Substring(sUrl.Length - 1, 1) != "/")) ? "/" : "");
				sUrl = sUrl + "DownLoadData.SVC/WorkSummary";


				WorkSummaryInputPara o_InputPara = new WorkSummaryInputPara
				{
					logininfo = o_WorkEnv.LogInInfo,
					asondate = UtilDataSync.Date2JSonDate(DateTime.Now.Date),
				};

				if (!WebApi.SerializeInJSon(o_InputPara, out sPostData, out sErrMsg)) { return false; }

				if (!WebApi.PostData(sUrl, Encoding.UTF8.GetBytes(sPostData), out o_Response, out sErrMsg)) { return false; }

				if (!WebApi.WebResponse_Get_Response_String(o_Response, out sPostData, out sErrMsg)) { return false; }

				WorkSummaryRetuVal o_Retu;

				if (!WebApi.DeSerializeFromJSon(sPostData, out o_Retu, out sErrMsg)) { return false; }

				// Checked before the delete below, so a failed reply leaves the earlier stored
				// values in place.
				if (o_Retu.errinfo == null) { return false; }

				if (o_Retu.errinfo.errcode != 0) { return false; }

				// Old rows for this tile are deleted before the seven new ones are inserted, so
				// FillView does not see values from an earlier download.
				sSql = "DELETE FROM DASHBOARDINFO WHERE DASHBOARDID = '" + InfoIds.DashBoardId + "'";
				o_dAccAccess.ExecuteQuery(sSql, out sErrMsg);

				// Values are stored as text in the same formats FillView uses for display:
				// averages and coverage with two decimals, missed counts with none.
				sSql = "INSERT INTO DASHBOARDINFO (DASHBOARDID, INFOID, INFOVAL) " +
						" VALUES ('" + InfoIds.DashBoardId + "'" +
						",'" + InfoIds.DrCallAverage + "'" +
						",'" + o_Retu.drcallaverage.ToString("0.00") + "'" +
						")";
				o_dAccAccess.ExecuteQuery(sSql, out sErrMsg);

				sSql = "INSERT INTO DASHBOARDINFO (DASHBOARDID, INFOID, INFOVAL) " +
						" VALUES ('" + InfoIds.DashBoardId + "'" +
						",'" + InfoIds.DrCallAverageSelf + "'" +
						",'" + o_Retu.drcallaverageself.ToString("0.00") + "'" +
						")";
				o_dAccAccess.ExecuteQuery(sSql, out sErrMsg);

				sSql = "INSERT INTO DASHBOARDINFO (DASHBOARDID, INFOID, INFOVAL) " +
						" VALUES ('" + InfoIds.DashBoardId + "'" +
						",'" + InfoIds.DrCoverage + "'" +
						",'" + o_Retu.drcoverage.ToString("0.00") + "'" +
						")";
				o_dAccAccess.ExecuteQuery(sSql, out sErrMsg);

				sSql = "INSERT INTO DASHBOARDINFO (DASHBOARDID, INFOID, INFOVAL) " +
						" VALUES ('" + InfoIds.DashBoardId + "'" +
						",'" + InfoIds.DrCoverageSelf + "'" +
						",'" + o_Retu.drcoverageself.ToString("0.00") + "'" +
						")";
				o_dAccAccess.ExecuteQuery(sSql, out sErrMsg);

				sSql = "INSERT INTO DASHBOARDINFO (DASHBOARDID, INFOID, INFOVAL) " +
						" VALUES ('" + InfoIds.DashBoardId + "'" +
						",'" + InfoIds.DrMissed + "'" +
						",'" + o_Retu.drmissed.ToString("0") + "'" +
						")";
				o_dAccAccess.ExecuteQuery(sSql, out sErrMsg);

				sSql = "INSERT INTO DASHBOARDINFO (DASHBOARDID, INFOID, INFOVAL) " +
						" VALUES ('" + InfoIds.DashBoardId + "'" +
						",'" + InfoIds.DrMissedSelf + "'" +
						",'" + o_Retu.drmissedself.ToString("0") + "'" +
						")";
				o_dAccAccess.ExecuteQuery(sSql, out sErrMsg);

				// Stored as local time text and shown unchanged after "Updated On" by FillView.
				sSql = "INSERT INTO DASHBOARDINFO (DASHBOARDID, INFOID, INFOVAL) " +
						" VALUES ('" + InfoIds.DashBoardId + "'" +
						",'" + InfoIds.DownLoadDateTime + "'" +
						",'" + DateTime.Now.ToString("dd/MM/yyyy HH:mm") + "'" +
						")";
				o_dAccAccess.ExecuteQuery(sSql, out sErrMsg);

				return true;
			}
			catch (Exception) { return false; }
			finally
			{
				WebApi.WebResponse_Close(o_Response);
				UtildAcc.ClosedAcc(o_dAccAccess);
			}
		}

		/// <summary>
		/// Attached only to the two call-average labels; exceptions from subscribers are ignored.
		/// </summary>
		private void lblCallAverage_Tapped(object sender, EventArgs e)
		{
			try
			{
				if (ItemTapped != null)
				{
					ItemTapped.Invoke("WORKINFO_CALLAVG");
				}
			}
			catch { }
		}
	}
}
