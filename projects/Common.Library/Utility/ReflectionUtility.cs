/*
 * Looks up a static property of the given type by name, public or non-public, reads it with no
 * instance and casts the value to T.
 */
namespace _selmeTro.Common.Wpf.Utility
{
    using System;
    using System.Reflection;

    /// <summary>
    /// リフレクションのユーティリティ
    /// </summary>
    public static class ReflectionUtility
    {
        /// <summary>
        /// 型の static プロパティの値を名前で取得する（リソース文字列など）
        /// </summary>
        public static T GetProperty<T>(Type type, string propertyName)
        {
            PropertyInfo property = type.GetProperty(propertyName, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
            return (T)property.GetValue(null, null);
        }
    }
}
