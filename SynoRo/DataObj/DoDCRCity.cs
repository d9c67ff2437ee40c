/*
 * Holds the city lines of one DCR in memory, each with NightHolt and NotWorked flags, and writes
 * them back to the DCRCITY table. OpenObj reads the DCR's rows through GetRecords and FillProp
 * into a dictionary of CityRec keyed by ids such as "I1". Callers then read and change lines by
 * id, and Remove only flags a line as deleted. SaveObj reads the rows again and uses ValidDb to
 * check that every live line names a city, and WriteDb then deletes, updates and inserts DataRows
 * before one WriteToDatabase call. City names are fetched from CITYMST whenever a city id is
 * loaded or set, and CloseObj resets everything so the object can be opened again.
 */
using System;
using System.Collections.Generic;
using System.Data;
using SelnoFen;
using WelbeNia;

namespace SynoRo.DataObj
{
    internal class DoDCRCity
    {
        /// <summary>
        /// Connection used to read and write DCRCITY. It is replaced by the one passed to OpenObj
        /// and again by the one passed to SaveObj, and name lookups during FillProp share it.
        /// </summary>
        private DataAccess m_dAcc;
        /// <summary>
        /// Holds loaded DCRCITY rows only during OpenObj and SaveObj, because their finally blocks
        /// null it, so each save starts from a new read.
        /// </summary>
        private DataTable m_dTblDCRCity;
        /// <summary>
        /// Stays None until a successful OpenObj and returns to None on CloseObj. OpenObj requires
        /// None, and SaveObj requires anything else.
        /// </summary>
        private DoOpenMode p_OpenMode;
        /// <summary>
        /// DCR key used by GetRecords. It remains empty for an object opened in Add mode.
        /// </summary>
        private string p_DcrGuid;
        /// <summary>
        /// City lines keyed by IdNo. Removal only sets Deleted and never takes an entry out, so the
        /// generated ids never repeat.
        /// </summary>
        private Dictionary<string, CityRec> m_colCityRec;

        /// <summary>
        /// Only lines not flagged Deleted are counted. The collection must exist, which holds only
        /// between OpenObj and CloseObj.
        /// </summary>
        public int Count()
        {
            int retu_Count = 0;
            foreach (CityRec rec1 in m_colCityRec.Values)
            {
                if (!rec1.Deleted)
                {
                    retu_Count++;
                }
            }

            return retu_Count;
        }

        /// <summary>
        /// Returns the IdNo at a 1-based position counting live lines only. With I1, I2 (removed)
        /// and I3, position 2 yields "I3"; a position beyond the live lines yields an empty string.
        /// </summary>
        public string IdNo(int Index_1)
        {
            int Cntr = 0;
            string IdNo_Retu = "";

            foreach (CityRec rec1 in m_colCityRec.Values)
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
        /// Adds an empty line flagged NewAdd and returns its id, or an empty string if the
        /// collection does not exist.
        /// </summary>
        public string Add()
        {
            return AddIn_colCityRec();
        }

        /// <summary>
        /// Soft delete: the line stays in the dictionary so WriteDb can later delete its row by
        /// Guid. Returns false for an unknown id or a line already removed.
        /// </summary>
        public bool Remove(string IdNo_1)
        {
            CityRec rec_1;
            if (!GetFrom_colCityRec(IdNo_1, out rec_1))
            {
                return false;
            }

            rec_1.Deleted = true;
            return true;
        }

        /// <summary>
        /// As with every accessor here, unknown and removed ids yield a default value, never an
        /// exception.
        /// </summary>
        public string getCityRid(string IdNo_1)
        {
            CityRec rec_1;
            if (!GetFrom_colCityRec(IdNo_1, out rec_1))
            {
                return "";
            }

            return rec_1.CityRid;
        }

        /// <summary>
        /// Setting the city id re-reads the city name immediately. The null connection argument
        /// makes SetCityName use its own short-lived connection.
        /// </summary>
        public void setCityRid(string IdNo_1, string value_1)
        {
            CityRec rec_1;
            if (!GetFrom_colCityRec(IdNo_1, out rec_1))
            {
                return;
            }

            rec_1.CityRid = value_1;
            SetCityName(rec_1, null);
        }

        public string getCityName(string IdNo_1)
        {
            CityRec rec_1;
            if (!GetFrom_colCityRec(IdNo_1, out rec_1))
            {
                return "";
            }

            return rec_1.CityName;
        }

        /// <summary>
        /// True only when the stored value is exactly 1. Any other number loaded from the database,
        /// such as 2, reads as false.
        /// </summary>
        public bool getNightHolt(string IdNo_1)
        {
            CityRec rec_1;
            if (!GetFrom_colCityRec(IdNo_1, out rec_1))
            {
                return false;
            }

            return rec_1.NightHolt == 1;
        }

        /// <summary>
        /// Stored as 1 or 0, the integer form written to the NIGHTHOLT column.
        /// </summary>
        public void setNightHolt(string IdNo_1, bool value_1)
        {
            CityRec rec_1;
            if (!GetFrom_colCityRec(IdNo_1, out rec_1))
            {
                return;
            }

            rec_1.NightHolt = value_1 ? 1 : 0;
        }

        /// <summary>
        /// Same rule as getNightHolt: only a stored 1 reads as true.
        /// </summary>
        public bool getNotWorked(string IdNo_1)
        {
            CityRec rec_1;
            if (!GetFrom_colCityRec(IdNo_1, out rec_1))
            {
                return false;
            }

            return rec_1.NotWorked == 1;
        }

        /// <summary>
        /// Stored as 1 or 0 for the NOTWORKED column, and ignored for unknown or removed ids.
        /// </summary>
        public void setNotWorked(string IdNo_1, bool value_1)
        {
            CityRec rec_1;
            if (!GetFrom_colCityRec(IdNo_1, out rec_1))
            {
                return;
            }

            rec_1.NotWorked = value_1 ? 1 : 0;
        }

        /// <summary>
        /// Loads the DCR's city lines and marks the object open. Failures come back in the returned
        /// ErrorInfo, not as exceptions.
        /// </summary>
        public ErrorInfo OpenObj(DoOpenMode OpenMode_1, string DcrGuid_1, DataAccess dAcc_1)
        {
            ErrorInfo Info_Retu = new ErrorInfo();

            try
            {
                // Rejects None, and rejects any integer cast to DoOpenMode that is not a declared
                // member.
                if (OpenMode_1 == DoOpenMode.None || !Enum.IsDefined(typeof(DoOpenMode), OpenMode_1))
                {
                    Info_Retu.SetErrorState = ErrorInfo.ErrorStateEnum.UnRecoverableError;
                    Info_Retu.AddErrorString("Requested OpenMode Is Invalid.");
                    return Info_Retu;
                }

                // The object cannot be opened twice without an intervening CloseObj.
                if (p_OpenMode != DoOpenMode.None)
                {
                    Info_Retu.SetErrorState = ErrorInfo.ErrorStateEnum.UnRecoverableError;
                    Info_Retu.AddErrorString("Object Is Already Opened.");
                    return Info_Retu;
                }

                m_dAcc = dAcc_1;
                // In Add mode DcrGuid_1 is not required and the key stays empty. The key for
                // inserted rows is supplied later to SaveObj.
                p_DcrGuid = "";
                if (OpenMode_1 != DoOpenMode.Add)
                {
                    if (string.IsNullOrWhiteSpace(DcrGuid_1))
                    {
                        Info_Retu.SetErrorState = ErrorInfo.ErrorStateEnum.UnRecoverableError;
                        Info_Retu.AddErrorString("DCR Key Value Is Not Specified.");
                        return Info_Retu;
                    }

                    p_DcrGuid = DcrGuid_1;
                }

                Info_Retu = FillProp();
                // p_OpenMode is set only after this succeeds, so a failed load leaves the object
                // unopened and OpenObj may be called again.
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
                                         $"\nError Occurred In {nameof(DoDCRCity)}.{nameof(OpenObj)}().");
            }
            finally
            {
                // Runs on success and failure alike; only the CityRec collection outlives the
                // call.
                m_dTblDCRCity = null;
            }

            return Info_Retu;
        }

        /// <summary>
        /// Persists the lines under DcrGuid_1, or deletes every loaded line when DeleteIt_1 is set
        /// or the object was opened in Delete mode. GetRecords, ValidDb and WriteDb run in that
        /// order, and the first error ends the save.
        /// </summary>
        public ErrorInfo SaveObj(string DcrGuid_1, bool DeleteIt_1, DataAccess dAcc_1)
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


                if (string.IsNullOrWhiteSpace(DcrGuid_1))
                {
                    Info_Retu.SetErrorState = ErrorInfo.ErrorStateEnum.UnRecoverableError;
                    Info_Retu.AddErrorString("DCR Guid Is Not Passed.");
                    return Info_Retu;
                }

                m_dAcc = dAcc_1;
                // The re-read uses the key stored at open, not DcrGuid_1, so existing lines can be
                // matched to their rows by Guid.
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

                // DcrGuid_1 is written only into rows inserted for new lines.
                Info_Retu = WriteDb(DcrGuid_1, DeleteIt_1);
                if (Info_Retu.GetErrorState != ErrorInfo.ErrorStateEnum.NoError)
                {
                    return Info_Retu;
                }
            }
            catch (Exception ex)
            {
                Info_Retu.SetErrorState = ErrorInfo.ErrorStateEnum.UnRecoverableError;
                Info_Retu.AddErrorString(ex.Message +
                                         $"\nError Occurred In {nameof(DoDCRCity)}.{nameof(SaveObj)}().");
            }
            finally
            {
                m_dTblDCRCity = null;
            }

            return Info_Retu;
        }

        /// <summary>
        /// The result is always no-error. An unopened object is left as is, and exceptions during
        /// the reset are swallowed.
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
        /// Builds a fresh collection from the DCR's rows. Each row becomes I1, I2 and so on in
        /// DISPORD order, with NewAdd cleared.
        /// </summary>
        private ErrorInfo FillProp()
        {
            ErrorInfo Info_Retu = new ErrorInfo();

            try
            {
                // Created before the read, so even a failed read leaves an empty collection
                // behind.
                m_colCityRec = new Dictionary<string, CityRec>();
                Info_Retu = GetRecords();
                if (Info_Retu.GetErrorState != ErrorInfo.ErrorStateEnum.NoError)
                {
                    return Info_Retu;
                }

                string sIdNo;
                CityRec rec;
                foreach (DataRow row1 in m_dTblDCRCity.Rows)
                {
                    sIdNo = AddIn_colCityRec();
                    if (string.IsNullOrWhiteSpace(sIdNo))
                    {
                        Info_Retu.SetErrorState = ErrorInfo.ErrorStateEnum.UnRecoverableError;
                        Info_Retu.AddErrorString("Can't Add Element In City Collection.");
                        return Info_Retu;
                    }

                    rec = m_colCityRec[sIdNo];
                    // With NewAdd false the line is linked to its existing row, so WriteDb updates
                    // or deletes that row instead of inserting a new one.
                    rec.NewAdd = false;
                    rec.Deleted = false;
                    rec.Guid = NullTo.Str(row1["GUID"]);
                    rec.CityRid = NullTo.Str(row1["CITYRID"]);
                    // The flags are kept as the loaded integers until a setter replaces them with
                    // 1 or 0.
                    rec.NightHolt = NullTo.Int32(row1["NIGHTHOLT"]);
                    rec.NotWorked = NullTo.Int32(row1["NOTWORKED"]);

                    // Reuses the open connection rather than having each lookup open its own.
                    SetCityName(rec, m_dAcc);
                }
            }
            catch (Exception ex)
            {
                Info_Retu.SetErrorState = ErrorInfo.ErrorStateEnum.UnRecoverableError;
                Info_Retu.AddErrorString(ex.Message +
                                         $"\nError Occurred In {nameof(DoDCRCity)}.{nameof(FillProp)}().");
            }

            return Info_Retu;
        }

        /// <summary>
        /// Loads the rows of the stored DCR key into m_dTblDCRCity, ordered by DISPORD, with single
        /// quotes in the key doubled inside the SQL literal.
        /// </summary>
        private ErrorInfo GetRecords()
        {
            string Sql;
            string ErrMsg;
            string DcrGuid;
            ErrorInfo Info_Retu = new ErrorInfo();

            try
            {
                // An empty stored key, as in Add mode, is replaced by a fixed literal. The SELECT
                // * still returns a table shaped like DCRCITY, which WriteDb needs for adding
                // rows.
                DcrGuid = string.IsNullOrWhiteSpace(p_DcrGuid) ? "_X1234_" : p_DcrGuid;
                Sql = "SELECT * FROM DCRCITY " +
                        "WHERE DCRGUID='" + DcrGuid.Replace("'", "''") + "' " +
                        "Order By DISPORD";
                if (!m_dAcc.GetDataTable(Sql, out m_dTblDCRCity, out ErrMsg))
                {
                    Info_Retu.SetErrorState = ErrorInfo.ErrorStateEnum.UnRecoverableError;
                    Info_Retu.AddErrorString(ErrMsg +
                                             "\nError Occurred While Trying To Retrieve DCR City Records.");
                    return Info_Retu;
                }
            }
            catch (Exception ex)
            {
                Info_Retu.SetErrorState = ErrorInfo.ErrorStateEnum.UnRecoverableError;
                Info_Retu.AddErrorString(ex.Message +
                                         $"\nError Occurred In {nameof(DoDCRCity)}.{nameof(GetRecords)}().");
            }

            return Info_Retu;
        }

        /// <summary>
        /// Does nothing when deleting. Otherwise every live line needs a city id, and the first
        /// blank one ends the save. The reported line number counts live lines only: with I1, I2
        /// (removed) and I3, a blank city on I3 is line #2, the DISPORD it would be given.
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
                foreach (CityRec rec in m_colCityRec.Values)
                {
                    if (!rec.Deleted)
                    {
                        Cntr++;
                        if (string.IsNullOrWhiteSpace(rec.CityRid))
                        {
                            Info_Retu.SetErrorState = ErrorInfo.ErrorStateEnum.UnRecoverableError;
                            Info_Retu.AddErrorString("City Is Not Spciefied At Line #" + Cntr);
                            return Info_Retu;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Info_Retu.SetErrorState = ErrorInfo.ErrorStateEnum.UnRecoverableError;
                Info_Retu.AddErrorString(ex.Message +
                                         $"\nError Occurred In {nameof(DoDCRCity)}.{nameof(ValidDb)}().");
            }

            return Info_Retu;
        }

        /// <summary>
        /// First pass marks rows for deletion, second pass updates or inserts rows for the kept
        /// lines, then the whole table is written at once.
        /// </summary>
        private ErrorInfo WriteDb(string DcrGuid_1, bool DeleteIt_1)
        {
            DataRow row1;
            var retu = new ErrorInfo();

            try
            {
                int Cntr = 0;
                string ErrMsg;
                foreach (CityRec rec in m_colCityRec.Values)
                {
                    // Lines added in memory have no row to delete, so a new line that was removed
                    // is simply never written.
                    if (rec.NewAdd)
                    {
                        continue;
                    }

                    // Deletes a loaded line's row when the line was removed, or every loaded
                    // line's row when DeleteIt_1 or Delete mode is in force.
                    if (!(rec.Deleted | DeleteIt_1) && p_OpenMode != DoOpenMode.Delete)
                    {
                        continue;
                    }

                    foreach (DataRow dRow in m_dTblDCRCity.Rows)
                    {
                        // Fields of a DataRow already marked Deleted cannot be read without an
                        // exception, so such rows are skipped first.
                        if (dRow.RowState == DataRowState.Deleted ||
                            NullTo.Str(dRow["GUID"]) != rec.Guid)
                        {
                            continue;
                        }

                        dRow.Delete();
                        break;
                    }
                }

                // Restarting the counter gives the kept lines DISPORD 1, 2, 3 in collection order,
                // with no gaps where lines were removed.
                Cntr = 0;
                foreach (CityRec rec in m_colCityRec.Values)
                {
                    // When the whole set is being deleted, nothing is written back.
                    if (rec.Deleted || DeleteIt_1 || p_OpenMode == DoOpenMode.Delete)
                    {
                        continue;
                    }

                    row1 = null;
                    Cntr++;
                    if (rec.NewAdd)
                    {
                        row1 = m_dTblDCRCity.Rows.Add();
                        // The new key is a fresh GUID as 32 hex digits without hyphens.
                        row1["GUID"] = Guid.NewGuid().ToString().Replace("-", "");
                        row1["DCRGUID"] = DcrGuid_1;
                    }
                    else
                    {
                        // No break after a match, so the last live row with that GUID is the one
                        // updated.
                        foreach (DataRow dRow in m_dTblDCRCity.Rows)
                        {
                            if (dRow.RowState != DataRowState.Deleted &&
                                NullTo.Str(dRow["GUID"]) == rec.Guid)
                            {
                                row1 = dRow;
                            }
                        }
                    }

                    row1["DISPORD"] = Cntr;
                    row1["CITYRID"] = rec.CityRid;
                    row1["NIGHTHOLT"] = rec.NightHolt;
                    row1["NOTWORKED"] = rec.NotWorked;
                }

                // GUID is given as the key column. The rows' Added, Modified and Deleted states
                // set in the passes above describe the changes.
                if (!m_dAcc.WriteToDatabase(m_dTblDCRCity, "DCRCITY", "GUID", out ErrMsg))
                {
                    retu.SetErrorState = ErrorInfo.ErrorStateEnum.UnRecoverableError;
                    retu.AddErrorString(ErrMsg +
                                        "\nError Occurred While Trying To Write Data In DCRCITY Table.");
                }
            }
            catch (Exception ex)
            {
                retu.SetErrorState = ErrorInfo.ErrorStateEnum.UnRecoverableError;
                retu.AddErrorString(ex.Message +
                                    $"\nError Occurred In {nameof(DoDCRCity)}.{nameof(WriteDb)}().");
            }

            return retu;
        }

        /// <summary>
        /// Clears collection, table, key and mode so the object counts as unopened again.
        /// </summary>
        private void ReInitState()
        {
            ReInitProp();
            m_dTblDCRCity = null;
            p_DcrGuid = "";
            p_OpenMode = DoOpenMode.None;
        }

        private void ReInitProp()
        {
            m_colCityRec = null;
        }

        /// <summary>
        /// The id is "I" plus one more than the dictionary size; entries are never removed, so four
        /// existing entries give "I5". On any failure, such as a null collection, an empty string
        /// is returned.
        /// </summary>
        private string AddIn_colCityRec()
        {
            var sIdNo = "";
            try
            {
                sIdNo = "I" + (m_colCityRec.Count + 1);
                var objRec = new CityRec {IdNo = sIdNo, NewAdd = true};
                m_colCityRec.Add(sIdNo, objRec);
            }
            catch
            {
                sIdNo = "";
                // return default value
            }

            return sIdNo;
        }

        /// <summary>
        /// Removed lines are reported as not found, which is why every public accessor ignores
        /// them.
        /// </summary>
        private bool GetFrom_colCityRec(string IdNo_1, out CityRec CityRec_Retu)
        {
            CityRec_Retu = null;
            if (m_colCityRec.ContainsKey(IdNo_1) &&
                !m_colCityRec[IdNo_1].Deleted)
            {
                CityRec_Retu = m_colCityRec[IdNo_1];
            }

            return CityRec_Retu != null;
        }

        /// <summary>
        /// Looks up the city name in CITYMST for the line's city id. The name is cleared first, so
        /// a blank id, no matching row or a failed query leaves it empty, and exceptions are
        /// swallowed. A null connection argument makes it open its own and close it in finally; a
        /// passed connection is left open.
        /// </summary>
        private void SetCityName(CityRec cRec_1, DataAccess dAcc_1)
        {
            string Sql;
            DataTable dTbl;
            string ErrMsg;
            DataRow dRow;
            DataAccess dAcc = null;

            try
            {
                dAcc = dAcc_1 == null ? UtildAcc.GetNew_Opened_dAcc(RunTimeConfig.g_dAcc) : dAcc_1;
                cRec_1.CityName = "";

                if (string.IsNullOrWhiteSpace(cRec_1.CityRid))
                {
                    return;
                }

                Sql = "SELECT CITYNAME FROM CITYMST WHERE RID='" + cRec_1.CityRid.Replace("'", "''") + "'";

                if (dAcc.GetDataTable(Sql, out dTbl, out ErrMsg) && dTbl.Rows.Count > 0)
                {
                    dRow = dTbl.Rows[0];
                    cRec_1.CityName = NullTo.Str(dRow["CITYNAME"]);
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
        /// Deletes all DCRCITY rows of the given DCR in one statement, with no need for an open
        /// object. A null key is treated as empty.
        /// </summary>
        public static ErrorInfo Delete(string DcrGuid_1, DataAccess dAcc_1)
        {
            ErrorInfo retu = new ErrorInfo();

            try
            {
                var Sql = "DELETE FROM DCRCITY WHERE DCRGUID = '" + (DcrGuid_1 ?? "").Replace("'", "''") + "'";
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
                                    $"\nError Occurred In {nameof(DoDCRCity)}.{nameof(Delete)}().");
            }

            return retu;
        }

        private class CityRec
        {
            public string IdNo;
            public bool NewAdd;
            public bool Deleted;
            public string Guid;
            public string CityRid;
            public string CityName;
            public int NightHolt;
            public int NotWorked;
        }
    }
}
