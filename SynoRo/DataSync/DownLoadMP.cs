/*
 * Downloads a range of daily plan records, each with its cities and calls, from a web service and
 * replaces the matching local MP, MPCITY and MPCALL rows with them. DownLoadData must run first.
 * It validates the request, fixes the date range in m_sDate/m_eDate, posts the request as UTF-8
 * JSON and keeps the parsed reply in m_RetuVal. WriteData then reads those three fields. For each
 * downloaded day it deletes the stored plan with that date and inserts the new one inside its own
 * transaction. Failures come back as an ErrInfo rather than an exception, and GetLatestDcrDate is
 * a separate static lookup on the DCR table.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace SynoRo.DataSync
{
    public class DownLoadMP
    {
        #region User Defined Classes
        /// <summary>
        /// Request body: the whole object is serialized to JSON, so the login info and both dates
        /// go to the server, and the two dates also become the local range that WriteData reloads.
        /// </summary>
        public class InputPara
        {
            public LoginInfo logininfo;
            public JSonDate fromdate;
            public JSonDate todate;
        }

        /// <summary>
        /// Server reply: errinfo is the server's own status and becomes DownLoadData's result, and
        /// lov holds one record per plan day.
        /// </summary>
        public class MpRetuVal
        {
            public ErrInfo errinfo;
            public List<MpRetuValRecord> lov;
        }

        /// <summary>
        /// One plan day: acdate decides which stored MP row it replaces, the scalar fields fill the
        /// new MP row, and the two lists become its MPCITY and MPCALL child rows.
        /// </summary>
        public class MpRetuValRecord
        {
            public JSonDate acdate;
            public string wtrid;
            public int workat;
            public string postridjw1;
            public string postridjw2;
            public string postridjw3;
            public string postridjw4;
            public List<MpCity> lstmpcity;
            public List<MpCall> lstmpcall;
        }

        /// <summary>
        /// One call of a plan day; calltime is written to the database with two decimals.
        /// </summary>
        public class MpCall
        {
            public int calltype;
            public string drrid;
            public string chemrid;
            public double calltime;
            public string postridjw1;
            public string postridjw2;
            public string postridjw3;
            public string postridjw4;
        }

        public class MpCity
        {
            public string cityrid;
        }
        #endregion

        /// <summary>
        /// Set by DownLoadData and read by WriteData; it stays null until a reply has been parsed,
        /// and WriteData refuses to run while it is null.
        /// </summary>
        MpRetuVal m_RetuVal;
        /// <summary>
        /// Inclusive bounds built from the request in DownLoadData; WriteData selects the stored MP
        /// rows that fall between them.
        /// </summary>
        DateTime m_sDate;
        DateTime m_eDate;

        #region Methods
        /// <summary>
        /// Validates Ip_1, posts it to the Mp endpoint under url_1 and parses the reply into
        /// m_RetuVal. On success the result is the server's errinfo object itself. A local failure
        /// yields errcode UserDefined with a description, or PostData when the post itself fails.
        /// The response is closed in finally on every path, including early returns.
        /// </summary>
        public ErrInfo DownLoadData(string url_1, InputPara Ip_1)
        {
            ErrInfo returnValue = new ErrInfo();
            System.Net.HttpWebResponse response = null;
            try
            {
                string strResponse, strErr, strIp;
                byte[] bArrRequestBuff;

                if (Ip_1 == null)
                {
                    returnValue.errcode = UtilDataSync.ErrCode.UserDefined;
                    returnValue.errdesc = "Input Para Is Null.";
                    return returnValue;
                }

                if (Ip_1.logininfo == null || Ip_1.fromdate == null || Ip_1.todate == null)
                {
                    returnValue.errcode = UtilDataSync.ErrCode.UserDefined;
                    returnValue.errdesc = "Input Para LoginInfo Or Date Range Is Null.";
                    return returnValue;
                }

                // new DateTime throws ArgumentOutOfRangeException for impossible parts such as
                // month 13 or day 30 in February. That case is reported here with the exception's
                // message instead of reaching the outer catch.
                try
                {
                    m_sDate = new DateTime(Ip_1.fromdate.year, Ip_1.fromdate.month, Ip_1.fromdate.day);
                    m_eDate = new DateTime(Ip_1.todate.year, Ip_1.todate.month, Ip_1.todate.day);
                }
                catch (Exception excp_1)
                {
                    returnValue.errcode = UtilDataSync.ErrCode.UserDefined;
                    returnValue.errdesc = excp_1.Message + " Error Occurred While Trying To Create Data Range From Input Para.";
                    return returnValue;
                }

                if (!WelbeNia.WebApi.SerializeInJSon(Ip_1, out strIp, out strErr))
                {
                    returnValue.errcode = UtilDataSync.ErrCode.UserDefined;
                    returnValue.errdesc = strErr + " Error Occurred While Trying To Create JSON From Input Para.";
                    return returnValue;
                }

                // The JSON text is sent as UTF-8 bytes, the form PostData takes.
                bArrRequestBuff = Encoding.UTF8.GetBytes(strIp);

                // Ensures exactly one slash before the service path: a base ending in "/" is kept
                // as is, and any other base gets one appended. An empty or null url_1 throws here,
                // and the outer catch turns that into a UserDefined error.
                if (url_1.Substring(url_1.Length - 1) != "/")
                {
                    url_1 += "/";
                }

                url_1 += "DownloadData.svc/Mp";

                if (!WelbeNia.WebApi.PostData(url_1, bArrRequestBuff, out response, out strErr))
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

                // Only a reply that parses, is non-null and carries errinfo passes these checks; a
                // reply without errinfo is reported as a failure.
                if (!WelbeNia.WebApi.DeSerializeFromJSon<MpRetuVal>(strResponse, out m_RetuVal, out strErr))
                {
                    returnValue.errcode = UtilDataSync.ErrCode.UserDefined;
                    returnValue.errdesc = strErr + " Error Occurred While Trying To Create Monthly Plan From Web Response.";
                    return returnValue;
                }

                if (m_RetuVal == null)
                {
                    returnValue.errcode = UtilDataSync.ErrCode.UserDefined;
                    returnValue.errdesc = "Can't Create List Of Daily Plan From Response String.";
                    return returnValue;
                }

                if (m_RetuVal.errinfo == null)
                {
                    returnValue.errcode = UtilDataSync.ErrCode.UserDefined;
                    returnValue.errdesc = "Web Server Has Returned Null Error Info.";
                    return returnValue;
                }

                // The server's ErrInfo is returned unchanged, so the caller sees whatever code and
                // text the server set.
                returnValue = m_RetuVal.errinfo;
            }
            catch (Exception excp_1)
            {
                returnValue.errcode = UtilDataSync.ErrCode.UserDefined;
                returnValue.errdesc = excp_1.Message + " Error Occurred In DownLoadMP.DownLoadData().";
            }
            finally
            {
                WelbeNia.WebApi.WebResponse_Close(response);
            }

            return returnValue;
        }

        /// <summary>
        /// Writes the downloaded days into the local database through dAcc_1, giving each record
        /// its own transaction. In that transaction the stored plan with the same date is deleted
        /// together with its cities and calls. A new MP row with a fresh GUID and its child rows is
        /// then inserted and committed. Records committed before a failure stay written, the
        /// failing one returns an error, and the finally block passes dAcc_1 to
        /// RollBackTransaction.
        /// </summary>
        public ErrInfo WriteData(SelnoFen.DataAccess dAcc_1)
        {
            ErrInfo returnValue = new ErrInfo();
            try
            {
                System.Data.DataTable dt;
                string strQry, strErr, strGetAllRids, strIdInt;
                bool bDelFlag;
                string mpGuid;
                DateTime mpDcrDateDb;
                int City_DispOrd, Call_DispOrd;

                if (m_RetuVal == null)
                {
                    returnValue.errcode = UtilDataSync.ErrCode.UserDefined;
                    returnValue.errdesc = "Data Is Not Downloaded";
                    return returnValue;
                }

                // Loads the stored plans in the requested range once, ordered by date, and each
                // downloaded record is matched against this table below. The table is not
                // refreshed after the deletions.
                strQry = "SELECT GUID, ACDATE FROM MP " +
                        " WHERE ACDATE >= '" + m_sDate.ToString("yyyy-MM-dd") + "' AND " +
                        " ACDATE <= '" + m_eDate.ToString("yyyy-MM-dd") + "' Order By ACDATE";

                if (!dAcc_1.GetDataTable(strQry, out dt, out strErr))
                {
                    returnValue.errcode = UtilDataSync.ErrCode.UserDefined;
                    returnValue.errdesc = strErr + " Error Occurred While Trying To Create Table Of Daily Plan IDs.";
                    return returnValue;
                }

                // A null lov throws here and ends in the outer catch.
                foreach (MpRetuValRecord rec in m_RetuVal.lov)
                {
                    bDelFlag = false;
                    // The record's date as a DateTime: it is both the match key against the stored
                    // rows and the ACDATE written into the new MP row.
                    mpDcrDateDb = UtilDataSync.JSonDate2Date(rec.acdate);

                    //start the transasction
                    if (!dAcc_1.BeginTrans(out strErr))
                    {
                        returnValue.errcode = UtilDataSync.ErrCode.UserDefined;
                        returnValue.errdesc = strErr + " Error Occurred While Trying To Start Local Database Transaction.";
                        return returnValue;
                    }

                    //check whether any record needed to be deleted
                    foreach (System.Data.DataRow dr in dt.Rows)
                    {
                        if (WelbeNia.NullTo.DateTime(dr["ACDATE"]) == mpDcrDateDb)
                        {
                            // Only the first stored row with this date is removed: its MP row and
                            // the MPCITY and MPCALL rows linked by MPGUID go, and then the loop
                            // stops.
                            bDelFlag = true;

                            strQry = "DELETE FROM MP WHERE GUID = '" + WelbeNia.NullTo.Str(dr["GUID"]) + "'";

                            if (!dAcc_1.ExecuteQuery(strQry, out strErr))
                            {
                                returnValue.errcode = UtilDataSync.ErrCode.UserDefined;
                                returnValue.errdesc = strErr + " Error Occurred While Trying To Remove Day Planing Record Of Date " + mpDcrDateDb.ToString("dd/MM/yyyy");
                                return returnValue;
                            }

                            strQry = "DELETE FROM MPCITY WHERE MPGUID = '" + WelbeNia.NullTo.Str(dr["GUID"]) + "'";

                            if (!dAcc_1.ExecuteQuery(strQry, out strErr))
                            {
                                returnValue.errcode = UtilDataSync.ErrCode.UserDefined;
                                returnValue.errdesc = strErr + " Error Occurred While Trying To Remove Day Plannig City Record Of Date " + mpDcrDateDb.ToString("dd/MM/yyyy");
                                return returnValue;
                            }

                            strQry = "DELETE FROM MPCALL WHERE MPGUID = '" + WelbeNia.NullTo.Str(dr["GUID"]) + "'";

                            if (!dAcc_1.ExecuteQuery(strQry, out strErr))
                            {
                                returnValue.errcode = UtilDataSync.ErrCode.UserDefined;
                                returnValue.errdesc = strErr + " Error Occurred While Trying To Remove Day Plannig Call Record Of Date " + mpDcrDateDb.ToString("dd/MM/yyyy");
                                return returnValue;
                            }

                            break;
                        }
                        else if (bDelFlag)
                        {
                            break;
                        }
                    }

                    // The new plan key is a GUID with its hyphens stripped, 32 hex digits; it
                    // links the MP row to its city and call rows.
                    mpGuid = System.Guid.NewGuid().ToString().Replace("-", "");

                    //Inser Statements
                    //Day Plan Master Table
                    strGetAllRids = "GUID";
                    // Column names and values are built as two parallel lists. Each column
                    // appended to strGetAllRids needs its value appended to strIdInt at the same
                    // position, or the INSERT pairs the wrong values with columns.
                    strIdInt = "'" + mpGuid + "'";

                    strGetAllRids = strGetAllRids + ",ACDATE";
                    // The date is written as yyyy-MM-dd text.
                    strIdInt = strIdInt + ",'" + mpDcrDateDb.ToString("yyyy-MM-dd") + "'";

                    strGetAllRids = strGetAllRids + ",WTRID";
                    strIdInt = strIdInt + "," + WelbeNia.Util.StringValue4Db(rec.wtrid, true);

                    strGetAllRids = strGetAllRids + ",WORKAT";
                    // workat is an int and is written as a bare number, without quotes.
                    strIdInt = strIdInt + "," + rec.workat.ToString();

                    strGetAllRids = strGetAllRids + ",POSTRIDJW1";
                    strIdInt = strIdInt + "," + WelbeNia.Util.StringValue4Db(rec.postridjw1, true);

                    strGetAllRids = strGetAllRids + ",POSTRIDJW2";
                    strIdInt = strIdInt + "," + WelbeNia.Util.StringValue4Db(rec.postridjw2, true);

                    strGetAllRids = strGetAllRids + ",POSTRIDJW3";
                    strIdInt = strIdInt + "," + WelbeNia.Util.StringValue4Db(rec.postridjw3, true);

                    strGetAllRids = strGetAllRids + ",POSTRIDJW4";
                    strIdInt = strIdInt + "," + WelbeNia.Util.StringValue4Db(rec.postridjw4, true);

                    strQry = "INSERT INTO MP (" + strGetAllRids + ") VALUES (" + strIdInt + ")";
                    if (!dAcc_1.ExecuteQuery(strQry, out strErr))
                    {
                        returnValue.errcode = UtilDataSync.ErrCode.UserDefined;
                        returnValue.errdesc = strErr + " Error Occurred While Trying To Insert/Update Records In Day Plannig Table.";
                        return returnValue;
                    }

                    ////City
                    City_DispOrd = 0;
                    // DISPORD numbers the cities from 1 in list order, so three cities get 1, 2
                    // and 3. A null lstmpcity throws here and ends in the outer catch.
                    foreach (MpCity city in rec.lstmpcity)
                    {
                        City_DispOrd = City_DispOrd + 1;

                        strGetAllRids = "MPGUID";
                        strIdInt = "'" + mpGuid + "'";

                        strGetAllRids = strGetAllRids + ",CITYRID";
                        // A null cityrid is written as an empty string, and each single quote is
                        // doubled so the value stays inside its quotes: a'b becomes 'a''b'.
                        strIdInt = strIdInt + ",'" + (city.cityrid ?? "").Replace("'", "''") + "'";

                        strGetAllRids = strGetAllRids + ",DISPORD";
                        strIdInt = strIdInt + "," + City_DispOrd.ToString();

                        strQry = "INSERT INTO MPCITY (" + strGetAllRids + ") VALUES (" + strIdInt + ")";

                        if (!dAcc_1.ExecuteQuery(strQry, out strErr))
                        {
                            returnValue.errcode = UtilDataSync.ErrCode.UserDefined;
                            returnValue.errdesc = strErr + " Error Occurred While Trying To Add Day Planning City Records.";
                            return returnValue;
                        }
                    }

                    ////Call
                    Call_DispOrd = 0;
                    // Calls are numbered the same way, counting from 1 separately from the cities.
                    foreach (MpCall call in rec.lstmpcall)
                    {
                        Call_DispOrd = Call_DispOrd + 1;

                        strGetAllRids = "MPGUID";
                        strIdInt = "'" + mpGuid + "'";

                        strGetAllRids = strGetAllRids + ",CALLTYPE";
                        strIdInt = strIdInt + "," + call.calltype.ToString();

                        strGetAllRids = strGetAllRids + ",DRRID";
                        strIdInt = strIdInt + "," + WelbeNia.Util.StringValue4Db(call.drrid, true);

                        strGetAllRids = strGetAllRids + ",CHEMRID";
                        strIdInt = strIdInt + "," + WelbeNia.Util.StringValue4Db(call.chemrid, true);

                        strGetAllRids = strGetAllRids + ",CALLTIME";
                        // Invariant culture keeps a period as the decimal separator in the SQL
                        // text whatever the machine's culture, so 2.5 becomes 2.50.
                        strIdInt = strIdInt + "," + call.calltime.ToString("0.00", CultureInfo.InvariantCulture);

                        strGetAllRids = strGetAllRids + ",POSTRIDJW1";
                        strIdInt = strIdInt + "," + WelbeNia.Util.StringValue4Db(call.postridjw1, true);

                        strGetAllRids = strGetAllRids + ",POSTRIDJW2";
                        strIdInt = strIdInt + "," + WelbeNia.Util.StringValue4Db(call.postridjw2, true);

                        strGetAllRids = strGetAllRids + ",POSTRIDJW3";
                        strIdInt = strIdInt + "," + WelbeNia.Util.StringValue4Db(call.postridjw3, true);

                        strGetAllRids = strGetAllRids + ",POSTRIDJW4";
                        strIdInt = strIdInt + "," + WelbeNia.Util.StringValue4Db(call.postridjw4, true);

                        strGetAllRids = strGetAllRids + ",DISPORD";
                        strIdInt = strIdInt + "," + Call_DispOrd.ToString();

                        strQry = "INSERT INTO MPCALL (" + strGetAllRids + ") VALUES (" + strIdInt + ")";

                        if (!dAcc_1.ExecuteQuery(strQry, out strErr))
                        {
                            returnValue.errcode = UtilDataSync.ErrCode.UserDefined;
                            returnValue.errdesc = strErr + " Error Occurred While Trying To Add Day Planning Call Records.";
                            return returnValue;
                        }
                    }

                    //commit the transaction
                    if (!dAcc_1.CommitTrans(ref strErr))
                    {
                        returnValue.errcode = UtilDataSync.ErrCode.UserDefined;
                        returnValue.errdesc = strErr + " Error Occurred While Trying To Commit Local Database Transaction.";
                        return returnValue;
                    }
                }
            }
            catch (Exception excp_1)
            {
                returnValue.errcode = UtilDataSync.ErrCode.UserDefined;
                returnValue.errdesc = excp_1.Message + " Error Occurred In DownLoadChemistMaster.WriteData().";
            }
            finally
            {
                // Runs on every exit, including early returns made while a transaction is open.
                WelbeNia.UtildAcc.RollBackTransaction(dAcc_1);
            }

            return returnValue;
        }
        
        /// <summary>
        /// Returns the latest ACDATE in DCR that is not after LatestDateUpto_1, with the bound
        /// written as yyyy-MM-dd. MAX yields a single row even when nothing matches, and its value
        /// goes through NullTo.DateTime. If the query fails or anything throws, the result is
        /// DateTime.MinValue.
        /// </summary>
        public static DateTime GetLatestDcrDate(DateTime LatestDateUpto_1, SelnoFen.DataAccess dAcc_1)
        {
            DateTime dateTimeReturn = DateTime.MinValue;

            try
            {
                string strQry;
                string strErr;

                System.Data.DataTable dt;
                strQry = "SELECT MAX(ACDATE) AS ACDATE FROM DCR WHERE ACDATE <= '" + LatestDateUpto_1.ToString("yyyy-MM-dd") + "'";
                if (dAcc_1.GetDataTable(strQry, out dt, out strErr))
                {
                    dateTimeReturn = WelbeNia.NullTo.DateTime(dt.Rows[0]["ACDATE"]);
                }
            }
            catch (Exception)
            {
            }

            return dateTimeReturn;
        }
        #endregion Methods
    }
}
