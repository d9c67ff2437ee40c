/*
 * Keeps one DCR record and its child city rows in memory so they can be added, edited or deleted,
 * and writes them back through a DataAccess connection. A caller first calls OpenObj with a mode
 * and, except for Add, the record's GUID. That loads the row and fills the properties. SaveObj
 * then re-reads the row, checks it, and writes it and its city rows in one transaction, while
 * CloseObj drops the state without writing. p_OpenMode is the shared switch: None means closed,
 * and the other instance methods refuse or skip work depending on it. The static members use a
 * caller-given or fresh connection with no instance state, covering cascaded deletion, the
 * submitted check and the update flag.
 */
using System;
using System.Data;
using SelnoFen;
using WelbeNia;

namespace SynoRo.DataObj
{
    /// <summary>
    /// An instance holds one open record at a time: after SaveObj succeeds or CloseObj runs, the
    /// object is closed and must be opened again before the next save.
    /// </summary>
    internal class DoDCR
    {
        /// <summary>
        /// Connection for the current OpenObj or SaveObj call only; both open it at the start and
        /// close it in their finally blocks, so it is not held while the object sits open.
        /// </summary>
        private DataAccess m_dAcc;
        /// <summary>
        /// Rows read from DCR by GetRecords and changed by WriteDb; it is cleared after OpenObj and
        /// after SaveObj, so SaveObj always re-reads the row before writing.
        /// </summary>
        private DataTable m_dTblDCR;

        /// <summary>
        /// None means closed. OpenObj sets another value only after FillProp succeeds, and
        /// ReInitState puts it back to None, so a failed open leaves the object closed and ready to
        /// be opened again.
        /// </summary>
        private DoOpenMode p_OpenMode;
        /// <summary>
        /// Key of the DCR row: empty while adding until SaveObj succeeds and stores the generated
        /// key; in Edit and Delete mode it is the key passed to OpenObj.
        /// </summary>
        private string p_Guid;
        private DateTime p_AcDate, op_Acdate;
        private WorkAtEnum p_WorkAt;
        private string p_WTRid;
        /// <summary>
        /// PostRid and SfmLineNo are not reset by ReInitProp; they come from the ISSELF=1 row in
        /// POSTMST when adding, or from the DCR row otherwise, and WriteDb stores them only on a
        /// new row.
        /// </summary>
        private string p_PostRid;
        private int p_SfmLineNo;
        private string p_PostRidJw1;
        private string p_PostRidJw2;
        private string p_PostRidJw3;
        private string p_PostRidJw4;
        private string p_Remark = "";
        private string p_ChangeReason;

        /// <summary>
        /// Replaced with a new instance on every open and saved through the same connection and
        /// transaction as the parent row.
        /// </summary>
        private DoDCRCity p_dtDoDcrCity;   // one to many

        /// <summary>
        /// Read-only: callers cannot change the post; it is only loaded, and an edit never rewrites
        /// it.
        /// </summary>
        public string PostRid
        {
            get
            {
                return p_PostRid;
            }
        }
        public int SfmLineNo
        {
            get
            {
                return p_SfmLineNo;
            }
        }
        /// <summary>
        /// After a successful SaveObj the object is closed, but this still returns the saved
        /// record's key, so the caller can reopen the record with OpenObj.
        /// </summary>
        public string Guid
        {
            get
            {
                return p_Guid;
            }
        }

        /// <summary>
        /// Writes are silently ignored unless the object is open in Add mode, so the date of an
        /// existing record cannot be changed through this property; writes made before OpenObj
        /// finishes are ignored too.
        /// </summary>
        public DateTime AcDate
        {
            get
            {
                return p_AcDate;
            }
            set
            {
                if (p_OpenMode == DoOpenMode.Add)
                {
                    p_AcDate = value;
                }
            }
        }

        /// <summary>
        /// This setter and the other setters below have no mode check; values set while the object
        /// is closed are overwritten by the next OpenObj, because FillProp resets all editable
        /// properties first.
        /// </summary>
        public WorkAtEnum WorkAt
        {
            get
            {
                return p_WorkAt;
            }
            set
            {
                p_WorkAt = value;
            }
        }

        public string WTrid
        {
            get
            {
                return p_WTRid;
            }
            set
            {
                p_WTRid = value;
            }
        }
        /// <summary>
        /// For the four PostRidJW properties, blank or whitespace-only values are written as
        /// database null by WriteDb.
        /// </summary>
        public string PostRidJW1
        {
            get
            {
                return p_PostRidJw1;
            }
            set
            {
                p_PostRidJw1 = value;
            }
        }
        public string PostRidJW2
        {
            get
            {
                return p_PostRidJw2;
            }
            set
            {
                p_PostRidJw2 = value;
            }
        }
        public string PostRidJW3
        {
            get
            {
                return p_PostRidJw3;
            }
            set
            {
                p_PostRidJw3 = value;
            }
        }
        public string PostRidJW4
        {
            get
            {
                return p_PostRidJw4;
            }
            set
            {
                p_PostRidJw4 = value;
            }
        }

        /// <summary>
        /// Remark and ChangeReason follow the same rule: blank text is written as database null
        /// rather than an empty string.
        /// </summary>
        public string Remark
        {
            get
            {
                return p_Remark;
            }
            set
            {
                p_Remark = value;
            }
        }
        public string ChangeReason
        {
            get
            {
                return p_ChangeReason;
            }
            set
            {
                p_ChangeReason = value;
            }
        }

        /// <summary>
        /// Null until an OpenObj call has reached dtDcrCity_Open.
        /// </summary>
        public DoDCRCity dtDcrCity
        {
            get
            {
                return p_dtDoDcrCity;
            }
        }

        /// <summary>
        /// Checks the mode and requires a GUID for Edit and Delete, then loads everything through
        /// FillProp on a fresh connection. For example, OpenObj(DoOpenMode.Edit, "") fails before
        /// any database access, while OpenObj(DoOpenMode.Add, x) ignores x and starts with an empty
        /// key. Opening an object that is already open fails; call CloseObj or SaveObj first.
        /// </summary>
        public ErrorInfo OpenObj(DoOpenMode OpenMode_1, string Guid_1)
        {
            ErrorInfo functionReturnValue = new ErrorInfo();
            try
            {
                // Enum.IsDefined rejects integers cast to DoOpenMode that match no named member.
                if ((OpenMode_1 == DoOpenMode.None || !Enum.IsDefined(typeof(DoOpenMode), OpenMode_1)))
                {
                    functionReturnValue.SetErrorState = ErrorInfo.ErrorStateEnum.UnRecoverableError;
                    functionReturnValue.AddErrorString("Requested OpenMode Is Invalid.");
                    return functionReturnValue;
                }
                if ((p_OpenMode != DoOpenMode.None))
                {
                    functionReturnValue.SetErrorState = ErrorInfo.ErrorStateEnum.UnRecoverableError;
                    functionReturnValue.AddErrorString("Object Is Already Opened.");
                    return functionReturnValue;
                }

                m_dAcc = UtildAcc.GetNew_Opened_dAcc(RunTimeConfig.g_dAcc);

                // Cleared before the mode branch so an Add never carries a key left over from an
                // earlier use of this object.
                p_Guid = "";
                if ((OpenMode_1 != DoOpenMode.Add))
                {
                    if ((string.IsNullOrWhiteSpace(Guid_1)))
                    {
                        functionReturnValue.SetErrorState = ErrorInfo.ErrorStateEnum.UnRecoverableError;
                        functionReturnValue.AddErrorString("Record Key Value Is Not Specified.");
                        return functionReturnValue;
                    }
                    p_Guid = Guid_1;
                }

                functionReturnValue = FillProp(OpenMode_1);
                if ((functionReturnValue.GetErrorState != ErrorInfo.ErrorStateEnum.NoError))
                {
                    return functionReturnValue;
                }

                // Set last, so every earlier return leaves the object closed.
                p_OpenMode = OpenMode_1;
            }
            catch (Exception ex)
            {
                // Exceptions become an UnRecoverableError that carries the method name; callers
                // check GetErrorState instead of catching.
                functionReturnValue.SetErrorState = ErrorInfo.ErrorStateEnum.UnRecoverableError;
                functionReturnValue.AddErrorString(ex.Message + " Error Occurred In OpenObj().");
            }
            finally
            {
                // The loaded DCR table is not kept; SaveObj fetches it again inside its own
                // transaction.
                m_dTblDCR = null;
                UtildAcc.ClosedAcc(ref m_dAcc);
            }
            return functionReturnValue;
        }

        /// <summary>
        /// Runs the whole write in one transaction on a new connection: re-read the DCR row for the
        /// current mode, validate, write the parent and city rows, then commit. Any failed step
        /// returns early, and the finally block rolls back, so this method commits nothing from a
        /// failed save. On success the object is closed and Guid keeps the saved key. On failure it
        /// stays open with its properties intact, so the caller can correct them and call SaveObj
        /// again.
        /// </summary>
        public ErrorInfo SaveObj()
        {
            ErrorInfo functionReturnValue = new ErrorInfo();
            // Receives from WriteDb the key actually written: the new GUID for Add, the existing
            // one otherwise.
            string xDcrGuid;
            xDcrGuid = "";
            try
            {

                if ((p_OpenMode == DoOpenMode.None))
                {
                    functionReturnValue.SetErrorState = ErrorInfo.ErrorStateEnum.UnRecoverableError;
                    functionReturnValue.AddErrorString("Object Is Not Opened.");
                    return functionReturnValue;
                }

                m_dAcc = UtildAcc.GetNew_Opened_dAcc(RunTimeConfig.g_dAcc);

                string msgStr_Retu;
                if ((!m_dAcc.BeginTrans(out msgStr_Retu)))
                {
                    functionReturnValue.SetErrorState = ErrorInfo.ErrorStateEnum.UnRecoverableError;
                    functionReturnValue.AddErrorString(msgStr_Retu);
                    return functionReturnValue;
                }

                // Needed because OpenObj discarded m_dTblDCR; reading again inside the transaction
                // also means a row removed since opening makes Edit and Delete fail here.
                functionReturnValue = GetRecords(p_OpenMode);
                if ((functionReturnValue.GetErrorState != ErrorInfo.ErrorStateEnum.NoError))
                {
                    return functionReturnValue;
                }

                // Validation runs before WriteDb changes the table, so a rejected record leaves
                // m_dTblDCR untouched.
                functionReturnValue = ValidDb();
                if ((functionReturnValue.GetErrorState != ErrorInfo.ErrorStateEnum.NoError))
                {
                    return functionReturnValue;
                }

                functionReturnValue = WriteDb(out xDcrGuid);
                if ((functionReturnValue.GetErrorState != ErrorInfo.ErrorStateEnum.NoError))
                {
                    return functionReturnValue;
                }

                if ((functionReturnValue.GetErrorState == ErrorInfo.ErrorStateEnum.NoError))
                {
                    if ((!m_dAcc.CommitTrans(ref msgStr_Retu)))
                    {
                        functionReturnValue.SetErrorState = ErrorInfo.ErrorStateEnum.UnRecoverableError;
                        functionReturnValue.AddErrorString(msgStr_Retu + " Error Occurred While Trying To Commit Transaciton.");
                    }
                }
            }
            catch (Exception ex)
            {
                functionReturnValue.SetErrorState = ErrorInfo.ErrorStateEnum.UnRecoverableError;
                functionReturnValue.AddErrorString(ex.Message + " Error Occurred In SaveObj().");
            }
            finally
            {
                m_dTblDCR = null;

                // Undoes the transaction left open by any early return or exception above.
                UtildAcc.RollBackTransaction(m_dAcc);
                // Order matters: ReInitState blanks p_Guid, so the saved key must be assigned
                // after it.
                if (((functionReturnValue != null) && (functionReturnValue.GetErrorState == ErrorInfo.ErrorStateEnum.NoError)))
                {
                    CloseChildObjects();
                    ReInitState();
                    p_Guid = xDcrGuid;
                }

                UtildAcc.ClosedAcc(ref m_dAcc);
            }
            return functionReturnValue;
        }

        /// <summary>
        /// Drops the loaded values and the city child without touching the database, so unsaved
        /// changes are lost. On an object that is already closed it does nothing and returns a
        /// fresh ErrorInfo.
        /// </summary>
        public ErrorInfo CloseObj()
        {
            ErrorInfo functionReturnValue = new ErrorInfo();
            if ((p_OpenMode == DoOpenMode.None))
            {
                return functionReturnValue;
            }

            CloseChildObjects();
            ReInitState();
            return functionReturnValue;
        }

        /// <summary>
        /// Fills PostRid and SfmLineNo for a new DCR from the POSTMST row marked ISSELF=1. If
        /// several rows match, the first one returned is used; if none match, adding fails with a
        /// message.
        /// </summary>
        private ErrorInfo SetPostRidAndSfmLineNo()
        {

            ErrorInfo functionReturnValue = new ErrorInfo();
            try
            {
                string qry;
                qry = "SELECT RID, SFMLINENO FROM POSTMST WHERE ISSELF=1";
                string msgStr_Retu;
                DataTable dTbl;
                if ((!m_dAcc.GetDataTable(qry, out dTbl, out msgStr_Retu)))
                {
                    functionReturnValue.SetErrorState = ErrorInfo.ErrorStateEnum.UnRecoverableError;
                    functionReturnValue.AddErrorString(msgStr_Retu + "\nError Occurred While Trying To Get Post.");
                    return functionReturnValue;
                }
                if ((dTbl.Rows.Count <= 0))
                {
                    functionReturnValue.SetErrorState = ErrorInfo.ErrorStateEnum.UnRecoverableError;
                    functionReturnValue.AddErrorString("Your Post Not Found In Master.");
                    return functionReturnValue;
                }
                p_PostRid = NullTo.Str(dTbl.Rows[0]["RID"]);
                p_SfmLineNo = NullTo.Int32(dTbl.Rows[0]["SFMLINENO"]);

            }
            catch (Exception ex)
            {
                functionReturnValue.SetErrorState = ErrorInfo.ErrorStateEnum.UnRecoverableError;
                functionReturnValue.AddErrorString(ex.Message + "\nError Occurred In SetPostRidAndSfmLineNo().");
            }
            return functionReturnValue;
        }

        /// <summary>
        /// Runs in its own transaction on m_dAcc. It resets the properties, fetches the post for
        /// Add, loads the DCR row, copies that row into the properties for Edit and Delete, then
        /// opens the city child with the same key. For Add, p_Guid is empty, so the child is opened
        /// with an empty key. Any failure returns before the commit, and the finally block rolls
        /// back.
        /// </summary>
        private ErrorInfo FillProp(DoOpenMode OpenMode_1)
        {
            string s;
            ErrorInfo functionReturnValue = new ErrorInfo();
            try
            {
                if ((!m_dAcc.BeginTrans(out s)))
                {
                    functionReturnValue.SetErrorState = ErrorInfo.ErrorStateEnum.UnRecoverableError;
                    functionReturnValue.AddErrorString(s);
                    return functionReturnValue;
                }

                // Defaults come first: Add starts from today's date, HQ and blank text, while Edit
                // and Delete overwrite them from the row.
                ReInitProp();
                if ((OpenMode_1 == DoOpenMode.Add))
                {
                    functionReturnValue = SetPostRidAndSfmLineNo();
                    if ((functionReturnValue.GetErrorState != ErrorInfo.ErrorStateEnum.NoError))
                    {
                        return functionReturnValue;
                    }
                }

                functionReturnValue = GetRecords(OpenMode_1);
                if ((functionReturnValue.GetErrorState != ErrorInfo.ErrorStateEnum.NoError))
                {
                    return functionReturnValue;
                }

                // In Add mode the table has no row to copy, so the properties keep their defaults.
                if ((OpenMode_1 != DoOpenMode.Add))
                {
                    AssignProp();
                }

                // one to many
                functionReturnValue = dtDcrCity_Open(OpenMode_1, p_Guid);
                if ((functionReturnValue.GetErrorState != ErrorInfo.ErrorStateEnum.NoError))
                {
                    return functionReturnValue;
                }

                if ((!m_dAcc.CommitTrans(ref s)))
                {
                    functionReturnValue.SetErrorState = ErrorInfo.ErrorStateEnum.UnRecoverableError;
                    functionReturnValue.AddErrorString(s);
                }
            }
            catch (Exception ex)
            {
                functionReturnValue.SetErrorState = ErrorInfo.ErrorStateEnum.UnRecoverableError;
                functionReturnValue.AddErrorString(ex.Message + " Error Occurred In FillProp().");
            }
            finally
            {
                UtildAcc.RollBackTransaction(m_dAcc);
            }
            return functionReturnValue;
        }

        /// <summary>
        /// Loads every column of DCR for the current key into m_dTblDCR. Edit and Delete require
        /// the row to exist. Add accepts an empty result, because WriteDb appends the new row to
        /// this same table.
        /// </summary>
        private ErrorInfo GetRecords(DoOpenMode OpenMode_1)
        {
            ErrorInfo functionReturnValue = new ErrorInfo();
            try
            {
                string msgStr_Retu, qry;
                string DcrGuid_l;
                // Add searches for a one-character key, which cannot equal any 32-character key
                // that WriteDb generates, so the table comes back with no rows.
                DcrGuid_l = Convert.ToString('\x1D');
                if ((OpenMode_1 != DoOpenMode.Add))
                {
                    DcrGuid_l = p_Guid;
                }

                // SqlText doubles quotes, so a key such as a'b is sent as 'a''b'.
                qry = "SELECT * FROM DCR WHERE GUID='" + SqlText(DcrGuid_l) + "'";
                if ((!m_dAcc.GetDataTable(qry, out m_dTblDCR, out msgStr_Retu)))
                {
                    functionReturnValue.SetErrorState = ErrorInfo.ErrorStateEnum.UnRecoverableError;
                    functionReturnValue.AddErrorString("Error Occurred While Trying To Retrieve DCR Record.");
                    return functionReturnValue;
                }
                // Only the missing-row case is checked; AssignProp and WriteDb use the first row.
                if (((OpenMode_1 != DoOpenMode.Add) && (m_dTblDCR.Rows.Count <= 0)))
                {
                    functionReturnValue.SetErrorState = ErrorInfo.ErrorStateEnum.UnRecoverableError;
                    functionReturnValue.AddErrorString("Requested Record Not Found In Database.");
                    return functionReturnValue;
                }
            }
            catch (Exception ex)
            {
                functionReturnValue.SetErrorState = ErrorInfo.ErrorStateEnum.UnRecoverableError;
                functionReturnValue.AddErrorString(ex.Message + " Error Occurred In GetRecords().");
            }
            return functionReturnValue;
        }

        /// <summary>
        /// Fully closes the object: defaults for all editable properties, mode None and an empty
        /// key.
        /// </summary>
        private void ReInitState()
        {
            ReInitProp();
            p_OpenMode = DoOpenMode.None;
            p_Guid = "";
        }

        /// <summary>
        /// Resets only the editable properties; PostRid, SfmLineNo and the city child keep their
        /// values. The default date is today with the time part removed.
        /// </summary>
        private void ReInitProp()
        {
            p_AcDate = DateTime.Now.Date;
            op_Acdate = p_AcDate;
            p_WTRid = "";
            p_WorkAt = WorkAtEnum.HQ;
            p_ChangeReason = "";
            p_Remark = "";
            p_PostRidJw1 = "";
            p_PostRidJw2 = "";
            p_PostRidJw3 = "";
            p_PostRidJw4 = "";
        }

        /// <summary>
        /// Copies the first row of m_dTblDCR into the properties, so GetRecords must first have
        /// succeeded in Edit or Delete mode; otherwise Rows[0] throws. WORKAT is read as an integer
        /// and cast back to WorkAtEnum.
        /// </summary>
        private void AssignProp()
        {
            DataRow dRow;
            dRow = m_dTblDCR.Rows[0];
            p_AcDate = NullTo.DateTime(dRow["ACDATE"]);
            op_Acdate = p_AcDate;
            p_WorkAt = (WorkAtEnum)NullTo.Int32(dRow["WORKAT"]);
            p_WTRid = NullTo.Str(dRow["WTRID"]);
            p_PostRid = NullTo.Str(dRow["POSTRID"]);
            p_SfmLineNo = NullTo.Int32(dRow["SFMLINENO"]);
            p_ChangeReason = NullTo.Str(dRow["CHANGEREASON"]);
            p_Remark = NullTo.Str(dRow["REMARK"]);
            p_PostRidJw1 = NullTo.Str(dRow["POSTRIDJW1"]);
            p_PostRidJw2 = NullTo.Str(dRow["POSTRIDJW2"]);
            p_PostRidJw3 = NullTo.Str(dRow["POSTRIDJW3"]);
            p_PostRidJw4 = NullTo.Str(dRow["POSTRIDJW4"]);
        }

        /// <summary>
        /// Returns only the first rule that fails. Delete skips every check. Otherwise the date
        /// must be set and not after today, no other DCR may exist on the same calendar day, and
        /// the work type id must not be blank.
        /// </summary>
        private ErrorInfo ValidDb()
        {
            ErrorInfo functionReturnValue = new ErrorInfo();
            try
            {
                if ((p_OpenMode == DoOpenMode.Delete))
                {
                    return functionReturnValue;
                }

                // The comparison is with today at midnight. Today's date with no time part passes,
                // but today at 10:00 is later than midnight and is rejected, as is any date of
                // tomorrow.
                if ((p_AcDate == DateTime.MinValue || p_AcDate > DateTime.Now.Date))
                {
                    functionReturnValue.SetErrorState = ErrorInfo.ErrorStateEnum.UnRecoverableError;
                    functionReturnValue.AddErrorString("DCR Date Is Invalid.");
                    return functionReturnValue;
                }

                string qry;
                // One DCR per day: the database's DATE() strips the time from the stored ACDATE
                // before comparing it with the yyyy-MM-dd text. When editing, the record's own row
                // is excluded, so saving it with the same date is not a duplicate.
                qry = "SELECT GUID FROM DCR WHERE DATE(ACDATE)='" + p_AcDate.ToString("yyyy-MM-dd") + "'";
                if ((p_OpenMode != DoOpenMode.Add))
                {
                    qry = qry + " AND GUID <> '" + SqlText(p_Guid) + "'";
                }

                string msgStr_Retu;
                bool boRecordExist;
                if ((!Util.RecordExist(m_dAcc, qry, out boRecordExist, out msgStr_Retu)))
                {
                    functionReturnValue.SetErrorState = ErrorInfo.ErrorStateEnum.UnRecoverableError;
                    functionReturnValue.AddErrorString(msgStr_Retu + " Error Occurred While Trying To Check DCR Date Duplication.");
                    return functionReturnValue;
                }
                if ((boRecordExist))
                {
                    functionReturnValue.SetErrorState = ErrorInfo.ErrorStateEnum.UnRecoverableError;
                    functionReturnValue.AddErrorString("DCR Of Same Date Is Already Entered.");
                    return functionReturnValue;
                }

                if ((string.IsNullOrWhiteSpace(p_WTRid)))
                {
                    functionReturnValue.SetErrorState = ErrorInfo.ErrorStateEnum.UnRecoverableError;
                    functionReturnValue.AddErrorString("Work Type Is Invalid.");
                    return functionReturnValue;
                }
            }
            catch (Exception ex)
            {
                functionReturnValue.SetErrorState = ErrorInfo.ErrorStateEnum.UnRecoverableError;
                functionReturnValue.AddErrorString(ex.Message + " Error Occurred In ValidDb().");
            }
            return functionReturnValue;
        }

        /// <summary>
        /// Applies the current mode to m_dTblDCR, writes the table back keyed on GUID, then saves
        /// the city child under the same key. Delete marks the loaded row deleted; Add appends a
        /// row with a new key, entry time, post and SfmLineNo; Edit changes the loaded row. The out
        /// parameter returns the key written, which SaveObj stores in Guid.
        /// </summary>
        private ErrorInfo WriteDb(out string DcrGuid_Retu)
        {
            DataRow dRow = null;
            string msgStr_Retu;
            string xDcrGuid;
            xDcrGuid = "";
            ErrorInfo functionReturnValue = new ErrorInfo();
            // Covers the early returns below; the normal path and the exception path both reach
            // the final assignment instead.
            DcrGuid_Retu = p_Guid;
            try
            {

                xDcrGuid = p_Guid;
                if ((p_OpenMode == DoOpenMode.Delete))
                {
                    m_dTblDCR.Rows[0].Delete();
                }

                if ((p_OpenMode != DoOpenMode.Delete))
                {
                    if ((p_OpenMode == DoOpenMode.Add))
                    {
                        // An empty value array gives a row holding column defaults, which the
                        // lines below fill.
                        dRow = m_dTblDCR.Rows.Add(new object[] { });
                        // A new key is 32 hex digits: the text of a new GUID with its hyphens
                        // removed.
                        dRow["GUID"] = System.Guid.NewGuid().ToString().Replace("-", "");
                        dRow["EDATETIME"] = Util.GetEDateTime();
                        dRow["POSTRID"] = p_PostRid;
                        dRow["SFMLINENO"] = p_SfmLineNo;
                    }
                    else
                    {
                        dRow = m_dTblDCR.Rows[0];
                    }
                    // Read back from the row so that Add and Edit both yield the key the child
                    // rows are saved under.
                    xDcrGuid = NullTo.Str(dRow["GUID"]);
                    // The time part is dropped, matching the per-day duplicate check in ValidDb.
                    dRow["ACDATE"] = p_AcDate.Date;
                    dRow["WORKAT"] = p_WorkAt;
                    dRow["WTRID"] = p_WTRid;
                    dRow["POSTRIDJW1"] = string.IsNullOrWhiteSpace(p_PostRidJw1) ? (object)DBNull.Value : p_PostRidJw1;
                    dRow["POSTRIDJW2"] = string.IsNullOrWhiteSpace(p_PostRidJw2) ? (object)DBNull.Value : p_PostRidJw2;
                    dRow["POSTRIDJW3"] = string.IsNullOrWhiteSpace(p_PostRidJw3) ? (object)DBNull.Value : p_PostRidJw3;
                    dRow["POSTRIDJW4"] = string.IsNullOrWhiteSpace(p_PostRidJw4) ? (object)DBNull.Value : p_PostRidJw4;
                    dRow["CHANGEREASON"] = string.IsNullOrWhiteSpace(p_ChangeReason) ? (object)DBNull.Value : p_ChangeReason;
                    dRow["REMARK"] = string.IsNullOrWhiteSpace(p_Remark) ? (object)DBNull.Value : p_Remark;
                    // Every add or edit sets the flag back to Updated, a value that
                    // IsUpdatableUpdtFlg accepts.
                    dRow["UPDTFLG"] = (int)UpdtFlgEnum.Updated;
                }

                // Rows are matched on GUID, so a changed row updates its record and a deleted row
                // removes it.
                if ((!m_dAcc.WriteToDatabase(m_dTblDCR, "DCR", "GUID", out msgStr_Retu)))
                {
                    functionReturnValue.SetErrorState = ErrorInfo.ErrorStateEnum.UnRecoverableError;
                    functionReturnValue.AddErrorString(msgStr_Retu + " Error Occurred While Trying To Write Record In Table DCR.");
                    return functionReturnValue;
                }

                // The parent is written first, so for Add the city rows are saved under the key
                // just written; true is passed only in Delete mode.
                functionReturnValue = dtDcrCity_Save(xDcrGuid, (p_OpenMode == DoOpenMode.Delete));
                if ((functionReturnValue.GetErrorState != ErrorInfo.ErrorStateEnum.NoError))
                {
                    functionReturnValue.AddErrorString("Error Occurred While Trying To Save DCR City.");
                    return functionReturnValue;
                }

            }
            catch (Exception ex)
            {
                functionReturnValue.SetErrorState = ErrorInfo.ErrorStateEnum.UnRecoverableError;
                functionReturnValue.AddErrorString(ex.Message + " Error Occurred In WriteDb().");
            }
            DcrGuid_Retu = xDcrGuid;
            return functionReturnValue;
        }

        private void CloseChildObjects()
        {
            dtDcrCity_Close();
        }

        /// <summary>
        /// Creates a new child on each open, replacing any earlier one, and passes this object's
        /// connection so the child's reads run inside the transaction FillProp began.
        /// </summary>
        private ErrorInfo dtDcrCity_Open(DoOpenMode openMode_1, string DcrGuid_1)
        {
            ErrorInfo functionReturnValue = new ErrorInfo();
            try
            {
                p_dtDoDcrCity = new DoDCRCity();
                functionReturnValue = p_dtDoDcrCity.OpenObj(openMode_1, DcrGuid_1, m_dAcc);
            }
            catch (Exception ex)
            {
                functionReturnValue.SetErrorState = ErrorInfo.ErrorStateEnum.UnRecoverableError;
                functionReturnValue.AddErrorString(ex.Message + "\nError Occurred In DoDCR.dtDcrCity_Open().");
            }
            return functionReturnValue;
        }

        /// <summary>
        /// Passes the connection that holds SaveObj's open transaction, so the child's writes
        /// commit or roll back together with the DCR row.
        /// </summary>
        private ErrorInfo dtDcrCity_Save(string DcrGuid_1, bool DeleteIt_1)
        {
            ErrorInfo functionReturnValue = new ErrorInfo();
            try
            {
                functionReturnValue = p_dtDoDcrCity.SaveObj(DcrGuid_1, DeleteIt_1, m_dAcc);
            }
            catch (Exception ex)
            {
                functionReturnValue.SetErrorState = ErrorInfo.ErrorStateEnum.UnRecoverableError;
                functionReturnValue.AddErrorString(ex.Message + "\nError Occurred In DoDCR.dtDcrCity_Save().");
            }
            return functionReturnValue;
        }

        /// <summary>
        /// Swallows every exception so closing cannot fail, and does nothing when no child has been
        /// opened.
        /// </summary>
        private void dtDcrCity_Close()
        {
            try
            {
                if ((p_dtDoDcrCity == null))
                {
                    return;
                }
                p_dtDoDcrCity.CloseObj();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Deletes a DCR and everything under it on its own connection and transaction, with no
        /// instance state: city rows, then each call record, then each expense record, then the DCR
        /// row, then the commit. The first failing step returns its error plus a line naming that
        /// step, and the finally block rolls back, so this method commits no partial delete.
        /// </summary>
        public static ErrorInfo Delete(string DCRGuid_1)
        {
            ErrorInfo functionReturnValue = new ErrorInfo();
            DataAccess dAcc_l = null;
            try
            {
                dAcc_l = UtildAcc.GetNew_Opened_dAcc(RunTimeConfig.g_dAcc);
                // Checked here because every later call would throw on a null connection.
                if ((dAcc_l == null))
                {
                    functionReturnValue.SetErrorState = ErrorInfo.ErrorStateEnum.UnRecoverableError;
                    functionReturnValue.AddErrorString("Can't Get New Data Access Object.");
                    return functionReturnValue;
                }

                string msgStr_Retu;
                if ((!dAcc_l.BeginTrans(out msgStr_Retu)))
                {
                    functionReturnValue.SetErrorState = ErrorInfo.ErrorStateEnum.UnRecoverableError;
                    functionReturnValue.AddErrorString(msgStr_Retu + " Error Occurred While Trying To Start Transaction.");
                    return functionReturnValue;
                }

                // one to many
                functionReturnValue = DoDCRCity.Delete(DCRGuid_1, dAcc_l);
                if ((functionReturnValue.GetErrorState != ErrorInfo.ErrorStateEnum.NoError))
                {
                    functionReturnValue.AddErrorString("Error Occurred While Trying To Delete DCR City Records.");
                    return functionReturnValue;
                }

                functionReturnValue = Delete_DCRCall(DCRGuid_1, dAcc_l);
                if ((functionReturnValue.GetErrorState != ErrorInfo.ErrorStateEnum.NoError))
                {
                    functionReturnValue.AddErrorString("Error Occurred While Trying To Delete DCR Call Records.");
                    return functionReturnValue;
                }

                functionReturnValue = Delete_DCRExp(DCRGuid_1, dAcc_l);
                if ((functionReturnValue.GetErrorState != ErrorInfo.ErrorStateEnum.NoError))
                {
                    functionReturnValue.AddErrorString("Error Occurred While Trying To Delete DCR Expense Records.");
                    return functionReturnValue;
                }

                string qry;
                // The child records are removed first, so the DCR row goes last.
                qry = "DELETE FROM DCR WHERE GUID = '" + SqlText(DCRGuid_1) + "'";
                if ((!dAcc_l.ExecuteQuery(qry, out msgStr_Retu)))
                {
                    functionReturnValue.SetErrorState = ErrorInfo.ErrorStateEnum.UnRecoverableError;
                    functionReturnValue.AddErrorString(msgStr_Retu + " Error Occurred While Trying To Delete Record In DCR Table.");
                    return functionReturnValue;
                }

                if ((!dAcc_l.CommitTrans(ref msgStr_Retu)))
                {
                    functionReturnValue.SetErrorState = ErrorInfo.ErrorStateEnum.UnRecoverableError;
                    functionReturnValue.AddErrorString(msgStr_Retu + " Error Occurred While Trying To Commiting Transaction.");
                    return functionReturnValue;
                }

            }
            catch (Exception ex)
            {
                functionReturnValue.SetErrorState = ErrorInfo.ErrorStateEnum.UnRecoverableError;
                functionReturnValue.AddErrorString(ex.Message + " Error Occurred In DoDCR.Delete().");
            }
            finally
            {
                UtildAcc.RollBackTransaction(dAcc_l);
                UtildAcc.ClosedAcc(ref dAcc_l);
            }
            return functionReturnValue;
        }

        /// <summary>
        /// Selects the DCRCALL keys under this DCR and deletes them one at a time in DISPORD order
        /// through DoDCRCall.Delete, within the caller's transaction. It stops at the first
        /// failure, and with no matching rows it returns without error.
        /// </summary>
        private static ErrorInfo Delete_DCRCall(string DCRGuid_1, DataAccess dAcc_1)
        {
            ErrorInfo functionReturnValue = new ErrorInfo();
            try
            {
                string qry;
                qry = "SELECT GUID FROM DCRCALL WHERE DCRGUID='" + SqlText(DCRGuid_1) + "' Order By DISPORD";
                DataTable dTbl;
                string msgStr_Retu;
                if ((!dAcc_1.GetDataTable(qry, out dTbl, out msgStr_Retu)))
                {
                    functionReturnValue.SetErrorState = ErrorInfo.ErrorStateEnum.UnRecoverableError;
                    functionReturnValue.AddErrorString(msgStr_Retu + " Error Occurred While Trying To Retrieve DCRCALL Records.");
                    return functionReturnValue;
                }

                foreach (DataRow dRow in dTbl.Rows)
                {
                    functionReturnValue = DoDCRCall.Delete(NullTo.Str(dRow["GUID"]), dAcc_1);
                    if ((functionReturnValue.GetErrorState != ErrorInfo.ErrorStateEnum.NoError))
                    {
                        return functionReturnValue;
                    }
                }
            }
            catch (Exception ex)
            {
                functionReturnValue.SetErrorState = ErrorInfo.ErrorStateEnum.UnRecoverableError;
                functionReturnValue.AddErrorString(ex.Message + " Error Occurred In DoDCR.Delete_DCRCall().");
            }
            return functionReturnValue;
        }

        /// <summary>
        /// Same pattern as Delete_DCRCall for DCREXP rows, using DoDCRExp.Delete on the caller's
        /// connection and stopping at the first failure.
        /// </summary>
        private static ErrorInfo Delete_DCRExp(string DCRGuid_1, DataAccess dAcc_1)
        {
            ErrorInfo functionReturnValue = new ErrorInfo();
            try
            {
                string qry;
                qry = "SELECT GUID FROM DCREXP WHERE DCRGUID='" + SqlText(DCRGuid_1) + "' Order By DISPORD";
                DataTable dTbl;
                string msgStr_Retu;
                if ((!dAcc_1.GetDataTable(qry, out dTbl, out msgStr_Retu)))
                {
                    functionReturnValue.SetErrorState = ErrorInfo.ErrorStateEnum.UnRecoverableError;
                    functionReturnValue.AddErrorString(msgStr_Retu + " Error Occurred While Trying To Retrieve DCR Expense Records.");
                    return functionReturnValue;
                }

                foreach (DataRow dRow in dTbl.Rows)
                {
                    functionReturnValue = DoDCRExp.Delete(NullTo.Str(dRow["GUID"]), dAcc_1);
                    if ((functionReturnValue.GetErrorState != ErrorInfo.ErrorStateEnum.NoError))
                    {
                        return functionReturnValue;
                    }
                }
            }
            catch (Exception ex)
            {
                functionReturnValue.SetErrorState = ErrorInfo.ErrorStateEnum.UnRecoverableError;
                functionReturnValue.AddErrorString(ex.Message + " Error Occurred In DoDCR.Delete_DCRExp().");
            }
            return functionReturnValue;
        }

        /// <summary>
        /// Returns true when the DCR row is missing or its SUBMITDATE is null. Returns false with a
        /// message when a submit date is present or the lookup fails, including on an exception.
        /// </summary>
        public static bool CanEditOrDelete(string DcrGuid_1, DataAccess dAcc_1, out string msgStr_Retu)
        {
            msgStr_Retu = "";
            try
            {
                string qry;
                qry = "SELECT UPDTFLG, SUBMITDATE FROM DCR WHERE GUID='" + SqlText(DcrGuid_1) + "'";
                DataTable dTbl;

                if ((!dAcc_1.GetDataTable(qry, out dTbl, out msgStr_Retu)))
                {
                    msgStr_Retu = msgStr_Retu + " Error Occurred While Trying To Retrieve DCR Record To Check Status.";
                    return false;
                }
                // A missing row does not block, so a record not yet written passes.
                if ((dTbl.Rows.Count <= 0))
                {
                    return true;
                }

                DataRow dRow;
                int updtFlg;

                dRow = dTbl.Rows[0];
                updtFlg = NullTo.Int32(dRow["UPDTFLG"]);
                DateTime submitDate;
                submitDate = NullTo.DateTime(dRow["SUBMITDATE"]);
                // The decision rests on IsNull of the raw column, not on the converted submitDate.
                if ((dRow.IsNull("SUBMITDATE")))
                {
                    return true;
                }

                msgStr_Retu = "DCR Is Already Submitted.";
                return false;

            }
            catch (Exception ex)
            {
                msgStr_Retu = ex.Message + " Error Occurred In DoDcr.CanEditOrDelete().";
                return false;
            }
        }

        /// <summary>
        /// True for any flag at or below Updated, including negative values; anything higher is
        /// refused.
        /// </summary>
        public static bool IsUpdatableUpdtFlg(int UpdtFlg_1)
        {
            return (UpdtFlg_1 <= (int)UpdtFlgEnum.Updated);
        }

        /// <summary>
        /// Maps 2 to "Upload Started" and UpLoaded to "Uploaded."; any other value, Updated
        /// included, gives an empty string. The literal 2 is tested first.
        /// </summary>
        public static string UpdtFlgStatusName(int UpdtFlg_1)
        {
            string functionReturnValue = "";
            if ((UpdtFlg_1 == 2))
            {
                functionReturnValue = "Upload Started";
            }
            else if ((UpdtFlg_1 == (int)UpdtFlgEnum.UpLoaded))
            {
                functionReturnValue = "Uploaded.";
            }
            return functionReturnValue;
        }

        /// <summary>
        /// Runs a single UPDATE on the caller's connection and starts no transaction of its own, so
        /// it joins whatever transaction the caller has begun. The flag is inserted as plain
        /// digits, while the key goes through SqlText.
        /// </summary>
        public static ErrorInfo UpdateUpdtFlg(string DcrGuid_1, int UpdtFlg_1, DataAccess dAcc_1)
        {
            ErrorInfo functionReturnValue = new ErrorInfo();
            try
            {
                string qry;
                qry = "UPDATE DCR SET UPDTFLG = " + UpdtFlg_1.ToString() + " WHERE GUID = '" + SqlText(DcrGuid_1) + "'";
                string msgStr_Retu;
                if ((!dAcc_1.ExecuteQuery(qry, out msgStr_Retu)))
                {
                    functionReturnValue.SetErrorState = ErrorInfo.ErrorStateEnum.UnRecoverableError;
                    functionReturnValue.AddErrorString(msgStr_Retu);
                }
            }
            catch (Exception ex)
            {
                functionReturnValue.SetErrorState = ErrorInfo.ErrorStateEnum.UnRecoverableError;
                functionReturnValue.AddErrorString(ex.Message);
            }
            return functionReturnValue;
        }

        /// <summary>
        /// Prepares text for a single-quoted SQL literal by doubling each quote; null becomes an
        /// empty string, so a null key is sent as ''.
        /// </summary>
        private static string SqlText(string value_1)
        {
            return value_1 == null ? "" : value_1.Replace("'", "''");
        }
    }

}
