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
	/// Popup list of cities. All cities are read once, and each Show chooses between all cities and
	/// post cities only.
	/// </summary>
	public class CityMaster
	{
		#region Vars...

		DataTable m_dTblCityMst = null;

		SfPopupLayout m_PopupDlg = null;
		ListView m_lv = null;
		Button m_btnSelect,m_btnCancel;
		Entry m_txtSearchTextBox = null;
		private string m_Filter_Fixed = "";

		/// <summary>
		/// GeoRidCity holds the RID of the tapped city.
		/// </summary>
		public class SelectedItemInfo
		{
			public bool ItemIsSelected = false;

			public string GeoRidCity = "";
		}

		public delegate void CloseOnSelectionDelegate(SelectedItemInfo seliInfo);
		public delegate void CloseOnCancelDelegate();
		CloseOnSelectionDelegate m_CloseOnSelDlg = null;
		CloseOnCancelDelegate m_CloseOnCancelDlg = null;
		#endregion Vars...

		#region PubMethod

		/// <summary>
		/// Returns false with eStr_Retu set and CityMst_Retu null on failure. The finally hands out
		/// the object only after both steps succeeded.
		/// </summary>
		public static bool GetCityMaster(double Width_1, double Height_1, out CityMaster CityMst_Retu, out string eStr_Retu)
		{
			bool B_Retu = false;
			CityMaster CityMst = null;

			//To prevent wrong Retuen assgnment in case of error.
			CityMst_Retu = null;
			eStr_Retu = "";
			try
			{
				// Create an object of this selection list view object.
				CityMst = new CityMaster();

				// Populate the data table with the data that we are requiring for get display.
				if (CityMst.Populate_dTblCityMst(out eStr_Retu) == false)
				{
					return false;
				}
				// Create the display pop up screen.
				if (CityMst.CreateHelpScreen(Width_1, Height_1, out eStr_Retu) == false)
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
				eStr_Retu = e.Message + " Error Occurred In CityMaster.GetCityMaster().";
				return false;
			}
			finally
			{
				if (B_Retu == true)
				{
					CityMst_Retu = CityMst;
				}
			}
		}

		public bool IsVisible
		{
			get{
				return m_PopupDlg.PopupView.IsVisible;
			}
		}

		/// <summary>
		/// m_Filter_Fixed must be set before IsOpen, because the Opened handler applies it.
		/// </summary>
		public void Show(bool ShowOnlyPostCity_1, CloseOnSelectionDelegate CloseOnSelectionDelegate_1, CloseOnCancelDelegate CloseOnCancelDelegate_1)
		{
			if (m_PopupDlg.PopupView.IsVisible == true)
			{
				return;
			}

			// True keeps only rows with ISPOSTCITY=1; false uses (1=1), which keeps every row.
			if(ShowOnlyPostCity_1 == true)
			{
				// Show ONLY Post City records.
				m_Filter_Fixed = "(ISPOSTCITY=1)";
			}
			else
			{
				// Show all records on this selection list screen.
				m_Filter_Fixed = "(1=1)";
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

		// This function fetches the city records from the database into the data table.
		private bool Populate_dTblCityMst(out string eStr_Retu)
		{
			// Cities load regardless of the Show option, and the post-city limit is applied later
			// as a row filter, so ISPOSTCITY must stay in the select list.
			string Qry_SrchReq = "";
			eStr_Retu = "";
			try
			{
				//Select Statement to get the full data..
				Qry_SrchReq = "SELECT RID, CITYNAME, ISPOSTCITY FROM CITYMST Order By CITYNAME"; 

				// Fetch the record from database in data table..
				if (RunTimeConfig.g_dAcc.GetDataTable(Qry_SrchReq, out m_dTblCityMst, out eStr_Retu) == false)
				{
					eStr_Retu = eStr_Retu + " Error Occurred While Trying To Retrieve Records For City Selection List.";
					return false;
				}

				return true;
			}
			catch (Exception e)
			{
				eStr_Retu = e.Message + " Error Occurred In Populate_dTblCityMst().";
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
					Text = "City Selection List",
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
				eStr_Retu = e.Message + " Error Occurred In CityMaster.CreateHelpScreen().";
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
				HorizontalOptions = LayoutOptions.FillAndExpand
			};
			// The "[CITYNAME]" path binds through the DataRowView indexer to the row's CITYNAME
			// column.
			lbl.SetBinding (Label.TextProperty, "[" + "CITYNAME" + "]");
			lbl.HeightRequest = 35d;
			grdMain.Children.Add(lbl, 0, 0);

			return vCell;
		}

		private void lv_ItemTapped (object sender, ItemTappedEventArgs e)
		{
			SelectedItemInfo seli = new SelectedItemInfo();
			try
			{
				// check for a data row...
				if(e.Item is DataRowView dRow ==false)
				{
					return;
				}

				seli.ItemIsSelected = true;
				seli.GeoRidCity = NullTo.Str(dRow["RID"]);

				// Call the method and give information of RiD of selected item.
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
			// Empty text raises TextChanged only if the text was non-empty, so the fixed filter is
			// also applied directly.
			m_txtSearchTextBox.Text = "";
			m_dTblCityMst.DefaultView.RowFilter = m_Filter_Fixed;
			// Null first forces a rebind, because the same DefaultView is assigned again.
			m_lv.ItemsSource = null;
			m_lv.ItemsSource = m_dTblCityMst.DefaultView;
			m_lv.Focus();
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
				Col_Name = "ISNULL(CITYNAME, '')";

				// Each returned piece must occur in CITYNAME; no pieces leave only the fixed
				// filter.
				lstFilters = WelbeNia.Util.GetListOfStringForRowFilterLikeOperator(Requested_Filter_String_1);
				if (lstFilters.Count > 0)
				{
					foreach (var a in lstFilters)
					{
						Filter_String_Loc = Filter_String_Loc + (Filter_String_Loc == "" ? "" : " AND ") + Col_Name + " LIKE '%" + a + "%'";
					}
				}

				// The fixed part always leads, so searching never brings back non-post cities.
				// Fixed (ISPOSTCITY=1) with pieces "pu" and "ne" gives (ISPOSTCITY=1) AND
				// ISNULL(CITYNAME, '') LIKE '%pu%' AND ISNULL(CITYNAME, '') LIKE '%ne%'.
				m_dTblCityMst.DefaultView.RowFilter = m_Filter_Fixed + (Filter_String_Loc == "" ? "" : " AND " + Filter_String_Loc);
				m_lv.ItemsSource = null;
				m_lv.ItemsSource = m_dTblCityMst.DefaultView;
			}
			catch(Exception)
			{
			}
		}

		#endregion PvtMethod
	}
}
