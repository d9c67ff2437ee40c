/*
 * Fetches the links between chemist categories and gift items from the web service and replaces
 * the local CHEMCATGIFT table with them. DownLoadData posts the login bytes to the ChemCatGift
 * endpoint, reads the response text and deserializes it into m_RetuVal. WriteData must be called
 * afterwards on the same instance, because it works only from that stored result. Failures at any
 * step come back as an ErrInfo with a description rather than as an exception.
 */
using System;
using System.Collections.Generic;


namespace SynoRo.DataSync
{
    public class DownLoadChemistCatGift
    {
        /// <summary>
        /// Shape of the JSON reply: the server's own error info plus the list of category-to-gift
        /// records.
        /// </summary>
        public class ChemCatGiftRetuVal
        {
            public ErrInfo errinfo = null;
            public List<ChemCatGiftRetuValRecord> lov = null;
        }
        public class ChemCatGiftRetuValRecord
        {
            public string chemcatrid;
            public string irid;
            public JSonDate sdate = null;
            public JSonDate edate = null;
        }
        /// <summary>
        /// Null until DownLoadData deserializes a reply; WriteData refuses to run while it is still
        /// null.
        /// </summary>
        ChemCatGiftRetuVal m_RetuVal = null;
        public ErrInfo DownLoadData(string url_1, byte[] bArrLoginInfo_1)
        {
            System.Net.HttpWebResponse WebResp = null;
            ErrInfo ex = null;
            string Str = "", Str2 = "";

            ex = new ErrInfo();
            try
            {
                // Makes sure exactly one slash separates the base address from the service path,
                // so a base of ".../app" or ".../app/" both become
                // ".../app/DownloadData.svc/ChemCatGift". An empty url_1 makes Substring throw,
                // which the catch below reports.
                if (url_1.Substring(url_1.Length - 1, 1) != "/") url_1 = url_1 + "/";
                url_1 = url_1 + "DownloadData.svc/ChemCatGift";
                if (!WelbeNia.WebApi.PostData(url_1, bArrLoginInfo_1, out WebResp, out Str))
                {
                    ex.errcode = UtilDataSync.ErrCode.PostData;
                    ex.errdesc = Str + " Error Occurred While Trying To Post Request To Get Data.";
                    return ex;
                }
                if (!WelbeNia.WebApi.WebResponse_Get_Response_String(WebResp, out Str2, out Str))
                {
                    ex.errcode = UtilDataSync.ErrCode.UserDefined;
                    ex.errdesc = Str + " Error Occurred While Trying To Retrieve Response String.";
                    return ex;
                }
                // m_RetuVal is overwritten here, so a second download on the same instance
                // replaces what an earlier one stored.
                if (!WelbeNia.WebApi.DeSerializeFromJSon(Str2, out m_RetuVal, out Str))
                {
                    ex.errcode = UtilDataSync.ErrCode.UserDefined;
                    ex.errdesc = Str + " Error Occurred While Trying To Create List Of Chemist Category Wise Gift Item From Web Response.";
                    return ex;
                }

                if (m_RetuVal == null)
                {
                    ex.errcode = UtilDataSync.ErrCode.UserDefined;
                    ex.errdesc = "Can't Create List Of Chemist Category & Gigt Item From Response String.";
                    return ex;
                }
                if (m_RetuVal.errinfo == null)
                {
                    ex.errcode = UtilDataSync.ErrCode.UserDefined;
                    ex.errdesc = "Web Server Has Returned Null Error Info.";
                    return ex;
                }
                // On the success path the caller receives the server's ErrInfo, not the local one,
                // so the server's code and message decide whether the sync is treated as
                // successful.
                ex = m_RetuVal.errinfo;
                return ex;
            }
            catch (Exception e)
            {
                // If we are here, that means error has occurred.
                ex.errcode = UtilDataSync.ErrCode.UserDefined;
                ex.errdesc = e.Message + " Error Occurred In DownLoadChemGift.DownLoadData().";
                return ex;
            }
            finally
            {
                // Runs on every exit, including each early return, so the response is always
                // handed back for closing; WebResp is still null when posting failed.
                WelbeNia.WebApi.WebResponse_Close(WebResp);
            }
        }
        public ErrInfo WriteData(SelnoFen.DataAccess dAcc_1)
        {
            ErrInfo ex = new ErrInfo();
            try
            {
                if (m_RetuVal == null)
                {
                    ex.errcode = UtilDataSync.ErrCode.UserDefined;
                    ex.errdesc = "Data Is Not Downloaded";
                    return ex;
                }
                // Every existing link is removed before inserting, so the table ends up holding
                // exactly the downloaded set. A failure partway through leaves it holding only the
                // rows inserted so far.
                string Query_Str = "DELETE FROM CHEMCATGIFT";
                string eStr = "";
                if (!dAcc_1.ExecuteQuery(Query_Str, out eStr))
                {
                    ex.errcode = UtilDataSync.ErrCode.UserDefined;
                    ex.errdesc = eStr + "\nError Occurred While Trying To Delete Chemist Category & Gift Item Link";
                    return ex;
                }
                // One dictionary is reused for every record. Its keys are walked once to build
                // both the column list and the value list, so each column stays paired with its
                // value.
                Dictionary<string, object> lstFldValues = new Dictionary<string, object>();
                lstFldValues.Add("CHEMCATRID", "");
                lstFldValues.Add("IRID", "");
                lstFldValues.Add("SDATE", "");
                lstFldValues.Add("EDATE", "");
                string field_str = "", values_str = "";
                // An empty list just leaves the table empty. A null list makes the foreach throw,
                // which the catch turns into an error description.
                foreach (ChemCatGiftRetuValRecord dR in m_RetuVal.lov)
                {
                    // Single quotes are doubled so the text fits inside an SQL literal, and null
                    // becomes an empty literal: O'Hara becomes 'O''Hara'.
                    lstFldValues["CHEMCATRID"] = "'" + (dR.chemcatrid ?? "").Replace("'", "''") + "'";
                    lstFldValues["IRID"] = "'" + (dR.irid ?? "").Replace("'", "''") + "'";
                    // Dates are written as quoted yyyy-MM-dd literals.
                    lstFldValues["SDATE"] = "'" + UtilDataSync.JSonDate2Date(dR.sdate).ToString("yyyy-MM-dd") + "'";
                    lstFldValues["EDATE"] = "'" + UtilDataSync.JSonDate2Date(dR.edate).ToString("yyyy-MM-dd") + "'";

                    field_str = "";
                    values_str = "";
                    foreach (string Str1 in lstFldValues.Keys)
                    {
                        // The comma is added only once the string already holds something, giving
                        // CHEMCATRID,IRID,SDATE,EDATE after the four keys.
                        field_str = field_str + (field_str.Trim() == "" ? "" : ",") + Str1;
                        values_str = values_str + (values_str.Trim() == "" ? "" : ",") + lstFldValues[Str1];
                    }
                    Query_Str = "INSERT INTO CHEMCATGIFT (" + field_str + ") VALUES (" + values_str + ")";
                    if (!dAcc_1.ExecuteQuery(Query_Str, out eStr))
                    {
                        ex.errcode = UtilDataSync.ErrCode.UserDefined;
                        ex.errdesc = eStr + " Error Occurred While Trying To Insert Records In Chemist Category & Gift Item Table.";
                        return ex;
                    }
                }
            }
            catch (Exception e)
            {
                // If we are here, that means error has occurred.
                ex.errcode = UtilDataSync.ErrCode.UserDefined;
                ex.errdesc = e.Message + " Error Occurred In DownLoadChemCatGift.WriteData().";
            }
            // Reached both on success, where ex is still the fresh ErrInfo, and after the catch
            // has filled in the error.
            return ex;
        }
    }
}
