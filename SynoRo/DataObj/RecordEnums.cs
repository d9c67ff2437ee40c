/*
 * Defines coded values for record fields: work location, update flag, work type, visit status,
 * call type and time of day, expense type and item category.
 */
namespace SynoRo.DataObj
{
    public enum WorkAtEnum
    {
        HQ = 0, ES = 1, OS = 2
    }

    public enum UpdtFlgEnum
    {
        /// <summary>
        /// No member has the value 2; 1 and 3 are the only named values.
        /// </summary>
        Updated = 1, UpLoaded = 3
    }

    public enum WorkTypeCateEnum
    {
        FieldWork = 1,
        OffTheField = 2,
        Transit = 3,
        Leave = 4,
        WeeklyOffHoliday = 5
    }

    public enum VisitStatusEnum
    {
        NotVisited = 0,
        Visited = 1
    }

    public enum CallTypeEnum : int
    {
        Chemist = 1,
        Doctor = 2
    }
    public enum CallInEnum : int
    {
        Morning = 0,
        Evening = 1        
    }

    public enum ExpenseTypeEnum : int
    {
        Other = 0,
        PhoneFax = 1,
        Postage = 2,
        Stationary = 3,
        CustomerMeet = 4
    }

    public enum SfmItemCategoryEnum : int
    {
        Other = 0,
        Sales = 1,
        Sample = 2,
        Input = 3,
        Gift = 4,
        Focus = 5
    }
}
