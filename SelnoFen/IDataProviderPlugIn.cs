/*
 * Defines the plug-in DataAccess depends on. It supplies factory methods for connection, command,
 * command builder and adapter objects, and per-row insert, update and delete command builders for
 * the keyed WriteToDatabase overload. It also gives a provider name, a way to get another plug-in
 * instance, and a capability check that SetCommandTimeOut consults before setting a timeout.
 */
namespace SelnoFen {
    //---
    using System.Data.Common;


    // determine if the DBMS system can meet the requirements of Query time out
    public enum SupportQueryFor {
        CommandTimeOut = 1
    }

    // ***********************************************************************************
    public interface IDataProviderPlugIn {
        DbConnection         GetConnectionObject();
        DbCommand            GetCommandObject();
        DbCommandBuilder     GetCommandBuilderObject();
        DbDataAdapter        GetDataAdapterObject();
        //--
        bool  GetInsertCommand(System.Data.DataRow dRow_1, string TableName_1, out DbCommand cmd_Retu, out string eStr_Retu);
        bool  GetUpdateCommand(System.Data.DataRow dRow_1, string TableName_1, string Primary_Key_FieldName_1, out DbCommand cmd_Retu, out string eStr_Retu);
        bool  GetDeleteCommand(System.Data.DataRow dRow_1, string TableName_1, string Primary_Key_FieldName_1, out DbCommand cmd_Retu, out string eStr_Retu);        
        //--
        string                       GetProviderName();
        IDataProviderPlugIn          GetNewInstance();

        bool IsSupport(SupportQueryFor SupportQueryFor_1);
    }
}
