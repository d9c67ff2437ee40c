// Stand-in for Xamarin.Forms: pages, navigation and the application, as the app calls them.
// What a phone's renderer does with them (appearing, alerts, back button) is done by ConsolePlatform.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Xamarin.Forms
{
    public interface INavigation
    {
        IReadOnlyList<Page> NavigationStack { get; }
        Task PushAsync(Page page);
        Task<Page> PopAsync();
    }

    class NavigationImpl : INavigation
    {
        internal static readonly NavigationImpl None = new NavigationImpl(null);
        internal readonly List<Page> Stack = new List<Page>();
        readonly NavigationPage m_Owner;

        internal NavigationImpl(NavigationPage owner) { m_Owner = owner; }

        public IReadOnlyList<Page> NavigationStack { get { return Stack.ToList(); } }

        public Task PushAsync(Page page)
        {
            if (m_Owner == null) throw new InvalidOperationException("PushAsync is not supported globally on Android, please use a NavigationPage.");
            Page old = Stack.LastOrDefault();
            Stack.Add(page);
            page.Parent = m_Owner;
            page.NavigationProxy = this;
            if (m_Owner.IsShown) { old?.SendDisappearing(); page.SendAppearing(); }
            return Task.CompletedTask;
        }

        public Task<Page> PopAsync()
        {
            if (m_Owner == null || Stack.Count <= 1) return Task.FromResult<Page>(null);
            Page page = Stack[Stack.Count - 1];
            Stack.RemoveAt(Stack.Count - 1);
            if (m_Owner.IsShown) { page.SendDisappearing(); Stack.Last().SendAppearing(); }
            return Task.FromResult(page);
        }
    }

    public class Page : VisualElement
    {
        internal INavigation NavigationProxy;
        internal bool IsShown;
        internal bool HasLayout;

        public string Title { get; set; }
        public event EventHandler LayoutChanged;

        public Task DisplayAlert(string title, string message, string cancel)
        {
            return ConsolePlatform.Alert(title, message, null, cancel);
        }

        public Task<bool> DisplayAlert(string title, string message, string accept, string cancel)
        {
            return ConsolePlatform.Alert(title, message, accept, cancel);
        }

        protected virtual void OnAppearing() { }
        protected virtual void OnDisappearing() { }
        protected virtual bool OnBackButtonPressed() { return false; }

        internal virtual void SendAppearing() { IsShown = true; if (Width < 0) { Width = 400; Height = 760; } OnAppearing(); }
        internal virtual void SendDisappearing() { IsShown = false; OnDisappearing(); }
        internal virtual bool SendBackButtonPressed() { return OnBackButtonPressed(); }
        internal void SendLayoutChanged() { HasLayout = true; LayoutChanged?.Invoke(this, EventArgs.Empty); }
        internal virtual Page CurrentPageShown { get { return this; } }
    }

    public class TemplatedPage : Page { }

    [ContentProperty("Content")]
    public class ContentPage : TemplatedPage
    {
        View m_Content;
        public View Content
        {
            get { return m_Content; }
            set { m_Content = ReplaceChild(m_Content, value); }
        }
        internal override IEnumerable<Element> LogicalChildren { get { return Only(m_Content); } }
    }

    public class NavigationPage : Page
    {
        public static readonly BindableProperty HasNavigationBarProperty = new BindableProperty("HasNavigationBar", typeof(NavigationPage));
        public static readonly BindableProperty HasBackButtonProperty = new BindableProperty("HasBackButton", typeof(NavigationPage));

        readonly NavigationImpl m_Nav;

        public NavigationPage(Page root)
        {
            m_Nav = new NavigationImpl(this);
            NavigationProxy = m_Nav;
            m_Nav.PushAsync(root);
        }

        public Page CurrentPage { get { return m_Nav.Stack.LastOrDefault(); } }

        public static void SetHasNavigationBar(BindableObject page, bool value) { page.SetValue(HasNavigationBarProperty, value); }
        public static void SetHasBackButton(BindableObject page, bool value) { page.SetValue(HasBackButtonProperty, value); }

        internal override void SendAppearing() { IsShown = true; CurrentPage?.SendAppearing(); }
        internal override void SendDisappearing() { IsShown = false; CurrentPage?.SendDisappearing(); }
        internal override Page CurrentPageShown { get { return CurrentPage; } }

        internal override bool SendBackButtonPressed()
        {
            if (CurrentPage != null && CurrentPage.SendBackButtonPressed()) return true;
            if (m_Nav.Stack.Count > 1) { m_Nav.PopAsync(); return true; }
            return false;
        }
    }

    public class Application : Element
    {
        Page m_MainPage;

        public Application() { Current = this; }

        public static Application Current { get; set; }

        public Page MainPage
        {
            get { return m_MainPage; }
            set
            {
                Page old = m_MainPage;
                m_MainPage = value;
                if (value != null) value.Parent = this;
                ConsolePlatform.MainPageChanged(old, value);
            }
        }
    }
}
