namespace SynoRo.DataSync
{
    /// <summary>
    /// Downloads joint working calls for one DCR date from the web service, then writes the ones
    /// not already present into the local DCRCALL table. DownLoadData must succeed before WriteData
    /// runs, because WriteData reads the list and date that DownLoadData leaves in m_RetuVal and
    /// m_DcrDate.
    /// </summary>
    public class DownLoadJWCalls
    {
        /// <summary>
        /// Request body: the whole object is serialized to JSON and posted, and dcrdate is also
        /// turned into m_DcrDate. Both members must be non-null or DownLoadData returns an error
        /// before any network call.
        /// </summary>
        public class InputPara
        {
            public LoginInfo    logininfo;
            public JSonDate     dcrdate;
        }

        /// <summary>
        /// One call from the server. WriteData copies most fields into a DCRCALL column of the same
        /// name, and drrid is also used to skip doctors that already have a call in the DCR.
        /// </summary>
        public class JwCallRecord
        {
            public string       drrid;
            public int          callin;             // Enum UtilDataSync.CallIn
            public string       camprid;
            public string       chemriddrcall;
            public string       postridjw1;
            public string       postridjw2;
            public string       postridjw3;
            public string       postridjw4;
            public int          noofbrandaware;
            public int          presstatus;         // Chemist Call
            public double       businessamount;     // Chemist Call
            public int          sciactyn;           // Chemist Call
            public int          ncsciactyn;         // Chemist Call
            public double       roi;                // Chemist Call
            public double       latitude;
            public double       longitude;
            public double       geolocaccuracy;
            public string       geolocprovider;
            /// <summary>
            /// A year of 1970 or earlier is written as Null in GEOLOCDATETIME instead of a date.
            /// </summary>
            public JSonDate     geolocdatetime;
        }
        /// <summary>
        /// Response body: errinfo becomes the result of DownLoadData, and lov is the list WriteData
        /// inserts from.
        /// </summary>
        public class JwCallRetuVal
        {
            public ErrInfo                  errinfo;
            public System.Collections.Generic.List<JwCallRecord> lov;

        }

        /// <summary>
        /// Set by DownLoadData's deserialization and kept even when the server's errinfo reports an
        /// error; WriteData only checks it for null.
        /// </summary>
        private JwCallRetuVal                           m_RetuVal;
        /// <summary>
        /// Built from year, month and day only, so its time is midnight; WriteData uses it to find
        /// the DCR row.
        /// </summary>
        private System.DateTime                         m_DcrDate;

        //==================================//
        // DownLoad Data From Remote Server //
        //==================================//
        public ErrInfo DownLoadData(string                  url_1, 
                                    InputPara               Ip_1 )
        {
            ErrInfo                         e;
            string                          s,
                                            js;
            byte[]                          PostData;
            // Starts null so the finally block can pass it to WebResponse_Close even when the
            // method returns before posting.
            System.Net.HttpWebResponse      hrep = null;

            e = new ErrInfo();
            try
            {
                //==================//
                // *** Get Responses
                if (Ip_1 == null)
                {
                    e.errcode = UtilDataSync.ErrCode.UserDefined;
                    e.errdesc = "Input Para Is Null.";
                    return e;
                }
                if (Ip_1.logininfo == null ||
                    Ip_1.dcrdate == null)
                {
                    e.errcode = UtilDataSync.ErrCode.UserDefined;
                    e.errdesc = "Input Para LoginInfo Or Dcr Date Is Null.";
                    return e;
                }

                //
                // Convert User Defined To System Date Time
                //
                try
                {
                    // An impossible date such as month 13 or 30 February makes the constructor
                    // throw, which is reported here as an input error instead of reaching the
                    // outer catch.
                    m_DcrDate = new System.DateTime(Ip_1.dcrdate.year,
                                                    Ip_1.dcrdate.month,
                                                    Ip_1.dcrdate.day);
                }
                catch (System.Exception exc)
                {
                    e.errcode = UtilDataSync.ErrCode.UserDefined;
                    e.errdesc = exc.Message + " Error Occurred While Trying To Create Dcr Date From Input Para.";
                    return e;
                }

                // Convert Input Para To JSon String
                if (!WelbeNia.WebApi.SerializeInJSon(Ip_1,
                                                   out js,
                                                   out s))
                {
                    e.errcode = UtilDataSync.ErrCode.UserDefined;
                    e.errdesc = s + " Error Occurred While Trying To Create JSON From Input Para.";
                    return e;
                }

                // The JSON text is posted as UTF-8 bytes.
                PostData = System.Text.Encoding.UTF8.GetBytes(js);
                // Adds a slash only when the base does not end with one, so a base ending in api
                // becomes api/DownloadData.svc/JWCalls either way. An empty url makes Substring
                // throw, which lands in the outer catch.
                if (url_1.Substring(url_1.Length - 1, 1) != "/")
                {
                    url_1 += "/";
                }
                url_1 += "DownloadData.svc/JWCalls";
                if (!WelbeNia.WebApi.PostData(url_1,
                                            PostData,
                                            out hrep,
                                            out s))
                {
                    // This failure is tagged PostData; every other failure in this method uses
                    // UserDefined.
                    e.errcode = UtilDataSync.ErrCode.PostData;
                    e.errdesc = s + " Error Occurred While Trying To Post Request To Get Data.";
                    return e;
                }

                // Convert To JSon String
                if (!WelbeNia.WebApi.WebResponse_Get_Response_String(hrep,
                                                                    out js,
                                                                    out s))
                {
                    e.errcode = UtilDataSync.ErrCode.UserDefined;
                    e.errdesc = s + " Error Occurred While Trying To Retrieve Response String.";
                    return e;
                }

                //
                // *** De-Serialize From Json
                //
                if (!WelbeNia.WebApi.DeSerializeFromJSon<JwCallRetuVal>(js,
                                                                        out m_RetuVal,
                                                                        out s))
                {
                    e.errcode = UtilDataSync.ErrCode.UserDefined;
                    e.errdesc = s + " Error Occurred While Trying To Create Joint Working Call List From Web Response.";
                    return e;
                }

                // A successful deserialization call is not taken as proof of a result. A null here
                // is rejected, and because m_RetuVal keeps that null, WriteData will also refuse
                // to run.
                if (m_RetuVal == null)
                {
                    e.errcode = UtilDataSync.ErrCode.UserDefined;
                    e.errdesc = "Can't Create List Of Joint Working From Response String.";
                    return e;
                }

                // A response without errinfo gives the caller nothing to report, so it is treated
                // as a failure even if lov was filled.
                if (m_RetuVal.errinfo == null)
                {
                    e.errcode = UtilDataSync.ErrCode.UserDefined;
                    e.errdesc = "Web Server Has Returned Null Error Info.";
                    return e;
                }

                // The server's own error info is returned as is, so a caller must check its
                // errcode to know whether the request succeeded on the server side.
                e = m_RetuVal.errinfo;
                return e;
            }
            catch(System.Exception exc)
            {
                e.errcode = UtilDataSync.ErrCode.UserDefined;
                e.errdesc = exc.Message + " Error Occurred In DownLoadJwCall.DownLoadData().";
                return e;
            }
            finally
            {
                // Runs on every exit, including the early validation returns where hrep is still
                // null.
                WelbeNia.WebApi.WebResponse_Close(hrep);
            }
        }
        
        /// <summary>
        /// Inserts the downloaded calls into the local DCR for m_DcrDate inside one transaction. It
        /// returns with no error if no DCR exists for that date, and marks the DCR as updated only
        /// when at least one row was added.
        /// </summary>
        public ErrInfo WriteData(SelnoFen.DataAccess dAcc_1)
        {
            ErrInfo                         e;
            string                          s,
                                            cols,
                                            vals,
                                            dcrguid;
            System.Data.DataTable           dt;
            bool                            fnd;
            int                             lv, nw;

            lv = 0;
            e = new ErrInfo();

            try
            {
                // Guards against WriteData being called before DownLoadData, or after a
                // DownLoadData that could not build a result.
                if (m_RetuVal == null)
                {
                    e.errcode = UtilDataSync.ErrCode.UserDefined;
                    e.errdesc = "Data Is Not Downloaded";
                    return e;
                }

                // Get Dcr Guid
                dcrguid = WelbeNia.NullTo.Str(WelbeNia.Util.GetName("DCR",
                                                                "ACDATE",
                                                                "'" + m_DcrDate.ToString("yyyy-MM-dd HH:mm:ss") + "'",
                                                                "GUID",
                                                                dAcc_1));
                // No DCR For The Date Hence Just Return
                if (string.IsNullOrWhiteSpace(dcrguid))
                {
                    // An absent DCR is not an error: the ErrInfo is returned as constructed,
                    // before any transaction is started and with nothing inserted.
                    return e;
                }

                // Get Next Display Order No
                SynoRo.DataObj.DoDCRCall.GetNextDispOrd(dcrguid, dAcc_1, out lv);

                // From here every return, including the error returns inside the loop, passes
                // through the finally block without a commit.
                if (!dAcc_1.BeginTrans(out s))
                {
                    e.errcode = UtilDataSync.ErrCode.UserDefined;
                    e.errdesc = s + " Error Occurred While Trying To Start Local Database Transaction.";
                    return e;
                }

                // Get Existing Joint Working Calls From DCR Call
                s = "SELECT DISTINCT DRRID FROM DCRCALL WHERE DCRGUID = " + WelbeNia.Util.StringValue4Db(dcrguid, true) + " AND CALLTYPE = " + ((int)DataObj.CallTypeEnum.Doctor).ToString();
                if (!dAcc_1.GetDataTable(s, out dt, out s))
                {
                    e.errcode = UtilDataSync.ErrCode.UserDefined;
                    e.errdesc = s + "\nError Occurred While Trying Retrieve DCR Call Records.";
                    return e;
                }
                
                // Loop For Each Joint Working Call
                nw = 0;
                // A null lov makes this foreach throw, which the catch reports as an error.
                foreach (JwCallRecord jC in m_RetuVal.lov)
                {
                    // Check If Call Already Exists In DCR Call
                    fnd = false;
                    // Linear scan with exact, case-sensitive string comparison; matching is only
                    // against rows that existed before this loop began.
                    foreach (System.Data.DataRow dR in dt.Rows)
                    {
                        if (WelbeNia.NullTo.Str(dR["DRRID"]) == jC.drrid)
                        {
                            fnd = true;
                            break;
                        }
                    }
                    if (fnd)
                        continue;       // Go To Next Call To Add

                    // Form Insert Query
                    cols = "GUID";
                    // The new row key is a fresh GUID with its dashes removed, leaving 32 hex
                    // characters.
                    vals = WelbeNia.Util.StringValue4Db(System.Guid.NewGuid().ToString().Replace("-",""),
                                                        true);
                    cols += ",DCRGUID";
                    vals += "," + WelbeNia.Util.StringValue4Db(dcrguid,
                                                                true);
                    cols += ",DRRID";
                    vals += "," + WelbeNia.Util.StringValue4Db(jC.drrid,
                                                                true);
                    cols += ",CALLTYPE";
                    // Every joint working call is stored as a visited doctor call, whatever the
                    // downloaded record holds.
                    vals += "," + ((int)DataObj.CallTypeEnum.Doctor).ToString();
                    cols += ",VISITSTATUS";
                    vals += "," + ((int)DataObj.VisitStatusEnum.Visited).ToString();
                    cols += ",CALLIN";
                    // Integer fields are appended unquoted with their default ToString.
                    vals += "," + jC.callin.ToString();
                    cols += ",CAMPRID";
                    vals += "," + WelbeNia.Util.StringValue4Db(jC.camprid,
                                                                true);
                    cols += ",POSTRIDJW1";
                    vals += "," + WelbeNia.Util.StringValue4Db(jC.postridjw1,
                                                                true);
                    cols += ",POSTRIDJW2";
                    vals += "," + WelbeNia.Util.StringValue4Db(jC.postridjw2,
                                                                true);
                    cols += ",POSTRIDJW3";
                    vals += "," + WelbeNia.Util.StringValue4Db(jC.postridjw3,
                                                                true);
                    cols += ",POSTRIDJW4";
                    vals += "," + WelbeNia.Util.StringValue4Db(jC.postridjw4,
                                                                true);
                    cols += ",SCIACTYN";
                    vals += "," + jC.sciactyn.ToString();
                    cols += ",NCSCIACTYN";
                    vals += "," + jC.ncsciactyn.ToString();
                    cols += ",NOOFBRANDAWARE";
                    vals += "," + jC.noofbrandaware.ToString();
                    cols += ",PRESSTATUS";
                    vals += "," + jC.presstatus.ToString();
                    cols += ",BUSINESSAMOUNT";
                    // Invariant culture keeps the decimal point as a dot whatever the device
                    // culture is; 1234.5 is written as 1234.50.
                    vals += "," + jC.businessamount.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture);
                    cols += ",ROI";
                    vals += "," + jC.roi.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture);
                    cols += ",LATITUDE";
                    // Coordinates are rounded to four decimals, so 12.345678 is written as
                    // 12.3457; accuracy keeps six.
                    vals += "," + jC.latitude.ToString("0.0000", System.Globalization.CultureInfo.InvariantCulture);
                    cols += ",LONGITUDE";
                    vals += "," + jC.longitude.ToString("0.0000", System.Globalization.CultureInfo.InvariantCulture);
                    cols += ",GEOLOCACCURACY";
                    vals += "," + jC.geolocaccuracy.ToString("0.000000", System.Globalization.CultureInfo.InvariantCulture);
                    cols += ",GEOLOCPROVIDER";
                    vals += "," + WelbeNia.Util.StringValue4Db(jC.geolocprovider,
                                                                true);
                    cols += ",GEOLOCDATETIME";
                    // A null geolocdatetime throws here and is caught below. Years up to 1970
                    // store Null, and later years store the converted date with its time.
                    if (jC.geolocdatetime.year <= 1970)
                    {
                        vals += ",Null";
                    }
                    else
                    {
                        vals += ",'" + UtilDataSync.JSonDate2Date(jC.geolocdatetime).ToString("yyyy-MM-dd HH:mm:ss") + "'";
                    }
                    cols += ",DISPORD";
                    vals += "," + lv.ToString();

                    // Construct Query
                    s = "INSERT INTO DCRCALL (" + cols + ") VALUES (" + vals + ")";
                    if (!dAcc_1.ExecuteQuery(s, out s))
                    {
                        e.errcode = UtilDataSync.ErrCode.UserDefined;
                        e.errdesc = s + "\nError Occurred While Trying To Add Joint Working Call.";
                        return e;
                    }
                    // nw counts inserted rows, and lv moves to the next display order only after a
                    // successful insert.
                    nw++;
                    lv++;   // Next Display Order No
                }

                // Update Dcr Updtflg To 1('True')
                if (nw > 0)
                {
                    // Skipped when every call already existed, so an unchanged DCR is not flagged
                    // as updated.
                    SynoRo.DataObj.DoDCR.UpdateUpdtFlg(dcrguid,
                                                        (int)DataObj.UpdtFlgEnum.Updated,
                                                        dAcc_1);
                }

                // End Transaction
                if (!dAcc_1.CommitTrans(ref s))
                {
                    e.errcode = UtilDataSync.ErrCode.UserDefined;
                    e.errdesc = s + " Error Occurred While Trying To Commit Local Database Transaction.";
                    return e;
                }
            }
            catch(System.Exception exc)
            {
                e.errcode = UtilDataSync.ErrCode.UserDefined;
                e.errdesc = exc.Message + " Error Occurred In DownLoadChemistMaster.WriteData().";
                return e;
            }
            finally
            {
                // Runs after a commit as well as after failures; any row inserted before an error
                // return is never committed by this method.
                WelbeNia.UtildAcc.RollBackTransaction(dAcc_1);
            }

            // Reached only after a successful commit, returning the ErrInfo as constructed.
            return e;
        }

    }
}
