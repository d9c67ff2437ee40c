using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SQLite;
using System.Linq;
using SelnoFen;

namespace SynoRo
{
    // The SelnoFen data provider for the app's SQLite database (System.Data.SQLite).
    public class SQLiteDataProviderPlugIn : IDataProviderPlugIn
    {
        public DbConnection GetConnectionObject()
        {
            return new SQLiteConnection();
        }

        public DbCommand GetCommandObject()
        {
            return new SQLiteCommand();
        }

        public DbCommandBuilder GetCommandBuilderObject()
        {
            return new SQLiteCommandBuilder();
        }

        public DbDataAdapter GetDataAdapterObject()
        {
            return new SQLiteDataAdapter();
        }

        public string GetProviderName()
        {
            return "System.Data.SQLite";
        }

        /// <summary>
        /// Each call returns a new instance, so no state is shared between callers.
        /// </summary>
        public IDataProviderPlugIn GetNewInstance()
        {
            return new SQLiteDataProviderPlugIn();
        }

        public bool IsSupport(SupportQueryFor SupportQueryFor_1)
        {
            // CommandTimeOut is the only query feature reported as supported. Every other value
            // returns false.
            return SupportQueryFor_1 == SupportQueryFor.CommandTimeOut;
        }

        public bool GetInsertCommand(DataRow dRow_1, string TableName_1, out DbCommand cmd_Retu, out string eStr_Retu)
        {
            cmd_Retu = null;
            eStr_Retu = "";
            try
            {
                SQLiteCommand cmd = new SQLiteCommand();
                List<string> cols = new List<string>();
                foreach (DataColumn col in dRow_1.Table.Columns)
                {
                    cols.Add(col.ColumnName);
                    // cols.Count is read after the Add, so numbering starts at @p1 and stays in
                    // step with the VALUES list.
                    cmd.Parameters.AddWithValue("@p" + cols.Count, dRow_1[col, DataRowVersion.Current]);
                }
                cmd.CommandText = "INSERT INTO " + TableName_1 + " (" + string.Join(", ", cols) + ") VALUES ("
                                + string.Join(", ", cols.Select((c, i) => "@p" + (i + 1))) + ")";
                cmd_Retu = cmd;
                return true;
            }
            catch (Exception ex)
            {
                eStr_Retu = ex.Message + " Error Occurred In SQLiteDataProviderPlugIn.GetInsertCommand().";
                return false;
            }
        }

        /// <summary>
        /// Every column is written, the key included. The WHERE clause uses the key's original
        /// value, so a row whose key was edited still finds its stored record.
        /// </summary>
        public bool GetUpdateCommand(DataRow dRow_1, string TableName_1, string Primary_Key_FieldName_1, out DbCommand cmd_Retu, out string eStr_Retu)
        {
            cmd_Retu = null;
            eStr_Retu = "";
            try
            {
                SQLiteCommand cmd = new SQLiteCommand();
                List<string> sets = new List<string>();
                foreach (DataColumn col in dRow_1.Table.Columns)
                {
                    // sets.Count + 1 is read before the Add and sets.Count after it, so both name
                    // the same parameter number.
                    sets.Add(col.ColumnName + " = @p" + (sets.Count + 1));
                    cmd.Parameters.AddWithValue("@p" + sets.Count, dRow_1[col, DataRowVersion.Current]);
                }
                // Rows in the Added state have no original version. Reading one throws, and this
                // method then returns false.
                cmd.Parameters.AddWithValue("@pk", dRow_1[Primary_Key_FieldName_1, DataRowVersion.Original]);
                cmd.CommandText = "UPDATE " + TableName_1 + " SET " + string.Join(", ", sets) + " WHERE " + Primary_Key_FieldName_1 + " = @pk";
                cmd_Retu = cmd;
                return true;
            }
            catch (Exception ex)
            {
                eStr_Retu = ex.Message + " Error Occurred In SQLiteDataProviderPlugIn.GetUpdateCommand().";
                return false;
            }
        }

        public bool GetDeleteCommand(DataRow dRow_1, string TableName_1, string Primary_Key_FieldName_1, out DbCommand cmd_Retu, out string eStr_Retu)
        {
            cmd_Retu = null;
            eStr_Retu = "";
            try
            {
                SQLiteCommand cmd = new SQLiteCommand();
                // Deleted rows keep only their original version, so the key must be read from
                // Original here.
                cmd.Parameters.AddWithValue("@pk", dRow_1[Primary_Key_FieldName_1, DataRowVersion.Original]);
                cmd.CommandText = "DELETE FROM " + TableName_1 + " WHERE " + Primary_Key_FieldName_1 + " = @pk";
                cmd_Retu = cmd;
                return true;
            }
            catch (Exception ex)
            {
                eStr_Retu = ex.Message + " Error Occurred In SQLiteDataProviderPlugIn.GetDeleteCommand().";
                return false;
            }
        }
    }
}
