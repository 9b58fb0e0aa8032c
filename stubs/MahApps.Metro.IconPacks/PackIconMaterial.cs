// Stand-in for MahApps.Metro.IconPacks (not served here): PackIconMaterial draws a plain mark in its
// Foreground instead of the Material glyph, with only the Kind values that the client's XAML uses.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;

[assembly: XmlnsDefinition("http://metro.mahapps.com/winfx/xaml/iconpacks", "MahApps.Metro.IconPacks")]

namespace MahApps.Metro.IconPacks
{
    public enum PackIconMaterialKind
    {
        Account, Cart, ClockOutline, Close, Cog, Database, Email, Flash, Lock, Menu, Sale, Star, TruckDelivery, WindowMinimize
    }

    public class PackIconMaterial : Control
    {
        public static readonly DependencyProperty KindProperty = DependencyProperty.Register("Kind", typeof(PackIconMaterialKind),
            typeof(PackIconMaterial), new FrameworkPropertyMetadata(PackIconMaterialKind.Account, FrameworkPropertyMetadataOptions.AffectsRender));

        static PackIconMaterial()
        {
            ForegroundProperty.OverrideMetadata(typeof(PackIconMaterial), new FrameworkPropertyMetadata(Brushes.Black, FrameworkPropertyMetadataOptions.AffectsRender | FrameworkPropertyMetadataOptions.Inherits));
        }

        public PackIconMaterialKind Kind
        {
            get { return (PackIconMaterialKind)GetValue(KindProperty); }
            set { SetValue(KindProperty, value); }
        }

        protected override Size MeasureOverride(Size constraint)
        {
            return new Size(double.IsNaN(Width) ? 16 : Width, double.IsNaN(Height) ? 16 : Height);
        }

        protected override void OnRender(DrawingContext dc)
        {
            double w = ActualWidth, h = ActualHeight;
            dc.DrawRectangle(Brushes.Transparent, null, new Rect(0, 0, w, h));
            dc.DrawEllipse(null, new Pen(Foreground, 2), new Point(w / 2, h / 2), w / 2 - 1, h / 2 - 1);
            // Each kind is drawn as a ring holding the first letter of its name, so Cart, Close
            // and Cog look the same; the real pack draws a separate Material glyph for each kind.
            dc.DrawText(new FormattedText(Kind.ToString().Substring(0, 1), System.Globalization.CultureInfo.InvariantCulture,
                FlowDirection.LeftToRight, new Typeface("Segoe UI"), h / 2, Foreground, 1.0), new Point(w / 2 - h / 7, h / 4));
        }
    }
}
