/*
 * Wraps one provider-neutral ADO.NET connection and at most one transaction behind methods that
 * mostly report failure through a bool result and an error string instead of throwing. A plug-in
 * passed to the constructor creates the provider objects. OpenConnection must succeed before
 * queries, transactions, schema reads or writes can work. Commands run here are bound to the
 * current transaction while one is started. GetDataTable stores its query text in the returned
 * table's ExtendedProperties so the two-argument WriteToDatabase can later rebuild a select and
 * let a command builder generate insert, update and delete statements. The keyed WriteToDatabase
 * overload instead asks the plug-in for one command per changed row.
 */
namespace SelnoFen {
    using System;
    using System.Data;
    //----
    using System.Data.Common;
    
    // ************************************************************************************
    public class DataAccess {

        // -- 常數
        public const string  TableQueryString = "TQSTR!";

        // -- 欄位
        private string               p_DbmsName;     
        /// <summary>
        /// Initialized to OleDb, but the constructor passes UNKNOWN through New_In, so objects
        /// built with it report UNKNOWN.
        /// </summary>
        private DataProviderEnum     p_DataProvider   =  DataProviderEnum.OleDb;   

        
        /// <summary>
        /// The single connection and transaction; only the open/close and transaction methods below
        /// set or clear them.
        /// </summary>
        private DbConnection         p_DbCnn;         
        private DbTransaction        p_DbTrans;    

        
        /// <summary>
        /// Flags kept alongside the objects. The query methods test p_IsCnnOpen rather than the
        /// live connection state, and most transaction binding checks p_IsTransStarted as well as
        /// p_DbTrans.
        /// </summary>
        private bool                 p_IsCnnOpen;     
        private bool                 p_IsTransStarted;   

        //----
        private IDataProviderPlugIn  p_DataProviderPlugIn;   

        
        /// <summary>
        /// p_CnnString keeps the text of the last successful open, and p_DataSource and p_DataBase
        /// copy the connection's values at that moment; CloseConnection resets none of the three.
        /// </summary>
        private string               p_CnnString          =  "";       
        private string               p_DataSource         =  "";       
        private string               p_DataBase           =  "";        
        /// <summary>
        /// Seconds used whenever a command timeout is null or negative; see SetCommandTimeOut.
        /// </summary>
        private int                  p_DefaultCommandTimeOut  =  30;    

        
        // -------------------------------------------------------------------------------
        // Public Constructor(s)
        // -------------------------------------------------------------------------------
        public DataAccess(IDataProviderPlugIn DataProviderPlugIn_1, string DbmsName_1) {
            //-----
            New_In(DataProviderPlugIn_1, DataProviderEnum.UNKNOWN, DbmsName_1);  //---
        }



        // -------------------------------------------------------------------------------
        // Private Method(s) -- Common Used In Constructor
        // -------------------------------------------------------------------------------
        private void New_In(IDataProviderPlugIn DataProviderPlugIn_1, DataProviderEnum DataProvider_1, string DbmsName_1) {
            // A null plug-in is rejected here, so later code calls p_DataProviderPlugIn without
            // checking it.
            if(DataProviderPlugIn_1 == null) {
                throw new Exception("Data Provider PlugIn Is Null.");
            }
            //------
            p_DataProviderPlugIn  =  DataProviderPlugIn_1;
            p_DataProvider        =  DataProvider_1;    //----
            p_DbmsName            =  DbmsName_1;        //---
        }


        
        // -------------------------------------------------------------------------------
        // Public Properites
        // -------------------------------------------------------------------------------

        public DataProviderEnum DataProvider {
            get { return p_DataProvider; }
        }


        public string DataProviderName {
            get {
                // Asks the plug-in on every read; nothing is cached.
                return p_DataProviderPlugIn.GetProviderName();
            }
        }


        public string DbmsName {
            get { return p_DbmsName; }
        }


        public string DataSource {
            get { return p_DataSource; }
        }


        public string DataBase {
            get { return p_DataBase; }
        }


        public int DefaultCommandTimeOut {
            get { return p_DefaultCommandTimeOut; }
            // Stores the absolute value, so -10 becomes 10; Math.Abs throws OverflowException for
            // int.MinValue.
            set { p_DefaultCommandTimeOut = Math.Abs(value); }
        }
        

        /// <summary>
        /// Closed when no connection object is held, otherwise the live State of p_DbCnn;
        /// IsConnectionOpened instead returns the stored flag.
        /// </summary>
        public ConnectionState ConnectionState {
            get {
                ConnectionState  Reval;
                //--
                Reval  =  ConnectionState.Closed;
                if(p_DbCnn != null) {
                   Reval  =  p_DbCnn.State;
                }
                //--
                return Reval;
            }
        }


        public bool IsConnectionOpened {
            get { return p_IsCnnOpen; }
        }


        public bool InTransaction {
            get { return p_IsTransStarted; }
        }
        
        
        // -------------------------------------------------------------------------------
        // Public Method(s) -- Connection
        // -------------------------------------------------------------------------------

        public bool OpenConnection(string CnnString_1, out string eStr_Retu) {
            bool           Reval;
            DbConnection   Cnn;

            Reval              =  false;
            Cnn                =  null;
            eStr_Retu          =  "";
            //--
            try {
                // An open connection is kept as it is. Cnn is still null here, so the finally
                // block leaves the existing state alone.
                if(p_IsCnnOpen) {
                    eStr_Retu      =  "Connection Is Already Opened.";
                    goto Tag_Exit;
                }

                Cnn        =  p_DataProviderPlugIn.GetConnectionObject();
                if(Cnn == null) {
                    eStr_Retu      =  "Data Provider Return  Null Connection Object.";
                    goto Tag_Exit;
                }

                Cnn.ConnectionString   =  CnnString_1;
                Cnn.Open();
                //--
                if(Cnn.State != ConnectionState.Open) {
                    eStr_Retu      =  "Connection State Is Not Open.";
                    goto Tag_Exit;
                }

                //--
                p_CnnString      =  CnnString_1;
                p_DbCnn          =  Cnn;
                p_IsCnnOpen      =  true;
                p_DataSource     =  p_DbCnn.DataSource;
                p_DataBase       =  p_DbCnn.Database;
                //--
                Reval            =  true;
                goto Tag_Exit;
            }
            catch(Exception ex) {
                Reval      =  false;
                eStr_Retu  =  ex.Message + "Error Occurred In OpenConnection().";
                goto Tag_Exit;
            }
            finally {
                // The finally block also runs on each goto out of try. Any failure after a
                // connection object was created therefore closes it and resets the connection
                // fields. After a successful open, Reval is true and nothing is undone.
                if(!Reval && Cnn != null) {
                    CloseCnn(Cnn);
                    p_CnnString      =  "";
                    p_DbCnn          =  null;
                    p_IsCnnOpen      =  false;
                    p_DataSource     =  "";
                    p_DataBase       =  "";
                }
            }

            Tag_Exit:
            //--
            return Reval;
        }


        public bool CloseConnection(out string eStr_Retu) {
            eStr_Retu      =  "";
            //--
            try {
                eStr_Retu      =  "";
                // With no connection held, closing does nothing and reports success.
                if(p_DbCnn == null) {
                   return true;
                }

                // Any transaction is disposed without a commit before the connection closes, and
                // the transaction flag is cleared; DisposeIt ignores a null p_DbTrans.
                DisposeIt(p_DbTrans);
                p_DbTrans          =  null;
                p_IsTransStarted   =  false;
                // Close, then dispose. The connection fields are cleared only if both succeed;
                // otherwise the exception message is returned and p_DbCnn and p_IsCnnOpen keep
                // their values.
                p_DbCnn.Close();
                DisposeIt(p_DbCnn);
                p_DbCnn        =  null;
                p_IsCnnOpen    =  false;
                return true;
            }
            catch(Exception ex) {
                eStr_Retu = ex.Message;
                return false;
            }
        }
        /// <summary>
        /// Closes an open connection and swallows errors. Only OpenConnection's cleanup calls it,
        /// and unlike CloseConnection it does not dispose the object.
        /// </summary>
        private void CloseCnn(DbConnection Cnn_1) {
            try {
                if((Cnn_1 != null) && (Cnn_1.State == ConnectionState.Open)) {
                   Cnn_1.Close();
                }
            }
            catch {
            }
        }


        public string GetConnectionString() {
            string  Reval;

            Reval      =  "";
            // While open, returns the connection's live ConnectionString; otherwise returns the
            // text saved by the last successful OpenConnection, or an empty string before any.
            if((p_DbCnn != null) && (p_DbCnn.State == ConnectionState.Open)) {
                Reval      =  p_DbCnn.ConnectionString;
            }
            else {
               Reval      =  p_CnnString;
            }

            return  Reval;
        }
        

        
        // -------------------------------------------------------------------------------
        // Public Method(s) -- DataTable  Associate 
        // -------------------------------------------------------------------------------
        public bool GetQueryStringOfDataTable(DataTable dTbl_1, out string QueryString_Retu, out string eStr_Retu) {
            bool   Reval;

            //---
            QueryString_Retu   =  "";
            eStr_Retu          =  "";

            try {
                // PropertyCollection is a Hashtable, so a missing key yields null and the method
                // still returns true with a null query. A non-string value throws
                // InvalidCastException and a null table throws too; both are reported as false.
                QueryString_Retu   =  (string) dTbl_1.ExtendedProperties[TableQueryString];
                Reval              =  true;
            }
            catch(Exception ex) {
               Reval              =  false;
               eStr_Retu          =  ex.Message;
            }

            //---
            return Reval;
        }




        // -------------------------------------------------------------------------------
        // Public Method(s) -- Query
        // -------------------------------------------------------------------------------
        public IDataProviderPlugIn GetNewDataProviderPlugIn() {
            IDataProviderPlugIn   Reval;

            Reval  =  null;
            // Always non-null after construction, since New_In rejects a null plug-in.
            if(p_DataProviderPlugIn != null) {
                try {
                    // Any exception from the plug-in becomes a null result.
                    Reval  =  p_DataProviderPlugIn.GetNewInstance();
                }
                catch {
                    Reval  =  null;
                }
            }

            return Reval;
        }



        public bool GetDataTable(string QueryString_1, out DataTable dTbl_Retu, out string eStr_Retu) {
            // A null timeout makes SetCommandTimeOut fall back to p_DefaultCommandTimeOut.
            return (GetDataTable_In(QueryString_1, null, out dTbl_Retu, out eStr_Retu));
        }
        public bool GetDataTable(string QueryString_1, int CommandTimeOut_1, out DataTable dTbl_Retu, out string eStr_Retu) {
            // A negative timeout is replaced by the default here; for example -5 becomes 30 with
            // the initial default. Zero and positive values pass through unchanged.
            if(CommandTimeOut_1 < 0) {
                CommandTimeOut_1  =  p_DefaultCommandTimeOut;
            }
            return (GetDataTable_In(QueryString_1, CommandTimeOut_1, out dTbl_Retu, out eStr_Retu));            
        }
        /// <summary>
        /// Shared body of both GetDataTable overloads. It builds a select command on the open
        /// connection, enlists it in the current transaction, fills a new table through a plug-in
        /// adapter and tags the table with its query text.
        /// </summary>
        private bool GetDataTable_In(string QueryString_1, int? CommandTimeOut_1, out DataTable dTbl_Retu, out string eStr_Retu) {
            bool                Reval;
            DbCommand           cmd;
            DbDataAdapter       daAdapter;

            Reval        =  false;
            cmd          =  null;
            daAdapter    =  null;
            dTbl_Retu      =  null;
            eStr_Retu    =  "";
            //--
            try {
                //--
                if(!p_IsCnnOpen) {
                    eStr_Retu      =  "Connection Is Not Opened.";
                    Reval          =  false;
                    goto Tag_Exit;
                }
                //--
                daAdapter        =  p_DataProviderPlugIn.GetDataAdapterObject();
                if(daAdapter == null) {
                    eStr_Retu      =  "Data Provider Returns Null DataAdapter Object.";
                    Reval          =  false;
                    goto Tag_Exit;
                }

                //--
                daAdapter.SelectCommand      =  p_DbCnn.CreateCommand();
                cmd                          =  daAdapter.SelectCommand;
                cmd.CommandText              =  QueryString_1;
                SetCommandTimeOut(cmd, CommandTimeOut_1);
                //--
                if((p_DbTrans != null) && (p_IsTransStarted)) {
                    cmd.Transaction          =  p_DbTrans;
                }

                //--
                dTbl_Retu = new DataTable();

                // The connection is already open, and Fill leaves it open afterwards.
                daAdapter.Fill(dTbl_Retu);
                // Recording the query lets WriteToDatabase rebuild the select command from this
                // table later.
                dTbl_Retu.ExtendedProperties[TableQueryString]    =  QueryString_1;
                //--
                Reval      =  true;
                goto Tag_Exit;
            }
            catch(Exception ex) {
                Reval      =  false;
                eStr_Retu  =  ex.Message;
                goto Tag_Exit;
            }
            finally {
                // Disposing the command and adapter does not affect the returned table, which
                // holds its own rows.
                DisposeIt(cmd);
                DisposeIt(daAdapter);
            }

            Tag_Exit:
            //--
            return Reval;
        }



        public bool ExecuteQuery(string QueryString_1, out string eStr_Retu) {
            eStr_Retu  =  "";
            return(ExecuteQuery_In(QueryString_1, null, out eStr_Retu));
        }
        public bool ExecuteQuery(string QueryString_1, int CommandTimeOut_1, out string eStr_Retu) {
            eStr_Retu  =  "";
            // Unlike GetDataTable, this overload passes a negative timeout on unchanged, and
            // SetCommandTimeOut then maps it to the default.
            return (ExecuteQuery_In(QueryString_1, CommandTimeOut_1, out eStr_Retu));
        }
        /// <summary>
        /// Runs a non-query statement on the open connection, inside the current transaction if one
        /// is started; the affected-row count is discarded.
        /// </summary>
        private bool ExecuteQuery_In(string QueryString_1, int? CommandTimeOut_1, out string eStr_Retu) {
            bool          Reval;
            DbCommand     cmd;

            Reval        =  false;
            eStr_Retu    =  "";
            cmd          =  null;
            //--
            try {
                //--
                if(!p_IsCnnOpen) {
                    eStr_Retu      =  "Connection Is Not Opened";
                    Reval          =  false;
                    goto Tag_Exit;
                }

                //----
                cmd               =  p_DbCnn.CreateCommand();
                cmd.CommandText   =  QueryString_1;
                SetCommandTimeOut(cmd, CommandTimeOut_1);
                //--
                if((p_DbTrans != null) && (p_IsTransStarted)) {
                    cmd.Transaction    =  p_DbTrans;
                }

                //---
                cmd.ExecuteNonQuery();

                Reval              =  true;
                goto Tag_Exit;
            }
            catch(Exception ex) {
                Reval      =  false;
                eStr_Retu  =  ex.Message;
                goto Tag_Exit;
            }
            finally {
                DisposeIt(cmd);
            }

            Tag_Exit:
            //--
            return Reval;
        }

        
        
        // -------------------------------------------------------------------------------
        // Public Method(s) -- Transaction
        // -------------------------------------------------------------------------------
        public bool BeginTrans(out string eStr_Retu) {
            eStr_Retu = "";
            return(BeginTrans_In(IsolationLevel.Unspecified, out eStr_Retu));
        }
        public bool BeginTrans(IsolationLevel IsolationLevel_1, out string eStr_Retu) {
            eStr_Retu = "";
            // Values outside the enum, such as (IsolationLevel)12345, fall back to Unspecified and
            // so use the provider's default level.
            if(!Enum.IsDefined(typeof(IsolationLevel), IsolationLevel_1)) {
                IsolationLevel_1  =  IsolationLevel.Unspecified;
            }
            return (BeginTrans_In(IsolationLevel_1, out eStr_Retu));
        }
        /// <summary>
        /// Allows only one transaction at a time. With no connection held, the call on p_DbCnn
        /// throws and is reported as false.
        /// </summary>
        private bool BeginTrans_In(IsolationLevel IsolationLevel_1, out string eStr_Retu) {
            eStr_Retu = "";
            //--
            if(p_IsTransStarted) {
                eStr_Retu = "Transaction Is Already Started.";
                return false;
            }

            try {
                // Unspecified uses the parameterless overload instead of passing Unspecified
                // through to the provider.
                if(IsolationLevel_1 == IsolationLevel.Unspecified) {
                    p_DbTrans        =  p_DbCnn.BeginTransaction();
                }
                else {
                   p_DbTrans        =  p_DbCnn.BeginTransaction(IsolationLevel_1);
                }
                p_IsTransStarted =  true;
                return true;
            }
            catch(Exception ex) {
                eStr_Retu = ex.Message + " Error Occurred In BeginTrans().";
                return false;
            }
        }



        /// <summary>
        /// Takes the error string by ref, so callers must assign their variable before the call,
        /// unlike the out parameters elsewhere.
        /// </summary>
        public bool CommitTrans(ref string eStr_Retu) {
            eStr_Retu = "";
            try {
                if(!p_IsTransStarted) {
                    eStr_Retu = "Transaction Is Not Started.";
                    return false;
                }

                // The flag and transaction are cleared only after Commit returns; if Commit
                // throws, InTransaction stays true and p_DbTrans is kept.
                p_DbTrans.Commit();
                p_IsTransStarted   =  false;
                p_DbTrans          =  null;
                return true;
            }
            catch(Exception ex) {
                eStr_Retu = ex.Message + " Error Occurred In CommitTrans().";
                return false;
            }
        }



        public bool RollbackTrans(out string eStr_Retu) {
            eStr_Retu = "";
            try {
                //--
                if(!p_IsTransStarted) {
                    eStr_Retu = "Transaction Is Not Started.";
                    return false;
                }

                //---
                p_DbTrans.Rollback();
                p_IsTransStarted   =  false;
                p_DbTrans          =  null;
                return true;
            }
            catch(Exception ex) {
                eStr_Retu = ex.Message + " Error Occurred In RollbackTrans().";
                return false;
            }
        }
        

        
        // -------------------------------------------------------------------------------
        // Public Method(s) -- Command
        // -------------------------------------------------------------------------------
        public DbCommand GetCommandObject() {
            // Returns the plug-in's command object unbound; ExecuteCommandObject attaches the
            // connection and transaction when it runs it.
            return p_DataProviderPlugIn.GetCommandObject();
        }



        public bool ExecuteCommandObject(DbCommand cmd_1, out string eStr_Retu) {
            eStr_Retu = "";
            try {
                if(cmd_1 == null) {
                    eStr_Retu  =  "Command Object Is Null";
                    return false;
                }

                // Binds the held connection and the current transaction. When no transaction is
                // started, p_DbTrans is null and the command runs outside any transaction.
                cmd_1.Connection   =  p_DbCnn;
                cmd_1.Transaction  =  p_DbTrans;
                cmd_1.ExecuteNonQuery();
                return true;
            }
            catch(Exception ex) {
                eStr_Retu = ex.Message + " Error Occurred In ExecuteCommandObject().";
                return false;
            }
            finally {
                // The command is detached again afterwards, each property reset in its own try so
                // one failure does not stop the other. The caller keeps the command, and nothing
                // is disposed.
                if(cmd_1 != null) {
                    try { cmd_1.Transaction = null; }
                    catch { }

                    try {cmd_1.Connection = null; }
                    catch {}
                }
            }
        }
        

        
        // -------------------------------------------------------------------------------
        // Public Method(s) -- Other
        // -------------------------------------------------------------------------------
        public DbConnection GetConnectionObject() {
            try {
                // Returns what the plug-in supplies, not the connection held in p_DbCnn, or null
                // if the plug-in throws.
                return p_DataProviderPlugIn.GetConnectionObject();
            }
            catch {
                return null;
            }
        }

        
        
        /// <summary>
        /// Saves a table's changes through a command builder. It rebuilds the select from the query
        /// stored by GetDataTable, generates only the statement kinds the row states need, then
        /// lets the adapter apply them.
        /// </summary>
        public bool WriteToDatabase(DataTable dTbl_1, out string eStr_Retu) {
            DbDataAdapter        da;
            DbCommandBuilder     cb;

            //---
            eStr_Retu     =  "";
            da            =  null;
            cb            =  null;
            //--
            try {                
                //---
                da  =  p_DataProviderPlugIn.GetDataAdapterObject();
                if(da == null) {
                    eStr_Retu  =  "Data Provider Plugin Returns Null Data Adapter Object.";
                    return false;
                }

                //--
                cb  =  p_DataProviderPlugIn.GetCommandBuilderObject();
                if(cb == null) {
                    eStr_Retu  =  "Data Provider Plugin Return Null Data Provider Object.";
                    return false;
                }



                //---
                da.SelectCommand               =  p_DbCnn.CreateCommand();
                // A table not produced by GetDataTable has no stored query, so CommandText is null
                // and any generated command fails with false returned; a table with no pending
                // changes still returns true.
                da.SelectCommand.CommandText   =  dTbl_1.ExtendedProperties[TableQueryString] as string;
                SetCommandTimeOut(da.SelectCommand, p_DefaultCommandTimeOut);
                //---
                if((p_DbTrans != null) && (p_IsTransStarted)) {
                   da.SelectCommand.Transaction   =  p_DbTrans;
                }
                // OverwriteChanges makes the generated UPDATE and DELETE match rows by primary key
                // only, not by comparing all original values, so the select must return the key
                // columns.
                cb.ConflictOption        =  ConflictOption.OverwriteChanges;
                cb.DataAdapter           =  da;
                // RefreshSchema clears any commands the builder cached, so they are generated from
                // this adapter's select.
                cb.RefreshSchema();



                //---
                DataView  dView;

                dView            =  dTbl_1.DefaultView;
                // Each filter counts one kind of pending change. For example, a table with only
                // new rows gets just an insert command, so update and delete commands, which need
                // key information, are never generated for it.
                dView.RowStateFilter =  DataViewRowState.Added;
                if(dView.Count > 0) {
                    da.InsertCommand     =  cb.GetInsertCommand();
                    SetCommandTimeOut(da.InsertCommand, p_DefaultCommandTimeOut);
                }
                dView.RowStateFilter =  DataViewRowState.ModifiedOriginal;
                if(dView.Count > 0) {
                    da.UpdateCommand     =  cb.GetUpdateCommand();
                    SetCommandTimeOut(da.UpdateCommand, p_DefaultCommandTimeOut);
                }
                dView.RowStateFilter =  DataViewRowState.Deleted;
                if(dView.Count > 0) {
                    da.DeleteCommand     =  cb.GetDeleteCommand();
                    SetCommandTimeOut(da.DeleteCommand, p_DefaultCommandTimeOut);
                }
                // Restores CurrentRows, the DataView default, before updating; any filter the
                // caller had set on DefaultView is replaced.
                dView.RowStateFilter =  DataViewRowState.CurrentRows;

                //---
                da.Update(dTbl_1);
                return true;
            }
            catch(Exception ex) {
                eStr_Retu = ex.Message + " Error Occurred In WriteToDatabase().";
                return false;
            }
            finally {
                DisposeIt(cb);
                DisposeIt(da);
            }
        }



        /// <summary>
        /// Saves changes row by row with commands the plug-in builds from each row, the table name
        /// and the key field. Row states are never accepted here, so the table still shows its
        /// changes after success.
        /// </summary>
        public bool WriteToDatabase(DataTable dTbl_1, string TableName_1, string Primary_Key_FieldName_1, out string eStr_Retu) {
            eStr_Retu = "";

            try {                
                DbCommand      cmd_Retu   =  null;

                foreach(DataRow dRow in dTbl_1.Rows) {
                    cmd_Retu  =  null;

                    if(dRow.RowState == DataRowState.Deleted) {
                        // Deleted rows without an original version are skipped.
                        if(!dRow.HasVersion(DataRowVersion.Original)) {
                           continue;
                        }

                        // The plug-in's message is kept and this text is appended to it.
                        if(!p_DataProviderPlugIn.GetDeleteCommand(dRow, TableName_1, Primary_Key_FieldName_1, out cmd_Retu, out eStr_Retu)) {
                            eStr_Retu  =  eStr_Retu + "Error Occurred Whie Trying To Get Delete Command.";
                            return false;
                        }
                    }
                    else if(dRow.RowState == DataRowState.Modified) {
                        if(!p_DataProviderPlugIn.GetUpdateCommand(dRow, TableName_1, Primary_Key_FieldName_1, out cmd_Retu, out eStr_Retu)) {
                            eStr_Retu  =  eStr_Retu + "Error Occurred While Trying To Get Update Command.";
                            return false;
                        }
                    }
                    else if(dRow.RowState == DataRowState.Added) {
                        if(!p_DataProviderPlugIn.GetInsertCommand(dRow, TableName_1, out cmd_Retu, out eStr_Retu)) {
                            eStr_Retu  =  eStr_Retu + "Error Occurred While Trying To Get Insert Command.";
                            return false;
                        }
                    }

                    // Unchanged rows leave cmd_Retu null, and nothing is sent for them.
                    if(cmd_Retu != null) {
                       cmd_Retu.Connection  =  p_DbCnn;
                       // Null means the default timeout.
                       SetCommandTimeOut(cmd_Retu, null);

                       if(p_IsTransStarted) {
                            cmd_Retu.Transaction  =  p_DbTrans;
                       }

                       // Each command runs as soon as it is built. If one throws, rows already
                       // sent stay written unless the surrounding transaction is rolled back, and
                       // the method returns false.
                       cmd_Retu.ExecuteNonQuery();
                       DisposeIt(cmd_Retu);
                    }
                }

                return true;
            }
            catch(Exception ex) {
                eStr_Retu = ex.Message + " Error Occurred In WriteToDatabase()(CMD).";
                return false;
            }
        }

        
        
        /// <summary>
        /// Applies a timeout only when the plug-in reports support for it. Null or negative values
        /// take p_DefaultCommandTimeOut, so null becomes 30 with the initial default, while 0 is
        /// passed on. A null command and any exception are ignored.
        /// </summary>
        private void SetCommandTimeOut(DbCommand cmd_1, int? CommandTimeOut_1) {
            try {
                if(cmd_1 == null) {
                    return;
                }

                if(!CommandTimeOut_1.HasValue  ||  (CommandTimeOut_1 < 0)) {
                    CommandTimeOut_1   =  p_DefaultCommandTimeOut;
                }

                if(p_DataProviderPlugIn.IsSupport(SupportQueryFor.CommandTimeOut)) {
                    cmd_1.CommandTimeout  =  CommandTimeOut_1.Value;
                }
            }
            catch {
            }
        }

        
        /// <summary>
        /// Disposes anything IDisposable and silently ignores nulls, other objects and exceptions
        /// from Dispose.
        /// </summary>
        private void DisposeIt(object Obj_1) {
            try {
                if(Obj_1 == null) {
                    return;
                }

                if(Obj_1 is IDisposable Disposable) {
                    Disposable.Dispose();
                }
            }
            catch {
            }
        }



        /// <summary>
        /// Reads connection metadata with the most specific GetSchema overload the arguments allow.
        /// A null or blank name returns the list of collections, and no restrictions returns the
        /// whole named collection. Otherwise the collection is filtered by the restriction array.
        /// </summary>
        public bool GetSchema(string SchemaName_1, string[] RestrictionArr_1, out DataTable dTblSchemaInfo_Retu, out string eStr_Retu) {
            dTblSchemaInfo_Retu     =  null;
            eStr_Retu     =  "";

            try {
                if(SchemaName_1 == null) {
                    SchemaName_1  =  "";
                }
                // Trim makes a name of only spaces count as blank; a non-blank name is passed on
                // untrimmed.
                if(SchemaName_1.Trim() == "") {
                    dTblSchemaInfo_Retu  =  p_DbCnn.GetSchema();
                    goto Tag_Goon;
                }


                if((RestrictionArr_1 == null) || (RestrictionArr_1.Length == 0)) {
                    dTblSchemaInfo_Retu  =  p_DbCnn.GetSchema(SchemaName_1);
                    goto Tag_Goon;
                }

                // With no connection held, p_DbCnn is null, so the call throws and the method
                // returns false.
                dTblSchemaInfo_Retu  =  p_DbCnn.GetSchema(SchemaName_1, RestrictionArr_1);

                //---
                Tag_Goon:
                return true;
            }
            catch(Exception ex) {
                eStr_Retu = ex.Message;
                return false;
            }
        }
        


    }
}
