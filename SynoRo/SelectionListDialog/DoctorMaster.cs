using System;
using System.Collections.Generic;
using WelbeNia;
// For DataTable
using System.Data;
// For Application
using Xamarin.Forms;
// For SfPopup
using Syncfusion.XForms.PopupLayout;


namespace SynoRo.SelectionListDialog
{
	/// <summary>
	/// Popup list of doctors, optionally limited by city names and post RIDs when loaded. Search
	/// text then filters in memory.
	/// </summary>
	public class DoctorMaster
	{
		#region Vars...

		DataTable m_dTblDrMst = null;

		SfPopupLayout m_PopupDlg = null;
		ListView m_lv = null;
		Button m_btnSelect,m_btnCancel;
		Entry m_txtSearchTextBox = null;

		public class SelectedItemInfo
		{
			public bool ItemIsSelected = false;

			public string DrRid = "";
			public string DrName = "";
		}

		public delegate void CloseOnSelectionDelegate(SelectedItemInfo seliInfo);
		public delegate void CloseOnCancelDelegate();
		CloseOnSelectionDelegate m_CloseOnSelDlg = null;
		CloseOnCancelDelegate m_CloseOnCancelDlg = null;
		#endregion Vars...

		#region PubMethod

		public static bool GetDoctorMaster(double Width_1, double Height_1, out DoctorMaster DrMst_Retu, out string eStr_Retu)
		{
			// No city filter and no post filter.
			return GetDoctorMaster(Width_1, Height_1, null, null, out DrMst_Retu, out eStr_Retu);
		}


		/// <summary>
		/// Returns false with eStr_Retu set and DrMst_Retu null on failure. The finally hands out
		/// the object only after both steps succeeded.
		/// </summary>
		public static bool GetDoctorMaster(double Width_1, double Height_1, List<string> lstFilterCityName_1, List<string> lstPostRid_1, out DoctorMaster DrMst_Retu, out string eStr_Retu)
		{
			bool B_Retu = false;
			DoctorMaster DrMst = null;

			//To prevent wrong Retuen assgnment in case of error.
			DrMst_Retu = null;
			eStr_Retu = "";
			try
			{
				// Create an object of this selection list view object.
				DrMst = new DoctorMaster();

				// Populate the data table with the data that we are requiring for get display.
				if (DrMst.Populate_dTblDrMst(lstFilterCityName_1, lstPostRid_1, out eStr_Retu) == false)
				{
					return false;
				}
				// Create the display pop up screen.
				if (DrMst.CreateHelpScreen(Width_1, Height_1, out eStr_Retu) == false)
				{
					return false;
				}

				// Set the B_Retu property to true to confirm success operation.
				B_Retu = true;
				return true;
			}
			catch (Exception e)
			{
				B_Retu = false;
				eStr_Retu = e.Message + " Error Occurred In DoctorMaster.GetDoctorMaster().";
				return false;
			}
			finally
			{
				if (B_Retu == true)
				{
					DrMst_Retu = DrMst;
				}
			}
		}

		public bool IsVisible
		{
			get{
				return m_PopupDlg.PopupView.IsVisible;
			}
		}

		public void Show(CloseOnSelectionDelegate CloseOnSelectionDelegate_1, CloseOnCancelDelegate CloseOnCancelDelegate_1)
		{
			// A second Show while open is ignored and keeps the first call's callbacks.
			if (m_PopupDlg.PopupView.IsVisible == true)
			{
				return;
			}

			m_CloseOnSelDlg = CloseOnSelectionDelegate_1;
			m_CloseOnCancelDlg = CloseOnCancelDelegate_1;

			m_lv.SelectedItem = null;
			m_PopupDlg.IsOpen = true;
		}

		public void Close()
		{
			m_PopupDlg.Dismiss();
		}

		#endregion PubMethod

		#region PvtMethod

		// This function fetches the doctor records, optionally limited by post and city, into the data table.
		private bool Populate_dTblDrMst(List<string> lstFilterCityName_1,List<string> lstPostRid_1, out string eStr_Retu)
		{
			string Qry_SrchReq = "";
			string Qry_PostSrch = "";
			string Src_Cond = "";
			string PostDr_InstStr = "";
			eStr_Retu = "";
			try
			{
				//Select Statement to get the full data..

				if (lstPostRid_1 != null && lstPostRid_1.Count > 0)
				{
					// 'X_' keeps the IN list non-empty, null entries become '' and quotes are
					// doubled. ["P1","P2"] gives POSTRID IN ('X_','P1','P2').
					PostDr_InstStr = "'X_'";
					foreach (var a in lstPostRid_1)
					{
						PostDr_InstStr = PostDr_InstStr + ",'" + (a ?? "").Replace("'", "''") + "'";
					}
					// DISTINCT keeps a doctor linked to several of the posts from appearing more
					// than once.
					Qry_PostSrch = 	 "SELECT DISTINCT DRRID FROM POSTDR WHERE POSTRID IN (" + PostDr_InstStr + ")";
				}
				else
				{
					// A one-row table whose DRRID is 'A$$'. The join's PDR.DRRID='A$$' test then
					// matches every doctor, so no post limit applies.
					Qry_PostSrch = "SELECT 'A$$' AS DRRID";
				}


				// Build the where condition filter for City(s).
				if (lstFilterCityName_1 == null)
				{
					Src_Cond = "(1=1)";
				}
				else
				{
					// An empty list gives DM.CITY IN ('x_'), matching only a city literally named
					// 'x_'. A null entry throws here, and the catch reports it through eStr_Retu.
					Src_Cond = "'x_'";
					foreach (var a in lstFilterCityName_1)
					{
						Src_Cond = Src_Cond + ",'" + a.Replace("'", "''") + "'";
					}
					Src_Cond = "DM.CITY IN (" + Src_Cond + ")";
				}

				// The post join and the city condition both apply, and rows come sorted by DRNAME.
				Qry_SrchReq = "SELECT DM.RID, DM.DRNAME, DM.MDLNO, DM.CITY, DM.AREA, DM.SPNAME, DM.DRCATNAME " 
					+ "FROM DRMST DM "
					+ " INNER JOIN (" + Qry_PostSrch + ") PDR ON (PDR.DRRID='A$$' OR DM.RID = PDR.DRRID) "
					+ " WHERE " + Src_Cond
					+ " Order By DM.DRNAME";

				// Fetch the record from database in data table..
				if (RunTimeConfig.g_dAcc.GetDataTable(Qry_SrchReq, out m_dTblDrMst, out eStr_Retu) == false)
				{
					eStr_Retu = eStr_Retu + " Error Occurred While Trying To Retrieve Records For Doctor Selection List.";
					return false;
				}

				return true;
			}
			catch (Exception e)
			{
				eStr_Retu = e.Message + " Error Occurred In Populate_dTblDrMst().";
				return false;
			}
		}

		private bool CreateHelpScreen(double Width_1, double Height_1, out string eStr_Retu)
		{
			bool B_Retu = false;
			Frame frmBkSrch = null;
			StackLayout slMain;
			eStr_Retu = "";
			try
			{
				// Create the Popup Dialog.
				m_PopupDlg = new SfPopupLayout();

				// Subscribe for on open event.
				m_PopupDlg.Opened += PopupDlg_Opened;

				m_PopupDlg.Padding = new Thickness(1d);
				m_PopupDlg.PopupView.ShowFooter = false;
				m_PopupDlg.PopupView.ShowHeader = false;
				m_PopupDlg.PopupView.IsVisible = false;
				m_PopupDlg.PopupView.WidthRequest = Width_1;
				m_PopupDlg.PopupView.HeightRequest = Height_1;

				Frame frmOuter = new Frame
				{
					Padding = new Thickness(1d)
				};
				frmOuter.BorderColor = Color.Black;

				// Create the Stack layout for Popup Dialog.
				slMain = new StackLayout();
				slMain.BackgroundColor = Color.LightGoldenrodYellow;
				slMain.Padding = new Thickness(2d, 1d, 2d, 1d);

				// Prepare Header text.
				Label lblHeader = new Label()
				{
					Text = "Doctor Selection List",
					HorizontalOptions = LayoutOptions.Fill,
					VerticalOptions = LayoutOptions.Start,
					HorizontalTextAlignment = TextAlignment.Center,
					VerticalTextAlignment = TextAlignment.Center
				};
				lblHeader.BackgroundColor = Color.Maroon;
				lblHeader.TextColor = Color.White;
				lblHeader.FontSize = Device.GetNamedSize(NamedSize.Title, lblHeader);
				lblHeader.FontAttributes = FontAttributes.Bold;
				lblHeader.HeightRequest = 40d;
				slMain.Children.Add(lblHeader);


				//create search Box..
				frmBkSrch = new Frame
				{
					Padding = new Thickness(1d)
				};

				frmBkSrch.BorderColor = Color.Red;
				frmBkSrch.CornerRadius = 30.0f;
				frmBkSrch.BackgroundColor = Color.White;
				frmBkSrch.HorizontalOptions = LayoutOptions.Fill;
				frmBkSrch.VerticalOptions = LayoutOptions.Start;
				slMain.Children.Add(frmBkSrch);

				// Add Top text Box. This text will be for user to enter the name to see filterred names to selection value.
				Entry txtBox = new Entry()
				{
					HeightRequest = 40d,
					HorizontalOptions = LayoutOptions.FillAndExpand,
					Margin = new Thickness(1d, 0d, 1d, 0d),
					Keyboard = Keyboard.Text
				};
				txtBox.FontSize = Device.GetNamedSize(NamedSize.Default, txtBox);
				txtBox.TextChanged += SearchBox_TextChanged;
				m_txtSearchTextBox = txtBox;

				//add search Box.
				frmBkSrch.Content = txtBox;


				// Create the Dynamic list view.
				ListView lv = new ListView();
				m_lv = lv;
				lv.HorizontalOptions = LayoutOptions.Fill;
				lv.VerticalOptions = LayoutOptions.StartAndExpand;
				lv.HasUnevenRows = true;
				lv.SeparatorColor = Color.Black;
				// Set the row template
				lv.ItemTemplate = new DataTemplate(() => { return GetListViewRowStructure(); });
				// Subscribe to the Select Event
				lv.ItemTapped -= lv_ItemTapped;
				lv.ItemTapped += lv_ItemTapped;
				slMain.Children.Add(lv);

				// Create the Cancel button.
				StackLayout stkBtnLayout = new StackLayout()
				{
					VerticalOptions = LayoutOptions.End,
					HorizontalOptions = LayoutOptions.Fill,
					Orientation = StackOrientation.Horizontal,
					Padding = new Thickness(1),
					Spacing = 1
				};
				Button btnCan = new Button()
				{
					Text = "Cancel",
					HorizontalOptions = LayoutOptions.FillAndExpand
				};

				m_btnCancel = btnCan;
				btnCan.Clicked += btnCancel_Clicked;
				stkBtnLayout.Children.Add(btnCan);
				slMain.Children.Add(stkBtnLayout);

				// Add the Main Stac Layout in the view section of the poup layout.
				m_PopupDlg.PopupView.ContentTemplate = new DataTemplate(() => { return slMain; });

				// Set the B_Retu property to true to confirm success operation.
				B_Retu = true;
				return true;
			}
			catch (Exception e)
			{
				B_Retu = false;
				eStr_Retu = e.Message + " Error Occurred In DoctorMaster.CreateHelpScreen().";
				return false;
			}
		}

		// This function is called in the row template to get the row structure.
		private ViewCell GetListViewRowStructure()
		{
			ViewCell vCell = new ViewCell();
			Grid grdMain = new Grid();
			grdMain.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			grdMain.RowSpacing = 1d;
			grdMain.ColumnSpacing = 1d;
			vCell.View = grdMain;

			Label lbl = new Label()
			{
				VerticalTextAlignment = TextAlignment.Center,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				LineBreakMode = LineBreakMode.WordWrap,
				Margin = new Thickness(0d,1d,0d,1d)
			};
			// Text is built in code; a context that is not a DataRowView is skipped.
			lbl.BindingContextChanged += (s, e) =>
			{
				if (!(s is Label arg)) { return; }	// if it is not label.
				if (!(arg.BindingContext is DataRowView dRow)) { return; }
				string S = NullTo.Str(dRow["DRNAME"]);
				string T = NullTo.Str(dRow["CITY"]).Trim();
				// Blank parts are dropped along with their separator. DRNAME "DrA", CITY "Pune",
				// AREA blank, SPNAME "ENT", DRCATNAME "A" give "DrA\nPune\nENT, A". With CITY
				// blank and AREA "Camp", the area joins the name line as "DrA, Camp".
				S = S + (string.IsNullOrWhiteSpace(T) ? "" : "\n" + T);
				T = NullTo.Str(dRow["AREA"]).Trim();
				S = S + (string.IsNullOrWhiteSpace(T) ? "" : ", " + T);
				T = NullTo.Str(dRow["SPNAME"]).Trim();
				S = S + (string.IsNullOrWhiteSpace(T) ? "" : "\n" + T);
				T = NullTo.Str(dRow["DRCATNAME"]).Trim();
				S = S + (string.IsNullOrWhiteSpace(T) ? "" : ", " + T);

				arg.Text = S;
			};

			// A minimum rather than fixed height, because with HasUnevenRows the wrapped text can
			// span several lines.
			lbl.MinimumHeightRequest = 35d;
			grdMain.Children.Add(lbl, 0, 0);

			return vCell;
		}

		private void lv_ItemTapped (object sender, ItemTappedEventArgs e)
		{
			SelectedItemInfo seli = new SelectedItemInfo();
			try
			{
				// check for a data row...
				if(e.Item is DataRowView dRow == false)
				{
					return;
				}

				seli.ItemIsSelected = true;
				seli.DrRid = NullTo.Str(dRow["RID"]);
				seli.DrName = NullTo.Str(dRow["DRNAME"]);

				// Call the method and give information of Name and RiD of selected item.
				try
				{
					// The callback runs before Dismiss, and its exceptions are swallowed so the
					// popup still closes. Callbacks stay set after a selection.
					m_CloseOnSelDlg?.Invoke(seli);
				}
				catch
				{ }

				//IS Visible False of Popee
				m_PopupDlg.Dismiss();
			}
			catch (Exception ex)
			{
				string eMsg = ex.Message;
			}
		}

		private void btnCancel_Clicked (object sender, EventArgs e)
		{
			//IS Visible False of Popee
			m_PopupDlg.Dismiss();

			// Call the method so that calling process will know that user is pressed cancel button.
			try
			{
				m_CloseOnCancelDlg?.Invoke();
			}
			catch
			{ }

			// Only Cancel drops both callbacks, so a later Show must pass them again.
			m_CloseOnCancelDlg = null;
			m_CloseOnSelDlg = null;
		}

		private void PopupDlg_Opened (object sender, EventArgs e)
		{
			// Empty text raises TextChanged only if the text was non-empty, so the filter is also
			// cleared directly.
			m_txtSearchTextBox.Text = "";
			m_dTblDrMst.DefaultView.RowFilter = "";	//This will remove all filter and 
			// Null first forces a rebind, because the same DefaultView is assigned again.
			m_lv.ItemsSource = null;
			m_lv.ItemsSource = m_dTblDrMst.DefaultView;
			m_lv.Focus();									// see all the data.
		}

		// Filters the list each time the search text changes.
		private void SearchBox_TextChanged (object sender, TextChangedEventArgs e)
		{
			SetFilter(e.NewTextValue);
		}

		// This function builds appropriate filterring expression  string and assigns  it to the dataview of the data table.
		private void SetFilter(string Requested_Filter_String_1)
		{
			List<string> lstFilters;
			string Col_Name = "";
			string Filter_String_Loc = "";

			try
			{
				Col_Name = "ISNULL(DRNAME, '')";

				// Pieces are matched against DRNAME only; the city, area and specialty shown in
				// each row are not searched. Pieces join with AND, and no pieces give an empty
				// filter showing every loaded doctor.
				lstFilters = WelbeNia.Util.GetListOfStringForRowFilterLikeOperator(Requested_Filter_String_1);
				if (lstFilters.Count > 0)
				{
					foreach (var a in lstFilters)
					{
						Filter_String_Loc = Filter_String_Loc + (Filter_String_Loc == "" ? "" : " AND ") + Col_Name + " LIKE '%" + a + "%'";
					}
				}

				m_dTblDrMst.DefaultView.RowFilter = Filter_String_Loc;
				m_lv.ItemsSource = null;
				m_lv.ItemsSource = m_dTblDrMst.DefaultView;
			}
			catch(Exception)
			{
			}
		}

		#endregion PvtMethod
	}
}
