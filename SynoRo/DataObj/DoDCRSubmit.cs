/*
 * Checks a DCR against its tour plan and city rules, and stamps it as submitted. SubmitIt first
 * loads three tables into fields that the later steps share: the DCR header joined with its cities
 * in display order, the distinct cities of its calls, and the MP rows for the same date. ValidDb,
 * ValidDb_City and ValidDb_CityWiseCall then run in turn, and the first error stops the sequence.
 * Only when all of them pass does WriteDb set SUBMITDATE and the update flag in a transaction and
 * return the time it used. The city rules depend on the WORKAT value and are checked against
 * per-city tallies built by GetListOfCityInfo.
 */
using SelnoFen;
using WelbeNia;
using System;
using System.Collections.Generic;
using System.Data;

namespace SynoRo.DataObj
{
    public class DoDCRSubmit
    {
        /// <summary>
        /// Tally for one distinct city across the DCR's city rows: how many rows name it, whether
        /// it appears in the first or last row, whether it is a headquarters city, and how many of
        /// its rows carry a night halt.
        /// </summary>
        class CityInfoClass
        {
            public string CityRid;
            public string CityName;
            public int Count;
            public bool IsFirst;
            public bool IsLast;
            public bool IsHqCity;
            public int NightHaltCount;
        }

        /// <summary>
        /// Key of the DCR being submitted, set at the start of SubmitIt and quoted into every
        /// query.
        /// </summary>
        private string m_DcrGuid;
        private DateTime m_DcrDate;
        /// <summary>
        /// One row per DCR city, ordered by DCRCITY.DISPORD, with the header columns repeated on
        /// every row. If the DCR has no cities, the left joins yield a single row whose city
        /// columns are null.
        /// </summary>
        private DataTable m_dTblDcr;
        /// <summary>
        /// Distinct city names taken from the DCR's calls, each from either the doctor master or
        /// the chemist master.
        /// </summary>
        private DataTable m_dTblDcrCallCity;
        /// <summary>
        /// MP rows for the DCR's date. There is one row per MPCITY entry, or a single row with a
        /// null CITYRID when the plan has no cities.
        /// </summary>
        private DataTable m_dTblMp;
        /// <summary>
        /// Opened in SubmitIt, shared by GetRecords and WriteDb, and closed in SubmitIt's finally
        /// block.
        /// </summary>
        private DataAccess m_dAcc;

        #region [ Methods - Public ]

        /// <summary>
        /// SubmitDate_Retu stays null unless every validation passes and WriteDb commits.
        /// </summary>
        public ErrorInfo SubmitIt(string DcrGuid_1, out DateTime? SubmitDate_Retu)
        {
            ErrorInfo loErr = new ErrorInfo();
            SubmitDate_Retu = null;
            try
            {
                m_DcrGuid = DcrGuid_1;
                m_dAcc = UtildAcc.GetNew_Opened_dAcc(RunTimeConfig.g_dAcc);
                loErr = GetRecords();
                if (loErr.GetErrorState != ErrorInfo.ErrorStateEnum.NoError)
                    return loErr;
                loErr = ValidDb();
                if (loErr.GetErrorState != ErrorInfo.ErrorStateEnum.NoError)
                    return loErr;
                loErr = ValidDb_City();
                if (loErr.GetErrorState != ErrorInfo.ErrorStateEnum.NoError)
                    return loErr;
                loErr = ValidDb_CityWiseCall();
                if (loErr.GetErrorState != ErrorInfo.ErrorStateEnum.NoError)
                    return loErr;
                loErr = WriteDb(out SubmitDate_Retu);
                if (loErr.GetErrorState != ErrorInfo.ErrorStateEnum.NoError)
                    return loErr;
                return loErr;
            }
            catch (Exception ex)
            {
                loErr.SetErrorState = ErrorInfo.ErrorStateEnum.UnRecoverableError;
                loErr.AddErrorString(ex.Message + "\nError Occurred In DoDCRSubmit.SubmitIt().");
                return loErr;
            }
            finally
            {
                UtildAcc.ClosedAcc(ref m_dAcc);
            }
        }

        #endregion [ Methods - Public ] End

        #region [ Methods - Private ]

        /// <summary>
        /// Runs three queries and stores their results in the fields. Any query failure, or a
        /// missing DCR, stops the sequence before the next query runs.
        /// </summary>
        private ErrorInfo GetRecords()
        {
            ErrorInfo loErr = new ErrorInfo();
            try
            {
                string sSql = "SELECT DCR.POSTRID, DCR.ACDATE, DCR.WORKAT, DCR.WTRID, WTMST.WTCATE, DCR.CHANGEREASON,"
                            + "       CITYMST.RID AS CITYRID, DCRCITY.NIGHTHOLT, CITYMST.CITYNAME, CITYMST.ISHQCITY "
                            + "  FROM DCR "
                            + "  INNER JOIN WTMST ON (DCR.WTRID = WTMST.RID) "
                            + "  LEFT JOIN DCRCITY ON (DCR.GUID = DCRCITY.DCRGUID)"
                            + "  LEFT JOIN CITYMST ON (DCRCITY.CITYRID = CITYMST.RID) "
                            + " WHERE DCR.GUID = '" + (m_DcrGuid ?? "").Replace("'", "''") + "' Order By DCRCITY.DISPORD";
                string sErrMsg = "";
                if (!m_dAcc.GetDataTable(sSql, out m_dTblDcr, out sErrMsg))
                {
                    loErr.SetErrorState = ErrorInfo.ErrorStateEnum.UnRecoverableError;
                    loErr.AddErrorString(sErrMsg + "\nError Occurred While Trying To Retrieve DCR Record.");
                    return loErr;
                }
                // An empty result means the key matched no DCR, or the DCR's WTRID has no WTMST
                // row, because WTMST is joined with an inner join.
                if (m_dTblDcr.Rows.Count <= 0)
                {
                    loErr.SetErrorState = ErrorInfo.ErrorStateEnum.UnRecoverableError;
                    loErr.AddErrorString("DCR Not Found In Database.");
                    return loErr;
                }
                DataRow dRow;
                dRow = m_dTblDcr.Rows[0];
                string sPostRid = NullTo.Str(dRow["POSTRID"]);
                // The DCR date is formatted as yyyy-MM-dd to build the string literal compared
                // with MP.ACDATE below.
                string sAcDate = NullTo.DateTime(dRow["ACDATE"]).ToString("yyyy-MM-dd");
                // The CASE takes the doctor's city when the call's DRRID matched a doctor, and
                // otherwise the chemist's city. Calls that match neither master are excluded by
                // the final condition.
                sSql = "SELECT DISTINCT CASE WHEN DM.RID IS NULL THEN CM.CITY ELSE DM.CITY END AS CITYNAME "
                 + " FROM DCR "
                 + " INNER JOIN DCRCALL DC ON (DCR.GUID = DC.DCRGUID) "
                 + " LEFT JOIN DRMST DM ON (DC.DRRID = DM.RID) "
                 + " LEFT JOIN CHEMMST CM ON (DC.CHEMRID = CM.RID) "
                 + " WHERE DCR.GUID = '" + (m_DcrGuid ?? "").Replace("'", "''") + "' AND "
                 + " (DM.RID IS NOT NULL OR CM.RID IS NOT NULL)";
                if (!m_dAcc.GetDataTable(sSql, out m_dTblDcrCallCity, out sErrMsg))
                {
                    loErr.SetErrorState = ErrorInfo.ErrorStateEnum.UnRecoverableError;
                    loErr.AddErrorString(sErrMsg + "\nError Occurred While Trying To Retrieve DCR Call City Records.");
                    return loErr;
                }
                sSql = "SELECT MP.WORKAT, MP.WTRID, MPCITY.CITYRID "
                     + " FROM MP "
                     + " LEFT JOIN MPCITY ON (MP.GUID = MPCITY.MPGUID) "
                     + " WHERE MP.ACDATE = '" + sAcDate + "'";
                if (!m_dAcc.GetDataTable(sSql, out m_dTblMp, out sErrMsg))
                {
                    loErr.SetErrorState = ErrorInfo.ErrorStateEnum.UnRecoverableError;
                    loErr.AddErrorString(sErrMsg + "\nError Occurred While Trying To Retrieve Toure Plan Record.");
                    return loErr;
                }
                return loErr;
            }
            catch (Exception ex)
            {
                loErr.SetErrorState = ErrorInfo.ErrorStateEnum.UnRecoverableError;
                loErr.AddErrorString(ex.Message + "\nError Occurred In DoDCRSubmit.GetRecords().");
                return loErr;
            }
        }

        /// <summary>
        /// Decides whether the DCR departs from the tour plan and, if it does, requires
        /// CHANGEREASON to be filled. Extra DCR cities that are not in the plan do not count as a
        /// change; only plan cities that are missing from the DCR do.
        /// </summary>
        private ErrorInfo ValidDb()
        {
            ErrorInfo loErr = new ErrorInfo();
            try
            {
                DataRow dMstRow, dTPRow = null;
                bool bIsChangeReasonRequire = false, bIsFound;
                dMstRow = m_dTblDcr.Rows[0];
                if (m_dTblMp.Rows.Count > 0)
                    dTPRow = m_dTblMp.Rows[0];
                // Having no plan row for the date counts as a change in itself.
                bIsChangeReasonRequire = dTPRow == null;
                if (!bIsChangeReasonRequire)
                    bIsChangeReasonRequire = !(NullTo.Int32(dTPRow["WORKAT"]) == NullTo.Int32(dMstRow["WORKAT"]));
                if (!bIsChangeReasonRequire)
                    bIsChangeReasonRequire = (NullTo.Str(dTPRow["WTRID"]) != NullTo.Str(dMstRow["WTRID"]));
                if (!bIsChangeReasonRequire)
                {
                    string sCityRid;
                    // Plan rows with a null city are skipped. For example, plan cities A and B
                    // against DCR cities A and C: B is not found, so a reason is required.
                    foreach (DataRow dTPCityRow in m_dTblMp.Rows)
                    {
                        sCityRid = NullTo.Str(dTPCityRow["CITYRID"]);
                        if (string.IsNullOrWhiteSpace(sCityRid))
                            continue;
                        bIsFound = false;
                        foreach (DataRow dDCRCityRow in m_dTblDcr.Rows)
                        {
                            if (NullTo.Str(dDCRCityRow["CITYRID"]) == sCityRid)
                            {
                                bIsFound = true;
                                break;
                            }
                        }
                        if (!bIsFound)
                        {
                            bIsChangeReasonRequire = true;
                            break;
                        }
                    }
                }
                if (bIsChangeReasonRequire)
                {
                    if (string.IsNullOrWhiteSpace(NullTo.Str(dMstRow["CHANGEREASON"])))
                    {
                        loErr.SetErrorState = ErrorInfo.ErrorStateEnum.UnRecoverableError;
                        loErr.AddErrorString("Tour Plan Change Reason Is Not Mentioned.");
                        return loErr;
                    }
                }
                return loErr;
            }
            catch (Exception ex)
            {
                loErr.SetErrorState = ErrorInfo.ErrorStateEnum.UnRecoverableError;
                loErr.AddErrorString(ex.Message + "\nError Occurred In DoDCRSubmit.ValidDb().");
                return loErr;
            }
        }

        /// <summary>
        /// Applies only to the field-work category; every other category passes. The rules depend
        /// on WORKAT, and any WORKAT value other than HQ, ES or OS passes without checks.
        /// </summary>
        private ErrorInfo ValidDb_City()
        {
            ErrorInfo loErr = new ErrorInfo();
            try
            {
                DataRow dMstRow = m_dTblDcr.Rows[0];
                int iWorkAt = NullTo.Int32(dMstRow["WORKAT"]);
                if (NullTo.Int32(dMstRow["WTCATE"]) != (int)WorkTypeCateEnum.FieldWork)
                    return loErr;
                List<CityInfoClass> lstCityInfo = GetListOfCityInfo();
                // HQ requires exactly one city row, which must be the headquarters city and must
                // have no night halt.
                if (iWorkAt == (int)WorkAtEnum.HQ)
                {
                    if (lstCityInfo.Count <= 0)
                    {
                        loErr.SetErrorState = ErrorInfo.ErrorStateEnum.UnRecoverableError;
                        loErr.AddErrorString("No City Is Specified.");
                        return loErr;
                    }
                    for (int i = 0; i < lstCityInfo.Count; i++)
                    {
                        CityInfoClass cityInfo = lstCityInfo[i];
                        if (i == 0 && !cityInfo.IsHqCity)
                        {
                            loErr.SetErrorState = ErrorInfo.ErrorStateEnum.UnRecoverableError;
                            loErr.AddErrorString("Incase Of Headquater Working Can Not Specify City Other Than Headquater.");
                            return loErr;
                        }
                        // Together with the check above, this allows only one distinct city
                        // appearing in one row. For example, rows HQ and X fail here when i is 1.
                        if (cityInfo.Count > 1 || i > 0)
                        {
                            loErr.SetErrorState = ErrorInfo.ErrorStateEnum.UnRecoverableError;
                            loErr.AddErrorString("Incase Of Headquater Working Can Not Specify More Than One City.");
                            return loErr;
                        }
                        if (cityInfo.NightHaltCount > 0)
                        {
                            loErr.SetErrorState = ErrorInfo.ErrorStateEnum.UnRecoverableError;
                            loErr.AddErrorString("Incase Of Headquater Working Can Not Specify Night Halt In Any City.");
                            return loErr;
                        }
                    }

                }
                else if (iWorkAt == (int)WorkAtEnum.ES)
                {
                    // Counts distinct cities, so rows A, A form one entry and fail this check.
                    if (lstCityInfo.Count < 2)
                    {
                        loErr.SetErrorState = ErrorInfo.ErrorStateEnum.UnRecoverableError;
                        loErr.AddErrorString("In Case Of Ex.Station Working Atleast Two Cities Must Be Specified.");
                        return loErr;
                    }
                    for (int i = 0; i < lstCityInfo.Count; i++)
                    {
                        CityInfoClass cityInfo = lstCityInfo[i];
                        if (cityInfo.Count > 1)
                        {
                            // A repeated city is allowed only as a round trip: it must be both
                            // first and last and appear exactly twice. For example, A, B, A
                            // passes, but A, B, A, A fails because A has a count of 3.
                            if (!cityInfo.IsFirst || !cityInfo.IsLast || cityInfo.Count > 2)
                            {
                                loErr.SetErrorState = ErrorInfo.ErrorStateEnum.UnRecoverableError;
                                loErr.AddErrorString("City : " + cityInfo.CityName + " Is Entered Multiple Time.");
                                return loErr;
                            }
                        }
                        if (cityInfo.NightHaltCount > 0)
                        {
                            loErr.SetErrorState = ErrorInfo.ErrorStateEnum.UnRecoverableError;
                            loErr.AddErrorString("Incase Of Ex.Station Working Can Not Specify Night Halt In Any City.");
                            return loErr;
                        }
                    }

                }
                else if (iWorkAt == (int)WorkAtEnum.OS)
                {
                    if (lstCityInfo.Count <= 0)
                    {
                        loErr.SetErrorState = ErrorInfo.ErrorStateEnum.UnRecoverableError;
                        loErr.AddErrorString("No City Is Specified.");
                        return loErr;
                    }
                    for (int i = 0; i < lstCityInfo.Count; i++)
                    {
                        CityInfoClass cityInfo = lstCityInfo[i];
                        // For OS, a city may repeat only if it has a night halt, and each city may
                        // have at most one halt. The halt must be in the last city, and the last
                        // city must have one.
                        if (cityInfo.Count > 1 && cityInfo.NightHaltCount <= 0)
                        {
                            loErr.SetErrorState = ErrorInfo.ErrorStateEnum.UnRecoverableError;
                            loErr.AddErrorString("City : " + cityInfo.CityName + " Is Entered Multiple Time.");
                            return loErr;
                        }
                        if (cityInfo.NightHaltCount > 1)
                        {
                            loErr.SetErrorState = ErrorInfo.ErrorStateEnum.UnRecoverableError;
                            loErr.AddErrorString("Night Halt Is Specified More Than One Time In City : " + cityInfo.CityName);
                            return loErr;
                        }
                        if (cityInfo.IsLast && cityInfo.NightHaltCount <= 0)
                        {
                            loErr.SetErrorState = ErrorInfo.ErrorStateEnum.UnRecoverableError;
                            loErr.AddErrorString("Night Halt Is Not Specified In Last City.");
                            return loErr;
                        }
                        // For example, rows A, B (halt), C fail here for B, because B is not last.
                        if (cityInfo.NightHaltCount > 0 && !cityInfo.IsLast)
                        {
                            loErr.SetErrorState = ErrorInfo.ErrorStateEnum.UnRecoverableError;
                            loErr.AddErrorString("Night Halt Can Be Specified Only In Last City.");
                            return loErr;
                        }
                    }
                }
                return loErr;
            }
            catch (Exception ex)
            {
                loErr.SetErrorState = ErrorInfo.ErrorStateEnum.UnRecoverableError;
                loErr.AddErrorString(ex.Message + "\nError Occurred In ValidDb_City()");
                return loErr;
            }
        }

        /// <summary>
        /// For field work, every city that is neither first nor last and has no night halt must
        /// match, by CITYNAME text, a city from the DCR's calls. The first city, the last city and
        /// halt cities are exempt.
        /// </summary>
        private ErrorInfo ValidDb_CityWiseCall()
        {
            ErrorInfo loErr = new ErrorInfo();
            try
            {
                DataRow dMstRow = m_dTblDcr.Rows[0];
                int iWorkAt = NullTo.Int32(dMstRow["WORKAT"]);
                if (NullTo.Int32(dMstRow["WTCATE"]) != (int)WorkTypeCateEnum.FieldWork)
                    return loErr;
                List<CityInfoClass> lstCityInfo = GetListOfCityInfo();
                foreach (CityInfoClass cityInfo in lstCityInfo)
                {
                    if (!cityInfo.IsFirst && !cityInfo.IsLast && cityInfo.NightHaltCount <= 0)
                    {
                        // The error state is set before the search and cleared when a match is
                        // found, so the state after the inner loop shows whether the city was
                        // found.
                        loErr.SetErrorState = ErrorInfo.ErrorStateEnum.UnRecoverableError;
                        foreach (DataRow loDr in m_dTblDcrCallCity.Rows)
                        {
                            if (NullTo.Str(loDr["CITYNAME"]) == cityInfo.CityName)
                            {
                                loErr.SetErrorState = ErrorInfo.ErrorStateEnum.NoError;
                                break;
                            }
                        }
                        if (loErr.GetErrorState == ErrorInfo.ErrorStateEnum.UnRecoverableError)
                        {
                            loErr.AddErrorString("No Call Exist For City " + cityInfo.CityName);
                            return loErr;
                        }
                    }
                }
                return loErr;
            }
            catch (Exception ex)
            {
                loErr.SetErrorState = ErrorInfo.ErrorStateEnum.UnRecoverableError;
                loErr.AddErrorString(ex.Message + "\nError Occurred In ValidDb_CityWiseCall()");
                return loErr;
            }
        }

        /// <summary>
        /// Groups m_dTblDcr rows by CITYRID in first-seen order and skips rows with a null CITYRID.
        /// IsFirst and IsLast come from the row index, so a null city in the first or last row
        /// gives no entry that flag. For example, rows A, B, A give A with count 2, first and last,
        /// and B with count 1.
        /// </summary>
        private List<CityInfoClass> GetListOfCityInfo()
        {
            List<CityInfoClass> lstCityInfo = new List<CityInfoClass>();
            for (int i = 0; i < m_dTblDcr.Rows.Count; i++)
            {
                DataRow loDr = m_dTblDcr.Rows[i];
                CityInfoClass cityInfo = null;
                if (loDr.IsNull("CITYRID"))
                    continue;
                foreach (CityInfoClass loCInfo in lstCityInfo)
                {
                    if (loCInfo.CityRid == NullTo.Str(loDr["CITYRID"]))
                    {
                        cityInfo = loCInfo;
                        break;
                    }
                }
                if (cityInfo == null)
                {
                    cityInfo = new CityInfoClass();
                    cityInfo.CityRid = NullTo.Str(loDr["CITYRID"]);
                    cityInfo.CityName = NullTo.Str(loDr["CITYNAME"]);
                    // Read only from the first row of each city. ISHQCITY equal to 1 marks a
                    // headquarters city.
                    cityInfo.IsHqCity = NullTo.Int32(loDr["ISHQCITY"]) == 1;
                    lstCityInfo.Add(cityInfo);
                }

                cityInfo.Count = cityInfo.Count + 1;
                if (i == 0)
                    cityInfo.IsFirst = true;
                if (i == m_dTblDcr.Rows.Count - 1)
                    cityInfo.IsLast = true;
                // Each row with NIGHTHOLT equal to 1 adds one halt to that city's tally.
                if (NullTo.Int32(loDr["NIGHTHOLT"]) == 1)
                    cityInfo.NightHaltCount = cityInfo.NightHaltCount + 1;
            }
            return lstCityInfo;
        }

        /// <summary>
        /// Takes the current time once, so the same value is written to SUBMITDATE and returned.
        /// The out value is set only after the commit succeeds.
        /// </summary>
        private ErrorInfo WriteDb(out DateTime? SubmitDate_Retu)
        {
            ErrorInfo loErr = new ErrorInfo();
            SubmitDate_Retu = null;
            try
            {
                string sSql, sErrMsg;
                if (!m_dAcc.BeginTrans(out sErrMsg))
                {
                    loErr.SetErrorState = ErrorInfo.ErrorStateEnum.UnRecoverableError;
                    loErr.AddErrorString(sErrMsg);
                    return loErr;
                }
                DateTime dteSubmit = DateTime.Now;
                // The stored text keeps whole seconds only. The returned DateTime keeps its
                // fraction of a second, so it can differ slightly from the database value.
                sSql = "UPDATE DCR SET "
                     + " SUBMITDATE = '" + dteSubmit.ToString("yyyy-MM-dd HH:mm:ss") + "', "
                     + " UPDTFLG = " + ((int)UpdtFlgEnum.Updated).ToString() + " "
                     + " WHERE GUID = '" + (m_DcrGuid ?? "").Replace("'", "''") + "'";
                if (!m_dAcc.ExecuteQuery(sSql, out sErrMsg))
                {
                    loErr.SetErrorState = ErrorInfo.ErrorStateEnum.UnRecoverableError;
                    loErr.AddErrorString(sErrMsg + "\nError Occurred While Trying To Update Submission Date.");
                    return loErr;
                }
                if (!m_dAcc.CommitTrans(ref sErrMsg))
                {
                    loErr.SetErrorState = ErrorInfo.ErrorStateEnum.UnRecoverableError;
                    loErr.AddErrorString(sErrMsg);
                    return loErr;
                }
                SubmitDate_Retu = dteSubmit;
                return loErr;
            }
            catch (Exception ex)
            {
                loErr.SetErrorState = ErrorInfo.ErrorStateEnum.UnRecoverableError;
                loErr.AddErrorString(ex.Message + "\nError Occurred In WriteDb().");
                return loErr;
            }
            finally
            {
                // A rollback is requested on every exit, so an early return after BeginTrans does
                // not keep a partial update.
                UtildAcc.RollBackTransaction(m_dAcc);
            }
        }
        #endregion [ Methods - Private ] End
    }
}
