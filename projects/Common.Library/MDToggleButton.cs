/*
 * Defines a WPF toggle button with dependency properties for images and backgrounds in the normal,
 * selected, pressed and selected-pressed states, plus a corner radius, a drop-shadow flag and a
 * processing flag. Its default style key points at its own type, so a style keyed to
 * MDToggleButton supplies the look. Every property change callback is empty, so the properties
 * only hold values for a style or template to read. A click disables the button and sets
 * IsProcessing while the base click handling runs. Key-down input is not passed to the base class.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace Common.Library
{
    using _selmeTro.Common.Wpf.Utility;

    /// <summary>
    /// Material Designに準拠したトグルボタンです。
    /// </summary>
    public class MDToggleButton : System.Windows.Controls.Primitives.ToggleButton
    {
        #region 依存関係プロパティの定義

        #region 画像

        /// <summary>
        /// Like the other image and brush properties below, this registers with a null default and
        /// a change callback that does nothing, so setting it only stores the value.
        /// </summary>
        public static readonly DependencyProperty NormalStateImageProperty = DependencyProperty.Register(
            "NormalStateImage",
            typeof(ImageSource),
            typeof(MDToggleButton),
            new PropertyMetadata(null, OnNormalStateImageChanged));

        /// <summary>
        /// 非選択状態の画像を取得・設定します。
        /// </summary>
        public ImageSource NormalStateImage
        {
            get { return (ImageSource)GetValue(NormalStateImageProperty); }
            set { SetValue(NormalStateImageProperty, value); }
        }

        #endregion 画像

        #region 背景色

        public static readonly DependencyProperty NormalStateBackgroundProperty = DependencyProperty.Register(
            "NormalStateBackground",
            typeof(Brush),
            typeof(MDToggleButton),
            new PropertyMetadata(null, OnNormalStateBackgroundChanged));

        /// <summary>
        /// 非選択状態の背景色を取得・設定します。
        /// </summary>
        public Brush NormalStateBackground
        {
            get { return (Brush)GetValue(NormalStateBackgroundProperty); }
            set { SetValue(NormalStateBackgroundProperty, value); }
        }

        #endregion 背景色

        #region 画像

        /// <summary>
        /// Registered the same way as NormalStateImage, with a null default and an empty change
        /// callback. No code in this class reads it.
        /// </summary>
        public static readonly DependencyProperty SelectedNormalStateImageProperty = DependencyProperty.Register(
            "SelectedNormalStateImage",
            typeof(ImageSource),
            typeof(MDToggleButton),
            new PropertyMetadata(null, OnSelectedNormalStateImageChanged));

        /// <summary>
        /// 選択状態の画像を取得・設定します。
        /// </summary>
        public ImageSource SelectedNormalStateImage
        {
            get { return (ImageSource)GetValue(SelectedNormalStateImageProperty); }
            set { SetValue(SelectedNormalStateImageProperty, value); }
        }

        #endregion 画像

        #region 背景色

        public static readonly DependencyProperty SelectedNormalStateBackgroundProperty = DependencyProperty.Register(
            "SelectedNormalStateBackground",
            typeof(Brush),
            typeof(MDToggleButton),
            new PropertyMetadata(null, OnSelectedNormalStateBackgroundChanged));

        /// <summary>
        /// 選択状態の背景色を取得・設定します。
        /// </summary>
        public Brush SelectedNormalStateBackground
        {
            get { return (Brush)GetValue(SelectedNormalStateBackgroundProperty); }
            set { SetValue(SelectedNormalStateBackgroundProperty, value); }
        }

        #endregion 背景色

        #region 画像

        public static readonly DependencyProperty PressedStateImageProperty = DependencyProperty.Register(
            "PressedStateImage",
            typeof(ImageSource),
            typeof(MDToggleButton),
            new PropertyMetadata(null, OnPressedStateImageChanged));

        /// <summary>
        /// 非選択押下状態の画像を取得・設定します。
        /// </summary>
        public ImageSource PressedStateImage
        {
            get { return (ImageSource)GetValue(PressedStateImageProperty); }
            set { SetValue(PressedStateImageProperty, value); }
        }

        #endregion 画像

        #region 背景色

        public static readonly DependencyProperty PressedStateBackgroundProperty = DependencyProperty.Register(
            "PressedStateBackground",
            typeof(Brush),
            typeof(MDToggleButton),
            new PropertyMetadata(null, OnPressedStateBackgroundChanged));

        /// <summary>
        /// 非選択押下状態の背景色を取得・設定します。
        /// </summary>
        public Brush PressedStateBackground
        {
            get { return (Brush)GetValue(PressedStateBackgroundProperty); }
            set { SetValue(PressedStateBackgroundProperty, value); }
        }

        #endregion 背景色

        #region 画像

        public static readonly DependencyProperty SelectedPressedStateImageProperty = DependencyProperty.Register(
            "SelectedPressedStateImage",
            typeof(ImageSource),
            typeof(MDToggleButton),
            new PropertyMetadata(null, OnSelectedPressedStateImageChanged));

        /// <summary>
        /// 選択押下状態の画像を取得・設定します。
        /// </summary>
        public ImageSource SelectedPressedStateImage
        {
            get { return (ImageSource)GetValue(SelectedPressedStateImageProperty); }
            set { SetValue(SelectedPressedStateImageProperty, value); }
        }

        #endregion 画像

        #region 背景色

        public static readonly DependencyProperty SelectedPressedStateBackgroundProperty = DependencyProperty.Register(
            "SelectedPressedStateBackground",
            typeof(Brush),
            typeof(MDToggleButton),
            new PropertyMetadata(null, OnSelectedPressedStateBackgroundChanged));

        /// <summary>
        /// 選択押下状態の背景色を取得・設定します。
        /// </summary>
        public Brush SelectedPressedStateBackground
        {
            get { return (Brush)GetValue(SelectedPressedStateBackgroundProperty); }
            set { SetValue(SelectedPressedStateBackgroundProperty, value); }
        }

        #endregion 背景色

        #region CornerRadius

        /// <summary>
        /// The default new CornerRadius() has a radius of 0 on every corner.
        /// </summary>
        public static readonly DependencyProperty CornerRadiusProperty = DependencyProperty.Register(
            "CornerRadius",
            typeof(CornerRadius),
            typeof(MDToggleButton),
            new PropertyMetadata(new CornerRadius(), OnCornerRadiusChanged));

        /// <summary>
        /// コントロールの角丸度を取得・設定します。
        /// </summary>
        public CornerRadius CornerRadius
        {
            get { return (CornerRadius)GetValue(CornerRadiusProperty); }
            set { SetValue(CornerRadiusProperty, value); }
        }

        #endregion CornerRadius

        #region IsDropShadowShowing

        /// <summary>
        /// Defaults to true, so the flag is on until a caller or style turns it off. It is the only
        /// flag here that starts as true.
        /// </summary>
        public static readonly DependencyProperty IsDropShadowShowingProperty = DependencyProperty.Register(
            "IsDropShadowShowing",
            typeof(bool),
            typeof(MDToggleButton),
            new PropertyMetadata(true, OnIsDropShadowShowingChanged));

        /// <summary>
        /// コントロールの影非表示を設定・取得します。
        /// </summary>
        public bool IsDropShadowShowing
        {
            get { return (bool)GetValue(IsDropShadowShowingProperty); }
            set { SetValue(IsDropShadowShowingProperty, value); }
        }

        #endregion IsDropShadowShowing

        #region IsProcessing

        /// <summary>
        /// Defaults to false. OnClick sets it to true only for the length of one click and clears
        /// it again in a finally block.
        /// </summary>
        public static readonly DependencyProperty IsProcessingProperty = DependencyProperty.Register(
            "IsProcessing",
            typeof(bool),
            typeof(MDToggleButton),
            new PropertyMetadata(false, OnIProcessingChanged));

        /// <summary>
        /// コントロールの処理中状態を設定・取得します。
        /// </summary>
        public bool IsProcessing
        {
            get { return (bool)GetValue(IsProcessingProperty); }
            set { SetValue(IsProcessingProperty, value); }
        }

        #endregion IsProcessing

        #endregion 依存関係プロパティの定義

        #region コンストラクタ/デストラクタ

        /// <summary>
        /// <see cref="MDToggleButton"/> クラスの新しいインスタンスを初期化します。
        /// </summary>
        public MDToggleButton()
        {
        }

        /// <summary>
        /// Runs once for the type, before the first instance is created.
        /// </summary>
        static MDToggleButton()
        {
            // Without this override WPF would look up the ToggleButton default style, and none of
            // the properties above would be read by a template.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(MDToggleButton), new FrameworkPropertyMetadata(typeof(MDToggleButton)));
        }

        #endregion コンストラクタ/デストラクタ

        #region プロパティ

        #endregion プロパティ

        #region 依存関係プロパティ変更時処理

        /// <summary>
        /// All change callbacks in this class have empty bodies. Because they are static, logic
        /// added to one must use obj to reach the changed instance.
        /// </summary>
        private static void OnNormalStateImageChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
        }

        private static void OnNormalStateBackgroundChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
        }

        private static void OnSelectedNormalStateImageChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
        }

        private static void OnSelectedNormalStateBackgroundChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
        }

        private static void OnPressedStateImageChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
        }

        private static void OnPressedStateBackgroundChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
        }

        private static void OnSelectedPressedStateImageChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
        }

        private static void OnSelectedPressedStateBackgroundChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
        }

        private static void OnCornerRadiusChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
        }

        private static void OnIsDropShadowShowingChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// base.OnKeyDown is not called, so the key-down handling of ToggleButton and ButtonBase is
        /// skipped. Mouse clicks still reach OnClick.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            // Disable key down event
        }

        private static void OnIProcessingChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
        }

        protected override void OnClick()
        {
            // A click on a disabled button returns without toggling. IsEnabled is false while the
            // body below runs, so a nested click during that time also returns here.
            if (!IsEnabled)
            {
                return;
            }

            try
            {
                // Disabling first keeps another click from starting while the base handlers run.
                // IsProcessing marks the same period for anything bound to it.
                IsEnabled = false;
                IsProcessing = true;

                // Called after both flags change and before the click is raised, so whatever it
                // does sees the disabled, processing state.
                DisplayUtility.UpdateView();

                // ToggleButton.OnClick flips IsChecked and then raises Click and runs any Command,
                // all synchronously while the button is disabled.
                base.OnClick();
            }
            finally
            {
                // The finally block restores both flags even when a click handler throws.
                // IsEnabled is set to true unconditionally, which matches its value on entry
                // because of the guard, but overwrites any change a handler made to it.
                IsProcessing = false;
                IsEnabled = true;
            }
        }

        #endregion 依存関係プロパティ変更時処理
    }
}
