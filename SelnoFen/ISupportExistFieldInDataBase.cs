namespace SelnoFen {
    // to check if this field exist in table
    public interface ISupportExistFieldInDataBase {
        // eStr_Retu : if any exception occurred while checking the field,
        //             this argument will store the exception message.
        //--
        bool ExistFieldInDatabase(string CnnStr_1, string TableName_1, string FieldName_1, out bool FieldExist_Retu, out string eStr_Retu);
    }

}
