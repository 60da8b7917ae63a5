/*
 * Adds two attached boolean properties to TextBox that limit which keys the box accepts. When
 * either property becomes true, its change callback hooks a KeyDown handler onto the box. That
 * handler marks disallowed keys as handled, so they produce no input. IsNumeric allows digits,
 * minus and editing keys, while IsAlphabetOnly allows A to Z, space and editing keys. Setting a
 * property back to false hooks nothing, and nothing in the callback removes a handler already
 * attached.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Desktop.ViewModels.Dialog
{
    public class TextBoxBehaviors
    {
        /// <summary>
        /// 数値のみの入力制御プロパティ
        /// </summary>
        public static readonly DependencyProperty IsNumericProperty =
            DependencyProperty.RegisterAttached("IsNumeric", typeof(bool), typeof(TextBoxBehaviors),
                new UIPropertyMetadata(false, TextBoxChanged));

        /// <summary>
        /// 数値のみの入力制御のゲッダー
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        [System.Windows.AttachedPropertyBrowsableForType(typeof(System.Windows.Controls.TextBox))]
        public static bool GetIsNumeric(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsNumericProperty);
        }

        /// <summary>
        /// 数値のみの入力制御のセッター
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="value"></param>
        [System.Windows.AttachedPropertyBrowsableForType(typeof(System.Windows.Controls.TextBox))]
        public static void SetIsNumeric(DependencyObject obj, bool value)
        {
            obj.SetValue(IsNumericProperty, value);
        }

        /// <summary>
        /// アルファベットのみの入力制御プロパティ
        /// </summary>
        public static readonly DependencyProperty IsAlphabetOnlyProperty =
            DependencyProperty.RegisterAttached("IsAlphabetOnly", typeof(bool), typeof(TextBoxBehaviors),
                new UIPropertyMetadata(false, TextBoxChanged));

        /// <summary>
        /// アルファベットのみの入力制御のゲッター
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        [System.Windows.AttachedPropertyBrowsableForType(typeof(System.Windows.Controls.TextBox))]
        public static bool GetIsAlphabetOnly(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsAlphabetOnlyProperty);
        }

        /// <summary>
        /// アルファベットのみの入力制御のセッター
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="value"></param>
        [System.Windows.AttachedPropertyBrowsableForType(typeof(System.Windows.Controls.TextBox))]
        public static void SetIsAlphabetOnly(DependencyObject obj, bool value)
        {
            obj.SetValue(IsAlphabetOnlyProperty, value);
        }

        /// <summary>
        /// TextBoxBehaviorsプロパティで値が変更があったときにイベントを追加する
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private static void TextBoxChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            //senderをチェック
            TextBox txtBox = sender as TextBox;
            // Attaching either property to a non-TextBox element is ignored.
            if (txtBox == null) return;
            // NewValue is the value just set. Only true adds a handler; false falls through every
            // case and does nothing.
            bool isChecked = (bool)e.NewValue;
            // The switch uses the registered names, so renaming a property in RegisterAttached
            // without updating these strings silently disables it.
            switch (e.Property.Name)
            {
                //数値チェック
                case "IsNumeric":
                    if (isChecked)
                    {
                        // Each time the property changes to true, another handler instance is
                        // added.
                        txtBox.KeyDown += new KeyEventHandler(OnKeyDown_IsNumeric);
                    }
                    break;

                //アルファベットチェック
                case "IsAlphabetOnly":
                    if (isChecked)
                    {
                        // This adds the letter filter in the same way as the numeric one.
                        txtBox.KeyDown += new KeyEventHandler(OnKeyDown_IsAlphabetOnly);
                    }
                    break;
            }
        }

        /// <summary>
        /// 数値以外の入力させないようにするメソッド
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private static void OnKeyDown_IsNumeric(object sender, KeyEventArgs e)
        {
            //senderをチェック
            TextBox textBox = sender as TextBox;
            // This handler is attached only to TextBoxes, so the check exists for a sender that is
            // not a TextBox.
            if (textBox == null) return;

            //押されたキーが0~9の場合(テンキー予備)は許可、それ以外は不可として制御
            if ((Key.D0 <= e.Key && e.Key <= Key.D9)
                || (Key.NumPad0 <= e.Key && e.Key <= Key.NumPad9)
                || Key.Delete == e.Key || Key.Back == e.Key || Key.Tab == e.Key
                || Key.Subtract == e.Key || Key.OemMinus == e.Key)
            {
                e.Handled = false;
            }
            else
            {
                // Setting Handled to true stops the key from producing text; a letter such as
                // Key.A is refused here.
                e.Handled = true;
            }
        }

        /// <summary>
        /// アルファベット以外の入力させないようにするメソッド
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private static void OnKeyDown_IsAlphabetOnly(object sender, KeyEventArgs e)
        {
            //senderをチェック
            TextBox textBox = sender as TextBox;
            if (textBox == null) return;

            //押されたキーがA~Zの場合は許可、それ以外は不可として制御
            if ((Key.A <= e.Key && e.Key <= Key.Z)
                || Key.Delete == e.Key || Key.Back == e.Key || Key.Tab == e.Key || e.Key == Key.Space)
            {
                e.Handled = false;
            }
            else
            {
                // Digits and punctuation keys are refused here.
                e.Handled = true;
            }
        }
    }
}
