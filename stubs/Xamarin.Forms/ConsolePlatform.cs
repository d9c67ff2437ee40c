// Stand-in for the phone's screen and fingers: prints the page on top of the navigation stack (then any open popup
// or menu and pending alert) as text, one visible element a line, and reads one command a line
// (tap, type, pick, date, toggle, pinch, yes, no, back, show, quit). After each command it runs the app's main loop
// until the app is idle: the async void operations it started have ended or wait for an answer to an alert.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Xamarin.Forms
{
    public static class Forms
    {
        public static void Init() { }
    }

    /// <summary>A popup or menu shown over the page (Syncfusion's SfPopupLayout, Xam.Plugin's PopupMenu).</summary>
    public class ConsoleOverlay
    {
        public string Title;
        public View Content;
        public IList<string> Items;
        public Action<string> ItemTapped;
    }

    /// <summary>A control whose value is chosen from a list (the console's `pick`).</summary>
    public interface IConsoleChoice
    {
        string ShownValue { get; }
        IList<string> Choices { get; }
        void Choose(int index);
    }

    public class ConsolePlatform
    {
        static ConsolePlatform s_Current;

        class MainLoop : SynchronizationContext
        {
            internal readonly BlockingCollection<KeyValuePair<SendOrPostCallback, object>> Queue = new BlockingCollection<KeyValuePair<SendOrPostCallback, object>>();
            internal int Operations;
            public override void Post(SendOrPostCallback d, object state) { Queue.Add(new KeyValuePair<SendOrPostCallback, object>(d, state)); }
            public override void OperationStarted() { Interlocked.Increment(ref Operations); }
            public override void OperationCompleted() { Interlocked.Decrement(ref Operations); }
            public override SynchronizationContext CreateCopy() { return this; }
        }

        class PendingAlert
        {
            public string Text;
            public TaskCompletionSource<bool> Answer;
        }

        struct Shown
        {
            public Element Element;
            public int Depth;
            public ListView List;
            public int Row;
        }

        readonly TextWriter m_Out;
        readonly MainLoop m_Loop = new MainLoop();
        readonly List<ConsoleOverlay> m_Overlays = new List<ConsoleOverlay>();
        readonly List<PendingAlert> m_Alerts = new List<PendingAlert>();
        Application m_App;

        public TimeSpan IdleTimeout { get; set; } = TimeSpan.FromSeconds(120);

        public ConsolePlatform(TextWriter output)
        {
            m_Out = output;
            s_Current = this;
        }

        public void LoadApplication(Application application)
        {
            s_Current = this;
            m_App = application;
            SynchronizationContext.SetSynchronizationContext(m_Loop);
            application.MainPage?.SendAppearing();
        }

        /// <summary>Reads commands until `quit` or the end of input, printing the screen after each.</summary>
        public void Run(TextReader input)
        {
            m_Out.WriteLine(Screen());
            Settle();
            m_Out.WriteLine(Screen());
            string line;
            while ((line = input.ReadLine()) != null)
            {
                if (!Execute(line, out string screen)) break;
                m_Out.WriteLine(screen);
            }
        }

        /// <summary>Does one command and waits until the app is idle; false for `quit`.</summary>
        public bool Execute(string command, out string screen)
        {
            s_Current = this;
            SynchronizationContext.SetSynchronizationContext(m_Loop);
            List<string> words = Split(command);
            screen = null;
            if (words.Count == 0) { screen = Screen(); return true; }
            string verb = words[0].ToLowerInvariant();
            if (verb == "quit") return false;
            try
            {
                string error = Do(verb, words);
                if (error != null) m_Out.WriteLine("! " + error);
            }
            catch (Exception ex)
            {
                m_Out.WriteLine("! unhandled exception: " + ex);
            }
            Settle();
            screen = Screen();
            return true;
        }

        public string Execute(string command)
        {
            Execute(command, out string screen);
            return screen;
        }

        string Do(string verb, List<string> w)
        {
            PendingAlert question;
            lock (m_Alerts) question = m_Alerts.FirstOrDefault();
            if (verb == "show") return null;
            if (verb == "yes" || verb == "no")
            {
                if (question == null) return "no alert waits for an answer";
                lock (m_Alerts) m_Alerts.Remove(question);
                question.Answer.SetResult(verb == "yes");
                return null;
            }
            if (question != null) return "answer the alert first (yes / no)";
            if (verb == "back")
            {
                m_App?.MainPage?.SendBackButtonPressed();
                return null;
            }
            if (w.Count < 2) return "usage: " + verb + " TARGET";
            if (verb == "tap") return Tap(w[1]);
            Shown? found = Find(w[1]);
            if (found == null) return "nothing named " + w[1] + " is shown";
            Element e = found.Value.Element;
            string arg = w.Count > 2 ? string.Join(" ", w.Skip(2)) : "";
            switch (verb)
            {
                case "type":
                    if (!(e is InputView iv)) return w[1] + " takes no text";
                    if (!Enabled(e)) return w[1] + " is not enabled";
                    iv.Text = arg;
                    return null;
                case "pick":
                    if (!(e is IConsoleChoice c)) return w[1] + " has nothing to pick";
                    int index = c.Choices.IndexOf(c.Choices.FirstOrDefault(x => string.Equals(x?.Trim(), arg, StringComparison.OrdinalIgnoreCase)));
                    if (index < 0 && int.TryParse(arg, out int n) && n >= 1 && n <= c.Choices.Count) index = n - 1;
                    if (index < 0) return "no choice " + arg + " in " + w[1];
                    c.Choose(index);
                    return null;
                case "date":
                    if (!(e is DatePicker dp)) return w[1] + " is no date picker";
                    dp.Date = DateTime.ParseExact(arg, "yyyy-MM-dd", CultureInfo.InvariantCulture);
                    return null;
                case "toggle":
                    if (!(e is Switch sw)) return w[1] + " is no switch";
                    if (!Enabled(e)) return w[1] + " is not enabled";
                    sw.IsToggled = !sw.IsToggled;
                    return null;
                case "pinch":
                    for (Element x = e; x != null; x = x.Parent)
                    {
                        var pinch = (x as View)?.GestureRecognizers.OfType<PinchGestureRecognizer>().FirstOrDefault();
                        if (pinch != null) { pinch.SendPinch((View)x); return null; }
                    }
                    return w[1] + " takes no pinch";
            }
            return "unknown command " + verb;
        }

        string Tap(string target)
        {
            lock (m_Overlays)
            {
                foreach (ConsoleOverlay o in Enumerable.Reverse(m_Overlays).Where(o => o.Items != null))
                {
                    string item = o.Items.FirstOrDefault(i => string.Equals(i?.Trim(), target, StringComparison.OrdinalIgnoreCase));
                    if (item != null) { m_Overlays.Remove(o); o.ItemTapped?.Invoke(item); return null; }
                }
            }
            Shown? found = Find(target);
            if (found == null) return "nothing named " + target + " is shown";
            Shown s = found.Value;
            if (!Enabled(s.Element)) return target + " is not enabled";
            for (Element x = s.Element; x != null && !(x is Page) && !(x is ListView); x = x.Parent)
            {
                if (x is Button b) { b.SendClicked(); return null; }
                var taps = (x as View)?.GestureRecognizers.OfType<TapGestureRecognizer>().ToList();
                if (taps != null && taps.Count > 0) { foreach (var t in taps) t.SendTapped((View)x); return null; }
            }
            if (s.List != null) { s.List.SendItemTapped(s.List.Realize()[s.Row].Key); return null; }
            return target + " takes no tap";
        }

        static bool Enabled(Element e)
        {
            for (; e != null; e = e.Parent) if (e is VisualElement v && !v.IsEnabled) return false;
            return true;
        }

        /// <summary>T is an x:Name, a shown text (TEXT* for a text that starts so) or a type name, optionally #k for the k-th match;
        /// LIST/N is row N of a ListView and LIST/N/T an element inside that row.</summary>
        Shown? Find(string target)
        {
            List<Shown> all = ShownElements();
            string[] parts = target.Split('/');
            if (parts.Length >= 2 && int.TryParse(parts[1], out int row))
            {
                Shown? list = Match(all, parts[0]);
                if (list != null && list.Value.Element is ListView lv)
                {
                    List<Shown> rowItems = all.Where(x => x.List == lv && x.Row == row - 1).ToList();
                    if (rowItems.Count == 0) return null;
                    if (parts.Length == 2) return new Shown { Element = lv, List = lv, Row = row - 1 };
                    return Match(rowItems, string.Join("/", parts.Skip(2)));
                }
            }
            return Match(all, target);
        }

        static Shown? Match(List<Shown> items, string target)
        {
            int k = 1;
            int hash = target.LastIndexOf('#');
            if (hash > 0 && int.TryParse(target.Substring(hash + 1), out int kk)) { k = kk; target = target.Substring(0, hash); }
            var matches = items.Where(x => x.Element.StyleId == target).ToList();
            if (matches.Count == 0) matches = items.Where(x => string.Equals(ShownText(x.Element), target, StringComparison.OrdinalIgnoreCase)).ToList();
            if (matches.Count == 0 && target.EndsWith("*")) matches = items.Where(x => ShownText(x.Element)?.StartsWith(target.TrimEnd('*'), StringComparison.OrdinalIgnoreCase) == true).ToList();
            if (matches.Count == 0) matches = items.Where(x => x.Element.GetType().Name == target).ToList();
            return matches.Count >= k ? matches[k - 1] : (Shown?)null;
        }

        /// <summary>Overlays first (the topmost first), then the page.</summary>
        List<Shown> ShownElements()
        {
            var all = new List<Shown>();
            lock (m_Overlays)
                foreach (ConsoleOverlay o in Enumerable.Reverse(m_Overlays))
                    if (o.Content != null) Walk(o.Content, 0, null, -1, all);
            Page page = m_App?.MainPage?.CurrentPageShown;
            if (page is ContentPage cp && cp.Content != null) Walk(cp.Content, 0, null, -1, all);
            return all;
        }

        static void Walk(Element e, int depth, ListView list, int row, List<Shown> into)
        {
            if (e is VisualElement v && !v.IsVisible) return;
            into.Add(new Shown { Element = e, Depth = depth, List = list, Row = row });
            if (e is ListView lv)
            {
                var cells = lv.Realize();
                for (int i = 0; i < cells.Count; i++)
                {
                    into.Add(new Shown { Element = cells[i].Value, Depth = depth + 1, List = lv, Row = i });
                    foreach (Element c in cells[i].Value.LogicalChildren) Walk(c, depth + 2, lv, i, into);
                }
                return;
            }
            IEnumerable<Element> children = e.LogicalChildren;
            if (e is Grid g)
            {
                children = g.Children.Where(c => HasSize(g.RowDefinitions.Select(d => d.Height).ToList(), Grid.GetRow(c))
                        && HasSize(g.ColumnDefinitions.Select(d => d.Width).ToList(), Grid.GetColumn(c)))
                    .OrderBy(Grid.GetRow).ThenBy(Grid.GetColumn);
            }
            foreach (Element c in children) Walk(c, depth + 1, list, row, into);
        }

        /// <summary>A row or column set to an absolute 0 hides what stands in it.</summary>
        static bool HasSize(IList<GridLength> lengths, int index)
        {
            return index >= lengths.Count || !(lengths[index].GridUnitType == GridUnitType.Absolute && lengths[index].Value <= 0);
        }

        static string Text(Element e)
        {
            switch (e)
            {
                case Label l: return l.Text;
                case Button b: return b.Text;
                case InputView i: return i.Text;
                case DatePicker d: return d.Date.ToString(d.Format, CultureInfo.InvariantCulture);
                case Switch s: return s.IsToggled ? "on" : "off";
                case ActivityIndicator a: return a.IsRunning ? "running" : null;
                case IConsoleChoice c: return c.ShownValue;
            }
            return null;
        }

        /// <summary>An element's text as printed: one line.</summary>
        static string ShownText(Element e)
        {
            return Text(e)?.Trim().Replace("\r", "").Replace("\n", " / ");
        }

        public string Screen()
        {
            var sb = new StringBuilder();
            Page page = m_App?.MainPage?.CurrentPageShown;
            sb.AppendLine("=== " + (page == null ? "(no page)" : page.GetType().Name + (string.IsNullOrEmpty(page.Title) ? "" : " - " + page.Title)) + " ===");
            if (page is ContentPage cp && cp.Content != null) Print(cp.Content, sb);
            lock (m_Overlays)
                foreach (ConsoleOverlay o in m_Overlays)
                {
                    sb.AppendLine("=== " + o.Title + " ===");
                    if (o.Content != null) Print(o.Content, sb);
                    if (o.Items != null) foreach (string i in o.Items) sb.AppendLine("  > " + i);
                }
            lock (m_Alerts)
                foreach (PendingAlert a in m_Alerts) sb.AppendLine("=== ALERT (yes / no) === " + a.Text);
            return sb.ToString();
        }

        static void Print(Element root, StringBuilder sb)
        {
            var items = new List<Shown>();
            Walk(root, 0, null, -1, items);
            foreach (Shown s in items)
            {
                sb.Append(' ', 2 * s.Depth);
                if (s.Element is Cell) { sb.AppendLine("[" + (s.Row + 1) + "]"); continue; }
                sb.Append(s.Element.GetType().Name);
                if (!string.IsNullOrEmpty(s.Element.StyleId)) sb.Append(" " + s.Element.StyleId);
                string text = Text(s.Element);
                if (s.Element is InputView) sb.Append(": \"" + text + "\"");
                else if (!string.IsNullOrWhiteSpace(text)) sb.Append(": " + ShownText(s.Element));
                if (s.Element is IConsoleChoice c) sb.Append("   {" + string.Join(" | ", c.Choices.Select((x, i) => (i + 1) + " " + x)) + "}");
                sb.AppendLine();
            }
        }

        /// <summary>Runs the main loop until no async void operation runs (except those waiting for an alert's answer),
        /// lets a new page lay out (LayoutChanged) and its lists make their cells.</summary>
        void Settle()
        {
            for (int round = 0; round < 5; round++)
            {
                Pump();
                Page page = m_App?.MainPage?.CurrentPageShown;
                bool changed = false;
                if (page != null && !page.HasLayout) { page.SendLayoutChanged(); changed = true; }
                List<Shown> before = ShownElements();
                Pump();
                if (!changed && ShownElements().Count == before.Count) break;
            }
        }

        void Pump()
        {
            var watch = Stopwatch.StartNew();
            while (true)
            {
                if (m_Loop.Queue.TryTake(out var work, 10)) { Run(work); continue; }
                int waiting;
                lock (m_Alerts) waiting = m_Alerts.Count;
                if (Volatile.Read(ref m_Loop.Operations) <= waiting)
                {
                    if (m_Loop.Queue.TryTake(out work, 50)) { Run(work); continue; }
                    return;
                }
                if (watch.Elapsed > IdleTimeout)
                {
                    m_Out.WriteLine("! the app is still busy");
                    return;
                }
            }
        }

        void Run(KeyValuePair<SendOrPostCallback, object> work)
        {
            try { work.Key(work.Value); }
            catch (Exception ex) { m_Out.WriteLine("! unhandled exception: " + ex); }
        }

        internal static void MainPageChanged(Page old, Page page)
        {
            ConsolePlatform p = s_Current;
            if (p == null || p.m_App != Application.Current) return;
            old?.SendDisappearing();
            page?.SendAppearing();
        }

        internal static Task<bool> Alert(string title, string message, string accept, string cancel)
        {
            ConsolePlatform p = s_Current;
            string text = ((string.IsNullOrEmpty(title) ? "" : title + ": ") + message).Replace("\n", " / ");
            if (accept == null)
            {
                p?.m_Out.WriteLine("=== ALERT === " + text + " [" + cancel + "]");
                return Task.FromResult(false);
            }
            var alert = new PendingAlert { Text = text + " [" + accept + " / " + cancel + "]", Answer = new TaskCompletionSource<bool>() };
            p?.m_Out.WriteLine("=== ALERT === " + alert.Text);
            if (p == null) return Task.FromResult(false);
            lock (p.m_Alerts) p.m_Alerts.Add(alert);
            return alert.Answer.Task;
        }

        public static void Open(ConsoleOverlay overlay)
        {
            ConsolePlatform p = s_Current;
            if (p == null) return;
            lock (p.m_Overlays) { p.m_Overlays.Remove(overlay); p.m_Overlays.Add(overlay); }
        }

        public static void Close(ConsoleOverlay overlay)
        {
            ConsolePlatform p = s_Current;
            if (p == null) return;
            lock (p.m_Overlays) p.m_Overlays.Remove(overlay);
        }

        static List<string> Split(string line)
        {
            var words = new List<string>();
            var sb = new StringBuilder();
            bool quoted = false, any = false;
            foreach (char ch in line)
            {
                if (ch == '"') { quoted = !quoted; any = true; continue; }
                if (char.IsWhiteSpace(ch) && !quoted)
                {
                    if (any) words.Add(sb.ToString());
                    sb.Clear(); any = false;
                    continue;
                }
                sb.Append(ch); any = true;
            }
            if (any) words.Add(sb.ToString());
            return words;
        }
    }
}
