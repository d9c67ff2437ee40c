/*
 * Reads a minute count and a daily start and end time from the SETUP row with ID 1, turns the
 * HH.MM time values into minutes since midnight, and applies defaults to missing or non-positive
 * values. It then tests whether a time of day lies inside that window. The constructor is private,
 * so callers must get an instance from Get before calling CurrentTimeIsInRange or TimeIsInRange.
 */
using System;
using System.Data;
using SelnoFen;

namespace WelbeNia
{
    public class CaptureLocationTimeSetting
    {
        /// <summary>
        /// Start and end of the window in minutes since midnight; Get always overwrites these zero
        /// initial values.
        /// </summary>
        private double p_UlSTimeInMinute = 0;
        private double p_UlETimeInMinute = 0;
        private int p_UlMinute = 15;
        private CaptureLocationTimeSetting()
        {

        }
        public int UlMinute
        {
            get
            {
                return this.p_UlMinute;
            }
        }
        
        public double UlSTimeInMinute
        {
            get
            {
                return this.p_UlSTimeInMinute;
            }
        }

        public double UlETimeInMinute
        {
            get
            {
                return this.p_UlETimeInMinute;
            }
        }

        /// <summary>
        /// Opens its own connection copied from the shared runtime one and closes it in finally. A
        /// failed connection, a failed query or a missing row is not treated as an error: the
        /// method still returns true with the defaults. Only an exception yields false, with
        /// caplocTime_Retu left null and the message in eStr_Retu.
        /// </summary>
        public static bool Get(out CaptureLocationTimeSetting caplocTime_Retu, out string eStr_Retu)
        {
            DataAccess dAcc = null;
            string sql;
            string errStr;
            DataTable dTbl;
            DataRow drw;

            int UlSTimeHour = 0;
            int UlSTimeminute = 0;
            int UlETimeHour = 0;
            int UlETimeminute = 0;

            int UlMinute = 0;

            caplocTime_Retu=null;
            eStr_Retu=""; 
            
            try
            {
                dAcc = UtildAcc.GetNew_Opened_dAcc(SynoRo.RunTimeConfig.g_dAcc); 
                
                sql = "SELECT LOCINFOULMINUTE, LOCINFOULSTIME, LOCINFOULETIME FROM SETUP WHERE ID=1";
                if (dAcc != null && dAcc.GetDataTable(sql, out dTbl, out errStr) && dTbl.Rows.Count > 0)
                {
                    drw = dTbl.Rows[0];
                    
                    //UlMinute
                    UlMinute = NullTo.Int32(drw["LOCINFOULMINUTE"]);

                    //UlSTime
                    UlSTimeHour = Util.HourFrom_HHMM(NullTo.Dbl(drw["LOCINFOULSTIME"]));
                    UlSTimeminute = Util.MinuteFrom_HHMM(NullTo.Dbl(drw["LOCINFOULSTIME"]));

                    //UlETime
                    UlETimeHour = Util.HourFrom_HHMM(NullTo.Dbl(drw["LOCINFOULETIME"]));
                    UlETimeminute = Util.MinuteFrom_HHMM(NullTo.Dbl(drw["LOCINFOULETIME"]));
                }

                //Set Default Value
                UlMinute = (UlMinute <= 0) ? 15 : UlMinute;
                // The hour variables are reused to hold total minutes; a stored 9.30 gives 9*60+30
                // = 570. A start or end of 0.00 counts as unset and becomes the default.
                UlSTimeHour = (UlSTimeHour * 60) + UlSTimeminute;
                UlSTimeHour = (UlSTimeHour <= 0) ? (570) : UlSTimeHour;
                UlETimeHour = (UlETimeHour * 60) + UlETimeminute;
                UlETimeHour = (UlETimeHour <= 0) ? (1170) : UlETimeHour;

                caplocTime_Retu = new CaptureLocationTimeSetting();
                caplocTime_Retu.p_UlMinute = UlMinute;
                caplocTime_Retu.p_UlSTimeInMinute = UlSTimeHour;
                caplocTime_Retu.p_UlETimeInMinute = UlETimeHour;
                return true; 
            }
            catch (Exception e)
            {
                eStr_Retu = e.Message;
                return false;
            }
            finally
            {
                UtildAcc.ClosedAcc(dAcc);
            }
        }

        public bool CurrentTimeIsInRange()
        {
            // get current time
            TimeSpan curTime = DateTime.Now.TimeOfDay;
            //Check Time

            return this.TimeIsInRange(curTime.TotalMinutes);
        }

        /// <summary>
        /// Both bounds are inclusive. When the start is later than the end, no time passes both
        /// checks, so the result is always false.
        /// </summary>
        public bool TimeIsInRange(double TimeInMinute_1)
        {
            bool inRange = true;
            if ((TimeInMinute_1 < this.UlSTimeInMinute) || (TimeInMinute_1 > this.UlETimeInMinute))
            {
                inRange = false;
            }
            return inRange;
        }

    }
}
