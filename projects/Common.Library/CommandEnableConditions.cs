/*
 * Reads a display-updating flag from the shared GlobalVariableManager store and reports false when
 * that key has never been registered.
 */
using _selmeTro.Common.Wpf.Manager;

namespace Common.Library
{
    /// <summary>
    /// コマンド有効無効条件用クラス
    /// </summary>
    public class CommandEnableConditions
    {
        #region 見開き更新判定関連

        /// <summary>
        /// 表示更新中判定を行う
        /// </summary>
        public static bool IsDisplayUpdating()
        {
            bool result = false;
            if (GlobalVariableManager.Instance.ContainsKey(GlobalVariableKeyEnum.IS_DISPLAY_UPDATING))
            {
                // The stored object is unboxed directly to bool, so the key must hold a bool
                // value.
                result = (bool)GlobalVariableManager.Instance.GetValue(GlobalVariableKeyEnum.IS_DISPLAY_UPDATING);
            }
            return result;
        }
        #endregion
    }
}
