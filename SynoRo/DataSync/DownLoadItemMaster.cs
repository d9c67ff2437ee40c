using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using WelbeNia;

namespace SynoRo.DataSync
{
    /// <summary>
    /// Mirrors the server's item list into IMST by RID: an update for known IDs, an insert for new
    /// ones, and a delete for local IDs the server no longer sends. DownLoadData must run before
    /// WriteData.
    /// </summary>
    public class DownLoadItemMaster
    {
        /// <summary>
        /// Shape of the service reply: the server's error info plus the list of item records.
        /// </summary>
        public class ImstRetuVal
        {
            public ErrInfo errinfo;
            public List<ImstRetuValRecord> lov;
            public ImstRetuVal() { }
        }
        public class ImstRetuValRecord
        {
            public string rid;
            public string iname;
            public string ialias;
            public int sfmitemcat;
            public double clqty;
            public ImstRetuValRecord() { }
        }

        private ImstRetuVal m_RetuVal;
        /// <summary>
        /// Returns the server's errinfo when the request and parse succeed. m_RetuVal is kept for
        /// WriteData even when that errinfo reports an error.
        /// </summary>
        public ErrInfo DownLoadData(string url_1, byte[] bArrLoginInfo_1)
        {
            ErrInfo errInfo;
            string sErrMsg;
            string sRetuVal;
            System.Net.HttpWebResponse hwResponse = null;

            errInfo = new ErrInfo();
            try
            {
                // An empty url_1 throws in Substring, and the catch reports it as UserDefined.
                if (url_1.Substring(url_1.Length - 1, 1) != "/")
                {
                    url_1 = url_1 + "/";
                }
                url_1 = url_1 + "DownloadData.svc/Imst";

                if (WelbeNia.WebApi.PostData(url_1, bArrLoginInfo_1, out hwResponse, out sErrMsg) == false)
                {
                    // Only a failed request is tagged PostData. Later failures are tagged
                    // UserDefined.
                    errInfo.errcode = UtilDataSync.ErrCode.PostData;
                    errInfo.errdesc = sErrMsg + " Error Occurred While Trying To Post Request To Get Data.";
                    return errInfo;
                }
                if (WelbeNia.WebApi.WebResponse_Get_Response_String(hwResponse, out sRetuVal, out sErrMsg) == false)
                {
                    errInfo.errcode = UtilDataSync.ErrCode.UserDefined;
                    errInfo.errdesc = sErrMsg + " Error Occurred While Trying To Retrieve Response String.";
                    return errInfo;
                }

                if (WelbeNia.WebApi.DeSerializeFromJSon(sRetuVal, out m_RetuVal, out sErrMsg) == false)
                {
                    errInfo.errcode = UtilDataSync.ErrCode.UserDefined;
                    errInfo.errdesc = sErrMsg + " Error Occurred While Trying To Create List Of Items From Web Response.";
                    return errInfo;
                }
                if (m_RetuVal == null)
                {
                    errInfo.errcode = UtilDataSync.ErrCode.UserDefined;
                    errInfo.errdesc = "Can't Create List Of Items From Response String.";
                    return errInfo;
                }
                if (m_RetuVal.errinfo == null)
                {
                    errInfo.errcode = UtilDataSync.ErrCode.UserDefined;
                    errInfo.errdesc = "Web Server Has Returned Null Error Info.";
                    return errInfo;
                }

                errInfo = m_RetuVal.errinfo;
            }
            catch (Exception e)
            {
                errInfo.errcode = UtilDataSync.ErrCode.UserDefined;
                errInfo.errdesc = e.Message + " Error Occurred In DownLoadItemMaster.DownLoadData().";
            }
            finally
            {
                // Runs on every path, even when no response was obtained.
                WelbeNia.WebApi.WebResponse_Close(hwResponse);
            }
            return errInfo;
        }
        /// <summary>
        /// Deletes run only after every upsert has succeeded. A failure part way through returns
        /// with the earlier writes already applied.
        /// </summary>
        public ErrInfo WriteData(SelnoFen.DataAccess dAcc_1)
        {
            ErrInfo errInfo = new ErrInfo();
            try
            {
                if (m_RetuVal == null)
                {
                    errInfo.errcode = UtilDataSync.ErrCode.UserDefined;
                    errInfo.errdesc = "Data Is Not Downloaded";
                    return errInfo;
                }

                #region - Create Data Table From Local Database
                DataTable dt;
                // Read once, before any write. DISTINCT guarantees at most one row per RID for the
                // match loop.
                string sSql = "SELECT DISTINCT RID FROM IMST";
                string sErrMsg;
                if (dAcc_1.GetDataTable(sSql, out dt, out sErrMsg) == false)
                {
                    errInfo.errcode = UtilDataSync.ErrCode.UserDefined;
                    errInfo.errdesc = sErrMsg + " Error Occurred While Trying To Create Table Of Item Master IDs.";
                    return errInfo;
                }
                #endregion - Create Data Table From Local Database
                Dictionary<string, string> di = new Dictionary<string, string>();
                di.Add("RID", "");
                di.Add("INAME", "");
                di.Add("IALIAS", "");
                di.Add("SFMITEMCAT", "");
                di.Add("CLQTY", "");
                // A null lov throws here, before anything is deleted, and is caught below. An
                // empty lov sends every local item to the delete pass.
                foreach (ImstRetuValRecord rec in m_RetuVal.lov)
                {
                    bool bMatchFound = false;
                    #region - Fill Column Values To Insert/Update
                    di["RID"] = SqlLiteral.Quote(rec.rid);
                    di["INAME"] = WelbeNia.Util.StringValue4Db(rec.iname, true);
                    di["IALIAS"] = WelbeNia.Util.StringValue4Db(rec.ialias, true);
                    // The integer is written unquoted.
                    di["SFMITEMCAT"] = rec.sfmitemcat.ToString();
                    // The invariant culture keeps '.' as the decimal separator under any locale,
                    // so a comma cannot split the value into two SQL values. For example, 2.5
                    // becomes 2.500 and 1.23456 is rounded to 1.235.
                    di["CLQTY"] = rec.clqty.ToString("0.000", CultureInfo.InvariantCulture);
                    #endregion - Fill Column Values To Update

                    #region - Remove Server IDs From Local Database Table
                    foreach (DataRow r in dt.Rows)
                    {
                        // This is an ordinal, case-sensitive match. Delete only marks the row, so
                        // the delete pass below skips it. If the same RID is sent twice, the
                        // second copy finds no unmarked row and is sent as an INSERT.
                        if (r.RowState != DataRowState.Deleted && NullTo.Str(r["RID"]) == rec.rid)
                        {
                            r.Delete();
                            bMatchFound = true;
                            break;
                        }
                    }
                    #endregion - Remove Server IDs From Local Database Table

                    string sColList;
                    if (bMatchFound == true)
                    {
                        #region - Create Query To Update
                        sColList = "";
                        sSql = "UPDATE IMST SET ";
                        foreach (string s in di.Keys)
                        {
                            // RID is also in the SET list and is assigned its current value.
                            sSql = sSql + sColList + s + "=" + di[s];
                            sColList = ",";
                        }
                        sSql = sSql + " WHERE RID = " + SqlLiteral.Quote(rec.rid);
                        #endregion - Create Query To Update
                    }
                    else
                    {
                        #region - Create Query To Insert
                        sColList = "";
                        string sValueList = "";
                        foreach (string s in di.Keys)
                        {
                            // Names and values are built in the same loop, so they stay aligned
                            // whatever order the keys come out in.
                            sColList = sColList + (sColList.Trim() == "" ? "" : ",") + s;
                            sValueList = sValueList + (sValueList.Trim() == "" ? "" : ",") + di[s];
                        }
                        sSql = "INSERT INTO IMST (" + sColList + ") VALUES (" + sValueList + ")";
                        #endregion - Create Query To Insert
                    }
                    if (dAcc_1.ExecuteQuery(sSql, out sErrMsg) == false)
                    {
                        errInfo.errcode = UtilDataSync.ErrCode.UserDefined;
                        errInfo.errdesc = sErrMsg + " Error Occurred While Trying To Insert/Update Records In Item Master Table.";
                        return errInfo;
                    }
                }

                #region - Delete Additional Records In Local Table, Which Are Not Available In Server
                // Rows not marked by the match loop are local items missing from the server reply.
                foreach (DataRow r in dt.Rows)
                {
                    if (r.RowState != DataRowState.Deleted)
                    {
                        sSql = "DELETE FROM IMST WHERE RID = " + SqlLiteral.Quote(NullTo.Str(r["RID"]));
                        if (dAcc_1.ExecuteQuery(sSql, out sErrMsg) == false)
                        {
                            errInfo.errcode = UtilDataSync.ErrCode.UserDefined;
                            errInfo.errdesc = sErrMsg + " Error Occurred While Trying To Delete Additional Records.";
                            return errInfo;
                        }
                    }
                }
                #endregion - Delete Additional Records In Local Table, Which Are Not Available In Server
            }
            catch (Exception e)
            {
                errInfo.errcode = UtilDataSync.ErrCode.UserDefined;
                errInfo.errdesc = e.Message + " Error Occurred In DownLoadItemMaster.WriteData().";
            }
            return errInfo;
        }
    }   // public class DownLoadItemMaster
}
