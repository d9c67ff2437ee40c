/*
 * Sends one locally stored DCR, selected by its GUID, to the server's Dcr endpoint and marks it
 * uploaded when the server accepts it. PopulateDcr reads the DCR row and fills its city, call and
 * expense lists through PopulateDcrCity, PopulateDcrCall and PopulateDcrExp. PopulateDcrCall in
 * turn fills each call's items through PopulateDcrCallItem. Upload then attaches the login info,
 * posts the whole tree as JSON, checks the reply and sets UPDTFLG on the DCR row. Every query
 * embeds the GUID through SqlText, and each helper reports failure as false plus a message.
 */
using System;
using System.Data;
using System.Net;
using System.Text;
using System.Collections.Generic;
using SelnoFen;
using WelbeNia;

namespace SynoRo.DataSync
{
    public class UploadDcr
    {
        /// <summary>
        /// Returns a RetuInfo with IsUploaded set to 1 only when the server accepted the DCR and
        /// the local UPDTFLG update also succeeded. Local failures use ErrCode.UserDefined, server
        /// failures pass on the server's own code, and an exception caught here uses -1.
        /// </summary>
        public RetuInfo Upload(string DcrGuid_1, DataSyncWorkEnvironment dswEnv_1, DataAccess dAcc_1)
        {
            RetuInfo RetuInfo_Ret = new RetuInfo();
            try {
                string url = dswEnv_1.ServerUrl1;
                if (url.Substring(url.Length - 1, 1) != "/")
                    url += "/";
                url += "UploadData.SVC/Dcr";
                DcrRecord dcrRec;
                string errstr;
                if (this.PopulateDcr(DcrGuid_1, dAcc_1, out dcrRec, out errstr) == false) {
                    RetuInfo_Ret.errcode = UtilDataSync.ErrCode.UserDefined;
                    RetuInfo_Ret.errstr = errstr;
                    return RetuInfo_Ret;
                }
                // A fresh LoginInfo receives the name and password strings, so the posted record
                // does not share the environment's LoginInfo object.
                dcrRec.logininfo = new LoginInfo();
                dcrRec.logininfo.loginname = dswEnv_1.LogInInfo.loginname;
                dcrRec.logininfo.loginpwd = dswEnv_1.LogInInfo.loginpwd;

                string jSonStr;
                if (WebApi.SerializeInJSon(dcrRec, out jSonStr, out errstr) == false) {
                    RetuInfo_Ret.errcode = UtilDataSync.ErrCode.UserDefined;
                    RetuInfo_Ret.errstr = errstr + " Error Occurred While Trying To Creat JSON Of DCR.";
                    return RetuInfo_Ret;
                }
                HttpWebResponse webResp;
                if (WebApi.PostData(url, Encoding.UTF8.GetBytes(jSonStr), out webResp, out errstr) == false) {
                    RetuInfo_Ret.errcode = UtilDataSync.ErrCode.UserDefined;
                    RetuInfo_Ret.errstr = errstr + " Error Occurred While Post Data.";
                    return RetuInfo_Ret;
                }
                if (WebApi.WebResponse_Get_Response_String(webResp, out jSonStr, out errstr) == false) {
                    RetuInfo_Ret.errcode = UtilDataSync.ErrCode.UserDefined;
                    RetuInfo_Ret.errstr = errstr + " Error Occurred While Trying To Get Response String.";
                    return RetuInfo_Ret;
                }
                DcrRetuVal DcrRetuVal_In;
                if (WebApi.DeSerializeFromJSon<DcrRetuVal>(jSonStr, out DcrRetuVal_In, out errstr) == false) {
                    RetuInfo_Ret.errcode = UtilDataSync.ErrCode.UserDefined;
                    RetuInfo_Ret.errstr = errstr + " Error Occurred While Trying To Convert Response JSON To Object.";
                    return RetuInfo_Ret;
                }
                // Nothing is marked locally unless the server's errcode is 0. A rejected DCR keeps
                // its current UPDTFLG and can be sent again.
                if (DcrRetuVal_In.errinfo.errcode != 0) {
                    RetuInfo_Ret.errcode = DcrRetuVal_In.errinfo.errcode;
                    RetuInfo_Ret.errstr = DcrRetuVal_In.errinfo.errdesc;
                    return RetuInfo_Ret;
                }
                // If this update fails after the server has accepted the DCR, IsUploaded stays 0
                // and errcode is set. The caller then sees an error even though the server already
                // holds the data.
                string sqlStr = "UPDATE DCR SET UPDTFLG = 3 WHERE GUID='" + SqlText(DcrGuid_1) + "'";
                if (dAcc_1.ExecuteQuery(sqlStr, out errstr))
                {
                    RetuInfo_Ret.IsUploaded = 1;
                }
                else
                {
                    RetuInfo_Ret.errcode = UtilDataSync.ErrCode.UserDefined;
                    RetuInfo_Ret.errstr = errstr + " Error Occurred While Trying To Mark DCR As Uploaded.";
                }
            }
            catch(Exception ex) {
                RetuInfo_Ret.errcode = -1;
                RetuInfo_Ret.errstr = ex.Message + "\nError Occurred In UploadDcr.Upload().";
            }
            return RetuInfo_Ret;
        }

        /// <summary>
        /// Doubles every single quote so the value stays inside one SQL string literal. For
        /// example, ab'c becomes ab''c, and null becomes an empty string.
        /// </summary>
        private static string SqlText(string Value_1)
        {
            return (Value_1 ?? "").Replace("'", "''");
        }

        /// <summary>
        /// Builds the full DcrRecord for the GUID, or returns false with a message. DcrRec_Retu is
        /// assigned only after all three child lists load, so it stays null on any failure. Only
        /// the first matching DCR row is used. The loaders run in the order city, call, expense,
        /// and the first failure stops the rest, with the message extended to name the list that
        /// failed.
        /// </summary>
        private bool PopulateDcr(string DcrGuid_1, DataAccess dAcc_1, out DcrRecord DcrRec_Retu, out string eStr_Retu)
        {
            eStr_Retu = "";
            DcrRec_Retu = null;
            try {
                string sqlStr;
                sqlStr = "SELECT * FROM DCR WHERE GUID = '" + SqlText(DcrGuid_1) + "'";
                DataTable dt;
                if (dAcc_1.GetDataTable(sqlStr, out dt, out eStr_Retu) == false) {
                    return false;
                }
                if (dt.Rows.Count <= 0) {
                    eStr_Retu = "DCR Not Found.";
                    return false;
                }
                DcrRecord dcrRecTmp = new DcrRecord();
                DataRow dRow = dt.Rows[0];
                // Date columns go through NullTo.DateTime and then Date2JSonDate, which keeps only
                // whole seconds.
                dcrRecTmp.acdate = UtilDataSync.Date2JSonDate( WelbeNia.NullTo.DateTime(dRow["ACDATE"]) );
                dcrRecTmp.workat = WelbeNia.NullTo.Int32(dRow["WORKAT"]);
                dcrRecTmp.wtrid = WelbeNia.NullTo.Str(dRow["WTRID"]);
                dcrRecTmp.postridjw1 = WelbeNia.NullTo.Str(dRow["POSTRIDJW1"]);
                dcrRecTmp.postridjw2 = WelbeNia.NullTo.Str(dRow["POSTRIDJW2"]);
                dcrRecTmp.postridjw3 = WelbeNia.NullTo.Str(dRow["POSTRIDJW3"]);
                dcrRecTmp.postridjw4 = WelbeNia.NullTo.Str(dRow["POSTRIDJW4"]);
                dcrRecTmp.changereason = WelbeNia.NullTo.Str(dRow["CHANGEREASON"]);
                dcrRecTmp.remark = WelbeNia.NullTo.Str(dRow["REMARK"]);
                dcrRecTmp.submitdate = UtilDataSync.Date2JSonDate( WelbeNia.NullTo.DateTime(dRow["SUBMITDATE"]) );

                // Each loader appends into a list that the DcrRecord field initializer already
                // created, so the record's lists are filled in place. The same eStr_Retu is passed
                // as the out argument, so each loader overwrites the message from the step before.
                if (this.PopulateDcrCity(DcrGuid_1, dcrRecTmp.lstdcrcity, dAcc_1, out eStr_Retu) == false)
                {
                    eStr_Retu = eStr_Retu + "\nError Occurred While Populating DCR City List.";
                    return false;
                }

                if (this.PopulateDcrCall(DcrGuid_1, dcrRecTmp.lstdcrcall, dAcc_1, out eStr_Retu) == false)
                {
                    eStr_Retu = eStr_Retu + "\nError Occurred While Populating DCR Call List.";
                    return false;
                }

                if (this.PopulateDcrExp(DcrGuid_1, dcrRecTmp.lstdcrexp, dAcc_1, out eStr_Retu) == false)
                {
                    eStr_Retu = eStr_Retu + "\nError Occurred While Populating DCR Expense List.";
                    return false;
                }
     
                DcrRec_Retu = dcrRecTmp;
                return true;
            }
            catch(Exception ex) {
                eStr_Retu = ex.Message + "\nError Occurred In UploadDcr.PopulateDcr().";
                return false;
            }
        }


        /// <summary>
        /// Adds one DcrCallRecord for each DCRCALL row of this DCR with VISITSTATUS = 1, in DISPORD
        /// order. Each call's items are loaded before the next row is read. A failure while loading
        /// items returns false at once, leaving the calls read so far in the list.
        /// </summary>
        private bool PopulateDcrCall(string DcrGuid_1, List<DcrCallRecord> lstDcrCall_1, DataAccess dAcc_1, out string eStr_Retu)
        {
            eStr_Retu = "";
            try {
                DataTable dtC;
                string sqlStr = "SELECT * FROM DCRCALL WHERE DCRGUID = '" + SqlText(DcrGuid_1) + "' AND VISITSTATUS = 1 Order By DISPORD";
                if (dAcc_1.GetDataTable(sqlStr, out dtC, out eStr_Retu) == false)
                {
                    return false;
                }

                string DcrCallGuid;
                foreach (DataRow dRowC in dtC.Rows)
                {
                    // The call row's own GUID, not the DCR's, is the key for its items in
                    // DCRCALLITEM.
                    DcrCallGuid = WelbeNia.NullTo.Str(dRowC["GUID"]);
                    DcrCallRecord dcrCall = new DcrCallRecord();
                    // The record is added before its fields are set. Because the list holds the
                    // reference, the assignments below still show up through it.
                    lstDcrCall_1.Add(dcrCall);
                    dcrCall.callin = WelbeNia.NullTo.Int32(dRowC["CALLIN"]);
                    dcrCall.postridjw1 = WelbeNia.NullTo.Str(dRowC["POSTRIDJW1"]);
                    dcrCall.postridjw2 = WelbeNia.NullTo.Str(dRowC["POSTRIDJW2"]);
                    dcrCall.postridjw3 = WelbeNia.NullTo.Str(dRowC["POSTRIDJW3"]);
                    dcrCall.postridjw4 = WelbeNia.NullTo.Str(dRowC["POSTRIDJW4"]);
                    dcrCall.latitude = WelbeNia.NullTo.Dbl(dRowC["LATITUDE"]);
                    dcrCall.longitude = WelbeNia.NullTo.Dbl(dRowC["LONGITUDE"]);
                    dcrCall.geolocaccuracy = WelbeNia.NullTo.Dbl(dRowC["GEOLOCACCURACY"]);
                    dcrCall.geolocprovider = WelbeNia.NullTo.Str(dRowC["GEOLOCPROVIDER"]);
                    dcrCall.geolocdatetime = UtilDataSync.Date2JSonDate( WelbeNia.NullTo.DateTime(dRowC["GEOLOCDATETIME"]) );
                    // Only one of drrid and chemrid is filled. A non-blank DRRID is copied and
                    // chemrid stays null; otherwise CHEMRID is copied, even if it is blank too.
                    if (string.IsNullOrWhiteSpace(WelbeNia.NullTo.Str(dRowC["DRRID"])) == false) {
                        dcrCall.drrid = WelbeNia.NullTo.Str(dRowC["DRRID"]);
                    } else {
                        dcrCall.chemrid = WelbeNia.NullTo.Str(dRowC["CHEMRID"]);
                    }

                    if (this.PopulateDcrCallItem(DcrCallGuid, dcrCall.lstdcrcallitem, dAcc_1, out eStr_Retu) == false)
                    {
                        return false;
                    }
                }

                return true;
            }
            catch (Exception ex) {
                eStr_Retu = ex.Message + "\nError Occurred In UploadDcr.PopulateDcrCall().";
                return false;
            }
        }


        /// <summary>
        /// Fills the given list with IRID and QTY from each DCRCALLITEM row of one call, in DISPORD
        /// order. A call with no items leaves the list empty and still returns true.
        /// </summary>
        private bool PopulateDcrCallItem(string DcrCallGuid_1, List<DcrCallItemRecord> lstDcrCallItem_1, DataAccess dAcc_1, out string eStr_Retu)
        {
            eStr_Retu = "";
            try {
                DataTable dtCI;
                string sqlStr = "SELECT * FROM DCRCALLITEM WHERE DCRCALLGUID = '" + SqlText(DcrCallGuid_1) + "' Order By DISPORD";
                if (dAcc_1.GetDataTable(sqlStr, out dtCI, out eStr_Retu) == false)
                {
                    return false;
                }

                DcrCallItemRecord dcrCallItem;
                foreach (DataRow dRowCI in dtCI.Rows)
                {
                    dcrCallItem = new DcrCallItemRecord();
                    lstDcrCallItem_1.Add(dcrCallItem);
                    dcrCallItem.irid = WelbeNia.NullTo.Str(dRowCI["IRID"]);
                    dcrCallItem.qty = WelbeNia.NullTo.Dbl(dRowCI["QTY"]);
                }

                return true;
            }
            catch(Exception ex) {
                eStr_Retu = ex.Message + "\nError Occurred In UploadDcr.PopulateDcrCallItem().";
                return false;
            }
        }

        /// <summary>
        /// Fills the DCR's city list from DCRCITY in DISPORD order with CITYRID, NOTWORKED and
        /// NIGHTHOLT. When there are no rows, the list stays empty and the method returns true.
        /// </summary>
        private bool PopulateDcrCity(string DcrGuid_1, List<DcrCityRecord> lstDcrCity_1, DataAccess dAcc_1, out string eStr_Retu)
        {
            eStr_Retu = "";
            try {
                DataTable dt;
                DcrCityRecord dcrCityRec;

                string sqlStr = "SELECT * FROM DCRCITY WHERE DCRGUID = '" + SqlText(DcrGuid_1) + "' Order By DISPORD";
                if (dAcc_1.GetDataTable(sqlStr, out dt, out eStr_Retu) == false)
                {
                    return false;
                }
                foreach (DataRow dRow in dt.Rows)
                {
                    dcrCityRec = new DcrCityRecord();
                    lstDcrCity_1.Add(dcrCityRec);
                    dcrCityRec.cityrid = WelbeNia.NullTo.Str(dRow["CITYRID"]);
                    dcrCityRec.notworked = WelbeNia.NullTo.Int32(dRow["NOTWORKED"]);
                    dcrCityRec.nightholt = WelbeNia.NullTo.Int32(dRow["NIGHTHOLT"]);
                }

                return true;

            }
            catch (Exception ex) {
                eStr_Retu = ex.Message + "\nError Occurred In UploadDcr.PopulateDcrCity().";
                return false;
            }
        }

        /// <summary>
        /// Fills the expense list from DCREXP in DISPORD order. TRANSDATE is split into a JSonDate
        /// and AMOUNT is read as a double.
        /// </summary>
        private bool PopulateDcrExp(string DcrGuid_1, List<DcrExpRecord> lstDcrExp_1, DataAccess dAcc_1, out string eStr_Retu)
        {
            eStr_Retu = "";
            try {
                DataTable dt;
                DcrExpRecord dcrExpRec;

                string sqlStr = "SELECT * FROM DCREXP WHERE DCRGUID = '" + SqlText(DcrGuid_1) + "' Order By DISPORD";
                if (dAcc_1.GetDataTable(sqlStr, out dt, out eStr_Retu) == false)
                {
                    return false;
                }
                foreach (DataRow dRow in dt.Rows)
                {
                    dcrExpRec = new DcrExpRecord();
                    lstDcrExp_1.Add(dcrExpRec);
                    dcrExpRec.exptype = WelbeNia.NullTo.Int32(dRow["EXPTYPE"]);
                    dcrExpRec.docno = WelbeNia.NullTo.Str(dRow["DOCNO"]);
                    dcrExpRec.transdate = UtilDataSync.Date2JSonDate( WelbeNia.NullTo.DateTime(dRow["TRANSDATE"]) );
                    dcrExpRec.transmode = WelbeNia.NullTo.Str(dRow["TRANSMODE"]);
                    dcrExpRec.amount = WelbeNia.NullTo.Dbl(dRow["AMOUNT"]);
                    dcrExpRec.adddesc = WelbeNia.NullTo.Str(dRow["ADDDESC"] );
                }

                return true;

            }
            catch (Exception ex)
            {
                eStr_Retu = ex.Message + "\nError Occurred In UploadDcr.PopulateDcrExp().";
                return false;
            }
        }
        //======================================================= Sub Classes ===========================================

        public class RetuInfo
        {
            public int errcode = 0;
            public string errstr = "";
            /// <summary>
            /// Set to 1 only by Upload, after both the server acceptance and the local UPDTFLG
            /// update succeed.
            /// </summary>
            public int IsUploaded = 0;
            public int AlreadySubmitted = 0;
        }
        public class DcrRetuVal
        {
            /// <summary>
            /// Starts as an ErrInfo whose errcode is 0, the value Upload treats as success.
            /// </summary>
            public ErrInfo errinfo = new ErrInfo();
            public int Saved_Retu;
        }
        /// <summary>
        /// The JSON body posted to the Dcr endpoint. It holds the login info, the header fields
        /// from DCR and the three child lists, with call items nested inside each call.
        /// </summary>
        public class DcrRecord
        {
            public LoginInfo logininfo;
            public JSonDate acdate;
            public int workat;
            public string wtrid;
            public string postridjw1;
            public string postridjw2;
            public string postridjw3;
            public string postridjw4;
            public JSonDate submitdate;
            public string changereason;
            public string remark;
            public List<DcrCityRecord> lstdcrcity = new List<DcrCityRecord>();
            public List<DcrCallRecord> lstdcrcall = new List<DcrCallRecord>();
            public List<DcrExpRecord> lstdcrexp = new List<DcrExpRecord>();
        }
        public class DcrCityRecord
        {
            public string cityrid;
            public int nightholt;
            public int notworked;
        }
        public class DcrCallRecord
        {
            public int callin;
            public string chemrid;
            public string drrid;
            public string postridjw1;
            public string postridjw2;
            public string postridjw3;
            public string postridjw4;
            public double latitude;
            public double longitude;
            public double geolocaccuracy;
            public string geolocprovider;
            public JSonDate geolocdatetime;
            public List<DcrCallItemRecord> lstdcrcallitem = new List<DcrCallItemRecord>();
        }
        public class DcrCallItemRecord
        {
            public string irid;
            public double qty;
        }
        
        public class DcrExpRecord
        {
            public int exptype;
            public string transmode;
            public string docno;
            public JSonDate transdate;
            public double amount;
            public string adddesc;
        }

    }
}
