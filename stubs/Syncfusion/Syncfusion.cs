// Stand-in for Syncfusion's Xamarin controls: SfPopupLayout (an open popup is shown on the console platform)
// and SfComboBox (chosen with the console's `pick`), with the members the app calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace Syncfusion.XForms.Core
{
    public class CancelEventArgs : EventArgs
    {
        public bool Cancel { get; set; }
    }
}

namespace Syncfusion.XForms.PopupLayout
{
    public class PopupView : View
    {
        public DataTemplate ContentTemplate { get; set; }
        public bool ShowHeader { get; set; } = true;
        public bool ShowFooter { get; set; } = true;
        public bool ShowCloseButton { get; set; } = true;
    }

    public class SfPopupLayout : Layout<View>
    {
        readonly ConsoleOverlay m_Overlay = new ConsoleOverlay { Title = "Popup" };
        bool m_IsOpen;

        public PopupView PopupView { get; } = new PopupView();
        public bool StaysOpen { get; set; }
        public event EventHandler Opened;
        public event EventHandler<Syncfusion.XForms.Core.CancelEventArgs> Closing;
        public event EventHandler Closed;

        public bool IsOpen
        {
            get { return m_IsOpen; }
            set
            {
                if (value == m_IsOpen) return;
                if (!value) { Dismiss(); return; }
                m_IsOpen = true;
                PopupView.IsVisible = true;
                m_Overlay.Content = PopupView.ContentTemplate?.CreateContent() as View;
                ConsolePlatform.Open(m_Overlay);
                Opened?.Invoke(this, EventArgs.Empty);
            }
        }

        public void Dismiss()
        {
            if (!m_IsOpen) return;
            var e = new Syncfusion.XForms.Core.CancelEventArgs();
            Closing?.Invoke(this, e);
            if (e.Cancel) return;
            m_IsOpen = false;
            PopupView.IsVisible = false;
            ConsolePlatform.Close(m_Overlay);
            Closed?.Invoke(this, EventArgs.Empty);
        }
    }
}

namespace Syncfusion.XForms.ComboBox
{
    public class SfComboBox : View, IConsoleChoice
    {
        IEnumerable m_DataSource;
        object m_SelectedItem;

        public string DisplayMemberPath { get; set; }
        public string SelectedValuePath { get; set; }
        public double TextSize { get; set; }
        public double DropDownTextSize { get; set; }

        public IEnumerable DataSource
        {
            get { return m_DataSource; }
            set { m_DataSource = value; m_SelectedItem = null; }
        }

        public object SelectedItem
        {
            get { return m_SelectedItem; }
            set { m_SelectedItem = value; }
        }

        public object SelectedValue
        {
            get { return m_SelectedItem == null ? null : Member(m_SelectedItem, SelectedValuePath); }
            set { m_SelectedItem = Items().FirstOrDefault(i => Equals(Member(i, SelectedValuePath), value)); }
        }

        IEnumerable<object> Items() { return m_DataSource?.Cast<object>() ?? Enumerable.Empty<object>(); }

        static object Member(object item, string path)
        {
            return string.IsNullOrEmpty(path) ? item : item.GetType().GetProperty(path)?.GetValue(item);
        }

        string IConsoleChoice.ShownValue { get { return m_SelectedItem == null ? "" : Member(m_SelectedItem, DisplayMemberPath)?.ToString(); } }
        IList<string> IConsoleChoice.Choices { get { return Items().Select(i => Member(i, DisplayMemberPath)?.ToString()).ToList(); } }
        void IConsoleChoice.Choose(int index) { m_SelectedItem = Items().ElementAt(index); }
    }
}

// Namespaces that the app imports; nothing of them is called.
namespace Syncfusion.SfComboBox.XForms
{
    public static class SfComboBoxRenderer { }
}

namespace Syncfusion.SfPopupLayout.XForms
{
    public static class SfPopupLayoutRenderer { }
}
