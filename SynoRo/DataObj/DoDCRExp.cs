/*
 * Loads, edits and saves one DCREXP expense row that belongs to a DCR. OpenObj checks the mode,
 * reads the row into the p_ fields through FillProp and AssignProp, and then closes its
 * connection. The caller edits the properties in memory. SaveObj takes a new connection, re-reads
 * the row inside a transaction, applies the open mode in WriteDb and calls DoDCR.UpdateUpdtFlg for
 * the parent DCR on that same connection. No connection is held between OpenObj and SaveObj. The
 * static Delete overloads remove a row by key without opening an object.
 */
using SelnoFen;
using WelbeNia;
using System;
using System.Data;
using System.Linq;

namespace SynoRo.DataObj
{
    public class DoDCRExp
    {
        #region [ Object - Variables ]

        /// <summary>
        /// Connection for the current public call only. OpenObj and SaveObj each assign a fresh one
        /// and close it in their finally blocks, so the field is stale between calls.
        /// </summary>
        private DataAccess m_dAcc;
        /// <summary>
        /// Rows read by GetRecords for the current key. AssignProp and WriteDb both read it, and it
        /// is set back to null whenever OpenObj or SaveObj ends.
        /// </summary>
        private DataTable m_dTblDcrExp = null;

        #endregion [ Object - Variables ] End

        #region [ Object - Properties ]

        /// <summary>
        /// None means the object is not opened. OpenObj sets it only after every step has
        /// succeeded. SaveObj refuses to run while it is None, and ReInitState returns it to None.
        /// </summary>
        private DoOpenMode p_OpenMode = DoOpenMode.None;
        /// <summary>
        /// Key of the row being edited. It stays empty in Add mode, where WriteDb generates the new
        /// row's key and does not copy it back here.
        /// </summary>
        private string p_Guid;
        /// <summary>
        /// Filled only by AssignProp from the loaded row. SaveObj writes the DCR key passed to it,
        /// not this value.
        /// </summary>
        private string p_DcrGuid;
        private ExpenseTypeEnum p_ExpType;
        private string p_TransMode;
        private string p_DocNo;
        private DateTime p_TransDate;
        private string p_AddDesc;
        private double p_Amount = 0;

        public string Guid { get { return p_Guid; } }
        public string DcrGuid { get { return p_DcrGuid; } }
        public ExpenseTypeEnum ExpType { get { return p_ExpType; } set { p_ExpType = value; } }
        public string TransMode { get { return p_TransMode; } set { p_TransMode = value; } }
        public string DocNo { get { return p_DocNo; } set { p_DocNo = value; } }
        public DateTime TransDate { get { return p_TransDate; } set { p_TransDate = value; } }
        public string AddDesc { get { return p_AddDesc; } set { p_AddDesc = value; } }
        /// <summary>
        /// Stores the absolute value rounded to two decimals with the default midpoint-to-even
        /// rounding of Math.Round. For example, -7.456 becomes 7.46. AssignProp writes p_Amount
        /// directly, so values read from the database skip this step.
        /// </summary>
        public double Amount { get { return p_Amount; } set { p_Amount = Math.Round(Math.Abs(value), 2); } }

        #endregion [ Object - Properties ] End

        #region [ Methods - Public ]

        /// <summary>
        /// Validates the mode, gets a connection, records the key unless adding, and loads the
        /// properties. Because p_OpenMode is set last, any failure leaves the object unopened and
        /// the call can simply be repeated.
        /// </summary>
        public ErrorInfo OpenObj(DoOpenMode OpenMode_1, string Guid_1)
        {
            ErrorInfo loErr = new ErrorInfo();
            try
            {
                // Rejects None and any integer cast to DoOpenMode that is not a declared member.
                if (OpenMode_1 == DoOpenMode.None || !Enum.IsDefined(typeof(DoOpenMode), OpenMode_1))
                {
                    loErr.SetErrorState = ErrorInfo.ErrorStateEnum.UnRecoverableError;
                    loErr.AddErrorString("Requested OpenMode Is Invalid.");
                    return loErr;
                }
                // A second open is refused until CloseObj or a successful SaveObj resets the mode.
                if (p_OpenMode != DoOpenMode.None)
                {
                    loErr.SetErrorState = ErrorInfo.ErrorStateEnum.UnRecoverableError;
                    loErr.AddErrorString("Object Is Already Opened.");
                    return loErr;
                }
                m_dAcc = UtildAcc.GetNew_Opened_dAcc(RunTimeConfig.g_dAcc);
                // Cleared before the mode check below so that Add mode starts with no key, while
                // the other modes must supply one.
                p_Guid = "";
                if (OpenMode_1 != DoOpenMode.Add)
                {
                    if (string.IsNullOrWhiteSpace(Guid_1))
                    {
                        loErr.SetErrorState = ErrorInfo.ErrorStateEnum.UnRecoverableError;
                        loErr.AddErrorString("Record Key Value Is Not Specified.");
                        return loErr;
                    }
                    p_Guid = Guid_1;
                }
                // FillProp uses the connection taken above and needs p_Guid already set, since
                // GetRecords builds its query from it.
                loErr = FillProp(OpenMode_1);
                if (loErr.GetErrorState != ErrorInfo.ErrorStateEnum.NoError)
                    return loErr;
                p_OpenMode = OpenMode_1;
                return loErr;
            }
            catch (Exception ex)
            {
                loErr.SetErrorState = ErrorInfo.ErrorStateEnum.UnRecoverableError;
                loErr.AddErrorString(ex.Message + "\nError Occurred In DoDCRExp.OpenObj().");
                return loErr;
            }
            finally
            {
                // Runs on every exit path. It drops the loaded table and closes the connection,
                // which is why SaveObj must read the row again.
                m_dTblDcrExp = null;
                UtildAcc.ClosedAcc(m_dAcc);
            }
        }

        /// <summary>
        /// The caller supplies the parent DCR key, and it is written to DCRGUID on every save other
        /// than a delete. The whole read, validate and write sequence runs in one transaction on a
        /// new connection.
        /// </summary>
        public ErrorInfo SaveObj(string DcrGuid_1)
        {
            ErrorInfo loErr = new ErrorInfo();
            try
            {
                if (p_OpenMode == DoOpenMode.None)
                {
                    loErr.SetErrorState = ErrorInfo.ErrorStateEnum.UnRecoverableError;
                    loErr.AddErrorString("Object Is Not Opened.");
                    return loErr;
                }
                if (string.IsNullOrWhiteSpace(DcrGuid_1))
                {
                    loErr.SetErrorState = ErrorInfo.ErrorStateEnum.UnRecoverableError;
                    loErr.AddErrorString("DCR Guid Is Not Passed.");
                    return loErr;
                }
                m_dAcc = UtildAcc.GetNew_Opened_dAcc(RunTimeConfig.g_dAcc);
                string sErrMsg = "";
                if (!m_dAcc.BeginTrans(out sErrMsg))
                {
                    loErr.SetErrorState = ErrorInfo.ErrorStateEnum.UnRecoverableError;
                    loErr.AddErrorString(sErrMsg);
                    return loErr;
                }
                // Reading again inside the transaction gives WriteDb a current table. In edit or
                // delete mode, a row removed since OpenObj fails here with a not-found error.
                loErr = GetRecords(p_OpenMode);
                if (loErr.GetErrorState != ErrorInfo.ErrorStateEnum.NoError)
                    return loErr;
                loErr = ValidDb();
                if (loErr.GetErrorState != ErrorInfo.ErrorStateEnum.NoError)
                    return loErr;
                loErr = WriteDb(DcrGuid_1);
                if (loErr.GetErrorState != ErrorInfo.ErrorStateEnum.NoError)
                    return loErr;
                if (loErr.GetErrorState == ErrorInfo.ErrorStateEnum.NoError)
                {
                    if (!m_dAcc.CommitTrans(ref sErrMsg))
                    {
                        loErr.SetErrorState = ErrorInfo.ErrorStateEnum.UnRecoverableError;
                        loErr.AddErrorString(sErrMsg + " Error Occurred While Trying To Commit Transaciton.");
                    }
                }
                return loErr;
            }
            catch (Exception ex)
            {
                loErr.SetErrorState = ErrorInfo.ErrorStateEnum.UnRecoverableError;
                loErr.AddErrorString(ex.Message + "\nError Occurred In DoDCRExp.SaveObj().");
                return loErr;
            }
            finally
            {
                m_dTblDcrExp = null;
                // A rollback is requested on every exit, so an early return after BeginTrans does
                // not commit a partial write.
                UtildAcc.RollBackTransaction(m_dAcc);
                // Only a fully successful save resets the object to unopened. After a failure the
                // mode and properties are kept, so the caller can correct them and call SaveObj
                // again.
                if (loErr != null && loErr.GetErrorState == ErrorInfo.ErrorStateEnum.NoError)
                {
                    ReInitState();
                }
                UtildAcc.ClosedAcc(m_dAcc);
            }
        }

        /// <summary>
        /// Resets the properties and the mode so that OpenObj can be called again. Closing an
        /// unopened object does nothing, and this method always returns a no-error result.
        /// </summary>
        public ErrorInfo CloseObj()
        {
            ErrorInfo loErr = new ErrorInfo();
            try
            {
                if (p_OpenMode == DoOpenMode.None)
                    return loErr;
                ReInitState();
                return loErr;
            }
            catch
            {
                return loErr;
            }
        }

        #endregion [ Methods - Public ] End

        #region [ Methods - Private ]

        /// <summary>
        /// Resets the properties to their defaults, then reads the row inside a transaction. In Add
        /// mode the defaults from ReInitProp remain: type Other, today's date and amount 0.
        /// </summary>
        private ErrorInfo FillProp(DoOpenMode OpenMode_1)
        {
            ErrorInfo loErr = new ErrorInfo();
            try
            {
                ReInitProp();
                string sErrMsg = "";
                if (!m_dAcc.BeginTrans(out sErrMsg))
                {
                    loErr.SetErrorState = ErrorInfo.ErrorStateEnum.UnRecoverableError;
                    loErr.AddErrorString(sErrMsg);
                    return loErr;
                }
                loErr = GetRecords(OpenMode_1);
                if (loErr.GetErrorState != ErrorInfo.ErrorStateEnum.NoError)
                    return loErr;
                // Add mode loads no row, so only the other modes copy values from the table.
                if (OpenMode_1 != DoOpenMode.Add) AssignProp();
                if (!m_dAcc.CommitTrans(ref sErrMsg))
                {
                    loErr.SetErrorState = ErrorInfo.ErrorStateEnum.UnRecoverableError;
                    loErr.AddErrorString(sErrMsg);
                }
                return loErr;
            }
            catch (Exception ex)
            {
                loErr.SetErrorState = ErrorInfo.ErrorStateEnum.UnRecoverableError;
                loErr.AddErrorString(ex.Message + "\nError Occurred In DoDCRExp.FillProp().");
                return loErr;
            }
            finally
            {
                // A rollback is requested on every exit, including after the read-only commit
                // above.
                UtildAcc.RollBackTransaction(m_dAcc);
            }
        }

        /// <summary>
        /// Fills m_dTblDcrExp with the DCREXP rows for the key. Single quotes in the key are
        /// doubled so that the SQL literal stays intact; for example, a'b becomes a''b.
        /// </summary>
        private ErrorInfo GetRecords(DoOpenMode OpenMode_1)
        {
            ErrorInfo loErr = new ErrorInfo();
            try
            {
                // In Add mode a fixed control character replaces p_Guid as the key, and no
                // row-count check follows. WriteDb later appends the new row to this table.
                string sSql = "SELECT * FROM DCREXP WHERE GUID = '" + (OpenMode_1 == DoOpenMode.Add ? Convert.ToString(((char)29)) : (p_Guid ?? "").Replace("'", "''")) + "'";
                string sErrMsg = "";
                if (!m_dAcc.GetDataTable(sSql, out m_dTblDcrExp, out sErrMsg))
                {
                    loErr.SetErrorState = ErrorInfo.ErrorStateEnum.UnRecoverableError;
                    loErr.AddErrorString(sErrMsg);
                    return loErr;
                }
                // Only modes other than Add require the row to exist.
                if (OpenMode_1 != DoOpenMode.Add)
                {
                    if (m_dTblDcrExp.Rows.Count <= 0)
                    {
                        loErr.SetErrorState = ErrorInfo.ErrorStateEnum.UnRecoverableError;
                        loErr.AddErrorString("Requested Record Not Found In Database.");
                        return loErr;
                    }
                }
                return loErr;
            }
            catch (Exception ex)
            {
                loErr.SetErrorState = ErrorInfo.ErrorStateEnum.UnRecoverableError;
                loErr.AddErrorString(ex.Message + "\nError Occurred In DoDCRExp.GetRecords().");
                return loErr;
            }
        }

        /// <summary>
        /// Returns a no-error result without any checks, so SaveObj goes straight from GetRecords
        /// to WriteDb.
        /// </summary>
        private ErrorInfo ValidDb()
        {
            return new ErrorInfo();
        }

        /// <summary>
        /// Applies p_OpenMode to the loaded table. Delete marks row 0 as deleted; Add appends a row
        /// with a new key and the next display order; any other mode overwrites row 0.
        /// WriteToDatabase then saves the table keyed on GUID, and the parent DCR's update flag is
        /// set.
        /// </summary>
        private ErrorInfo WriteDb(string DcrGuid_1)
        {
            ErrorInfo loErr = new ErrorInfo();
            try
            {
                if (p_OpenMode == DoOpenMode.Delete)
                {
                    m_dTblDcrExp.Rows[0].Delete();
                }
                else
                {
                    DataRow loDr;
                    if (p_OpenMode == DoOpenMode.Add)
                    {
                        int iDispOrd = 0;
                        // The display order is one past the highest DISPORD already used by
                        // expenses of this DCR.
                        loErr = GetNextDispOrd(DcrGuid_1, m_dAcc, out iDispOrd);
                        if (loErr.GetErrorState != ErrorInfo.ErrorStateEnum.NoError)
                            loErr.AddErrorString("Error Occurred While Trying To Next Display Order Of Expense.");
                        loDr = m_dTblDcrExp.Rows.Add();
                        // The key is a new Guid written as 32 hexadecimal digits without hyphens.
                        loDr["GUID"] = System.Guid.NewGuid().ToString().Replace("-", "");
                        loDr["DISPORD"] = iDispOrd;
                    }
                    else loDr = m_dTblDcrExp.Rows[0];
                    loDr["DCRGUID"] = DcrGuid_1;
                    // The enum is assigned as is to the EXPTYPE column. AssignProp reads it back
                    // as an integer and casts it to ExpenseTypeEnum.
                    loDr["EXPTYPE"] = p_ExpType;
                    // Blank text and DateTime.MinValue are stored as database null rather than as
                    // empty values. AssignProp turns the nulls back into values through NullTo.
                    loDr["TRANSMODE"] = !string.IsNullOrWhiteSpace(p_TransMode) ? (object)p_TransMode : DBNull.Value;
                    loDr["DOCNO"] = !string.IsNullOrWhiteSpace(p_DocNo) ? (object)p_DocNo : DBNull.Value;
                    loDr["TRANSDATE"] = (p_TransDate != DateTime.MinValue ? (object)p_TransDate : DBNull.Value);
                    loDr["ADDDESC"] = !string.IsNullOrWhiteSpace(p_AddDesc) ? (object)p_AddDesc : DBNull.Value;
                    loDr["AMOUNT"] = p_Amount;
                }
                string sErrMsg = "";
                if (!m_dAcc.WriteToDatabase(m_dTblDcrExp, "DCREXP", "GUID", out sErrMsg))
                {
                    loErr.SetErrorState = ErrorInfo.ErrorStateEnum.UnRecoverableError;
                    loErr.AddErrorString(sErrMsg + "\nError Occurred While Trying To Write Record In DCREXP Table.");
                    return loErr;
                }
                // Passed the same connection that holds SaveObj's transaction, so the flag change
                // is committed or rolled back together with the expense write.
                loErr = DoDCR.UpdateUpdtFlg(DcrGuid_1, (int)UpdtFlgEnum.Updated, m_dAcc);
                return loErr;
            }
            catch (Exception ex)
            {
                loErr.SetErrorState = ErrorInfo.ErrorStateEnum.UnRecoverableError;
                loErr.AddErrorString(ex.Message + "\nError Occurred In DoDCRExp.WriteDb().");
                return loErr;
            }
        }

        /// <summary>
        /// Returns MAX(DISPORD) + 1 over this DCR's expenses. For example, existing orders 1, 2 and
        /// 5 give 6.
        /// </summary>
        private ErrorInfo GetNextDispOrd(string DcrGuid_1, DataAccess dAcc_1, out int DispOrd_Retu)
        {
            ErrorInfo loErr = new ErrorInfo();
            // Set before the try block so that the out value is defined on every error path.
            DispOrd_Retu = 0;
            try
            {
                string sSql = "SELECT MAX(DISPORD) AS MAXDISPORD FROM DCREXP WHERE DCRGUID='" + (DcrGuid_1 ?? "").Replace("'", "''") + "'";
                string sErrMsg = "";
                DataTable dTbl;
                DataRow dRow = null;
                if (!dAcc_1.GetDataTable(sSql, out dTbl, out sErrMsg))
                {
                    loErr.SetErrorState = ErrorInfo.ErrorStateEnum.UnRecoverableError;
                    loErr.AddErrorString(sErrMsg);
                    return loErr;
                }
                if (dTbl.Rows.Count > 0)
                {
                    dRow = dTbl.Rows[0];
                    DispOrd_Retu = NullTo.Int32(dRow["MAXDISPORD"]);
                }
                DispOrd_Retu = DispOrd_Retu + 1;
                return loErr;
            }
            catch (Exception ex)
            {
                loErr.SetErrorState = ErrorInfo.ErrorStateEnum.UnRecoverableError;
                loErr.AddErrorString(ex.Message + " Error Occurred In DoDCRExp.GetNextDispOrd().");
                return loErr;
            }
        }

        /// <summary>
        /// Copies row 0 into the fields. p_Guid is left unchanged because it already holds the key
        /// used for the query.
        /// </summary>
        private void AssignProp()
        {
            DataRow loDr = m_dTblDcrExp.Rows[0];
            p_DcrGuid = NullTo.Str(loDr["DCRGUID"]);
            p_ExpType = (ExpenseTypeEnum)NullTo.Int32(loDr["EXPTYPE"]);
            p_TransMode = NullTo.Str(loDr["TRANSMODE"]);
            p_DocNo = NullTo.Str(loDr["DOCNO"]);
            p_TransDate = NullTo.DateTime(loDr["TRANSDATE"]);
            p_AddDesc = NullTo.Str(loDr["ADDDESC"]);
            p_Amount = NullTo.Dbl(loDr["AMOUNT"]);
        }

        /// <summary>
        /// Returns the object to unopened, with an empty key and default properties.
        /// </summary>
        private void ReInitState()
        {
            ReInitProp();
            p_OpenMode = DoOpenMode.None;
            p_Guid = "";
        }

        private void ReInitProp()
        {
            p_DcrGuid = "";
            p_ExpType = ExpenseTypeEnum.Other;
            p_TransMode = "";
            p_DocNo = "";
            // Defaults to today's date at midnight. Since this is not DateTime.MinValue, WriteDb
            // stores it instead of a null.
            p_TransDate = DateTime.Now.Date;
            p_AddDesc = "";
            p_Amount = 0;
        }
        #endregion [ Methods - Private ] End

        #region [ Methods - Static ]

        /// <summary>
        /// Deletes one expense by key in its own transaction, after flagging the owning DCR as
        /// updated. Both steps share one connection, and the connection is always closed in
        /// finally.
        /// </summary>
        public static ErrorInfo Delete(string DcrExpGuid_1)
        {
            ErrorInfo loErr = new ErrorInfo();
            DataAccess dAcc = null;
            try
            {
                dAcc = UtildAcc.GetNew_Opened_dAcc(RunTimeConfig.g_dAcc);
                // The connection helper's result is checked for null here before BeginTrans is
                // called on it.
                if (dAcc == null)
                {
                    loErr.SetErrorState = ErrorInfo.ErrorStateEnum.UnRecoverableError;
                    loErr.AddErrorString("Can't Get New Data Access Object.");
                    return loErr;
                }
                string sErrMsg = "";
                if (!dAcc.BeginTrans(out sErrMsg))
                {
                    loErr.SetErrorState = ErrorInfo.ErrorStateEnum.UnRecoverableError;
                    loErr.AddErrorString(sErrMsg + " Error Occurred While Trying To Start Transaction.");
                    return loErr;
                }
                // The parent DCR key is looked up from the DCREXP row through Util.GetName, so
                // this step must run before the row is deleted below. The key is quoted with
                // doubled single quotes before it is passed.
                loErr = DoDCR.UpdateUpdtFlg(NullTo.Str(Util.GetName("DCREXP", "GUID", "'" + (DcrExpGuid_1 ?? "").Replace("'", "''") + "'", "DCRGUID", dAcc)), (int)UpdtFlgEnum.Updated, dAcc);
                // Only UnRecoverableError stops the sequence here; any other state goes on to the
                // delete.
                if (loErr.GetErrorState == ErrorInfo.ErrorStateEnum.UnRecoverableError)
                    return loErr;
                loErr = DoDCRExp.Delete(DcrExpGuid_1, dAcc);
                if (loErr.GetErrorState == ErrorInfo.ErrorStateEnum.UnRecoverableError)
                    return loErr;
                if (!dAcc.CommitTrans(ref sErrMsg))
                {
                    loErr.SetErrorState = ErrorInfo.ErrorStateEnum.UnRecoverableError;
                    loErr.AddErrorString(sErrMsg + " Error Occurred While Trying To Commiting Transaction.");
                    return loErr;
                }
                return loErr;
            }
            catch (Exception ex)
            {
                loErr.SetErrorState = ErrorInfo.ErrorStateEnum.UnRecoverableError;
                loErr.AddErrorString(ex.Message + "\nError Occurred In DoDcr.Delete().");
                return loErr;
            }
            finally
            {
                // A rollback is requested on every exit, so an early return after BeginTrans does
                // not keep a partial change.
                UtildAcc.RollBackTransaction(dAcc);
                UtildAcc.ClosedAcc(dAcc);
            }
        }

        /// <summary>
        /// Runs one DELETE on a connection owned by the caller. It does not begin, commit or close
        /// anything, so it works inside whatever transaction the caller has opened on dAcc_1.
        /// </summary>
        public static ErrorInfo Delete(string DcrExpGuid_1, DataAccess dAcc_1)
        {
            ErrorInfo loErr = new ErrorInfo();
            try
            {
                string sSql = "DELETE FROM DCREXP WHERE GUID='" + (DcrExpGuid_1 ?? "").Replace("'", "''") + "'";
                string sErrMsg = "";
                if (!dAcc_1.ExecuteQuery(sSql, out sErrMsg))
                {
                    loErr.SetErrorState = ErrorInfo.ErrorStateEnum.UnRecoverableError;
                    loErr.AddErrorString(sErrMsg + "\nError Occurred While Trying To Delete DCR Expense Record.");
                    return loErr;
                }
                return loErr;
            }
            catch (Exception ex)
            {
                loErr.SetErrorState = ErrorInfo.ErrorStateEnum.UnRecoverableError;
                loErr.AddErrorString(ex.Message + "\nError Occurred In DoDcr.Delete_1().");
                return loErr;
            }
        }
        #endregion [ Methods - Static ]
    }
}
