// Stand-in for Xamarin.Forms: the element tree (bindable objects, views, layouts, cells, templates, gestures)
// with the members the app calls. What a renderer would show is printed by ConsolePlatform.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Reflection;

namespace Xamarin.Forms
{
    public class BindableObject
    {
        object m_Context;
        bool m_OwnContext;
        readonly Dictionary<BindableProperty, object> m_Values = new Dictionary<BindableProperty, object>();
        List<KeyValuePair<BindableProperty, string>> m_Bindings;

        public event EventHandler BindingContextChanged;

        public object BindingContext
        {
            get { return m_Context; }
            set { m_OwnContext = true; SetContext(value); }
        }

        internal void SetInheritedContext(object value)
        {
            if (!m_OwnContext) SetContext(value);
        }

        void SetContext(object value)
        {
            if (ReferenceEquals(m_Context, value)) return;
            m_Context = value;
            ApplyBindings();
            OnBindingContextChanged();
        }

        protected virtual void OnBindingContextChanged()
        {
            BindingContextChanged?.Invoke(this, EventArgs.Empty);
        }

        public void SetValue(BindableProperty property, object value) { m_Values[property] = value; }
        public object GetValue(BindableProperty property) { return m_Values.TryGetValue(property, out object v) ? v : null; }

        internal void AddBinding(BindableProperty property, string path)
        {
            (m_Bindings ??= new List<KeyValuePair<BindableProperty, string>>()).Add(new KeyValuePair<BindableProperty, string>(property, path));
            ApplyBindings();
        }

        void ApplyBindings()
        {
            if (m_Bindings == null || m_Context == null) return;
            foreach (var b in m_Bindings)
            {
                object v;
                string path = b.Value;
                if (path.StartsWith("[") && path.EndsWith("]"))
                {
                    PropertyInfo indexer = m_Context.GetType().GetProperties().FirstOrDefault(p => p.GetIndexParameters().Length == 1 && p.GetIndexParameters()[0].ParameterType == typeof(string));
                    v = indexer?.GetValue(m_Context, new object[] { path.Substring(1, path.Length - 2) });
                }
                else
                {
                    v = m_Context.GetType().GetProperty(path)?.GetValue(m_Context);
                }
                PropertyInfo target = GetType().GetProperty(b.Key.PropertyName);
                if (target.PropertyType == typeof(string)) v = v?.ToString();
                target.SetValue(this, v);
            }
        }
    }

    public static class BindableObjectExtensions
    {
        public static void SetBinding(this BindableObject self, BindableProperty targetProperty, string path) { self.AddBinding(targetProperty, path); }
    }

    public static class NameScopeExtensions
    {
        public static T FindByName<T>(this Element element, string name) { return (T)element.FindByName(name); }
    }

    public class Element : BindableObject
    {
        Element m_Parent;
        internal bool IsNameScope;

        public string StyleId { get; set; }
        public IList<Effect> Effects { get; } = new List<Effect>();

        public Element Parent
        {
            get { return m_Parent; }
            set
            {
                m_Parent = value;
                if (value != null) SetInheritedContext(value.BindingContext);
            }
        }

        internal virtual IEnumerable<Element> LogicalChildren { get { return Enumerable.Empty<Element>(); } }

        /// <summary>For a single child: the old one loses this parent, the new one gets it.</summary>
        internal T ReplaceChild<T>(T old, T value) where T : Element
        {
            if (old != null) old.Parent = null;
            if (value != null) value.Parent = this;
            return value;
        }

        internal static IEnumerable<Element> Only(Element child)
        {
            return child == null ? Enumerable.Empty<Element>() : new[] { child };
        }

        protected override void OnBindingContextChanged()
        {
            foreach (Element child in LogicalChildren.ToList()) child.SetInheritedContext(BindingContext);
            base.OnBindingContextChanged();
        }

        public object FindByName(string name)
        {
            Element root = this;
            while (!root.IsNameScope && root.Parent != null) root = root.Parent;
            return Find(this, name) ?? Find(root, name);
        }

        static Element Find(Element from, string name)
        {
            if (from.StyleId == name) return from;
            foreach (Element child in from.LogicalChildren)
            {
                if (child.IsNameScope) continue;
                Element found = Find(child, name);
                if (found != null) return found;
            }
            return null;
        }
    }

    /// <summary>A list that makes its owner the parent of what it holds.</summary>
    public class ElementList<T> : Collection<T> where T : Element
    {
        readonly Element m_Owner;
        internal ElementList(Element owner) { m_Owner = owner; }
        protected override void InsertItem(int index, T item) { base.InsertItem(index, item); item.Parent = m_Owner; }
        protected override void SetItem(int index, T item) { base.SetItem(index, item); item.Parent = m_Owner; }
        protected override void RemoveItem(int index) { this[index].Parent = null; base.RemoveItem(index); }
        protected override void ClearItems() { foreach (T item in this) item.Parent = null; base.ClearItems(); }
    }

    public class NavigableElement : Element
    {
        public INavigation Navigation
        {
            get
            {
                for (Element e = this; e != null; e = e.Parent)
                {
                    if (e is Page p && p.NavigationProxy != null) return p.NavigationProxy;
                }
                return NavigationImpl.None;
            }
        }
    }

    public class VisualElement : NavigableElement
    {
        public Color BackgroundColor { get; set; } = Color.Default;
        public double Height { get; internal set; } = -1;
        public double Width { get; internal set; } = -1;
        public double HeightRequest { get; set; } = -1;
        public double WidthRequest { get; set; } = -1;
        public double MinimumHeightRequest { get; set; } = -1;
        public double MinimumWidthRequest { get; set; } = -1;
        public bool InputTransparent { get; set; }
        public bool IsEnabled { get; set; } = true;
        public bool IsVisible { get; set; } = true;
        public bool Focus() { return true; }
    }

    public interface IGestureRecognizer { }

    public class GestureRecognizer : Element, IGestureRecognizer { }

    public class TapGestureRecognizer : GestureRecognizer
    {
        public object CommandParameter { get; set; }
        public event EventHandler Tapped;
        internal void SendTapped(View sender) { Tapped?.Invoke(sender, EventArgs.Empty); }
    }

    public class PinchGestureRecognizer : GestureRecognizer
    {
        public event EventHandler<PinchGestureUpdatedEventArgs> PinchUpdated;
        internal void SendPinch(View sender)
        {
            PinchUpdated?.Invoke(sender, new PinchGestureUpdatedEventArgs(GestureStatus.Started));
            PinchUpdated?.Invoke(sender, new PinchGestureUpdatedEventArgs(GestureStatus.Running));
            PinchUpdated?.Invoke(sender, new PinchGestureUpdatedEventArgs(GestureStatus.Completed));
        }
    }

    public class View : VisualElement
    {
        public IList<IGestureRecognizer> GestureRecognizers { get; } = new List<IGestureRecognizer>();
        public LayoutOptions HorizontalOptions { get; set; } = LayoutOptions.Fill;
        public LayoutOptions VerticalOptions { get; set; } = LayoutOptions.Fill;
        public Thickness Margin { get; set; }
    }

    public abstract class Layout : View
    {
        public Thickness Padding { get; set; }
    }

    [ContentProperty("Children")]
    public abstract class Layout<T> : Layout where T : View
    {
        protected Layout() { Children = new ElementList<T>(this); }
        public IList<T> Children { get; }
        internal override IEnumerable<Element> LogicalChildren { get { return Children; } }
    }

    public class StackLayout : Layout<View>
    {
        public StackOrientation Orientation { get; set; }
        public double Spacing { get; set; } = 6;
    }

    public class RowDefinition
    {
        public GridLength Height { get; set; } = GridLength.Star;
    }

    public class ColumnDefinition
    {
        public GridLength Width { get; set; } = GridLength.Star;
    }

    public class RowDefinitionCollection : List<RowDefinition> { }
    public class ColumnDefinitionCollection : List<ColumnDefinition> { }

    public class Grid : Layout<View>
    {
        public static readonly BindableProperty RowProperty = new BindableProperty("Row", typeof(Grid));
        public static readonly BindableProperty ColumnProperty = new BindableProperty("Column", typeof(Grid));

        public interface IGridList<T> : IList<T> where T : View
        {
            void Add(View view, int left, int top);
        }

        class GridList : IGridList<View>
        {
            readonly IList<View> m_Inner;
            public GridList(IList<View> inner) { m_Inner = inner; }
            public void Add(View view, int left, int top) { SetColumn(view, left); SetRow(view, top); m_Inner.Add(view); }
            public View this[int index] { get { return m_Inner[index]; } set { m_Inner[index] = value; } }
            public int Count { get { return m_Inner.Count; } }
            public bool IsReadOnly { get { return false; } }
            public void Add(View item) { m_Inner.Add(item); }
            public void Clear() { m_Inner.Clear(); }
            public bool Contains(View item) { return m_Inner.Contains(item); }
            public void CopyTo(View[] array, int arrayIndex) { m_Inner.CopyTo(array, arrayIndex); }
            public IEnumerator<View> GetEnumerator() { return m_Inner.GetEnumerator(); }
            public int IndexOf(View item) { return m_Inner.IndexOf(item); }
            public void Insert(int index, View item) { m_Inner.Insert(index, item); }
            public bool Remove(View item) { return m_Inner.Remove(item); }
            public void RemoveAt(int index) { m_Inner.RemoveAt(index); }
            IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
        }

        public Grid() { Children = new GridList(base.Children); }
        public new IGridList<View> Children { get; }
        public RowDefinitionCollection RowDefinitions { get; } = new RowDefinitionCollection();
        public ColumnDefinitionCollection ColumnDefinitions { get; } = new ColumnDefinitionCollection();
        public double RowSpacing { get; set; } = 6;
        public double ColumnSpacing { get; set; } = 6;

        public static void SetRow(BindableObject bindable, int value) { bindable.SetValue(RowProperty, value); }
        public static void SetColumn(BindableObject bindable, int value) { bindable.SetValue(ColumnProperty, value); }
        public static int GetRow(BindableObject bindable) { return bindable.GetValue(RowProperty) as int? ?? 0; }
        public static int GetColumn(BindableObject bindable) { return bindable.GetValue(ColumnProperty) as int? ?? 0; }
    }

    public class AbsoluteLayout : Layout<View>
    {
        public static readonly BindableProperty LayoutBoundsProperty = new BindableProperty("LayoutBounds", typeof(AbsoluteLayout));
        public static readonly BindableProperty LayoutFlagsProperty = new BindableProperty("LayoutFlags", typeof(AbsoluteLayout));

        public interface IAbsoluteList<T> : IList<T> where T : View
        {
            void Add(View view, Rectangle bounds, AbsoluteLayoutFlags flags = AbsoluteLayoutFlags.None);
        }

        class AbsoluteList : Collection<View>, IAbsoluteList<View>
        {
            public AbsoluteList(IList<View> inner) : base(inner) { }
            public void Add(View view, Rectangle bounds, AbsoluteLayoutFlags flags = AbsoluteLayoutFlags.None)
            {
                SetLayoutBounds(view, bounds);
                SetLayoutFlags(view, flags);
                Add(view);
            }
        }

        public AbsoluteLayout() { Children = new AbsoluteList(base.Children); }
        public new IAbsoluteList<View> Children { get; }

        public static void SetLayoutBounds(BindableObject bindable, Rectangle bounds) { bindable.SetValue(LayoutBoundsProperty, bounds); }
        public static void SetLayoutFlags(BindableObject bindable, AbsoluteLayoutFlags flags) { bindable.SetValue(LayoutFlagsProperty, flags); }
    }

    [ContentProperty("Content")]
    public class ContentView : Layout
    {
        View m_Content;
        public View Content
        {
            get { return m_Content; }
            set { m_Content = ReplaceChild(m_Content, value); }
        }
        internal override IEnumerable<Element> LogicalChildren { get { return Only(m_Content); } }
    }

    public class Frame : ContentView
    {
        public Color BorderColor { get; set; } = Color.Default;
        public float CornerRadius { get; set; } = -1;
    }

    public class ScrollView : ContentView { }

    public class Label : View
    {
        public static readonly BindableProperty TextProperty = new BindableProperty("Text", typeof(Label));

        public string Text { get; set; }
        public Color TextColor { get; set; } = Color.Default;
        public double FontSize { get; set; } = 14;
        public FontAttributes FontAttributes { get; set; }
        public Font Font { get { return new Font(FontAttributes, FontSize); } set { FontAttributes = value.FontAttributes; FontSize = value.FontSize; } }
        public TextAlignment HorizontalTextAlignment { get; set; }
        public TextAlignment VerticalTextAlignment { get; set; }
        public LineBreakMode LineBreakMode { get; set; } = LineBreakMode.WordWrap;
    }

    public class InputView : View
    {
        string m_Text;
        public Keyboard Keyboard { get; set; } = Keyboard.Text;
        public int MaxLength { get; set; } = int.MaxValue;
        public event EventHandler<TextChangedEventArgs> TextChanged;
        public string Text
        {
            get { return m_Text; }
            set
            {
                string old = m_Text;
                m_Text = value;
                if (old != value) TextChanged?.Invoke(this, new TextChangedEventArgs(old, value));
            }
        }
    }

    public class Entry : InputView
    {
        public double FontSize { get; set; } = 14;
    }

    public class Editor : InputView { }

    public class Button : View
    {
        public string Text { get; set; }
        public event EventHandler Clicked;
        internal void SendClicked() { Clicked?.Invoke(this, EventArgs.Empty); }
    }

    public class DatePicker : View
    {
        public DateTime Date { get; set; } = DateTime.Today;
        public string Format { get; set; } = "d";
    }

    public class Switch : View
    {
        bool m_IsToggled;
        public event EventHandler<ToggledEventArgs> Toggled;
        public bool IsToggled
        {
            get { return m_IsToggled; }
            set { if (m_IsToggled == value) return; m_IsToggled = value; Toggled?.Invoke(this, new ToggledEventArgs(value)); }
        }
    }

    public class BoxView : View
    {
        public Color Color { get; set; } = Color.Default;
    }

    public class ActivityIndicator : View
    {
        public bool IsRunning { get; set; }
    }

    public class ElementTemplate
    {
        internal Func<object> LoadTemplate;
        public object CreateContent() { return LoadTemplate?.Invoke(); }
    }

    public class DataTemplate : ElementTemplate
    {
        public DataTemplate() { }
        public DataTemplate(Func<object> loadTemplate) { LoadTemplate = loadTemplate; }
    }

    public class Cell : Element { }

    [ContentProperty("View")]
    public class ViewCell : Cell
    {
        View m_View;
        public View View
        {
            get { return m_View; }
            set { m_View = ReplaceChild(m_View, value); }
        }
        internal override IEnumerable<Element> LogicalChildren { get { return Only(m_View); } }
    }

    public abstract class ItemsView<TVisual> : View where TVisual : BindableObject
    {
        IEnumerable m_ItemsSource;
        DataTemplate m_ItemTemplate;
        internal List<KeyValuePair<object, TVisual>> Realized;

        public IEnumerable ItemsSource
        {
            get { return m_ItemsSource; }
            set
            {
                if (m_ItemsSource is INotifyCollectionChanged oldNcc) oldNcc.CollectionChanged -= Source_Changed;
                if (m_ItemsSource is IBindingList oldBl) oldBl.ListChanged -= Source_ListChanged;
                m_ItemsSource = value;
                if (value is INotifyCollectionChanged ncc) ncc.CollectionChanged += Source_Changed;
                if (value is IBindingList bl) bl.ListChanged += Source_ListChanged;
                Realized = null;
            }
        }

        public DataTemplate ItemTemplate
        {
            get { return m_ItemTemplate; }
            set { m_ItemTemplate = value; Realized = null; }
        }

        void Source_Changed(object sender, NotifyCollectionChangedEventArgs e) { Realized = null; }
        void Source_ListChanged(object sender, ListChangedEventArgs e) { if (e.ListChangedType != ListChangedType.ItemChanged) Realized = null; }

        /// <summary>The cells a renderer would show: one per item, made from ItemTemplate with the item as BindingContext.</summary>
        internal List<KeyValuePair<object, TVisual>> Realize()
        {
            if (Realized != null) return Realized;
            var cells = new List<KeyValuePair<object, TVisual>>();
            Realized = cells;
            if (m_ItemsSource == null) return cells;
            foreach (object item in m_ItemsSource.Cast<object>().ToList())
            {
                TVisual cell = CreateCell();
                cells.Add(new KeyValuePair<object, TVisual>(item, cell));
                cell.BindingContext = item;
            }
            return cells;
        }

        internal abstract TVisual CreateCell();
    }

    public class ListView : ItemsView<Cell>
    {
        public bool HasUnevenRows { get; set; }
        public object SelectedItem { get; set; }
        public ListViewSelectionMode SelectionMode { get; set; } = ListViewSelectionMode.Single;
        public Color SeparatorColor { get; set; } = Color.Default;
        public SeparatorVisibility SeparatorVisibility { get; set; }
        public event EventHandler<ItemTappedEventArgs> ItemTapped;

        public void ScrollTo(object item, ScrollToPosition position, bool animated) { }

        internal override Cell CreateCell()
        {
            Cell cell = (Cell)ItemTemplate.CreateContent();
            cell.Parent = this;
            return cell;
        }

        internal void SendItemTapped(object item)
        {
            if (SelectionMode != ListViewSelectionMode.None) SelectedItem = item;
            ItemTapped?.Invoke(this, new ItemTappedEventArgs(null, item));
        }
    }
}
