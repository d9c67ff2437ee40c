/*
 * Shared helpers for the app's data, navigation and web calls. NullTo turns database values into
 * typed results, giving the type's default for null, DBNull or anything that fails to convert.
 * Util builds SQL text fragments, escapes words for LIKE filters and splits HH.MM decimal times.
 * UtildAcc opens a separate DataAccess connection modelled on an existing one, and closes or rolls
 * it back while ignoring errors; UtilKeyValPair reads, upserts and deletes rows of the KEYVALPAIR
 * table through such a connection. UtilNavigation scans a Xamarin.Forms navigation stack held in a
 * static field, and WebApi posts JSON bytes with HttpWebRequest, reads responses and converts
 * objects to and from JSON; most methods report failure through a bool result plus an error string
 * rather than by throwing.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Data;
using Xamarin.Forms;
using SelnoFen;

namespace WelbeNia
{
    /// <summary>
    /// Every method here returns a default (empty string, DateTime.MinValue, false or zero) for
    /// null, DBNull or any conversion exception, because the catch blocks swallow errors. A real
    /// zero therefore cannot be told apart from a missing value.
    /// </summary>
    public static class NullTo
    {
        public static string Str(object Val_1)
        {
            string ret = "";
            try
            {
                if (Val_1 == null || Val_1 == System.DBNull.Value)
                {
                    return ret;
                }
                ret = System.Convert.ToString(Val_1); 
            }
            catch { }
            return ret;
        }

        public static DateTime DateTime(object Val_1)
        {
            DateTime ret = System.DateTime.MinValue;  
            try
            {
                if (Val_1 == null || Val_1 == System.DBNull.Value)
                {
                    return ret;
                }
                ret = System.Convert.ToDateTime(Val_1); 
            }
            catch { }
            return ret;
        }

        public static bool Bool(object Val_1)
        {
            bool ret = false;
            try
            {
                if (Val_1 == null || Val_1 == System.DBNull.Value)
                {
                    return ret;
                }
                ret = System.Convert.ToBoolean(Val_1); 
            }
            catch { }
            return ret;
        }

        public static Int16 Int16(object Val_1)
        {
            Int16 ret = 0;
            try
            {
                if (Val_1 == null || Val_1 == System.DBNull.Value)
                {
                    return ret;
                }
                // Strings go through Dbl first, so "12.7" is accepted; Convert.ToInt16 then rounds
                // half to even (12.5 gives 12, 13.5 gives 14). A value outside the Int16 range
                // throws inside the try and ends as 0.
                if (Val_1 is string)
                {
                    Val_1 = NullTo.Dbl(Val_1);
                }
                ret = System.Convert.ToInt16(Val_1); 
            }
            catch { }
            return ret;
        }

        public static Int32 Int32(object Val_1)
        {
            Int32 ret = 0;
            try
            {
                if (Val_1 == null || Val_1 == System.DBNull.Value)
                {
                    return ret;
                }
                // Same path as Int16: "2.5" becomes 2.5 and then rounds to 2. An unparsable string
                // becomes 0 in Dbl, and an overflow is caught and also returns 0.
                if (Val_1 is string)
                {
                    Val_1 = NullTo.Dbl(Val_1);
                }
                ret = System.Convert.ToInt32(Val_1);
            }
            catch { }
            return ret;
        }

        public static Int64 Int64(object Val_1)
        {
            Int64 ret = 0;
            try
            {
                if (Val_1 == null || Val_1 == System.DBNull.Value)
                {
                    return ret;
                }
                // Same string-through-double path as Int32, so a long integer string is parsed as
                // a double first.
                if (Val_1 is string)
                {
                    Val_1 = NullTo.Dbl(Val_1);
                }
                ret = System.Convert.ToInt64(Val_1); 
            }
            catch { }
            return ret;
        }

        public static double Dbl(object Val_1)
        {
            double ret = 0;
            try
            {
                if (Val_1 == null || Val_1 == System.DBNull.Value)
                {
                    return ret;
                }
                // Parsing of a string uses the current culture, so whether "9.30" or "9,30" is
                // read as a decimal depends on the device's locale.
                ret = System.Convert.ToDouble(Val_1); 
            }
            catch { }
            return ret;
        }

        public static Single Single(object Val_1)
        {
            Single ret = 0;
            try
            {
                if (Val_1 == null || Val_1 == System.DBNull.Value)
                {
                    return ret;
                }
                ret = System.Convert.ToSingle(Val_1); 
            }
            catch { }
            return ret;
        }

        public static Decimal Decimal(object Val_1)
        {
            // new Decimal() is 0, matching the zero default of the other numeric converters.
            Decimal ret = new Decimal();
            try
            {
                if (Val_1 == null || Val_1 == System.DBNull.Value)
                {
                    return ret;
                }
                ret = System.Convert.ToDecimal(Val_1); 
            }
            catch { }
            return ret;
        }
    }
    /// <summary>
    /// To create Selection item for ComboBox and ListBox
    /// </summary>
    class SelectionItem<T_ItemIdType>
    {
        private string p_ItemName;
        private T_ItemIdType p_Id;
        private object p_Tag;

        /// <summary>
        /// Both constructors delegate to SelectionItem_In, so the two-argument form leaves Tag
        /// null.
        /// </summary>
        public SelectionItem(T_ItemIdType Id_1, string ItemName_1)
        {
            SelectionItem_In(Id_1, ItemName_1, null);
        }

        public SelectionItem(T_ItemIdType Id_1, string ItemName_1, object Tag_1)
        {
            SelectionItem_In(Id_1, ItemName_1, Tag_1);
        }

        private void SelectionItem_In(T_ItemIdType Id_1, string ItemName_1, object Tag_1)
        {
            this.p_Id = Id_1;
            this.p_ItemName = ItemName_1;
            this.p_Tag = Tag_1;
        }

        public T_ItemIdType Id
        {
            get
            {
                return this.p_Id;
            }
        }

        public string ItemName
        {
            get
            {
                return this.p_ItemName;
            }
        }

        /// <summary>
        /// Anything that displays the item through ToString shows the name rather than the Id.
        /// </summary>
        public override string ToString()
        {
            return this.p_ItemName;
        }

        /// <summary>
        /// Tag is the only member that can change after construction.
        /// </summary>
        public object Tag
        {
            get
            {
                return this.p_Tag;
            }
            set
            {
                this.p_Tag = value;
            }
        }


    }
    public static class Util
    {
        /// <summary>
        /// The return value says whether the query ran; Exist_Retu says whether it returned at
        /// least one row. If GetDataTable fails, its own error text is passed back and Exist_Retu
        /// stays false.
        /// </summary>
        public static bool RecordExist(DataAccess dAcc_1, string qStr_1, out bool Exist_Retu, out string eStr_Retu)
        {
            Exist_Retu = false;
            eStr_Retu = "";
            try
            {
                DataTable dTbl;
                if (!dAcc_1.GetDataTable(qStr_1, out dTbl, out eStr_Retu))
                {
                    return false;
                }
                Exist_Retu = (dTbl.Rows.Count > 0);
                return true;
            }
            catch (Exception e)
            {
                eStr_Retu = e.Message + " Error Occurred In Util.RecordExist().";
                return false;
            }
        }

        /// <summary>
        /// All arguments are inserted into the SQL as given, so a text value in Where_Field_Value_1
        /// must already carry its quotes, for example from StringValue4Db. The result is the first
        /// column of the first row, null when there is no row, the query fails or anything throws,
        /// and DBNull.Value when that cell is NULL.
        /// </summary>
        public static object GetName(string TableName_1, string Where_Field_Name_1, string Where_Field_Value_1, string Return_Field_Name_1, DataAccess dAcc_1)
        {
            object nameObj = null;
            try
            {
                string qStr = "SELECT " + Return_Field_Name_1 +
                              " FROM " + TableName_1 +
                              " WHERE " + Where_Field_Name_1 + "=" + Where_Field_Value_1;
                DataTable dTbl;
                string eStr;

                if (dAcc_1.GetDataTable(qStr, out dTbl, out eStr) && dTbl.Rows.Count > 0)
                {
                    nameObj = dTbl.Rows[0][0];
                }
            }
            catch (Exception)
            {
                nameObj = null;
            }
            return nameObj;
        }

        /// <summary>
        /// Local time truncated to whole seconds by rebuilding it without milliseconds; the result
        /// has DateTimeKind Unspecified.
        /// </summary>
        public static DateTime GetEDateTime()
        {
            DateTime dt = DateTime.Now;
            return new DateTime(dt.Year, dt.Month, dt.Day, dt.Hour, dt.Minute, dt.Second);
        }

        /// <summary>
        /// Splits the input on spaces, skips empty pieces, and escapes each word for a DataView
        /// RowFilter LIKE pattern: a quote is doubled, and %, *, [ and ] are each wrapped in
        /// brackets. For example "50% it's" yields "50[%]" and "it''s". No wildcards are added, and
        /// a null or blank input gives an empty list.
        /// </summary>
        public static List<string> GetListOfStringForRowFilterLikeOperator(string str_1)
        {
            List<string> Ret = new List<string>();
            try
            {
                if (string.IsNullOrWhiteSpace(str_1))
                {
                    return Ret;
                }

                // Only the space character separates words, so a tab stays inside a word; runs of
                // spaces produce empty pieces that the next check skips.
                string[] strArr = str_1.Split(new char[] { ' ' });
                for (int n = 0; n < strArr.Length; n++)
                {
                    if (!string.IsNullOrWhiteSpace(strArr[n]))
                    {
                        string s = "";
                        for (int m = 0; m < strArr[n].Length; m++)
                        {
                            if (strArr[n].Substring(m, 1) == "'")
                            {
                                s = s + "''";
                            }
                            else if (strArr[n].Substring(m, 1) == "%")
                            {
                                s = s + "[%]";
                            }
                            else if (strArr[n].Substring(m, 1) == "*")
                            {
                                s = s + "[*]";
                            }
                            else if (strArr[n].Substring(m, 1) == "[")
                            {
                                s = s + "[[]";
                            }
                            else if (strArr[n].Substring(m, 1) == "]")
                            {
                                s = s + "[]]";
                            }
                            else
                            {
                                s = s + strArr[n].Substring(m, 1);
                            }
                        }
                        Ret.Add(s);
                    }
                }
            }
            catch
            {
            }
            return Ret;
        }

        public static string StringValue4Db(string strValue_1, bool EmptyStrAsNull_1 = true)
        {
            string ret = "";
            // With the default flag, a null or whitespace-only value becomes the bare SQL keyword
            // Null; with the flag off it becomes an empty quoted string. Other values are quoted
            // with inner quotes doubled, so it's becomes 'it''s'.
            if (EmptyStrAsNull_1 && string.IsNullOrWhiteSpace(strValue_1))
            {
                ret = "Null";
            }
            else if (string.IsNullOrWhiteSpace(strValue_1))
            {
                ret = "''";
            }
            else
            {
                ret = "'" + strValue_1.Replace("'", "''") + "'";
            }
            return ret;
        }

        /// <summary>
        /// The value carries hours in its integer part and minutes in its first two decimal digits.
        /// Rounding to two decimals first keeps binary noise such as 9.299999 from changing the
        /// hour; 9.30 gives 9.
        /// </summary>
        public static int HourFrom_HHMM(double Time_HH_MM_1)
        {
            Time_HH_MM_1 = Math.Round(Time_HH_MM_1, 2);
            return (int)Math.Floor(Time_HH_MM_1);
        }

        public static int MinuteFrom_HHMM(double Time_HH_MM_1)
        {
            Time_HH_MM_1 = Math.Round(Time_HH_MM_1, 2);
            double HourPart = Math.Floor(Time_HH_MM_1);
            // 9.3 gives Round(930) - 900 = 30, so a single decimal digit means tens of minutes,
            // and 9.5 means 50 minutes, not half an hour.
            return (int)(Math.Round(Time_HH_MM_1 * 100) - HourPart * 100);
        }

        /// <summary>
        /// Rejects an hour outside 0 to 23 or minute digits above 59; 9.75 fails on minute 75 and
        /// 24.00 fails on the hour.
        /// </summary>
        public static bool IsValidTime_HHMM(double Time_HH_MM_1)
        {
            int h = Util.HourFrom_HHMM(Time_HH_MM_1);
            int m = Util.MinuteFrom_HHMM(Time_HH_MM_1);
            
            if (h < 0 || h > 23)
            {
                return false;
            }
            if (m < 0 || m > 59)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Builds a .NET custom numeric format string: widths 4 and 2 give "###0.00". An integer
        /// width of 1 or less leaves just "0", and a decimal width of 0 omits the point.
        /// </summary>
        public static string NumberFormat(int Width_Int_Part_1, int Width_Dec_Part_1)
        {
            string NumFmtString = "0";
            if (Width_Int_Part_1 - 1 > 0)
            {
                NumFmtString = (new string('#', Width_Int_Part_1 - 1)) + NumFmtString;
            }
            if (Width_Dec_Part_1 > 0)
            {
                NumFmtString = NumFmtString + "." + (new string('0', Width_Dec_Part_1));
            }
            return NumFmtString;
        }
    }

    public static class UtildAcc
    {
        /// <summary>
        /// Builds a separate DataAccess with a fresh provider plug-in, the same DBMS name and the
        /// template's connection string, so the caller owns and must close it. Returns null if
        /// opening fails or anything throws, such as a null template, and the error text is
        /// dropped, so callers must check for null.
        /// </summary>
        public static DataAccess GetNew_Opened_dAcc(DataAccess dAcc_1)
        {
            DataAccess ret = null;
            DataAccess newAcc = null; 
            try
            {
                newAcc = new DataAccess(dAcc_1.GetNewDataProviderPlugIn(), dAcc_1.DbmsName);
                string errStr;
                if (newAcc.OpenConnection(dAcc_1.GetConnectionString(), out errStr))
                {
                    ret = newAcc; 
                }
            }
            catch  
            {
            }
            return ret;
        }

        /// <summary>
        /// Does nothing for null or an already closed connection, and ignores any error from
        /// closing.
        /// </summary>
        public static void ClosedAcc(DataAccess dAcc_1)
        {
            try
            {
                if (dAcc_1 == null || !dAcc_1.IsConnectionOpened)
                {
                    return;
                }
                string eStr;
                dAcc_1.CloseConnection(out eStr); 
            }
            catch 
            {
            }
        }

        /// <summary>
        /// Unlike the other overload, this one calls CloseConnection without checking
        /// IsConnectionOpened, then sets the caller's variable to null so the closed object is not
        /// reused.
        /// </summary>
        public static void ClosedAcc(ref DataAccess dAcc_1)
        {
            if (dAcc_1 == null)
            {
                return;
            }
            try
            {
                string eStr;
                dAcc_1.CloseConnection(out eStr);
            }
            catch
            {
            }
            dAcc_1 = null; 
        }

        /// <summary>
        /// Rolls back only while a transaction is open; any rollback error is ignored.
        /// </summary>
        public static void RollBackTransaction(DataAccess dAcc_1)
        {
            try
            {
                if (dAcc_1 != null && dAcc_1.InTransaction)
                {
                    string eStr;
                    dAcc_1.RollbackTrans(out eStr); 
                }
            }
            catch
            {
            }
        }
    }

    public class UtilKeyValPair
    {
        /// <summary>
        /// Returns true with an empty value when the key has no row, so a missing key and an empty
        /// stored value look the same. Quotes in the key are doubled and a null key matches an
        /// empty KEYID.
        /// </summary>
        public static bool GetKeyValue(DataAccess dAcc_1,string KeyId_1, out string KeyVal_Retu, out string eStr_Retu)
        {
            KeyVal_Retu = "";
            eStr_Retu = "";
            try
            {
                string qStr = "SELECT KEYVAL FROM KEYVALPAIR WHERE KEYID='" + (KeyId_1 ?? "").Replace("'", "''") + "'";
                DataTable dTbl;
                if (!dAcc_1.GetDataTable(qStr, out dTbl, out eStr_Retu))
                {
                    return false;
                }

                DataRow dRow;
                if (dTbl.Rows.Count > 0)
                {
                    dRow = dTbl.Rows[0];
                    KeyVal_Retu = NullTo.Str(dRow["KEYVAL"]); 
                }

                return true;
            }
            catch (Exception e)
            {
                eStr_Retu = e.Message;
                return false;
            }
        }

        /// <summary>
        /// Upserts one key: it selects the matching rows, adds a blank row if none exist, sets
        /// KEYID and KEYVAL on the first row, and hands the table to WriteToDatabase with KEYID as
        /// the key column. SELECT * is used so the DataTable has the table's columns even when no
        /// row matches, which the new row needs.
        /// </summary>
        public static bool SaveValue(DataAccess dAcc_1,string KeyId_1, string KeyVal_1, out string eStr_Retu)
        {
            eStr_Retu = "";
            try
            {
                DataTable dTbl;
                string qStr = "SELECT * FROM KEYVALPAIR WHERE KEYID='" + (KeyId_1 ?? "").Replace("'", "''") + "'";
                if (!dAcc_1.GetDataTable(qStr, out dTbl, out eStr_Retu))
                {
                    return false;
                }

                if (dTbl.Rows.Count <= 0)
                {
                    // An empty value array leaves every column at its default; the two assignments
                    // below then fill in the key and value.
                    dTbl.Rows.Add(new object[] {});
                }
                DataRow dRow = dTbl.Rows[0];
                dRow["KEYID"] = KeyId_1;
                dRow["KEYVAL"] = KeyVal_1;

                if (!dAcc_1.WriteToDatabase(dTbl, "KEYVALPAIR","KEYID", out eStr_Retu))
                {
                    return false;
                }
                return true; 
            }
            catch (Exception e)
            {
                eStr_Retu = e.Message;
                return false;
            }
        }

        public static bool DeleteValue(DataAccess dAcc_1, string KeyId_1, out string eStr_Retu)
        {
            eStr_Retu = "";
            try
            {
                string qStr = "DELETE FROM KEYVALPAIR WHERE KEYID='" + (KeyId_1 ?? "").Replace("'", "''") + "'"; 
                // The result and error text come straight from ExecuteQuery.
                return dAcc_1.ExecuteQuery(qStr, out eStr_Retu); 
            }
            catch (Exception e)
            {
                eStr_Retu = e.Message;
                return false;
            }
        }
    }

    static public class UtilNavigation
    {
        /// <summary>
        /// Must be assigned before any method here is used; while it is null each method hits an
        /// exception in its foreach and returns false or an empty list.
        /// </summary>
        public static INavigation Navigation = null; 
        /// <summary>
        /// Compares exact runtime types, so a page of a subclass of PageType_1 does not count.
        /// </summary>
        public static bool TypeExistInNavigationStack(Type PageType_1)
        {
            bool ret = false;
            try
            {
                foreach (var pageObj in UtilNavigation.Navigation.NavigationStack)
                {
                    if (pageObj.GetType() == PageType_1)
                    {
                        ret = true;
                        break;
                    }
                }
            }
            catch
            {
                ret = false;
            }
            return ret;
        }

        /// <summary>
        /// Matches the same page instance, not any page of the same type.
        /// </summary>
        public static bool PageExistInNavigationStack(Page page_1)
        {
            bool ret = false;
            try
            {
                foreach (var pageObj in UtilNavigation.Navigation.NavigationStack)
                {
                    if (pageObj == page_1)
                    {
                        ret = true;
                        break;
                    }
                }
            }
            catch
            {
                ret = false;
            }
            return ret;
        }

        /// <summary>
        /// Returns matching pages in stack order; if enumeration throws partway, the pages
        /// collected so far are returned.
        /// </summary>
        public static List<Page> GetInstancesOf(Type PageType_1)
        {
            List<Page> ret = new List<Page>();
            try
            {
                foreach (var pageObj in UtilNavigation.Navigation.NavigationStack)
                {
                    if (pageObj.GetType() == PageType_1)
                    {
                        ret.Add(pageObj);
                    }
                }
            }
            catch
            {
            }
            return ret;
        }
    }

    public static class WebApi
    {
        /// <summary>
        /// Same as the overload below with no extra headers.
        /// </summary>
        public static bool PostData(string Url_1, byte[] DataArr_1, out System.Net.HttpWebResponse httpWebResponse_Retu, out string eStr_Retu)
        {
            return WebApi.PostData(Url_1, new Dictionary<string, string>(), DataArr_1, out httpWebResponse_Retu, out eStr_Retu);
        }

        /// <summary>
        /// Sends a POST with a JSON content type, a fixed user agent, a length taken from the byte
        /// array and a timeout of 600000 ms (10 minutes). On true the caller owns the response and
        /// should release it with WebResponse_Close. An HTTP error status makes GetResponse throw a
        /// WebException, so the method returns false with the exception chain in eStr_Retu, and a
        /// null DataArr_1 also ends in false.
        /// </summary>
        public static bool PostData(string Url_1, Dictionary<string,string> HttpHeader_1, byte[] DataArr_1, out System.Net.HttpWebResponse httpWebResponse_Retu, out string eStr_Retu)
        {
            System.Net.HttpWebRequest httpWebRequest;
            Stream writeStream = null;

            bool WebResponseOpened=false;
            
            httpWebResponse_Retu = null;
            eStr_Retu = "";

            try
            {
                httpWebRequest = System.Net.WebRequest.Create(Url_1) as System.Net.HttpWebRequest;
                httpWebRequest.UserAgent = "Field Tracker Client";
                httpWebRequest.Method = "POST";
                httpWebRequest.ContentType = "application/json";
                httpWebRequest.ContentLength = DataArr_1.Length;
                httpWebRequest.Timeout = 600000; 

                if (HttpHeader_1 != null)
                {
                    foreach (string Key in HttpHeader_1.Keys)
                    {
                        // Restricted header names such as Content-Length or User-Agent make
                        // Headers.Add throw, which leads to a false return.
                        httpWebRequest.Headers.Add(Key, HttpHeader_1[Key]); 
                    }
                }

                writeStream = httpWebRequest.GetRequestStream();
                writeStream.Write(DataArr_1, 0, DataArr_1.Length);
                // The request body must be fully written and its stream closed before GetResponse
                // is called.
                writeStream.Close();

                // The flag is set before GetResponse so finally leaves the stream alone on this
                // path; finally closes it only when a failure happens before this point, for
                // example while writing.
                WebResponseOpened = true; 
                httpWebResponse_Retu = httpWebRequest.GetResponse() as System.Net.HttpWebResponse;
                return true;
            }
            catch (Exception e)
            {
                eStr_Retu = "Error Occurred In PostData().\n" + GetAllExceptions(e) + "\n";
                return false;
            }
            finally
            {
                if (!WebResponseOpened)
                {
                    CloseStream(writeStream);
                }
            }
        }

        public static void CloseStream(Stream stream_1)
        {
            try
            {
                if (stream_1 != null)
                {
                    stream_1.Close(); 
                }
            }
            catch
            {
            }
        }

        public static void WebResponse_Close(System.Net.WebResponse WebResponse_1)
        {
            try
            {
                if (WebResponse_1 != null)
                {
                    WebResponse_1.Close();
                }
            }
            catch
            {
            }
        }
        
        /// <summary>
        /// Reads the whole body as text using StreamReader's default encoding detection. Closing
        /// the reader in finally also closes the response stream, but the response object itself is
        /// left for the caller to close.
        /// </summary>
        public static bool WebResponse_Get_Response_String(System.Net.WebResponse WebResponse_1, out string ResponseString_Retu, out string eStr_Retu)
        {
            StreamReader sr = null;
            ResponseString_Retu = "";
            eStr_Retu = ""; 
            try
            {
                sr = new StreamReader(WebResponse_1.GetResponseStream());
                ResponseString_Retu = sr.ReadToEnd();

                return true; 
            }
            catch (Exception e)
            {
                eStr_Retu = e.Message + " Error Occurred In WebResponse_Get_Response_String()";
                return false; 
            }
            finally
            {
                if (sr != null)
                {
                    try{ sr.Close(); }catch{}     
                }
            }
        }

        /// <summary>
        /// Copies the response stream into memory one byte at a time until ReadByte returns -1. The
        /// response stream is not closed here, and eStr_Retu stays null on success rather than
        /// empty as in the other methods.
        /// </summary>
        public static bool WebResponse_Get_Response_ByteArr(System.Net.WebResponse WebResponse_1, out byte[] ByteArr_Retu, out string eStr_Retu)
        {
            Stream ResponseStream;
            MemoryStream ReadInBytes = null;
            

            int X = 0;
            ByteArr_Retu = null;
            eStr_Retu = null; 

            try
            {
                ResponseStream = WebResponse_1.GetResponseStream();
                ReadInBytes = new MemoryStream();
                while (true)
                {
                    X = ResponseStream.ReadByte();
                    if (X < 0)
                    {
                        break;
                    }
                    ReadInBytes.WriteByte((byte)X);
                }
                ByteArr_Retu = ReadInBytes.ToArray();
                return true;
            }
            catch (Exception e)
            {
                eStr_Retu = e.Message + " Error Occurred In WebResponse_Get_Response_ByteArr().";
                return false;
            }
        }

        /// <summary>
        /// Serializes with DataContractJsonSerializer using the object's runtime type and decodes
        /// the bytes as UTF-8. A null object makes GetType throw, which returns false.
        /// </summary>
        public static bool SerializeInJSon(object Obj_1,out string jSonString_Retu, out string eStr_Retu)
        {
            jSonString_Retu = "";
            eStr_Retu = "";
            try
            {
                System.Runtime.Serialization.Json.DataContractJsonSerializer DataJsonSerializer = new System.Runtime.Serialization.Json.DataContractJsonSerializer(Obj_1.GetType());
                MemoryStream ms = new MemoryStream();
                DataJsonSerializer.WriteObject(ms, Obj_1);
                jSonString_Retu = Encoding.UTF8.GetString(ms.ToArray());

                return true; 
            }
            catch (Exception e)
            {
                eStr_Retu = e.Message + " Error Occurred In SerializeInJSon().";
                return false; 
            }
        }

        /// <summary>
        /// A null input string makes GetBytes throw, so the method returns false with obj_Retu left
        /// at the type's default.
        /// </summary>
        public static bool DeSerializeFromJSon<T_ObjType>(string jSonString_1, out T_ObjType obj_Retu, out string eStr_Retu)
        {
            obj_Retu = default(T_ObjType);
            eStr_Retu = ""; 
            try
            {
                Type objType = typeof(T_ObjType);
                System.IO.MemoryStream ms = new System.IO.MemoryStream( Encoding.UTF8.GetBytes(jSonString_1) );
                System.Runtime.Serialization.Json.DataContractJsonSerializer DataJsonSerializer = new System.Runtime.Serialization.Json.DataContractJsonSerializer(objType);
                obj_Retu = (T_ObjType)DataJsonSerializer.ReadObject(ms);
                return true; 
            }
            catch (Exception e)
            {
                eStr_Retu = e.Message+" Error Occurred In DeSerializeFromJSon().";
                return false; 
            }
        }

        /// <summary>
        /// Walks the InnerException chain from the outer exception inward, writing one line per
        /// exception as its message followed by its type name in brackets. A WebException wrapping
        /// an IOException gives two lines, WebException first.
        /// </summary>
        private static string GetAllExceptions(Exception ex_1)
        {
            string ret = "";
            try
            {
                if (ex_1 == null)
                {
                    return "";
                }
                Exception lstExcep = ex_1;
                while (lstExcep != null)
                {
                    // A newline is added only once ret holds non-blank text, so there is no
                    // leading line break.
                    ret = ret + (string.IsNullOrWhiteSpace(ret) ? "" : "\n") + lstExcep.Message + " (" + lstExcep.GetType().Name + ")";
                    lstExcep = lstExcep.InnerException;
                }
            }
            catch (Exception)
            {
            }
            return ret;
        }
    }
}
