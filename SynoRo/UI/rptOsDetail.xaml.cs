/*
 * Shows a drill-down report of outstanding and overdue amounts over the user's post hierarchy. On
 * first appearance MainCall runs two steps off the UI thread. CreateDisplayElement builds a tree
 * of DisplayElement posts from the local POSTMST table. DownLoadData then posts a request to the
 * server and spreads each returned record's amounts onto that tree, adding pool and GL rows.
 * m_deMain holds the tree root and m_deCurrent the level on screen: DisplayCurrent lists that
 * level's children, tapping a row moves down, and back moves up until the page is popped.
 */
using WelbeNia;
using SelnoFen;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Net;
using SynoRo.DataSync;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SynoRo.UI
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class rptOsDetail : ContentPage
	{
        /// <summary>
        /// 0 until a load succeeds, then 1; OnAppearing and MainCall start a load only while it is
        /// 0 or less.
        /// </summary>
        private int m_FormState = 0;
        /// <summary>
        /// Read from the user's own POSTMST row; when above zero, DownLoadData puts a pool level
        /// between each post and its GL rows.
        /// </summary>
        private int m_SfmLineNo = 0;

        /// <summary>
        /// -1 before any load, 1 while loading, 2 afterwards; while it is 1, MainCall and the back
        /// button ignore input.
        /// </summary>
        private int m_DownLoadFlg = -1;
        /// <summary>
        /// Error text set by the worker methods and shown by MainCall when a load fails.
        /// </summary>
        private string m_eStr = "";

        /// <summary>
        /// Root post of the tree, set only when CreateDisplayElement succeeds; DownLoadData
        /// searches it for each record's post.
        /// </summary>
        private DisplayElement m_deMain = null;
        /// <summary>
        /// The level whose children are listed; moved by item taps and by NavigateToBack.
        /// </summary>
        private DisplayElement m_deCurrent = null;

        public rptOsDetail() { InitializeComponent(); }

        private async void MainCall()
        {
            int newState = 0;
            if (m_DownLoadFlg == 1) // For Double Click
                return;

            if (m_FormState <= 0)
            {
                m_DownLoadFlg = 1;
                slRepo.IsEnabled = false;
                aiDownLoadData.IsVisible = true;
                aiDownLoadData.IsRunning = true;
                // The tree is built first because DownLoadData looks up each record's post in
                // m_deMain; the download is skipped when the build fails. Controls are touched
                // again only after each await returns.
                bool flg = await Task.Run<bool>(() => { return CreateDisplayElement(); });
                if (flg)
                    flg = await Task.Run<bool>(() => { return DownLoadData(); });
                aiDownLoadData.IsRunning = false;
                aiDownLoadData.IsVisible = false;
                slRepo.IsEnabled = true;
                m_DownLoadFlg = 2;
                if (!flg)
                {
                    DisplayAlert("", m_eStr, "Ok");
                }
                else
                {
                    newState = 1;
                }
                // A failed load leaves the state at 0, so the page does not show a half-built
                // tree.
                m_FormState = newState;
            }
            if (m_FormState > 0)
            {
                DisplayCurrent();
            }
            else
            {
                // Clearing m_deCurrent makes NavigateToBack find no parent and pop the page, so a
                // failed load leaves the page after the alert.
                m_deCurrent = null;
                NavigateToBack();
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Returning to this page after a successful load keeps the level the user was on
            // instead of reloading.
            if (m_FormState <= 0)
                MainCall();
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true in every case stops the platform's own back action; during a load the
            // press is ignored, otherwise the page moves up one level or pops.
            if (m_DownLoadFlg == 1)
                return true;
            NavigateToBack();
            return true;
        }

        private bool DisplayCurrent()
        {
            try
            {
                double totOsAmt = 0;
                double totOdAmt = 0;
                // Sum is used only as a loop: the lambda adds each child's amounts into the two
                // totals and its returned zeros are discarded. Children of 120.50 and 79.50 give a
                // header of 200.00.
                m_deCurrent.Children.Sum((_p) =>
                {
                    totOsAmt += _p.OsAmount;
                    totOdAmt += _p.OdAmount;
                    return 0;
                });
                if (!slHeadAmount.IsVisible)
                    slHeadAmount.IsVisible = true;
                lblHeadName.Text = " " + m_deCurrent.Name;
                lblHeadOsAmount.Text = totOsAmt.ToString("0.00");
                lblHeadOdAmount.Text = totOdAmt.ToString("0.00");
                // The colour is reset when there is no overdue amount, so moving to another level
                // does not leave it red.
                if (totOdAmt != 0)
                    lblHeadOdAmount.TextColor = Color.Red;
                else
                    lblHeadOdAmount.TextColor = Color.Default;

                lvRepo.ItemsSource = m_deCurrent.Children;
                return true;
            }
            catch (Exception e)
            {
                DisplayAlert("", e.Message + "\nError Occurred In DisplayCurrent().", "Ok");
                return false;
            }
        }

        private void NavigateToBack(){
            DisplayElement deParent = null;
            if (m_deCurrent != null)
                deParent = m_deCurrent.Parent;
            if (deParent == null)
            {
                // The page is disabled before popping so its controls take no more input.
                IsEnabled = false;
                Navigation.PopAsync();
            }
            else
            {
                m_deCurrent = deParent;
                DisplayCurrent();
            }
        }

		private bool DownLoadData()
		{
            SynoRo.DataSync.DataSyncWorkEnvironment dSWEnv;
            DataAccess dAcc = null;
            HttpWebResponse hRes = null;
            string sUrl, sPara;
            OsDetailRetuVal retuVal;
            try
            {
                dAcc = UtildAcc.GetNew_Opened_dAcc(RunTimeConfig.g_dAcc);
                if (dAcc == null)
                    return false;

                if (!UtilDataSync.GetDataSyncWorkEnv(dAcc, out dSWEnv, out m_eStr))
                    return false;

                sUrl = dSWEnv.ServerUrl1;
                // A slash is added only when the base is non-empty and lacks a trailing one; a
                // base already ending in "/" is used as is, and an empty base gets none.
                sUrl += (sUrl.Length > 0 && sUrl.Substring(sUrl.Length - 1, 1) != "/") ? "/" : "";
                sUrl += "DownLoadData.SVC/OsDetail";

                OsDetailInputPara rInp = new OsDetailInputPara();
                rInp.logininfo = dSWEnv.LogInInfo;
                DateTime dtNow = DateTime.Now;
                // The as-on date is today with the time part dropped.
                rInp.asondate = UtilDataSync.Date2JSonDate(dtNow.Date);
                if (!WebApi.SerializeInJSon(rInp, out sPara, out m_eStr))
                    return false;

                if (!WebApi.PostData(sUrl, Encoding.UTF8.GetBytes(sPara), out hRes, out m_eStr))
                {
                    return false;
                }
                if (!WebApi.WebResponse_Get_Response_String(hRes, out sPara, out m_eStr))
                {
                    return false;
                }

                if (!WebApi.DeSerializeFromJSon<OsDetailRetuVal>(sPara, out retuVal, out m_eStr))
                    return false;

                // A server reply without errinfo counts as a failure, as does a non-zero errcode,
                // whose errdesc becomes the message.
                if (retuVal.errinfo == null)
                {
                    m_eStr = "Error Info. Was Not Returned From Server.";
                    return false;
                }
                if (retuVal.errinfo.errcode != 0)
                {
                    m_eStr = retuVal.errinfo.errdesc;
                    return false;
                }

                // The first pass maps each GL rid to its distinct pool rids, counting only records
                // with a positive outstanding amount and a non-blank GL rid.
                Dictionary<string, List<string>> dic = new Dictionary<string, List<string>>();
                foreach (OsDetailValRecord ArRec in retuVal.lov)
                {
                    if (ArRec.osamount <= 0)
                        continue;

                    if (String.IsNullOrWhiteSpace(ArRec.glrid))
                        continue;

                    if (!dic.ContainsKey(ArRec.glrid))
                        dic.Add(ArRec.glrid, new List<string>());
                    if (dic[ArRec.glrid].IndexOf(ArRec.mktgeoridpool) < 0)
                        dic[ArRec.glrid].Add(ArRec.mktgeoridpool);
                }

                // The second pass adds every record's amounts to the tree, including records the
                // first pass skipped for a non-positive amount.
                foreach (OsDetailValRecord ArRec in retuVal.lov)
                {
                    // Records whose postrid is not a Post in the tree are dropped; GetElement
                    // returns the first depth-first match.
                    DisplayElement deRecPost = m_deMain.GetElement(ArRec.postrid, DisplayElement.TypeIdEnum.Post);
                    if (deRecPost != null)
                    {
                        if (String.IsNullOrWhiteSpace(ArRec.glrid))
                            continue;

                        // The divisor is never zero: a listed GL rid has at least one pool, and an
                        // unlisted one uses 1. With pools A and B under GL G, a record of 100.00
                        // outstanding and 30.00 overdue gives shares of 50.00 and 15.00.
                        int poolCount = dic.ContainsKey(ArRec.glrid) ? dic[ArRec.glrid].Count() : 1;
                        double discOsAmt = Math.Round(ArRec.osamount / poolCount, 2);
                        double discOdAmt = Math.Round(ArRec.odamount / poolCount, 2);

                        deRecPost.OsAmount = Math.Round(deRecPost.OsAmount + discOsAmt, 2);
                        deRecPost.OdAmount = Math.Round(deRecPost.OdAmount + discOdAmt, 2);
                        // AddAmountInParent updates every ancestor but not the post itself, which
                        // is why the two lines above add the share to the post directly.
                        deRecPost.AddAmountInParent(discOsAmt, discOdAmt);
                        DisplayElement deRecCur = deRecPost;
                        if (m_SfmLineNo > 0)
                        {
                            // One pool row per pool rid under a post, created on its first record
                            // and then reused.
                            DisplayElement deRecPool = deRecCur.Children.Find(c => c.Rid == ArRec.mktgeoridpool && c.TypeId == DisplayElement.TypeIdEnum.Pool);
                            if (deRecPool == null)
                            {
                                deRecPool = new DisplayElement();
                                deRecPool.Rid = ArRec.mktgeoridpool;
                                deRecPool.Name = ArRec.mktgeonamepool;
                                deRecPool.TypeId = DisplayElement.TypeIdEnum.Pool;
                                deRecPool.Parent = deRecCur;
                                deRecCur.Children.Add(deRecPool);
                            }
                            deRecPool.OsAmount = Math.Round(deRecPool.OsAmount + discOsAmt, 2);
                            deRecPool.OdAmount = Math.Round(deRecPool.OdAmount + discOdAmt, 2);

                            deRecCur = deRecPool;
                        }
                        DisplayElement deRecGL = deRecCur.Children.Find(c => c.Rid == ArRec.glrid && c.TypeId == DisplayElement.TypeIdEnum.GL);
                        if (deRecGL == null)
                        {
                            deRecGL = new DisplayElement();
                            deRecGL.Rid = ArRec.glrid;
                            deRecGL.Name = ArRec.glname;
                            deRecGL.TypeId = DisplayElement.TypeIdEnum.GL;
                            // The GL row's Parent is the post even when it sits under a pool; GL
                            // rows never get children, so they never become m_deCurrent.
                            deRecGL.Parent = deRecPost;
                            deRecCur.Children.Add(deRecGL);
                        }
                        // A GL row adds the record's full amounts, not the per-pool share; in the
                        // example above it gains 100.00 while the post gains 50.00.
                        deRecGL.OsAmount = Math.Round(deRecGL.OsAmount + ArRec.osamount, 2);
                        deRecGL.OdAmount = Math.Round(deRecGL.OdAmount + ArRec.odamount, 2);
                    }
                }
                return true;
            }
            catch (Exception e)
            {
                m_eStr = e.Message + "\nError Occurred In DownLoadData().";
                return false;
            }
            finally
            {
                // The connection is closed on every exit, including the early returns.
                UtildAcc.ClosedAcc(dAcc);
            }
		}

        /// <summary>
        /// Request body, serialized to JSON by WebApi.SerializeInJSon.
        /// </summary>
        public class OsDetailInputPara
        {
            public LoginInfo logininfo;
            public JSonDate asondate;
        }
        /// <summary>
        /// Server reply; errinfo is checked before lov is read.
        /// </summary>
        public class OsDetailRetuVal
        {
            public ErrInfo errinfo;
            public List<OsDetailValRecord> lov;
        }
        /// <summary>
        /// One outstanding line, tying a post to a pool and a GL with its amounts.
        /// </summary>
        public class OsDetailValRecord
        {
            public string postrid;
            public string mktgeoridpool;
            public string mktgeonamepool;
            public string glrid;
            public string glname;
            public double osamount;
            public double odamount;
        }

        /// <summary>
        /// Reads the user's own post as the root and builds the post tree below it. m_eStr is set
        /// on failure, and m_deMain and m_deCurrent are left unchanged.
        /// </summary>
        private bool CreateDisplayElement()
        {
            string sCmd;
            DataAccess dAcc = null;
            try
            {
                dAcc = UtildAcc.GetNew_Opened_dAcc(RunTimeConfig.g_dAcc);
                if (dAcc == null)
                {
                    m_eStr = "Can't Create Data Access Object.";
                    return false;
                }

                sCmd = "SELECT * FROM POSTMST WHERE ISSELF=1";
                DisplayElement deTop;
                DataTable dt;
                if (!dAcc.GetDataTable(sCmd, out dt, out m_eStr))
                    return false;
                if (dt.Rows.Count <= 0)
                {
                    m_eStr = "Your Post Not Found In Master.";
                    return false;
                }
                DataRow dr = dt.Rows[0];
                // Sets whether DownLoadData adds the pool level; only the first matching row is
                // used.
                m_SfmLineNo = NullTo.Int32(dr["SFMLINENO"]);
                deTop = new DisplayElement();
                deTop.Rid = NullTo.Str(dr["RID"]);
                deTop.Name = NullTo.Str(dr["POSTNAME"]);
                deTop.TypeId = DisplayElement.TypeIdEnum.Post;
                deTop.Parent = null;

                if (!AddChildren(deTop, dAcc))
                    return false;

                m_deMain = deTop;
                m_deCurrent = deTop;

                return true;
            }
            catch (Exception e)
            {
                m_eStr = e.Message + "\nError Orrucrred In CreateDisplayElement().";
                return false;
            }
            finally
            {
                UtildAcc.ClosedAcc(dAcc);
            }
        }

        private bool AddChildren(DisplayElement deParent, DataAccess dAcc)
        {
            try
            {
                // Lists children of deParent that are themselves the parent of some post, because
                // of the inner join; GROUP BY collapses the one row per grandchild. Single quotes
                // in the rid are doubled, and rows are ordered by name.
                string sCmd = "SELECT PM.RID AS RID, PM.POSTNAME AS POSTNAME " +
                              " FROM POSTMST PM " +
                              " INNER JOIN POSTMST CPM ON (PM.RID = CPM.PRID) " +
                              " WHERE PM.PRID = '" + (deParent.Rid ?? "").Replace("'", "''") + "' " +
                              " Group By PM.RId, PM.POSTNAME " +
                              " Order By PM.POSTNAME";

                DataTable dt;
                string sRid;
                if (!dAcc.GetDataTable(sCmd, out dt, out m_eStr))
                    return false;
                foreach (DataRow dr in dt.Rows)
                {
                    sRid = NullTo.Str(dr["RID"]);
                    // Check position is existing as parent.(Prevent To Make Loop)
                    bool flg = true;
                    DisplayElement deEx = deParent;
                    // The walk covers deParent and every ancestor, so a post whose rid is already
                    // on the path is skipped and cyclic PRID data cannot recurse forever.
                    while (deEx != null && flg)
                    {
                        if (deEx.Rid == sRid)
                            flg = false;
                        deEx = deEx.Parent;
                    }
                    if (flg)
                    {
                        DisplayElement deChild = new DisplayElement();
                        deChild.Rid = sRid;
                        deChild.Name = NullTo.Str(dr["POSTNAME"]);
                        deChild.TypeId = DisplayElement.TypeIdEnum.Post;
                        deChild.Parent = deParent;
                        deParent.Children.Add(deChild);
                        // Depth-first build; a failure at any depth makes the whole build fail.
                        if (!AddChildren(deChild, dAcc))
                            return false;
                    }
                }
                return true;
            }
            catch (Exception e)
            {
                m_eStr = e.Message + "\nError Occurred In AddChildren().";
                return false;
            }
        }

        /// <summary>
        /// Fills each list row from its DisplayElement when the row is bound.
        /// </summary>
        private void vCell_BindingContextChanged(object sender, EventArgs e)
        {
            ViewCell vcell = sender as ViewCell;
            if (vcell == null)
                return;
            if (vcell.BindingContext == null)
                return;
            DisplayElement de = vcell.BindingContext as DisplayElement;
            if (de == null)
                return;
            Label lbl = vcell.FindByName("lblName") as Label;
            lbl.Text = de.Name;
            lbl = vcell.FindByName("lblOsAmount") as Label;
            lbl.Text = de.OsAmount.ToString("0.00");
            lbl = vcell.FindByName("lblOdAmount") as Label;
            lbl.Text = de.OdAmount.ToString("0.00");
            // Only sets red; a zero overdue amount leaves the label's colour as it was.
            if (de.OdAmount != 0)
                lbl.TextColor = Color.Red;
        }

        private void lvRepo_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            DisplayElement de= e.Item as DisplayElement;
            if (de == null)
                return;
            // Rows without children, such as GL rows, are not opened.
            if (de.Children.Count() <= 0)
                return;
            m_deCurrent = de;
            DisplayCurrent();
        }

        /// <summary>
        /// Tree node for a post, pool or GL row, with amounts rounded to two decimals at each
        /// addition.
        /// </summary>
        private class DisplayElement
        {
            public enum TypeIdEnum { Post = 1, Pool=2, GL=3 };

            public string Rid = "";
            public string Name ="";
            public TypeIdEnum TypeId = TypeIdEnum.Post;
            public double OsAmount;
            public double OdAmount;
            public DisplayElement Parent;

            /// <summary>
            /// The list reference cannot change, but its contents are filled by AddChildren and
            /// DownLoadData.
            /// </summary>
            public readonly List<DisplayElement> Children = new List<DisplayElement>();

            /// <summary>
            /// Checks this node, then searches depth-first through the children in list order,
            /// returning the first node matching both rid and type, or null.
            /// </summary>
            public DisplayElement GetElement(string Rid_1, TypeIdEnum TypeId_1)
            {
                DisplayElement de = null;

                if (Rid == Rid_1 && TypeId == TypeId_1)
                    return this;

                foreach (DisplayElement deCh in Children)
                {
                    if (deCh.TypeId == TypeId_1 && deCh.Rid == Rid_1)
                    {
                        de = deCh;
                        break;
                    }
                    de = deCh.GetElement(Rid_1, TypeId_1);
                    if (de != null)
                        break;
                }
                return de;
            }

            /// <summary>
            /// Walks from Parent up to the root, adding the given amounts to each ancestor and
            /// rounding after each sum.
            /// </summary>
            public void AddAmountInParent(double OsAmount_1, double OdAmount_1)
            {
                for (DisplayElement de = Parent; de != null; de = de.Parent)
                {
                    de.OsAmount = Math.Round(de.OsAmount + OsAmount_1, 2);
                    de.OdAmount = Math.Round(de.OdAmount + OdAmount_1, 2);
                }
            }
        }

    }
}
