using System;
using System.Data.Common;
using JaltaLix;

public class UtilStructureChecking
{

    /// <summary>
    /// Adds one block per table that fails its check, so an empty eStr_Retu means every table
    /// passed. An exception stops the loop but keeps the blocks already gathered and appends its
    /// message.
    /// </summary>
    public static void CheckStructure(out string eStr_Retu)
    {
        DbConnection eCon = null;
        string eStr_CheckRetu = null;


        eStr_Retu = "";
        try
        {
            eCon = SynoRo.RunTimeConfig.g_dAcc.GetConnectionObject();
            eCon.ConnectionString = SynoRo.RunTimeConfig.g_dAcc.GetConnectionString();
            eCon.Open();

            foreach (var e1 in DbStructure.GetStructure())
            {
                if (!StructureChecking.CheckStructure(e1, eCon, out eStr_CheckRetu))
                {
                    eStr_Retu = eStr_Retu + "Table : " + e1.Name + "\n" + eStr_CheckRetu + "\n**********\n";
                }
            }
        }
        catch (Exception Exp)
        {

            eStr_Retu = eStr_Retu + Exp.Message + "\n" + "Error Occurred In Check UtilStructureChecking.CheckStructure().";
        }
        finally
        {
            if (eCon != null)
            {
                try { eCon.Close(); }
                catch { }
                try { eCon.Dispose(); }
                catch { }
            }
        }
    }
}
