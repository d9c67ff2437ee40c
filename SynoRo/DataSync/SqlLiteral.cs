namespace SynoRo.DataSync
{
    internal static class SqlLiteral
    {
        /// <summary>
        /// Null gives '' and quotes are doubled, e.g. ab'c becomes 'ab''c'.
        /// </summary>
        public static string Quote(string sValue_1)
        {
            return "'" + (sValue_1 ?? "").Replace("'", "''") + "'";
        }
    }
}
