/*
 * Synchronizes the local CHEMMST chemist master with the list downloaded from the Chemmst
 * endpoint. DownLoadData fetches the list and deserializes it into m_RetuVal in the same way as
 * the other download classes. WriteData, called afterwards on the same instance, first loads the
 * RIDs already stored locally. It then updates each downloaded chemist whose RID exists and
 * inserts the rest. As each local RID is matched, its row is marked deleted in memory, so the rows
 * left unmarked at the end are local chemists missing from the download, and these are deleted
 * from CHEMMST.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace SynoRo.DataSync
{
    public class DownLoadChemistMaster
    {
        /// <summary>
        /// Shape of the JSON reply: the server's error info and the list of chemist records.
        /// </summary>
        public class ChemMstRetuVal
        {
            public ErrInfo errinfo = null;
            public List<ChemMstRetuValRecord> lov = null;
        }
        public class ChemMstRetuValRecord
        {
            public string rid;
            public string mclno;
            public string chemname;
            public string add1;
            public string add2;
            public string add3;
            public string area;
            public string city;
            public string pin;
            public string tel;
            public string mobile;
            public string email;
            public string cper;
            public string owner;
            public string chemcatrid;
            public string chemcatname;
        }
        /// <summary>
        /// Filled by DownLoadData and read by WriteData; it stays null until a reply has been
        /// deserialized.
        /// </summary>
        ChemMstRetuVal m_RetuVal = null;
        public ErrInfo DownLoadData(string url_1, byte[] bArrLoginInfo_1)
        {
            System.Net.HttpWebResponse WebResp = null;
            ErrInfo ex = null;
            string Str = "", Str2 = "";

            ex = new ErrInfo();
            try
            {
                // Ensures a single slash before "DownloadData.svc/Chemmst". An empty url_1 throws
                // in Substring, and that is reported through the catch.
                if (url_1.Substring(url_1.Length - 1, 1) != "/") url_1 = url_1 + "/";
                url_1 = url_1 + "DownloadData.svc/Chemmst";
                if (!WelbeNia.WebApi.PostData(url_1, bArrLoginInfo_1, out WebResp, out Str))
                {
                    ex.errcode = UtilDataSync.ErrCode.PostData;
                    ex.errdesc = Str + " Error Occurred While Trying To Post Request To Get Data.";
                    return ex;
                }
                if (!WelbeNia.WebApi.WebResponse_Get_Response_String(WebResp, out Str2, out Str))
                {
                    ex.errcode = UtilDataSync.ErrCode.UserDefined;
                    ex.errdesc = Str + " Error Occurred While Trying To Retrieve Response String.";
                    return ex;
                }
                if (!WelbeNia.WebApi.DeSerializeFromJSon(Str2, out m_RetuVal, out Str))
                {
                    ex.errcode = UtilDataSync.ErrCode.UserDefined;
                    ex.errdesc = Str + " Error Occurred While Trying To Create List Of Chemists From Web Response.";
                    return ex;
                }

                if (m_RetuVal == null)
                {
                    ex.errcode = UtilDataSync.ErrCode.UserDefined;
                    ex.errdesc = "Can't Create List Of Chemists From Response String.";
                    return ex;
                }
                if (m_RetuVal.errinfo == null)
                {
                    ex.errcode = UtilDataSync.ErrCode.UserDefined;
                    ex.errdesc = "Web Server Has Returned Null Error Info.";
                    return ex;
                }
                // The server's ErrInfo becomes the result, so the caller sees the server's code
                // and message when every local step succeeded.
                ex = m_RetuVal.errinfo;
                return ex;
            }
            catch (Exception e)
            {
                // If we are here, that means error has occurred.
                ex.errcode = UtilDataSync.ErrCode.UserDefined;
                ex.errdesc = e.Message + " Error Occurred In DownLoadChemistMaster.DownLoadData().";
                return ex;
            }
            finally
            {
                // Executes on every return path. WebResp is still null if PostData failed.
                WelbeNia.WebApi.WebResponse_Close(WebResp);
            }
        }
        public ErrInfo WriteData(SelnoFen.DataAccess dAcc_1)
        {
            ErrInfo ex = new ErrInfo();
            try
            {
                if (m_RetuVal == null)
                {
                    ex.errcode = UtilDataSync.ErrCode.UserDefined;
                    ex.errdesc = "Data Is Not Downloaded";
                    return ex;
                }
                // Snapshot of the local RIDs. It is used only in memory as a checklist: matched
                // rows are marked deleted, and whatever is left over is pruned at the end.
                DataTable dTbl = null;
                string Query_Str = "SELECT DISTINCT RID FROM CHEMMST";
                string eStr = "";
                if (!dAcc_1.GetDataTable(Query_Str, out dTbl, out eStr))
                {
                    ex.errcode = UtilDataSync.ErrCode.UserDefined;
                    ex.errdesc = eStr + " Error Occurred While Trying To Create Table Of Chemist Master IDs.";
                    return ex;
                }
                // The key order drives the column order of both the UPDATE and the INSERT, which
                // are built from the same enumeration.
                Dictionary<string, string> lstFldValues = new Dictionary<string, string>();
                lstFldValues.Add("RID", "");
                lstFldValues.Add("MCLNO", "");
                lstFldValues.Add("CHEMNAME", "");
                lstFldValues.Add("ADD1", "");
                lstFldValues.Add("ADD2", "");
                lstFldValues.Add("ADD3", "");
                lstFldValues.Add("AREA", "");
                lstFldValues.Add("CITY", "");
                lstFldValues.Add("PIN", "");
                lstFldValues.Add("TEL", "");
                lstFldValues.Add("MOBILE", "");
                lstFldValues.Add("EMAIL", "");
                lstFldValues.Add("CPER", "");
                lstFldValues.Add("OWNER", "");
                lstFldValues.Add("CHEMCATRID", "");
                lstFldValues.Add("CHEMCATNAME", "");
                foreach (ChemMstRetuValRecord dR in m_RetuVal.lov)
                {
                    bool bFound = false;
                    // RID is quoted by hand with single quotes doubled. Every other field goes
                    // through StringValue4Db, and its result is pasted into the SQL unchanged.
                    lstFldValues["RID"] = "'" + (dR.rid ?? "").Replace("'", "''") + "'";
                    lstFldValues["MCLNO"] = WelbeNia.Util.StringValue4Db(dR.mclno, true);
                    lstFldValues["CHEMNAME"] = WelbeNia.Util.StringValue4Db(dR.chemname, true);
                    lstFldValues["ADD1"] = WelbeNia.Util.StringValue4Db(dR.add1, true);
                    lstFldValues["ADD2"] = WelbeNia.Util.StringValue4Db(dR.add2, true);
                    lstFldValues["ADD3"] = WelbeNia.Util.StringValue4Db(dR.add3, true);
                    lstFldValues["AREA"] = WelbeNia.Util.StringValue4Db(dR.area, true);
                    lstFldValues["CITY"] = WelbeNia.Util.StringValue4Db(dR.city, true);
                    lstFldValues["PIN"] = WelbeNia.Util.StringValue4Db(dR.pin, true);
                    lstFldValues["TEL"] = WelbeNia.Util.StringValue4Db(dR.tel, true);
                    lstFldValues["MOBILE"] = WelbeNia.Util.StringValue4Db(dR.mobile, true);
                    lstFldValues["EMAIL"] = WelbeNia.Util.StringValue4Db(dR.email, true);
                    lstFldValues["CPER"] = WelbeNia.Util.StringValue4Db(dR.cper, true);
                    lstFldValues["OWNER"] = WelbeNia.Util.StringValue4Db(dR.owner, true);
                    lstFldValues["CHEMCATRID"] = WelbeNia.Util.StringValue4Db(dR.chemcatrid, true);
                    lstFldValues["CHEMCATNAME"] = WelbeNia.Util.StringValue4Db(dR.chemcatname, true);
                    // Linear search of the local RIDs for each downloaded record, using C# string
                    // equality, so case and spacing must match exactly. The loop breaks as soon as
                    // a row is marked, so at most one local row is consumed per record.
                    foreach (DataRow dRow in dTbl.Rows)
                    {
                        // A row marked deleted can no longer be read through dRow["RID"] without
                        // an exception, and it has already been claimed by an earlier record. If
                        // the download repeats an RID, the second copy finds no unmarked row and
                        // takes the INSERT path.
                        if (dRow.RowState == DataRowState.Deleted) continue;
                        if (WelbeNia.NullTo.Str(dRow["RID"]) == dR.rid)
                        {
                            dRow.Delete();
                            bFound = true;
                            break;
                        }
                    }
                    string field_str = "", values_str = "";
                    // The UPDATE rewrites all sixteen columns, RID included, with the same values,
                    // for example UPDATE CHEMMST SET RID='R1',MCLNO=...,CHEMCATNAME=... WHERE RID
                    // = 'R1'.
                    if (bFound)
                    {
                        field_str = "";
                        Query_Str = "UPDATE CHEMMST SET ";
                        foreach (string Str in lstFldValues.Keys)
                        {
                            // field_str is used only as the separator here: it is empty before the
                            // first assignment and a comma after it.
                            Query_Str = Query_Str + field_str + Str + "=" + lstFldValues[Str];
                            field_str = ",";
                        }
                        Query_Str = Query_Str + " WHERE RID = '" + (dR.rid ?? "").Replace("'", "''") + "'";
                    }
                    else
                    {
                        field_str = "";
                        values_str = "";
                        foreach (string Str in lstFldValues.Keys)
                        {
                            // The comma goes in only after the first name or value, so the lists
                            // come out as RID,MCLNO,... and 'R1',...
                            field_str = field_str + (field_str.Trim() == "" ? "" : ",") + Str;
                            values_str = values_str + (values_str.Trim() == "" ? "" : ",") + lstFldValues[Str];
                        }
                        Query_Str = "INSERT INTO CHEMMST (" + field_str + ") VALUES (" + values_str + ")";
                    }

                    // The first failing statement stops the whole write. Records already written
                    // stay written, and the pruning below is skipped.
                    if (!dAcc_1.ExecuteQuery(Query_Str, out eStr))
                    {
                        ex.errcode = UtilDataSync.ErrCode.UserDefined;
                        ex.errdesc = eStr + " Error Occurred While Trying To Insert/Update Records In Chemist Master Table.";
                        return ex;
                    }
                }
                // The rows still unmarked are RIDs present locally but absent from the download.
                // If the download list is empty, every local chemist is deleted here.
                foreach (DataRow dRow in dTbl.Rows)
                {
                    if (dRow.RowState == DataRowState.Deleted) continue;
                    Query_Str = "DELETE FROM CHEMMST WHERE RID = '" + (WelbeNia.NullTo.Str(dRow["RID"]) ?? "").Replace("'", "''") + "'";
                    if (!dAcc_1.ExecuteQuery(Query_Str, out eStr))
                    {
                        ex.errcode = UtilDataSync.ErrCode.UserDefined;
                        ex.errdesc = eStr + " Error Occurred While Trying To Delete Additional Records.";
                        return ex;
                    }
                }
            }
            catch (Exception e)
            {
                // If we are here, that means error has occurred.
                ex.errcode = UtilDataSync.ErrCode.UserDefined;
                ex.errdesc = e.Message + " Error Occurred In DownLoadChemistMaster.WriteData().";
            }
            // Returns the fresh ErrInfo on success, or the one filled in by the catch.
            return ex;
        }
    }
}
