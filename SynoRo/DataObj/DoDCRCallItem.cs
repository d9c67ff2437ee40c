/*
 * Holds the item lines of one DCR call in memory and writes them back to the DCRCALLITEM table.
 * OpenObj loads the call's rows through GetRecords and FillProp into a dictionary of ItemRec keyed
 * by generated ids such as "I1". Callers then read and edit lines by those ids, and Remove only
 * flags a line. SaveObj reads the rows again, uses ValidDb to check that every live line has an
 * item, and then WriteDb deletes, updates and inserts rows before one WriteToDatabase call. Item
 * name and category are looked up from IMST whenever an item id is loaded or set, and CloseObj
 * clears the state so OpenObj can run again.
 */
using System;
using System.Collections.Generic;
using System.Data;
using SelnoFen;
using WelbeNia;

namespace SynoRo.DataObj
{
    internal class DoDCRCallItem
    {
        /// <summary>
        /// Connection for the DCRCALLITEM read and write. OpenObj and SaveObj each replace it with
        /// the one passed in, and the IMST lookups made during FillProp reuse it.
        /// </summary>
        private DataAccess m_dAcc;
        /// <summary>
        /// Loaded rows of the call. It is set only while OpenObj or SaveObj runs, because both null
        /// it in their finally blocks, so SaveObj always works on a fresh read.
        /// </summary>
        private DataTable m_dTblDCRCallItem;
        /// <summary>
        /// None until OpenObj succeeds and again after CloseObj. OpenObj refuses to run unless it
        /// is None, and SaveObj refuses to run while it is None.
        /// </summary>
        private DoOpenMode p_OpenMode;
        /// <summary>
        /// Key the rows are read by. It stays empty when the object is opened in Add mode, where
        /// the key only arrives later with SaveObj.
        /// </summary>
        private string p_DcrCallGuid;
        /// <summary>
        /// Lines keyed by IdNo. Entries are never taken out and Remove only sets Deleted, so the
        /// dictionary's own Count includes removed lines and the generated ids stay unique.
        /// </summary>
        private Dictionary<string, ItemRec> m_colItemRec;

        /// <summary>
        /// Counts live lines only. It needs the object opened, because the collection is null
        /// before OpenObj and after CloseObj.
        /// </summary>
        public int Count()
        {
            int retu_Count = 0;
            foreach (ItemRec rec1 in m_colItemRec.Values)
            {
                if (!rec1.Deleted)
                {
                    retu_Count++;
                }
            }

            return retu_Count;
        }

        /// <summary>
        /// Maps a 1-based position among live lines to its IdNo, passing over flagged lines. For
        /// lines I1, I2 (removed) and I3, position 2 gives "I3". A position past the last live line
        /// gives an empty string.
        /// </summary>
        public string IdNo(int Index_1)
        {
            int Cntr = 0;
            string IdNo_Retu = "";

            foreach (ItemRec rec1 in m_colItemRec.Values)
            {
                if (!rec1.Deleted)
                {
                    Cntr++;
                }

                if (Cntr == Index_1)
                {
                    IdNo_Retu = rec1.IdNo;
                    break;
                }
            }

            return IdNo_Retu;
        }

        /// <summary>
        /// Appends a new blank line and returns its id, or an empty string when there is no
        /// collection.
        /// </summary>
        public string Add()
        {
            return AddIn_colItemRec();
        }

        /// <summary>
        /// Flags the line instead of dropping it, so WriteDb can still find its database row by
        /// Guid. Returns false when the id is unknown or the line was already removed.
        /// </summary>
        public bool Remove(string IdNo_1)
        {
            ItemRec rec_1;
            if (!GetFrom_colItemRec(IdNo_1, out rec_1))
            {
                return false;
            }

            rec_1.Deleted = true;
            return true;
        }

        /// <summary>
        /// Like the other accessors, a removed or unknown id gives the default value instead of
        /// failing.
        /// </summary>
        public string getIRid(string IdNo_1)
        {
            ItemRec rec_1;
            if (!GetFrom_colItemRec(IdNo_1, out rec_1))
            {
                return "";
            }

            return rec_1.IRid;
        }

        /// <summary>
        /// Changing the item refreshes the cached name and category at once. Passing null makes
        /// SetIName open and close its own connection.
        /// </summary>
        public void setIRid(string IdNo_1, string value_1)
        {
            ItemRec rec_1;
            if (!GetFrom_colItemRec(IdNo_1, out rec_1))
            {
                return;
            }

            rec_1.IRid = value_1;
            SetIName(rec_1, null);
        }

        public string getIName(string IdNo_1)
        {
            ItemRec rec_1;
            if (!GetFrom_colItemRec(IdNo_1, out rec_1))
            {
                return "";
            }

            return rec_1.IName;
        }

        /// <summary>
        /// Other is returned for an unknown id as well as for an item whose category lookup found
        /// nothing.
        /// </summary>
        public SfmItemCategoryEnum getSfmItemCat(string IdNo_1)
        {
            ItemRec rec_1;
            if (!GetFrom_colItemRec(IdNo_1, out rec_1))
            {
                return SfmItemCategoryEnum.Other;
            }

            return rec_1.SfmItemCate;
        }

        /// <summary>
        /// Unknown or removed ids read as zero.
        /// </summary>
        public double getQty(string IdNo_1)
        {
            ItemRec rec_1;
            if (!GetFrom_colItemRec(IdNo_1, out rec_1))
            {
                return 0.0;
            }

            return rec_1.Qty;
        }

        /// <summary>
        /// Stores the absolute value rounded to three decimals, so -2.34567 becomes 2.346. An
        /// unknown or removed id is ignored.
        /// </summary>
        public void setQty(string IdNo_1, double value_1)
        {
            ItemRec rec_1;
            if (!GetFrom_colItemRec(IdNo_1, out rec_1))
            {
                return;
            }

            rec_1.Qty = Math.Round(Math.Abs(value_1), 3);
        }

        /// <summary>
        /// Loads the lines of one call and marks the object open. Errors are reported through the
        /// returned ErrorInfo rather than thrown.
        /// </summary>
        public ErrorInfo OpenObj(DoOpenMode OpenMode_1, string DcrCallGuid_1, DataAccess dAcc_1)
        {
            ErrorInfo Info_Retu = new ErrorInfo();

            try
            {
                // Enum.IsDefined rejects integer values cast to DoOpenMode that name no member.
                if (OpenMode_1 == DoOpenMode.None || !Enum.IsDefined(typeof(DoOpenMode), OpenMode_1))
                {
                    Info_Retu.SetErrorState = ErrorInfo.ErrorStateEnum.UnRecoverableError;
                    Info_Retu.AddErrorString("Requested OpenMode Is Invalid.");
                    return Info_Retu;
                }

                // An object that is already open must be closed with CloseObj before it can be
                // opened again.
                if (p_OpenMode != DoOpenMode.None)
                {
                    Info_Retu.SetErrorState = ErrorInfo.ErrorStateEnum.UnRecoverableError;
                    Info_Retu.AddErrorString("Object Is Already Opened.");
                    return Info_Retu;
                }

                m_dAcc = dAcc_1;
                // Add mode keeps the key empty and ignores DcrCallGuid_1. The key for new rows
                // comes later through SaveObj.
                p_DcrCallGuid = "";
                if (OpenMode_1 != DoOpenMode.Add)
                {
                    if (string.IsNullOrWhiteSpace(DcrCallGuid_1))
                    {
                        Info_Retu.SetErrorState = ErrorInfo.ErrorStateEnum.UnRecoverableError;
                        Info_Retu.AddErrorString("DCR Call Key Value Is Not Specified.");
                        return Info_Retu;
                    }

                    p_DcrCallGuid = DcrCallGuid_1;
                }

                Info_Retu = FillProp();
                // The mode is recorded only after FillProp succeeds, so after a failed load the
                // object stays unopened and the open can be retried.
                if (Info_Retu.GetErrorState != ErrorInfo.ErrorStateEnum.NoError)
                {
                    return Info_Retu;
                }

                p_OpenMode = OpenMode_1;
            }
            catch (Exception ex)
            {
                Info_Retu.SetErrorState = ErrorInfo.ErrorStateEnum.UnRecoverableError;
                Info_Retu.AddErrorString(ex.Message +
                                         $"\nError Occurred In {nameof(DoDCRCallItem)}..{nameof(OpenObj)}().");
            }
            finally
            {
                // The loaded table is dropped after every open, whether it succeeded or failed.
                // Only the ItemRec collection is kept between calls.
                m_dTblDCRCallItem = null;
            }

            return Info_Retu;
        }

        /// <summary>
        /// Writes the in-memory lines under DcrCallGuid_1. When DeleteIt_1 is true or the object
        /// was opened in Delete mode, it removes all the loaded lines instead. The steps run in
        /// order and stop at the first error: reload the rows, validate, then write.
        /// </summary>
        public ErrorInfo SaveObj(string DcrCallGuid_1, bool DeleteIt_1, DataAccess dAcc_1)
        {
            ErrorInfo Info_Retu = new ErrorInfo();

            try
            {
                if (p_OpenMode == DoOpenMode.None)
                {
                    Info_Retu.SetErrorState = ErrorInfo.ErrorStateEnum.UnRecoverableError;
                    Info_Retu.AddErrorString("Object Is Not Opened.");
                    return Info_Retu;
                }


                if (string.IsNullOrWhiteSpace(DcrCallGuid_1))
                {
                    Info_Retu.SetErrorState = ErrorInfo.ErrorStateEnum.UnRecoverableError;
                    Info_Retu.AddErrorString("DCR Guid Is Not Passed.");
                    return Info_Retu;
                }

                m_dAcc = dAcc_1;
                // Reads the rows again using the key stored at open, not DcrCallGuid_1, so WriteDb
                // can match existing lines by their Guid.
                Info_Retu = GetRecords();
                if (Info_Retu.GetErrorState != ErrorInfo.ErrorStateEnum.NoError)
                {
                    return Info_Retu;
                }

                Info_Retu = ValidDb(DeleteIt_1);
                if (Info_Retu.GetErrorState != ErrorInfo.ErrorStateEnum.NoError)
                {
                    return Info_Retu;
                }

                // The passed key is written only into rows created for new lines. Existing rows
                // keep their stored key.
                Info_Retu = WriteDb(DcrCallGuid_1, DeleteIt_1);
                if (Info_Retu.GetErrorState != ErrorInfo.ErrorStateEnum.NoError)
                {
                    return Info_Retu;
                }
            }
            catch (Exception ex)
            {
                Info_Retu.SetErrorState = ErrorInfo.ErrorStateEnum.UnRecoverableError;
                Info_Retu.AddErrorString(ex.Message +
                                         $"\nError Occurred In {nameof(DoDCRCallItem)}..{nameof(SaveObj)}().");
            }
            finally
            {
                m_dTblDCRCallItem = null;
            }

            return Info_Retu;
        }

        /// <summary>
        /// Always returns a no-error result. Closing an unopened object does nothing, and any
        /// failure during the reset is ignored.
        /// </summary>
        public ErrorInfo CloseObj()
        {
            ErrorInfo Info_Retu = new ErrorInfo();

            try
            {
                if (p_OpenMode == DoOpenMode.None)
                {
                    return Info_Retu;
                }

                ReInitState();
            }
            catch
            {
                // do nothing
            }

            return Info_Retu;
        }

        /// <summary>
        /// Rebuilds the collection from the database. Each loaded row gets a fresh id, I1, I2 and
        /// so on in DISPORD order, and is marked as not new.
        /// </summary>
        private ErrorInfo FillProp()
        {
            ErrorInfo Info_Retu = new ErrorInfo();

            try
            {
                // A new dictionary is created before the read, so a failed read still leaves an
                // empty collection.
                m_colItemRec = new Dictionary<string, ItemRec>();
                Info_Retu = GetRecords();
                if (Info_Retu.GetErrorState != ErrorInfo.ErrorStateEnum.NoError)
                {
                    return Info_Retu;
                }

                string sIdNo;
                ItemRec rec;
                foreach (DataRow row1 in m_dTblDCRCallItem.Rows)
                {
                    sIdNo = AddIn_colItemRec();
                    if (string.IsNullOrWhiteSpace(sIdNo))
                    {
                        Info_Retu.SetErrorState = ErrorInfo.ErrorStateEnum.UnRecoverableError;
                        Info_Retu.AddErrorString("Can't Add Element In Item Collection.");
                        return Info_Retu;
                    }

                    rec = m_colItemRec[sIdNo];
                    // Clearing NewAdd ties the line to its existing row, so WriteDb updates or
                    // deletes that row instead of inserting a new one.
                    rec.NewAdd = false;
                    rec.Deleted = false;
                    rec.Guid = NullTo.Str(row1["GUID"]);
                    rec.IRid = NullTo.Str(row1["IRID"]);
                    rec.Qty = NullTo.Dbl(row1["QTY"]);

                    // Passing the open connection lets each lookup reuse it instead of opening a
                    // new one for every row.
                    SetIName(rec, m_dAcc);
                }
            }
            catch (Exception ex)
            {
                Info_Retu.SetErrorState = ErrorInfo.ErrorStateEnum.UnRecoverableError;
                Info_Retu.AddErrorString(ex.Message +
                                         $"\nError Occurred In {nameof(DoDCRCallItem)}..{nameof(FillProp)}().");
            }

            return Info_Retu;
        }

        /// <summary>
        /// Fills m_dTblDCRCallItem with the rows of the stored key, ordered by DISPORD. Quotes in
        /// the key are doubled before it goes into the SQL text.
        /// </summary>
        private ErrorInfo GetRecords()
        {
            string Sql;
            string ErrMsg;
            string DcrCallGuid;
            ErrorInfo Info_Retu = new ErrorInfo();

            try
            {
                // With no stored key, as in Add mode, a fixed literal is put in the WHERE clause.
                // The SELECT * still yields a table with the DCRCALLITEM columns, which WriteDb
                // needs in order to add rows.
                DcrCallGuid = string.IsNullOrWhiteSpace(p_DcrCallGuid) ? "_X1234_" : p_DcrCallGuid;
                Sql = "SELECT * FROM DCRCALLITEM " +
                        "WHERE DCRCALLGUID='" + DcrCallGuid.Replace("'", "''") + "' " +
                        "Order By DISPORD";
                if (!m_dAcc.GetDataTable(Sql, out m_dTblDCRCallItem, out ErrMsg))
                {
                    Info_Retu.SetErrorState = ErrorInfo.ErrorStateEnum.UnRecoverableError;
                    Info_Retu.AddErrorString(ErrMsg +
                                             "\nError Occurred While Trying To Retrieve DCR Call Item Records.");
                    return Info_Retu;
                }
            }
            catch (Exception ex)
            {
                Info_Retu.SetErrorState = ErrorInfo.ErrorStateEnum.UnRecoverableError;
                Info_Retu.AddErrorString(ex.Message +
                                         $"\nError Occurred In {nameof(DoDCRCallItem)}..{nameof(GetRecords)}().");
            }

            return Info_Retu;
        }

        /// <summary>
        /// Skipped entirely when deleting. Otherwise each live line must have an item id, and the
        /// first line without one stops the save. Line numbers count only live lines, so for I1, I2
        /// (removed) and I3, a blank item on I3 is reported as line #2, the DISPORD it would get.
        /// </summary>
        private ErrorInfo ValidDb(bool DeleteIt_1)
        {
            ErrorInfo Info_Retu = new ErrorInfo();

            try
            {
                if (p_OpenMode == DoOpenMode.Delete || DeleteIt_1)
                {
                    return Info_Retu;
                }

                int Cntr = 0;
                foreach (ItemRec rec in m_colItemRec.Values)
                {
                    if (!rec.Deleted)
                    {
                        Cntr++;
                        if (string.IsNullOrWhiteSpace(rec.IRid))
                        {
                            Info_Retu.SetErrorState = ErrorInfo.ErrorStateEnum.UnRecoverableError;
                            Info_Retu.AddErrorString("Item Is Not Spciefied At Line #" + Cntr);
                            return Info_Retu;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Info_Retu.SetErrorState = ErrorInfo.ErrorStateEnum.UnRecoverableError;
                Info_Retu.AddErrorString(ex.Message +
                                         $"\nError Occurred In {nameof(DoDCRCallItem)}..{nameof(ValidDb)}().");
            }

            return Info_Retu;
        }

        /// <summary>
        /// Makes two passes over the collection before a single WriteToDatabase call: the first
        /// marks rows for removal, the second updates or adds rows for the lines that stay.
        /// </summary>
        private ErrorInfo WriteDb(string DcrCallGuid_1, bool DeleteIt_1)
        {
            DataRow row1;
            var retu = new ErrorInfo();

            try
            {
                int Cntr = 0;
                string ErrMsg;
                foreach (ItemRec rec in m_colItemRec.Values)
                {
                    // A new line has no row yet, so there is nothing to delete even if it was
                    // removed. Such a line never reaches the database.
                    if (rec.NewAdd)
                    {
                        continue;
                    }

                    // Only removed lines are deleted, unless DeleteIt_1 or Delete mode asks to
                    // delete the whole set, in which case every loaded line is deleted.
                    if (!(rec.Deleted | DeleteIt_1) && p_OpenMode != DoOpenMode.Delete)
                    {
                        continue;
                    }

                    foreach (DataRow dRow in m_dTblDCRCallItem.Rows)
                    {
                        // Rows already marked Deleted are passed over, because reading a field of
                        // a deleted DataRow throws.
                        if (dRow.RowState == DataRowState.Deleted ||
                            NullTo.Str(dRow["GUID"]) != rec.Guid)
                        {
                            continue;
                        }

                        dRow.Delete();
                        break;
                    }
                }

                // Numbering restarts, so DISPORD is rewritten as 1, 2, 3 over the surviving lines
                // in collection order, closing the gaps left by removed lines.
                Cntr = 0;
                foreach (ItemRec rec in m_colItemRec.Values)
                {
                    // Nothing is added or updated when the whole set is being deleted.
                    if (rec.Deleted || DeleteIt_1 || p_OpenMode == DoOpenMode.Delete)
                    {
                        continue;
                    }

                    row1 = null;
                    Cntr++;
                    if (rec.NewAdd)
                    {
                        row1 = m_dTblDCRCallItem.Rows.Add();
                        // The new row's key is a fresh GUID written as 32 hex digits with the
                        // hyphens removed.
                        row1["GUID"] = Guid.NewGuid().ToString().Replace("-", "");
                        row1["DCRCALLGUID"] = DcrCallGuid_1;
                    }
                    else
                    {
                        // The loop does not stop at a match, so if GUIDs repeat the last live row
                        // is used.
                        foreach (DataRow dRow in m_dTblDCRCallItem.Rows)
                        {
                            if (dRow.RowState != DataRowState.Deleted &&
                                NullTo.Str(dRow["GUID"]) == rec.Guid)
                            {
                                row1 = dRow;
                            }
                        }
                    }

                    row1["DISPORD"] = Cntr;
                    row1["IRID"] = rec.IRid;
                    row1["QTY"] = rec.Qty;
                }

                // GUID is passed as the key column. The rows' Added, Modified and Deleted states
                // set above are what differ from the loaded data.
                if (!m_dAcc.WriteToDatabase(m_dTblDCRCallItem, "DCRCALLITEM", "GUID", out ErrMsg))
                {
                    retu.SetErrorState = ErrorInfo.ErrorStateEnum.UnRecoverableError;
                    retu.AddErrorString(ErrMsg +
                                        "\nError Occurred While Trying To Write Data In DCRCALLITEM Table.");
                }
            }
            catch (Exception ex)
            {
                retu.SetErrorState = ErrorInfo.ErrorStateEnum.UnRecoverableError;
                retu.AddErrorString(ex.Message +
                                    $"\nError Occurred In {nameof(DoDCRCallItem)}..{nameof(WriteDb)}().");
            }

            return retu;
        }

        /// <summary>
        /// Returns the object to its unopened state so that OpenObj can be called again.
        /// </summary>
        private void ReInitState()
        {
            ReInitProp();
            m_dTblDCRCallItem = null;
            p_DcrCallGuid = "";
            p_OpenMode = DoOpenMode.None;
        }

        private void ReInitProp()
        {
            m_colItemRec = null;
        }

        /// <summary>
        /// Ids are "I" followed by the dictionary size plus one. Entries are never removed, so the
        /// size only grows and ids stay unique; with three entries the next id is "I4". Any
        /// failure, such as a missing collection, returns an empty string.
        /// </summary>
        private string AddIn_colItemRec()
        {
            var sIdNo = "";
            try
            {
                sIdNo = "I" + (m_colItemRec.Count + 1);
                var objRec = new ItemRec {IdNo = sIdNo, NewAdd = true};
                m_colItemRec.Add(sIdNo, objRec);
            }
            catch
            {
                sIdNo = "";
                // return default value
            }

            return sIdNo;
        }

        /// <summary>
        /// Treats a removed line the same as an unknown id, so every public accessor ignores
        /// removed lines.
        /// </summary>
        private bool GetFrom_colItemRec(string IdNo_1, out ItemRec ItemRec_Retu)
        {
            ItemRec_Retu = null;
            if (m_colItemRec.ContainsKey(IdNo_1) &&
                !m_colItemRec[IdNo_1].Deleted)
            {
                ItemRec_Retu = m_colItemRec[IdNo_1];
            }

            return ItemRec_Retu != null;
        }

        /// <summary>
        /// Refreshes the cached item name and category from IMST for the line's item id. Both are
        /// reset first, so a blank id, no match or a failed query leaves an empty name and Other,
        /// and exceptions are swallowed. Given a null connection it opens its own and closes it in
        /// finally; a connection that is passed in is left open.
        /// </summary>
        private void SetIName(ItemRec rec_1, DataAccess dAcc_1)
        {
            string Sql;
            DataTable dTbl;
            string ErrMsg;
            DataRow dRow;
            DataAccess dAcc = null;

            try
            {
                dAcc = dAcc_1 == null ? UtildAcc.GetNew_Opened_dAcc(RunTimeConfig.g_dAcc) : dAcc_1;
                rec_1.IName = "";
                rec_1.SfmItemCate = SfmItemCategoryEnum.Other;

                if (string.IsNullOrWhiteSpace(rec_1.IRid))
                {
                    return;
                }

                Sql = "SELECT INAME, SFMITEMCAT FROM IMST WHERE RID='" + rec_1.IRid.Replace("'", "''") + "'";

                if (dAcc.GetDataTable(Sql, out dTbl, out ErrMsg) && dTbl.Rows.Count > 0)
                {
                    dRow = dTbl.Rows[0];
                    rec_1.IName = NullTo.Str(dRow["INAME"]);
                    // The stored integer is cast straight to the enum without a range check.
                    rec_1.SfmItemCate = (SfmItemCategoryEnum) NullTo.Int32(dRow["SFMITEMCAT"]);
                }
            }
            catch
            {
            }
            finally
            {
                if (dAcc != dAcc_1)
                {
                    UtildAcc.ClosedAcc(dAcc);
                }
            }
        }

        /// <summary>
        /// Removes every DCRCALLITEM row of the given call in one statement and needs no open
        /// object. A null key is treated as an empty one.
        /// </summary>
        public static ErrorInfo Delete(string DcrCallGuid_1, DataAccess dAcc_1)
        {
            ErrorInfo retu = new ErrorInfo();

            try
            {
                var Sql = "DELETE FROM DCRCALLITEM WHERE DCRCALLGUID = '" + (DcrCallGuid_1 ?? "").Replace("'", "''") + "'";
                string ErrMsg;
                if (!dAcc_1.ExecuteQuery(Sql, out ErrMsg))
                {
                    retu.SetErrorState = ErrorInfo.ErrorStateEnum.UnRecoverableError;
                    retu.AddErrorString(ErrMsg);
                }
            }
            catch (Exception ex)
            {
                retu.SetErrorState = ErrorInfo.ErrorStateEnum.UnRecoverableError;
                retu.AddErrorString(ex.Message +
                                    $"\nError Occurred In {nameof(DoDCRCallItem)}.{nameof(Delete)}().");
            }

            return retu;
        }

        private class ItemRec
        {
            public string IdNo;
            public bool NewAdd;
            public bool Deleted;
            public string Guid;
            public string IRid;
            public string IName;
            public double Qty;
            public SfmItemCategoryEnum SfmItemCate;
        }
    }
}
