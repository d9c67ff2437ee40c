/*
 * A list view cell shows one city row: a name label, a dotted label that opens a city picker
 * dialog, Worked and NightHolt switches, and a red X that deletes the row. The binding context is
 * a row id string. On binding, the cell reads the name and flags for that id from the shared
 * dtDcrCity table, and user changes are written back to it. The parent must set dtDcrCity,
 * ParentListView and DataSource before rows bind; the dialog and the category delegate are
 * optional. An empty id marks a blank row, and choosing a city on it adds a table row and puts the
 * new id into DataSource in place of the empty entry.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;

// Class handles the listview cell for the name-date field lists

namespace SynoRo.UI
{
    internal class CityViewCell : ViewCell
    {
        /// <summary>
        /// Returns the current work type category; only its comparison with FieldWork is used, when
        /// the dialog opens.
        /// </summary>
        public delegate int GetWtCateDelegate();
        private Label lblDtGeoRidCity;
        private Label lblDtGeoRidCityHelp;
        private Switch swDtWorked;
        private Switch swDtNightHolt;
        private Label lblDtDel;
        /// <summary>
        /// True while the constructor or binding sets control values, so the Toggled events raised
        /// by those assignments do not write back to the table.
        /// </summary>
        private bool m_InInit;

        // Data items, can be accessed by the parent control and other external objects
        private string m_IdNo = "";
        /// <summary>
        /// Read in OnBindingContextChanged without a null check, so it must be assigned before the
        /// cell is bound.
        /// </summary>
        public SynoRo.DataObj.DoDCRCity dtDcrCity;
        public ListView ParentListView = null;
        public ObservableCollection<string> DataSource = null;             // Control Datasource, the Listview will have the same datasource
        public SynoRo.SelectionListDialog.CityMaster Sel_Dlg_CityMaster;
        public GetWtCateDelegate GetWtCateDelegateHandler;

        public CityViewCell()
        {
            m_InInit = true;
            Grid    grid;

            // Five columns: the name fills the remaining width, the launcher gets 40, each switch
            // 70 and the delete mark 30.
            grid = new Grid { RowSpacing = 1, ColumnSpacing = 1 };
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = 40 });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = 70 });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = 70 });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = 30 });
            View = grid;

            // City Name
            lblDtGeoRidCity = new Label()
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.Center
            };
            lblDtGeoRidCity.FontSize = Device.GetNamedSize(NamedSize.Small, lblDtGeoRidCity);
            grid.Children.Add(lblDtGeoRidCity, 0, 0);

            // City Name control launcher
            lblDtGeoRidCityHelp = new Label();
            lblDtGeoRidCityHelp.HorizontalOptions = LayoutOptions.Start;
            lblDtGeoRidCityHelp.VerticalOptions = LayoutOptions.Center;
            lblDtGeoRidCityHelp.Text = ".....";
            lblDtGeoRidCityHelp.FontSize = Device.GetNamedSize(NamedSize.Large, lblDtGeoRidCityHelp);
            lblDtGeoRidCityHelp.FontAttributes = FontAttributes.Bold;
            grid.Children.Add(lblDtGeoRidCityHelp, 1, 0);

            // Tapping the dots opens the city selection dialog.
            var clickCaseCapHeader = new TapGestureRecognizer();
            clickCaseCapHeader.Tapped += lblDtGeoRidCityHelp_Tapped;
            lblDtGeoRidCityHelp.GestureRecognizers.Add(clickCaseCapHeader);

            // Worked Switch
            swDtWorked = new Switch()
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Center,
                WidthRequest = 70
            };
            swDtWorked.Toggled += swDtWorked_Toggled;
            grid.Children.Add(swDtWorked, 2, 0);

            // NightHolt Switch
            swDtNightHolt = new Switch()
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Center,
                WidthRequest = 70
            };
            swDtNightHolt.Toggled += swDtNightHolt_Toggled;
            grid.Children.Add(swDtNightHolt, 3, 0);

            // Delete row control
            lblDtDel = new Label()
            {
                Text = "X"
            };
            lblDtDel.FontSize = Device.GetNamedSize(NamedSize.Large, lblDtDel);
            lblDtDel.FontAttributes = FontAttributes.Bold;
            lblDtDel.TextColor = Color.Red;
            lblDtDel.VerticalTextAlignment = TextAlignment.Center;
            lblDtDel.HorizontalTextAlignment = TextAlignment.Center;
            grid.Children.Add(lblDtDel, 4, 0);
            var ClickDel = new TapGestureRecognizer();
            ClickDel.Tapped += lblDtDel_Tapped;
            lblDtDel.GestureRecognizers.Add(ClickDel);

            m_InInit = false;
        }  // CityViewCell

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            try
            {
                m_InInit = true;
                // The row id comes from the binding context, converted with NullTo.Str.
                m_IdNo = WelbeNia.NullTo.Str(BindingContext);
                lblDtGeoRidCity.Text = dtDcrCity.getCityName(m_IdNo);
                swDtNightHolt.IsToggled = dtDcrCity.getNightHolt(m_IdNo);
                // The table stores a not-worked flag, so the switch shows its inverse: not-worked
                // true gives a switch that is off.
                swDtWorked.IsToggled = !dtDcrCity.getNotWorked(m_IdNo);
                EnableDisableSubControls();
            }
            finally
            {
                // Clearing the flag in finally keeps later user toggles working even if a getter
                // throws.
                m_InInit = false;
            }
        }  // OnBindingContextChanged

        private void EnableDisableSubControls()
        {
            try
            {
                // A blank or whitespace id has no table row behind it, so both switches are
                // disabled.
                swDtNightHolt.IsEnabled = m_IdNo.Trim() != "";
                swDtWorked.IsEnabled = m_IdNo.Trim() != "";
            }
            catch
            {
            }
        } // EnableDisableSubControls

        private void swDtWorked_Toggled(object sender, ToggledEventArgs e)
        {
            // If we are working inside the initializer, just exit
            if (m_InInit)
                return;

            // Switch on means worked, so the stored not-worked value is its negation.
            dtDcrCity.setNotWorked(m_IdNo, !e.Value);
        } // swDtWorked_Toggled

        private void swDtNightHolt_Toggled(object sender, ToggledEventArgs e)
        {
            string s_city;
            int idx;
            bool changedFromFalseToTrue;

            // If we are working inside the initializer, just exit
            if (m_InInit) return;

            // From the table find the city which has night halt set to TRUE
            changedFromFalseToTrue = !dtDcrCity.getNightHolt(m_IdNo);
            // The old value is read before this write, so a toggle to true that does not change
            // the stored value skips the clearing below.
            dtDcrCity.setNightHolt(m_IdNo, e.Value);
            if (e.Value && changedFromFalseToTrue)
            {
                // Only one city may hold night halt, so every other row is cleared. Ids are
                // indexed from 1 to Count inclusive; with Count 3, the ids at 1, 2 and 3 are
                // visited.
                for (idx = 1; idx <= dtDcrCity.Count(); idx++)
                {
                    s_city = dtDcrCity.IdNo(idx);
                    if (s_city != m_IdNo)
                        dtDcrCity.setNightHolt(s_city, false);
                }

                // Force update the listview items
                idx = DataSource.IndexOf(m_IdNo);
                // Setting ItemsSource to null and back rebuilds the cells, so the other rows
                // rebind and show their cleared switches.
                ParentListView.ItemsSource = null;
                ParentListView.ItemsSource = DataSource;
            }
        } // swDtNightHolt_Toggled


        private void lblDtDel_Tapped(object sender, EventArgs e)
        {
            // A blank row has nothing to delete, and if the table refuses the removal, DataSource
            // is left alone so the row stays visible.
            if (m_IdNo.Trim() == "")
                return;
            if (!dtDcrCity.Remove(m_IdNo))
                return;
            // Removing the id from the shared collection removes the row from the list view.
            DataSource.Remove(m_IdNo);
        } // lblDtDel_Tapped

        private void lblDtGeoRidCityHelp_Tapped(object sender, EventArgs e)
        {
            // With no delegate set, the category stays 0.
            int curWtCate = 0;
            if (Sel_Dlg_CityMaster == null)
                return;
            if (GetWtCateDelegateHandler != null)
                curWtCate = GetWtCateDelegateHandler();

            // The dialog gets whether the category is FieldWork, and it calls back CitySelected.
            Sel_Dlg_CityMaster.Show(curWtCate == (int)DataObj.WorkTypeCateEnum.FieldWork, CitySelected, null);
        } // lblDtGeoRidCityHelp_Tapped

        private void CitySelected(SelectionListDialog.CityMaster.SelectedItemInfo selItem_1)
        {
            string s_IdNo = "";
            int idxOfNewRow = 0;
            bool addedRow = false;

            // Exit if not selected or selected but contains no city
            if (selItem_1 == null || !selItem_1.ItemIsSelected || string.IsNullOrWhiteSpace(selItem_1.GeoRidCity))
                return;

            // On a blank row a new table row is created. If the blank row sits at index 2 and Add
            // returns "7", DataSource[2] becomes "7".
            if (m_IdNo.Trim() == "")
            {
                // Add a row
                s_IdNo = dtDcrCity.Add();
                if (string.IsNullOrWhiteSpace(s_IdNo))
                    return;
                // The index is looked up before m_IdNo is overwritten, while DataSource still
                // holds the old empty id.
                idxOfNewRow = DataSource.IndexOf(m_IdNo);
                m_IdNo = s_IdNo;
                addedRow = true;
            }

            dtDcrCity.setCityRid(m_IdNo, selItem_1.GeoRidCity);

            if (addedRow)
            {
                // Assigning into the observable collection raises a replace notification, which
                // the list view uses to rebind that position with the new id.
                DataSource[idxOfNewRow] = m_IdNo;
            }
            else
            {
                // If the row existed previously, then just change the city name
                lblDtGeoRidCity.Text = dtDcrCity.getCityName(m_IdNo);
            }
        } // CitySelected
    }  // CityViewCell class
} // namespace
