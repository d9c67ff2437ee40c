/*
 * Lists the column types a field can declare; Field maps some pairs, such as Text and Memo, to the
 * same type keyword.
 */
using System;

namespace JaltaLix
{
    public enum DataTypeEnum
    {
        Boolean = 1,
        TinyInt_Byte = 2,
        Blob_Binary = 3,
        DateTime_Date = 4,
        Numeric = 5,
        Double = 6,
        Int16_SmallInt = 7,
        Int32_Int = 8,
        Int64_BigInt = 9,
        Single = 10,
        Varchar = 11,
        Text = 12,
        Integer = 13,
        Date = 14,
        Real = 15,
        Memo = 16
    }
}
