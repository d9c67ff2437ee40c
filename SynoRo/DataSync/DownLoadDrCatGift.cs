using System;
using System.Collections.Generic;

namespace SynoRo.DataSync
{
    /// <summary>
    /// Replaces the whole DRCATGIFT table with the server's list of category-to-item links. Unlike
    /// the master tables, nothing is matched by key: every row is deleted and the list is
    /// reinserted.
    /// </summary>
    public class DownLoadDrCatGift
    {
        /// <summary>
        /// Shape of the service reply: the server's error info plus the list of link records.
        /// </summary>
        public class DrCatGiftRetuVal
        {
            public ErrInfo errinfo;
            public List<DrCatGiftRetuValRecord> lov;
            public DrCatGiftRetuVal() { }
        }
        public class DrCatGiftRetuValRecord
        {
            public string drcatrid;
            public string irid;
            public JSonDate sdate;
            public JSonDate edate;
            public DrCatGiftRetuValRecord() { }
        }

        private DrCatGiftRetuVal m_RetuVal = null;
        /// <summary>
        /// Returns the server's errinfo after a successful parse. m_RetuVal is kept for WriteData
        /// whatever code that errinfo holds.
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
                // An empty url_1 throws in Substring and ends up in the catch as UserDefined.
                if (url_1.Substring(url_1.Length - 1, 1) != "/")
                {
                    url_1 = url_1 + "/";
                }
                url_1 = url_1 + "DownloadData.svc/DrCatGift";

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
                    errInfo.errdesc = sErrMsg + " Error Occurred While Trying To Create List Of Dr. Category Wise Gift Item From Web Response.";
                    return errInfo;
                }
                if (m_RetuVal == null)
                {
                    errInfo.errcode = UtilDataSync.ErrCode.UserDefined;
                    errInfo.errdesc = "Can't Create List Of Dr. Category & Gigt Item From Response String.";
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
                errInfo.errdesc = e.Message + " Error Occurred In DownLoadDrCatGift.DownLoadData().";
            }
            finally
            {
                // Runs on every path, including when PostData failed.
                WelbeNia.WebApi.WebResponse_Close(hwResponse);
            }
            return errInfo;
        }
        /// <summary>
        /// DownLoadData must have filled m_RetuVal first. Because the table is cleared before
        /// inserting, any failure after the DELETE leaves only the rows inserted so far.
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

                string sErrMsg;
                // Runs before any insert. An empty lov therefore leaves the table empty, and a
                // null lov throws in the loop after the table has already been cleared.
                string sSql = "DELETE FROM DRCATGIFT";
                if (dAcc_1.ExecuteQuery(sSql, out sErrMsg) == false)
                {
                    errInfo.errcode = UtilDataSync.ErrCode.UserDefined;
                    errInfo.errdesc = sErrMsg + "\nError Occurred While Trying To Delete Dr. Category & Gift Item Link";
                    return errInfo;
                }

                Dictionary<string, string> di = new Dictionary<string, string>();
                di.Add("DRCATRID", "");
                di.Add("IRID", "");
                di.Add("SDATE", "");
                di.Add("EDATE", "");
                // Each record is inserted as sent. Repeated pairs are not filtered here.
                foreach (DrCatGiftRetuValRecord rec in m_RetuVal.lov)
                {
                    #region - Fill Column Values To Insert/Update
                    di["DRCATRID"] = SqlLiteral.Quote(rec.drcatrid);
                    di["IRID"] = SqlLiteral.Quote(rec.irid);
                    // Only the date part is written, as a quoted yyyy-MM-dd literal. Any time of
                    // day in the JSonDate is dropped.
                    di["SDATE"] = "'" + UtilDataSync.JSonDate2Date(rec.sdate).ToString("yyyy-MM-dd") + "'";
                    di["EDATE"] = "'" + UtilDataSync.JSonDate2Date(rec.edate).ToString("yyyy-MM-dd") + "'";
                    #endregion - Fill Column Values To Update

                    string sColList, sValueList;
                    #region - Create Query To Insert
                    sColList = "";
                    sValueList = "";
                    foreach (string s in di.Keys)
                    {
                        // Columns and values come from one pass over di, so they stay paired
                        // whatever order the keys are returned in.
                        sColList = sColList + (sColList.Trim() == "" ? "" : ",") + s;
                        sValueList = sValueList + (sValueList.Trim() == "" ? "" : ",") + di[s];
                    }
                    sSql = "INSERT INTO DRCATGIFT (" + sColList + ") VALUES (" + sValueList + ")";
                    #endregion - Create Query To Insert
                    if (dAcc_1.ExecuteQuery(sSql, out sErrMsg) == false)
                    {
                        errInfo.errcode = UtilDataSync.ErrCode.UserDefined;
                        errInfo.errdesc = sErrMsg + " Error Occurred While Trying To Insert Records In Doctor Category & Gift Item Table.";
                        return errInfo;
                    }
                }

            }
            catch(Exception e)
            {
                errInfo.errcode = UtilDataSync.ErrCode.UserDefined;
                errInfo.errdesc = e.Message + " Error Occurred In DownLoadDrCatGift.WriteData().";
            }
                return errInfo;
        }
    }   // public class DownLoadDrCatGift
}
