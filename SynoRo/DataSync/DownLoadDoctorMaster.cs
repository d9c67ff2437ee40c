using System;
using System.Collections.Generic;
using System.Data;
using WelbeNia;

namespace SynoRo.DataSync
{
    /// <summary>
    /// Mirrors the server's doctor list into DRMST the same way the city master does. DownLoadData
    /// must run first to fill m_RetuVal.
    /// </summary>
    public class DownLoadDoctorMaster
    {
        /// <summary>
        /// Shape of the service reply: the server's error info plus the list of doctor records.
        /// </summary>
        public class DrMstRetuVal
        {
            public ErrInfo errinfo;
            public List<DrMstRetuValRecord> lov;
            public DrMstRetuVal() { }
        }
        public class DrMstRetuValRecord
        {
            public string rid;
            public string mdlno;
            public string drname;
            public string gender;
            public string degname;
            public string spname;
            public string prname;
            public string add1;
            public string add2;
            public string add3;
            public string area;
            public string city;
            public string pin;
            public string tel;
            public string mobile;
            public string email;
            public string visittime;
            public int holiday;
            public int drtype;
            public int noofvisit;
            public string nopperday;
            public string regno;
            public string drcatrid;
            public string drcatname;
            public DrMstRetuValRecord() { }
        }

        private DrMstRetuVal m_RetuVal;
        /// <summary>
        /// Returns the server's errinfo when the request and parsing succeed. m_RetuVal is kept for
        /// WriteData even if that errinfo reports a server-side error.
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
                // An empty url_1 throws in Substring, and the catch below turns that into a
                // UserDefined error.
                if (url_1.Substring(url_1.Length - 1, 1) != "/")
                {
                    url_1 = url_1 + "/";
                }
                url_1 = url_1 + "DownloadData.svc/Drmst";

                if (WelbeNia.WebApi.PostData(url_1, bArrLoginInfo_1, out hwResponse, out sErrMsg) == false)
                {
                    // Only a failed request gets the PostData code. Read and parse failures are
                    // reported as UserDefined.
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
                    errInfo.errdesc = sErrMsg + " Error Occurred While Trying To Create List Of Doctors From Web Response.";
                    return errInfo;
                }
                if (m_RetuVal == null)
                {
                    errInfo.errcode = UtilDataSync.ErrCode.UserDefined;
                    errInfo.errdesc = "Can't Create List Of Doctors From Response String.";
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
                errInfo.errdesc = e.Message + " Error Occurred In DownLoadDoctorMaster.DownLoadData().";
            }
            finally
            {
                // Runs on every path, even when PostData failed and no response was obtained.
                WelbeNia.WebApi.WebResponse_Close(hwResponse);
            }
            return errInfo;
        }
        /// <summary>
        /// Upserts by RID and then removes local doctors the server no longer lists. No delete
        /// happens unless every insert or update succeeded. A failure part way through leaves the
        /// earlier writes in the table.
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
                // This snapshot is taken before any write. DISTINCT keeps one row per RID, which
                // the break in the match loop relies on.
                string sSql = "SELECT DISTINCT RID FROM DRMST ";
                string sErrMsg;
                if (dAcc_1.GetDataTable(sSql, out dt, out sErrMsg) == false)
                {
                    errInfo.errcode = UtilDataSync.ErrCode.UserDefined;
                    errInfo.errdesc = sErrMsg + " Error Occurred While Trying To Create Table Of Doctor Master IDs.";
                    return errInfo;
                }
                #endregion - Create Data Table From Local Database
                // Each key here must have a matching fill line below. A key with no fill keeps its
                // empty string and produces "COL=" in the UPDATE and an empty slot in the INSERT
                // values.
                Dictionary<string, string> di = new Dictionary<string, string>();
                di.Add("RID", "");
                di.Add("MDLNO", "");
                di.Add("DRNAME", "");
                di.Add("GENDER", "");
                di.Add("DEGNAME", "");
                di.Add("SPNAME", "");
                di.Add("PRNAME", "");
                di.Add("ADD1", "");
                di.Add("ADD2", "");
                di.Add("ADD3", "");
                di.Add("AREA", "");
                di.Add("CITY", "");
                di.Add("PIN", "");
                di.Add("TEL", "");
                di.Add("MOBILE", "");
                di.Add("EMAIL", "");
                di.Add("VISITTIME", "");
                di.Add("HOLIDAY", "");
                di.Add("DRTYPE", "");
                di.Add("NOOFVISIT", "");
                di.Add("NOPPERDAY", "");
                di.Add("REGNO", "");
                di.Add("DRCATRID", "");
                di.Add("DRCATNAME", "");
                // A null lov throws at this point, before any delete, and is reported by the
                // catch. An empty lov leaves every local doctor to be deleted.
                foreach (DrMstRetuValRecord rec in m_RetuVal.lov)
                {
                    bool bMatchFound = false;
                    #region - Fill Column Values To Insert/Update
                    di["RID"] = SqlLiteral.Quote(rec.rid);
                    di["MDLNO"] = WelbeNia.Util.StringValue4Db(rec.mdlno, true);
                    di["DRNAME"] = WelbeNia.Util.StringValue4Db(rec.drname, true);
                    di["GENDER"] = WelbeNia.Util.StringValue4Db(rec.gender, true);
                    di["DEGNAME"] = WelbeNia.Util.StringValue4Db(rec.degname, true);
                    di["SPNAME"] = WelbeNia.Util.StringValue4Db(rec.spname, true);
                    di["PRNAME"] = WelbeNia.Util.StringValue4Db(rec.prname, true);
                    di["ADD1"] = WelbeNia.Util.StringValue4Db(rec.add1, true);
                    di["ADD2"] = WelbeNia.Util.StringValue4Db(rec.add2, true);
                    di["ADD3"] = WelbeNia.Util.StringValue4Db(rec.add3, true);
                    di["AREA"] = WelbeNia.Util.StringValue4Db(rec.area, true);
                    di["CITY"] = WelbeNia.Util.StringValue4Db(rec.city, true);
                    di["PIN"] = WelbeNia.Util.StringValue4Db(rec.pin, true);
                    di["TEL"] = WelbeNia.Util.StringValue4Db(rec.tel, true);
                    di["MOBILE"] = WelbeNia.Util.StringValue4Db(rec.mobile, true);
                    di["EMAIL"] = WelbeNia.Util.StringValue4Db(rec.email, true);
                    di["VISITTIME"] = WelbeNia.Util.StringValue4Db(rec.visittime, true);
                    // The integer fields are written unquoted. Every other field, NOPPERDAY
                    // included since it is a string in the record, goes through StringValue4Db.
                    di["HOLIDAY"] = rec.holiday.ToString();
                    di["DRTYPE"] = rec.drtype.ToString();
                    di["NOOFVISIT"] = rec.noofvisit.ToString();
                    di["NOPPERDAY"] = WelbeNia.Util.StringValue4Db(rec.nopperday, true);
                    di["REGNO"] = WelbeNia.Util.StringValue4Db(rec.regno, true);
                    di["DRCATRID"] = WelbeNia.Util.StringValue4Db(rec.drcatrid, true);
                    di["DRCATNAME"] = WelbeNia.Util.StringValue4Db(rec.drcatname, true);
                    #endregion - Fill Column Values To Update

                    #region - Remove Server IDs From Local Database Table
                    foreach (DataRow r in dt.Rows)
                    {
                        // This is an ordinal, case-sensitive comparison. A matched row is only
                        // marked Deleted in dt, which records that the server still has it. A
                        // repeated RID in lov finds no unmarked row the second time and is sent as
                        // an INSERT.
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
                        sSql = "UPDATE DRMST SET ";
                        foreach (string s in di.Keys)
                        {
                            // RID itself is in the SET list, assigned its own value.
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
                            // Names and values are appended in the same loop, so column N always
                            // lines up with value N.
                            sColList = sColList + (sColList.Trim() == "" ? "" : ",") + s;
                            sValueList = sValueList + (sValueList.Trim() == "" ? "" : ",") + di[s];
                        }
                        sSql = "INSERT INTO DRMST (" + sColList + ") VALUES (" + sValueList + ")";
                        #endregion - Create Query To Insert
                    }
                    if (dAcc_1.ExecuteQuery(sSql, out sErrMsg) == false)
                    {
                        errInfo.errcode = UtilDataSync.ErrCode.UserDefined;
                        errInfo.errdesc = sErrMsg + " Error Occurred While Trying To Insert/Update Records In Doctor Master Table.";
                        return errInfo;
                    }
                }

                #region - Delete Additional Records In Local Table, Which Are Not Available In Server
                // Unmarked rows are local doctors the server reply did not mention.
                foreach (DataRow r in dt.Rows)
                {
                    if (r.RowState != DataRowState.Deleted)
                    {
                        sSql = "DELETE FROM DRMST WHERE RID = " + SqlLiteral.Quote(NullTo.Str(r["RID"]));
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
                errInfo.errdesc = e.Message + " Error Occurred In DownLoadDoctorMaster.WriteData().";
            }
            return errInfo;
        }
    }   // public class DownLoadDoctorMaster
}
