namespace SelnoFen {
    // to draw this table if exist in database
    public interface ISupportExistTableInDataBase {
        // eStr_Retu : if any exception occurred while checking the table,
        //             this argument will store the exception message.
        //--
        bool ExistTableInDatabase(string CnnStr_1, string TableName_1, out bool BooleanExistTable_Retu, out string eStr_Retu);
    }

}
