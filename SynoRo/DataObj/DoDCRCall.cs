/*
 * Loads, edits, validates and writes one DCRCALL row together with its child DoDCRCallItem object,
 * and reports failures through ErrorInfo values instead of throwing. A caller first calls OpenObj
 * with Add, Delete or another defined mode, which reads the row into private fields and opens the
 * child items. The caller then sets properties and calls SaveObj with the parent DCR GUID, or
 * calls CloseObj to discard the changes. SaveObj runs GetRecords, ValidDb and WriteDb in one
 * transaction on a fresh DataAccess, saving the child items and flagging the parent DCR as updated
 * before it commits. The static Delete overloads and GetNextDispOrd work without an open instance.
 */
namespace SynoRo.DataObj
{
    using SelnoFen;
    using WelbeNia;
    using System;
    using System.Data;
    using static ErrorInfo;
    using static RunTimeConfig;

    /// <summary>
    /// Instances keep state: p_OpenMode is None until OpenObj succeeds and goes back to None after
    /// a successful SaveObj or CloseObj, so one instance handles one open/save cycle at a time.
    /// </summary>
    class DoDCRCall
    {
        /// <summary>
        /// Connection used only while OpenObj or SaveObj runs; each of them gets a new one and
        /// closes it in its finally block.
        /// </summary>
        DataAccess m_dAcc;
        /// <summary>
        /// Holds the DCRCALL query result from GetRecords until WriteDb uses it; it is set to null
        /// in the finally of OpenObj and SaveObj, so SaveObj reads the row again rather than
        /// reusing the table from OpenObj.
        /// </summary>
        DataTable m_dTblDCRCall;
        /// <summary>
        /// None means not opened; OpenObj, SaveObj and CloseObj branch on this value.
        /// </summary>
        DoOpenMode p_OpenMode;
        string p_Guid;
        string p_DcrGuid;
        CallTypeEnum p_CallType;
        CallInEnum p_CallIn;
        string p_DrRid;
        /// <summary>
        /// op_DrRid and op_ChemRid keep the values read from the database, so CheckDuplicateCall
        /// can skip its query when the doctor or chemist is unchanged; in Add mode both stay empty.
        /// </summary>
        string op_DrRid;
        string p_ChemRid;
        string op_ChemRid;
        string p_PostRidJW1;
        string p_PostRidJW2;
        string p_PostRidJW3;
        string p_PostRidJW4;
        VisitStatusEnum p_VisitStatus;
        double p_Latitude;
        double p_Longitude;
        double p_GeoLocAccuracy;
        string p_GeoLocProvider;
        DateTime p_GeoLocDateTime;
        /// <summary>
        /// Child items object, created anew by each FillProp and saved under this call's GUID by
        /// WriteDb.
        /// </summary>
        DoDCRCallItem p_dtDcrCallItem;

        #region << Properties >>
        public string Guid
        {
            get
            {
                return p_Guid;
            }
        }
        /// <summary>
        /// Loaded from the row outside Add mode; SaveObj takes the DCR GUID as a parameter and does
        /// not use this value.
        /// </summary>
        public string DcrGuid
        {
            get
            {
                return p_DcrGuid;
            }
        }
        public DoOpenMode OpenMode
        {
            get
            {
                return p_OpenMode;
            }
        }
        public VisitStatusEnum VisitStatus
        {
            get
            {
                return p_VisitStatus;
            }
            set
            {
                p_VisitStatus = value;
            }
        }
        /// <summary>
        /// Has no setter; it changes only when the row is loaded or when the DrRid or ChemRid
        /// setter runs.
        /// </summary>
        public CallTypeEnum CallType
        {
            get
            {
                return p_CallType;
            }
        }
        public CallInEnum CallIn
        {
            get
            {
                return p_CallIn;
            }
            set
            {
                p_CallIn = value;
            }
        }
        public string DrRid
        {
            get
            {
                return p_DrRid;
            }
            set
            {
                p_DrRid = value;
                // Setting a doctor turns the call into a doctor call and clears the chemist, so
                // whichever of DrRid and ChemRid was set last decides CallType; for example,
                // setting ChemRid and then DrRid leaves CallType Doctor with ChemRid empty.
                p_CallType = CallTypeEnum.Doctor;
                p_ChemRid = "";
            }
        }
        public string ChemRid
        {
            get
            {
                return p_ChemRid;
            }
            set
            {
                p_ChemRid = value;
                // Mirror of the DrRid setter: choosing a chemist makes this a chemist call and
                // drops the doctor.
                p_CallType = CallTypeEnum.Chemist;
                p_DrRid = "";
            }
        }
        public string PostRidJW1
        {
            get
            {
                return p_PostRidJW1;
            }
            set
            {
                p_PostRidJW1 = value;
            }
        }
        public string PostRidJW2
        {
            get
            {
                return p_PostRidJW2;
            }
            set
            {
                p_PostRidJW2 = value;
            }
        }
        public string PostRidJW3
        {
            get
            {
                return p_PostRidJW3;
            }
            set
            {
                p_PostRidJW3 = value;
            }
        }
        public string PostRidJW4
        {
            get
            {
                return p_PostRidJW4;
            }
            set
            {
                p_PostRidJW4 = value;
            }
        }
        public double Latitude
        {
            get
            {
                return p_Latitude;
            }
            set
            {
                // Kept rounded to six decimal places, so 12.34567891 becomes 12.345679, and
                // WriteDb writes the rounded value.
                p_Latitude = Math.Round(value, 6);
            }
        }
        public double Longitude
        {
            get
            {
                return p_Longitude;
            }
            set
            {
                p_Longitude = Math.Round(value, 6);
            }
        }
        public double GeoLocAccuracy
        {
            get
            {
                return p_GeoLocAccuracy;
            }
            set
            {
                p_GeoLocAccuracy = Math.Round(value, 6);
            }
        }
        public string GeoLocProvider
        {
            get
            {
                return p_GeoLocProvider;
            }
            set
            {
                p_GeoLocProvider = value;
            }
        }
        public DateTime GeoLocDateTime
        {
            get
            {
                return p_GeoLocDateTime;
            }
            set
            {
                p_GeoLocDateTime = value;
            }
        }
        public DoDCRCallItem DcrCallItem
        {
            get
            {
                return p_dtDcrCallItem;
            }
        }
        #endregion

        /// <summary>
        /// Leaves the state untouched and returns an error when the mode is None or not a defined
        /// enum value, or when the object is already open.
        /// </summary>
        public ErrorInfo OpenObj(DoOpenMode OpenMode_1, string Guid_1)
        {
            ErrorInfo objErrInfo = new ErrorInfo();
            try
            {
                // Enum.IsDefined rejects integers cast to DoOpenMode that have no named member.
                if (OpenMode_1 == DoOpenMode.None || (Enum.IsDefined(OpenMode_1.GetType(), OpenMode_1) == false))
                {
                    objErrInfo.SetErrorState = ErrorInfo.ErrorStateEnum.UnRecoverableError;
                    objErrInfo.AddErrorString("Requested OpenMode Is Invalid.");
                    return objErrInfo;
                }
                if (p_OpenMode != DoOpenMode.None)
                {
                    objErrInfo.SetErrorState = ErrorInfo.ErrorStateEnum.UnRecoverableError;
                    objErrInfo.AddErrorString("Object Is Already Opened.");
                    return objErrInfo;
                }
                m_dAcc = UtildAcc.GetNew_Opened_dAcc(g_dAcc);
                // Add mode keeps an empty key; every other mode needs a non-blank GUID of an
                // existing row.
                p_Guid = "";
                if (OpenMode_1 != DoOpenMode.Add)
                {
                    if (string.IsNullOrWhiteSpace(Guid_1) == true)
                    {
                        objErrInfo.SetErrorState = ErrorInfo.ErrorStateEnum.UnRecoverableError;
                        objErrInfo.AddErrorString("Record Key Value Is Not Specified.");
                        return objErrInfo;
                    }
                    p_Guid = Guid_1;
                }
                objErrInfo = FillProp(OpenMode_1);
                if (objErrInfo.GetErrorState != ErrorStateEnum.NoError)
                {
                    return objErrInfo;
                }
                // The mode is stored only after FillProp succeeds, so a failed open leaves
                // p_OpenMode at None and OpenObj can be called again, although the fields may
                // still hold partly loaded values.
                p_OpenMode = OpenMode_1;
            }
            catch (Exception objException)
            {
                objErrInfo.SetErrorState = ErrorInfo.ErrorStateEnum.UnRecoverableError;
                objErrInfo.AddErrorString(objException.Message + " Error Occurred In OpenObj().");
            }
            finally
            {
                // Runs on every exit, including early returns: the table is dropped and the
                // connection closed, so after OpenObj only the fields and the child object hold
                // the loaded data.
                m_dTblDCRCall = null;
                UtildAcc.ClosedAcc(ref m_dAcc);
            }
            return objErrInfo;
        }

        /// <summary>
        /// Needs an open object and a non-blank DcrGuid_1, which becomes DCRGUID of a new row and
        /// limits the duplicate and display-order queries to that DCR.
        /// </summary>
        public ErrorInfo SaveObj(string DcrGuid_1)
        {
            ErrorInfo objErrInfo = new ErrorInfo();
            string strErrMsg;
            try
            {
                if (p_OpenMode == DoOpenMode.None)
                {
                    objErrInfo.SetErrorState = ErrorInfo.ErrorStateEnum.UnRecoverableError;
                    objErrInfo.AddErrorString("Object Is Not Opened.");
                    return objErrInfo;
                }
                if (string.IsNullOrWhiteSpace(DcrGuid_1) == true)
                {
                    objErrInfo.SetErrorState = ErrorInfo.ErrorStateEnum.UnRecoverableError;
                    objErrInfo.AddErrorString("DCR Guid Is Not Passed.");
                    return objErrInfo;
                }
                m_dAcc = UtildAcc.GetNew_Opened_dAcc(g_dAcc);
                // Everything from here on runs in one transaction; an early return leaves it
                // uncommitted, and the finally block calls RollBackTransaction.
                if (m_dAcc.BeginTrans(out strErrMsg) != true)
                {
                    objErrInfo.SetErrorState = ErrorInfo.ErrorStateEnum.UnRecoverableError;
                    objErrInfo.AddErrorString(strErrMsg);
                    return objErrInfo;
                }
                #region << Transaction Scope >>
                // The row is read again on this new connection because OpenObj discarded its
                // table; outside Add mode this step fails if the row has been removed in the
                // meantime.
                objErrInfo = GetRecords(p_OpenMode);
                if (objErrInfo.GetErrorState != ErrorStateEnum.NoError)
                {
                    return objErrInfo;
                }
                objErrInfo = ValidDb(DcrGuid_1);
                if (objErrInfo.GetErrorState != ErrorStateEnum.NoError)
                {
                    return objErrInfo;
                }
                objErrInfo = WriteDb(DcrGuid_1);
                if (objErrInfo.GetErrorState != ErrorStateEnum.NoError)
                {
                    return objErrInfo;
                }
                if (objErrInfo.GetErrorState == ErrorStateEnum.NoError)
                {
                    if (m_dAcc.CommitTrans(ref strErrMsg) != true)
                    {
                        objErrInfo.SetErrorState = ErrorInfo.ErrorStateEnum.UnRecoverableError;
                        objErrInfo.AddErrorString(strErrMsg + " Error Occurred While Trying To Commit Transaciton.");
                    }
                }
                #endregion
            }
            catch (Exception objException)
            {
                objErrInfo.SetErrorState = ErrorInfo.ErrorStateEnum.UnRecoverableError;
                objErrInfo.AddErrorString(objException.Message + " Error Occurred In SaveObj().");
            }
            finally
            {
                m_dTblDCRCall = null;
                // Called on every path, after a commit as well as after a failure.
                UtildAcc.RollBackTransaction(m_dAcc);
                // Only a fully successful save closes the child and resets to the unopened state;
                // on failure the object stays open with the caller's values, so they can be
                // corrected and SaveObj called again.
                if (objErrInfo != null)
                {
                    if (objErrInfo.GetErrorState == ErrorStateEnum.NoError)
                    {
                        CloseChildObjects();
                        ReInitState();
                    }
                }
                UtildAcc.ClosedAcc(ref m_dAcc);
            }
            return objErrInfo;
        }

        /// <summary>
        /// Discards an open object without writing anything; on an unopened object it does nothing
        /// and returns an empty ErrorInfo.
        /// </summary>
        public ErrorInfo CloseObj()
        {
            ErrorInfo objErrInfo = new ErrorInfo();
            if (p_OpenMode == DoOpenMode.None)
            {
                return objErrInfo;
            }
            CloseChildObjects();
            ReInitState();
            return objErrInfo;
        }

        /// <summary>
        /// Loads the state for OpenObj under its own transaction on m_dAcc: it resets the fields,
        /// reads the row, copies it into the fields outside Add mode, then opens the child items on
        /// the same connection. The commit is reached only if both reads succeed, and the finally
        /// block calls RollBackTransaction on every path.
        /// </summary>
        ErrorInfo FillProp(DoOpenMode OpenMode_1)
        {
            ErrorInfo objErrInfo = new ErrorInfo();
            string strErrMsg = "";
            try
            {
                if (m_dAcc.BeginTrans(out strErrMsg) != true)
                {
                    objErrInfo.SetErrorState = ErrorInfo.ErrorStateEnum.UnRecoverableError;
                    objErrInfo.AddErrorString(strErrMsg);
                    return objErrInfo;
                }
                // The reset comes first so that Add mode starts from the defaults (Doctor call,
                // Morning, NotVisited, zero coordinates) and not from values left over.
                ReInitProp();
                objErrInfo = GetRecords(OpenMode_1);
                if (objErrInfo.GetErrorState != ErrorStateEnum.NoError) { return objErrInfo; }
                if (OpenMode_1 != DoOpenMode.Add)
                {
                    AssignProp();
                }
                // In Add mode p_Guid is empty here, so the child is opened with an empty call key.
                objErrInfo = dtDcrCallItem_Open(OpenMode_1, p_Guid);
                if (objErrInfo.GetErrorState != ErrorStateEnum.NoError) { return objErrInfo; }
                if (m_dAcc.CommitTrans(ref strErrMsg) != true)
                {
                    objErrInfo.SetErrorState = ErrorInfo.ErrorStateEnum.UnRecoverableError;
                    objErrInfo.AddErrorString(strErrMsg);
                }
            }
            catch (Exception objException)
            {
                objErrInfo.SetErrorState = ErrorInfo.ErrorStateEnum.UnRecoverableError;
                objErrInfo.AddErrorString(objException.Message + " Error Occurred In FillProp().");
            }
            finally
            {
                UtildAcc.RollBackTransaction(m_dAcc);
            }
            return objErrInfo;
        }


        /// <summary>
        /// Fills m_dTblDCRCall with the row whose GUID is p_Guid; in Add mode the table serves for
        /// its columns, and WriteDb adds the new row to it.
        /// </summary>
        ErrorInfo GetRecords(DoOpenMode OpenMode_1)
        {
            ErrorInfo objErrInfo = new ErrorInfo();
            try
            {
                string strSql, strErrMsg;
                // Key used in Add mode: a one-character control string, which cannot equal a GUID
                // made in WriteDb (32 hex digits), so the query matches none of those rows but the
                // table still gets its columns.
                string strKeyValue = System.Convert.ToString((char)29);
                if (OpenMode_1 != DoOpenMode.Add)
                {
                    strKeyValue = p_Guid;
                }
                // SqlStr doubles the single quotes so the value stays inside the quoted literal.
                strSql = "SELECT * FROM DCRCALL WHERE GUID='" + SqlStr(strKeyValue) + "'";
                if (m_dAcc.GetDataTable(strSql, out m_dTblDCRCall, out strErrMsg) != true)
                {
                    objErrInfo.SetErrorState = ErrorInfo.ErrorStateEnum.UnRecoverableError;
                    objErrInfo.AddErrorString("Error Occurred While Trying To Retrieve DCR Call Record.");
                    return objErrInfo;
                }
                // An empty result counts as an error only when an existing row is expected.
                if (OpenMode_1 != DoOpenMode.Add)
                {
                    if (m_dTblDCRCall.Rows.Count <= 0)
                    {
                        objErrInfo.SetErrorState = ErrorInfo.ErrorStateEnum.UnRecoverableError;
                        objErrInfo.AddErrorString("Requested Record Not Found In Database.");
                        return objErrInfo;
                    }
                }
            }
            catch (Exception objException)
            {
                objErrInfo.SetErrorState = ErrorInfo.ErrorStateEnum.UnRecoverableError;
                objErrInfo.AddErrorString(objException.Message + " Error Occurred In GetRecords().");
            }
            return objErrInfo;
        }

        /// <summary>
        /// Goes back to the unopened state; the child object reference is left in place, and
        /// CloseChildObjects is what closes it.
        /// </summary>
        void ReInitState()
        {
            ReInitProp();
            p_OpenMode = DoOpenMode.None;
            p_Guid = "";
        }

        void ReInitProp()
        {
            p_DcrGuid = "";
            p_CallIn = CallInEnum.Morning;
            p_CallType = CallTypeEnum.Doctor;
            p_DrRid = "";
            op_DrRid = "";
            p_ChemRid = "";
            op_ChemRid = "";
            p_VisitStatus = VisitStatusEnum.NotVisited;
            p_PostRidJW1 = "";
            p_PostRidJW2 = "";
            p_PostRidJW3 = "";
            p_PostRidJW4 = "";
            p_Latitude = 0.0;
            p_Longitude = 0.0;
            p_GeoLocAccuracy = 0.0;
            p_GeoLocProvider = "";
            p_GeoLocDateTime = DateTime.MinValue;
        }

        /// <summary>
        /// Copies the first row into the fields; outside Add mode GetRecords has already made sure
        /// that row exists. The loaded doctor and chemist are also copied into the op_ fields as
        /// the baseline for duplicate checking.
        /// </summary>
        void AssignProp()
        {
            DataRow drRow = m_dTblDCRCall.Rows[0];
            p_DcrGuid = NullTo.Str(drRow["DCRGUID"]);
            p_VisitStatus = (VisitStatusEnum)NullTo.Int32(drRow["VISITSTATUS"]);
            p_CallIn = (CallInEnum)NullTo.Int32(drRow["CALLIN"]);
            p_CallType = (CallTypeEnum)NullTo.Int32(drRow["CALLTYPE"]);
            p_DrRid = NullTo.Str(drRow["DRRID"]);
            op_DrRid = p_DrRid;
            p_ChemRid = NullTo.Str(drRow["CHEMRID"]);
            op_ChemRid = p_ChemRid;
            p_PostRidJW1 = NullTo.Str(drRow["POSTRIDJW1"]);
            p_PostRidJW2 = NullTo.Str(drRow["POSTRIDJW2"]);
            p_PostRidJW3 = NullTo.Str(drRow["POSTRIDJW3"]);
            p_PostRidJW4 = NullTo.Str(drRow["POSTRIDJW4"]);
            p_Latitude = NullTo.Dbl(drRow["LATITUDE"]);
            p_Longitude = NullTo.Dbl(drRow["LONGITUDE"]);
            p_GeoLocAccuracy = NullTo.Dbl(drRow["GEOLOCACCURACY"]);
            p_GeoLocProvider = NullTo.Str(drRow["GEOLOCPROVIDER"]);
            p_GeoLocDateTime = NullTo.DateTime(drRow["GEOLOCDATETIME"]);
        }

        /// <summary>
        /// Delete skips every check. Otherwise the call type must have its matching id (a doctor
        /// call needs DrRid, a chemist call needs ChemRid), any other type is rejected, and the
        /// call must then not duplicate another call in the same DCR.
        /// </summary>
        ErrorInfo ValidDb(string DcrGuid_1)
        {
            ErrorInfo objErrInfo = new ErrorInfo();
            try
            {
                if (p_OpenMode == DoOpenMode.Delete) { return objErrInfo; }
                if (p_CallType == CallTypeEnum.Chemist)
                {
                    if (string.IsNullOrWhiteSpace(p_ChemRid) == true)
                    {
                        objErrInfo.SetErrorState = ErrorInfo.ErrorStateEnum.UnRecoverableError;
                        objErrInfo.AddErrorString("Chemist Is Not Selected.");
                        return objErrInfo;
                    }
                }
                else if (p_CallType == CallTypeEnum.Doctor)
                {
                    if (string.IsNullOrWhiteSpace(p_DrRid) == true)
                    {
                        objErrInfo.SetErrorState = ErrorInfo.ErrorStateEnum.UnRecoverableError;
                        objErrInfo.AddErrorString("Doctor Is Not Selected.");
                        return objErrInfo;
                    }
                }
                else
                {
                    objErrInfo.SetErrorState = ErrorInfo.ErrorStateEnum.UnRecoverableError;
                    objErrInfo.AddErrorString("Call Type Is Invalid.");
                    return objErrInfo;
                }
                objErrInfo = CheckDuplicateCall(DcrGuid_1);
                if (objErrInfo.GetErrorState != ErrorStateEnum.NoError) { return objErrInfo; }
            }
            catch (Exception objException)
            {
                objErrInfo.SetErrorState = ErrorInfo.ErrorStateEnum.UnRecoverableError;
                objErrInfo.AddErrorString(objException.Message + " Error Occurred In ValidDb().");
            }
            return objErrInfo;
        }

        /// <summary>
        /// Looks for another DCRCALL row in the same DCR with the same doctor or chemist, leaving
        /// this row out by GUID. For example, a call loaded with DrRid D1 that still has D1 returns
        /// at once; changing it to D2 queries for rows with DCRGUID equal to DcrGuid_1, DRRID D2
        /// and a different GUID, and any match is an error.
        /// </summary>
        ErrorInfo CheckDuplicateCall(string DcrGuid_1)
        {
            string strSql = "";
            string strErrMsg, strKeyValue;
            string strCaption = "";
            ErrorInfo objErrInfo = new ErrorInfo();
            try
            {
                // In Add mode there is no own row to leave out, so the control-string key makes
                // the GUID <> clause pass for every row whose GUID was made by WriteDb.
                strKeyValue = System.Convert.ToString((char)29);
                if (OpenMode != DoOpenMode.Add)
                {
                    strKeyValue = p_Guid;
                }
                if (p_CallType == CallTypeEnum.Chemist)
                {
                    // In Add mode op_ChemRid is empty, so any chemist chosen is checked.
                    if (p_ChemRid == op_ChemRid)
                    {
                        return objErrInfo;
                    }
                    strCaption = "Chemist";
                    strSql = "SELECT GUID FROM DCRCALL WHERE DCRGUID='" + SqlStr(DcrGuid_1) + "' AND " +
                             " GUID <> '" + SqlStr(strKeyValue) + "' AND " +
                             " CHEMRID = '" + SqlStr(p_ChemRid) + "'";
                }
                else if (p_CallType == CallTypeEnum.Doctor)
                {
                    if (p_DrRid == op_DrRid)
                    {
                        return objErrInfo;
                    }
                    strCaption = "Doctor";
                    strSql = "SELECT GUID FROM DCRCALL WHERE DCRGUID='" + SqlStr(DcrGuid_1) + "' AND " +
                             " GUID <> '" + SqlStr(strKeyValue) + "' AND " +
                             " DRRID = '" + SqlStr(p_DrRid) + "'";
                }
                // When reached from ValidDb, call types other than Doctor and Chemist have already
                // been rejected, so one of the branches above has set strSql.
                bool RecordExist;
                if (Util.RecordExist(m_dAcc, strSql, out RecordExist, out strErrMsg) != true)
                {
                    objErrInfo.SetErrorState = ErrorInfo.ErrorStateEnum.UnRecoverableError;
                    objErrInfo.AddErrorString(strErrMsg + " Error Occurred While Trying To Check Duplication Of " + strCaption + " Call.");
                    return objErrInfo;
                }
                if (RecordExist == true)
                {
                    objErrInfo.SetErrorState = ErrorInfo.ErrorStateEnum.UnRecoverableError;
                    objErrInfo.AddErrorString(strCaption + " Call Being Duplicate.");
                    return objErrInfo;
                }
            }
            catch (Exception objException)
            {
                objErrInfo.SetErrorState = ErrorInfo.ErrorStateEnum.UnRecoverableError;
                objErrInfo.AddErrorString(objException.Message + " Error Occurred In CheckDuplicateCall().");
            }
            return objErrInfo;
        }

        /// <summary>
        /// Returns one more than the highest DISPORD among the DCR's calls; existing orders 1, 2
        /// and 5 give 6, so gaps are not reused. WriteDb passes the connection that holds the save
        /// transaction.
        /// </summary>
        public static ErrorInfo GetNextDispOrd(string DcrGuid_1, DataAccess dAcc_1, out int DispOrd_Retu)
        {
            ErrorInfo objErrInfo;
            string strSql;
            string strErrMsg;
            DataTable dTblTemp;
            DataRow drTemp = null;
            objErrInfo = new ErrorInfo();
            // Set before the try so the out parameter has a value on every path; if the query
            // returns no row it stays 0 and the result is 1.
            DispOrd_Retu = 0;
            try
            {
                strSql = "SELECT MAX(DISPORD) AS MAXDISPORD FROM DCRCALL WHERE DCRGUID='" + SqlStr(DcrGuid_1) + "'";
                if (dAcc_1.GetDataTable(strSql, out dTblTemp, out strErrMsg) != true)
                {
                    objErrInfo.SetErrorState = ErrorInfo.ErrorStateEnum.UnRecoverableError;
                    objErrInfo.AddErrorString(strErrMsg);
                    return objErrInfo;
                }
                if (dTblTemp.Rows.Count > 0)
                {
                    drTemp = dTblTemp.Rows[0];
                    DispOrd_Retu = NullTo.Int32(drTemp["MAXDISPORD"]);
                }
                DispOrd_Retu = DispOrd_Retu + 1;
            }
            catch (Exception objException)
            {
                objErrInfo.SetErrorState = ErrorInfo.ErrorStateEnum.UnRecoverableError;
                objErrInfo.AddErrorString(objException.Message + " Error Occurred In GetNextDispOrd().");
            }
            return objErrInfo;
        }

        /// <summary>
        /// Applies the open mode to m_dTblDCRCall, writes the table to DCRCALL keyed on GUID, saves
        /// the child items under this call's GUID and then marks the parent DCR as updated, all on
        /// m_dAcc inside SaveObj's transaction.
        /// </summary>
        ErrorInfo WriteDb(string DcrGuid_1)
        {
            string strErrMsg;
            string guid_cap;
            int DispOrd;
            ErrorInfo objErrInfo = new ErrorInfo();
            DataRow drCur = null;
            try
            {
                // Taken before the row is deleted, because a deleted DataRow's values can no
                // longer be read; in other modes the row's GUID replaces it below.
                guid_cap = p_Guid;
                if (p_OpenMode == DoOpenMode.Delete)
                {
                    m_dTblDCRCall.Rows[0].Delete();
                }
                if (p_OpenMode != DoOpenMode.Delete)
                {
                    if (p_OpenMode == DoOpenMode.Add)
                    {
                        objErrInfo = GetNextDispOrd(DcrGuid_1, m_dAcc, out DispOrd);
                        if (objErrInfo.GetErrorState != ErrorStateEnum.NoError)
                        {
                            objErrInfo.AddErrorString("Error Occurred While Trying To Get Call Display Order.");
                            return objErrInfo;
                        }
                        // An empty value array adds a row with column defaults; the key, parent,
                        // display order and entry time are then set, only for new rows.
                        drCur = m_dTblDCRCall.Rows.Add(new object[] { });
                        // The new key is the 32 hex digits of a fresh GUID with the dashes
                        // removed.
                        drCur["GUID"] = System.Guid.NewGuid().ToString().Replace("-", "");
                        drCur["DCRGUID"] = DcrGuid_1;
                        drCur["DISPORD"] = DispOrd;
                        drCur["EDATETIME"] = Util.GetEDateTime();
                    }
                    else
                    {
                        drCur = m_dTblDCRCall.Rows[0];
                    }
                    // For a new row this takes the GUID just generated, so the child items are
                    // saved under the new call's key.
                    guid_cap = NullTo.Str(drCur["GUID"]);
                    drCur["CALLTYPE"] = p_CallType;
                    drCur["CALLIN"] = p_CallIn;
                    drCur["VISITSTATUS"] = p_VisitStatus;
                    // Blank or whitespace ids are written as NULL rather than as empty strings;
                    // after DrRid is set, for example, ChemRid is empty and CHEMRID becomes NULL.
                    drCur["DRRID"] = string.IsNullOrWhiteSpace(p_DrRid) ? (object)DBNull.Value : p_DrRid;
                    drCur["CHEMRID"] = string.IsNullOrWhiteSpace(p_ChemRid) ? (object)DBNull.Value : p_ChemRid;
                    drCur["POSTRIDJW1"] = string.IsNullOrWhiteSpace(p_PostRidJW1) ? (object)DBNull.Value : p_PostRidJW1;
                    drCur["POSTRIDJW2"] = string.IsNullOrWhiteSpace(p_PostRidJW2) ? (object)DBNull.Value : p_PostRidJW2;
                    drCur["POSTRIDJW3"] = string.IsNullOrWhiteSpace(p_PostRidJW3) ? (object)DBNull.Value : p_PostRidJW3;
                    drCur["POSTRIDJW4"] = string.IsNullOrWhiteSpace(p_PostRidJW4) ? (object)DBNull.Value : p_PostRidJW4;
                    drCur["LATITUDE"] = p_Latitude;
                    drCur["LONGITUDE"] = p_Longitude;
                    drCur["GEOLOCACCURACY"] = p_GeoLocAccuracy;
                    drCur["GEOLOCPROVIDER"] = p_GeoLocProvider;
                    // DateTime.MinValue, the ReInitProp default, stands for no geolocation time
                    // and is written as NULL.
                    if (p_GeoLocDateTime == DateTime.MinValue)
                    {
                        drCur["GEOLOCDATETIME"] = DBNull.Value;
                    }
                    else
                    {
                        drCur["GEOLOCDATETIME"] = p_GeoLocDateTime;
                    }
                    // Every save that is not a delete flags the row as updated.
                    drCur["UPDTFLG"] = (int)UpdtFlgEnum.Updated;
                }
                if (m_dAcc.WriteToDatabase(m_dTblDCRCall, "DCRCALL", "GUID", out strErrMsg) != true)
                {
                    objErrInfo.SetErrorState = ErrorInfo.ErrorStateEnum.UnRecoverableError;
                    objErrInfo.AddErrorString(strErrMsg + " Error Occurred While Trying To Write Record In Table DCRCALL.");
                    return objErrInfo;
                }
                // Items are saved after the call row; in Delete mode the flag tells the child to
                // delete them.
                objErrInfo = dtDcrCallItem_Save(guid_cap, (p_OpenMode == DoOpenMode.Delete) ? true : false);
                if (objErrInfo.GetErrorState != ErrorStateEnum.NoError)
                {
                    return objErrInfo;
                }
                // The parent DCR is flagged as updated for adds, edits and deletes alike.
                objErrInfo = DoDCR.UpdateUpdtFlg(DcrGuid_1, (int)UpdtFlgEnum.Updated, m_dAcc);
                if (objErrInfo.GetErrorState != ErrorStateEnum.NoError)
                {
                    objErrInfo.AddErrorString("Error Occurred While Trying To Update DCR Update Flag.");
                    return objErrInfo;
                }
            }
            catch (Exception objException)
            {
                objErrInfo.SetErrorState = ErrorInfo.ErrorStateEnum.UnRecoverableError;
                objErrInfo.AddErrorString(objException.Message + " Error Occurred In WriteDb().");
            }
            return objErrInfo;
        }

        /// <summary>
        /// Swallows any exception so that SaveObj and CloseObj still reach ReInitState.
        /// </summary>
        void CloseChildObjects()
        {
            #region << Child Objects >>
            try
            {
                dtDcrCallItem_Close();
            }
            catch
            {
            }
            #endregion
        }

        /// <summary>
        /// Each open creates a new child object that shares m_dAcc and the transaction FillProp has
        /// open on it.
        /// </summary>
        ErrorInfo dtDcrCallItem_Open(DoOpenMode OpenMode_1, string DcrCallGuid_1)
        {
            ErrorInfo objErrInfo = new ErrorInfo();
            try
            {
                p_dtDcrCallItem = new DoDCRCallItem();
                objErrInfo = this.p_dtDcrCallItem.OpenObj(OpenMode_1, DcrCallGuid_1, m_dAcc);
            }
            catch (Exception objException)
            {
                objErrInfo.SetErrorState = ErrorInfo.ErrorStateEnum.UnRecoverableError;
                objErrInfo.AddErrorString(objException.Message + "\nError Occurred In DoDcrCall.dtDcrCallItem_Open().");
            }
            return objErrInfo;
        }

        /// <summary>
        /// Depends on FillProp having created p_dtDcrCallItem; it passes SaveObj's connection so
        /// the items are written in the same transaction.
        /// </summary>
        ErrorInfo dtDcrCallItem_Save(string DcrCallGuid_1, bool DeleteIt_1)
        {
            ErrorInfo objErrInfo = new ErrorInfo();
            try
            {
                objErrInfo = this.p_dtDcrCallItem.SaveObj(DcrCallGuid_1, DeleteIt_1, m_dAcc);
            }
            catch (Exception objException)
            {
                objErrInfo.SetErrorState = ErrorInfo.ErrorStateEnum.UnRecoverableError;
                objErrInfo.AddErrorString(objException.Message + "\nError Occurred In DoDcrCall.dtDcrCallItem_Save().");
            }
            return objErrInfo;
        }

        void dtDcrCallItem_Close()
        {
            try
            {
                // Null when no fill ever created the child; errors from closing are ignored.
                if (p_dtDcrCallItem == null)
                {
                    return;
                }
                p_dtDcrCallItem.CloseObj();

            }
            catch
            {
            }
        }

        /// <summary>
        /// Deletes a call and its items without an open instance, in its own transaction on a new
        /// connection. The DCRGUID lookup on DCRCALL runs before the rows are removed, and the
        /// parent DCR is flagged as updated before the delete.
        /// </summary>
        public static ErrorInfo Delete(string DCRCallGuid_1)
        {
            string strErrMsg;
            ErrorInfo objErrInfo;
            DataAccess dAcc = null;
            objErrInfo = new ErrorInfo();
            try
            {
                //Get New Data Access Object
                dAcc = UtildAcc.GetNew_Opened_dAcc(g_dAcc);
                if (dAcc == null)
                {
                    objErrInfo.SetErrorState = ErrorInfo.ErrorStateEnum.UnRecoverableError;
                    objErrInfo.AddErrorString("Can't Get New Data Access Object.");
                    return objErrInfo;
                }
                if (dAcc.BeginTrans(out strErrMsg) != true)
                {
                    objErrInfo.SetErrorState = ErrorInfo.ErrorStateEnum.UnRecoverableError;
                    objErrInfo.AddErrorString(strErrMsg + " Error Occurred While Trying To Start Database Transaction.");
                    return objErrInfo;
                }
                // The key goes to Util.GetName already escaped and wrapped in quotes, unlike the
                // other arguments.
                objErrInfo = DoDCR.UpdateUpdtFlg(NullTo.Str(Util.GetName("DCRCALL", "GUID", "'" + SqlStr(DCRCallGuid_1) + "'", "DCRGUID", dAcc)), (int)UpdtFlgEnum.Updated, dAcc);
                if (objErrInfo.GetErrorState != ErrorStateEnum.NoError)
                {
                    return objErrInfo;
                }
                objErrInfo = Delete(DCRCallGuid_1, dAcc);
                if (objErrInfo.GetErrorState != ErrorStateEnum.NoError)
                {
                    return objErrInfo;
                }
                if (dAcc.CommitTrans(ref strErrMsg) != true)
                {
                    objErrInfo.SetErrorState = ErrorInfo.ErrorStateEnum.UnRecoverableError;
                    objErrInfo.AddErrorString(strErrMsg + " Error Occurred While Trying To Commit Transaction.");
                    return objErrInfo;
                }
            }
            catch (Exception objException)
            {
                objErrInfo.SetErrorState = ErrorInfo.ErrorStateEnum.UnRecoverableError;
                objErrInfo.AddErrorString(objException.Message + " Error Occurred In DoDCRCall.Delete().");
            }
            finally
            {
                // Runs on every path, including the early returns after BeginTrans.
                UtildAcc.RollBackTransaction(dAcc);
                UtildAcc.ClosedAcc(ref dAcc);
            }
            return objErrInfo;
        }

        /// <summary>
        /// Does not begin or commit a transaction; dAcc_1 from the caller decides that. It deletes
        /// the call's items first and then the DCRCALL row, stops at the first failure, and does
        /// not flag the DCR.
        /// </summary>
        public static ErrorInfo Delete(string DCRCallGuid_1, DataAccess dAcc_1)
        {
            string strSql, strErrMsg;
            ErrorInfo objErrInfo = new ErrorInfo();
            try
            {
                objErrInfo = DoDCRCallItem.Delete(DCRCallGuid_1, dAcc_1);
                if (objErrInfo.GetErrorState != ErrorStateEnum.NoError)
                {
                    objErrInfo.AddErrorString("Error Occurred While Trying To Delete Input Items.");
                    return objErrInfo;
                }
                strSql = "DELETE FROM DCRCALL WHERE GUID='" + SqlStr(DCRCallGuid_1) + "'";
                if (dAcc_1.ExecuteQuery(strSql, out strErrMsg) != true)
                {
                    objErrInfo.SetErrorState = ErrorInfo.ErrorStateEnum.UnRecoverableError;
                    objErrInfo.AddErrorString(strErrMsg + " Error Occurred While Trying To Delete Record In Table DCRCALL.");
                    return objErrInfo;
                }
            }
            catch (Exception objException)
            {
                objErrInfo.SetErrorState = ErrorInfo.ErrorStateEnum.UnRecoverableError;
                objErrInfo.AddErrorString(objException.Message + " Error Occurred In DoDCRCall.Delete_1().");
            }
            return objErrInfo;
        }

        /// <summary>
        /// Doubles each single quote so the value can sit inside a quoted SQL literal, turning it's
        /// into it''s; a null value returns null.
        /// </summary>
        static string SqlStr(string Value_1)
        {
            return Value_1?.Replace("'", "''");
        }

    }

}
