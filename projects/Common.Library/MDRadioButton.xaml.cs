/*
 * Defines a RadioButton whose look is driven by state-specific settings: an image and a background
 * brush for each of the normal, pressed, mouse-over and checked states, a corner radius, a
 * pressed-interaction flag and a drop-shadow flag. The static constructor redirects the default
 * style lookup to this type, so WPF applies a style keyed by MDRadioButton from the theme
 * resources instead of the plain RadioButton style. The class only stores these values as
 * dependency properties, and every change callback is empty, so any visual effect comes from the
 * style's template reading them. Images and brushes default to null, the radius to zero and both
 * flags to true.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Common.Library
{
    /// <summary>
    /// All checking and grouping behavior comes from RadioButton; this class adds only appearance
    /// settings.
    /// </summary>
    public class MDRadioButton : RadioButton
    {
        /// <summary>
        /// Runs once per type before first use, so the metadata override is in place before any
        /// instance is created.
        /// </summary>
        static MDRadioButton()
        {
            // Without this override the control would keep RadioButton's default style, whose
            // template has no knowledge of the state images and brushes below.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(
                    typeof(MDRadioButton),
                    new FrameworkPropertyMetadata(typeof(MDRadioButton)));
        }

        #region プロパティ

        /// <summary>
        /// 通常時画像
        /// </summary>
        public static readonly DependencyProperty NormalStateImageProperty = DependencyProperty.Register("NormalStateImage", typeof(ImageSource), typeof(MDRadioButton), new PropertyMetadata(null, new PropertyChangedCallback(OnNormalStateImageChanged)));

        /// <summary>
        /// getter setter 通常時画像
        /// </summary>
        public ImageSource NormalStateImage
        {
            // Defaults to null, and its change callback does nothing, so setting it runs no code
            // in this class.
            get { return (ImageSource)GetValue(NormalStateImageProperty); }
            // SetValue sets a local value, which outranks values from style setters; ClearValue
            // lets the style decide again.
            set { SetValue(NormalStateImageProperty, value); }
        }

        /// <summary>
        /// OnNormalStateImageChanged
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="e"></param>
        static void OnNormalStateImageChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        { }

        /// <summary>
        /// 押しながら画像
        /// </summary>
        public static readonly DependencyProperty PressedStateImageProperty = DependencyProperty.Register("PressedStateImage", typeof(ImageSource), typeof(MDRadioButton), new PropertyMetadata(null,new PropertyChangedCallback(OnPressedStateImageChanged)));

        /// <summary>
        /// getter setter 押しながら画像
        /// </summary>
        public ImageSource PressedStateImage
        {
            // Null by default like the other state images; nothing in this class swaps images when
            // the button is pressed.
            get { return (ImageSource)GetValue(PressedStateImageProperty); }
            set { SetValue(PressedStateImageProperty, value); }
        }

        /// <summary>
        /// OnPressedStateImageChanged
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="e"></param>
        static void OnPressedStateImageChanged(DependencyObject obj,DependencyPropertyChangedEventArgs e)
        { }

        /// <summary>
        /// マウスオーバー時画像
        /// </summary>
        public static readonly DependencyProperty MouseOverStateImageProperty = DependencyProperty.Register("MouseOverStateImage", typeof(ImageSource), typeof(MDRadioButton), new PropertyMetadata(null, new PropertyChangedCallback(OnMouseOverStateImageChanged)));

        /// <summary>
        /// getter setter マウスオーバー時画像
        /// </summary>
        public ImageSource MouseOverStateImage
        {
            // Read only through the property system; a binding on MouseOverStateImage in XAML
            // never calls this getter.
            get { return (ImageSource)GetValue(MouseOverStateImageProperty); }
            // Assigning the same image object again does not invoke the callback, because the
            // property system reports only effective value changes.
            set { SetValue(MouseOverStateImageProperty, value); }
        }

        /// <summary>
        /// OnMouseOverStateImageChanged
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="e"></param>
        static void OnMouseOverStateImageChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        { }

        /// <summary>
        /// チェック状態画像
        /// </summary>
        public static readonly DependencyProperty CheckedStateImageProperty = DependencyProperty.Register("CheckedStateImage", typeof(ImageSource), typeof(MDRadioButton), new PropertyMetadata(null, new PropertyChangedCallback(OnCheckedStateImageChanged)));

        /// <summary>
        /// getter setter チェック状態画像
        /// </summary>
        public ImageSource CheckedStateImage
        {
            // The image for the checked state; IsChecked itself comes from RadioButton and is not
            // tied to this value in code.
            get { return (ImageSource)GetValue(CheckedStateImageProperty); }
            set { SetValue(CheckedStateImageProperty, value); }
        }

        /// <summary>
        /// OnCheckedStateImageChanged
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="e"></param>
        static void OnCheckedStateImageChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        { }

        /// <summary>
        /// 通常時背景画像
        /// </summary>
        public static readonly DependencyProperty NormalStateBackgroundProperty = DependencyProperty.Register("NormalStateBackground", typeof(Brush), typeof(MDRadioButton), new PropertyMetadata(null, new PropertyChangedCallback(OnNormalStateBackgroundChanged)));

        /// <summary>
        /// getter setter 通常時背景画像
        /// </summary>
        public Brush NormalStateBackground
        {
            // Brush properties start at null; a template element bound to a null brush paints
            // nothing there.
            get { return (Brush)GetValue(NormalStateBackgroundProperty); }
            set { SetValue(NormalStateBackgroundProperty, value); }
        }

        /// <summary>
        /// OnNormalStateBackgroundChanged
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="e"></param>
        static void OnNormalStateBackgroundChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        { }

        /// <summary>
        /// 押しながら背景画像
        /// </summary>
        public static readonly DependencyProperty PressedStateBackgroundProperty = DependencyProperty.Register("PressedStateBackground", typeof(Brush), typeof(MDRadioButton), new PropertyMetadata(null, new PropertyChangedCallback(OnPressedStateBackgroundChanged)));

        /// <summary>
        /// getter setter 押しながら背景画像
        /// </summary>
        public Brush PressedStateBackground
        {
            // Pressed-state brush; CanPressedInteraction does not gate it in this class, since no
            // code here reads either value.
            get { return (Brush)GetValue(PressedStateBackgroundProperty); }
            set { SetValue(PressedStateBackgroundProperty, value); }
        }

        /// <summary>
        /// OnPressedStateBackgroundChanged
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="e"></param>
        static void OnPressedStateBackgroundChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        { }

        /// <summary>
        /// マウスオーバー時背景画像
        /// </summary>
        public static readonly DependencyProperty MouseOverStateBackgroundProperty = DependencyProperty.Register("MouseOverStateBackground", typeof(Brush), typeof(MDRadioButton), new PropertyMetadata(null, new PropertyChangedCallback(OnMouseOverStateBackgroundChanged)));

        /// <summary>
        /// getter setter マウスオーバー時背景画像
        /// </summary>
        public Brush MouseOverStateBackground
        {
            get { return (Brush)GetValue(MouseOverStateBackgroundProperty); }
            set { SetValue(MouseOverStateBackgroundProperty, value); }
        }

        /// <summary>
        /// OnMouseOverStateBackgroundChanged
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="e"></param>
        static void OnMouseOverStateBackgroundChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        { }

        /// <summary>
        /// チェック状態背景画像
        /// </summary>
        public static readonly DependencyProperty CheckedStateBackgroundProperty = DependencyProperty.Register("CheckedStateBackground", typeof(Brush), typeof(MDRadioButton), new PropertyMetadata(null, new PropertyChangedCallback(OnCheckedStateBackgroundChanged)));

        /// <summary>
        /// getter setter チェック状態背景画像
        /// </summary>
        public Brush CheckedStateBackground
        {
            // Checked-state brush, the background counterpart of CheckedStateImage.
            get { return (Brush)GetValue(CheckedStateBackgroundProperty); }
            set { SetValue(CheckedStateBackgroundProperty, value); }
        }

        /// <summary>
        /// OnCheckedStateBackgroundChanged
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="e"></param>
        static void OnCheckedStateBackgroundChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        { }

        /// <summary>
        /// 角丸半径
        /// </summary>
        public static readonly DependencyProperty CornerRadiusProperty = DependencyProperty.Register("CornerRadius", typeof(CornerRadius), typeof(MDRadioButton), new PropertyMetadata(new CornerRadius(),new PropertyChangedCallback(OnCornerRadiusChanged)));

        /// <summary>
        /// getter setter 角丸半径
        /// </summary>
        public CornerRadius CornerRadius
        {
            // The default is new CornerRadius(), with all four corners zero, which gives square
            // corners; for example, CornerRadius="4" in XAML sets all four corners to 4.
            get { return (CornerRadius)GetValue(CornerRadiusProperty); }
            // CornerRadius is a struct, so the cast unboxes a copy; changing one corner requires
            // assigning a whole new value.
            set { SetValue(CornerRadiusProperty, value); }
        }

        /// <summary>
        /// OnCornerRadiusChanged
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="e"></param>
        static void OnCornerRadiusChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        { }

        /// <summary>
        /// 押しながら操作のインタラクションを行うかのフラグです。
        /// </summary>
        public static readonly DependencyProperty CanPressedInteractionProperty = DependencyProperty.Register("CanPressedInteraction", typeof(bool), typeof(MDRadioButton), new PropertyMetadata(true, new PropertyChangedCallback(OnCanPressedInteractionChanged)));

        /// <summary>
        /// 押しながら操作のインタラクションを行うかのフラグを取得/設定します。
        /// </summary>
        public bool CanPressedInteraction
        {
            // Defaults to true; the empty callback means turning it off changes nothing until a
            // template or trigger reads it.
            get { return (bool)GetValue(CanPressedInteractionProperty); }
            // Registered as bool with a non-null default, so the unboxing cast never sees null.
            set { SetValue(CanPressedInteractionProperty, value); }
        }

        /// <summary>
        /// OnCanPressedInteractionChanged
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="e"></param>
        static void OnCanPressedInteractionChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        { }

        /// <summary>
        /// ドロップシャドウを表示するかを表すフラグです。
        /// </summary>
        public static readonly DependencyProperty IsDropShadowShowingProperty = DependencyProperty.Register("IsDropShadowShowing", typeof(bool), typeof(MDRadioButton), new PropertyMetadata(true, new PropertyChangedCallback(OnIsDropShadowShowingChanged)));

        /// <summary>
        /// ドロップシャドウを表示するかを表すフラグを取得/設定します。
        /// </summary>
        public bool IsDropShadowShowing
        {
            // Also defaults to true, so a drop shadow is requested unless XAML sets it to false.
            get { return (bool)GetValue(IsDropShadowShowingProperty); }
            set
            {
                // SetValue fires the empty OnIsDropShadowShowingChanged only when the value
                // actually changes.
                SetValue(IsDropShadowShowingProperty, value);
            }
        }

        /// <summary>
        /// ドロップシャドウを表示/非表示時処理
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="e"></param>
        static void OnIsDropShadowShowingChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        { }

        #endregion
    }
}
