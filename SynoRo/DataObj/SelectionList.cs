/*
 * Builds in-memory DataTables of posts for selection lists from the POSTMST, DCR and DCRCALL
 * tables. GetReportingPosts walks the post hierarchy downward from a starting post through the
 * PRID parent column. GetJointWorkingRemarkPosts uses that result to keep only those joint-working
 * posts of a DCR that report under the DCR's own post. Both return false with a message in
 * eStr_Retu on failure. Their result columns are created before any query, so an empty result
 * still has its columns.
 */
using SelnoFen;
using WelbeNia;
using System;
using System.Collections.Generic;
using System.Data;

namespace SynoRo.DataObj
{
    public static class SelectionList
    {
        /// <summary>
        /// Returns every post below PostRid_1 at any depth, in breadth-first order, excluding
        /// PostRid_1 itself.
        /// </summary>
        public static bool GetReportingPosts(string PostRid_1, DataAccess dAcc_1, out DataTable dTbl_Retu, out string eStr_Retu)
        {
            DataTable t_dTbl;
            string SqlStr;
            int Indx1 = 0;
            dTbl_Retu = null;
            eStr_Retu = "";

            try
            {
                dTbl_Retu = new DataTable();
                dTbl_Retu.Columns.Add("RID", typeof(string));
                dTbl_Retu.Columns.Add("POSTNAME", typeof(string));
                dTbl_Retu.Columns.Add("ORGTREENAME", typeof(string));
                dTbl_Retu.Columns.Add("SFMLINENO", typeof(int));

                // A blank starting post yields an empty table and true, without reading POSTMST.
                if (string.IsNullOrWhiteSpace(PostRid_1))
                {
                    return true;
                }

                // All posts are loaded once, then scanned in memory for each post visited.
                SqlStr = "SELECT * FROM POSTMST";
                if (dAcc_1.GetDataTable(SqlStr, out t_dTbl, out eStr_Retu) == false)
                {
                    return false;
                }

                string tPostRid;

                List<string> lstStr;

                // lstStr is both the work queue and the set of posts already found. The for loop
                // rereads Count on each pass, so posts appended during a scan are processed later.
                lstStr = new List<string>();
                lstStr.Add(PostRid_1);

                for (Indx1 = 0; Indx1 <= lstStr.Count - 1; Indx1++)
                {
                    foreach (DataRow dr in t_dTbl.Rows)
                    {
                        tPostRid = NullTo.Str(dr["RID"]);

                        // Example: if A is the parent of B and B the parent of C, starting at A
                        // adds B on the first pass and C when B is processed, giving rows B then
                        // C. The IndexOf check stops a post reached twice, or a cycle back to A,
                        // from being added again, so the loop ends.
                        if (NullTo.Str(dr["PRID"]) == lstStr[Indx1] && lstStr.IndexOf(tPostRid) < 0)
                        {
                            DataRow dRow1;
                            dRow1 = dTbl_Retu.Rows.Add();
                            dRow1["RID"] = tPostRid;
                            dRow1["POSTNAME"] = NullTo.Str(dr["POSTNAME"]);
                            dRow1["ORGTREENAME"] = NullTo.Str(dr["ORGTREENAME"]);
                            dRow1["SFMLINENO"] = NullTo.Int32(dr["SFMLINENO"]);
                            lstStr.Add(tPostRid);
                        }
                    }
                }

                return true;
            }
            catch (Exception Ex)
            {
                eStr_Retu = Ex.Message + "\nError Occurred In SelectionList.GetReportingPosts().";
                return false;
            }
        }

        /// <summary>
        /// Returns the distinct joint-working posts named on the calls of one DCR that are
        /// subordinates of the DCR's own post, each with a blank REMARK.
        /// </summary>
        public static bool GetJointWorkingRemarkPosts(string DcrGuid_1, DataAccess dAcc_1, out DataTable dTbl_Retu, out string eStr_Retu)
        {
            dTbl_Retu = null;
            eStr_Retu = "";

            try
            {
                dTbl_Retu = new DataTable();
                dTbl_Retu.Columns.Add("POSTRID", typeof(string));
                dTbl_Retu.Columns.Add("POSTNAME", typeof(string));
                dTbl_Retu.Columns.Add("ORGTREENAME", typeof(string));
                dTbl_Retu.Columns.Add("REMARK", typeof(string));

                string SqlStr;
                DataTable t_dTbl, t_dTbl2;
                // Quotes in the GUID are doubled so it stays inside the SQL string literal, and a
                // null GUID becomes an empty string. Ordering by DISPORD sets the order in which
                // posts are first met.
                SqlStr = "SELECT DCR.POSTRID, DC.POSTRIDJW1, DC.POSTRIDJW2, DC.POSTRIDJW3, DC.POSTRIDJW4 " +
                    " FROM DCR " +
                    " INNER JOIN DCRCALL DC ON (DCR.GUID = DC.DCRGUID ) " +
                    " WHERE DCR.GUID = '" + (DcrGuid_1 ?? "").Replace("'", "''") + "' " +
                    " Order By DC.DISPORD";

                if (dAcc_1.GetDataTable(SqlStr, out t_dTbl, out eStr_Retu) == false)
                {
                    return false;
                }
                if (t_dTbl.Rows.Count <= 0)
                {
                    return true;
                }

                // The DCR's own post is taken from the first joined row.
                if (GetReportingPosts(NullTo.Str(t_dTbl.Rows[0]["POSTRID"]), dAcc_1, out t_dTbl2, out eStr_Retu) == false)
                {
                    return false;
                }
                // With no subordinates, no joint-working post can qualify, so the empty table is
                // returned.
                if (t_dTbl2.Rows.Count <= 0)
                {
                    return true;
                }

                string tPostRid;

                List<string> lstStr;

                lstStr = new List<string>();
                int Indx2;

                foreach (DataRow dr in t_dTbl.Rows)
                {
                    // Checks columns POSTRIDJW1 to POSTRIDJW4 of each call row, in that order.
                    for (Indx2 = 1; Indx2 <= 4; Indx2++)
                    {
                        tPostRid = NullTo.Str(dr["POSTRIDJW" + Indx2.ToString()]);
                        // lstStr keeps each post only at its first occurrence. Example: call 1 has
                        // JW1=X and call 2 has JW1=X and JW3=Y, with X and Y both subordinates;
                        // the result is X then Y. A post that is not a subordinate is skipped, but
                        // it is checked again on later rows.
                        if ((!string.IsNullOrWhiteSpace(tPostRid)) && lstStr.IndexOf(tPostRid) < 0)
                        {
                            foreach (DataRow dr2 in t_dTbl2.Rows)
                            {
                                // Only posts found in the reporting-post table are kept, and their
                                // names come from that table.
                                if (NullTo.Str(dr2["RID"]) == tPostRid)
                                {
                                    lstStr.Add(tPostRid);

                                    DataRow dRow1;
                                    dRow1 = dTbl_Retu.Rows.Add();
                                    dRow1["POSTRID"] = tPostRid;
                                    dRow1["POSTNAME"] = NullTo.Str(dr2["POSTNAME"]);
                                    dRow1["ORGTREENAME"] = NullTo.Str(dr2["ORGTREENAME"]);
                                    dRow1["REMARK"] = "";
                                }
                            }
                        }
                    }
                }
                return true;
            }
            catch (Exception Ex)
            {
                eStr_Retu = Ex.Message + "\nError Occurred In SelectionList.GetJointWorkingRemarkPosts().";
                return false;
            }
        }
    }
}
