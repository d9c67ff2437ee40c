/*
 * Keeps fields in insertion order with unique names and offers lookup by one-based position or by
 * name. StructureChecking walks a table's fields through Count and the positional getField.
 */
using System;
using System.Collections.Generic;

namespace JaltaLix
{
    public class Fields
    {
        private List<Field> m_lstField;

        public Fields()
        {
            m_lstField = new List<Field>();
        }

        /// <summary>
        /// Discards the outcome, so a null, unnamed or duplicate field is dropped without notice.
        /// </summary>
        public void addField(Field Field_1)
        {
            string eStr_Retu;

            addField(Field_1, out eStr_Retu);
        }
        public bool addField(Field Field_1, out string eStr_Retu)
        {
            eStr_Retu = "";

            if (Field_1 == null)
            {
                eStr_Retu = "Field Is Null.";
                return false;
            }

            if (String.IsNullOrWhiteSpace(Field_1.Name))
            {
                eStr_Retu = "Field Name Is Null.";
                return false;
            }

            // An exact comparison is enough because Field.Name is already trimmed and uppercased.
            foreach (Field f in m_lstField)
            {
                if (f.Name == Field_1.Name)
                {
                    eStr_Retu = "Field Is Already Exist.";
                    return false;
                }
            }

            m_lstField.Add(Field_1);
            return true;
        }

        public bool removeField(Field Field_1, out string eStr_Retu)
        {
            eStr_Retu = "";

            // IndexOf matches by Equals, which Field does not override. Only this same instance is
            // found, not another field with an equal name.
            int iIndex = m_lstField.IndexOf(Field_1);

            if (iIndex < 0)
            {
                eStr_Retu = "Field Not Found;";
                return false;
            }

            m_lstField.RemoveAt(iIndex);
            return true;
        }

        public int Count()
        {
            return m_lstField.Count;
        }

        public Field getField(int Index_OneBase_1)
        {
            Field retu_R = null;
            // Converts to zero-based, so 1 is the first field; 0, negatives or anything past Count
            // yield null.
            Index_OneBase_1 -= 1;

            if (Index_OneBase_1 >= 0 && Index_OneBase_1 <= (m_lstField.Count - 1))
            {
                retu_R = m_lstField[Index_OneBase_1];
            }

            return retu_R;
        }

        public Field getField(string FieldName_1)
        {
            Field retu_R = null;

            foreach (Field f in m_lstField)
            {
                // The match ignores case but does not trim, so " id " will not find a field named
                // ID.
                if (f.Name?.ToUpper() == FieldName_1?.ToUpper())
                {
                    retu_R = f;
                    break;
                }
            }

            return retu_R;
        }

    }

}
