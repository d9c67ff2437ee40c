/*
 * Describes the local database schema as a list of TableDefinition objects, one per table, each
 * built by its own private static method that sets the table Name, optionally sets HasRowId, and
 * then appends Field entries in column order. GetStructure is the only public entry point. It
 * calls every builder and returns the results in one new list, so callers get fresh objects on
 * each call and no state is shared. The builders do not depend on each other, so the order in
 * which they run does not change any definition. Every table that sets HasRowId to false passes
 * true as the fifth Field argument for its first field only, and every other table passes false
 * for all fields.
 */
using System;
using System.Collections.Generic;
using JaltaLix;
using Xamarin.Forms;

// Create a new database to capture master data
// Create a new database to capture transactions
// Create a table to capture transaction visit's cities
// Create a table to capture transaction visit's calls
public class DbStructure
{
    /// <summary>
    /// Returns 21 table definitions, one from each private builder below. Adding a table means
    /// writing a builder and also listing it here; a builder left out of this list never reaches
    /// callers.
    /// </summary>
    public static List<TableDefinition> GetStructure()
    {
        // The order here is the order callers receive, and it differs from the order in which the
        // builders appear in the file: master-style tables first, then the MP and DCR groups, then
        // the remaining tables. Because every call builds a new list and new TableDefinition
        // instances, callers may change the result without affecting later calls.
        return new List<TableDefinition>
        {
            SetUp(), DrMst(), ChemMst(), CityMst(), Imst(), WtMst(), PostMst()
            , MP(), MPCity(), MPCall(), DCR(), DCRCity(), DCRCall(), DCRCallItem(), DCRExp(), DashBoardInfo()
            , KeyValPair(), DrCateGift(), ChemCatGift(), PostDr(), LocInfo()
        };
    }

    // Create a table to capture setup information
    private static TableDefinition SetUp()
    {
        // HasRowId is not set, so this table keeps whatever TableDefinition defaults to. As in the
        // other tables that leave HasRowId unset, no field passes true as the fifth argument.
        var tbl = new TableDefinition
        {
            Name = "SETUP"
        };
        // Every field in this file passes true as the sixth argument. The third argument is
        // nonzero only for Text fields and for the single Double field CLQTY in IMST.
        tbl.Fields.addField(new Field("ID", DataTypeEnum.Integer, 0, 0, false, true));
        tbl.Fields.addField(new Field("LOGINNAME", DataTypeEnum.Text, 16, 0, false, true));
        tbl.Fields.addField(new Field("LOGINPWD", DataTypeEnum.Text, 10, 0, false, true));
        // SFMURL has the widest Text size used in the file, 255, which is also used for VISITTIME,
        // CHEMMST.EMAIL, CHANGEREASON and the DASHBOARDINFO and KEYVALPAIR columns.
        tbl.Fields.addField(new Field("SFMURL", DataTypeEnum.Text, 255, 0, false, true));
        // LOCINFOULMINUTE is an Integer, while the two columns after it are Real. Code that reads
        // these three settings has to read them with matching numeric types.
        tbl.Fields.addField(new Field("LOCINFOULMINUTE", DataTypeEnum.Integer, 0, 0, false, true));
        tbl.Fields.addField(new Field("LOCINFOULSTIME", DataTypeEnum.Real, 0, 0, false, true));
        tbl.Fields.addField(new Field("LOCINFOULETIME", DataTypeEnum.Real, 0, 0, false, true));
        return tbl;
    }

    // Create a new database to capture master data
    private static TableDefinition DrMst()
    {
        // HasRowId is set to false explicitly. The table's first field, RID, is the one field
        // flagged true in the fifth argument.
        var tbl = new TableDefinition
        {
            Name = "DRMST",
            HasRowId = false
        };
        // RID is a 16-wide Text column. Every other column ending in RID in this file (DRCATRID,
        // CITYRID, WTRID, POSTRID, IRID and others) uses the same width of 16, so values taken
        // from RID fit into those columns.
        tbl.Fields.addField(new Field("RID", DataTypeEnum.Text, 16, 0, true, true));
        tbl.Fields.addField(new Field("MDLNO", DataTypeEnum.Text, 10, 0, false, true));
        tbl.Fields.addField(new Field("DRNAME", DataTypeEnum.Text, 50, 0, false, true));
        // GENDER has a width of 1, the narrowest Text column in the file.
        tbl.Fields.addField(new Field("GENDER", DataTypeEnum.Text, 1, 0, false, true));
        tbl.Fields.addField(new Field("DEGNAME", DataTypeEnum.Text, 50, 0, false, true));
        tbl.Fields.addField(new Field("SPNAME", DataTypeEnum.Text, 50, 0, false, true));
        tbl.Fields.addField(new Field("PRNAME", DataTypeEnum.Text, 50, 0, false, true));
        tbl.Fields.addField(new Field("ADD1", DataTypeEnum.Text, 50, 0, false, true));
        tbl.Fields.addField(new Field("ADD2", DataTypeEnum.Text, 50, 0, false, true));
        tbl.Fields.addField(new Field("ADD3", DataTypeEnum.Text, 50, 0, false, true));
        tbl.Fields.addField(new Field("AREA", DataTypeEnum.Text, 50, 0, false, true));
        tbl.Fields.addField(new Field("CITY", DataTypeEnum.Text, 50, 0, false, true));
        // PIN is stored as 6-wide Text rather than as a number, and TEL and MOBILE as 12-wide
        // Text, so any leading zeros survive.
        tbl.Fields.addField(new Field("PIN", DataTypeEnum.Text, 6, 0, false, true));
        tbl.Fields.addField(new Field("TEL", DataTypeEnum.Text, 12, 0, false, true));
        tbl.Fields.addField(new Field("MOBILE", DataTypeEnum.Text, 12, 0, false, true));
        tbl.Fields.addField(new Field("EMAIL", DataTypeEnum.Text, 50, 0, false, true));
        tbl.Fields.addField(new Field("VISITTIME", DataTypeEnum.Text, 255, 0, false, true));
        tbl.Fields.addField(new Field("HOLIDAY", DataTypeEnum.Integer, 0, 0, false, true));
        // BIRTHDATE, MARRIAGEDATE, ACTIVEDATE and INACTIVEDATE use DataTypeEnum.Date with zero
        // size. CHEMMST repeats the same four columns in the same order.
        tbl.Fields.addField(new Field("BIRTHDATE", DataTypeEnum.Date, 0, 0, false, true));
        tbl.Fields.addField(new Field("MARRIAGEDATE", DataTypeEnum.Date, 0, 0, false, true));
        tbl.Fields.addField(new Field("ACTIVEDATE", DataTypeEnum.Date, 0, 0, false, true));
        tbl.Fields.addField(new Field("INACTIVEDATE", DataTypeEnum.Date, 0, 0, false, true));
        tbl.Fields.addField(new Field("DRTYPE", DataTypeEnum.Integer, 0, 0, false, true));
        tbl.Fields.addField(new Field("NOOFVISIT", DataTypeEnum.Integer, 0, 0, false, true));
        tbl.Fields.addField(new Field("NOPPERDAY", DataTypeEnum.Integer, 0, 0, false, true));
        tbl.Fields.addField(new Field("REGNO", DataTypeEnum.Text, 30, 0, false, true));
        // DRCATRID has the same type and width (Text, 16) as DRCATGIFT.DRCATRID, so the two
        // columns can hold the same values. The category name is stored next to it in DRCATNAME.
        tbl.Fields.addField(new Field("DRCATRID", DataTypeEnum.Text, 16, 0, false, true));
        tbl.Fields.addField(new Field("DRCATNAME", DataTypeEnum.Text, 50, 0, false, true));
        return tbl;
    }

    // Create a new database to capture master data
    private static TableDefinition ChemMst()
    {
        // Its address block (ADD1 to EMAIL) has the same column names and order as DRMST's. One
        // difference is that EMAIL here is 255 wide, while in DRMST it is 50.
        var tbl = new TableDefinition
        {
            Name = "CHEMMST",
            HasRowId = false
        };
        // This follows the same pattern as DRMST: the first field is a 16-wide RID flagged true in
        // the fifth argument.
        tbl.Fields.addField(new Field("RID", DataTypeEnum.Text, 16, 0, true, true));
        tbl.Fields.addField(new Field("MCLNO", DataTypeEnum.Text, 10, 0, false, true));
        tbl.Fields.addField(new Field("CHEMNAME", DataTypeEnum.Text, 50, 0, false, true));
        tbl.Fields.addField(new Field("ADD1", DataTypeEnum.Text, 50, 0, false, true));
        tbl.Fields.addField(new Field("ADD2", DataTypeEnum.Text, 50, 0, false, true));
        tbl.Fields.addField(new Field("ADD3", DataTypeEnum.Text, 50, 0, false, true));
        tbl.Fields.addField(new Field("AREA", DataTypeEnum.Text, 50, 0, false, true));
        tbl.Fields.addField(new Field("CITY", DataTypeEnum.Text, 50, 0, false, true));
        tbl.Fields.addField(new Field("PIN", DataTypeEnum.Text, 6, 0, false, true));
        tbl.Fields.addField(new Field("TEL", DataTypeEnum.Text, 12, 0, false, true));
        tbl.Fields.addField(new Field("MOBILE", DataTypeEnum.Text, 12, 0, false, true));
        tbl.Fields.addField(new Field("EMAIL", DataTypeEnum.Text, 255, 0, false, true));
        tbl.Fields.addField(new Field("CPER", DataTypeEnum.Text, 50, 0, false, true));
        tbl.Fields.addField(new Field("OWNER", DataTypeEnum.Text, 50, 0, false, true));
        tbl.Fields.addField(new Field("BIRTHDATE", DataTypeEnum.Date, 0, 0, false, true));
        tbl.Fields.addField(new Field("MARRIAGEDATE", DataTypeEnum.Date, 0, 0, false, true));
        tbl.Fields.addField(new Field("ACTIVEDATE", DataTypeEnum.Date, 0, 0, false, true));
        tbl.Fields.addField(new Field("INACTIVEDATE", DataTypeEnum.Date, 0, 0, false, true));
        // CHEMCATRID has the same type and width (Text, 16) as CHEMCATGIFT.CHEMCATRID. Its name is
        // kept beside it in CHEMCATNAME.
        tbl.Fields.addField(new Field("CHEMCATRID", DataTypeEnum.Text, 16, 0, false, true));
        tbl.Fields.addField(new Field("CHEMCATNAME", DataTypeEnum.Text, 50, 0, false, true));
        return tbl;
    }

    // Create a new database to capture transactions
    private static TableDefinition MP()
    {
        // MP is one of the tables keyed on a GUID column rather than an RID. Its GUID is the only
        // field flagged true in the fifth argument.
        var tbl = new TableDefinition
        {
            Name = "MP",
            HasRowId = false
        };
        // GUID is 32-wide Text, the width shared by MPCITY.MPGUID, MPCALL.MPGUID and every GUID
        // and …GUID column in the DCR tables.
        tbl.Fields.addField(new Field("GUID", DataTypeEnum.Text, 32, 0, true, true));
        tbl.Fields.addField(new Field("ACDATE", DataTypeEnum.Date, 0, 0, false, true));
        tbl.Fields.addField(new Field("WTRID", DataTypeEnum.Text, 16, 0, false, true));
        tbl.Fields.addField(new Field("WORKAT", DataTypeEnum.Integer, 0, 0, false, true));
        // The four POSTRIDJW columns, numbered 1 to 4, also appear in MPCALL, DCR and DCRCALL with
        // the same type and width. Each is a separate column rather than a child table, so rows
        // are limited to four such values.
        tbl.Fields.addField(new Field("POSTRIDJW1", DataTypeEnum.Text, 16, 0, false, true));
        tbl.Fields.addField(new Field("POSTRIDJW2", DataTypeEnum.Text, 16, 0, false, true));
        tbl.Fields.addField(new Field("POSTRIDJW3", DataTypeEnum.Text, 16, 0, false, true));
        tbl.Fields.addField(new Field("POSTRIDJW4", DataTypeEnum.Text, 16, 0, false, true));
        return tbl;
    }

    // Create a table to capture transaction visit's cities
    private static TableDefinition MPCity()
    {
        // HasRowId is left at the TableDefinition default, and this table has no column of its own
        // flagged in the fifth argument. Its rows are told apart only by the values they carry.
        var tbl = new TableDefinition
        {
            Name = "MPCITY"
        };
        // MPGUID has the same type and width (Text, 32) as MP.GUID, so an MP GUID value fits here
        // unchanged.
        tbl.Fields.addField(new Field("MPGUID", DataTypeEnum.Text, 32, 0, false, true));
        tbl.Fields.addField(new Field("CITYRID", DataTypeEnum.Text, 16, 0, false, true));
        // DISPORD is an Integer. It recurs in MPCALL, DCRCITY, DCRCALL, DCRCALLITEM and DCREXP,
        // always with the same type.
        tbl.Fields.addField(new Field("DISPORD", DataTypeEnum.Integer, 0, 0, false, true));
        return tbl;
    }

    // Create a table to capture transaction visit's calls
    private static TableDefinition MPCall()
    {
        // Like MPCITY, this table leaves HasRowId unset and flags no field, and it refers to MP
        // through MPGUID.
        var tbl = new TableDefinition
        {
            Name = "MPCALL"
        };
        tbl.Fields.addField(new Field("MPGUID", DataTypeEnum.Text, 32, 0, false, true));
        tbl.Fields.addField(new Field("CALLTYPE", DataTypeEnum.Integer, 0, 0, false, true));
        // CALLTIME is stored as Real, not as Date, even though ACDATE and the DCR timestamps use
        // the Date type.
        tbl.Fields.addField(new Field("CALLTIME", DataTypeEnum.Real, 0, 0, false, true));
        // Both DRRID and CHEMRID are present on every row, each 16-wide Text. CALLTYPE sits beside
        // them in the same row.
        tbl.Fields.addField(new Field("DRRID", DataTypeEnum.Text, 16, 0, false, true));
        tbl.Fields.addField(new Field("CHEMRID", DataTypeEnum.Text, 16, 0, false, true));
        tbl.Fields.addField(new Field("POSTRIDJW1", DataTypeEnum.Text, 16, 0, false, true));
        tbl.Fields.addField(new Field("POSTRIDJW2", DataTypeEnum.Text, 16, 0, false, true));
        tbl.Fields.addField(new Field("POSTRIDJW3", DataTypeEnum.Text, 16, 0, false, true));
        tbl.Fields.addField(new Field("POSTRIDJW4", DataTypeEnum.Text, 16, 0, false, true));
        tbl.Fields.addField(new Field("DISPORD", DataTypeEnum.Integer, 0, 0, false, true));
        return tbl;
    }

    // Create a new database to capture transactions
    private static TableDefinition DCR()
    {
        // DCR follows the same GUID-first layout as MP. It adds POSTRID, SFMLINENO, remarks, dates
        // and UPDTFLG.
        var tbl = new TableDefinition
        {
            Name = "DCR",
            HasRowId = false
        };
        tbl.Fields.addField(new Field("GUID", DataTypeEnum.Text, 32, 0, true, true));
        tbl.Fields.addField(new Field("ACDATE", DataTypeEnum.Date, 0, 0, false, true));
        tbl.Fields.addField(new Field("POSTRID", DataTypeEnum.Text, 16, 0, false, true));
        tbl.Fields.addField(new Field("WORKAT", DataTypeEnum.Integer, 0, 0, false, true));
        tbl.Fields.addField(new Field("WTRID", DataTypeEnum.Text, 16, 0, false, true));
        // SFMLINENO is an Integer here and also in POSTMST.
        tbl.Fields.addField(new Field("SFMLINENO", DataTypeEnum.Integer, 0, 0, false, true));
        tbl.Fields.addField(new Field("POSTRIDJW1", DataTypeEnum.Text, 16, 0, false, true));
        tbl.Fields.addField(new Field("POSTRIDJW2", DataTypeEnum.Text, 16, 0, false, true));
        tbl.Fields.addField(new Field("POSTRIDJW3", DataTypeEnum.Text, 16, 0, false, true));
        tbl.Fields.addField(new Field("POSTRIDJW4", DataTypeEnum.Text, 16, 0, false, true));
        // REMARK uses DataTypeEnum.Memo with zero size. ADDDESC in DCREXP is the only other Memo
        // column.
        tbl.Fields.addField(new Field("REMARK", DataTypeEnum.Memo, 0, 0, false, true));
        tbl.Fields.addField(new Field("CHANGEREASON", DataTypeEnum.Text, 255, 0, false, true));
        tbl.Fields.addField(new Field("SUBMITDATE", DataTypeEnum.Date, 0, 0, false, true));
        // UPDTFLG is an Integer column present in DCR, DCRCITY, DCRCALL and DCRCALLITEM, but not
        // in DCREXP or in the MP tables.
        tbl.Fields.addField(new Field("UPDTFLG", DataTypeEnum.Integer, 0, 0, false, true));
        // EDATETIME is a Date column. DCRCALL and LOCINFO declare a column of the same name and
        // type.
        tbl.Fields.addField(new Field("EDATETIME", DataTypeEnum.Date, 0, 0, false, true));
        return tbl;
    }

    // Create a table to capture transaction visit's cities
    private static TableDefinition DCRCity()
    {
        // Unlike MPCITY, this table sets HasRowId to false and has its own GUID column, flagged
        // true as its first field.
        var tbl = new TableDefinition
        {
            Name = "DCRCITY",
            HasRowId = false
        };
        tbl.Fields.addField(new Field("GUID", DataTypeEnum.Text, 32, 0, true, true));
        // DCRGUID matches DCR.GUID in type and width (Text, 32). DCRCALL and DCREXP declare the
        // same column.
        tbl.Fields.addField(new Field("DCRGUID", DataTypeEnum.Text, 32, 0, false, true));
        tbl.Fields.addField(new Field("CITYRID", DataTypeEnum.Text, 16, 0, false, true));
        // NIGHTHOLT and NOTWORKED are Integer columns.
        tbl.Fields.addField(new Field("NIGHTHOLT", DataTypeEnum.Integer, 0, 0, false, true));
        tbl.Fields.addField(new Field("NOTWORKED", DataTypeEnum.Integer, 0, 0, false, true));
        tbl.Fields.addField(new Field("DISPORD", DataTypeEnum.Integer, 0, 0, false, true));
        tbl.Fields.addField(new Field("UPDTFLG", DataTypeEnum.Integer, 0, 0, false, true));
        return tbl;
    }

    // Create a table to capture transaction visit's calls
    private static TableDefinition DCRCall()
    {
        // This is the widest table in the file, with 26 fields. It combines call details, four
        // POSTRIDJW columns, location data and the Real amounts at the end.
        var tbl = new TableDefinition
        {
            Name = "DCRCALL",
            HasRowId = false
        };
        // GUID is the first field and is flagged true. DCRCALLITEM.DCRCALLGUID has the same type
        // and width.
        tbl.Fields.addField(new Field("GUID", DataTypeEnum.Text, 32, 0, true, true));
        tbl.Fields.addField(new Field("DCRGUID", DataTypeEnum.Text, 32, 0, false, true));
        tbl.Fields.addField(new Field("DISPORD", DataTypeEnum.Integer, 0, 0, false, true));
        tbl.Fields.addField(new Field("CALLTYPE", DataTypeEnum.Integer, 0, 0, false, true));
        tbl.Fields.addField(new Field("CHEMRID", DataTypeEnum.Text, 16, 0, false, true));
        tbl.Fields.addField(new Field("DRRID", DataTypeEnum.Text, 16, 0, false, true));
        // VISITSTATUS, CALLIN and, further down, SCIACTYN, NCSCIACTYN, NOOFBRANDAWARE and
        // PRESSTATUS are all Integer columns.
        tbl.Fields.addField(new Field("VISITSTATUS", DataTypeEnum.Integer, 0, 0, false, true));
        tbl.Fields.addField(new Field("CALLIN", DataTypeEnum.Integer, 0, 0, false, true));
        tbl.Fields.addField(new Field("POSTRIDJW1", DataTypeEnum.Text, 16, 0, false, true));
        tbl.Fields.addField(new Field("POSTRIDJW2", DataTypeEnum.Text, 16, 0, false, true));
        tbl.Fields.addField(new Field("POSTRIDJW3", DataTypeEnum.Text, 16, 0, false, true));
        tbl.Fields.addField(new Field("POSTRIDJW4", DataTypeEnum.Text, 16, 0, false, true));
        tbl.Fields.addField(new Field("UPDTFLG", DataTypeEnum.Integer, 0, 0, false, true));
        // LATITUDE, LONGITUDE, GEOLOCACCURACY, GEOLOCPROVIDER and GEOLOCDATETIME repeat exactly,
        // in name, type, width and order, the location columns of LOCINFO. Changing one set
        // without the other would make the two tables differ.
        tbl.Fields.addField(new Field("LATITUDE", DataTypeEnum.Real, 0, 0, false, true));
        tbl.Fields.addField(new Field("LONGITUDE", DataTypeEnum.Real, 0, 0, false, true));
        tbl.Fields.addField(new Field("GEOLOCACCURACY", DataTypeEnum.Real, 0, 0, false, true));
        tbl.Fields.addField(new Field("GEOLOCPROVIDER", DataTypeEnum.Text, 10, 0, false, true));
        tbl.Fields.addField(new Field("GEOLOCDATETIME", DataTypeEnum.Date, 0, 0, false, true));
        tbl.Fields.addField(new Field("EDATETIME", DataTypeEnum.Date, 0, 0, false, true));
        // CAMPRID follows the same 16-wide Text pattern as the other RID columns.
        tbl.Fields.addField(new Field("CAMPRID", DataTypeEnum.Text, 16, 0, false, true));
        tbl.Fields.addField(new Field("SCIACTYN", DataTypeEnum.Integer, 0, 0, false, true));
        tbl.Fields.addField(new Field("NCSCIACTYN", DataTypeEnum.Integer, 0, 0, false, true));
        tbl.Fields.addField(new Field("NOOFBRANDAWARE", DataTypeEnum.Integer, 0, 0, false, true));
        tbl.Fields.addField(new Field("PRESSTATUS", DataTypeEnum.Integer, 0, 0, false, true));
        // BUSINESSAMOUNT and ROI are Real with zero size. Only IMST.CLQTY uses the Double type
        // with explicit size values.
        tbl.Fields.addField(new Field("BUSINESSAMOUNT", DataTypeEnum.Real, 0, 0, false, true));
        tbl.Fields.addField(new Field("ROI", DataTypeEnum.Real, 0, 0, false, true));
        return tbl;
    }

    // Create a table to capture items given during transaction visit's calls
    private static TableDefinition DCRCallItem()
    {
        // Each row carries its own GUID as its first, flagged field, and refers to its parent
        // through DCRCALLGUID.
        var tbl = new TableDefinition
        {
            Name = "DCRCALLITEM",
            HasRowId = false
        };
        tbl.Fields.addField(new Field("GUID", DataTypeEnum.Text, 32, 0, true, true));
        tbl.Fields.addField(new Field("DCRCALLGUID", DataTypeEnum.Text, 32, 0, false, true));
        // IRID has the same width (16) as IMST.RID. The same column name appears in DRCATGIFT and
        // CHEMCATGIFT.
        tbl.Fields.addField(new Field("IRID", DataTypeEnum.Text, 16, 0, false, true));
        // QTY is Real with zero size, while the quantity column CLQTY in IMST is Double with 14
        // and 6.
        tbl.Fields.addField(new Field("QTY", DataTypeEnum.Real, 0, 0, false, true));
        tbl.Fields.addField(new Field("DISPORD", DataTypeEnum.Integer, 0, 0, false, true));
        tbl.Fields.addField(new Field("UPDTFLG", DataTypeEnum.Integer, 0, 0, false, true));
        return tbl;
    }

    // Create a table to capture expenses
    private static TableDefinition DCRExp()
    {
        // Keyed like the other DCR child tables: a flagged GUID first, then DCRGUID. This table
        // has no UPDTFLG column.
        var tbl = new TableDefinition
        {
            Name = "DCREXP",
            HasRowId = false
        };
        tbl.Fields.addField(new Field("GUID", DataTypeEnum.Text, 32, 0, true, true));
        tbl.Fields.addField(new Field("DCRGUID", DataTypeEnum.Text, 32, 0, false, true));
        tbl.Fields.addField(new Field("EXPTYPE", DataTypeEnum.Integer, 0, 0, false, true));
        // TRANSMODE and DOCNO are both 20-wide Text.
        tbl.Fields.addField(new Field("TRANSMODE", DataTypeEnum.Text, 20, 0, false, true));
        tbl.Fields.addField(new Field("DOCNO", DataTypeEnum.Text, 20, 0, false, true));
        tbl.Fields.addField(new Field("TRANSDATE", DataTypeEnum.Date, 0, 0, false, true));
        // ADDDESC is Memo with zero size, the same as DCR.REMARK.
        tbl.Fields.addField(new Field("ADDDESC", DataTypeEnum.Memo, 0, 0, false, true));
        tbl.Fields.addField(new Field("AMOUNT", DataTypeEnum.Real, 0, 0, false, true));
        tbl.Fields.addField(new Field("DISPORD", DataTypeEnum.Integer, 0, 0, false, true));
        return tbl;
    }

    // Create a new database to capture transactions
    private static TableDefinition DashBoardInfo()
    {
        // HasRowId is left at its default and no field is flagged. All three columns are 255-wide
        // Text, so any numeric value stored in INFOVAL is kept as text.
        var tbl = new TableDefinition
        {
            Name = "DASHBOARDINFO"
        };
        tbl.Fields.addField(new Field("DASHBOARDID", DataTypeEnum.Text, 255, 0, false, true));
        tbl.Fields.addField(new Field("INFOID", DataTypeEnum.Text, 255, 0, false, true));
        tbl.Fields.addField(new Field("INFOVAL", DataTypeEnum.Text, 255, 0, false, true));
        return tbl;
    }

    // Create a new database to capture transactions
    private static TableDefinition KeyValPair()
    {
        // KEYVALPAIR sets HasRowId to false and flags KEYID, its first field, true in the fifth
        // argument, following the same pattern as the RID and GUID tables.
        var tbl = new TableDefinition
        {
            Name = "KEYVALPAIR",
            HasRowId = false
        };
        // KEYID and KEYVAL are both 255-wide Text.
        tbl.Fields.addField(new Field("KEYID", DataTypeEnum.Text, 255, 0, true, true));
        tbl.Fields.addField(new Field("KEYVAL", DataTypeEnum.Text, 255, 0, false, true));
        return tbl;
    }

    // Create a new database to capture master data
    private static TableDefinition DrCateGift()
    {
        // Here HasRowId is set to true, and, as in every table that sets it true, no field passes
        // true as the fifth argument.
        var tbl = new TableDefinition
        {
            Name = "DRCATGIFT",
            HasRowId = true
        };
        tbl.Fields.addField(new Field("DRCATRID", DataTypeEnum.Text, 16, 0, false, true));
        tbl.Fields.addField(new Field("IRID", DataTypeEnum.Text, 16, 0, false, true));
        // SDATE and EDATE are Date columns. CHEMCATGIFT declares the same pair in the same
        // position.
        tbl.Fields.addField(new Field("SDATE", DataTypeEnum.Date, 0, 0, false, true));
        tbl.Fields.addField(new Field("EDATE", DataTypeEnum.Date, 0, 0, false, true));
        return tbl;
    }

    // Create a new database to capture master data
    private static TableDefinition ChemCatGift()
    {
        // Same shape as DRCATGIFT: HasRowId true, a category RID, IRID, and an SDATE/EDATE pair.
        // Only the first column name differs.
        var tbl = new TableDefinition
        {
            Name = "CHEMCATGIFT",
            HasRowId = true
        };
        tbl.Fields.addField(new Field("CHEMCATRID", DataTypeEnum.Text, 16, 0, false, true));
        tbl.Fields.addField(new Field("IRID", DataTypeEnum.Text, 16, 0, false, true));
        tbl.Fields.addField(new Field("SDATE", DataTypeEnum.Date, 0, 0, false, true));
        tbl.Fields.addField(new Field("EDATE", DataTypeEnum.Date, 0, 0, false, true));
        return tbl;
    }

    // Create a new database to capture master data
    private static TableDefinition PostDr()
    {
        // HasRowId is true, and the table has just two 16-wide Text columns, POSTRID and DRRID,
        // neither of them flagged.
        var tbl = new TableDefinition
        {
            Name = "POSTDR",
            HasRowId = true
        };
        tbl.Fields.addField(new Field("POSTRID", DataTypeEnum.Text, 16, 0, false, true));
        tbl.Fields.addField(new Field("DRRID", DataTypeEnum.Text, 16, 0, false, true));
        return tbl;
    }

    // Create a new database to capture master data
    private static TableDefinition CityMst()
    {
        // The first field is a flagged 16-wide RID. CITYRID in MPCITY and DCRCITY uses the same
        // width.
        var tbl = new TableDefinition
        {
            Name = "CITYMST",
            HasRowId = false
        };
        tbl.Fields.addField(new Field("RID", DataTypeEnum.Text, 16, 0, true, true));
        tbl.Fields.addField(new Field("CITYNAME", DataTypeEnum.Text, 50, 0, false, true));
        // ISPOSTCITY and ISHQCITY are Integer columns, as are the other IS… columns in this file,
        // such as POSTMST.ISSELF.
        tbl.Fields.addField(new Field("ISPOSTCITY", DataTypeEnum.Integer, 0, 0, false, true));
        tbl.Fields.addField(new Field("ISHQCITY", DataTypeEnum.Integer, 0, 0, false, true));
        return tbl;
    }

    // Create a new database to capture master data
    private static TableDefinition Imst()
    {
        // The first field is a flagged 16-wide RID, the same width as the IRID columns in
        // DCRCALLITEM, DRCATGIFT and CHEMCATGIFT.
        var tbl = new TableDefinition
        {
            Name = "IMST",
            HasRowId = false
        };
        tbl.Fields.addField(new Field("RID", DataTypeEnum.Text, 16, 0, true, true));
        tbl.Fields.addField(new Field("INAME", DataTypeEnum.Text, 50, 0, false, true));
        tbl.Fields.addField(new Field("IALIAS", DataTypeEnum.Text, 20, 0, false, true));
        tbl.Fields.addField(new Field("SFMITEMCAT", DataTypeEnum.Integer, 0, 0, false, true));
        // CLQTY is the only Double field and the only field with a nonzero fourth argument, with
        // 14 and 6 passed as the third and fourth arguments.
        tbl.Fields.addField(new Field("CLQTY", DataTypeEnum.Double, 14, 6, false, true));
        return tbl;
    }

    // Create a new database to capture master data
    private static TableDefinition WtMst()
    {
        // Name is given in mixed case as "WTMst", unlike every other table name in this file,
        // which is upper case. It is passed on exactly as written.
        var tbl = new TableDefinition
        {
            Name = "WTMst",
            HasRowId = false
        };
        // This RID has the same width as the WTRID columns in MP and DCR.
        tbl.Fields.addField(new Field("RID", DataTypeEnum.Text, 16, 0, true, true));
        tbl.Fields.addField(new Field("WTNAME", DataTypeEnum.Text, 50, 0, false, true));
        // WTCODE is 3-wide Text, and the Integer columns after it are WTCATE, REQMINCALLCHECK and
        // NOOFMINCALL.
        tbl.Fields.addField(new Field("WTCODE", DataTypeEnum.Text, 3, 0, false, true));
        tbl.Fields.addField(new Field("WTCATE", DataTypeEnum.Integer, 0, 0, false, true));
        tbl.Fields.addField(new Field("REQMINCALLCHECK", DataTypeEnum.Integer, 0, 0, false, true));
        tbl.Fields.addField(new Field("NOOFMINCALL", DataTypeEnum.Integer, 0, 0, false, true));
        return tbl;
    }

    // Create a new database to capture master data
    private static TableDefinition PostMst()
    {
        // The first field is a flagged 16-wide RID, the same width as POSTRID in DCR and POSTDR
        // and as the POSTRIDJW columns.
        var tbl = new TableDefinition
        {
            Name = "POSTMST",
            HasRowId = false
        };
        tbl.Fields.addField(new Field("RID", DataTypeEnum.Text, 16, 0, true, true));
        // PRID and ORGTREERID use the same 16-wide Text as RID. ORGTREENAME is stored beside
        // ORGTREERID.
        tbl.Fields.addField(new Field("PRID", DataTypeEnum.Text, 16, 0, false, true));
        tbl.Fields.addField(new Field("POSTNAME", DataTypeEnum.Text, 50, 0, false, true));
        tbl.Fields.addField(new Field("POSTSHNAME", DataTypeEnum.Text, 10, 0, false, true));
        tbl.Fields.addField(new Field("ORGTREERID", DataTypeEnum.Text, 16, 0, false, true));
        tbl.Fields.addField(new Field("ORGTREENAME", DataTypeEnum.Text, 50, 0, false, true));
        tbl.Fields.addField(new Field("SFMLINENO", DataTypeEnum.Integer, 0, 0, false, true));
        // ISSELF is an Integer, and EMPNAME after it is 50-wide Text.
        tbl.Fields.addField(new Field("ISSELF", DataTypeEnum.Integer, 0, 0, false, true));
        tbl.Fields.addField(new Field("EMPNAME", DataTypeEnum.Text, 50, 0, false, true));
        return tbl;
    }

    // Create a new database to capture transactions
    private static TableDefinition LocInfo()
    {
        // HasRowId is true and no field is flagged. This is the only table in the file made up
        // solely of a timestamp and location columns.
        var tbl = new TableDefinition
        {
            Name = "LOCINFO",
            HasRowId = true
        };
        // EDATETIME comes first here, and the five columns after it match the location block of
        // DCRCALL in type, width and order.
        tbl.Fields.addField(new Field("EDATETIME", DataTypeEnum.Date, 0, 0, false, true));
        tbl.Fields.addField(new Field("LATITUDE", DataTypeEnum.Real, 0, 0, false, true));
        tbl.Fields.addField(new Field("LONGITUDE", DataTypeEnum.Real, 0, 0, false, true));
        tbl.Fields.addField(new Field("GEOLOCACCURACY", DataTypeEnum.Real, 0, 0, false, true));
        tbl.Fields.addField(new Field("GEOLOCPROVIDER", DataTypeEnum.Text, 10, 0, false, true));
        tbl.Fields.addField(new Field("GEOLOCDATETIME", DataTypeEnum.Date, 0, 0, false, true));
        return tbl;
    }
}
