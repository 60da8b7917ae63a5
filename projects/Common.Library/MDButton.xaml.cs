/*
 * Defines a Button subclass that exposes dependency properties for per-state images and background
 * brushes, a corner radius, and flags for press interaction, drop shadow and processing. Every
 * change callback has an empty body, so a new value only takes effect where the property is read.
 * The static constructor points the default style key at this type. On click the button disables
 * itself, sets IsProcessing, forces a view refresh and runs the normal Click and Command handling,
 * then restores both flags in a finally block. Key-down input is not passed on to the base
 * handling.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using _selmeTro.Common.Wpf.Utility;

namespace Common.Library
{
    /// <summary>
    /// 生成ボタンを表現するクラス
    /// </summary>
    public class MDButton : Button
    {
        #region Dependency Properties

        /// <summary>
        /// 使用不可状態での画像プロパティ
        /// </summary>
        public static readonly DependencyProperty DisableStateImageProperty =
            DependencyProperty.Register("DisableStateImage"
                                        , typeof(ImageSource)
                                        , typeof(MDButton)
                                        , new PropertyMetadata(null, OnDisableStateImageChanged));

        /// <summary>
        /// 通常時の画像
        /// </summary> 
        public static readonly DependencyProperty NormalStateImageProperty =
            DependencyProperty.Register("NormalStateImage"
                                        , typeof(ImageSource)
                                        , typeof(MDButton)
                                        , new PropertyMetadata(null, OnNormalStateImageChanged));

        /// <summary>
        /// 押下時の画像
        /// </summary>        
        public static readonly DependencyProperty PressedStateImageProperty =
            DependencyProperty.Register("PressedStateImage"
                                        , typeof(ImageSource)
                                        , typeof(MDButton)
                                        , new PropertyMetadata(null, OnPressedStateImageChanged));

        /// <summary>
        /// マウスオーバ時の画像
        /// </summary>        
        public static readonly DependencyProperty MouseOverStateImageProperty =
            DependencyProperty.Register("MouseOverStateImage"
                                        , typeof(ImageSource)
                                        , typeof(MDButton)
                                        , new PropertyMetadata(null, OnMouseOverStateImageChanged));

        /// <summary>
        /// 通常時のボタン背景
        /// </summary> 
        public static readonly DependencyProperty NormalStateBackgroundProperty =
            DependencyProperty.Register("NormalStateBackground"
                                        , typeof(Brush)
                                        , typeof(MDButton)
                                        , new PropertyMetadata(null, OnNormalStateBackgroundChanged));

        /// <summary>
        /// 押下時のボタン背景
        /// </summary>        
        public static readonly DependencyProperty PressedStateBackgroundProperty =
            DependencyProperty.Register("PressedStateBackground"
                                        , typeof(Brush)
                                        , typeof(MDButton)
                                        , new PropertyMetadata(null, OnPressedStateBackgroundChanged));

        /// <summary>
        /// 使用不可状態のボタン背景
        /// </summary>        
        public static readonly DependencyProperty DisableStateBackgroundProperty =
            DependencyProperty.Register("DisableStateBackground"
                                        , typeof(Brush)
                                        , typeof(MDButton)
                                        , new PropertyMetadata(null, OnDisableStateBackgroundChanged));

        /// <summary>
        /// マウスオーバ時のボタン背景
        /// </summary>        
        public static readonly DependencyProperty MouseOverStateBackgroundProperty =
            DependencyProperty.Register("MouseOverStateBackground"
                                        , typeof(Brush)
                                        , typeof(MDButton)
                                        , new PropertyMetadata(null, OnMouseOverStateBackgroundChanged));

        /// <summary>
        /// ボタンの角丸指定プロパティ
        /// </summary>
        public static readonly DependencyProperty CornerRadiusProperty =
            DependencyProperty.Register("CornerRadius"
                                        , typeof(CornerRadius)
                                        , typeof(MDButton)
                                        , new PropertyMetadata(new CornerRadius(), OnCornerRadiusChanged));

        /// <summary>
        /// 押下状態切り替え可能かどうかのプロパティ
        /// </summary>
        public static readonly DependencyProperty CanPressedInteractionProperty =
            DependencyProperty.Register("CanPressedInteraction"
                                        , typeof(bool)
                                        , typeof(MDButton)
                                        , new PropertyMetadata(true, OnCanPressedInteractionChanged));

        /// <summary>
        /// 影が表示されているかどうかのプロパティ
        /// </summary>
        public static readonly DependencyProperty IsDropShadowShowingProperty =
            DependencyProperty.Register("IsDropShadowShowing"
                                        , typeof(bool)
                                        , typeof(MDButton)
                                        , new PropertyMetadata(true, OnIsDropShadowShowingChanged));

        /// <summary>
        /// 非同期処理実行中であるかを示す
        /// </summary>
        public static readonly DependencyProperty IsProcessingProperty = DependencyProperty.Register("IsProcessing", typeof(bool), typeof(MDButton), new PropertyMetadata(false, OnIProcessingChanged));

        #endregion //Dependency Properties

        /// <summary>
        /// 静的コンストラクタ
        /// </summary>
        static MDButton()
        {
            // Makes WPF look up a default style keyed by MDButton instead of using the Button
            // style; if no style with that key is found, the control gets no template.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(MDButton), new FrameworkPropertyMetadata(typeof(MDButton)));
        }

        /// <summary>
        /// Only defers to the base, which applies the template; no named template parts are looked
        /// up here.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
        }

        #region Property Map#Region

        /// <summary>
        /// 使用不可状態ボタンに表示する画像を取得、設定する
        /// </summary>
        public ImageSource DisableStateImage
        {
            // Each getter unboxes whatever the property store holds. XAML, styles and bindings
            // call SetValue directly and skip these setters, so any per-change logic belongs in
            // the change callback.
            get { return (ImageSource)GetValue(DisableStateImageProperty); }
            set { SetValue(DisableStateImageProperty, value); }
        }

        /// <summary>
        /// DisableStateImageプロパティ変更されたときに呼ばれる
        /// </summary>
        private static void OnDisableStateImageChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// 通常時ボタンに表示する画像を取得、設定する
        /// </summary>
        public ImageSource NormalStateImage
        {
            // Defaults to null until XAML, a style or code assigns an image.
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
            // Mouse-over is tracked by the inherited IsMouseOver; nothing in this class switches
            // images when it changes.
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
        /// 通常時ボタンの背景色を取得、設定する
        /// </summary>
        public Brush NormalStateBackground
        {
            // Background brushes, like the images, default to null and are stored apart from the
            // inherited Background property.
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
            // Setting this brush does not change the other state brushes; each state has its own
            // independent value.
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
        /// 使用不可状態ボタンの背景色を取得、設定する
        /// </summary>
        public Brush DisableStateBackground
        {
            // The disabled state follows IsEnabled, which OnClick sets to false for the whole
            // length of every click.
            get { return (Brush)GetValue(DisableStateBackgroundProperty); }
            set { SetValue(DisableStateBackgroundProperty, value); }
        }

        /// <summary>
        /// DisableStateBackgroundプロパティ変更されたときに呼ばれる
        /// </summary>
        private static void OnDisableStateBackgroundChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// ポインタオーバー時ボタンの背景色を取得、設定する
        /// </summary>
        public Brush MouseOverStateBackground
        {
            // Like the other state brushes, this one has no fallback: leaving it null does not
            // copy NormalStateBackground.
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
        /// ボタンの角丸指定
        /// </summary>        
        public CornerRadius CornerRadius
        {
            // CornerRadius is a struct; its default, new CornerRadius(), sets all four radii to 0,
            // which gives square corners wherever it is applied.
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
        /// Defaults to true per its metadata; OnClick never consults it, so clicks behave the same
        /// whatever its value.
        /// </summary>
        public bool CanPressedInteraction
        {
            // Unboxes the stored bool; the registered default guarantees a value is always present
            // to cast.
            get { return (bool)GetValue(CanPressedInteractionProperty); }
            set { SetValue(CanPressedInteractionProperty, value); }
        }

        private static void OnCanPressedInteractionChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// Defaults to true, so the shadow flag stays on unless a style or caller clears it.
        /// </summary>
        public bool IsDropShadowShowing
        {
            get { return (bool)GetValue(IsDropShadowShowingProperty); }
            set { SetValue(IsDropShadowShowingProperty, value); }
        }

        /// <summary>
        /// 非同期処理実行中であるかを示す
        /// </summary>
        public bool IsProcessing
        {
            // True only while the synchronous base.OnClick runs; a handler that starts work
            // finishing later sees this flag return to false before that work ends.
            get { return (bool)GetValue(IsProcessingProperty); }
            set { SetValue(IsProcessingProperty, value); }
        }

        private static void OnIsDropShadowShowingChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// Called for both the change to true and the reset to false in OnClick, because each is a
        /// real value change; the body does nothing.
        /// </summary>
        private static void OnIProcessingChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
        }
        #endregion

        /// <summary>
        /// The body is empty and base is not called, so ButtonBase's handling that starts a press
        /// on Space or clicks on Enter is skipped; instance KeyDown handlers still receive the
        /// event.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
        }

        /// <summary>
        /// ボタン実行時の共通処理
        /// </summary>
        /// <param name="e"></param>
        protected override void OnClick()
        {
            // Guards against re-entry: IsEnabled is false while a click runs, so a nested click
            // raised during the refresh or inside a handler returns here and handlers do not run
            // twice.
            if (!IsEnabled)
            {
                return;
            }
            try
            {
                this.IsEnabled = false;
                IsProcessing = true;
                DisplayUtility.UpdateView(); //ボタン押下後速やかに灰色になるように即時更新                
                // Raises Click and executes any bound Command synchronously inside the try block,
                // so an exception from a handler still passes through the finally block before it
                // propagates.
                base.OnClick();
            }
            finally
            {
                // Both flags are reset without any check: IsEnabled ends true even if a handler
                // set it to false during the click, and IsProcessing returns to false.
                IsProcessing = false;
                this.IsEnabled = true;
            }
        }
    }
}
