using SelnoFen;
using WelbeNia;
using Syncfusion.XForms.ComboBox;
using System;
using System.Data;
using Xamarin.Forms;
using NetworkInfo;
using System.Net;
using System.Threading.Tasks;

namespace DashBoard
{
    public class DBOutStandingSummary : IDashBoardItem
    {
        //===============================================
        const double c_FontSize_Caption = 20;
        const double c_FontSize_Value = 25;
        const double c_FontSize_LastUpdate = 14;
        const double c_Width_Caption = 75;
        //===============================================
        public class OSSummaryInputPara
        {
            public SynoRo.DataSync.LoginInfo logininfo;
            public SynoRo.DataSync.JSonDate asondate;
        }
        //===============================================
        public class OSSummaryRetuVal
        {
            public SynoRo.DataSync.ErrInfo errinfo;
            public double osamount;
            public double odamount;
        }
        //===============================================
        static class InfoIds
        {
            public static string DashBoardId = "OSSUMMARY";
            public static string OsAmount = "OSAMOUNT";
            public static string OdAmount = "ODAMOUNT";
            public static string DownLoadDateTime = "DOWNLOADDATETIME";
        }
        //===============================================
        string p_ErrStr = "";
        bool p_HasErr = false;
        Label m_lblOsAmount;
        Label m_lblOdAmount;
        Label m_lblLastUpdate;
        //===============================================
        Color m_LabelTextColor = Color.Black;
        //===============================================
        bool m_InDownLoad = false;
        DateTime m_DownLoadDate;
        //===============================================
        bool m_RefreshViewCalled = false;
        //===============================================
        public event Action<string> ItemTapped;
        //===============================================
        public View GetView()
        {
            Frame fraMain_l;

            if (!CreateView(out fraMain_l))
                return null;

            return fraMain_l;
        }
        //===============================================
        public void RefreshView()
        {
            try
            {
                if (!m_RefreshViewCalled)
                {
                    m_RefreshViewCalled = true;
                    FillView();
                }

                CallDownLoad(true);
            }
            catch (Exception)
            {
            }

        }
        //===============================================
        public bool HasError
        {
            get
            {
                return p_HasErr;
            }
        }
        //===============================================
        public string ErrStr
        {
            get
            {
                return p_ErrStr;
            }
        }
        //===============================================
        bool CreateView(out Frame fraMain_Retu)
        {
            bool o_RetuVal = false;

            fraMain_Retu = null;

            try
            {
                StackLayout stkMain;
                StackLayout stkHorizontal;
                Frame fra1 = new Frame();

                fra1.CornerRadius = 5;
                fra1.Padding = new Thickness(5);
                fra1.BackgroundColor = Color.White;
                fra1.BorderColor = Color.FromHex("A2B5D5");

                stkMain = new StackLayout();
                fra1.Content = stkMain;
                stkMain.Spacing = 1;

                stkHorizontal = new StackLayout();
                stkMain.Children.Add(stkHorizontal);
                stkHorizontal.Orientation = StackOrientation.Horizontal;
                stkHorizontal.Spacing = 1;
                stkHorizontal.VerticalOptions = LayoutOptions.Start;
                stkHorizontal.HorizontalOptions = LayoutOptions.Fill;

                Label label;
                label = new Label();
                m_LabelTextColor = label.TextColor;
                stkHorizontal.Children.Add(label);
                label.Text = "O/S : ";
                label.HorizontalOptions = LayoutOptions.Start;
                label.VerticalOptions = LayoutOptions.Center;
                label.FontAttributes = FontAttributes.Bold;
                label.VerticalTextAlignment = TextAlignment.Center;
                label.HorizontalTextAlignment = TextAlignment.End;
                label.FontSize = c_FontSize_Caption;
                label.WidthRequest = c_Width_Caption;

                label = new Label();
                m_lblOsAmount = label;
                stkHorizontal.Children.Add(label);
                label.Text = "0.00";
                label.HorizontalOptions = LayoutOptions.Start;
                label.VerticalOptions = LayoutOptions.Center;
                label.FontAttributes = FontAttributes.Bold;
                label.VerticalTextAlignment = TextAlignment.Center;
                label.HorizontalTextAlignment = TextAlignment.Start;
                label.FontSize = c_FontSize_Value;

                TapGestureRecognizer tgs = new TapGestureRecognizer();
                tgs.Tapped += lblOsAmount_Tapped;
                label.GestureRecognizers.Add(tgs);

                stkHorizontal = new StackLayout();
                stkMain.Children.Add(stkHorizontal);
                stkHorizontal.Orientation = StackOrientation.Horizontal;
                stkHorizontal.Spacing = 1;
                stkHorizontal.VerticalOptions = LayoutOptions.Start;
                stkHorizontal.HorizontalOptions = LayoutOptions.Fill;

                label = new Label();
                stkHorizontal.Children.Add(label);
                label.Text = "O.Due : ";
                label.HorizontalOptions = LayoutOptions.Start;
                label.VerticalOptions = LayoutOptions.Center;
                label.FontAttributes = FontAttributes.Bold;
                label.VerticalTextAlignment = TextAlignment.Center;
                label.HorizontalTextAlignment = TextAlignment.End;
                label.FontSize = c_FontSize_Caption;
                label.WidthRequest = c_Width_Caption;

                label = new Label();
                m_lblOdAmount = label;
                stkHorizontal.Children.Add(label);
                label.Text = "0.00";
                label.HorizontalOptions = LayoutOptions.Start;
                label.VerticalOptions = LayoutOptions.Center;
                label.FontAttributes = FontAttributes.Bold;
                label.VerticalTextAlignment = TextAlignment.Center;
                label.HorizontalTextAlignment = TextAlignment.Start;
                label.FontSize = c_FontSize_Value;

                BoxView bxv;
                bxv = new BoxView();
                stkMain.Children.Add(bxv);
                bxv.Color = Color.Black;
                bxv.VerticalOptions = LayoutOptions.Start;
                bxv.HorizontalOptions = LayoutOptions.Fill;
                bxv.HeightRequest = 0.5;

                stkHorizontal = new StackLayout();
                stkMain.Children.Add(stkHorizontal);
                stkHorizontal.Orientation = StackOrientation.Horizontal;
                stkHorizontal.Spacing = 1;
                stkHorizontal.VerticalOptions = LayoutOptions.Start;
                stkHorizontal.HorizontalOptions = LayoutOptions.FillAndExpand;

                label = new Label();
                stkHorizontal.Children.Add(label);
                label.Text = "Updated On " + new String(' ', 19) + new String(' ', 5) + "(TAP To Refresh)";
                label.HorizontalOptions = LayoutOptions.FillAndExpand;
                label.VerticalOptions = LayoutOptions.CenterAndExpand;
                label.HorizontalTextAlignment = TextAlignment.Center;
                label.VerticalTextAlignment = TextAlignment.Center;
                label.FontAttributes = FontAttributes.Bold;
                label.FontSize = c_FontSize_LastUpdate;
                label.HeightRequest = 30;
                label.Margin = new Thickness(6, 0);
                label.LineBreakMode = LineBreakMode.NoWrap;
                m_lblLastUpdate = label;

                tgs = new TapGestureRecognizer();
                tgs.Tapped += (s, e) =>
                {
                    CallDownLoad(false);
                };
                m_lblLastUpdate.GestureRecognizers.Add(tgs);

                fraMain_Retu = fra1;

                o_RetuVal = true;
            }
            catch (Exception e1)
            {
                p_HasErr = true;
                p_ErrStr = e1.Message + "\n" + "Error Occurred In CreateView().";
                o_RetuVal = false;
            }
            return (o_RetuVal);
        }
        //===============================================
        void FillView()
        {
            DataAccess da_l = null;
            DataTable dtbl_l;
            string sql_l;
            string errStr_l;

            string infoid;
            string infoval;

            double osamount = 0;
            double odamount = 0;

            try
            {

                da_l = WelbeNia.UtildAcc.GetNew_Opened_dAcc(SynoRo.RunTimeConfig.g_dAcc);

                sql_l = "SELECT * FROM DASHBOARDINFO WHERE DASHBOARDID='" + InfoIds.DashBoardId + "'";

                if (!da_l.GetDataTable(sql_l, out dtbl_l, out errStr_l))
                    return;

                foreach (DataRow dr in dtbl_l.Rows)
                {
                    infoid = NullTo.Str(dr["INFOID"]);
                    infoval = NullTo.Str(dr["INFOVAL"]);

                    if (infoid == InfoIds.OsAmount)
                    {
                        osamount = NullTo.Dbl(infoval);
                    }
                    else if (infoid == InfoIds.OdAmount)
                    {
                        odamount = NullTo.Dbl(infoval);
                    }
                    else if (infoid == InfoIds.DownLoadDateTime)
                    {
                        m_lblLastUpdate.Text = "Updated On " + infoval + new String(' ', 5) + "(TAP To Refresh)";
                    }
                }

                m_lblOsAmount.Text = osamount.ToString("0.00");
                m_lblOdAmount.Text = odamount.ToString("0.00"); ;
                m_lblOdAmount.TextColor = odamount > 0 ? Color.Red : m_LabelTextColor;

                return;

            }
            catch (Exception)
            {
                return;
            }
            finally
            {
                WelbeNia.UtildAcc.ClosedAcc(da_l);
            }
        }
        //===============================================
        async void CallDownLoad(bool CheckDownLoadDate_1)
        {
            Color? o_Color = null;

            if (m_InDownLoad)
                return;

            try
            {
                m_InDownLoad = true;

                if (CheckDownLoadDate_1)
                {
                    if (m_DownLoadDate >= DateTime.Now.Date)
                        return;
                }

                o_Color = m_lblLastUpdate.BackgroundColor;
                m_lblLastUpdate.BackgroundColor = Color.LightGreen;

                bool b1 = await Task.Run(() =>
                {
                    return DownLoadData();
                });

                m_lblLastUpdate.BackgroundColor = o_Color.Value;
                o_Color = null;

                if (b1)
                {
                    m_DownLoadDate = DateTime.Now.Date;
                    FillView();
                }
            }
            catch
            {

            }
            finally
            {
                m_InDownLoad = false;

                try
                {
                    if (o_Color != null)
                        m_lblLastUpdate.BackgroundColor = o_Color.Value;
                }
                catch { }
            }
        }
        //===============================================
        bool DownLoadData()
        {
            SynoRo.DataSync.DataSyncWorkEnvironment o_WorkEnv;

            DataAccess dAcc = null;
            HttpWebResponse resp_l = null;
            string errStr_l;

            try
            {
                if (!DependencyService.Get<INetworkInfo>().NetworkIsConnected())
                    return false;

                dAcc = UtildAcc.GetNew_Opened_dAcc(SynoRo.RunTimeConfig.g_dAcc);
                if (dAcc == null)
                    return false;

                if (!SynoRo.DataSync.UtilDataSync.GetDataSyncWorkEnv(dAcc, out o_WorkEnv, out errStr_l))
                    return false;

                string url_l;
                string serializedValue_l;
                byte[] byte1_l;

                url_l = o_WorkEnv.ServerUrl1;
                url_l = url_l + ((url_l.Length > 0 && url_l.Substring(url_l.Length - 1, 1) != "/") ? "/" : "") + "DownLoadData.SVC/OSSummary";

                OSSummaryInputPara inpPara = new OSSummaryInputPara();
                inpPara.logininfo = o_WorkEnv.LogInInfo;
                inpPara.asondate = SynoRo.DataSync.UtilDataSync.Date2JSonDate(DateTime.Now.Date);

                if (!WebApi.SerializeInJSon(inpPara, out serializedValue_l, out errStr_l))
                    return false;

                byte1_l = System.Text.Encoding.UTF8.GetBytes(serializedValue_l);

                if (!WebApi.PostData(url_l, byte1_l, out resp_l, out errStr_l))
                    return false;

                if (!WebApi.WebResponse_Get_Response_String(resp_l, out serializedValue_l, out errStr_l))
                    return false;

                OSSummaryRetuVal retuVal;

                if (!WebApi.DeSerializeFromJSon(serializedValue_l, out retuVal, out errStr_l))
                    return false;

                if (retuVal.errinfo == null)
                    return false;

                if (retuVal.errinfo.errcode != 0)
                    return false;

                string sql_l;

                sql_l = "DELETE FROM DASHBOARDINFO WHERE DASHBOARDID = '" + InfoIds.DashBoardId + "'";
                dAcc.ExecuteQuery(sql_l, out errStr_l);

                sql_l = "INSERT INTO DASHBOARDINFO (DASHBOARDID, INFOID, INFOVAL) " + " VALUES ('" + InfoIds.DashBoardId + "','" + InfoIds.OsAmount + "','" + retuVal.osamount.ToString("0.00") + "')";
                dAcc.ExecuteQuery(sql_l, out errStr_l);

                sql_l = "INSERT INTO DASHBOARDINFO (DASHBOARDID, INFOID, INFOVAL) " + " VALUES ('" + InfoIds.DashBoardId + "','" + InfoIds.OdAmount + "','" + retuVal.odamount.ToString("0.00") + "')";
                dAcc.ExecuteQuery(sql_l, out errStr_l);

                sql_l = "INSERT INTO DASHBOARDINFO (DASHBOARDID, INFOID, INFOVAL) " + " VALUES ('" + InfoIds.DashBoardId + "','" + InfoIds.DownLoadDateTime + "','" + DateTime.Now.ToString("dd/MM/yyyy HH:mm") + "')";
                dAcc.ExecuteQuery(sql_l, out errStr_l);

                return true;
            }
            catch (Exception)
            {
                return false;
            }
            finally
            {
                WebApi.WebResponse_Close(resp_l);
                UtildAcc.ClosedAcc(dAcc);
            }
        }
        //===============================================
        void lblOsAmount_Tapped(object sender, EventArgs e)
        {
            try
            {
                if (ItemTapped != null)
                    ItemTapped("OSAMOUNT");

                return;
            }
            catch { }
        }
        //===============================================
    }
}
