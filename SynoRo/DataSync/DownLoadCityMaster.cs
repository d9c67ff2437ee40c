/*
 * Downloads a list of cities from a web service and mirrors it into the local CITYMST table.
 * DownLoadData posts the login bytes to the service, reads the response as JSON and keeps the
 * result in m_RetuVal. WriteData then works from that stored result, so it has to be called after
 * a successful DownLoadData on the same instance. WriteData updates cities whose RID already
 * exists locally, inserts the others, and finally deletes local rows whose RID the server did not
 * send. Both methods report problems through the ErrInfo they return, catching any exceptions
 * themselves.
 */
using System;
using System.Collections.Generic;
using System.Data;
using WelbeNia;

namespace SynoRo.DataSync
{
    public class DownLoadCityMaster
    {
        /// <summary>
        /// Shape of the JSON response: the server's own error info plus the list of city records.
        /// </summary>
        public class CityMasterRetuVal
        {
            public ErrInfo errinfo;
            public List<CityMasterRetuValRecord> lov;
            public CityMasterRetuVal() { }
        }
        /// <summary>
        /// One city as sent by the server; the two int flags are written to the database as their
        /// decimal text.
        /// </summary>
        public class CityMasterRetuValRecord
        {
            public string rid;
            public string cityname;
            public int ispostcity;
            public int ishqcity;

            public CityMasterRetuValRecord() { }
        }

        /// <summary>
        /// Set by the deserialization step of DownLoadData and read by WriteData, which refuses to
        /// run while it is null.
        /// </summary>
        private CityMasterRetuVal m_RetuVal;
        /// <summary>
        /// Returns the server's errinfo when every step succeeds, otherwise a new ErrInfo naming
        /// the step that failed. Each step returns early on failure, so later steps never see a
        /// missing response or string.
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
                // Ensures exactly one slash before the service path, e.g. a base ending in "api"
                // becomes "api/DownloadData.svc/Citymst"; an empty url_1 makes Substring throw,
                // which the catch turns into an error.
                if (url_1.Substring(url_1.Length - 1, 1) != "/")
                {
                    url_1 = url_1 + "/";
                }
                url_1 = url_1 + "DownloadData.svc/Citymst";

                if (WelbeNia.WebApi.PostData(url_1, bArrLoginInfo_1, out hwResponse, out sErrMsg) == false)
                {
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
                    errInfo.errdesc   = sErrMsg + " Error Occurred While Trying To Create List Of Cities From Web Response.";
                    return errInfo;
                }
                // Deserialization can report success and still produce null, so that case is
                // checked separately.
                if (m_RetuVal == null)
                {
                    errInfo.errcode = UtilDataSync.ErrCode.UserDefined;
                    errInfo.errdesc = "Can't Create List Of Cities From Response String.";
                    return errInfo;
                }
                // Without the server's errinfo the caller could not tell a server-side success
                // from a failure.
                if (m_RetuVal.errinfo == null)
                {
                    errInfo.errcode = UtilDataSync.ErrCode.UserDefined;
                    errInfo.errdesc = "Web Server Has Returned Null Error Info.";
                    return errInfo;
                }

                // The server's status becomes the result, so a server-side error reaches the
                // caller while m_RetuVal stays set.
                errInfo = m_RetuVal.errinfo;
            }
            catch (Exception e)
            {
                errInfo.errcode = UtilDataSync.ErrCode.UserDefined;
                errInfo.errdesc = e.Message + " Error Occurred In DownLoadCityMaster.DownLoadData().";
            }
            finally
            {
                // Runs on every path, including the early returns; hwResponse is still null here
                // if posting failed.
                WelbeNia.WebApi.WebResponse_Close(hwResponse);
            }
            return errInfo;
        }
        /// <summary>
        /// Uses a DataTable of local RIDs as a checklist: each matching server record marks its row
        /// deleted in memory only, and rows left unmarked at the end are deleted from the database.
        /// Stops at the first failing query and leaves the earlier changes in place.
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
                // DISTINCT lists each local RID once; this in-memory table is never saved back,
                // and its row deletions only record matches.
                string sSql = "SELECT DISTINCT RID FROM CITYMST";
                string sErrMsg;
                if (dAcc_1.GetDataTable(sSql, out dt, out sErrMsg) == false)
                {
                    errInfo.errcode = UtilDataSync.ErrCode.UserDefined;
                    errInfo.errdesc = sErrMsg + " Error Occurred While Trying To Create Table Of City Master IDs.";
                    return errInfo;
                }
                #endregion - Create Data Table From Local Database
                // The order in which keys are added fixes the column order in both generated
                // statements; the values are overwritten for each record.
                Dictionary<string, string> di = new Dictionary<string, string>();
                di.Add("RID", "");
                di.Add("CITYNAME", "");
                di.Add("ISPOSTCITY", "");
                di.Add("ISHQCITY", "");
                foreach (CityMasterRetuValRecord rec in m_RetuVal.lov)
                {
                    bool bMatchFound = false;
                    #region - Fill Column Values To Insert/Update
                    // Values are stored as ready SQL literals: RID quoted, city name through
                    // StringValue4Db, flags as bare numbers, e.g. ispostcity 1 gives 1.
                    di["RID"] = SqlLiteral.Quote(rec.rid);
                    di["CITYNAME"] = WelbeNia.Util.StringValue4Db(rec.cityname, true);
                    di["ISPOSTCITY"] = rec.ispostcity.ToString();
                    di["ISHQCITY"] = rec.ishqcity.ToString();
                    #endregion - Fill Column Values To Update

                    #region - Remove Server IDs From Local Database Table
                    foreach (DataRow r in dt.Rows)
                    {
                        // Reading a field of a deleted DataRow throws, so deleted rows are
                        // skipped; this also stops a duplicate server RID from matching twice,
                        // which sends its second occurrence to the insert branch.
                        if (r.RowState != DataRowState.Deleted && NullTo.Str(r["RID"]) == rec.rid)
                        {
                            r.Delete();
                            bMatchFound = true;
                            break;
                        }
                    }
                    #endregion - Remove Server IDs From Local Database Table

                    string sColList;
                    // A match means the RID already exists locally, so the row is updated;
                    // otherwise a new row is inserted.
                    if (bMatchFound == true)
                    {
                        #region - Create Query To Update
                        sColList = "";
                        sSql = "UPDATE CITYMST SET ";
                        foreach (string s in di.Keys)
                        {
                            // Builds "RID=<quoted rid>,CITYNAME=...,ISPOSTCITY=1,ISHQCITY=0", with
                            // a comma only before the second and later pairs.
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
                            // The comma is added only once a list is non-empty, giving
                            // "RID,CITYNAME,ISPOSTCITY,ISHQCITY" with the values in the same
                            // order.
                            sColList = sColList + (sColList.Trim() == "" ? "" : ",") + s;
                            sValueList = sValueList + (sValueList.Trim() == "" ? "" : ",") + di[s];
                        }
                        sSql = "INSERT INTO CITYMST (" + sColList + ") VALUES (" + sValueList + ")";
                        #endregion - Create Query To Insert
                    }
                    if (dAcc_1.ExecuteQuery(sSql, out sErrMsg) == false)
                    {
                        errInfo.errcode = UtilDataSync.ErrCode.UserDefined;
                        errInfo.errdesc = sErrMsg + " Error Occurred While Trying To Insert/Update Records In City Master Table.";
                        return errInfo;
                    }
                }

                #region - Delete Additional Records In Local Table, Which Are Not Available In Server
                // Rows still unmarked are local RIDs that no server record matched; if the server
                // list is empty, every local row is deleted.
                foreach (DataRow r in dt.Rows)
                {
                    if (r.RowState != DataRowState.Deleted)
                    {
                        sSql = "DELETE FROM CITYMST WHERE RID = " + SqlLiteral.Quote(NullTo.Str(r["RID"]));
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
                // Any exception, including one from a null city list, ends up here as a
                // user-defined error.
                errInfo.errcode = UtilDataSync.ErrCode.UserDefined;
                errInfo.errdesc = e.Message + " Error Occurred In DownLoadCityMaster.WriteData().";
            }
            return errInfo;
        }
    }   // public class DownLoadCityMaster
}
