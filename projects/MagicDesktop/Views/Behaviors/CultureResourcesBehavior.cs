/*
 * Picks a UI culture from the configuration entity's Language setting and passes it to
 * CultureResources.ChangeCulture when the behavior is attached to a Window. It then replaces the
 * window's merged resource dictionaries with the single dictionary found at the relative URI in
 * Load.
 */
namespace Desktop.Views.Behaviors
{
    using System.Globalization;
    using System.Windows;
    using System.Windows.Interactivity;

    using Common.Library;
    using Common.Library.External;
    using _selmeTro.Common.Wpf.Manager;
    using _Application.Resource;

    /// <summary>
    /// カルチャリソース制御クラス
    /// </summary>
    public class CultureResourcesBehavior : Behavior<Window>
    {
        /// <summary>
        /// DefaultCultureInfoプロパティ
        /// </summary>
        public static readonly DependencyProperty DefaultCultureInfoProperty = DependencyProperty.Register(
            "DefaultCultureInfo",
            typeof(CultureInfo),
            typeof(CultureResourcesBehavior),
            new UIPropertyMetadata(CultureInfo.CurrentCulture));

        /// <summary>
        /// loadプロパティ
        /// </summary>
        public static readonly DependencyProperty LoadProperty = DependencyProperty.Register(
           "Load",
           typeof(string),
           typeof(CultureResourcesBehavior),
           new UIPropertyMetadata(null));

        /// <summary>
        /// Initializes a new instance of the CultureResourcesBehavior class
        /// </summary>
        public CultureResourcesBehavior()
        {
        }

        #region プロパティ

        /// <summary>
        /// プロパティ
        /// </summary>
        public CultureInfo DefaultCultureInfo
        {
            get { return (CultureInfo)this.GetValue(DefaultCultureInfoProperty); }
            set { this.SetValue(DefaultCultureInfoProperty, value); }
        }

        /// <summary>
        /// プロパティ
        /// </summary>
        public string Load
        {
            get { return (string)this.GetValue(LoadProperty); }
            set { this.SetValue(LoadProperty, value); }
        }
        #endregion

        /// <summary>
        /// 親Windowに紐づいた時に実行される処理
        /// </summary>
        protected override void OnAttached()
        {
            base.OnAttached();
            // The configuration is read only here, at attach time, so a later change to Language
            // does not affect a window that is already attached.
            var config = (EntityConfig)GlobalVariableManager.Instance.GetValue(GlobalVariableKeyEnum.CONFIG_ENTITY);
            // This initial value is overwritten through the out parameter when the product type
            // lookup runs.
            ExternalAppHelper.MagicDesktopType MagicDesktopProductType = ExternalAppHelper.MagicDesktopType.MagicDesktop;
            // An empty string or "auto" selects the language automatically. If the product lookup
            // succeeds and reports MagicDesktop, "ja-JP" is forced; otherwise the current culture
            // is kept. Any other value, for example "en-US", goes straight to the CultureInfo
            // constructor below.
            if (config.Language == string.Empty || config.Language == "auto")
            {
                // Language未定義の場合は日本語版の場合日本語化、以外の言語はOS動作言語(国際版)とする
                if (ExternalAppHelper.GetMagicDesktopProductType(out MagicDesktopProductType)
                    && MagicDesktopProductType == ExternalAppHelper.MagicDesktopType.MagicDesktop)
                {
                    CultureResources.ChangeCulture(new CultureInfo("ja-JP"));
                }
                else
                {
                    CultureResources.ChangeCulture(CultureInfo.CurrentCulture);
                }
            }
            else
            {
                CultureResources.ChangeCulture(new CultureInfo(config.Language));
            }

            var newDictionary = new ResourceDictionary
            {
                Source = new System.Uri(this.Load, System.UriKind.Relative),
            };
            // Clearing first removes any merged dictionaries declared on the window, so it ends
            // with exactly one, built from Load. A null Load makes the Uri constructor throw
            // ArgumentNullException.
            this.AssociatedObject.Resources.MergedDictionaries.Clear();
            this.AssociatedObject.Resources.MergedDictionaries.Add(newDictionary);
        }

        /// <summary>
        /// 親Windowから切り離されたときに実行される処理
        /// </summary>
        protected override void OnDetaching()
        {
            // The culture and merged dictionary set in OnAttached stay in place after detaching.
            base.OnDetaching();
        }
    }
}
