/*
 * Sends one activity and message pair to the sync server's InfoMessage endpoint and reports the
 * outcome as a ReturnInfo. Upload builds the URL from the environment and wraps the login info
 * with the two strings in an InputPara. It then serializes that to JSON, posts it, reads the reply
 * and deserializes it into an InfoMsgRetuVal. A step that fails sets errcode to
 * UtilDataSync.ErrCode.UserDefined and returns at once, while a non-zero errcode from the server
 * is passed on with its description.
 */
using System;
using System.Data;
using System.Net;
using System.Text;
using WelbeNia;

namespace SynoRo.DataSync
{
    public class UpLoadInfoMessage
    {
        public ReturnInfo Upload(DataSyncWorkEnvironment dswEnv_1, string Activity_1, string Message_1)
        {
            ReturnInfo ReturnInfo_Ret = new ReturnInfo();
            try {
                string jSonStr, errstr;
                string url = dswEnv_1.ServerUrl1;
                // Adds a slash only when the base does not already end in one, so a base ending in
                // 'sync' becomes 'sync/UploadData.SVC/InfoMessage'. An empty ServerUrl1 makes
                // Substring throw, and the catch below turns that into a UserDefined error.
                if (url.Substring(url.Length - 1, 1) != "/")
                    url += "/";
                url += "UploadData.SVC/InfoMessage";
                InputPara inPara = new InputPara();
                inPara.logininfo = dswEnv_1.LogInInfo;
                inPara.activity = Activity_1;
                inPara.msg = Message_1;

                if (WebApi.SerializeInJSon(inPara, out jSonStr, out errstr) == false) {
                    ReturnInfo_Ret.errcode = UtilDataSync.ErrCode.UserDefined;
                    ReturnInfo_Ret.errstr = errstr + " Error Occurred While Creating JSON String Of Info. Message Data.";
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
                InfoMsgRetuVal InfoMsgRetuVal_In;
                if (WebApi.DeSerializeFromJSon<InfoMsgRetuVal>(jSonStr, out InfoMsgRetuVal_In, out errstr) == false) {
                    ReturnInfo_Ret.errcode = UtilDataSync.ErrCode.UserDefined;
                    ReturnInfo_Ret.errstr = errstr + " Error Occurred While Trying To Conver Response JSON To Object.";
                    return ReturnInfo_Ret;
                }
                // An errinfo.errcode of 0 is the only success case. Any other value is copied
                // unchanged, so the caller sees the server's own code and text rather than
                // UserDefined.
                if (InfoMsgRetuVal_In.errinfo.errcode != 0) {
                    ReturnInfo_Ret.errcode = InfoMsgRetuVal_In.errinfo.errcode;
                    ReturnInfo_Ret.errstr = InfoMsgRetuVal_In.errinfo.errdesc;
                    return ReturnInfo_Ret;
                }
            }
            catch(Exception ex) {
                ReturnInfo_Ret.errcode = UtilDataSync.ErrCode.UserDefined;
                ReturnInfo_Ret.errstr = ex.Message + " Error Occurred In UploadInfoMessage.Upload().";
            }
            // Reached on success with errcode 0 and an empty errstr, or after the catch has filled
            // both in.
            return ReturnInfo_Ret;
        }
        //=============================================== Sub Classes ========================================
        
        public class InfoMsgRetuVal
        {
            public ErrInfo errinfo;
            public int Saved_Retu;
        }

        public class InputPara
        {
            public LoginInfo logininfo;
            public string activity;
            public string msg;
        }

        /// <summary>
        /// Defaults to errcode 0 and an empty errstr, which the caller reads as success.
        /// </summary>
        public class ReturnInfo
        {
            public int errcode = 0;
            public string errstr = "";
        }

    }
}
