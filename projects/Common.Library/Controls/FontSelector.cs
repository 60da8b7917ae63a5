/*
 * Fills a combo box with one TextBlock for each usable font in the shared font list, and draws
 * each item in that font's own family and size.
 */
using System.Collections.Generic;
using System.Windows.Controls;
using _selmeTro.Common.Wpf.Manager;
using Common.Library.Entity;

namespace Common.Library.Controls
{
    /// <summary>
    /// フォント選択用コンボボックスコントロール
    ///
    /// 参考：
    /// http://ja.wpf.wikia.com/wiki/T:System.Windows.Media.FontFamily
    /// </summary>
    public class FontSelector : ComboBox
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public FontSelector()
        {
            List<FontEntity> list = GlobalVariableManager.Instance.GetValue<List<FontEntity>>(GlobalVariableKeyEnum.FONT_LIST);
            List<TextBlock> fonts = new List<TextBlock>();
            
            foreach (FontEntity font in list)
            {
                // Entries with an empty name or no family are skipped, so there can be fewer items
                // than fonts in the list.
                if (!string.IsNullOrEmpty(font.Name) && font.Family != null)
                {
                    TextBlock fontElem = new TextBlock();
                    fontElem.Text = font.Name;
                    fontElem.Tag = font.Family;
                    fontElem.FontSize = font.Size;
                    fontElem.FontFamily = font.Family;
                    fonts.Add(fontElem);
                }
            }

            // ItemsSource is set only once, in the constructor, so fonts added to the shared list
            // later do not appear in an existing control.
            ItemsSource = fonts;
        }
    }
}
