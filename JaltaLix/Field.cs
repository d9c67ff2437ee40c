/*
 * Describes one table column and renders it as column-definition text. Each property normalizes
 * its value as it is set: the name is trimmed and uppercased, and sizes are stored as absolute
 * values. getDataBaseTypeDefinition joins a type keyword with an optional size, PRIMARY KEY and
 * NOT NULL, using three private helpers.
 */
using System;

namespace JaltaLix
{
    public class Field
    {
        /// <summary>
        /// Starts at the enum's default 0, which matches no member until a type is assigned.
        /// </summary>
        private DataTypeEnum p_Type;
        private int p_Width_Precision = 0;
        private int p_Scale = 0;
        private bool p_PrimaryKey = false;

        private string p_Name = "";
        private bool p_Nullable = true;

        public Field()
        { }

        public Field(string Name_1, DataTypeEnum Type_1, int Width_Precision_1 = 0, int Scale_1 = 0, bool PrimaryKey_1 = false, bool Nullable_1 = true)
        {
            // Checked here because the Name setter silently ignores blank values, which would
            // leave the field with an empty name.
            if (String.IsNullOrWhiteSpace(Name_1))
            {
                throw new Exception("Field Name Is Invalid.");
            }

            Name = Name_1;
            Type = Type_1;
            Width_Precision = Width_Precision_1;
            Scale = Scale_1;
            PrimaryKey = PrimaryKey_1;
            Nullable = Nullable_1;
        }

        public string Name
        {
            get { return p_Name; }
            set
            {
                // Blank or null input is ignored and the previous name is kept; otherwise " id "
                // is stored as "ID". Fields relies on this when it compares names exactly.
                if (String.IsNullOrWhiteSpace(value))
                {
                    return;
                }
                p_Name = value.Trim().ToUpper();
            }
        }

        public DataTypeEnum Type
        {
            get { return p_Type; }
            set
            {
                p_Type = value;
            }
        }

        public int Width_Precision
        {
            get { return p_Width_Precision; }
            set
            {
                // A negative value is stored as its absolute value, so -50 becomes 50; 0 means no
                // size is written.
                p_Width_Precision = Math.Abs(value);
            }
        }

        public int Scale
        {
            get { return p_Scale; }
            set
            {
                // Follows the same absolute-value rule as Width_Precision; only Numeric ever
                // renders it.
                p_Scale = Math.Abs(value);
            }
        }

        public bool Nullable
        {
            get { return p_Nullable; }
            set
            {
                p_Nullable = value;
            }
        }

        public bool PrimaryKey
        {
            get { return p_PrimaryKey; }
            set
            {
                p_PrimaryKey = value;
            }
        }

        /// <summary>
        /// Numeric with width 10, scale 2 and Nullable false returns "NUMERIC (10,2) NOT NULL". The
        /// column name is not included; callers prepend it.
        /// </summary>
        public string getDataBaseTypeDefinition()
        {
            string retu_Str = getDataBaseTypeName(p_Type);

            // A size is written only for Varchar and Numeric with a positive width, so a Varchar
            // of width 0 renders as plain VARCHAR.
            if (CanHave_Width_Or_Precision(p_Type) && p_Width_Precision > 0)
            {
                retu_Str += " (" + p_Width_Precision.ToString();

                // Scale needs a width because it sits inside the width's parentheses; Numeric with
                // width 10 and scale 0 gives NUMERIC (10).
                if (CanHave_Scale(p_Type) && p_Scale > 0)
                {
                    retu_Str = retu_Str + "," + p_Scale.ToString();
                }

                retu_Str += ")";
            }

            if (p_PrimaryKey)
            {
                retu_Str += " PRIMARY KEY";
            }

            if (!p_Nullable)
            {
                retu_Str += " NOT NULL";
            }

            return retu_Str;
        }

        /// <summary>
        /// DateTime_Date and Date both give DATE, and Text and Memo both give TEXT. A value
        /// matching no branch, such as an unset type, returns an empty string.
        /// </summary>
        private static string getDataBaseTypeName(DataTypeEnum Type_1)
        {
            string retu_Str = "";

            if (Type_1 == DataTypeEnum.Blob_Binary)
            {
                retu_Str = "BLOB";
            }
            else if (Type_1 == DataTypeEnum.Boolean)
            {
                retu_Str = "BOOLEAN";
            }
            else if (Type_1 == DataTypeEnum.DateTime_Date)
            {
                retu_Str = "DATE";
            }
            else if (Type_1 == DataTypeEnum.Double)
            {
                retu_Str = "DOUBLE";
            }
            else if (Type_1 == DataTypeEnum.Int16_SmallInt)
            {
                retu_Str = "SMALLINT";
            }
            else if (Type_1 == DataTypeEnum.Int32_Int)
            {
                retu_Str = "INT";
            }
            else if (Type_1 == DataTypeEnum.Int64_BigInt)
            {
                retu_Str = "BIGINT";
            }
            else if (Type_1 == DataTypeEnum.Numeric)
            {
                retu_Str = "NUMERIC";
            }
            else if (Type_1 == DataTypeEnum.Single)
            {
                retu_Str = "SINGLE";
            }
            else if (Type_1 == DataTypeEnum.Text)
            {
                retu_Str = "TEXT";
            }
            else if (Type_1 == DataTypeEnum.TinyInt_Byte)
            {
                retu_Str = "BYTE";
            }
            else if (Type_1 == DataTypeEnum.Varchar)
            {
                retu_Str = "VARCHAR";
            }
            else if (Type_1 == DataTypeEnum.Integer)
            {
                retu_Str = "INTEGER";
            }
            else if (Type_1 == DataTypeEnum.Date)
            {
                retu_Str = "DATE";
            }
            else if (Type_1 == DataTypeEnum.Real)
            {
                retu_Str = "REAL";
            }
            else if (Type_1 == DataTypeEnum.Memo)
            {
                retu_Str = "TEXT";
            }

            return retu_Str;
        }

        /// <summary>
        /// A width set on any type other than these two is kept in the field but never rendered.
        /// </summary>
        private static bool CanHave_Width_Or_Precision(DataTypeEnum Type_1)
        {
            bool retu_Bool = false;

            if (Type_1 == DataTypeEnum.Varchar || Type_1 == DataTypeEnum.Numeric)
            {
                retu_Bool = true;
            }

            return retu_Bool;
        }

        private static bool CanHave_Scale(DataTypeEnum Type_1)
        {
            bool retu_Bool = false;

            if (Type_1 == DataTypeEnum.Numeric)
            {
                retu_Bool = true;
            }

            return retu_Bool;
        }
    }
}
