/*
 * Gives view models an initialize and cleanup lifecycle. Public Initialize and Uninitialize
 * forward to overridable hooks. CleanupConstruction subscribes a handler to a watched collection
 * through an EventSweep, so items added to the collection are initialized and items removed from
 * it are cleaned up.
 */
using System;
using System.Collections.Specialized;
using System.Diagnostics.CodeAnalysis;
using _pelreFen.Common.Library.Mvvm;
using _selmeTro.Common.Wpf.Utility;
using log4net;
using System.Reflection;

namespace Common.Library.Mvvm
{
    /// <summary>
    /// Viewモデルのベースクラス
    /// </summary>
    public abstract class ViewModelBase : Livet.ViewModel, ICleanup
    {
        /// <summary>
        /// <see cref="ViewModelBase"/> のデフォルト コンストラクター
        /// </summary>
        protected ViewModelBase()
        {
        }

        /// <summary>
        /// 初期化
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1030:UseEventsWhereAppropriate", Justification = "シーケンス的にイベント処理が不適切なため、メソッドとして実装")]
        public void Initialize()
        {
            // OnInitialize is public virtual, so derived classes override it and this method is a
            // fixed entry point to it.
            OnInitialize();
        }

        /// <summary>
        /// クリーンアップ処理
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1030:UseEventsWhereAppropriate", Justification = "シーケンス的にイベント処理が不適切なため、メソッドとして実装")]
        public void Uninitialize()
        {
            // OnUninitialize is protected, so outside callers, such as a collection handler acting
            // on its items, reach it only through this method.
            OnUninitialize();
        }

        /// <summary>
        /// 初期化
        /// </summary>
        public virtual void OnInitialize() { }

        /// <summary>
        /// クリーンアップ処理
        /// </summary>
        protected virtual void OnUninitialize() { }

        /// <summary>
        /// 構築メソッドです。
        /// </summary>
        /// <param name="listTarget">監視対象リスト</param>
        /// <param name="sweep">EventSweepインスタンス（VMの保持する）</param>
        protected void CleanupConstruction(INotifyCollectionChanged listTarget, EventSweep sweep)
        {
            // The event is named by a string, so the name must match the event exposed by
            // listTarget.
            sweep.EntryEventListener(listTarget, "CollectionChanged", new NotifyCollectionChangedEventHandler(CollectionChanged));
        }

        /// <summary>
        /// リスト要素の変更通知
        /// </summary>
        /// <param name="sender">譲渡し元</param>
        /// <param name="e">イベント引数</param>
        private void CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // 置換時は新しい要素を初期化し、置き換えられた要素をクリーンアップする
            if (NotifyCollectionChangedAction.Add == e.Action || NotifyCollectionChangedAction.Replace == e.Action)
            {
                System.Collections.IList newValues = e.NewItems;
                // The foreach casts each element to ICleanup, so an element of another type throws
                // InvalidCastException, while a null element passes the cast and is skipped below.
                foreach (ICleanup item in newValues)
                {
                    if (null != item)
                    {
                        item.Initialize();
                    }
                }
            }
            // Not an else: a Replace runs both branches, so replacing A with B initializes B
            // first, then uninitializes A. Move and Reset match neither branch.
            if (NotifyCollectionChangedAction.Remove == e.Action || NotifyCollectionChangedAction.Replace == e.Action)
            {
                System.Collections.IList oldValues = e.OldItems;
                foreach (ICleanup item in oldValues)
                {
                    if (null != item)
                    {
                        item.Uninitialize();
                    }
                }
            }
        }

        /// <summary>
        /// GetCurrentMethod here runs in ViewModelBase's static initializer, so the logger is named
        /// after ViewModelBase, not after a derived view model.
        /// </summary>
        private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
    }
}
