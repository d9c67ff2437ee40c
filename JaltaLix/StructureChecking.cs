/*
 * Brings a database table in line with a TableDefinition. CheckStructure validates its inputs,
 * then either creates the missing table or adds any defined columns the table lacks. Existing
 * columns are never dropped or retyped, and column types are not compared. The public methods
 * other than TableExist report failure through a false result and a message instead of throwing.
 * Identifiers are double-quoted by QuoteIdentifier, and each statement runs on its own command
 * that is disposed afterwards.
 */
using System;
using System.Data;
using System.Data.Common;

namespace JaltaLix
{
    public class StructureChecking
    {
        public static bool CheckStructure(TableDefinition tableDef_1, DbConnection Cnn_1, out string eStr_Retu)
        {
            eStr_Retu = "";
            try
            {
                if (tableDef_1 == null)
                {
                    eStr_Retu = "Table Definition Is Null.";
                    return false;
                }

                if (String.IsNullOrWhiteSpace(tableDef_1.Name))
                {
                    eStr_Retu = "Table Name Is Invalid.";
                    return false;
                }

                if (tableDef_1.Fields == null || tableDef_1.Fields.Count() <= 0)
                {
                    eStr_Retu = "Table Structure Is Empty.";
                    return false;
                }

                // The connection must already be open, since GetSchema and the commands run on it
                // directly; nothing here opens or closes it.
                if (Cnn_1 == null || Cnn_1.State != ConnectionState.Open)
                {
                    eStr_Retu = "Database Connection Is Null Or Closed.";
                    return false;
                }

                // A failed schema lookup also reads as absent here, which leads to a CREATE TABLE
                // attempt.
                if (!TableExist(tableDef_1.Name, Cnn_1))
                {
                    return CreateTable(tableDef_1, Cnn_1, out eStr_Retu);
                }

                return CompareStructure(tableDef_1, Cnn_1, out eStr_Retu);
            }
            catch (Exception eX)
            {
                eStr_Retu = eX.Message + "\nError Occurred In StructureChecking.CheckStructure().";
                return false;
            }
        }

        public static bool TableExist(string TableName_1, DbConnection Cnn_1)
        {
            try
            {
                if (String.IsNullOrWhiteSpace(TableName_1))
                {
                    return false;
                }

                DataTable dtTables = Cnn_1.GetSchema("TABLES");

                foreach (DataRow dr in dtTables.Rows)
                {
                    // Names match case-insensitively. The TABLE_TYPE test keeps entries of any
                    // other type from counting as the table.
                    if (dr["TABLE_NAME"] != DBNull.Value && dr["TABLE_NAME"].ToString().ToUpper() == TableName_1.ToUpper() &&
                        dr["TABLE_TYPE"] != DBNull.Value && dr["TABLE_TYPE"].ToString().ToUpper() == "TABLE")
                    {
                        return true;
                    }
                }

                return false;
            }
            catch (Exception)
            {
                // Any error during the lookup, including one from GetSchema, is reported as the
                // table not existing.
                return false;
            }
        }

        public static bool CreateTable(TableDefinition tableDef_1, DbConnection Cnn_1, out string eStr_Retu)
        {
            eStr_Retu = "";

            string cmdText = "";
            DbCommand cmd = null;

            try
            {
                Fields fields = tableDef_1.Fields;
                Field f;

                for (int i = 1; i <= fields.Count(); i++)
                {
                    f = fields.getField(i);

                    // The empty-string test puts a comma before every column but the first, giving
                    // for example "ID" INT PRIMARY KEY,"NAME" VARCHAR (50).
                    cmdText += (String.IsNullOrWhiteSpace(cmdText) ? "" : ",") + QuoteIdentifier(f.Name) + " " + f.getDataBaseTypeDefinition();
                }

                // When HasRowId is false, the statement gains a trailing WITHOUT ROWID clause, as
                // in CREATE TABLE "ITEMS" (...) WITHOUT ROWID.
                cmdText = "CREATE TABLE " + QuoteIdentifier(tableDef_1.Name) + " (" + cmdText + ")" + (tableDef_1.HasRowId ? "" : " WITHOUT ROWID");

                cmd = Cnn_1.CreateCommand();
                cmd.CommandText = cmdText;

                cmd.ExecuteNonQuery();

                return true;
            }
            catch (Exception eX)
            {
                eStr_Retu = eX.Message + "\nError Occurred In StructureChecking.CreateTable().";
                return false;
            }
            finally
            {
                if (cmd != null)
                {
                    // Dispose errors are swallowed so they cannot replace the result already
                    // decided in try or catch.
                    try { cmd.Dispose(); } catch { }
                }

            }
        }

        public static bool CompareStructure(TableDefinition tableDef_1, DbConnection Cnn_1, out string eStr_Retu)
        {
            eStr_Retu = "";

            try
            {
                // The restriction array filters on its third entry, the table name, and leaves the
                // first two open.
                DataTable dtColumns = Cnn_1.GetSchema("COLUMNS", new[] { null, null, tableDef_1.Name });

                Fields fields = tableDef_1.Fields;
                Field fld;

                for (int i = 1; i <= fields.Count(); i++)
                {
                    fld = fields.getField(i);

                    string fldName = fld.Name.ToUpper();

                    bool found = false;

                    foreach (DataRow dr in dtColumns.Rows)
                    {
                        // Only names are matched, ignoring case; a column with the right name but
                        // another type counts as present.
                        if (dr["COLUMN_NAME"] != DBNull.Value && dr["COLUMN_NAME"].ToString().ToUpper() == fldName)
                        {
                            found = true;
                            break;
                        }
                    }

                    if (!found)
                    {
                        // Stops at the first failed addition; columns added earlier in this loop
                        // stay in the table.
                        if (!AddColumn(tableDef_1.Name, fld, Cnn_1, out eStr_Retu))
                        {
                            eStr_Retu = eStr_Retu + (String.IsNullOrWhiteSpace(eStr_Retu) ? "" : "\n") + "Error Occurred While Trying To Add Field [" + fld.Name + "]";
                            return false;
                        }
                    }
                }

                return true;
            }
            catch (Exception eX)
            {
                eStr_Retu = eX.Message + "\nError Occurred In StructureChecking.CompareStructure().";
                return false;
            }
        }

        public static bool AddColumn(string TableName_1, Field field_1, DbConnection Cnn_1, out string eStr_Retu)
        {
            eStr_Retu = "";

            string cmdText;
            DbCommand cmd = null;

            try
            {
                // Builds, for example, ALTER TABLE "ITEMS" ADD COLUMN "PRICE" NUMERIC (10,2); any
                // PRIMARY KEY or NOT NULL parts of the field are appended too.
                cmdText = "ALTER TABLE " + QuoteIdentifier(TableName_1) + " ADD COLUMN " + QuoteIdentifier(field_1.Name) + " " + field_1.getDataBaseTypeDefinition();

                cmd = Cnn_1.CreateCommand();
                cmd.CommandText = cmdText;

                cmd.ExecuteNonQuery();

                return true;
            }
            catch (Exception eX)
            {
                eStr_Retu = eX.Message + "\nError Occurred In StructureChecking.AddColumn().";
                return false;
            }
            finally
            {
                if (cmd != null)
                {
                    try { cmd.Dispose(); } catch { }
                }
            }
        }

        private static string QuoteIdentifier(string Name_1)
        {
            // Wraps the name in double quotes and doubles any embedded quote, so a"b becomes
            // "a""b"; null becomes "".
            return "\"" + (Name_1 ?? "").Replace("\"", "\"\"") + "\"";
        }
    }
}
