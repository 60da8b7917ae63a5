/*
 * Defines a CheckBox subclass with separate image and background-brush dependency properties for
 * the normal, pressed and mouse-over states. Each of these also has a checked variant, and there
 * is one indeterminate variant, alongside a corner radius and flags for press interaction and drop
 * shadow. Every change callback has an empty body, so these values do not alter the control from
 * code; they are stored for whatever reads them, such as a style. The static constructor points
 * the default style key at this type. Unlike MDButton, it keeps the inherited click and toggle
 * handling, has no disabled-state or processing properties, and skips base key-down handling.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Common.Library
{
    /// <summary>
    /// 生成チェックボックスを表現するクラス
    /// </summary>
    public class MDCheckBox : CheckBox
    {
        #region Dependency Properties

        /// <summary>
        /// 通常時の画像
        /// </summary> 
        public static readonly DependencyProperty NormalStateImageProperty =
            DependencyProperty.Register("NormalStateImage"
                                        , typeof(ImageSource)
                                        , typeof(MDCheckBox)
                                        , new PropertyMetadata(null, OnNormalStateImageChanged));

        /// <summary>
        /// 押下時の画像
        /// </summary>        
        public static readonly DependencyProperty PressedStateImageProperty =
            DependencyProperty.Register("PressedStateImage"
                                        , typeof(ImageSource)
                                        , typeof(MDCheckBox)
                                        , new PropertyMetadata(null, OnPressedStateImageChanged));

        /// <summary>
        /// マウスオーバ時の画像
        /// </summary>        
        public static readonly DependencyProperty MouseOverStateImageProperty =
            DependencyProperty.Register("MouseOverStateImage"
                                        , typeof(ImageSource)
                                        , typeof(MDCheckBox)
                                        , new PropertyMetadata(null, OnMouseOverStateImageChanged));

        /// <summary>
        /// チェック状態の画像
        /// </summary>        
        public static readonly DependencyProperty CheckedStateImageProperty =
            DependencyProperty.Register("CheckedStateImage"
                                        , typeof(ImageSource)
                                        , typeof(MDCheckBox)
                                        , new PropertyMetadata(null, OnCheckedStateImageChanged));

        /// <summary>
        /// 押下かつチェック状態の画像
        /// </summary>        
        public static readonly DependencyProperty CheckedPressedStateImageProperty =
            DependencyProperty.Register("CheckedPressedStateImage"
                                        , typeof(ImageSource)
                                        , typeof(MDCheckBox)
                                        , new PropertyMetadata(null, OnCheckedPressedStateImageChanged));

        /// <summary>
        /// マウスオーバかつチェック状態の画像
        /// </summary>        
        public static readonly DependencyProperty CheckedMouseOverStateImageProperty =
            DependencyProperty.Register("CheckedMouseOverStateImage"
                                        , typeof(ImageSource)
                                        , typeof(MDCheckBox)
                                        , new PropertyMetadata(null, OnCheckedMouseOverStateImageChanged));

        /// <summary>
        /// 不確定時の画像
        /// </summary>        
        public static readonly DependencyProperty IndeterminateStateImageProperty =
            DependencyProperty.Register("IndeterminateStateImage"
                                        , typeof(ImageSource)
                                        , typeof(MDCheckBox)
                                        , new PropertyMetadata(null, OnIndeterminateStateImageChanged));
        
        /// <summary>
        /// 通常時のボタン背景
        /// </summary> 
        public static readonly DependencyProperty NormalStateBackgroundProperty =
            DependencyProperty.Register("NormalStateBackground"
                                        , typeof(Brush)
                                        , typeof(MDCheckBox)
                                        , new PropertyMetadata(null, OnNormalStateBackgroundChanged));

        /// <summary>
        /// 押下時のボタン背景
        /// </summary>        
        public static readonly DependencyProperty PressedStateBackgroundProperty =
            DependencyProperty.Register("PressedStateBackground"
                                        , typeof(Brush)
                                        , typeof(MDCheckBox)
                                        , new PropertyMetadata(null, OnPressedStateBackgroundChanged));

        /// <summary>
        /// マウスオーバ時のボタン背景
        /// </summary>        
        public static readonly DependencyProperty MouseOverStateBackgroundProperty =
            DependencyProperty.Register("MouseOverStateBackground"
                                        , typeof(Brush)
                                        , typeof(MDCheckBox)
                                        , new PropertyMetadata(null, OnMouseOverStateBackgroundChanged));

        /// <summary>
        /// チェック状態時のボタン背景
        /// </summary>        
        public static readonly DependencyProperty CheckedStateBackgroundProperty =
            DependencyProperty.Register("CheckedStateBackground"
                                        , typeof(Brush)
                                        , typeof(MDCheckBox)
                                        , new PropertyMetadata(null, OnCheckedStateBackgroundChanged));

        /// <summary>
        /// 押下かつチェック状態時のボタン背景
        /// </summary>        
        public static readonly DependencyProperty CheckedPressedStateBackgroundProperty =
            DependencyProperty.Register("CheckedPressedStateBackground"
                                        , typeof(Brush)
                                        , typeof(MDCheckBox)
                                        , new PropertyMetadata(null, OnCheckedPressedStateBackgroundChanged));

        /// <summary>
        /// マウスオーバかつチェック状態時のボタン背景
        /// </summary>        
        public static readonly DependencyProperty CheckedMouseOverStateBackgroundProperty =
            DependencyProperty.Register("CheckedMouseOverStateBackground"
                                        , typeof(Brush)
                                        , typeof(MDCheckBox)
                                        , new PropertyMetadata(null, OnCheckedMouseOverStateBackgroundChanged));

        /// <summary>
        /// 不確定時のボタン背景
        /// </summary>        
        public static readonly DependencyProperty IndeterminateStateBackgroundProperty =
            DependencyProperty.Register("IndeterminateStateBackground"
                                        , typeof(Brush)
                                        , typeof(MDCheckBox)
                                        , new PropertyMetadata(null, OnIndeterminateStateBackgroundChanged));

        

        /// <summary>
        /// ボタンの角丸指定プロパティ
        /// </summary>
        public static readonly DependencyProperty CornerRadiusProperty =
            DependencyProperty.Register("CornerRadius"
                                        , typeof(CornerRadius)
                                        , typeof(MDCheckBox)
                                        , new PropertyMetadata(new CornerRadius(), OnCornerRadiusChanged));

        /// <summary>
        /// Defaults to true; toggling on click comes from the inherited CheckBox handling, which
        /// this class leaves unchanged, so the flag changes nothing in this class's own code.
        /// </summary>
        public static readonly DependencyProperty CanPressedInteractionProperty =
            DependencyProperty.Register("CanPressedInteraction"
                                        , typeof(bool)
                                        , typeof(MDCheckBox)
                                        , new PropertyMetadata(true, OnCanPressedInteractionChanged));

        /// <summary>
        /// Defaults to true like the MDButton property of the same name, so the flag stays on
        /// unless a style or caller clears it.
        /// </summary>
        public static readonly DependencyProperty IsDropShadowShowingProperty =
            DependencyProperty.Register("IsDropShadowShowing"
                                        , typeof(bool)
                                        , typeof(MDCheckBox)
                                        , new PropertyMetadata(true, OnIsDropShadowShowingChanged));

        #endregion //Dependency Properties

        /// <summary>
        /// 静的コンストラクタ
        /// </summary>
        static MDCheckBox()
        {
            // Makes WPF look up a default style keyed by MDCheckBox instead of the CheckBox style;
            // if no style with that key is found, the control gets no template.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(MDCheckBox), new FrameworkPropertyMetadata(typeof(MDCheckBox)));
        }

        #region Property Map#Region

        /// <summary>
        /// 通常時ボタンに表示する画像を取得、設定する
        /// </summary>
        public ImageSource NormalStateImage
        {
            // Getters unbox from the property store. XAML, styles and bindings set values through
            // SetValue and skip these wrappers, so code added to a setter would not run for them,
            // while the change callback would.
            get { return (ImageSource)GetValue(NormalStateImageProperty); }
            set { SetValue(NormalStateImageProperty, value); }
        }

        /// <summary>
        /// NormalStateImageプロパティ変更されたときに呼ばれる
        /// </summary>
        private static void OnNormalStateImageChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// 押下時ボタンに表示する画像を取得、設定する
        /// </summary>
        public ImageSource PressedStateImage
        {
            // The inherited IsPressed flag reports the pressed state; this class only stores the
            // image and never reads IsPressed.
            get { return (ImageSource)GetValue(PressedStateImageProperty); }
            set { SetValue(PressedStateImageProperty, value); }
        }

        /// <summary>
        /// PressedStateImageプロパティ変更されたときに呼ばれる
        /// </summary>
        private static void OnPressedStateImageChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// ポインタオーバー時ボタンに表示する画像を取得、設定する
        /// </summary>
        public ImageSource MouseOverStateImage
        {
            // Mouse-over is reported by the inherited IsMouseOver; no code here swaps images when
            // it changes.
            get { return (ImageSource)GetValue(MouseOverStateImageProperty); }
            set { SetValue(MouseOverStateImageProperty, value); }
        }        

        /// <summary>
        /// MouseOverStateImageプロパティ変更されたときに呼ばれる
        /// </summary>
        private static void OnMouseOverStateImageChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// チェック状態時ボタンに表示する画像を取得、設定する
        /// </summary>
        public ImageSource CheckedStateImage
        {
            // Checked means IsChecked is true. The checked variants are separate values with no
            // fallback, so this stays null even when NormalStateImage is set.
            get { return (ImageSource)GetValue(CheckedStateImageProperty); }
            set { SetValue(CheckedStateImageProperty, value); }
        }

        /// <summary>
        /// CheckedStateImageプロパティ変更されたときに呼ばれる
        /// </summary>
        private static void OnCheckedStateImageChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// 押下かつチェック状態時ボタンに表示する画像を取得、設定する
        /// </summary>
        public ImageSource CheckedPressedStateImage
        {
            // Covers IsChecked true together with a press; setting only PressedStateImage leaves
            // this property null.
            get { return (ImageSource)GetValue(CheckedPressedStateImageProperty); }
            set { SetValue(CheckedPressedStateImageProperty, value); }
        }

        /// <summary>
        /// CheckedPressedStateImageプロパティ変更されたときに呼ばれる
        /// </summary>
        private static void OnCheckedPressedStateImageChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// マウスオーバかつチェック状態時ボタンに表示する画像を取得、設定する
        /// </summary>
        public ImageSource CheckedMouseOverStateImage
        {
            // Example: a checked box under the pointer fits both the mouse-over and the
            // checked-mouse-over descriptions. The class chooses neither, so whatever reads these
            // properties decides which of the two images applies.
            get { return (ImageSource)GetValue(CheckedMouseOverStateImageProperty); }
            set { SetValue(CheckedMouseOverStateImageProperty, value); }
        }

        /// <summary>
        /// CheckedMouseOverStateImageプロパティ変更されたときに呼ばれる
        /// </summary>
        private static void OnCheckedMouseOverStateImageChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// 不確定時ボタンに表示する画像を取得、設定する
        /// </summary>
        public ImageSource IndeterminateStateImage
        {
            // Indeterminate means IsChecked is null. A click reaches that state only when
            // IsThreeState is true, but code can set null at any time.
            get { return (ImageSource)GetValue(IndeterminateStateImageProperty); }
            set { SetValue(IndeterminateStateImageProperty, value); }
        }

        /// <summary>
        /// IndeterminateStateImageプロパティ変更されたときに呼ばれる
        /// </summary>
        private static void OnIndeterminateStateImageChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// 通常時ボタンの背景色を取得、設定する
        /// </summary>
        public Brush NormalStateBackground
        {
            // The background brushes mirror the images one for one, seven brushes for seven
            // images, and each defaults to null.
            get { return (Brush)GetValue(NormalStateBackgroundProperty); }
            set { SetValue(NormalStateBackgroundProperty, value); }
        }

        /// <summary>
        /// NormalStateBackgroundプロパティ変更されたときに呼ばれる
        /// </summary>
        private static void OnNormalStateBackgroundChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// 押下時ボタンの背景色を取得、設定する
        /// </summary>
        public Brush PressedStateBackground
        {
            // This property is separate from the inherited Background; setting one does not change
            // the other.
            get { return (Brush)GetValue(PressedStateBackgroundProperty); }
            set { SetValue(PressedStateBackgroundProperty, value); }
        }

        /// <summary>
        /// PressedStateBackgroundプロパティ変更されたときに呼ばれる
        /// </summary>
        private static void OnPressedStateBackgroundChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// ポインタオーバー時ボタンの背景色を取得、設定する
        /// </summary>
        public Brush MouseOverStateBackground
        {
            // Has no fallback to NormalStateBackground; a null value here stays null.
            get { return (Brush)GetValue(MouseOverStateBackgroundProperty); }
            set { SetValue(MouseOverStateBackgroundProperty, value); }
        }

        /// <summary>
        /// MouseOverStateBackgroundプロパティ変更されたときに呼ばれる
        /// </summary>
        private static void OnMouseOverStateBackgroundChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// チェック状態時ボタンの背景色を取得、設定する
        /// </summary>
        public Brush CheckedStateBackground
        {
            // Paired with CheckedStateImage for the same IsChecked true state; the two values are
            // set independently.
            get { return (Brush)GetValue(CheckedStateBackgroundProperty); }
            set { SetValue(CheckedStateBackgroundProperty, value); }
        }

        /// <summary>
        /// CheckedStateBackgroundプロパティ変更されたときに呼ばれる
        /// </summary>
        private static void OnCheckedStateBackgroundChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// 押下かつチェック状態時ボタンの背景色を取得、設定する
        /// </summary>
        public Brush CheckedPressedStateBackground
        {
            // Setting only PressedStateBackground leaves this checked-and-pressed brush null.
            get { return (Brush)GetValue(CheckedPressedStateBackgroundProperty); }
            set { SetValue(CheckedPressedStateBackgroundProperty, value); }
        }

        /// <summary>
        /// CheckedPressedStateBackgroundプロパティ変更されたときに呼ばれる
        /// </summary>
        private static void OnCheckedPressedStateBackgroundChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// マウスオーバかつチェック状態時ボタンの背景色を取得、設定する
        /// </summary>
        public Brush CheckedMouseOverStateBackground
        {
            // As with the images, nothing here decides between this brush and
            // MouseOverStateBackground when a checked box is under the pointer.
            get { return (Brush)GetValue(CheckedMouseOverStateBackgroundProperty); }
            set { SetValue(CheckedMouseOverStateBackgroundProperty, value); }
        }

        /// <summary>
        /// CheckedMouseOverStateBackgroundプロパティ変更されたときに呼ばれる
        /// </summary>
        private static void OnCheckedMouseOverStateBackgroundChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// 不確定時ボタンの背景色を取得、設定する
        /// </summary>
        public Brush IndeterminateStateBackground
        {
            // Covers IsChecked null, the state reached by clicking only when IsThreeState is true.
            get { return (Brush)GetValue(IndeterminateStateBackgroundProperty); }
            set { SetValue(IndeterminateStateBackgroundProperty, value); }
        }

        /// <summary>
        /// IndeterminateStateBackgroundプロパティ変更されたときに呼ばれる
        /// </summary>
        private static void OnIndeterminateStateBackgroundChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
        }

        
        /// <summary>
        /// ボタンの角丸指定
        /// </summary>        
        public CornerRadius CornerRadius
        {
            // The default new CornerRadius() sets all four radii to 0, giving square corners
            // wherever it is applied.
            get { return (CornerRadius)GetValue(CornerRadiusProperty); }
            set { SetValue(CornerRadiusProperty, value); }
        }

        /// <summary>
        /// The body is empty, so a new radius only takes effect where the property is read.
        /// </summary>
        private static void OnCornerRadiusChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// Defaults to true per its metadata; the inherited toggle on click runs whatever its
        /// value.
        /// </summary>
        public bool CanPressedInteraction
        {
            get { return (bool)GetValue(CanPressedInteractionProperty); }
            set { SetValue(CanPressedInteractionProperty, value); }
        }

        /// <summary>
        /// Runs only when the effective value actually changes; setting the same value again does
        /// not call it, and the body is empty.
        /// </summary>
        private static void OnCanPressedInteractionChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// Defaults to true; unboxing is always possible because the registered default supplies a
        /// bool.
        /// </summary>
        public bool IsDropShadowShowing
        {
            get { return (bool)GetValue(IsDropShadowShowingProperty); }
            set { SetValue(IsDropShadowShowingProperty, value); }
        }

        /// <summary>
        /// The body is empty, so the flag only matters where something reads IsDropShadowShowing.
        /// </summary>
        private static void OnIsDropShadowShowingChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
        }
        #endregion

        /// <summary>
        /// The body is empty and base is not called, so the base handling that starts a press on
        /// Space or clicks on Enter is skipped; mouse clicks still toggle through the inherited
        /// handling.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
        }
    }
}
