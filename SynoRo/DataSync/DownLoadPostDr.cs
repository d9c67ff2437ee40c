/*
 * Downloads post-to-doctor links from the web service and replaces the whole local POSTDR table
 * with them. DownLoadData posts the caller's login bytes to the PostDr endpoint and keeps the
 * parsed reply in m_RetuVal. WriteData needs that reply: it deletes every POSTDR row and inserts
 * one row per record. Both methods report failures as an ErrInfo instead of throwing.
 */
using System;
using System.Collections.Generic;

namespace SynoRo.DataSync
{
    public class DownLoadPostDr
    {
        /// <summary>
        /// Server reply: errinfo becomes DownLoadData's result, and lov holds the postrid/drrid
        /// pairs.
        /// </summary>
        public class PostDrRetuVal
        {
            public ErrInfo errinfo;
            public List<PostDrRetuValRecord> lov;
        }

        public class PostDrRetuValRecord
        {
            public string postrid;
            public string drrid;
        }
        
        /// <summary>
        /// Filled by DownLoadData and read by WriteData; null means nothing has been downloaded.
        /// </summary>
        PostDrRetuVal m_RetuVal;

        #region Methods
        /// <summary>
        /// Posts bArrLoginInfo_1 unchanged as the request body. The URL handling, reply checks and
        /// error codes follow the same steps as DownLoadMP.DownLoadData, and the response is closed
        /// in finally.
        /// </summary>
        public ErrInfo DownLoadData(string url_1, byte[] bArrLoginInfo_1)
        {
            ErrInfo returnValue = new ErrInfo();
            System.Net.HttpWebResponse response = null;
            try
            {
                string strResponse, strErr;

                // An empty or null url_1 throws here and is turned into a UserDefined error by the
                // catch.
                if (url_1.Substring(url_1.Length - 1) != "/")
                {
                    url_1 += "/";
                }

                url_1 += "DownloadData.svc/PostDr";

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

                if (!WelbeNia.WebApi.DeSerializeFromJSon<PostDrRetuVal>(strResponse, out m_RetuVal, out strErr))
                {
                    returnValue.errcode = UtilDataSync.ErrCode.UserDefined;
                    returnValue.errdesc = strErr + " Error Occurred While Trying To Create List Of Post Dr. From Web Response.";
                    return returnValue;
                }

                if (m_RetuVal == null)
                {
                    returnValue.errcode = UtilDataSync.ErrCode.UserDefined;
                    returnValue.errdesc = "Can't Create List Of Post Dr. From Response String.";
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
                returnValue.errdesc = excp_1.Message + " Error Occurred In DownLoadPostDr.DownLoadData().";
            }
            finally
            {
                WelbeNia.WebApi.WebResponse_Close(response);
            }

            return returnValue;
        }

        /// <summary>
        /// Clears POSTDR, then inserts every downloaded pair, so the table ends up holding the
        /// downloaded list. No transaction is opened in this method; each statement goes to dAcc_1
        /// as soon as it is built.
        /// </summary>
        public ErrInfo WriteData(SelnoFen.DataAccess dAcc_1)
        {
            ErrInfo returnValue = new ErrInfo();
            try
            {
                string strQry;

                if (m_RetuVal == null)
                {
                    returnValue.errcode = UtilDataSync.ErrCode.UserDefined;
                    returnValue.errdesc = "Data Is Not Downloaded";
                    return returnValue;
                }

                // Runs before any insert, so a later INSERT failure returns with the table holding
                // only the rows inserted up to that point.
                strQry = "DELETE FROM POSTDR";
                string strErr;

                if (!dAcc_1.ExecuteQuery(strQry, out strErr))
                {
                    returnValue.errcode = UtilDataSync.ErrCode.UserDefined;
                    returnValue.errdesc = strErr + "\nError Occurred While Trying To Delete Post Dr.";
                    return returnValue;
                }

                System.Collections.Generic.Dictionary<string, string> dic;
                // Fixed column set: the keys give the column list, and the values are overwritten
                // for each record.
                dic = new System.Collections.Generic.Dictionary<string, string>();
                dic.Add("POSTRID", "");
                dic.Add("DRRID", "");
                string s1, s2;

                foreach (PostDrRetuValRecord pr in m_RetuVal.lov)
                {
                    // Null becomes an empty string, single quotes are doubled, and the value is
                    // wrapped in quotes.
                    dic["POSTRID"] = "'" + (pr.postrid ?? "").Replace("'", "''") + "'";
                    dic["DRRID"] = "'" + (pr.drrid ?? "").Replace("'", "''") + "'";

                    s1 = "";
                    s2 = "";
                    // Names and values come from the same enumeration of the dictionary, so they
                    // stay in matching order. A comma is added only once the text is non-empty:
                    // the first pass gives POSTRID and the second POSTRID,DRRID.
                    foreach (string ss in dic.Keys)
                    {
                        s1 = s1 + (s1.Trim() == "" ? "" : ",") + ss;
                        s2 = s2 + (s2.Trim() == "" ? "" : ",") + dic[ss];
                    }

                    strQry = "INSERT INTO POSTDR (" + s1 + ") VALUES (" + s2 + ")";
                    if (!dAcc_1.ExecuteQuery(strQry, out strErr))
                    {
                        returnValue.errcode = UtilDataSync.ErrCode.UserDefined;
                        returnValue.errdesc = strErr + " Error Occurred While Trying To Insert Records In Post Dr. Table.";
                        return returnValue;
                    }
                }
            }
            catch (Exception excp_1)
            {
                returnValue.errcode = UtilDataSync.ErrCode.UserDefined;
                returnValue.errdesc = excp_1.Message + " Error Occurred In DownLoadPostDr.WriteData().";
            }

            return returnValue;
        }
        #endregion Methods
    }
}
