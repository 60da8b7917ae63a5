// Stand-in for the Extended WPF Toolkit 1.x ColorPicker (not served by NuGet): only the members Program calls.
using System.Collections.ObjectModel;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Microsoft.Windows.Controls
{
    /// <summary>A color with its display name.</summary>
    public class ColorItem
    {
        public ColorItem(Color color, string name)
        {
            Color = color;
            Name = name;
        }

        public Color Color { get; private set; }

        public string Name { get; set; }
    }

    /// <summary>A drop-down palette of available, standard and recent colors; picking one sets SelectedColor and closes it.</summary>
    [TemplatePart(Name = "PART_ColorPickerToggleButton", Type = typeof(System.Windows.Controls.Primitives.ToggleButton))]
    [TemplatePart(Name = "PART_ColorPickerPalettePopup", Type = typeof(System.Windows.Controls.Primitives.Popup))]
    public class ColorPicker : Control
    {
        public static readonly DependencyProperty SelectedColorProperty =
            DependencyProperty.Register("SelectedColor", typeof(Color), typeof(ColorPicker),
            new FrameworkPropertyMetadata(Colors.Black, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnSelectedColorChanged));

        public static readonly DependencyProperty IsOpenProperty =
            DependencyProperty.Register("IsOpen", typeof(bool), typeof(ColorPicker), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public static readonly DependencyProperty ShowRecentColorsProperty =
            DependencyProperty.Register("ShowRecentColors", typeof(bool), typeof(ColorPicker), new FrameworkPropertyMetadata(false));

        public static readonly RoutedEvent SelectedColorChangedEvent =
            EventManager.RegisterRoutedEvent("SelectedColorChanged", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<Color>), typeof(ColorPicker));

        private static readonly string[] PaletteParts = { "PART_AvailableColors", "PART_StandardColors", "PART_RecentColors" };

        static ColorPicker()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ColorPicker), new FrameworkPropertyMetadata(typeof(ColorPicker)));
        }

        public ColorPicker()
        {
            AvailableColors = CreateAvailableColors();
            StandardColors = CreateStandardColors();
            RecentColors = new ObservableCollection<ColorItem>();
        }

        public event RoutedPropertyChangedEventHandler<Color> SelectedColorChanged
        {
            add { AddHandler(SelectedColorChangedEvent, value); }
            remove { RemoveHandler(SelectedColorChangedEvent, value); }
        }

        public Color SelectedColor
        {
            get { return (Color)GetValue(SelectedColorProperty); }
            set { SetValue(SelectedColorProperty, value); }
        }

        public bool IsOpen
        {
            get { return (bool)GetValue(IsOpenProperty); }
            set { SetValue(IsOpenProperty, value); }
        }

        public bool ShowRecentColors
        {
            get { return (bool)GetValue(ShowRecentColorsProperty); }
            set { SetValue(ShowRecentColorsProperty, value); }
        }

        public ObservableCollection<ColorItem> AvailableColors { get; }

        public ObservableCollection<ColorItem> StandardColors { get; }

        public ObservableCollection<ColorItem> RecentColors { get; }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            foreach (var part in PaletteParts)
            {
                var list = GetTemplateChild(part) as ListBox;
                if (list != null)
                {
                    list.SelectionChanged -= Palette_SelectionChanged;
                    list.SelectionChanged += Palette_SelectionChanged;
                }
            }
        }

        private void Palette_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var list = (ListBox)sender;
            if (e.AddedItems.Count == 0)
                return;
            var item = (ColorItem)e.AddedItems[0];
            SelectedColor = item.Color;
            // Picking a color here never adds it to RecentColors, so that list stays empty in this
            // stub, unlike the toolkit's ColorPicker, which also records each picked color among
            // its recent colors.
            IsOpen = false;
            list.SelectedIndex = -1;
        }

        private static void OnSelectedColorChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            var picker = (ColorPicker)obj;
            picker.RaiseEvent(new RoutedPropertyChangedEventArgs<Color>((Color)e.OldValue, (Color)e.NewValue, SelectedColorChangedEvent));
        }

        private static ObservableCollection<ColorItem> CreateStandardColors()
        {
            return new ObservableCollection<ColorItem>
            {
                new ColorItem(Colors.Transparent, "Transparent"),
                new ColorItem(Colors.White, "White"),
                new ColorItem(Colors.Gray, "Gray"),
                new ColorItem(Colors.Black, "Black"),
                new ColorItem(Colors.Red, "Red"),
                new ColorItem(Colors.Green, "Green"),
                new ColorItem(Colors.Blue, "Blue"),
                new ColorItem(Colors.Yellow, "Yellow"),
                new ColorItem(Colors.Orange, "Orange"),
                new ColorItem(Colors.Purple, "Purple")
            };
        }

        private static ObservableCollection<ColorItem> CreateAvailableColors()
        {
            var colors = new ObservableCollection<ColorItem>();
            foreach (var property in typeof(Colors).GetProperties(BindingFlags.Public | BindingFlags.Static))
            {
                if (property.Name != "Transparent")
                    colors.Add(new ColorItem((Color)property.GetValue(null, null), property.Name));
            }
            return colors;
        }
    }
}
