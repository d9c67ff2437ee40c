namespace SelnoFen {
    // to check if this table exist in database
    public interface ISupportExistTableInDataBase {
        // eStr_Retu : if any exception occurred while checking the table,
        //             this argument will store the exception message.
        //--
        bool ExistTableInDatabase(string CnnStr_1, string TableName_1, out bool TableExist_Retu, out string eStr_Retu);
    }

}
