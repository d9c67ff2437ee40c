/*
 * Lists the modes a data object can be opened in, with None meaning not opened.
 */
namespace SynoRo.DataObj
{
    public enum DoOpenMode : int
    {
        None = 0,
        Add = 1,
        Edit = 2,
        Delete = 3,
        View = 4
    }
}
