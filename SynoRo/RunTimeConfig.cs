/*
 * Holds the global DataAccess passed to UtildAcc.GetNew_Opened_dAcc.
 */
using WelbeNia;
using SelnoFen;

namespace SynoRo
{
	public static class RunTimeConfig
	{
		public static DataAccess g_dAcc;
	}
}
