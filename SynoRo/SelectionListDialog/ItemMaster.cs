/*
 * Shows a popup for picking one item from the IMST table, with a search box, a list of item names
 * with stock, and a Cancel button. GetItemMaster builds the popup once and must succeed before
 * Show, Close or IsVisible are used, since they read the popup and list it creates. Each Show
 * reloads the item rows into m_dTblImst, may drop gift items not mapped to the caller's category,
 * and opens the popup. Opening binds the table's DefaultView to the list, and typing narrows it
 * through RowFilter. Tapping a row passes its RID and INAME to the selection delegate, while
 * Cancel calls the cancel delegate; both then dismiss the popup.
 */
#region << Using >>
using System;
using System.Collections.Generic;
using System.Data;
using Xamarin.Forms;
using WelbeNia;
using SynoRo.DataObj;
using Syncfusion.XForms.PopupLayout;
#endregion // Using
namespace SynoRo.SelectionListDialog
{
    #region << ItemMaster >>
    public class ItemMaster
    {
        #region << Local Data >>
        /// <summary>
        /// Replaced by a new table on every Show, then bound to the list through its DefaultView,
        /// whose RowFilter the search box rewrites; it stays null until the first Show.
        /// </summary>
        DataTable m_dTblImst = null;
        SfPopupLayout m_PopupDlg = null;
        ListView m_lv = null;
        Button m_btnSelect = null;
        Button m_btnCancel = null;
        Entry m_txtSearchTextBox = null;
        /// <summary>
        /// When true, the load query adds a row with RID '_CLEAR_' shown as '&lt; Clear &gt;',
        /// sorted above all real items.
        /// </summary>
        bool m_With_Clear_Row;
        /// <summary>
        /// Both callbacks are stored again on each Show; Cancel clears them, but a row tap leaves
        /// them set.
        /// </summary>
        CloseOnSelectionDelegate m_CloseOnSelDlg = null;
        CloseOnCancelDelegate m_CloseOnCancelDlg = null;
        #endregion

        #region << #$ Get Item Master Object.$# >>
        /// <summary>
        /// Imst_Retu is set only in the finally block when blnSucc is true, so on any failure it
        /// stays null and eStr_Retu holds the message.
        /// </summary>
        public static bool GetItemMaster(double Width_1, double Height_1, bool With_Clear_Row_1, out ItemMaster Imst_Retu, out string eStr_Retu)
        {
            var retObj = default(ItemMaster);
            bool blnSucc = default(bool);
            Imst_Retu = null;
            eStr_Retu = "";
            try
            {
                retObj = new ItemMaster();
                retObj.m_With_Clear_Row = With_Clear_Row_1;
                // The early return still passes through finally with blnSucc false, so no
                // half-built object is handed out.
                if (!retObj.CreateHelpScreen(Width_1, Height_1, out eStr_Retu)) { return false; }
                blnSucc = true;
                return true;
            }
            catch (Exception e)
            {
                blnSucc = false;
                eStr_Retu = e.Message + " Error Occurred In ItemMaster.GetItemMaster().";
            }
            finally
            {
                if (blnSucc) { Imst_Retu = retObj; }
            }
            return blnSucc;
        }
        #endregion

        #region << Is Visible >>
        public bool IsVisible
		{
			// CreateHelpScreen sets this to false, and Show_In reads it to ignore a second Show
			// while the popup is open.
			get { return m_PopupDlg.PopupView.IsVisible; }
		}
        #endregion

        #region << #$ Show Current Step Help Dialog. $# >>
        public void Show(CloseOnSelectionDelegate CloseOnSelectionDelegate_1, CloseOnCancelDelegate CloseOnCancelDelegate_1, List<int> lstSfmItemCat_1 = null)
        {
            Show_In(CloseOnSelectionDelegate_1, CloseOnCancelDelegate_1, lstSfmItemCat_1);
        }
        /// <summary>
        /// Adds the call type and category used to hide gift items not mapped to that category.
        /// </summary>
        public void Show(CloseOnSelectionDelegate CloseOnSelectionDelegate_1, CloseOnCancelDelegate CloseOnCancelDelegate_1, List<int> lstSfmItemCat_1 = null, CallTypeEnum? CallType_1 = null, string Dr_Or_Chem_CatRid_1 = null)
        {
            Show_In(CloseOnSelectionDelegate_1, CloseOnCancelDelegate_1, lstSfmItemCat_1, CallType_1, Dr_Or_Chem_CatRid_1);
        }
        private void Show_In(CloseOnSelectionDelegate CloseOnSelectionDelegate_1, CloseOnCancelDelegate CloseOnCancelDelegate_1, List<int> lstSfmItemCat_1 = null, CallTypeEnum? CallType_1 = null, string Dr_Or_Chem_CatRid_1 = null)
        {
            // If the popup is already open, the earlier callbacks stay in place and nothing is
            // reloaded.
            if (m_PopupDlg.PopupView.IsVisible) { return; }
            m_CloseOnSelDlg = CloseOnSelectionDelegate_1;
            m_CloseOnCancelDlg = CloseOnCancelDelegate_1;
            m_lv.SelectedItem = null;
            string eStr = "";
            // On a load failure the user sees an alert and the popup stays closed, although the
            // new callbacks are already stored.
            if (!Populate_dTblImst(lstSfmItemCat_1, out eStr))
            {
                Application.Current.MainPage.DisplayAlert("", eStr, "Ok");
                return;
            }
            // Gift filtering runs only when both a call type and a category are given.
            if (CallType_1 != null && Dr_Or_Chem_CatRid_1 != null)
            {
                Filter_Gift_Input_By_Category(CallType_1, Dr_Or_Chem_CatRid_1);
            }
            // Opening raises Opened, and PopupDlg_Opened binds the freshly loaded table to the
            // list there.
            m_PopupDlg.IsOpen = true;
        }
        /// <summary>
        /// Drops a gift row (category 3 or 4) that has mapping rows but none with the caller's flag
        /// ('C' for Chemist, 'D' otherwise) whose CATRID equals the given category or starts with
        /// '$'. Items with no mapping rows are kept. Example: item R1 mapped (D, CAT5) and (C,
        /// CAT9); a Chemist call with CAT9 keeps it, a Doctor call with CAT7 removes it.
        /// </summary>
        private void Filter_Gift_Input_By_Category(CallTypeEnum? CallType_1, string Dr_Or_Chem_CatRid_1)
        {
            string eStr_Retu = "";
            string CatGift_qry = "";
            string CATRID = "";
            string RID = "";
            string FLG = "";
            var FOUND = default(bool);
            try
            {
                if (CallType_1 == null) { return; }
                if (String.IsNullOrWhiteSpace(Dr_Or_Chem_CatRid_1)) { Dr_Or_Chem_CatRid_1 = ""; }
                // Doctor and chemist mappings are merged into one list, with FLG telling their
                // source apart.
                CatGift_qry = "SELECT 'D' AS FLG, IRID, DRCATRID AS CATRID FROM DRCATGIFT UNION SELECT 'C' AS FLG, IRID, CHEMCATRID AS CATRID FROM CHEMCATGIFT";
                CatGift_qry = "SELECT * FROM (" + CatGift_qry + ") U Order By U.IRID";
                var lstAsIs = default(DataTable);
                // If the mappings can't be read, the alert shows and every loaded row is kept;
                // Show_In still opens the popup.
                if (!RunTimeConfig.g_dAcc.GetDataTable(CatGift_qry, out lstAsIs, out eStr_Retu)) { Application.Current.MainPage.DisplayAlert("", eStr_Retu, "Ok"); return; }
                const int SFM_MKTG_GIFT = 4;
                const int SFM_SALES_GIFT = 3;
                foreach (DataRow Dr in m_dTblImst.Rows)
                {
                    int Item_cat = WelbeNia.NullTo.Int32(Dr["SFMITEMCAT"]);
                    if (Item_cat == SFM_MKTG_GIFT || Item_cat == SFM_SALES_GIFT)
                    {
                        // Picks which mapping flag can keep the item: 'C' for a Chemist call, 'D'
                        // for any other call type.
                        if (CallType_1 == CallTypeEnum.Chemist)
                        {
                            FOUND = false; FLG = "C";
                        }
                        else
                        {
                            FOUND = false; FLG = "D";
                        }
                        RID = WelbeNia.NullTo.Str(Dr["RID"]);
                        int lnCTR = 0; // Cnt
                        foreach (DataRow Dr2 in lstAsIs.Rows)
                        {
                            // Any mapping row for this item sets FOUND, whatever its flag, so
                            // items with only other-flag mappings get removed.
                            if (WelbeNia.NullTo.Str(Dr2["IRID"]) == RID)
                            {
                                FOUND = true;
                                lnCTR += 1;
                                CATRID = WelbeNia.NullTo.Str(Dr2["CATRID"]);
                                if (WelbeNia.NullTo.Str(Dr2["FLG"]) == FLG)
                                {
                                    // A CATRID starting with '$' counts as a match for any
                                    // category, so such a mapping always keeps the item.
                                    if (CATRID == Dr_Or_Chem_CatRid_1 || (!String.IsNullOrWhiteSpace(CATRID) && CATRID.Substring(0, 1) == "$"))
                                    {
                                        FOUND = false;
                                        break;
                                    }
                                }
                            }
                        }
                        if (FOUND)
                        {
                            Dr.Delete();
                        }
                    }
                }
                // Commits the deletions, so the deleted rows leave the table before the list is
                // bound to it.
                m_dTblImst.AcceptChanges();
            }
            catch (Exception e) { Application.Current.MainPage.DisplayAlert("", e.Message + " Error Occurred In Filter_Gift_Input_By_Category().", "Ok"); }
        }
        #endregion

        #region << Close Current Step Help Dialog.  >>
        public void Close()
        {
            // Dismisses without calling either callback.
            m_PopupDlg.Dismiss();
        }
        #endregion

        #region << Populate_dTblImst >>
        /// <summary>
        /// Loads the list rows. With no category list every IMST row is read; otherwise the
        /// condition always includes 1001. Example: [3, 4] gives "SFMITEMCAT IN (1001,3,4)".
        /// </summary>
        private bool Populate_dTblImst(List<int> lstSfmItemCat_1, out string eStr_Retu)
        {
            string qry = "";
            eStr_Retu = "";
            try
            {
                string qryClear = "";
                string qryReal = "";
                string qryCond = "";
                if (lstSfmItemCat_1 == null || lstSfmItemCat_1.Count <= 0)
                {
                    qryCond = "(1=1)";
                }
                else
                {
                    qryCond = "1001";
                    foreach (var SfmItemCat in lstSfmItemCat_1)
                    {
                        qryCond = qryCond + "," + SfmItemCat.ToString();
                    }
                    qryCond = "SFMITEMCAT IN (" + qryCond + ")";
                }
                // FLG 1 sorts this row before the real rows (FLG 2), and "(1=2)" yields no row
                // when the clear row is off. The column names match qryReal so the UNION lines up.
                qryClear = "SELECT 1 AS FLG, '_CLEAR_' AS RID,  '< Clear >' AS INAME, ' ' AS IALIAS, -1 AS SFMITEMCAT, 0 AS CLQTY WHERE " + (m_With_Clear_Row ? "(1=1)" : "(1=2)");
                qryReal = "SELECT 2 AS FLG, RID, INAME, IALIAS, SFMITEMCAT, CLQTY FROM IMST WHERE " + qryCond;
                qry = "SELECT * FROM (" + qryClear + " UNION " + qryReal + ") X Order By X.FLG, X.INAME";
                // A fresh table is assigned each time, so deletions and filters from an earlier
                // Show don't carry over.
                if (!RunTimeConfig.g_dAcc.GetDataTable(qry, out m_dTblImst, out eStr_Retu))
                {
                    eStr_Retu = eStr_Retu + " Error Occurred While Trying To Retrieve Records For Item Selection List.";
                    return false;
                }
                return true;
            }
            catch (Exception ee)
            {
                eStr_Retu = ee.Message + " Error Occurred In Populate_dTblImst().";
                return false;
            }
        }
        #endregion

        #region << CreateHelpScreen >>
        /// <summary>
        /// Builds the popup's layout once: a header label, a search Entry in a rounded frame, the
        /// item ListView, and a bottom row holding only a Cancel button.
        /// </summary>
        private bool CreateHelpScreen(double Width_1, double Height_1, out string eStr_Retu)
        {
            var blnSucc = default(bool);
            StackLayout slMain = null;
            Frame frm1 = null;
            eStr_Retu = "";
            try
            {
				#region << SfPopUp Dialog >>
				m_PopupDlg = new SfPopupLayout();
				m_PopupDlg.Opened += PopupDlg_Opened;
                m_PopupDlg.Padding = 1;
				m_PopupDlg.PopupView.ShowFooter = false;
				m_PopupDlg.PopupView.ShowHeader = false;
				m_PopupDlg.PopupView.IsVisible = false;
				m_PopupDlg.PopupView.WidthRequest = Width_1;
				m_PopupDlg.PopupView.HeightRequest = Height_1;
                #endregion
                Frame frm = new Frame { Padding = 1, BorderColor = Color.Black };
                #region << Main SL >>
                slMain = new StackLayout
				{
					BackgroundColor = Color.LightGoldenrodYellow,
					Padding = new Thickness(2, 1, 2, 1)
				};
                #endregion
                #region << Headers >>
                var lblFullText = new Label { 
					Text = "Item Selection List",
					HorizontalOptions = LayoutOptions.Fill, 
					VerticalOptions = LayoutOptions.Start,
					HorizontalTextAlignment = TextAlignment.Center,
					VerticalTextAlignment = TextAlignment.Center,
					BackgroundColor = Color.Maroon,
					TextColor = Color.White,
					FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
					FontAttributes = FontAttributes.Bold,
					HeightRequest = 40,
				};
                slMain.Children.Add(lblFullText);
                #endregion
                #region << LBL+TEXTBOX >>
                frm1 = new Frame { Padding = 1, BorderColor = Color.Red, CornerRadius = 30, BackgroundColor= Color.White, HorizontalOptions = LayoutOptions.Fill, VerticalOptions = LayoutOptions.Start };
                slMain.Children.Add(frm1);
				Entry SearchTextBox = new Entry
                {
                        HeightRequest = 40,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        Margin = new Thickness(1, 0, 1, 0),
                        Keyboard = Keyboard.Text,
                        FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Entry)),
                    };
				// Each keystroke re-filters the list through SetFilter.
				SearchTextBox.TextChanged += SearchBox_TextChanged;
                m_txtSearchTextBox = SearchTextBox;
				frm1.Content = SearchTextBox;
                #endregion
                #region << Row 2 : LV >>
                // Each row is built by GetListViewRowStructure, which reads the bound DataRowView.
                m_lv = new ListView
                {
                        HorizontalOptions = LayoutOptions.Fill,
                        VerticalOptions = LayoutOptions.StartAndExpand,
                        HasUnevenRows = true,
                        SeparatorColor = Color.Black,
                        ItemTemplate = new DataTemplate(() => { return GetListViewRowStructure(); } ),
                    };
                // Removing the handler before adding it keeps the handler attached only once.
                m_lv.ItemTapped -= lv_ItemTapped;
                m_lv.ItemTapped += lv_ItemTapped;
				slMain.Children.Add(m_lv);
                #endregion
                #region << Row 3 >>
                StackLayout bottomSL = new StackLayout
                {
					VerticalOptions = LayoutOptions.End, 
					HorizontalOptions = LayoutOptions.Fill,
					Orientation = StackOrientation.Horizontal,
					Padding = 1,
					Spacing = 1,
                };
                Button btnCancel = new Button { Text = "Cancel", HorizontalOptions = LayoutOptions.FillAndExpand };
				m_btnCancel = btnCancel;
                btnCancel.Clicked += btnCancel_Clicked;
                bottomSL.Children.Add(btnCancel);
                slMain.Children.Add(bottomSL);
                #endregion
                // The template returns the same slMain instance each time, so the built controls
                // and their handlers are reused.
                m_PopupDlg.PopupView.ContentTemplate = new DataTemplate(() => { return slMain; });
                blnSucc = true;
            }
            catch (Exception ee)
            {
                blnSucc = false;
                eStr_Retu = ee.Message + " Error Occurred In ItemMaster.CreateHelpScreen().";
            }
            return blnSucc;
        }
        /// <summary>
        /// Builds a one-label row whose text is set when its DataRowView arrives. Example: INAME
        /// "Pen" with CLQTY 12 shows "Pen (Stock : 12)"; the clear row shows just "&lt; Clear
        /// &gt;".
        /// </summary>
        private ViewCell GetListViewRowStructure()
        {
            var vC = new ViewCell();
            Grid gr = new Grid();
            gr.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            gr.RowSpacing = 1;
            gr.ColumnSpacing = 1;
            vC.View = gr;
            Label lbl = new Label
            {
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
            };
            lbl.BindingContextChanged += (s, e) => {
                var lbl1 = (Label)s;
                var drv = lbl1.BindingContext as System.Data.DataRowView;
                string sStock = "";
                // Rows can be re-bound with a null context while the list reloads, so the label is
                // left unchanged then.
                if (drv == null) { return; }
                if (WelbeNia.NullTo.Str(drv["RID"]) != "_CLEAR_")
                {
                    sStock = " (Stock : " + WelbeNia.NullTo.Dbl(drv["CLQTY"]).ToString() + ")";
                }
                lbl1.Text = WelbeNia.NullTo.Str(drv["INAME"] + sStock);
            };
            lbl.HeightRequest = 35;
            gr.Children.Add(lbl, 0, 0);
            return vC;
        }
        /// <summary>
        /// Reports the tapped row; for the clear row IRid is "_CLEAR_", which the caller can test.
        /// Errors thrown by the callback are ignored, so the popup is still dismissed.
        /// </summary>
        private void lv_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            var selInfo = new SelectedItemInfo();
            try
            {
                var drv = e.Item as DataRowView;
                if (drv == null) { return; }
                selInfo.ItemIsSelected = true;
                selInfo.IRid = WelbeNia.NullTo.Str(drv["RID"]);
                selInfo.IName = WelbeNia.NullTo.Str(drv["INAME"]);
                try { m_CloseOnSelDlg?.Invoke(selInfo); } catch { }
                m_PopupDlg.Dismiss();
            }
            catch (Exception ee)
            {
                string strx = ee.Message;
            }
        }
        /// <summary>
        /// Dismisses first, then notifies the caller, then drops both callbacks so a later tap
        /// can't reach them.
        /// </summary>
        private void btnCancel_Clicked(object sender, EventArgs e)
        {
            m_PopupDlg.Dismiss();
            try { m_CloseOnCancelDlg?.Invoke(); } catch {}
            m_CloseOnCancelDlg = null;
            m_CloseOnSelDlg = null;
        }
        /// <summary>
        /// Clearing the search text raises TextChanged, which calls SetFilter with empty text, and
        /// RowFilter is cleared here as well. Setting ItemsSource to null before rebinding makes
        /// the ListView reload the view.
        /// </summary>
        private void PopupDlg_Opened(object sender, EventArgs e)
        {
            m_txtSearchTextBox.Text = "";
            m_dTblImst.DefaultView.RowFilter = "";
            m_lv.ItemsSource = null;
            m_lv.ItemsSource = m_dTblImst.DefaultView;
            m_lv.Focus();
        }
        private void SearchBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            SetFilter(e.NewTextValue);
        }
        /// <summary>
        /// Turns the search text into tokens that must all appear in INAME. Example: tokens "para"
        /// and "500" give "ISNULL(INAME, '') LIKE '%para%' AND ISNULL(INAME, '') LIKE '%500%'". No
        /// tokens gives an empty filter, which shows every row, and the clear row is filtered like
        /// any other.
        /// </summary>
        private void SetFilter(string Requested_Filter_String_1)
        {
            var lstTokens = default(List<string>);
            string Or_Str = "";
            string RowFilter = "";
            try
            {
                Or_Str = "ISNULL(INAME, '')";
                // prepare the search string.
                lstTokens = WelbeNia.Util.GetListOfStringForRowFilterLikeOperator(Requested_Filter_String_1);
                if (lstTokens.Count > 0)
                {
                    foreach (var sToken in lstTokens)
                    {
                        RowFilter += (RowFilter == "" ? "" : " AND ") + Or_Str + " LIKE '%" + sToken + "%'";
                    }
                }
                // If building or applying the filter throws, the catch below leaves the previous
                // filter and binding in place.
                m_dTblImst.DefaultView.RowFilter = RowFilter;
                m_lv.ItemsSource = null;
                m_lv.ItemsSource = m_dTblImst.DefaultView;
            }
            catch (Exception)
            {
            }
        }

        #endregion

        #region << SelectedItemInfo Structure >>
        /// <summary>
        /// Passed to the selection callback; IRid and IName come from the tapped row's RID and
        /// INAME.
        /// </summary>
        public class SelectedItemInfo
        {
            public bool ItemIsSelected;
            public string IRid = "";
            public string IName = "";
        }
        #endregion
        #region << Delegate >> 
        /// <summary>
        /// Called after a row tap, before the popup is dismissed.
        /// </summary>
        public delegate void CloseOnSelectionDelegate(SelectedItemInfo seliInfo);
        /// <summary>
        /// Called after Cancel has dismissed the popup.
        /// </summary>
        public delegate void CloseOnCancelDelegate();
        #endregion
    }
    #endregion // ItemMaster
}
