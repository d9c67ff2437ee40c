// Stand-in for Xamarin.Forms: values, enums and static helpers that the app calls (Color, Thickness, GridLength, ...).
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Xamarin.Forms
{
    public struct Color
    {
        readonly bool m_IsDefault;
        public double R { get; }
        public double G { get; }
        public double B { get; }
        public double A { get; }

        public Color(double r, double g, double b, double a = 1) { R = r; G = g; B = b; A = a; m_IsDefault = false; }
        Color(bool isDefault) { R = G = B = A = -1; m_IsDefault = isDefault; }

        static Color Rgb(int rgb) { return new Color(((rgb >> 16) & 0xFF) / 255.0, ((rgb >> 8) & 0xFF) / 255.0, (rgb & 0xFF) / 255.0); }

        public static readonly Color Default = new Color(true);
        public static readonly Color AntiqueWhite = Rgb(0xFAEBD7);
        public static readonly Color Black = Rgb(0x000000);
        public static readonly Color Brown = Rgb(0xA52A2A);
        public static readonly Color DarkBlue = Rgb(0x00008B);
        public static readonly Color GhostWhite = Rgb(0xF8F8FF);
        public static readonly Color LightGoldenrodYellow = Rgb(0xFAFAD2);
        public static readonly Color LightGray = Rgb(0xD3D3D3);
        public static readonly Color LightGreen = Rgb(0x90EE90);
        public static readonly Color LightPink = Rgb(0xFFB6C1);
        public static readonly Color Maroon = Rgb(0x800000);
        public static readonly Color Navy = Rgb(0x000080);
        public static readonly Color Orange = Rgb(0xFFA500);
        public static readonly Color Red = Rgb(0xFF0000);
        public static readonly Color White = Rgb(0xFFFFFF);
        public static readonly Color WhiteSmoke = Rgb(0xF5F5F5);
        public static readonly Color Yellow = Rgb(0xFFFF00);

        public static Color FromHex(string hex)
        {
            hex = (hex ?? "").TrimStart('#');
            if (hex.Length == 3) hex = "" + hex[0] + hex[0] + hex[1] + hex[1] + hex[2] + hex[2];
            if (hex.Length == 8) hex = hex.Substring(2);
            return Rgb(int.Parse(hex, NumberStyles.HexNumber));
        }

        public override bool Equals(object obj) { return obj is Color c && c.m_IsDefault == m_IsDefault && c.R == R && c.G == G && c.B == B && c.A == A; }
        public override int GetHashCode() { return HashCode.Combine(m_IsDefault, R, G, B, A); }
        public static bool operator ==(Color a, Color b) { return a.Equals(b); }
        public static bool operator !=(Color a, Color b) { return !a.Equals(b); }
    }

    public struct Thickness
    {
        public double Left, Top, Right, Bottom;
        public Thickness(double uniform) : this(uniform, uniform, uniform, uniform) { }
        public Thickness(double horizontal, double vertical) : this(horizontal, vertical, horizontal, vertical) { }
        public Thickness(double left, double top, double right, double bottom) { Left = left; Top = top; Right = right; Bottom = bottom; }
        public static implicit operator Thickness(double uniform) { return new Thickness(uniform); }
    }

    public enum GridUnitType { Absolute, Star, Auto }

    public struct GridLength
    {
        public double Value { get; }
        public GridUnitType GridUnitType { get; }
        public GridLength(double value, GridUnitType type = GridUnitType.Absolute) { Value = value; GridUnitType = type; }
        public static readonly GridLength Auto = new GridLength(1, GridUnitType.Auto);
        public static readonly GridLength Star = new GridLength(1, GridUnitType.Star);
        public static implicit operator GridLength(double absoluteValue) { return new GridLength(absoluteValue); }
    }

    public enum LayoutAlignment { Start, Center, End, Fill }

    public struct LayoutOptions
    {
        public LayoutAlignment Alignment { get; }
        public bool Expands { get; }
        public LayoutOptions(LayoutAlignment alignment, bool expands) { Alignment = alignment; Expands = expands; }
        public static readonly LayoutOptions Start = new LayoutOptions(LayoutAlignment.Start, false);
        public static readonly LayoutOptions Center = new LayoutOptions(LayoutAlignment.Center, false);
        public static readonly LayoutOptions End = new LayoutOptions(LayoutAlignment.End, false);
        public static readonly LayoutOptions Fill = new LayoutOptions(LayoutAlignment.Fill, false);
        public static readonly LayoutOptions StartAndExpand = new LayoutOptions(LayoutAlignment.Start, true);
        public static readonly LayoutOptions CenterAndExpand = new LayoutOptions(LayoutAlignment.Center, true);
        public static readonly LayoutOptions EndAndExpand = new LayoutOptions(LayoutAlignment.End, true);
        public static readonly LayoutOptions FillAndExpand = new LayoutOptions(LayoutAlignment.Fill, true);
    }

    public struct Rectangle
    {
        public double X, Y, Width, Height;
        public Rectangle(double x, double y, double width, double height) { X = x; Y = y; Width = width; Height = height; }
    }

    public struct Font
    {
        public FontAttributes FontAttributes { get; }
        public double FontSize { get; }
        public Font(FontAttributes attributes, double size) { FontAttributes = attributes; FontSize = size; }
    }

    public class Keyboard
    {
        readonly string m_Name;
        Keyboard(string name) { m_Name = name; }
        public static Keyboard Text { get; } = new Keyboard("Text");
        public static Keyboard Numeric { get; } = new Keyboard("Numeric");
        public override string ToString() { return m_Name; }
    }

    [Flags] public enum FontAttributes { None = 0, Bold = 1, Italic = 2 }
    [Flags] public enum AbsoluteLayoutFlags { None = 0, XProportional = 1, YProportional = 2, WidthProportional = 4, HeightProportional = 8, PositionProportional = 3, SizeProportional = 12, All = 15 }
    public enum TextAlignment { Start, Center, End }
    public enum NamedSize { Default, Micro, Small, Medium, Large, Title }
    public enum LineBreakMode { NoWrap, WordWrap, CharacterWrap, HeadTruncation, TailTruncation, MiddleTruncation }
    public enum StackOrientation { Vertical, Horizontal }
    public enum ScrollToPosition { MakeVisible, Start, Center, End }
    public enum ListViewSelectionMode { None, Single }
    public enum SeparatorVisibility { Default, None }
    public enum GestureStatus { Started, Running, Completed, Canceled }

    public class TextChangedEventArgs : EventArgs
    {
        public TextChangedEventArgs(string oldTextValue, string newTextValue) { OldTextValue = oldTextValue; NewTextValue = newTextValue; }
        public string OldTextValue { get; }
        public string NewTextValue { get; }
    }

    public class ToggledEventArgs : EventArgs
    {
        public ToggledEventArgs(bool value) { Value = value; }
        public bool Value { get; }
    }

    public class ItemTappedEventArgs : EventArgs
    {
        public ItemTappedEventArgs(object group, object item) { Group = group; Item = item; }
        public object Group { get; }
        public object Item { get; }
    }

    public class PinchGestureUpdatedEventArgs : EventArgs
    {
        public PinchGestureUpdatedEventArgs(GestureStatus status) { Status = status; }
        public GestureStatus Status { get; }
    }

    public static class Device
    {
        public static double GetNamedSize(NamedSize size, Type targetElementType)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Medium: return 17;
                case NamedSize.Large: return 22;
                case NamedSize.Title: return 24;
                default: return 14;
            }
        }
        public static double GetNamedSize(NamedSize size, Element targetElement) { return GetNamedSize(size, targetElement?.GetType()); }
    }

    public static class DependencyService
    {
        static readonly Dictionary<Type, Func<object>> s_Registered = new Dictionary<Type, Func<object>>();
        static readonly Dictionary<Type, object> s_Instances = new Dictionary<Type, object>();

        public static void Register<T, TImpl>() where T : class where TImpl : class, T, new()
        {
            lock (s_Registered) { s_Registered[typeof(T)] = () => new TImpl(); s_Instances.Remove(typeof(T)); }
        }

        public static T Get<T>() where T : class
        {
            lock (s_Registered)
            {
                if (s_Instances.TryGetValue(typeof(T), out object o)) return (T)o;
                if (!s_Registered.TryGetValue(typeof(T), out Func<object> make)) return null;
                o = make();
                s_Instances[typeof(T)] = o;
                return (T)o;
            }
        }
    }

    public class Effect
    {
        public string ResolveId { get; private set; }
        public static Effect Resolve(string name) { return new Effect { ResolveId = name }; }
    }

    public class BindableProperty
    {
        public string PropertyName { get; }
        public Type DeclaringType { get; }
        internal BindableProperty(string name, Type declaringType) { PropertyName = name; DeclaringType = declaringType; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ContentPropertyAttribute : Attribute
    {
        public ContentPropertyAttribute(string name) { Name = name; }
        public string Name { get; }
    }
}

namespace Xamarin.Forms.Xaml
{
    [Flags] public enum XamlCompilationOptions { Skip = 1, Compile = 2 }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Module | AttributeTargets.Assembly)]
    public sealed class XamlCompilationAttribute : Attribute
    {
        public XamlCompilationAttribute(XamlCompilationOptions xamlCompilationOptions) { XamlCompilationOptions = xamlCompilationOptions; }
        public XamlCompilationOptions XamlCompilationOptions { get; set; }
    }
}
