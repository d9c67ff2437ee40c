/*
 * Downloads the work type master list from a web service and mirrors it into the local WTMST
 * table. DownLoadData posts the login bytes to the service, reads the JSON reply and keeps it in
 * m_RetuVal; WriteData then reads that field, so a successful DownLoadData must come first.
 * WriteData updates rows whose RID already exists, inserts new ones, and deletes local rows the
 * download no longer lists.
 */
using WelbeNia;
using System;
using System.Collections.Generic;
using System.Data;
using System.Net;

namespace SynoRo.DataSync
{
    public class DownLoadWorkTypeMaster
    {
        /// <summary>
        /// Shape of the service reply: the server's own error info plus the list of work type
        /// records.
        /// </summary>
        public class WtMstRetuVal
        {
            public ErrInfo errinfo;
            public List<WtMstRetuValRecord> lov;
        }
        /// <summary>
        /// One downloaded work type; each field feeds the WTMST column of the same name in
        /// WriteData.
        /// </summary>
        public class WtMstRetuValRecord
        {
            public string rid;
            public string wtname;
            public string wtcode;
            public int wtcate;
            public int reqmincallcheck;
            public int noofmincall;
        }

        /// <summary>
        /// Set by DownLoadData and read by WriteData; it stays null until a reply has been
        /// deserialized, and WriteData refuses to run while it is null.
        /// </summary>
        WtMstRetuVal m_RetuVal;


        public ErrInfo DownLoadData(string url_1, byte[] bArrLoginInfo_1)
        {
            ErrInfo eInfo;
            HttpWebResponse oHttpWebResp = null;
            string WebResponseString;

            eInfo = new ErrInfo();

            try
            {
                // Adds a slash only when missing, so a base ending in "api" or "api/" both become
                // "api/DownloadData.svc/WtMst". An empty url_1 makes Substring throw, which the
                // catch below reports.
                if (url_1.Substring(url_1.Length - 1, 1) != "/")
                {
                    url_1 += "/";
                }
                url_1 += "DownloadData.svc/WtMst";

                // WebApi fills errdesc on failure, so the messages below are appended to its text
                // rather than replacing it.
                if (!WebApi.PostData(url_1, bArrLoginInfo_1, out oHttpWebResp, out eInfo.errdesc))
                {
                    eInfo.errcode = UtilDataSync.ErrCode.PostData;
                    eInfo.errdesc += " Error Occurred While Trying To Post Request To Get Data.";
                    // Leaving the try through goto still runs the finally block, so the response
                    // is closed on every exit.
                    goto ExitFunction;
                }

                if (!WebApi.WebResponse_Get_Response_String(oHttpWebResp, out WebResponseString, out eInfo.errdesc))
                {
                    eInfo.errcode = UtilDataSync.ErrCode.UserDefined;
                    eInfo.errdesc += " Error Occurred While Trying To Retrieve Response String.";
                    goto ExitFunction;
                }

                if (!WebApi.DeSerializeFromJSon<WtMstRetuVal>(WebResponseString, out m_RetuVal, out eInfo.errdesc))
                {
                    eInfo.errcode = UtilDataSync.ErrCode.UserDefined;
                    eInfo.errdesc += " Error Occurred While Trying To Create List Of Work Types From Web Response.";
                    goto ExitFunction;
                }
                if (m_RetuVal == null)
                {
                    eInfo.errcode = UtilDataSync.ErrCode.UserDefined;
                    eInfo.errdesc = "Can't Create List Of Work Types From Response String.";
                    goto ExitFunction;
                }
                if (m_RetuVal.errinfo == null)
                {
                    eInfo.errcode = UtilDataSync.ErrCode.UserDefined;
                    eInfo.errdesc = "Web Server Has Returned Null Error Info.";
                    goto ExitFunction;
                }
                // On success the server's errinfo becomes the result, so a server-side error code
                // reaches the caller even though transport and parsing worked.
                eInfo = m_RetuVal.errinfo;

            }
            catch (Exception e)
            {
                eInfo.errcode = UtilDataSync.ErrCode.UserDefined;
                eInfo.errdesc = e.Message + " Error Occurred In DownLoadWorkTypeMaster.DownLoadData().";
            }
            finally
            {
                // Runs on every path; oHttpWebResp may still be null if the post failed.
                WelbeNia.WebApi.WebResponse_Close(oHttpWebResp);
            }

            ExitFunction:
            return eInfo;
        }
        public ErrInfo WriteData(SelnoFen.DataAccess dAcc_1)
        {
            ErrInfo eInfo = new ErrInfo();
            try
            {
                // Guards against calling WriteData before a successful DownLoadData.
                if (m_RetuVal == null)
                {
                    eInfo.errcode = UtilDataSync.ErrCode.UserDefined;
                    eInfo.errdesc = "Data Is Not Downloaded";
                    goto ExitFunction;
                }

                string sqlQry;
                DataTable Dt1;
                string DbErrStr;

                // Snapshot of existing IDs. Matching rows are marked deleted in memory as records
                // arrive, so whatever stays unmarked at the end is no longer on the server.
                sqlQry = "SELECT DISTINCT RID FROM WTMST";

                if (!dAcc_1.GetDataTable(sqlQry, out Dt1, out DbErrStr))
                {
                    eInfo.errcode = UtilDataSync.ErrCode.UserDefined;
                    eInfo.errdesc = DbErrStr + " Error Occurred While Trying To Create Table Of Work Type Master IDs.";
                    goto ExitFunction;
                }

                // Column names map to ready-made SQL literals: quoted text for strings and plain
                // digits for the integers. The same keys are reused for every record, only their
                // values change.
                Dictionary<string, string> mapper = new Dictionary<string, string>();

                mapper.Add("RID", "");
                mapper.Add("WTNAME", "");
                mapper.Add("WTCODE", "");
                mapper.Add("WTCATE", "");
                mapper.Add("REQMINCALLCHECK", "");
                mapper.Add("NOOFMINCALL", "");

                foreach (WtMstRetuValRecord rec in m_RetuVal.lov)
                {
                    bool isPresent = false;

                    mapper["RID"] = QuoteSql(rec.rid);
                    mapper["WTNAME"] = (WelbeNia.Util.StringValue4Db(rec.wtname, true));
                    mapper["WTCODE"] = (WelbeNia.Util.StringValue4Db(rec.wtcode, true));
                    mapper["WTCATE"] = (rec.wtcate).ToString();
                    mapper["REQMINCALLCHECK"] = (rec.reqmincallcheck).ToString();
                    mapper["NOOFMINCALL"] = (rec.noofmincall).ToString();

                    foreach (DataRow Dr in Dt1.Rows)
                    {
                        // A row marked deleted belongs to an earlier record, and reading a field
                        // of a deleted DataRow throws, so it is skipped.
                        if (Dr.RowState == DataRowState.Deleted)
                        {
                            continue;
                        }

                        // Delete only marks the in-memory row; nothing is removed from the
                        // database here. If the download repeats an RID, the second occurrence
                        // finds the row already marked and takes the INSERT branch.
                        if (NullTo.Str(Dr["RID"]) == rec.rid)
                        {
                            Dr.Delete();
                            isPresent = true;
                            break;
                        }
                    }

                    if (isPresent)//Update
                    {
                        string prefix = "";

                        // For RID A1 and three minimum calls this yields UPDATE WTMST SET
                        // RID='A1',WTNAME=...,NOOFMINCALL=3 WHERE RID = 'A1'.
                        sqlQry = "UPDATE WTMST SET ";
                        foreach (string key in mapper.Keys)
                        {
                            sqlQry = sqlQry + prefix + key + "=" + mapper[key];
                            prefix = ",";
                        }
                        sqlQry = sqlQry + " WHERE RID = " + QuoteSql(rec.rid);

                    }
                    else//Insert
                    {
                        string fldNames, fldValues;

                        fldNames = "";
                        fldValues = "";
                        foreach (string key in mapper.Keys)
                        {
                            // A comma is added only once the list is non-empty, giving
                            // "RID,WTNAME,..." and matching "'A1',...,3". Both lists come from the
                            // same loop, so names and values stay aligned.
                            fldNames = fldNames + (fldNames.Trim() == "" ? "" : ",") + key;
                            fldValues = fldValues + (fldValues.Trim() == "" ? "" : ",") + mapper[key];
                        }

                        sqlQry = "INSERT INTO WTMST (" + fldNames + ") VALUES (" + fldValues + ")";
                    }

                    // Stops at the first failing statement. No transaction is opened here, so
                    // statements already run stay applied.
                    if (!dAcc_1.ExecuteQuery(sqlQry, out DbErrStr))
                    {
                        eInfo.errcode = UtilDataSync.ErrCode.UserDefined;
                        eInfo.errdesc = DbErrStr + " Error Occurred While Trying To Insert/Update Records In Work Type Master Table.";
                        goto ExitFunction;
                    }
                }
                // Rows still unmarked are local IDs absent from the download, and each is deleted
                // from WTMST.
                foreach (DataRow Dr in Dt1.Rows)
                {
                    if (Dr.RowState == DataRowState.Deleted)
                    {
                        continue;
                    }
                    sqlQry = "DELETE FROM WTMST WHERE RID = " + QuoteSql(NullTo.Str(Dr["RID"]));
                    if (!dAcc_1.ExecuteQuery(sqlQry, out DbErrStr))
                    {
                        eInfo.errcode = UtilDataSync.ErrCode.UserDefined;
                        eInfo.errdesc = DbErrStr + " Error Occurred While Trying To Delete Additional Records.";
                        goto ExitFunction;
                    }
                }

            }
            catch (Exception e)
            {
                eInfo.errcode = UtilDataSync.ErrCode.UserDefined;
                eInfo.errdesc = e.Message + " Error Occurred In DownLoadWorkTypeMaster.WriteData().";
            }
            ExitFunction:
            return eInfo;
        }

        /// <summary>
        /// Wraps the value in single quotes and doubles any quote inside, so it's becomes 'it''s';
        /// null becomes ''.
        /// </summary>
        static string QuoteSql(string value_1)
        {
            return "'" + (value_1 ?? "").Replace("'", "''") + "'";
        }
    }
}
