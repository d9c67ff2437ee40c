/*
 * Uploads queued location fixes from the local LOCINFO table in batches and removes the rows the
 * server has accepted. Upload calls PopulateLocInfo to read a batch along with the highest
 * EDATETIME it covered. It posts the batch with the login info as JSON to the LocInfo endpoint and
 * checks the server's errinfo. Only after that does it call DeleteRecords with that EDATETIME, so
 * any earlier failure returns with the rows still in the table for a later call.
 */
using System;
using System.Data;
using System.Net;
using System.Text;
using System.Collections.Generic;
using WelbeNia;

namespace SynoRo.DataSync
{
    public class UpLoadLocInfo
    {
        public ReturnInfo Upload(DataSyncWorkEnvironment dswEnv_1, SelnoFen.DataAccess dAcc_1)
        {
            ReturnInfo ReturnInfo_Ret = new ReturnInfo();
            try {
                string jSonStr, errstr;
                string url = dswEnv_1.ServerUrl1;
                if (url.Substring(url.Length - 1, 1) != "/")
                    url += "/";
                url += "UploadData.SVC/LocInfo";

                DateTime maxEDatetime;
                List<LocInfo> lstLocInfo;
                ReturnInfo_Ret = PopulateLocInfo(dAcc_1, out lstLocInfo, out maxEDatetime);
                if (ReturnInfo_Ret.errcode != 0) {
                    return ReturnInfo_Ret;
                }
                // An empty batch returns success without contacting the server or deleting
                // anything. This also happens when the table is empty or when every row read
                // lacked a capture time.
                if (lstLocInfo.Count <= 0)
                {
                    return ReturnInfo_Ret;
                }

                InputPara inPara = new InputPara();
                inPara.logininfo = dswEnv_1.LogInInfo;
                inPara.lstlocinfo = lstLocInfo;

                if (WebApi.SerializeInJSon(inPara, out jSonStr, out errstr) == false) {
                    ReturnInfo_Ret.errcode = UtilDataSync.ErrCode.UserDefined;
                    ReturnInfo_Ret.errstr = errstr + " Error Occurred While Creating JSON String Of Location Info. Data.";
                    return ReturnInfo_Ret;
                }

                HttpWebResponse webResp;
                if (WebApi.PostData(url, Encoding.UTF8.GetBytes(jSonStr), out webResp, out errstr) == false) {
                    ReturnInfo_Ret.errcode = UtilDataSync.ErrCode.UserDefined;
                    ReturnInfo_Ret.errstr = errstr + " Error Occurred While Sending Data To Server.";
                    return ReturnInfo_Ret;
                }
                if (WebApi.WebResponse_Get_Response_String(webResp, out jSonStr, out errstr) == false) {
                    ReturnInfo_Ret.errcode = UtilDataSync.ErrCode.UserDefined;
                    ReturnInfo_Ret.errstr = errstr + " Error Occurred While Trying To Retrieve JSON String From Web Response.";
                    return ReturnInfo_Ret;
                }
                LocInfoRetuVal locInfoRetuVal;
                if (WebApi.DeSerializeFromJSon<LocInfoRetuVal>(jSonStr, out locInfoRetuVal, out errstr) == false) {
                    ReturnInfo_Ret.errcode = UtilDataSync.ErrCode.UserDefined;
                    ReturnInfo_Ret.errstr = errstr + " Error Occurred While Trying To Conver Response JSON To Object.";
                    return ReturnInfo_Ret;
                }
                if (locInfoRetuVal.errinfo.errcode != 0) {
                    ReturnInfo_Ret.errcode = locInfoRetuVal.errinfo.errcode;
                    ReturnInfo_Ret.errstr = locInfoRetuVal.errinfo.errdesc;
                    return ReturnInfo_Ret;
                }

                // Runs only after the server reports errcode 0. The cut-off is the largest
                // EDATETIME read into the batch, so rows after the batch are kept, and the outcome
                // of the delete does not change the returned ReturnInfo.
                DeleteRecords(dAcc_1, maxEDatetime);
            }
            catch(Exception ex) {
                ReturnInfo_Ret.errcode = UtilDataSync.ErrCode.UserDefined;
                ReturnInfo_Ret.errstr = ex.Message + " Error Occurred In UploadLocInfo.Upload().";
            }
            return ReturnInfo_Ret;
        }

        /// <summary>
        /// Reads LOCINFO in EDATETIME order into LocInfo records. Once at least 100 records are
        /// collected, it stops at the first row whose EDATETIME is later than any seen, so all rows
        /// sharing the last EDATETIME join the batch and the later delete by EDATETIME &lt;= max
        /// removes nothing unsent. Example: with 100 records and a last time of 10:00:05, a next
        /// row at 10:00:05 is still added as the 101st, and a row at 10:00:06 ends the loop with
        /// the maximum at 10:00:05.
        /// </summary>
        private ReturnInfo PopulateLocInfo(SelnoFen.DataAccess dAcc_1, out List<LocInfo> lstLocInfo_Retu , out DateTime maxEDateTime_Retu)
        {
            ReturnInfo ReturnInfo_Ret = new ReturnInfo();
            lstLocInfo_Retu = new List<LocInfo>();
            maxEDateTime_Retu = DateTime.MinValue;
            try {
                string sqlStr, errStr;
                DataTable dt;
                sqlStr = "SELECT * FROM LOCINFO Order By EDATETIME";
                if (dAcc_1.GetDataTable(sqlStr, out dt, out errStr) == false) {
                    ReturnInfo_Ret.errcode = UtilDataSync.ErrCode.UserDefined;
                    ReturnInfo_Ret.errstr = errStr;
                }
                LocInfo locInfoRec;
                DateTime edtm, gldtm;
                foreach(DataRow dRow in dt.Rows) {
                    edtm = WelbeNia.NullTo.DateTime(dRow["EDATETIME"]);
                    gldtm = WelbeNia.NullTo.DateTime(dRow["GEOLOCDATETIME"]);
                    if (lstLocInfo_Retu.Count >= 100 && edtm > maxEDateTime_Retu) {
                        break;
                    }
                    // The maximum is raised before the capture-time check. Rows skipped below
                    // therefore still fall under the delete cut-off and are removed along with the
                    // batch they were read in.
                    if (edtm > maxEDateTime_Retu)
                    {
                        maxEDateTime_Retu = edtm;
                    }
                    // A GEOLOCDATETIME that converts to DateTime.MinValue marks a row with no fix.
                    // Such a row is not sent but still counts toward the cut-off above.
                    if (gldtm == DateTime.MinValue)
                    {
                        continue;
                    }

                    locInfoRec = new LocInfo();
                    locInfoRec.latitude = WelbeNia.NullTo.Dbl(dRow["LATITUDE"]);
                    locInfoRec.longitude = WelbeNia.NullTo.Dbl(dRow["LONGITUDE"]);
                    locInfoRec.accuracy = WelbeNia.NullTo.Dbl(dRow["GEOLOCACCURACY"]);
                    locInfoRec.provider = WelbeNia.NullTo.Str(dRow["GEOLOCPROVIDER"]);
                    locInfoRec.captureon = UtilDataSync.Date2JSonDate(gldtm);
                    lstLocInfo_Retu.Add(locInfoRec);
                }

            } catch (Exception ex) {
                ReturnInfo_Ret.errcode = UtilDataSync.ErrCode.UserDefined;
                ReturnInfo_Ret.errstr = ex.Message + "\nError Occurred In UploadLocInfo.PopulateLocInfo().";
            }

            return ReturnInfo_Ret;
        }

        /// <summary>
        /// Deletes every LOCINFO row at or before the cut-off, with the cut-off written as a quoted
        /// literal to whole seconds. Nothing is reported back: the ExecuteQuery result is discarded
        /// and exceptions are caught here, so Upload returns success either way.
        /// </summary>
        private void DeleteRecords(SelnoFen.DataAccess dAcc_1, DateTime MaxEDateTime_1)
        {
            try
            {
                string errStr;
                string sqlStr = "DELETE FROM LOCINFO WHERE EDATETIME <= '" + MaxEDateTime_1.ToString("yyyy-MM-dd HH:mm:ss") + "'";
                dAcc_1.ExecuteQuery(sqlStr, out errStr);
            } catch (Exception) { }
        }
        //============================================== Sub Classes=============================================

        public class ReturnInfo
        {
            public int errcode = 0;
            public string errstr = "";
        }

        public class LocInfoRetuVal
        {
            public ErrInfo errinfo;
            public int Saved_Retu;
        }

        /// <summary>
        /// One location fix as posted to the server. Its captureon field carries GEOLOCDATETIME
        /// split into JSonDate parts.
        /// </summary>
        public class LocInfo
        {
            public double latitude;
            public double longitude;
            public double accuracy;
            public string provider;
            public JSonDate captureon;
        }

        public class InputPara
        {
            public LoginInfo logininfo;
            public List<LocInfo> lstlocinfo;
        }

    }
}
