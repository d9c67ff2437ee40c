/*
 * Builds in code, and then drives, a searchable popup list for picking a post from POSTMST, using
 * the Syncfusion SfPopupLayout in Xamarin.Forms. GetPostMaster loads the rows and then builds the
 * popup, and returns the instance only if both steps succeed. Show stores the caller's two
 * callbacks and opens the popup. The Opened handler clears the search box and rebinds the list to
 * the full DataView. Typing in the search box sets a RowFilter on that view. Tapping a row sends a
 * SelectedItemInfo to the selection callback and dismisses the popup, while Cancel dismisses it
 * and calls the cancel callback.
 */
using System;
using System.Data;
using Syncfusion.XForms.PopupLayout;
using Xamarin.Forms;

namespace SynoRo.SelectionListDialog
{
    public class PostMaster
    {
        /// <summary>
        /// Holds both the optional clear row and the posts. Its DefaultView is the list's item
        /// source and the target of the search filter.
        /// </summary>
        DataTable m_dTblPostMst;
        SfPopupLayout m_PopupDlg;
        ListView m_lv;
        Button m_btnSelect, m_btnCancel;
        Entry m_txtSearchTextBox;
        /// <summary>
        /// RID of a post to leave out of the list, so it cannot be chosen.
        /// </summary>
        string m_PostRid_Self;
        bool m_With_Clear_Row;
        CloseOnSelectionDelegate m_CloseOnSelDlg;
        CloseOnCancelDelegate m_CloseOnCancelDlg;
        /// <summary>
        /// Passed to the selection callback. PostRid is "_CLEAR_" when the clear row was tapped.
        /// </summary>
        public class SelectedItemInfo
        {
            public bool ItemIsSelected = false;
            public string PostRid = "", PostName = "", EmpName = "";
        }
        public delegate void CloseOnSelectionDelegate(SelectedItemInfo seliInfo);
        public delegate void CloseOnCancelDelegate();
        /// <summary>
        /// The data is loaded before the screen is built, and the out instance is assigned in the
        /// finally block only when both succeed. The early return false paths still pass through
        /// finally, leaving PostMst_Retu null.
        /// </summary>
        public static bool GetPostMaster(double Width_1, double Height_1, string PostRid_Self_1, bool With_Clear_Row_1, out PostMaster PostMst_Retu, out string eStr_Retu)
        {
            PostMaster obj = null;
            bool bReturn = false;
            PostMst_Retu = null;
            eStr_Retu = "";
            try
            {
                obj = new PostMaster();
                obj.m_With_Clear_Row = With_Clear_Row_1;
                obj.m_PostRid_Self = PostRid_Self_1;
                if (!obj.Populate_dTblPostMst(out eStr_Retu)) return false;
                if (!obj.CreateHelpScreen(Width_1, Height_1, out eStr_Retu)) return false;
                bReturn = true;
            }
            catch (Exception e)
            {
                bReturn = false;
                eStr_Retu = e.Message + " Error Occurred In PostMaster.GetPostMaster().";
            }
            finally
            {
                if (bReturn) PostMst_Retu = obj;
            }
            return bReturn;
        }


        bool Populate_dTblPostMst(out string eStr_Retu)
        {
            string Query_Str = "";
            eStr_Retu = "";
            try
            {
                // A one-row SELECT with no FROM clause. The WHERE (1=1) keeps that row and (1=2)
                // drops it, which is how With_Clear_Row switches the "< Clear >" entry on or off.
                // Its FLG of 1 sorts it ahead of every post, which carries FLG 2.
                string Str1 = "SELECT 1 AS FLG, '_CLEAR_' AS RID, '< Clear >' AS POSTNAME, ' ' AS EMPNAME WHERE " + (m_With_Clear_Row ? "(1=1)" : "(1=2)");
                // A null self RID becomes an empty string, so in that case only posts with an
                // empty RID are excluded.
                string Str2 = "SELECT 2 AS FLG, RID, POSTNAME, EMPNAME FROM POSTMST WHERE RID <> '" + (m_PostRid_Self ?? "").Replace("'", "''") + "'";
                // UNION also collapses identical rows. Within the post rows the sort is by
                // POSTNAME.
                Query_Str = "SELECT X.* FROM (" + Str1 + " UNION " + Str2 + ") X Order By X.FLG, X.POSTNAME";
                if (!RunTimeConfig.g_dAcc.GetDataTable(Query_Str, out m_dTblPostMst, out eStr_Retu))
                {
                    eStr_Retu = eStr_Retu + " Error Occurred While Trying To Retrieve Records For Post Selection List.";
                    return false;
                }
                return true;
            }
            catch (Exception e)
            {
                eStr_Retu = e.Message + " Error Occurred In Populate_dTblPostMst().";
                return false;
            }
        }


        /// <summary>
        /// Reflects PopupView.IsVisible, which is set false when the popup is built.
        /// </summary>
        public bool IsVisible
        {
            get
            {
                return m_PopupDlg.PopupView.IsVisible;
            }
        }
        public void Show(CloseOnSelectionDelegate CloseOnSelectionDelegate_1, CloseOnCancelDelegate CloseOnCancelDelegate_1)
        {
            // A second Show while the popup is visible is ignored and keeps the earlier callbacks.
            if (m_PopupDlg.PopupView.IsVisible) return;
            m_CloseOnSelDlg = CloseOnSelectionDelegate_1;
            m_CloseOnCancelDlg = CloseOnCancelDelegate_1;
            // Clears any selection left from a previous opening before the popup is shown again.
            m_lv.SelectedItem = null;
            m_PopupDlg.IsOpen = true;
        }

        /// <summary>
        /// Dismisses the popup without calling either callback and without clearing them.
        /// </summary>
        public void Close()
        {
            m_PopupDlg.Dismiss();
        }
        bool CreateHelpScreen(double Width_1, double Height_1, out string eStr_Retu)
        {
            bool bReturn = false;
            Frame FrSearch = null;
            eStr_Retu = "";
            try
            {
                m_PopupDlg = new SfPopupLayout();
                // The Opened handler resets the search text and the list on every opening, so each
                // Show starts from the full, unfiltered list.
                m_PopupDlg.Opened += PopupDlg_Opened;
                m_PopupDlg.Padding = 1.0;
                m_PopupDlg.PopupView.ShowFooter = false;
                m_PopupDlg.PopupView.ShowHeader = false;
                m_PopupDlg.PopupView.IsVisible = false;
                m_PopupDlg.PopupView.WidthRequest = Width_1;
                m_PopupDlg.PopupView.HeightRequest = Height_1;
                Frame frMain = new Frame();
                frMain.Padding = 1;
                frMain.BorderColor = Color.Black;
                StackLayout slMain = new StackLayout();
                slMain.BackgroundColor = Color.LightGoldenrodYellow;
                slMain.Padding = new Thickness(2, 1, 2, 1);

                // Label #####
                Label lblHead = new Label();
                lblHead.Text = "Post Selection List";
                lblHead.HorizontalOptions = LayoutOptions.Fill;
                lblHead.VerticalOptions = LayoutOptions.Start;
                lblHead.HorizontalTextAlignment = TextAlignment.Center;
                lblHead.VerticalTextAlignment = TextAlignment.Center;
                lblHead.BackgroundColor = Color.Maroon;
                lblHead.TextColor = Color.White;
                lblHead.FontSize = Device.GetNamedSize(NamedSize.Medium, lblHead);
                lblHead.FontAttributes = FontAttributes.Bold;
                lblHead.HeightRequest = 40;
                slMain.Children.Add(lblHead);

                FrSearch = new Frame();
                FrSearch.Padding = 1.0;
                FrSearch.BorderColor = Color.Red;
                FrSearch.CornerRadius = 30;
                FrSearch.BackgroundColor = Color.White;
                FrSearch.HorizontalOptions = LayoutOptions.Fill;
                FrSearch.VerticalOptions = LayoutOptions.Start;
                slMain.Children.Add(FrSearch);
                {
                    Entry tbxSearch = new Entry();
                    tbxSearch.HeightRequest = 40;
                    tbxSearch.HorizontalOptions = LayoutOptions.FillAndExpand;
                    tbxSearch.Margin = new Thickness(1, 0, 1, 0);
                    tbxSearch.Keyboard = Keyboard.Text;
                    tbxSearch.FontSize = Device.GetNamedSize(NamedSize.Small, tbxSearch);
                    tbxSearch.TextChanged += SearchBox_TextChanged;
                    m_txtSearchTextBox = tbxSearch;
                    FrSearch.Content = tbxSearch;
                }
                {
                    ListView lv = new ListView();
                    m_lv = lv;
                    lv.HorizontalOptions = LayoutOptions.Fill;
                    lv.VerticalOptions = LayoutOptions.StartAndExpand;
                    lv.HasUnevenRows = true;
                    lv.SeparatorColor = Color.Black;
                    // The factory runs per item, so every row gets its own ViewCell and label from
                    // GetListViewRowStructure.
                    lv.ItemTemplate = new Xamarin.Forms.DataTemplate(() =>
                    {
                        return GetListViewRowStructure();
                    });
                    // Removing the handler before adding it keeps a single subscription. On this
                    // newly created ListView the removal has nothing to remove.
                    lv.ItemTapped -= new EventHandler<ItemTappedEventArgs>(lv_ItemTapped);
                    lv.ItemTapped += new EventHandler<ItemTappedEventArgs>(lv_ItemTapped);
                    slMain.Children.Add(lv);
                }

                {
                    StackLayout slBtns = new StackLayout();
                    slBtns.VerticalOptions = LayoutOptions.End;
                    slBtns.HorizontalOptions = LayoutOptions.Fill;
                    slBtns.Orientation = StackOrientation.Horizontal;
                    slBtns.Padding = 1.0;
                    slBtns.Spacing = 1.0;


                    Button btnCancel = new Button();
                    m_btnCancel = btnCancel;
                    btnCancel.Text = "Cancel";
                    btnCancel.HorizontalOptions = LayoutOptions.FillAndExpand;
                    btnCancel.Clicked += btnCancel_Clicked;
                    slBtns.Children.Add(btnCancel);
                    slMain.Children.Add(slBtns);
                }
                // The template returns the same slMain instance on every call, so the one layout
                // built here, and the m_ fields pointing at its controls, is reused for each
                // opening.
                m_PopupDlg.PopupView.ContentTemplate = new DataTemplate(() =>
                {
                    return slMain;
                });
                bReturn = true;
            }
            catch (Exception e)
            {
                bReturn = false;
                eStr_Retu = e.Message + " Error Occurred In PostMaster.CreateHelpScreen().";
            }
            return bReturn;
        }
        ViewCell GetListViewRowStructure()
        {
            ViewCell retuCell = new ViewCell();
            Grid grid = new Grid();
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.RowSpacing = 1.0;
            grid.ColumnSpacing = 1.0;
            retuCell.View = grid;
            // Employee Name (Post Name)
            Label lbl = new Label();
            lbl.VerticalTextAlignment = TextAlignment.Center;
            lbl.HorizontalOptions = LayoutOptions.FillAndExpand;
            // The label text is set when the row's DataRowView is bound: EMPNAME "A" with POSTNAME
            // "P1" shows "A (P1)". The clear row's EMPNAME of ' ' trims to empty, so it shows "(<
            // Clear >)".
            lbl.BindingContextChanged += (object sender, EventArgs e) =>
            {
                if (sender == null)
                {
                    return;
                }
                Label lblRow = sender as Label;
                if (lblRow == null) return;
                DataRowView dR = lblRow.BindingContext as DataRowView;
                if (dR == null) return;
                string Str = WelbeNia.NullTo.Str(dR["EMPNAME"]).Trim();
                lblRow.Text = Str + (Str == "" ? "" : " ") + "(" + WelbeNia.NullTo.Str(dR["POSTNAME"]).Trim() + ")";
            };
            lbl.HeightRequest = 35;
            grid.Children.Add(lbl, 0, 0);

            return retuCell;
        }
        /// <summary>
        /// e.Item is a DataRowView because the item source is the table's DefaultView. Exceptions
        /// from the selection callback are swallowed so the popup is still dismissed. Unlike
        /// Cancel, this path leaves both callbacks in place.
        /// </summary>
        void lv_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            SelectedItemInfo SeliInfo = new SelectedItemInfo();
            try
            {
                DataRowView dR = e.Item as DataRowView;
                if (dR == null)
                {
                    return;
                }
                SeliInfo.ItemIsSelected = true;
                SeliInfo.PostRid = WelbeNia.NullTo.Str(dR["RID"]);
                SeliInfo.PostName = WelbeNia.NullTo.Str(dR["POSTNAME"]);
                SeliInfo.EmpName = WelbeNia.NullTo.Str(dR["EMPNAME"]);
                try
                {
                    m_CloseOnSelDlg?.Invoke(SeliInfo);
                }
                catch
                {
                }
                m_PopupDlg.Dismiss();
            }
            catch (Exception ex)
            {
                string Str = ex.Message;
            }
        }
        private void btnCancel_Clicked(object sender, EventArgs e)
        {


            // The popup is dismissed first, then the cancel callback runs. Both callbacks are then
            // dropped, so a later Show must supply new ones.
            m_PopupDlg.Dismiss();
            try
            {
                m_CloseOnCancelDlg?.Invoke();
            }
            catch
            {
            }
            m_CloseOnCancelDlg = null;
            m_CloseOnSelDlg = null;
        }

        private void PopupDlg_Opened(object sender, EventArgs e)
        {
            // Clearing the text can also raise TextChanged, which runs SetFilter with an empty
            // string. The explicit reset below guarantees an unfiltered view either way.
            m_txtSearchTextBox.Text = "";
            m_dTblPostMst.DefaultView.RowFilter = "";
            // Setting the source to null and then back to the same view makes the ListView pick up
            // the changed rows.
            m_lv.ItemsSource = null;
            m_lv.ItemsSource = m_dTblPostMst.DefaultView;
            m_lv.Focus();
        }
        void SearchBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            SetFilter(e.NewTextValue);
        }

        void SetFilter(string Requested_Filter_String_1)
        {
            System.Collections.Generic.List<string> lstFilter = null;
            String Col_Name;
            string Filter_Str = "";
            try
            {
                // A DataView expression that joins post and employee name with a space, so a
                // search term can match either one. ISNULL keeps a missing name from turning the
                // whole expression null.
                Col_Name = "ISNULL(POSTNAME, '') + ' ' + ISNULL(EMPNAME,'')";
                lstFilter = WelbeNia.Util.GetListOfStringForRowFilterLikeOperator(Requested_Filter_String_1);
                if (lstFilter.Count > 0)
                {
                    foreach (string Str in lstFilter)
                    {
                        // Each search term adds another AND-ed LIKE test, so every term must
                        // appear somewhere: the terms "ab" and "cd" give "... LIKE '%ab%' AND ...
                        // LIKE '%cd%'". When there are no terms the filter stays empty and all
                        // rows show.
                        Filter_Str = Filter_Str + (Filter_Str == "" ? "" : " AND ") + Col_Name + " LIKE '%" + Str + "%'";
                    }
                }

                // If building or applying the filter throws, the catch below leaves the previous
                // filter and binding as they were.
                m_dTblPostMst.DefaultView.RowFilter = Filter_Str;
                m_lv.ItemsSource = null;
                m_lv.ItemsSource = m_dTblPostMst.DefaultView;
            }
            catch (Exception)
            {

            }
        }
    }
}
