/*
 * Synchronizes the local POSTMST table with the post list downloaded from the web service.
 * DownLoadData posts the caller's login bytes to the Postmst endpoint and stores the parsed reply
 * in m_RetuVal. WriteData then updates posts whose RID already exists, inserts new ones, and
 * deletes local posts missing from the download. An in-memory table of existing RIDs links those
 * steps: rows are marked deleted as they are matched. The rows still unmarked at the end are the
 * ones removed from the database.
 */
using System;
using System.Collections.Generic;

namespace SynoRo.DataSync
{
    public class DownLoadPostMst
    {
        /// <summary>
        /// Server reply: errinfo becomes DownLoadData's result, and lov holds one record per post.
        /// </summary>
        public class PostMstRetuVal
        {
            public ErrInfo errinfo;
            public List<PostMstRetuValRecord> lov;
        }

        /// <summary>
        /// One post; rid is the key used to match it with an existing POSTMST row.
        /// </summary>
        public class PostMstRetuValRecord
        {
            public string rid;
            public string prid;
            public string postname;
            public string postshname;
            public string orgtreerid;
            public string orgtreename;
            public int sfmlineno;
            public int isself;
            public string empname;
        }

        /// <summary>
        /// Filled by DownLoadData and required by WriteData; null means no reply has been parsed.
        /// </summary>
        PostMstRetuVal m_RetuVal;

        #region Methods
        /// <summary>
        /// Same sequence as the other download methods: normalize url_1, post the login bytes to
        /// the Postmst endpoint, read and parse the reply, and return the server's errinfo. The
        /// response is closed in finally.
        /// </summary>
        public ErrInfo DownLoadData(string url_1, byte[] bArrLoginInfo_1)
        {
            ErrInfo returnValue = new ErrInfo();
            System.Net.HttpWebResponse response = null;
            try
            {
                string strResponse, strErr;

                if (url_1.Substring(url_1.Length - 1) != "/")
                {
                    url_1 += "/";
                }

                url_1 += "DownloadData.svc/Postmst";

                if (!WelbeNia.WebApi.PostData(url_1, bArrLoginInfo_1, out response, out strErr))
                {
                    returnValue.errcode = UtilDataSync.ErrCode.PostData;
                    returnValue.errdesc = strErr + " Error Occurred While Trying To Post Request To Get Data.";
                    return returnValue;
                }

                if (!WelbeNia.WebApi.WebResponse_Get_Response_String(response, out strResponse, out strErr))
                {
                    returnValue.errcode = UtilDataSync.ErrCode.UserDefined;
                    returnValue.errdesc = strErr + " Error Occurred While Trying To Retrieve Response String.";
                    return returnValue;
                }

                if (!WelbeNia.WebApi.DeSerializeFromJSon<PostMstRetuVal>(strResponse, out m_RetuVal, out strErr))
                {
                    returnValue.errcode = UtilDataSync.ErrCode.UserDefined;
                    returnValue.errdesc = strErr + " Error Occurred While Trying To Create List Of Posts From Web Response.";
                    return returnValue;
                }

                if (m_RetuVal == null)
                {
                    returnValue.errcode = UtilDataSync.ErrCode.UserDefined;
                    returnValue.errdesc = "Can't Create List Of Posts From Response String.";
                    return returnValue;
                }

                if (m_RetuVal.errinfo == null)
                {
                    returnValue.errcode = UtilDataSync.ErrCode.UserDefined;
                    returnValue.errdesc = "Web Server Has Returned Null Error Info.";
                    return returnValue;
                }

                returnValue = m_RetuVal.errinfo;
            }
            catch (Exception excp_1)
            {
                returnValue.errcode = UtilDataSync.ErrCode.UserDefined;
                returnValue.errdesc = excp_1.Message + " Error Occurred In DownLoadPostMaster.DownLoadData().";
            }
            finally
            {
                WelbeNia.WebApi.WebResponse_Close(response);
            }

            return returnValue;
        }

        /// <summary>
        /// Upserts each downloaded post by RID and then deletes the leftovers. Example: with stored
        /// RIDs A and B and downloaded B and C, B is updated, C is inserted and A is deleted. No
        /// transaction is opened in this method.
        /// </summary>
        public ErrInfo WriteData(SelnoFen.DataAccess dAcc_1)
        {
            ErrInfo returnValue = new ErrInfo();
            try
            {
                System.Data.DataTable dt;
                string strQry, strErr;

                if (m_RetuVal == null)
                {
                    returnValue.errcode = UtilDataSync.ErrCode.UserDefined;
                    returnValue.errdesc = "Data Is Not Downloaded";
                    return returnValue;
                }

                // Snapshot of the RIDs stored before any change. It is used only in memory, to
                // choose between UPDATE and INSERT and to find the leftovers.
                strQry = "SELECT DISTINCT RID FROM POSTMST";
                if (!dAcc_1.GetDataTable(strQry, out dt, out strErr))
                {
                    returnValue.errcode = UtilDataSync.ErrCode.UserDefined;
                    returnValue.errdesc = strErr + " Error Occurred While Trying To Create Table Of Post Master IDs.";
                    return returnValue;
                }

                System.Collections.Generic.Dictionary<string, string> dic;
                // Sets the column order for both statement shapes; the values are overwritten for
                // every record.
                dic = new System.Collections.Generic.Dictionary<string, string>();
                dic.Add("RID", "");
                dic.Add("PRID", "");
                dic.Add("POSTNAME", "");
                dic.Add("POSTSHNAME", "");
                dic.Add("ORGTREERID", "");
                dic.Add("ORGTREENAME", "");
                dic.Add("SFMLINENO", "");
                dic.Add("ISSELF", "");
                dic.Add("EMPNAME", "");
                bool b;
                string s1, s2;


                foreach (PostMstRetuValRecord pr in m_RetuVal.lov)
                {
                    b = false;
                    // RID is wrapped in quotes with single quotes doubled and null turned into an
                    // empty string. The two int columns are written as bare numbers.
                    dic["RID"] = "'" + (pr.rid ?? "").Replace("'", "''") + "'";
                    dic["PRID"] = WelbeNia.Util.StringValue4Db(pr.prid, true);
                    dic["POSTNAME"] = WelbeNia.Util.StringValue4Db(pr.postname, true);
                    dic["POSTSHNAME"] = WelbeNia.Util.StringValue4Db(pr.postshname, true);
                    dic["ORGTREERID"] = WelbeNia.Util.StringValue4Db(pr.orgtreerid, true);
                    dic["ORGTREENAME"] = WelbeNia.Util.StringValue4Db(pr.orgtreename, true);
                    dic["SFMLINENO"] = pr.sfmlineno.ToString();
                    dic["ISSELF"] = pr.isself.ToString();
                    dic["EMPNAME"] = WelbeNia.Util.StringValue4Db(pr.empname, true);

                    // Looks for a not-yet-matched stored row with the same RID, comparing
                    // ordinally and case-sensitively. dr.Delete() only marks the DataRow in
                    // memory, so later searches and the leftover pass skip that row. If the
                    // download repeats a RID, the second copy finds no unmatched row and is
                    // inserted.
                    foreach (System.Data.DataRow dr in dt.Rows)
                    {
                        // Reading a column of a row marked Deleted throws, so this RowState check
                        // must come before dr["RID"].
                        if (dr.RowState != System.Data.DataRowState.Deleted)
                        {
                            if (WelbeNia.NullTo.Str(dr["RID"]) == pr.rid)
                            {
                                dr.Delete();
                                b = true;
                                break;
                            }
                        }
                    }

                    // Matched: every column, RID included, is set in one UPDATE keyed by RID, and
                    // s1 supplies the comma before each pair after the first.
                    if (b == true)
                    {
                        s1 = "";
                        strQry = "UPDATE POSTMST SET ";
                        foreach (string ss in dic.Keys)
                        {
                            strQry = strQry + s1 + ss + "=" + dic[ss];
                            s1 = ",";
                        }
                        strQry = strQry + " WHERE RID = '" + (pr.rid ?? "").Replace("'", "''") + "'";
                    }
                    else
                    {
                        // Unmatched: the column and value lists are built from the same key order,
                        // with a comma added once each list is non-empty.
                        s1 = "";
                        s2 = "";
                        foreach (string ss in dic.Keys)
                        {
                            s1 = s1 + (s1.Trim() == "" ? "" : ",") + ss;
                            s2 = s2 + (s2.Trim() == "" ? "" : ",") + dic[ss];
                        }
                        strQry = "INSERT INTO POSTMST (" + s1 + ") VALUES (" + s2 + ")";
                    }

                    if (!dAcc_1.ExecuteQuery(strQry, out strErr))
                    {
                        returnValue.errcode = UtilDataSync.ErrCode.UserDefined;
                        returnValue.errdesc = strErr + " Error Occurred While Trying To Insert/Update Records In Post Master Table.";
                        return returnValue;
                    }
                }

                // Rows still not marked Deleted had no downloaded counterpart, so they are removed
                // from POSTMST.
                foreach (System.Data.DataRow dr in dt.Rows)
                {
                    if (dr.RowState != System.Data.DataRowState.Deleted)
                    {
                        strQry = "DELETE FROM POSTMST WHERE RID = '" + (WelbeNia.NullTo.Str(dr["RID"]) ?? "").Replace("'", "''") + "'";

                        if (!dAcc_1.ExecuteQuery(strQry, out strErr))
                        {
                            returnValue.errcode = UtilDataSync.ErrCode.UserDefined;
                            returnValue.errdesc = strErr + " Error Occurred While Trying To Delete Additional Records.";
                            return returnValue;
                        }
                    }
                }
            }
            catch (Exception excp_1)
            {
                returnValue.errcode = UtilDataSync.ErrCode.UserDefined;
                returnValue.errdesc = excp_1.Message + " Error Occurred In DownLoadPostMaster.WriteData().";
            }

            return returnValue;
        }
        #endregion Methods
    }
}
