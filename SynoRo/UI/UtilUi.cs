/*
 * Static data and layout helpers used by the UI. Most run a query through a DataAccess
 * GetDataTable call and copy columns out with NullTo. Some report failure as false plus a message;
 * others return empty or default values. DeleteOldDcr uses a stored key value so that its cleanup
 * of DCR records runs at most once per calendar day.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

using Xamarin.Forms;

using WelbeNia;
using SelnoFen;
using SynoRo.SelectionListDialog;

namespace SynoRo.UI
{
    public static class UtilUi
    {
        /// <summary>
        /// Returns the distinct city RIDs recorded for one DCR. The list is non-null even on
        /// failure, and a null DcrRid_1 is queried as an empty string.
        /// </summary>
        public static bool GetListOfCityRidFromDcrCity(string DcrRid_1, out List<string> lstCityRid_Retu, out string eStr_Retu)
        {
            DataTable dTbl = null;
            string Qry = "";

            lstCityRid_Retu = new List<string>();
            eStr_Retu = "";

            try
            {                
                Qry = "SELECT DISTINCT GEORIDCITY FROM DCRCITY WHERE DCRGUID = '" + (DcrRid_1 ?? "").Replace("'", "''") + "'";
                if (RunTimeConfig.g_dAcc.GetDataTable(Qry, out dTbl, out eStr_Retu) == false)
                    return false;

                foreach (DataRow dr in dTbl.Rows)
                {
                    lstCityRid_Retu.Add(WelbeNia.NullTo.Str(dr["GEORIDCITY"]));
                }

                return true;
            }
            catch (Exception e)
            {
                eStr_Retu = e.Message + "\nError Occurred In GetListOfCityRidFromDcrCity().";
                return false;
            }
        }

        /// <summary>
        /// Returns the distinct city names for a DCR, joined through CITYMST. Only rows whose
        /// NOTWORKED flag is 0 are included.
        /// </summary>
        public static bool GetListOfCityNameFromDcrCity(string DcrRid_1, out List<string> lstCityRid_Retu, out string eStr_Retu)
        {
            DataTable dTbl = null;
            string Qry = "";

            lstCityRid_Retu = new List<string>();
            eStr_Retu = "";

            try
            {
                Qry = "SELECT DISTINCT CITYMST.CITYNAME AS CITYNAME " +
                    " FROM DCRCITY " +
                    " INNER JOIN CITYMST ON (DCRCITY.CITYRID = CITYMST.RID) " +
                    " WHERE DCRCITY.DCRGUID = '" + (DcrRid_1 ?? "").Replace("'", "''") + "' AND " +
                    " DCRCITY.NOTWORKED = 0";
                if (RunTimeConfig.g_dAcc.GetDataTable(Qry, out dTbl, out eStr_Retu) == false)
                    return false;

                foreach (DataRow dr in dTbl.Rows)
                {
                    lstCityRid_Retu.Add(WelbeNia.NullTo.Str(dr["CITYNAME"]));
                }

                return true;
            }
            catch (Exception e)
            {
                eStr_Retu = e.Message + "\nError Occurred In GetListOfCityRidFromDcrCity().";
                return false;
            }
        }

        /// <summary>
        /// Reads the post marked ISSELF. The LEFT JOIN yields one row per child post, or one row
        /// with a null RIDCHILDPOST when there are none. HasChild therefore follows whether the
        /// first row has a child RID. On a failed query or no rows, the defaults set above remain.
        /// </summary>
        public static void GetSelfPostInfo(DataAccess dAcc_1, out string PostRid_Retu, out string PostName_Retu,
            out bool HasChild_Retu, out int SfmLineNo_Retu)
        {
            PostRid_Retu = "";
            PostName_Retu = "";
            HasChild_Retu = false;
            SfmLineNo_Retu = 0;

            try
            {
                string qry = "SELECT M.RID AS RID, M.POSTNAME AS POSTNAME, M.SFMLINENO AS SFMLINENO, CPM.RID AS RIDCHILDPOST " +
                    " FROM  (SELECT RID, POSTNAME, SFMLINENO FROM POSTMST WHERE ISSELF = 1) M " +
                    " LEFT JOIN POSTMST CPM ON(M.RID = CPM.PRID)";
                string eStr = "";
                DataTable dTblSelfPostInfo = null;
                if (dAcc_1.GetDataTable(qry, out dTblSelfPostInfo, out eStr) == false)
                    return;
                if (dTblSelfPostInfo.Rows.Count <= 0)
                    return;

                DataRow r = dTblSelfPostInfo.Rows[0];
                PostRid_Retu = WelbeNia.NullTo.Str(r["RID"]);
                PostName_Retu = WelbeNia.NullTo.Str(r["POSTNAME"]);
                HasChild_Retu = (r.IsNull("RIDCHILDPOST")) ? false : true;
                SfmLineNo_Retu = WelbeNia.NullTo.Int32(r["SFMLINENO"]);
            }
            catch
            {
                PostRid_Retu = "";
                HasChild_Retu = false;
            }
        }

        /// <summary>
        /// Walks RowDefinitions with a counter until it reaches the zero-based index. An index
        /// outside the range changes nothing.
        /// </summary>
        public static void SetGridRowHeight(Grid Grid_1, int RowNo_Zero_Base_1, GridLength RowHeight_1)
        {
            int RowNoFromOne = 0;

            foreach (RowDefinition v in Grid_1.RowDefinitions)
            {
                if (RowNo_Zero_Base_1 == RowNoFromOne)
                {
                    v.Height = RowHeight_1;
                    break;
                }
                RowNoFromOne++;
            }

            return;
        }

        /// <summary>
        /// Returns false, leaving SfmLineNo_Retu at -1, if the query fails or no post has that RID.
        /// Name fields are trimmed.
        /// </summary>
        public static bool GetPostInfo(string PostRid_1, DataAccess dAcc_1, out string PostName_Retu,
            out string EmpName_Retu, out int SfmLineNo_Retu)
        {
            PostName_Retu = "";
            EmpName_Retu = "";
            SfmLineNo_Retu = -1;
            try
            {
                string sqlQ = "SELECT POSTNAME, EMPNAME, SFMLINENO FROM POSTMST WHERE RID='" + (PostRid_1 ?? "").Replace("'", "''") + "'";
                string eStr = "";
                DataTable dTbl = null;

                if (dAcc_1.GetDataTable(sqlQ, out dTbl, out eStr) == false)
                    return false;

                if (dTbl.Rows.Count <= 0)
                    return false;

                DataRow r = dTbl.Rows[0];
                PostName_Retu = WelbeNia.NullTo.Str(r["POSTNAME"]).Trim();
                EmpName_Retu = WelbeNia.NullTo.Str(r["EMPNAME"]).Trim();
                SfmLineNo_Retu = WelbeNia.NullTo.Int32(r["SFMLINENO"]);

                return true;
            }
            catch (Exception eObj1)
            {
                return false;
            }
        }

        /// <summary>
        /// Runs at most once per day. The stored date (dd/MM/yyyy, en-GB) is compared with today,
        /// and the method returns if today is not later. An empty stored value counts as
        /// DateTime.MinValue. Today's date is saved before deleting, so a failed delete is not
        /// retried that day. A malformed stored date throws, is caught, and skips the cleanup. The
        /// private connection is closed in finally.
        /// </summary>
        public static void DeleteOldDcr()
        {
            DataAccess dAcc = null;
            string qry = "", eStr = "";
            System.Globalization.CultureInfo _CI = System.Globalization.CultureInfo.GetCultureInfo("en-GB");

            try
            {
                dAcc = UtildAcc.GetNew_Opened_dAcc(RunTimeConfig.g_dAcc);
                if (UtilKeyValPair.GetKeyValue(dAcc, "OLDDCRDELETEON", out string okVal, out eStr) == false)
                    return;
                DateTime DeleteEveryDayAfter = DateTime.MinValue;
                if (!string.IsNullOrWhiteSpace(okVal))
                    DeleteEveryDayAfter = Convert.ToDateTime(okVal, _CI);
                if (DateTime.Now.Date<= DeleteEveryDayAfter)
                    return;

                UtilKeyValPair.SaveValue(dAcc, "OLDDCRDELETEON", DateTime.Now.Date.ToString("dd/MM/yyyy", _CI), out eStr);

                // Selects DCRs before a fixed cut-off date, and DCRs that are submitted and
                // flagged as uploaded, ordered oldest first.
                qry = "SELECT DCR.GUID AS GUID " +
                    " FROM DCR " +
                    " WHERE (DCR.ACDATE <= '2020-07-31') OR " +
                    " (DCR.SUBMITDATE IS NOT NULL AND DCR.UPDTFLG = " + ((int)DataObj.UpdtFlgEnum.UpLoaded).ToString() + ") Order By DCR.ACDATE";
                if (dAcc.GetDataTable(qry, out DataTable dtDcr, out eStr) == false)
                    return;
                foreach (DataRow dr in dtDcr.Rows)
                {
                    var strGUID = WelbeNia.NullTo.Str(dr["GUID"]);
                    DataObj.DoDCR.Delete(strGUID);
                }
                return;
            }
            catch (Exception eObj1)
            {
                return;
            }
            finally
            {
                WelbeNia.UtildAcc.ClosedAcc(dAcc);
            }
            
        }

        /// <summary>
        /// Returns the RID of the first city flagged ISHQCITY. It returns "" if the query fails, no
        /// city is flagged, or anything throws.
        /// </summary>
        public static string GetHQCity(SelnoFen.DataAccess dAcc_1)
        {
            try
            {
                string Qry = "SELECT RID FROM CITYMST WHERE ISHQCITY=1", eStr = "";
                if (dAcc_1.GetDataTable(Qry, out DataTable dtb, out eStr) == false)
                    return "";
                if (dtb.Rows.Count <= 0)
                    return "";
                return WelbeNia.NullTo.Str(dtb.Rows[0]["RID"]);
            }
            catch
            {
                return "";
            }
        }
    }
}
