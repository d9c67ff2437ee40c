/*
 * Provider kinds DataAccess can report; UNKNOWN is -1.
 */
namespace SelnoFen {
    //---
    public enum DataProviderEnum {
        UNKNOWN    =  -1,
        OleDb      =   1,
        SQLClient  =   2,
        Odbc       =   3
    }
}
