/*
 * Loads and saves the single application setup record, row ID 1 of the SETUP table, which holds a
 * login name, a login password and an SFM URL. Callers must call OpenObj before SaveObj. OpenObj
 * reads the row into the fields and records the open mode. SaveObj rereads the row inside a
 * transaction, validates the fields, writes them back and commits. Each of these two calls takes
 * its own data access object from RunTimeConfig.g_dAcc and releases it in a finally block. The
 * private helpers share that object and the m_dTblSetUp table through fields rather than
 * parameters.
 */
using WelbeNia;
using SelnoFen;
using System;
using System.Linq;
using System.Data;

namespace SynoRo.DataObj
{
    class DoSetUp
    {
        private string p_LogInName = "";
        /// <summary>
        /// The setter trims the value, so " abc " is stored as "abc". A null value throws, since
        /// Trim is called on it. Changes stay in memory until SaveObj writes them.
        /// </summary>
        public string LogInName
        {
            get
            {
                return p_LogInName;
            }
            set
            {
                p_LogInName = value.Trim();
            }
        }

        private string p_LogInPwd = "";
        /// <summary>
        /// Trimmed like LogInName. ValidDb does not require it, so an empty password can be saved.
        /// </summary>
        public string LogInPwd
        {
            get
            {
                return p_LogInPwd;
            }
            set
            {
                p_LogInPwd = value.Trim();
            }
        }

        private string p_SFMUrl = "";
        /// <summary>
        /// Trimmed on set. It must be non-blank for SaveObj to succeed unless the open mode is
        /// Delete.
        /// </summary>
        public string SFMUrl
        {
            get
            {
                return p_SFMUrl;
            }
            set
            {
                p_SFMUrl = value.Trim();
            }
        }

        /// <summary>
        /// Starts as DoOpenMode.None, which OpenObj and SaveObj treat as not opened. OpenObj sets
        /// it only after the row loads without error.
        /// </summary>
        DoOpenMode p_OpenMode;
        /// <summary>
        /// Data access object for the current OpenObj or SaveObj call, read by the private helpers
        /// instead of being passed to them.
        /// </summary>
        DataAccess m_dAcc;

        public ErrorInfo OpenObj(DoOpenMode OpenMode_1)
        {
            ErrorInfo p_ErrInfo = new ErrorInfo();
            try
            {
                // A second OpenObj on an already opened object is refused with UnRecoverableError.
                if (p_OpenMode != DoOpenMode.None)
                {
                    p_ErrInfo.SetErrorState = ErrorInfo.ErrorStateEnum.UnRecoverableError;
                    p_ErrInfo.AddErrorString("Object Is Already Opened.");
                    return p_ErrInfo;
                }

                // create new data access object
                m_dAcc = WelbeNia.UtildAcc.GetNew_Opened_dAcc(RunTimeConfig.g_dAcc);

                p_ErrInfo = this.FillProp(OpenMode_1);
                if (p_ErrInfo.GetErrorState != ErrorInfo.ErrorStateEnum.NoError)
                {
                    return p_ErrInfo;
                }

                // Set last, so a failed read leaves the object unopened.
                p_OpenMode = OpenMode_1;
            }
            catch (Exception Ex)
            {
                p_ErrInfo.SetErrorState = ErrorInfo.ErrorStateEnum.UnRecoverableError;
                p_ErrInfo.AddErrorString(Ex.Message + " Error Occurred In DoSetUp.OpenObj().");
            }
            finally
            {
                // close data access object
                UtildAcc.RollBackTransaction(m_dAcc);
                // The finally block runs on every path, including the early returns inside try, so
                // the data access object is released whether or not the read succeeded.
                UtildAcc.ClosedAcc(m_dAcc);
            }
            return p_ErrInfo;
        }

        public ErrorInfo SaveObj()
        {
            ErrorInfo p_ErrInfo = new ErrorInfo();
            try
            {
                // SaveObj needs a prior successful OpenObj, and p_OpenMode then decides whether
                // ValidDb checks the fields.
                if (p_OpenMode == DoOpenMode.None)
                {
                    p_ErrInfo.SetErrorState = ErrorInfo.ErrorStateEnum.UnRecoverableError;
                    p_ErrInfo.AddErrorString("Object Is Not Opened.");
                    return p_ErrInfo;
                }

                // create new data access object
                m_dAcc = WelbeNia.UtildAcc.GetNew_Opened_dAcc(RunTimeConfig.g_dAcc);

                string eStr1 = "";
                // GetRecords, ValidDb and WriteDb all run inside this transaction. CommitTrans is
                // reached only if each of them returns NoError.
                if (m_dAcc.BeginTrans(out eStr1) == false)
                {
                    p_ErrInfo.SetErrorState = ErrorInfo.ErrorStateEnum.UnRecoverableError;
                    p_ErrInfo.AddErrorString(eStr1 + " Error Occurred While Trying To Start Transaction.");
                    return p_ErrInfo;
                }

                // Rereads row ID 1 into m_dTblSetUp so WriteDb works on the current row, or adds
                // one if it is missing. Property values set since OpenObj are kept, because
                // GetRecords does not touch them.
                p_ErrInfo = this.GetRecords();
                if (p_ErrInfo.GetErrorState != ErrorInfo.ErrorStateEnum.NoError)
                {
                    return p_ErrInfo;
                }

                p_ErrInfo = this.ValidDb();
                if (p_ErrInfo.GetErrorState != ErrorInfo.ErrorStateEnum.NoError)
                {
                    return p_ErrInfo;
                }

                p_ErrInfo = this.WriteDb();
                if (p_ErrInfo.GetErrorState != ErrorInfo.ErrorStateEnum.NoError)
                {
                    return p_ErrInfo;
                }

                string eStr2 = "";
                // Any return before this point leaves the transaction uncommitted when the finally
                // block calls RollBackTransaction.
                if (m_dAcc.CommitTrans(ref eStr2) == false)
                {
                    p_ErrInfo.SetErrorState = ErrorInfo.ErrorStateEnum.UnRecoverableError;
                    p_ErrInfo.AddErrorString(eStr2 + " Error Occurred While Trying To Commit Transaction.");
                    return p_ErrInfo;
                }
            }
            catch (Exception Ex)
            {
                p_ErrInfo.SetErrorState = ErrorInfo.ErrorStateEnum.UnRecoverableError;
                p_ErrInfo.AddErrorString(Ex.Message + " Error Occurred In DoSetUp.SaveObj().");
            }
            finally
            {
                // close data access object
                UtildAcc.RollBackTransaction(m_dAcc);
                UtildAcc.ClosedAcc(m_dAcc);
            }
            return p_ErrInfo;
        }

        /// <summary>
        /// Returns a new ErrorInfo, which reports NoError, and changes no fields.
        /// </summary>
        public ErrorInfo CloseObj()
        {
            ErrorInfo p_ErrInfo = new ErrorInfo();
            return p_ErrInfo;
        }


        private ErrorInfo FillProp(DoOpenMode OpenMode_1)
        {
            ErrorInfo p_ErrInfo = new ErrorInfo();

            try
            {
                // Clearing first means that if no SETUP row exists, the properties end as empty
                // strings rather than keeping older values.
                ReInitProp();

                p_ErrInfo = this.GetRecords();
                if (p_ErrInfo.GetErrorState != ErrorInfo.ErrorStateEnum.NoError)
                {
                    return p_ErrInfo;
                }

                this.AssignProp();
            }
            catch (Exception Ex)
            {
                p_ErrInfo.SetErrorState = ErrorInfo.ErrorStateEnum.UnRecoverableError;
                p_ErrInfo.AddErrorString(Ex.Message + " Error Occurred In DoSetUp.FillProp().");
            }
            finally
            {
                // FillProp starts no transaction itself. This rolls back any transaction open on
                // m_dAcc before OpenObj's finally block closes it.
                if (m_dAcc.InTransaction)
                {
                    string eStr = "";
                    m_dAcc.RollbackTrans(out eStr);
                }
            }
            return p_ErrInfo;
        }
        
        /// <summary>
        /// Holds the result of the ID=1 query. GetRecords fills it, AssignProp reads it and WriteDb
        /// changes it.
        /// </summary>
        DataTable m_dTblSetUp;
        private ErrorInfo GetRecords()
        {
            ErrorInfo p_ErrInfo = new ErrorInfo();

            string eStr = "";
            string SqlStr = "";

            try
            {
                // Only row ID 1 is used, so the setup is one shared record.
                SqlStr = "SELECT * FROM SETUP WHERE ID=1";
                // read data table
                if (m_dAcc.GetDataTable(SqlStr, out m_dTblSetUp, out eStr) == false)
                {
                    p_ErrInfo.SetErrorState = ErrorInfo.ErrorStateEnum.UnRecoverableError;
                    p_ErrInfo.AddErrorString(eStr + " Error Occurred While Trying To Retreive SetUpRecords.");
                    return p_ErrInfo;
                }
            }
            catch (Exception Ex)
            {
                p_ErrInfo.SetErrorState = ErrorInfo.ErrorStateEnum.UnRecoverableError;
                p_ErrInfo.AddErrorString(Ex.Message + " Error Occurred In DoSetUp.GetRecords().");
            }
            return p_ErrInfo;
        }

        private void AssignProp()
        {
            // With no row, the values cleared by ReInitProp stay empty.
            if (m_dTblSetUp.Rows.Count <= 0)
            {
                return;
            }
            DataRow dRow1 = m_dTblSetUp.Rows[0];

            // Values go straight to the backing fields, bypassing the trimming setters. Each
            // column is converted with NullTo.Str.
            p_LogInName = NullTo.Str(dRow1["LOGINNAME"]);
            p_LogInPwd = NullTo.Str(dRow1["LOGINPWD"]);
            p_SFMUrl = NullTo.Str(dRow1["SFMURL"]);
        }

        private void ReInitProp()
        {
            p_LogInName = "";
            p_LogInPwd = "";
            p_SFMUrl = "";
        }

        private ErrorInfo ValidDb()
        {
            ErrorInfo p_ErrInfo = new ErrorInfo();
            try
            {
                // Delete mode skips validation and returns NoError.
                if (p_OpenMode == DoOpenMode.Delete)
                {
                    return p_ErrInfo;
                }

                // Whitespace-only counts as blank. Because the setter trims, such a value already
                // arrives here as an empty string.
                if (string.IsNullOrWhiteSpace(p_LogInName))
                {
                    p_ErrInfo.SetErrorState = ErrorInfo.ErrorStateEnum.UnRecoverableError;
                    p_ErrInfo.AddErrorString("Login Name Must No Be Blank.");
                    return p_ErrInfo;
                }

                if (string.IsNullOrWhiteSpace(p_SFMUrl))
                {
                    p_ErrInfo.SetErrorState = ErrorInfo.ErrorStateEnum.UnRecoverableError;
                    p_ErrInfo.AddErrorString("SFM URL Must No Be Blank.");
                    return p_ErrInfo;
                }
            }
            catch (Exception Ex)
            {
                p_ErrInfo.SetErrorState = ErrorInfo.ErrorStateEnum.UnRecoverableError;
                p_ErrInfo.AddErrorString(Ex.Message + " Error Occurred In DoSetUp.ValidDb().");
            }
            return p_ErrInfo;
        }

        private ErrorInfo WriteDb()
        {
            ErrorInfo p_ErrInfo = new ErrorInfo();
            try
            {
                // When no setup row exists yet, a new row is added with ID 1, so row 0 exists for
                // the assignments below.
                if (m_dTblSetUp.Rows.Count <= 0)
                {
                   m_dTblSetUp.Rows.Add()["ID"] = 1;
                }

                // Only the first row is written. The open mode is not consulted here, so Delete
                // mode writes the same fields as Edit.
                DataRow dRow1 = m_dTblSetUp.Rows[0];

                dRow1["LOGINNAME"] = p_LogInName;
                dRow1["LOGINPWD"] = p_LogInPwd;
                dRow1["SFMURL"] = p_SFMUrl;

                // write data in DATABASE
                string eStr1 = "";
                // Passes ID as the key column together with the table name SETUP.
                if (m_dAcc.WriteToDatabase(m_dTblSetUp, "SETUP", "ID", out eStr1) == false)
                {
                    p_ErrInfo.SetErrorState = ErrorInfo.ErrorStateEnum.UnRecoverableError;
                    p_ErrInfo.AddErrorString(eStr1 + " Error Occurred While Trying To Write Record In Table <SETUP>.");
                    return p_ErrInfo;
                }
            }
            catch (Exception Ex)
            {
                p_ErrInfo.SetErrorState = ErrorInfo.ErrorStateEnum.UnRecoverableError;
                p_ErrInfo.AddErrorString(Ex.Message + " Error Occurred In DoSetUp.WriteDb().");
            }
            return p_ErrInfo;
        }

    }
}
