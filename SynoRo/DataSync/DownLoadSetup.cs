/*
 * Fetches three location-upload settings from the web service and stores them in the SETUP row
 * with ID 1. DownLoadData posts the caller's login bytes to the Setup endpoint and keeps the
 * parsed reply in m_RetuVal. WriteData must run afterwards; it writes those values with one
 * UPDATE. Failures come back as an ErrInfo, not as exceptions.
 */
using System;
using System.Globalization;

namespace SynoRo.DataSync
{
    public class DownLoadSetup
    {
        #region User Define Class
        /// <summary>
        /// Server reply: errinfo becomes DownLoadData's result. WriteData copies the other three
        /// fields into SETUP, and locinfoulminite goes to the LOCINFOULMINUTE column.
        /// </summary>
        public class SetupRetuVal
        {
            public ErrInfo errinfo;
            public int locinfoulminite;
            public double locinfoulstime;
            public double locinfouletime;
        }
        #endregion

        /// <summary>
        /// Null until DownLoadData has parsed a reply; WriteData refuses to run while it is null.
        /// </summary>
        SetupRetuVal m_RetuVal;
        #region Methods
        /// <summary>
        /// Same steps as the other download methods, against the Setup endpoint. The response is
        /// closed in finally on every path, and an empty or null url_1 ends in the catch as a
        /// UserDefined error.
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

                url_1 += "DownloadData.svc/Setup";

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

                if (!WelbeNia.WebApi.DeSerializeFromJSon<SetupRetuVal>(strResponse, out m_RetuVal, out strErr))
                {
                    returnValue.errcode = UtilDataSync.ErrCode.UserDefined;
                    returnValue.errdesc = strErr + " Error Occurred While Trying To Create Setup Value From Web Response.";
                    return returnValue;
                }

                if (m_RetuVal == null)
                {
                    returnValue.errcode = UtilDataSync.ErrCode.UserDefined;
                    returnValue.errdesc = "Can't Create Setup Value From Response String.";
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
                returnValue.errdesc = excp_1.Message + " Error Occurred In DownLoadSetup.DownLoadData().";
            }
            finally
            {
                WelbeNia.WebApi.WebResponse_Close(response);
            }

            return returnValue;
        }

        /// <summary>
        /// Writes the three downloaded values into SETUP with a single UPDATE. Nothing is inserted,
        /// so only an existing row with ID=1 changes.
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

                // Invariant culture keeps a period as the decimal separator in the SQL text on any
                // machine. The int is written with no decimals and each double with two, so 7.5
                // becomes 7.50.
                strQry = "UPDATE SETUP  SET " +
                    "  LOCINFOULMINUTE = " + m_RetuVal.locinfoulminite.ToString("0", CultureInfo.InvariantCulture) +
                    ", LOCINFOULSTIME = " + m_RetuVal.locinfoulstime.ToString("0.00", CultureInfo.InvariantCulture) +
                    ", LOCINFOULETIME = " + m_RetuVal.locinfouletime.ToString("0.00", CultureInfo.InvariantCulture) +
                    " WHERE ID=1";

                string strErr;

                if (!dAcc_1.ExecuteQuery(strQry, out strErr))
                {
                    returnValue.errcode = UtilDataSync.ErrCode.UserDefined;
                    returnValue.errdesc = strErr + " Error Occurred While Trying To Update Records In Setup Table.";
                    return returnValue;
                }

            }
            catch (Exception excp_1)
            {
                returnValue.errcode = UtilDataSync.ErrCode.UserDefined;
                returnValue.errdesc = excp_1.Message + " Error Occurred In DownLoadSetup.WriteData().";
            }

            return returnValue;
        }
        #endregion Methods
    }
}
