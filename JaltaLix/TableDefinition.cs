/*
 * Groups an uppercased table name, its Fields collection and a row-id flag for StructureChecking;
 * a null name stays null.
 */
using System;

namespace JaltaLix
{
    public class TableDefinition
    {
        private string p_Name = "";

        public string Name
        {
            get { return p_Name; }
            set { p_Name = value?.ToUpper(); }
        }
        public readonly Fields Fields = new Fields();
        public bool HasRowId = true;

        public TableDefinition()
        { }
    }
}
