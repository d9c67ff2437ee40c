/*
 * Holds the data shapes shared by the upload classes and the helpers that prepare them.
 * GetDataSyncWorkEnv reads SETUP row ID 1 into a DataSyncWorkEnvironment, whose ServerUrl1 and
 * LogInInfo the uploads use. Date2JSonDate and JSonDate2Date convert between DateTime and the
 * field-by-field JSonDate sent to the server. ErrCode holds the codes written into upload results.
 */
using System;
using System.Data;

namespace SynoRo.DataSync
{
    public class LoginInfo
    {
        public string loginname;
        public string loginpwd;
    }
    public class ErrInfo
    {
        public int loginfail;
        public int errcode;
        public string errdesc;
    }
    
    public class JSonDate
    {
        public int day;
        public int month;
        public int year;
        public int hh;
        public int mm;
        public int ss;
    }

    public class DataSyncWorkEnvironment
    {
        public string ServerUrl1;
        public LoginInfo LogInInfo = new LoginInfo();
        public string jSonStrLoginInfo;
        public byte[] byteArrLogInInfo;
    }

    public static class UtilDataSync
    {
        /// <summary>
        /// Fails with a message when the SETUP row is missing or when SFMURL or LOGINNAME is blank
        /// after trimming, while the password may be empty. On success it also caches the login
        /// info as a JSON string and as that string's UTF-8 bytes. dataSyncwEnv_Retu is set only on
        /// success and stays null otherwise.
        /// </summary>
        public static bool GetDataSyncWorkEnv(SelnoFen.DataAccess dAcc_1, out DataSyncWorkEnvironment dataSyncwEnv_Retu, out string eStr_Retu)
        {
            dataSyncwEnv_Retu = null;
            eStr_Retu = "";
            try
            {
                string sqlStr;
                sqlStr = "SELECT * FROM SETUP WHERE ID=1";
                DataTable dtSetup;
                if (dAcc_1.GetDataTable(sqlStr, out dtSetup, out eStr_Retu) == false)
                {
                    return false;
                }
                if (dtSetup.Rows.Count <= 0)
                {
                    eStr_Retu = "Data Sync. Setup Is Missing.";
                    return false;
                }
                DataSyncWorkEnvironment dWEnv = new DataSyncWorkEnvironment();
                DataRow dRow = dtSetup.Rows[0];
                dWEnv.ServerUrl1 = WelbeNia.NullTo.Str(dRow["SFMURL"]);
                if (dWEnv.ServerUrl1.Trim() == "")
                {
                    eStr_Retu = "Server URL Is Not Defined In Setup.";
                    return false;
                }
                dWEnv.LogInInfo.loginname = WelbeNia.NullTo.Str(dRow["LOGINNAME"]);
                if (dWEnv.LogInInfo.loginname.Trim() == "")
                {
                    eStr_Retu = "Login Name Is Not Defined In Setup.";
                    return false;
                }
                dWEnv.LogInInfo.loginpwd = WelbeNia.NullTo.Str(dRow["LOGINPWD"]);
                if (WelbeNia.WebApi.SerializeInJSon(dWEnv.LogInInfo, out dWEnv.jSonStrLoginInfo, out eStr_Retu) == false)
                {
                    eStr_Retu = eStr_Retu + "Error Occurred While Trying To Create JSON String Of Login Info.";
                    return false;
                }
                dWEnv.byteArrLogInInfo = System.Text.Encoding.UTF8.GetBytes(dWEnv.jSonStrLoginInfo);
                dataSyncwEnv_Retu = dWEnv;
                return true;

            }
            catch (Exception ex)
            {
                eStr_Retu = ex.Message + " Error Occurred In GetDataSyncWorkEnv().";
                return false;
            }
        }

        /// <summary>
        /// Copies date and time down to whole seconds, dropping milliseconds and DateTimeKind. For
        /// example, 10:00:05.900 becomes hh 10, mm 0, ss 5.
        /// </summary>
        public static JSonDate Date2JSonDate(DateTime Date_1)
        {
            JSonDate JSonDate_Ret = new JSonDate();

            JSonDate_Ret.day = Date_1.Day;
            JSonDate_Ret.month = Date_1.Month;
            JSonDate_Ret.year = Date_1.Year;
            JSonDate_Ret.hh = Date_1.Hour;
            JSonDate_Ret.mm = Date_1.Minute;
            JSonDate_Ret.ss = Date_1.Second;

            return JSonDate_Ret;
        }

        /// <summary>
        /// Builds the date first and then adds the time parts, so out-of-range times roll over: hh
        /// 25 on 1 March gives 2 March 01:00. An invalid date such as day 31 of month 2 throws in
        /// the constructor and yields DateTime.MinValue, and so does a null argument.
        /// </summary>
        public static DateTime JSonDate2Date(JSonDate JSonDate_1)
        {
            DateTime dtRetu = DateTime.MinValue;

            try
            {
                dtRetu = new DateTime(JSonDate_1.year, JSonDate_1.month, JSonDate_1.day);
                DateTime hhmmssdt = dtRetu.AddHours(JSonDate_1.hh);
                hhmmssdt = hhmmssdt.AddMinutes(JSonDate_1.mm);
                dtRetu = hhmmssdt.AddSeconds(JSonDate_1.ss);
            }
            catch { }

            return dtRetu;
        }

        //====================================== Sub Classes ==================================
        public static class ErrCode {
            public static readonly int PostData = 500001;
            public static readonly int LoginFailed = 500002;
            /// <summary>
            /// The code the upload classes set for their own failures. Server codes are passed on
            /// unchanged instead.
            /// </summary>
            public static readonly int UserDefined = 1;
        }
    }
}
