/*
 * Builds a tree of posts from the local POSTMST table, starting at the row flagged ISSELF=1, then
 * posts a request to the server's SalesDetail endpoint and folds the returned sales, RetuAmount
 * and target figures into that tree. OnAppearing calls MainCall, which runs CreateDisplayElement
 * and then DownLoadData on background tasks and finally shows the root through DisplayCurrent.
 * CreateDisplayElement must finish first, because DownLoadData matches every record against
 * m_deMain. The page shares m_deMain, m_deCurrent, m_SfmLineNo and m_eStr across these methods.
 * Tapping a row with children moves down one level, and back moves up one level or closes the page
 * at the root.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SynoRo.UI
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class rptSalesDetail : ContentPage
    {
        public rptSalesDetail()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Stays 0 until a load succeeds and then becomes 1, so OnAppearing does not reload. After
        /// a failed load it is still 0, which makes MainCall navigate back.
        /// </summary>
        private int m_FormState = 0;
        /// <summary>
        /// While this is 1, MainCall returns at once and OnBackButtonPressed swallows the back
        /// press.
        /// </summary>
        private int m_DownLoadFlg = -1; //-1 = No Start,1=Running,2=Running Over
        /// <summary>
        /// Each failing step writes its error text here, and MainCall shows it in an alert.
        /// </summary>
        private string m_eStr = "";
        /// <summary>
        /// Holds the POSTMST rows with ISSELF=1; only the first row is read.
        /// </summary>
        private System.Data.DataTable dTblPost;
        /// <summary>
        /// Read from the self post row. When it is greater than 0, DownLoadData puts a Pool level
        /// between each post and its GL nodes and applies targets, and DisplayCurrent shows the
        /// target rows for posts.
        /// </summary>
        private int m_SfmLineNo=0;

        /// <summary>
        /// A node of the report tree: Post nodes come from the local master, while Pool and GL
        /// nodes are created from server records. The list view binds to a node's Children.
        /// </summary>
        private class DisplayElement
        {
            public enum TypeIdEnum
            {
                Post = 1,
                Pool = 2,
                GL = 3
            }

            /// <summary>
            /// A node is identified by Rid together with TypeId, so the same Rid can appear under
            /// different types.
            /// </summary>
            public string Rid = "";
            public string Name = "";
            public TypeIdEnum TypeId = TypeIdEnum.Post;
            public double SalesAmount = 0;
            public double RetuAmount = 0;
            public double NetSalesAmount = 0;
            public double TargetAmount = 0;
            public DisplayElement Parent = null;
            public readonly List<DisplayElement> Children = new List<DisplayElement>();

            public enum ValueIdEnum
            {
                SalesAmount = 1,
                RetuAmount = 2,
                NetSalesAmount = 3,
                TargetAmount = 4
            }

            /// <summary>
            /// Depth-first search that returns the first node, this one included, whose Rid and
            /// TypeId both match, or null if none does. Each child is tested before its own subtree
            /// is searched, and the siblings that follow come after that subtree.
            /// </summary>
            public DisplayElement GetElement(string Rid_1, TypeIdEnum TypeId_1)
            {
                DisplayElement de = null;

                if (Rid == Rid_1 && TypeId == TypeId_1)
                {
                    de = this;
                    return de;
                }
                foreach (DisplayElement d in Children)
                {
                    if (d.TypeId == TypeId_1 && d.Rid == Rid_1)
                    {
                        de = d;
                        return de;
                    }
                    else
                    {
                        de = d.GetElement(Rid_1, TypeId_1);
                        if (de != null)
                        {
                            return de;
                        }
                    }
                }
                return de;
            }

            /// <summary>
            /// Adds Value_1 to the chosen amount on every ancestor but not on this node itself,
            /// rounding to 2 places after each addition. For example, calling it on post B under
            /// root A with 10.5 adds 10.5 to A only, so the caller must update the node itself
            /// separately.
            /// </summary>
            public void AddValueInParent(ValueIdEnum Id_1, double Value_1)
            {
                DisplayElement d;

                // Walks up the Parent chain until it reaches the root, whose Parent is null.
                for (d = Parent; d != null; d = d.Parent)
                {
                    if (Id_1 == ValueIdEnum.SalesAmount)
                    {
                        d.SalesAmount = Math.Round(d.SalesAmount + Value_1, 2);
                    }
                    else if (Id_1 == ValueIdEnum.RetuAmount)
                    {
                        d.RetuAmount = Math.Round(d.RetuAmount + Value_1, 2);
                    }
                    else if (Id_1 == ValueIdEnum.NetSalesAmount)
                    {
                        d.NetSalesAmount = Math.Round(d.NetSalesAmount + Value_1, 2);
                    }
                    else if (Id_1 == ValueIdEnum.TargetAmount)
                    {
                        d.TargetAmount = Math.Round(d.TargetAmount + Value_1, 2);
                    }
                }
            }
        }

        /// <summary>
        /// m_deMain is the root, built once by CreateDisplayElement; m_deCurrent is the node whose
        /// children are listed.
        /// </summary>
        private DisplayElement m_deMain;
        private DisplayElement m_deCurrent;

        /// <summary>
        /// Runs on the UI thread and awaits both loading steps on background tasks, so the page
        /// stays responsive while the spinner shows.
        /// </summary>
        private async void MainCall()
        {
            if (m_DownLoadFlg == 1)
            {
                return;
            }
            switch (m_FormState)
            {
                case 0:
                    bool Ret = false;

                    // The flag is set before the first await, so a second OnAppearing during the
                    // load returns early at the guard above.
                    m_DownLoadFlg = 1;
                    slRepo.IsEnabled = false;
                    aiDownLoadData.IsVisible = true;
                    aiDownLoadData.IsRunning = true;
                    gridHed.IsVisible = false;
                    // The post tree must exist before DownLoadData runs, because DownLoadData
                    // looks up posts in m_deMain.
                    Ret = await System.Threading.Tasks.Task.Run(() => CreateDisplayElement());
                    if (Ret == true)
                    {
                        Ret = await System.Threading.Tasks.Task.Run(() => DownLoadData());
                    }
                    aiDownLoadData.IsRunning = false;
                    aiDownLoadData.IsVisible = false;
                    slRepo.IsEnabled = true;
                    m_DownLoadFlg = 2;
                    // On failure m_FormState is still 0, so after the alert the block below clears
                    // m_deCurrent and NavigateToBack closes the page instead of moving to a
                    // parent.
                    if (Ret == false)
                    {
                        DisplayAlert("", m_eStr, "Ok");
                        break;
                    }
                    else
                    {
                        m_FormState = 1;
                        DisplayCurrent();
                    }
                    break;
                default: break;
            }
            if (m_FormState <= 0)
            {
                m_deCurrent = null;
                NavigateToBack();
            }
        }

        /// <summary>
        /// Request body for SalesDetail: the stored login info and today's date as the as-on date.
        /// </summary>
        public class SalesDetailInputPara
        {
            public DataSync.LoginInfo logininfo;
            public DataSync.JSonDate asondate;
        }

        /// <summary>
        /// Server reply: errinfo with a status, lov with sales records and lovtarget with target
        /// records.
        /// </summary>
        public class SalesDetailRetuVal
        {
            public DataSync.ErrInfo errinfo;
            public List<SalesDetailValRecord> lov;
            public List<TargetDetailValRecord> lovtarget;
        }

        /// <summary>
        /// One sales row. postrid is matched to an existing Post node; the pool and GL ids name
        /// nodes that are created on demand.
        /// </summary>
        public class SalesDetailValRecord
        {
            public string postrid;
            public string mktgeoridpool;
            public string mktgeonamepool;
            public string glrid;
            public string glname;
            public double salesamount;
            public double retuamount;
        }

        public class TargetDetailValRecord
        {
            public string postrid;
            public string mktgeoridpool;
            public string mktgeonamepool;
            public double targetamount;
        }

        /// <summary>
        /// Opens data access, reads the sync settings, builds the URL, posts the JSON request,
        /// deserializes the reply, checks errinfo and merges the records into the tree. Returns
        /// false with m_eStr set at the first failing step, and the data access is closed in
        /// finally.
        /// </summary>
        private bool DownLoadData()
        {
            DataSync.DataSyncWorkEnvironment dataSyncWorkEnv;
            SelnoFen.DataAccess dAcc = null;
            System.Net.HttpWebResponse respPara = null;
            string URL, jsonStr;
            SalesDetailInputPara sParam;
            SalesDetailRetuVal rRecd;
            DisplayElement deMain, deChild, deChildPool, deChildGL, d;
            double SalesAmountNet;

            try
            {
                dAcc = WelbeNia.UtildAcc.GetNew_Opened_dAcc(RunTimeConfig.g_dAcc);
                if (dAcc == null)
                {
                    m_eStr = "Can't Create Data Access Object.";
                    return false;
                }

                if (DataSync.UtilDataSync.GetDataSyncWorkEnv(dAcc, out dataSyncWorkEnv, out m_eStr) == false)
                {
                    return false;
                }

                URL = dataSyncWorkEnv.ServerUrl1;
                // Adds "/" only when the URL is non-empty and does not already end in one. For
                // example, "x/api" becomes "x/api/" and then "x/api/DownLoadData.SVC/SalesDetail".
                URL += ((URL).Length > 0) && ((URL).Substring((URL).Length - 1, 1) != "/") ? "/" : "";
                URL += "DownLoadData.SVC/SalesDetail";

                // Input.

                sParam = new SalesDetailInputPara()
                {
                    logininfo = dataSyncWorkEnv.LogInInfo
                    , asondate = DataSync.UtilDataSync.Date2JSonDate(DateTime.Now.Date)
                };
                // Serializes the request and posts it as UTF-8 bytes.
                if (WelbeNia.WebApi.SerializeInJSon(sParam, out jsonStr, out m_eStr) == false)
                {
                    return false;
                }
                if (WelbeNia.WebApi.PostData(URL, System.Text.Encoding.UTF8.GetBytes(jsonStr), out respPara, out m_eStr) == false)
                {
                    return false;
                }

                // Output.

                if (WelbeNia.WebApi.WebResponse_Get_Response_String(respPara, out jsonStr, out m_eStr) == false)
                {
                    return false;
                }
                if (WelbeNia.WebApi.DeSerializeFromJSon<SalesDetailRetuVal>(jsonStr, out rRecd, out m_eStr) == false)
                {
                    return false;
                }
                // A reply without errinfo counts as a failure, and a nonzero errcode surfaces the
                // server's errdesc.
                if (rRecd.errinfo == null)
                {
                    m_eStr = "Error Info. Was Not Returned From Server.";
                    return false;
                }
                if (rRecd.errinfo.errcode != 0)
                {
                    m_eStr = rRecd.errinfo.errdesc;
                    return false;
                }

                // Each record is attached to the Post node anywhere in the tree with that postrid;
                // records for posts not in the tree are skipped. The post and all its ancestors
                // take the amounts, and the Pool and GL nodes below get the same amounts without
                // passing them upward again.
                foreach (SalesDetailValRecord rd in rRecd.lov)
                {
                    deMain = m_deMain.GetElement(rd.postrid, DisplayElement.TypeIdEnum.Post);
                    if (deMain != null)
                    {
                        // Net is sales minus RetuAmount. For example, 150.25 - 20.10 = 130.15.
                        SalesAmountNet = Math.Round(rd.salesamount - rd.retuamount, 2);
                        deMain.SalesAmount = Math.Round(deMain.SalesAmount + rd.salesamount, 2);
                        deMain.RetuAmount = Math.Round(deMain.RetuAmount + rd.retuamount, 2);
                        deMain.NetSalesAmount = Math.Round(deMain.NetSalesAmount + SalesAmountNet, 2);
                        deMain.AddValueInParent(DisplayElement.ValueIdEnum.SalesAmount, rd.salesamount);
                        deMain.AddValueInParent(DisplayElement.ValueIdEnum.RetuAmount, rd.retuamount);
                        deMain.AddValueInParent(DisplayElement.ValueIdEnum.NetSalesAmount, SalesAmountNet);
                        // deChild is the node that receives the GL child: the post itself, or the
                        // pool when the Pool level is on.
                        deChild = deMain;
                        if (m_SfmLineNo > 0)
                        {
                            // Reuses an existing pool child of this post with the same Rid. Find
                            // returns null when there is none, and a new node is then created.
                            deChildPool = deChild.Children.Find(c => c.Rid == rd.mktgeoridpool && c.TypeId == DisplayElement.TypeIdEnum.Pool);
                            if (deChildPool == null)
                            {
                                deChildPool = new DisplayElement();
                                deChildPool.Rid = rd.mktgeoridpool;
                                deChildPool.Name = rd.mktgeonamepool;
                                deChildPool.TypeId = DisplayElement.TypeIdEnum.Pool;
                                deChildPool.Parent = deChild;
                                deChild.Children.Add(deChildPool);
                            }
                            deChildPool.SalesAmount = Math.Round(deChildPool.SalesAmount + rd.salesamount, 2);
                            deChildPool.RetuAmount = Math.Round(deChildPool.RetuAmount + rd.retuamount, 2);
                            deChildPool.NetSalesAmount = Math.Round(deChildPool.NetSalesAmount + SalesAmountNet, 2);
                            deChild = deChildPool;
                        }
                        // Searches only deChild's direct children, so the same glrid under two
                        // pools gives two separate GL nodes.
                        deChildGL = deChild.Children.Find(c => c.Rid == rd.glrid && c.TypeId == DisplayElement.TypeIdEnum.GL);
                        if (deChildGL == null)
                        {
                            deChildGL = new DisplayElement();
                            deChildGL.Rid = rd.glrid;
                            deChildGL.Name = rd.glname;
                            deChildGL.TypeId = DisplayElement.TypeIdEnum.GL;
                            deChildGL.Parent = deChild;
                            deChild.Children.Add(deChildGL);
                        }
                        deChildGL.SalesAmount = Math.Round(deChildGL.SalesAmount + rd.salesamount, 2);
                        deChildGL.RetuAmount = Math.Round(deChildGL.RetuAmount + rd.retuamount, 2);
                        deChildGL.NetSalesAmount = Math.Round(deChildGL.NetSalesAmount + SalesAmountNet, 2);
                    }
                }

                // Targets apply only when the Pool level is on. Each target lands on the pool
                // under its post, which is created if no sales created it, and AddValueInParent
                // carries the amount to the post and every ancestor above it.
                if (m_SfmLineNo > 0)
                {
                    foreach (TargetDetailValRecord rd in rRecd.lovtarget)
                    {
                        deMain = m_deMain.GetElement(rd.postrid, DisplayElement.TypeIdEnum.Post);
                        if (deMain != null)
                        {
                            deChild = deMain;
                            deChildPool = deChild.Children.Find(c => c.Rid == rd.mktgeoridpool && c.TypeId == DisplayElement.TypeIdEnum.Pool);
                            if (deChildPool == null)
                            {
                                deChildPool = new DisplayElement();
                                deChildPool.Rid = rd.mktgeoridpool;
                                deChildPool.Name = rd.mktgeonamepool;
                                deChildPool.TypeId = DisplayElement.TypeIdEnum.Pool;
                                deChildPool.Parent = deChild;
                                deChild.Children.Add(deChildPool);
                            }
                            d = deChildPool;
                            d.TargetAmount = Math.Round(d.TargetAmount + rd.targetamount, 2);
                            d.AddValueInParent(DisplayElement.ValueIdEnum.TargetAmount, rd.targetamount);
                        }

                    }
                }

                return true;
            }
            catch (Exception e)
            {
                // Appends the method name to the exception message so the alert shows where the
                // failure happened.
                m_eStr = e.Message + "\nError Occurred In DownLoadData()."; return false;
            }
            finally
            {
                // Closes the data access on success, on failure and on exception alike.
                WelbeNia.UtildAcc.ClosedAcc(dAcc);
            }
        }

        /// <summary>
        /// Reads the self post row, sets m_SfmLineNo, builds the root and its subtree through
        /// AddChildren, and sets m_deMain and m_deCurrent only once all of that succeeds.
        /// </summary>
        private bool CreateDisplayElement()
        {
            string Sqls;
            SelnoFen.DataAccess dAcc = null;

            try
            {
                dAcc = WelbeNia.UtildAcc.GetNew_Opened_dAcc(RunTimeConfig.g_dAcc);
                if (dAcc == null)
                {
                    m_eStr = "Can't Create Data Access Object.";
                    return false;
                }

                Sqls = "SELECT * FROM POSTMST WHERE ISSELF=1";
                if (dAcc.GetDataTable(Sqls, out dTblPost, out m_eStr) == false)
                {
                    return false;
                }
                // A missing self row is a failure; when several rows match, only the first is
                // used.
                if (dTblPost.Rows.Count <= 0)
                {
                    m_eStr = "Your Post Not Found In Master."; return false;
                }
                var dr = dTblPost.Rows[0];
                m_SfmLineNo = WelbeNia.NullTo.Int32(dr["SFMLINENO"]);
                var de = new DisplayElement();
                de.Rid = WelbeNia.NullTo.Str(dr["RID"]);
                de.Name = WelbeNia.NullTo.Str(dr["POSTNAME"]);
                de.TypeId = DisplayElement.TypeIdEnum.Post;
                de.Parent = null;
                if (AddChildren(de, dAcc) == false)
                {
                    return false;
                }
                // Assigned only after the whole subtree has been built, so a partial tree never
                // becomes the root.
                m_deMain = de;
                m_deCurrent = de;
                return true;
            }
            catch (Exception e)
            {
                m_eStr = e.Message + "\nError Orrucrred In CreateDisplayElement()."; return false;
            }
            finally
            {
                WelbeNia.UtildAcc.ClosedAcc(dAcc);
            }
        }

        /// <summary>
        /// Adds the child posts of deParent_1 and recurses into each new child, sharing one open
        /// dAcc_1. The inner join keeps only posts that have child posts of their own, so posts
        /// with no children are not added. Group By removes the duplicate rows the join gives for
        /// each grandchild, and the rows are ordered by name. A single quote in Rid is doubled so
        /// it stays inside the SQL string literal.
        /// </summary>
        private bool AddChildren(DisplayElement deParent_1, SelnoFen.DataAccess dAcc_1)
        {
            string Sqls, RId;
            System.Data.DataTable dt;
            DisplayElement d, NewDe;
            bool AlSet;

            try
            {
                Sqls = "SELECT PM.RID AS RID, PM.POSTNAME AS POSTNAME " +
                            " FROM POSTMST PM " +
                            " INNER JOIN POSTMST CPM ON (PM.RID = CPM.PRID) " +
                            " WHERE PM.PRID = '" + deParent_1.Rid.Replace("'", "''") + "'" +
                            " Group By PM.RId, PM.POSTNAME " +
                            " Order By PM.POSTNAME";
                if (dAcc_1.GetDataTable(Sqls, out dt, out m_eStr) == false)
                {
                    return false;
                }
                foreach (System.Data.DataRow r in dt.Rows)
                {
                    RId = WelbeNia.NullTo.Str(r["RID"]);
                    // AlSet turns false if RId equals the Rid of the parent or of any ancestor.
                    // This stops endless recursion on circular PRID data. For example, with A to B
                    // to A, the second A is skipped when the children of B are added.
                    AlSet = true;
                    for (d = deParent_1; d != null && AlSet; d = d.Parent)
                    {
                        if (d.Rid == RId)
                        {
                            AlSet = false;
                        }
                    }
                    if (AlSet)
                    {
                        NewDe = new DisplayElement();
                        NewDe.Rid = RId;
                        NewDe.Name = WelbeNia.NullTo.Str(r["POSTNAME"]);
                        NewDe.TypeId = DisplayElement.TypeIdEnum.Post;
                        NewDe.Parent = deParent_1;
                        deParent_1.Children.Add(NewDe);
                        // A failure at any depth returns false up the whole recursion, leaving
                        // m_eStr set.
                        if (AddChildren(NewDe, dAcc_1) == false)
                        {
                            return false;
                        }
                    }
                }
                return true;
            }
            catch (Exception e)
            {
                m_eStr = e.Message + "\nError Occurred In AddChildren()."; return false;
            }
        }

        /// <summary>
        /// Shows the header totals of m_deCurrent and binds the list to its children. Returns false
        /// after showing an alert if anything throws.
        /// </summary>
        private bool DisplayCurrent()
        {
            try
            {
                if (!gridHed.IsVisible)
                {
                    gridHed.IsVisible = true;
                }
                lblHeadName.Text = " Sales Of : " + m_deCurrent.Name;
                lblHedGSalesVal.Text = m_deCurrent.SalesAmount.ToString("0.00");
                lblHedRetuVal.Text = m_deCurrent.RetuAmount.ToString("0.00");
                lblHedNSalesVal.Text = m_deCurrent.NetSalesAmount.ToString("0.00");
                // Grid rows 2 and 3 hold the target figures. They are collapsed to height 0 for
                // Pool and GL nodes or when m_SfmLineNo is 0, and shown at 22 for posts.
                if (m_deCurrent.TypeId != DisplayElement.TypeIdEnum.Post || m_SfmLineNo==0)
                {
                    UtilUi.SetGridRowHeight(gridHed, 2, 0);
                    UtilUi.SetGridRowHeight(gridHed, 3, 0);
                }
                else
                {
                    UtilUi.SetGridRowHeight(gridHed, 2, 22);
                    UtilUi.SetGridRowHeight(gridHed, 3, 22);
                    // Achievement is net divided by target times 100, rounded to 2 places. For
                    // example, net 150 against target 200 gives 75.00. A zero target leaves both
                    // labels blank, so no division is done.
                    if (m_deCurrent.TargetAmount != 0)
                    {
                        lblHedTargetVal.Text = m_deCurrent.TargetAmount.ToString("0.00");
                        lblHedTargetAchVal.Text = Math.Round((m_deCurrent.NetSalesAmount/ m_deCurrent.TargetAmount)*100, 2).ToString("0.00");
                    }
                    else
                    {
                        lblHedTargetVal.Text = "";
                        lblHedTargetAchVal.Text = "";
                    }
                }
                // Binds the node's Children list itself as the list source.
                lvRepo.ItemsSource = m_deCurrent.Children;
                return true;
            }
            catch (Exception e)
            {
                DisplayAlert("", e.Message + "\nError Occurred In DisplayCurrent().", "Ok");
                return false;
            }
        }

        /// <summary>
        /// Moves up to the parent of m_deCurrent. At the root, or when m_deCurrent is null, it pops
        /// the page and disables it instead.
        /// </summary>
        private void NavigateToBack()
        {
            DisplayElement deBack = null;

            if (m_deCurrent != null) deBack = m_deCurrent.Parent;

            if (deBack == null)
            {
                Navigation.PopAsync();
                IsEnabled = false;
                return;
            }
            m_deCurrent = deBack;
            DisplayCurrent();
        }

        /// <summary>
        /// Loads only while m_FormState is 0, so coming back to the page after a successful load
        /// does not download again.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();

            switch (m_FormState)
            {
                case 0:
                    MainCall();
                    break;
                default: break;
            }
        }
  
        /// <summary>
        /// Fills a list row from its DisplayElement. GL rows collapse their target rows, and Post
        /// and Pool rows set the target labels only when the target is nonzero.
        /// </summary>
        void vCell_BindingContextChanged(object sender, EventArgs e)
        {
            var vCell = sender as ViewCell;
            if (vCell == null) return;
            if (vCell.BindingContext == null) return;
            var telement = vCell.BindingContext as DisplayElement;
            if (telement == null) return;
            ((Label)vCell.FindByName("lblName")).Text = telement.Name;
            ((Label)vCell.FindByName("lblDetGSalesVal")).Text = telement.SalesAmount.ToString("0.00");
            ((Label)vCell.FindByName("lblDetRetuVal")).Text = telement.RetuAmount.ToString("0.00");
            ((Label)vCell.FindByName("lblDetNSalesVal")).Text = telement.NetSalesAmount.ToString("0.00");
            if (telement.TypeId == DisplayElement.TypeIdEnum.GL)
            {
                Grid grdDtl = (Grid)vCell.FindByName("gridDtl");
                UtilUi.SetGridRowHeight(grdDtl, 2, 0);
                UtilUi.SetGridRowHeight(grdDtl, 3, 0);
            }
            else
            {
                if (telement.TargetAmount != 0)
                {
                    ((Label)vCell.FindByName("lblDetTargetVal")).Text = telement.TargetAmount.ToString("0.00");
                    ((Label)vCell.FindByName("lblDetTargetAchVal")).Text = Math.Round((telement.NetSalesAmount / telement.TargetAmount) * 100, 2).ToString("0.00");
                }
            }
        }

        /// <summary>
        /// Only nodes that have children can be opened, so tapping a GL node or a childless pool or
        /// post does nothing.
        /// </summary>
        void lvRepo_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            var selectedElement = e.Item as DisplayElement;
            if (selectedElement == null) return;
            if (selectedElement.Children.Count() <= 0) return;
            m_deCurrent = selectedElement;
            DisplayCurrent();
        }

        /// <summary>
        /// Always returns true, so the system never handles back by itself. During a load the press
        /// is ignored; otherwise it moves up one level or closes the page at the root.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            if (m_DownLoadFlg == 1)
            {
                return true;
            }
            NavigateToBack();
            return true;
        }
    }
}
