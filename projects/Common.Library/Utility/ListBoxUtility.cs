/*
 * Runs an action once a ListBox's item containers have been generated. If they already are, the
 * action runs at once. Otherwise a StatusChanged handler runs it and removes itself when the
 * status reaches ContainersGenerated.
 */
using System;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Controls.Primitives;

namespace selmeTro.Common.Wpf.Utility
{
    /// <summary>
    /// リストボックスに関するユーティリティ
    /// </summary>
    public class ListBoxUtility
    {
        /// <summary>
        /// リストアイテムが全て生成された状態になったときの操作を記述出来ます。
        /// </summary>
        /// <param name="listbox">ListBox</param>
        /// <param name="action">リストアイテムが全て生成された状態になったときの操作</param>
        public static void DelayContainersGenerated(ListBox listbox, System.Action action)
        {
            if (listbox.ItemContainerGenerator.Status == GeneratorStatus.ContainersGenerated)
            {
                action.Invoke();
                return;
            }


            // Declared before it is assigned so the lambda can refer to itself and unsubscribe.
            // Any status other than ContainersGenerated leaves the handler attached and the action
            // not yet run.
            EventHandler handler = null;
            handler = new EventHandler((sender, ea) =>
            {
                if (listbox.ItemContainerGenerator.Status == GeneratorStatus.ContainersGenerated)
                {
                    listbox.ItemContainerGenerator.StatusChanged -= handler;
                    action();
                }

            });

            listbox.ItemContainerGenerator.StatusChanged += handler;
        }
    }
}
