using System;
using System.Collections.Generic;
using System.Data;
using SelnoFen;
using WelbeNia;

namespace SynoRo.DataObj
{
    internal class DoDCRCity
    {
        private DataAccess m_dAcc;
        private DataTable m_dTblDCRCity;
        private DoOpenMode p_OpenMode;
        private string p_DcrGuid;
        private Dictionary<string, CityRec> m_colCityRec;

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

        public string IdNo(int Index_1)
        {
            int Cntr_2 = 0;
            string IdNo_Retu = "";

            foreach (CityRec rec1 in m_colCityRec.Values)
            {
                if (!rec1.Deleted)
                {
                    Cntr_2++;
                }

                if (Cntr_2 == Index_1)
                {
                    IdNo_Retu = rec1.IdNo;
                    break;
                }
            }

            return IdNo_Retu;
        }

        public string Add()
        {
            return AddIn_colCityRec();
        }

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

        public string getCityRid(string IdNo_1)
        {
            CityRec rec_1;
            if (!GetFrom_colCityRec(IdNo_1, out rec_1))
            {
                return "";
            }

            return rec_1.CityRid;
        }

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

        public bool getNightHolt(string IdNo_1)
        {
            CityRec rec_1;
            if (!GetFrom_colCityRec(IdNo_1, out rec_1))
            {
                return false;
            }

            return rec_1.NightHolt == 1;
        }

        public void setNightHolt(string IdNo_1, bool value_1)
        {
            CityRec rec_1;
            if (!GetFrom_colCityRec(IdNo_1, out rec_1))
            {
                return;
            }

            rec_1.NightHolt = value_1 ? 1 : 0;
        }

        public bool getNotWorked(string IdNo_1)
        {
            CityRec rec_1;
            if (!GetFrom_colCityRec(IdNo_1, out rec_1))
            {
                return false;
            }

            return rec_1.NotWorked == 1;
        }

        public void setNotWorked(string IdNo_1, bool value_1)
        {
            CityRec rec_1;
            if (!GetFrom_colCityRec(IdNo_1, out rec_1))
            {
                return;
            }

            rec_1.NotWorked = value_1 ? 1 : 0;
        }

        public ErrorInfo OpenObj(DoOpenMode OpenMode_1, string DcrGuid_1, DataAccess dAcc_1)
        {
            ErrorInfo Info_Retu = new ErrorInfo();

            try
            {
                if (OpenMode_1 == DoOpenMode.None || !Enum.IsDefined(typeof(DoOpenMode), OpenMode_1))
                {
                    Info_Retu.SetErrorState = ErrorInfo.ErrorStateEnum.UnRecoverableError;
                    Info_Retu.AddErrorString("Requested OpenMode Is Invalid.");
                    return Info_Retu;
                }

                if (p_OpenMode != DoOpenMode.None)
                {
                    Info_Retu.SetErrorState = ErrorInfo.ErrorStateEnum.UnRecoverableError;
                    Info_Retu.AddErrorString("Object Is Already Opened.");
                    return Info_Retu;
                }

                m_dAcc = dAcc_1;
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
                m_dTblDCRCity = null;
            }

            return Info_Retu;
        }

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

        private ErrorInfo FillProp()
        {
            ErrorInfo Info_Retu = new ErrorInfo();

            try
            {
                m_colCityRec = new Dictionary<string, CityRec>();
                Info_Retu = GetRecords();
                if (Info_Retu.GetErrorState != ErrorInfo.ErrorStateEnum.NoError)
                {
                    return Info_Retu;
                }

                string IdNo_1;
                CityRec rec1_1;
                foreach (DataRow row1 in m_dTblDCRCity.Rows)
                {
                    IdNo_1 = AddIn_colCityRec();
                    if (string.IsNullOrWhiteSpace(IdNo_1))
                    {
                        Info_Retu.SetErrorState = ErrorInfo.ErrorStateEnum.UnRecoverableError;
                        Info_Retu.AddErrorString("Can't Add Element In City Collection.");
                        return Info_Retu;
                    }

                    rec1_1 = m_colCityRec[IdNo_1];
                    rec1_1.NewAdd = false;
                    rec1_1.Deleted = false;
                    rec1_1.Guid = NullTo.Str(row1["GUID"]);
                    rec1_1.CityRid = NullTo.Str(row1["CITYRID"]);
                    rec1_1.NightHolt = NullTo.Int32(row1["NIGHTHOLT"]);
                    rec1_1.NotWorked = NullTo.Int32(row1["NOTWORKED"]);

                    SetCityName(rec1_1, m_dAcc);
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

        private ErrorInfo GetRecords()
        {
            string Sql_1;
            string ErrMsg_1;
            string DcrGuid_1;
            ErrorInfo Info_Retu = new ErrorInfo();

            try
            {
                DcrGuid_1 = string.IsNullOrWhiteSpace(p_DcrGuid) ? "_X1234_" : p_DcrGuid;
                Sql_1 = "SELECT * FROM DCRCITY " +
                        "WHERE DCRGUID='" + DcrGuid_1.Replace("'", "''") + "' " +
                        "Order By DISPORD";
                if (!m_dAcc.GetDataTable(Sql_1, out m_dTblDCRCity, out ErrMsg_1))
                {
                    Info_Retu.SetErrorState = ErrorInfo.ErrorStateEnum.UnRecoverableError;
                    Info_Retu.AddErrorString(ErrMsg_1 +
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

        private ErrorInfo ValidDb(bool DeleteIt_1)
        {
            ErrorInfo Info_Retu = new ErrorInfo();

            try
            {
                if (p_OpenMode == DoOpenMode.Delete || DeleteIt_1)
                {
                    return Info_Retu;
                }

                const int IndVal_2 = 0;
                int Cntr_2 = IndVal_2;
                foreach (CityRec rec1_1 in m_colCityRec.Values)
                {
                    if (!rec1_1.Deleted)
                    {
                        Cntr_2++;
                        if (string.IsNullOrWhiteSpace(rec1_1.CityRid))
                        {
                            Info_Retu.SetErrorState = ErrorInfo.ErrorStateEnum.UnRecoverableError;
                            Info_Retu.AddErrorString("City Is Not Spciefied At Line #" + Cntr_2);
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

        private ErrorInfo WriteDb(string DcrGuid_1, bool DeleteIt_1)
        {
            DataRow row1;
            const int IndVal_3 = 0;
            var retu = new ErrorInfo();

            try
            {
                int Cntr_3 = IndVal_3;
                string ErrMsg_3;
                foreach (CityRec rec1_1 in m_colCityRec.Values)
                {
                    if (rec1_1.NewAdd)
                    {
                        continue;
                    }

                    if (!(rec1_1.Deleted | DeleteIt_1) && p_OpenMode != DoOpenMode.Delete)
                    {
                        continue;
                    }

                    foreach (DataRow row_4 in m_dTblDCRCity.Rows)
                    {
                        if (row_4.RowState == DataRowState.Deleted ||
                            NullTo.Str(row_4["GUID"]) != rec1_1.Guid)
                        {
                            continue;
                        }

                        row_4.Delete();
                        break;
                    }
                }

                Cntr_3 = IndVal_3;
                foreach (CityRec rec1_1 in m_colCityRec.Values)
                {
                    if (rec1_1.Deleted || DeleteIt_1 || p_OpenMode == DoOpenMode.Delete)
                    {
                        continue;
                    }

                    row1 = null;
                    Cntr_3++;
                    if (rec1_1.NewAdd)
                    {
                        row1 = m_dTblDCRCity.Rows.Add();
                        row1["GUID"] = Guid.NewGuid().ToString().Replace("-", "");
                        row1["DCRGUID"] = DcrGuid_1;
                    }
                    else
                    {
                        foreach (DataRow row_4 in m_dTblDCRCity.Rows)
                        {
                            if (row_4.RowState != DataRowState.Deleted &&
                                NullTo.Str(row_4["GUID"]) == rec1_1.Guid)
                            {
                                row1 = row_4;
                            }
                        }
                    }

                    row1["DISPORD"] = Cntr_3;
                    row1["CITYRID"] = rec1_1.CityRid;
                    row1["NIGHTHOLT"] = rec1_1.NightHolt;
                    row1["NOTWORKED"] = rec1_1.NotWorked;
                }

                if (!m_dAcc.WriteToDatabase(m_dTblDCRCity, "DCRCITY", "GUID", out ErrMsg_3))
                {
                    retu.SetErrorState = ErrorInfo.ErrorStateEnum.UnRecoverableError;
                    retu.AddErrorString(ErrMsg_3 +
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

        private string AddIn_colCityRec()
        {
            var scrapVar_0 = "";
            try
            {
                scrapVar_0 = "I" + (m_colCityRec.Count + 1);
                var objRec_1 = new CityRec {IdNo = scrapVar_0, NewAdd = true};
                m_colCityRec.Add(scrapVar_0, objRec_1);
            }
            catch
            {
                scrapVar_0 = "";
                // return default value
            }

            return scrapVar_0;
        }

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

        private void SetCityName(CityRec cRec_1, DataAccess dAcc_1)
        {
            string Sql_2;
            DataTable dTbl_2;
            string ErrMsg_2;
            DataRow tmpRow_2;
            DataAccess dAcc_tmp_2 = null;

            try
            {
                dAcc_tmp_2 = dAcc_1 == null ? UtildAcc.GetNew_Opened_dAcc(RunTimeConfig.g_dAcc) : dAcc_1;
                cRec_1.CityName = "";

                if (string.IsNullOrWhiteSpace(cRec_1.CityRid))
                {
                    return;
                }

                Sql_2 = "SELECT CITYNAME FROM CITYMST WHERE RID='" + cRec_1.CityRid.Replace("'", "''") + "'";

                if (dAcc_tmp_2.GetDataTable(Sql_2, out dTbl_2, out ErrMsg_2) && dTbl_2.Rows.Count > 0)
                {
                    tmpRow_2 = dTbl_2.Rows[0];
                    cRec_1.CityName = NullTo.Str(tmpRow_2["CITYNAME"]);
                }
            }
            catch
            {
            }
            finally
            {
                if (dAcc_tmp_2 != dAcc_1)
                {
                    UtildAcc.ClosedAcc(dAcc_tmp_2);
                }
            }
        }

        public static ErrorInfo Delete(string DcrGuid_1, DataAccess dAcc_1)
        {
            ErrorInfo retu = new ErrorInfo();

            try
            {
                var Sql_2 = "DELETE FROM DCRCITY WHERE DCRGUID = '" + (DcrGuid_1 ?? "").Replace("'", "''") + "'";
                string ErrMsg_2;
                if (!dAcc_1.ExecuteQuery(Sql_2, out ErrMsg_2))
                {
                    retu.SetErrorState = ErrorInfo.ErrorStateEnum.UnRecoverableError;
                    retu.AddErrorString(ErrMsg_2);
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
