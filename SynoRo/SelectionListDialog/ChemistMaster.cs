/*
 * Lets the user pick a chemist from a popup list, with an optional city filter and an optional "<
 * Clear >" row. GetChemistMaster loads every matching chemist into one DataTable and then builds
 * the popup once. Show stores the two callbacks and opens the popup. On each opening,
 * PopupDlg_Opened resets the search and binds the list to the table's DefaultView, and typing
 * narrows that same view through its RowFilter. Tapping a row passes its RID and name to the
 * selection callback and dismisses the popup. Cancel dismisses, calls the cancel callback, and
 * drops both callbacks.
 */
using Syncfusion.XForms.PopupLayout;
using Xamarin.Forms;
using System;
using WelbeNia;
using System.Data;
using System.Collections.Generic;


namespace SynoRo.SelectionListDialog
{
    public class ChemistMaster
    {
        /// <summary>
        /// Passed to the selection callback; ItemIsSelected turns true only when a row is tapped.
        /// When the clear row is picked, ChemRid is "_CLEAR_".
        /// </summary>
        public class SelectedItemInfo
        {
            public bool ItemIsSelected = false;
            public string ChemRid = "";
            public string ChemName = "";
        }

        public delegate void CloseOnCancelDelegate();
        public delegate void CloseOnSelectionDelegate(SelectedItemInfo seliInfo);

        /// <summary>
        /// Loaded once by the factory and never reloaded. Its DefaultView is both the list's source
        /// and the target of the search filter, so both always show the same rows.
        /// </summary>
        DataTable m_dTblChemMst;
        SfPopupLayout m_PopupDlg;
        ListView m_lv;
        Button m_btnSelect;
        Button m_btnCancel;
        Entry m_txtSearchTextBox;
        bool m_With_Clear_Row;

        CloseOnSelectionDelegate m_CloseOnSelDlg;
        CloseOnCancelDelegate m_CloseOnCancelDlg;

        public static bool GetChemistMaster(double Width_1, double Height_1, bool With_Clear_Row_1,
            out ChemistMaster ChemMst_Retu, out string eStr_Retu)
        {
            return GetChemistMaster(Width_1, Height_1, With_Clear_Row_1, null, out ChemMst_Retu, out eStr_Retu);    // If null object reference is sent then no city filter
        }

        /// <summary>
        /// Reports success through the return value and eStr_Retu. ChemMst_Retu is non-null only
        /// when the load and the UI build both succeed; on any early return or exception it stays
        /// null.
        /// </summary>
        public static bool GetChemistMaster(double Width_1, double Height_1, bool With_Clear_Row_1,
            List<string> lstFilterCityName_1, out ChemistMaster ChemMst_Retu, out string eStr_Retu)
        {
            ChemistMaster cObj1 = null;
            bool IsSuccess = false;

            ChemMst_Retu = null;
            eStr_Retu = "";

            try
            {
                cObj1 = new ChemistMaster();
                // Must be set before Populate_dTblChemMst, because Q1 reads it to decide whether
                // the clear row is included.
                cObj1.m_With_Clear_Row = With_Clear_Row_1;

                if (cObj1.Populate_dTblChemMst(lstFilterCityName_1, out eStr_Retu) == false)
                    return false;

                if (cObj1.CreateHelpScreen(Width_1, Height_1, out eStr_Retu) == false)
                    return false;

                IsSuccess = true;
                return true;
            }
            catch (Exception e)
            {
                IsSuccess = false;
                eStr_Retu = e.Message + " Error Occurred In ChemistMaster.GetChemistMaster().";
                return false;
            }
            finally
            {
                // The finally block runs after each return, so the out parameter gets the object
                // only on the success path.
                if (IsSuccess)
                    ChemMst_Retu = cObj1;
            }
        }

        public bool IsVisible
        { get { return m_PopupDlg.PopupView.IsVisible; } }

        /// <summary>
        /// Does nothing while the popup is open, so an open dialog's callbacks are not replaced.
        /// SelectedItem is reset so the previous pick is not shown highlighted.
        /// </summary>
        public void Show(CloseOnSelectionDelegate CloseOnSelectionDelegate_1, CloseOnCancelDelegate CloseOnCancelDelegate_1)
        {
            if (m_PopupDlg.PopupView.IsVisible == true)
                return;

            m_CloseOnSelDlg = CloseOnSelectionDelegate_1;
            m_CloseOnCancelDlg = CloseOnCancelDelegate_1;
            m_lv.SelectedItem = null;
            m_PopupDlg.IsOpen = true;
        }

        /// <summary>
        /// Only dismisses the popup; neither callback runs and both stay stored.
        /// </summary>
        public void Close()
        {
            m_PopupDlg.Dismiss();
        }

        bool Populate_dTblChemMst(List<string> lstFilterCityName_1, out string eStr_Retu)
        {
            string FinalQry = "", Q1 = "", Q2 = "";
            eStr_Retu = "";

            string CityRange = "";   // If no filter then (1=1) to be used else use selected cities from given list
            try
            {
                if (lstFilterCityName_1 == null)     // No City Filter
                    CityRange = "(1=1)";
                else
                {
                    // The leading literal keeps the IN list from being empty. An empty list gives
                    // CITY IN ('x_'), and ["A","B'C"] gives CITY IN ('x_','A','B''C'), with quotes
                    // doubled.
                    CityRange = "'x_'";
                    foreach (var i in lstFilterCityName_1)
                        CityRange = CityRange + ",'" + i.Replace("'", "''") + "'";
                    CityRange = "CITY IN (" + CityRange + ")";          // For City Filter
                }

                // Q1 To Show '< Clear >' When Coming First Time
                Q1 = "SELECT 1 AS FLG, '_CLEAR_' AS RID, '< Clear >' AS CHEMNAME, ' ' AS CITY, ' ' AS MCLNO WHERE " +
                           ((m_With_Clear_Row==true) ? "(1=1)" : "(1=2)");

                // Q2 To Show All Chemists
                Q2 = "SELECT 2 AS FLG, RID, CHEMNAME, CITY, MCLNO FROM CHEMMST WHERE " + CityRange;

                // FLG 1 sorts the clear row above every chemist (FLG 2), and chemists then sort by
                // name. When m_With_Clear_Row is false, Q1's WHERE (1=2) adds no row. UNION also
                // merges fully identical rows.
                FinalQry = "SELECT X.* FROM (" + Q1 + " UNION " + Q2 + ") X" + " Order By X.FLG, X.CHEMNAME";

                if (RunTimeConfig.g_dAcc.GetDataTable(FinalQry, out m_dTblChemMst, out eStr_Retu) == false)
                {
                    eStr_Retu = eStr_Retu + " Error Occurred While Trying To Retrieve Records For Chemist Selection List.";
                    return false;
                }

                return true;
            }
            catch (Exception e)
            {
                eStr_Retu = e.Message + " Error Occurred In Populate_dTblChemMst().";
                return false;
            }
        }

        /// <summary>
        /// Builds the popup's view tree: a header, a rounded search box, the list, and a Cancel
        /// button. The popup view starts hidden, with its own header and footer off. Returns false
        /// with a message if anything throws.
        /// </summary>
        bool CreateHelpScreen(double Width_1, double Height_1, out string eStr_Retu)
        {
            bool IsSuccess = false;
            eStr_Retu = "";

            try
            {
                // SfPopupLayout Layout  
                m_PopupDlg = new SfPopupLayout();
                // Runs on every opening, so each Show starts with an empty search and the full
                // list.
                m_PopupDlg.Opened += PopupDlg_Opened;
                m_PopupDlg.Padding = 1;
                m_PopupDlg.PopupView.ShowFooter = false;
                m_PopupDlg.PopupView.ShowHeader = false;
                m_PopupDlg.PopupView.IsVisible = false;
                m_PopupDlg.PopupView.WidthRequest = Width_1;
                m_PopupDlg.PopupView.HeightRequest = Height_1;

                Frame f = new Frame();
                f.Padding = 1;
                f.BorderColor = Color.Black;
                //**************** Main Stack ********************************
                StackLayout slMain = new StackLayout();
                slMain.BackgroundColor = Color.LightGoldenrodYellow;
                slMain.Padding = new Thickness(2, 1, 2, 1);

                //******* Head Label 
                Label hdLabel = new Label();
                hdLabel.Text = "Chemist Selection List";
                hdLabel.HorizontalOptions = LayoutOptions.Fill;
                hdLabel.VerticalOptions = LayoutOptions.Start;
                hdLabel.HorizontalTextAlignment = TextAlignment.Center;
                hdLabel.VerticalTextAlignment = TextAlignment.Center;
                hdLabel.BackgroundColor = Color.Maroon;
                hdLabel.TextColor = Color.White;
                hdLabel.FontSize = Device.GetNamedSize(NamedSize.Medium, hdLabel);
                hdLabel.FontAttributes = FontAttributes.Bold;
                hdLabel.HeightRequest = 40;
                slMain.Children.Add(hdLabel);

                Frame SearchTextBoxForFrame = new Frame();
                SearchTextBoxForFrame.Padding = 1;
                SearchTextBoxForFrame.BorderColor = Color.Red;
                SearchTextBoxForFrame.CornerRadius = 30;
                SearchTextBoxForFrame.BackgroundColor = Color.White;
                SearchTextBoxForFrame.HorizontalOptions = LayoutOptions.Fill;
                SearchTextBoxForFrame.VerticalOptions = LayoutOptions.Start;
                slMain.Children.Add(SearchTextBoxForFrame);

                Entry SearchTextBox = new Entry();
                SearchTextBox.HeightRequest = 40;
                SearchTextBox.HorizontalOptions = LayoutOptions.FillAndExpand;
                SearchTextBox.Margin = new Thickness(1, 0, 1, 0);
                SearchTextBox.Keyboard = Keyboard.Text;
                SearchTextBox.FontSize = Device.GetNamedSize(NamedSize.Small, SearchTextBox);
                // Each keystroke reapplies the filter to the shared DataView.
                SearchTextBox.TextChanged += SearchBox_TextChanged;
                // Kept so PopupDlg_Opened can clear the search text.
                m_txtSearchTextBox = SearchTextBox;
                SearchTextBoxForFrame.Content = SearchTextBox;

                // Adding List
                ListView lv = new ListView();
                m_lv = lv;
                lv.HorizontalOptions = LayoutOptions.Fill;
                lv.VerticalOptions = LayoutOptions.StartAndExpand;
                lv.HasUnevenRows = true;
                lv.SeparatorColor = Color.Black;
                lv.ItemTemplate = new DataTemplate(() => {
                    return GetListViewRowStructure();
                });
                // Removing the handler before adding it leaves exactly one subscription.
                lv.ItemTapped -= lv_ItemTapped;
                lv.ItemTapped += lv_ItemTapped;

                slMain.Children.Add(lv);

                StackLayout bStack = new StackLayout();
                bStack.VerticalOptions = LayoutOptions.End;
                bStack.HorizontalOptions = LayoutOptions.Fill;
                bStack.Orientation = StackOrientation.Horizontal; ;
                bStack.Padding = 1;
                bStack.Spacing = 1;
                // Cancel is the only button; a choice is made by tapping a row.
                Button btnCancel = new Button();
                m_btnCancel = btnCancel;
                btnCancel.Text = "Cancel";
                btnCancel.HorizontalOptions = LayoutOptions.FillAndExpand;
                btnCancel.Clicked += btnCancel_Clicked;
                bStack.Children.Add(btnCancel);

                slMain.Children.Add(bStack);

                // The template returns the same slMain instance each time, so the tree built above
                // is reused rather than rebuilt.
                m_PopupDlg.PopupView.ContentTemplate = new DataTemplate(() => {
                    return slMain;
                });

                IsSuccess = true;
                return true;
            }
            catch (Exception e)
            {
                IsSuccess = false;
                eStr_Retu = e.Message + " Error Occurred In ChemistMaster.CreateHelpScreen().";
                return false;
            }
        }

        /// <summary>
        /// Each row is a one-cell grid holding a label. Its text is set when the recycled cell gets
        /// a new DataRowView, for example "Name - City". For the clear row, whose CITY is a space,
        /// the text is "&lt; Clear &gt; -  ". A null binding context leaves the text unchanged.
        /// </summary>
        ViewCell GetListViewRowStructure()
        {
            ViewCell vCell = new ViewCell();
            //****************** Structure 
            Grid gr = new Grid();
            gr.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            gr.RowSpacing = 1.0;
            gr.ColumnSpacing = 1.0;

            vCell.View = gr;
            Label l0 = new Label();
            l0.VerticalTextAlignment = TextAlignment.Center;
            l0.HorizontalOptions = LayoutOptions.FillAndExpand;
            l0.BindingContextChanged += (s, e) =>
            {
                Label l1 = s as Label;
                DataRowView dr = l1.BindingContext as DataRowView;
                if (dr == null)
                    return;
                l1.Text = WelbeNia.NullTo.Str(dr["CHEMNAME"]) + " - " + WelbeNia.NullTo.Str(dr["CITY"]);
            };
            l0.HeightRequest = 35;
            gr.Children.Add(l0, 0, 0);

            return vCell;
        }

        /// <summary>
        /// Invokes the selection callback before dismissing. Exceptions from the callback are
        /// swallowed, so the popup still closes. The stored callbacks are left in place.
        /// </summary>
        void lv_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            SelectedItemInfo seli = new SelectedItemInfo();
            try
            {
                DataRowView sdr = e.Item as DataRowView;
                if (sdr == null)
                    return;

                seli.ItemIsSelected = true;
                seli.ChemRid = WelbeNia.NullTo.Str(sdr["RID"]);
                seli.ChemName = WelbeNia.NullTo.Str(sdr["CHEMNAME"]);
                try { m_CloseOnSelDlg?.Invoke(seli); } catch { }

                m_PopupDlg.Dismiss();
            }
            catch (Exception eObj1) { string s = eObj1.Message; }
        }

        /// <summary>
        /// Dismisses first and then notifies. Clearing both callbacks means later events call
        /// nothing until Show stores new ones.
        /// </summary>
        void btnCancel_Clicked(object sender, EventArgs e)
        {
            m_PopupDlg.Dismiss();

            try { m_CloseOnCancelDlg?.Invoke(); } catch { }
            m_CloseOnCancelDlg = null;
            m_CloseOnSelDlg = null;

            return;
        }

        /// <summary>
        /// Setting Text to "" fires TextChanged, and the filter is also cleared here directly.
        /// ItemsSource is set to null before the same DataView is assigned again, because assigning
        /// an equal value would not refresh the list.
        /// </summary>
        void PopupDlg_Opened(object sender, EventArgs e)
        {
            m_txtSearchTextBox.Text = "";
            m_dTblChemMst.DefaultView.RowFilter = "";
            m_lv.ItemsSource = null;
            m_lv.ItemsSource = m_dTblChemMst.DefaultView;
            m_lv.Focus();
            return;
        }

        void SearchBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            SetFilter(e.NewTextValue);
        }

        /// <summary>
        /// Each string from the helper becomes a LIKE term, and the terms are joined with AND, so
        /// all must occur in the name in any order. For ["ab","cd"] the filter is ISNULL(CHEMNAME,
        /// '') LIKE '%ab%' AND ISNULL(CHEMNAME, '') LIKE '%cd%'. An empty list gives "", which
        /// shows every row. If anything throws, the previous filter stays in effect.
        /// </summary>
        void SetFilter(string Requested_Filter_String_1)
        {
            string ConcatCol_Forsearch = "";
            try
            {
                // ISNULL turns a null name into '' so the LIKE terms can be applied to it.
                ConcatCol_Forsearch = "ISNULL(CHEMNAME, '')";

                List<string> lstStrings_ForRowFilter = WelbeNia.Util.GetListOfStringForRowFilterLikeOperator(Requested_Filter_String_1);
                string rowFilter = "";
                if (lstStrings_ForRowFilter.Count > 0)
                {
                    foreach (string s in lstStrings_ForRowFilter)
                    {
                        rowFilter = rowFilter + ((rowFilter == "") ? "" : " AND ") + ConcatCol_Forsearch + " LIKE '%" + s + "%'";
                    }
                }

                m_dTblChemMst.DefaultView.RowFilter = rowFilter;
                m_lv.ItemsSource = null;
                m_lv.ItemsSource = m_dTblChemMst.DefaultView;
                return;
            }
            catch (Exception e)
            {
            }
        }
    }            // ChemistMaster Class

}
