using SelnoFen;
using NetworkInfo;
using System;
using System.Data;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Forms;
using static SynoRo.DataSync.UtilDataSync;

namespace DashBoard
{
    public class DBSalesSummary : IDashBoardItem
    {
        private const double c_FontSize_Caption = 20;
        private const double c_FontSize_Value = 25;
        private const double c_FontSize_LastUpdate = 14;
        private const double c_Width_Caption = 96d;
        private bool p_HasErr = false;
        private string p_ErrStr = "";
        private Label m_lblSalesAmount;
        private Label m_lblTargetAmount;
        private Label m_lblAchievement;
        private Label m_lblSecSalesAmount;
        private Label m_lblLastUpdate;
        private bool m_InDownLoad = false;
        private DateTime m_DownLoadDate;
        private bool m_RefreshViewCalled = false;

        public event Action<string> ItemTapped;

        public View GetView()
        {
            Frame fraMain;
            if (!CreateView(out fraMain))
            {
                return null;
            }
            return fraMain;
        }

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
            catch (Exception ex)
            {

            }
        }

        public bool HasError
        {
            get
            {
                return p_HasErr;
            }
        }

        public string ErrStr
        {
            get
            {
                return p_ErrStr;
            }
        }

        private bool CreateView(out Frame fraMain_Retu)
        {
            bool CreateView_Ret = false;

            Frame fraMain = null;
            fraMain_Retu = null;

            try
            {
                fraMain = new Frame() { CornerRadius = 5, Padding = new Thickness(5), BackgroundColor = Color.White, BorderColor = Color.FromHex("A2B5D5") };
                StackLayout Lay1 = new StackLayout { Spacing = 1 };
                fraMain.Content = Lay1;

                StackLayout Lay2 = new StackLayout() { Orientation = StackOrientation.Horizontal, Spacing = 1, VerticalOptions = LayoutOptions.Start, HorizontalOptions = LayoutOptions.Fill };
                Lay1.Children.Add(Lay2);
                {
                    Label lblCaption;

                    lblCaption = new Label() { Text = "Sales : ", HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.Center, FontAttributes = FontAttributes.Bold, VerticalTextAlignment = TextAlignment.Center, HorizontalTextAlignment = TextAlignment.End, FontSize = c_FontSize_Caption, WidthRequest = c_Width_Caption };
                    Lay2.Children.Add(lblCaption);
                    m_lblSalesAmount = new Label() { Text = "0.00", HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.Center, FontAttributes = FontAttributes.Bold, VerticalTextAlignment = TextAlignment.Center, HorizontalTextAlignment = TextAlignment.Start, FontSize = c_FontSize_Value };
                    Lay2.Children.Add(m_lblSalesAmount);
                    TapGestureRecognizer tapSalesAmount = new TapGestureRecognizer();
                    tapSalesAmount.Tapped += this.lblSalesAmount_Tapped;
                    m_lblSalesAmount.GestureRecognizers.Add(tapSalesAmount);

                    Lay2 = new StackLayout() { Orientation = StackOrientation.Horizontal, Spacing = 1, VerticalOptions = LayoutOptions.Start, HorizontalOptions = LayoutOptions.Fill };
                    Lay1.Children.Add(Lay2);
                    lblCaption = new Label() { Text = "Target : ", HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.Center, FontAttributes = FontAttributes.Bold, VerticalTextAlignment = TextAlignment.Center, HorizontalTextAlignment = TextAlignment.End, FontSize = c_FontSize_Caption, WidthRequest = c_Width_Caption };
                    Lay2.Children.Add(lblCaption);
                    m_lblTargetAmount = new Label() { Text = "0.00", HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.Center, FontAttributes = FontAttributes.Bold, VerticalTextAlignment = TextAlignment.Center, HorizontalTextAlignment = TextAlignment.Start, FontSize = c_FontSize_Value };
                    Lay2.Children.Add(m_lblTargetAmount);

                    Lay2 = new StackLayout() { Orientation = StackOrientation.Horizontal, Spacing = 1, VerticalOptions = LayoutOptions.Start, HorizontalOptions = LayoutOptions.Fill };
                    Lay1.Children.Add(Lay2);
                    lblCaption = new Label() { Text = "Ach. % : ", HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.Center, FontAttributes = FontAttributes.Bold, VerticalTextAlignment = TextAlignment.Center, HorizontalTextAlignment = TextAlignment.End, FontSize = c_FontSize_Caption, WidthRequest = c_Width_Caption };
                    Lay2.Children.Add(lblCaption);
                    m_lblAchievement = new Label() { Text = "0.00", HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.Center, FontAttributes = FontAttributes.Bold, VerticalTextAlignment = TextAlignment.Center, HorizontalTextAlignment = TextAlignment.Start, FontSize = c_FontSize_Value };
                    Lay2.Children.Add(m_lblAchievement);

                    Lay2 = new StackLayout() { Orientation = StackOrientation.Horizontal, Spacing = 1, VerticalOptions = LayoutOptions.Start, HorizontalOptions = LayoutOptions.Fill };
                    Lay1.Children.Add(Lay2);
                    lblCaption = new Label() { Text = "LM Sec. : ", HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.Center, FontAttributes = FontAttributes.Bold, VerticalTextAlignment = TextAlignment.Center, HorizontalTextAlignment = TextAlignment.End, FontSize = c_FontSize_Caption, WidthRequest = c_Width_Caption };
                    Lay2.Children.Add(lblCaption);
                    m_lblSecSalesAmount = new Label() { Text = "0.00", HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.Center, FontAttributes = FontAttributes.Bold, VerticalTextAlignment = TextAlignment.Center, HorizontalTextAlignment = TextAlignment.Start, FontSize = c_FontSize_Value };
                    Lay2.Children.Add(m_lblSecSalesAmount);
                }

                // Line
                {
                    BoxView BoxView1;
                    Lay1.Children.Add(BoxView1 = new BoxView { Color = Color.Black, VerticalOptions = LayoutOptions.Start, HorizontalOptions = LayoutOptions.Fill, HeightRequest = 0.5f });
                }

                // Last Update
                {
                    Lay2 = new StackLayout() { Orientation = StackOrientation.Horizontal, Spacing = 1, VerticalOptions = LayoutOptions.Start, HorizontalOptions = LayoutOptions.FillAndExpand };
                    Lay1.Children.Add(Lay2);
                    Label lblCaption;
                    lblCaption = new Label() { Text = "Updated On " + new string(' ', 19) + new string(' ', 5) + "(TAP To Refresh)", HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.CenterAndExpand, HorizontalTextAlignment = TextAlignment.Center, VerticalTextAlignment = TextAlignment.Center, FontAttributes = FontAttributes.Bold, FontSize = c_FontSize_LastUpdate, HeightRequest = 30, Margin = new Thickness(6, 0) ,  LineBreakMode = LineBreakMode.NoWrap };
                    Lay2.Children.Add(lblCaption);
                    m_lblLastUpdate = lblCaption;
                    TapGestureRecognizer tapLastUpdate = new TapGestureRecognizer();
                    tapLastUpdate.Tapped += (s, e) => { CallDownLoad(false); };
                    m_lblLastUpdate.GestureRecognizers.Add(tapLastUpdate);
                }

                fraMain_Retu = fraMain;
                CreateView_Ret = true;
            }
            catch (Exception ex)
            {
                p_HasErr = true;
                p_ErrStr = ex.Message + "\nError Occurred In CreateView().";
                CreateView_Ret = false;
            }
            return CreateView_Ret;
        }

        public class SalesSummaryInputPara
        {
            public SynoRo.DataSync.LoginInfo logininfo;
            public SynoRo.DataSync.JSonDate asondate;
        }
        public class SalesSummaryRetuVal
        {
            public SynoRo.DataSync.ErrInfo errinfo;
            public double salesamount;
            public double retuamount;
            public double targetamount;
            public double secsalesamount;
        }

        private void FillView()
        {
            DataAccess TmpdAcc = null;

            try
            {
                TmpdAcc = WelbeNia.UtildAcc.GetNew_Opened_dAcc(SynoRo.RunTimeConfig.g_dAcc);

                String SqlStr = "SELECT * FROM DASHBOARDINFO WHERE DASHBOARDID='" + DBSalesSummary.InfoIds.DashBoardId + "'";
                DataTable dtbTemp;
                String ErrStr;
                if (!TmpdAcc.GetDataTable(SqlStr, out dtbTemp, out ErrStr))
                {
                    return;
                }

                double SalesAmount = 0, TargetAmount = 0;
                foreach (DataRow DtrCurr in dtbTemp.Rows)
                {
                    String INFOID = WelbeNia.NullTo.Str(DtrCurr["INFOID"]);
                    String INFOVAL = WelbeNia.NullTo.Str(DtrCurr["INFOVAL"]);
                    if (INFOID == DBSalesSummary.InfoIds.SalesAmount)
                    {
                        SalesAmount = WelbeNia.NullTo.Dbl(INFOVAL);
                    }
                    else if (INFOID == DBSalesSummary.InfoIds.TargetAmount)
                    {
                        TargetAmount = WelbeNia.NullTo.Dbl(INFOVAL);
                    }
                    else if (INFOID == DBSalesSummary.InfoIds.SecSalesAmount)
                    {
                        m_lblSecSalesAmount.Text = WelbeNia.NullTo.Dbl(INFOVAL).ToString("0.00");
                    }
                    else if (INFOID == DBSalesSummary.InfoIds.DownLoadDateTime)
                    {
                        m_lblLastUpdate.Text = "Updated On " + INFOVAL + new string(' ', 5) + "(TAP To Refresh)";
                    }
                }

                m_lblSalesAmount.Text = SalesAmount.ToString("0.00");
                m_lblTargetAmount.Text = TargetAmount.ToString("0.00");
                if (SalesAmount > 0 && TargetAmount > 0)
                {
                    m_lblAchievement.Text = (SalesAmount / TargetAmount * 100).ToString("0.00");
                }
                else
                {
                    m_lblAchievement.Text = "0.00";
                }
            }
            catch (Exception ex)
            {
                return;
            }
            finally
            {
                WelbeNia.UtildAcc.ClosedAcc(TmpdAcc);
            }
        }

        private async void CallDownLoad(bool CheckDownLoadDate_1)
        {
            Color? o_Color=null;
            if (m_InDownLoad)
            {
                return;
            }
            try
            {
                m_InDownLoad = true;
                if (CheckDownLoadDate_1)
                {
                    if (m_DownLoadDate >= DateTime.Now.Date)
                    {
                        return;
                    }
                }

                o_Color = m_lblLastUpdate.BackgroundColor;
                m_lblLastUpdate.BackgroundColor = Color.LightGreen;
                bool DownLoadOk = await Task.Run(() => DownLoadData());
                m_lblLastUpdate.BackgroundColor = o_Color.Value;
                o_Color = null;
                if (DownLoadOk)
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
                    if (o_Color.HasValue)
                    {
                        m_lblLastUpdate.BackgroundColor = o_Color.Value;
                    }
                }
                catch
                {
                }
            }
        }

        private bool DownLoadData()
        {
            SynoRo.DataSync.DataSyncWorkEnvironment DSWE;
            DataAccess TmpdAcc = null;
            HttpWebResponse WebResp = null;

            try
            {
                if (!DependencyService.Get<INetworkInfo>().NetworkIsConnected())
                {
                    return false;
                }

                TmpdAcc = WelbeNia.UtildAcc.GetNew_Opened_dAcc(SynoRo.RunTimeConfig.g_dAcc);
                if (TmpdAcc == null)
                {
                    return false;
                }

                string ErrStr;
                if (!SynoRo.DataSync.UtilDataSync.GetDataSyncWorkEnv(TmpdAcc, out DSWE, out ErrStr))
                {
                    return false;
                }

                String ActionUrl = DSWE.ServerUrl1;
                ActionUrl += ((ActionUrl.Length > 0) && (ActionUrl.Substring(ActionUrl.Length - 1, 1) != "/") ? "/" : "") + "DownLoadData.SVC/SalesSummary";

                SalesSummaryInputPara InputPara = new SalesSummaryInputPara();
                InputPara.logininfo = DSWE.LogInInfo;
                InputPara.asondate = SynoRo.DataSync.UtilDataSync.Date2JSonDate(DateTime.Now.Date);
                String JsonStr;
                if (!WelbeNia.WebApi.SerializeInJSon(InputPara, out JsonStr, out ErrStr))
                {
                    return false;
                }

                if (!WelbeNia.WebApi.PostData(ActionUrl, Encoding.UTF8.GetBytes(JsonStr), out WebResp, out ErrStr))
                {
                    return false;
                }

                if (!WelbeNia.WebApi.WebResponse_Get_Response_String(WebResp, out JsonStr, out ErrStr))
                {
                    return false;
                }

                SalesSummaryRetuVal RetuVal;
                if (!WelbeNia.WebApi.DeSerializeFromJSon(JsonStr, out RetuVal, out ErrStr))
                {
                    return false;
                }

                if (RetuVal.errinfo == null)
                {
                    return false;
                }

                if (RetuVal.errinfo.errcode != 0)
                {
                    return false;
                }

                {
                    String SqlStr = "DELETE FROM DASHBOARDINFO WHERE DASHBOARDID = '" + DBSalesSummary.InfoIds.DashBoardId + "'";
                    TmpdAcc.ExecuteQuery(SqlStr, out ErrStr);
                    SqlStr = "INSERT INTO DASHBOARDINFO (DASHBOARDID, INFOID, INFOVAL) "
                            + " VALUES ('" + DBSalesSummary.InfoIds.DashBoardId + "','" + DBSalesSummary.InfoIds.SalesAmount + "','" + (RetuVal.salesamount - RetuVal.retuamount).ToString("0.00") + "')";
                    TmpdAcc.ExecuteQuery(SqlStr, out ErrStr);
                    SqlStr = "INSERT INTO DASHBOARDINFO (DASHBOARDID, INFOID, INFOVAL) "
                        + " VALUES ('" + DBSalesSummary.InfoIds.DashBoardId + "','" + DBSalesSummary.InfoIds.TargetAmount + "','" + RetuVal.targetamount.ToString("0.00") + "')";
                    TmpdAcc.ExecuteQuery(SqlStr, out ErrStr);
                    SqlStr = "INSERT INTO DASHBOARDINFO (DASHBOARDID, INFOID, INFOVAL) "
                            + " VALUES ('" + DBSalesSummary.InfoIds.DashBoardId + "','" + DBSalesSummary.InfoIds.SecSalesAmount + "','" + RetuVal.secsalesamount.ToString("0.00") + "')";
                    TmpdAcc.ExecuteQuery(SqlStr, out ErrStr);
                    SqlStr = "INSERT INTO DASHBOARDINFO (DASHBOARDID, INFOID, INFOVAL) "
                             + " VALUES ('" + DBSalesSummary.InfoIds.DashBoardId + "','" + DBSalesSummary.InfoIds.DownLoadDateTime + "','" + DateTime.Now.ToString("dd/MM/yyyy HH:mm") + "')";
                    TmpdAcc.ExecuteQuery(SqlStr, out ErrStr);
                }

                return true;
            }
            catch (Exception ex)
            {
                return false;
            }
            finally
            {
                WelbeNia.WebApi.WebResponse_Close(WebResp);
                WelbeNia.UtildAcc.ClosedAcc(TmpdAcc);
            }
        }

        private static class InfoIds
        {
            public static String DashBoardId = "SALESSUMMARY";
            public static String SalesAmount = "SALESAMOUNT";
            public static String TargetAmount = "TARGETAMOUNT";
            public static String SecSalesAmount = "SECSALESAMOUNT";
            public static String DownLoadDateTime = "DOWNLOADDATETIME";
        }

        private void lblSalesAmount_Tapped(object sender, EventArgs e)
        {
            try
            {
                ItemTapped?.Invoke(InfoIds.SalesAmount);
            }
            catch
            {
            }
        }
    }
}
