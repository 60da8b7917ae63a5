/*
 * Extends CollectionViewSource so that the view sorts itself again when an item changes a property
 * the sort depends on. Assigning Source makes OnSourceChanged unhook CollectionChanged and each
 * item's PropertyChanged from the old collection and hook them on the new one.
 * SourceCollectionChanged then keeps the item subscriptions in step as items are added, removed or
 * replaced. Every item's PropertyChanged goes to Resort, which refreshes the view only while
 * IsSortEnable is true and the changed name matches a sort description or its mapped resort
 * condition. Sort descriptions and their conditions are added together through
 * AddAutoSortDescriptions and cleared together through ClearAutoSortDescriptions.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows;
using System.Windows.Data;

namespace Common.Library.AutoResort
{
    /// <summary>
    /// ソートを自動で再実施する機能拡張したCollectionViewSource
    /// </summary>
    /// <remarks>
    /// 使いたい場合は、INPC.PropertyNameプロパティを持ったオブジェクトのコレクションを
    /// Sourceで使う前に、自動再実施がひつようなメンバーSortDescriptionで登録すればOK
    /// </remarks>
    public class AutoResortCollectionViewSource : CollectionViewSource
    {
        /// <summary>
        /// ソートを有効にしているかどうか
        /// </summary>
        private bool isSortEnable;

        /// <summary>
        /// ソートを有効にしているかどうかを取得、設定します。
        /// </summary>
        public bool IsSortEnable
        {
            get { return isSortEnable; }
            set
            {
                // Setting the same value again returns here, so it never triggers an extra
                // refresh.
                if (this.isSortEnable == value)
                {
                    return;
                }
                this.isSortEnable = value;

                // The field starts false, so nothing is re-sorted until this is first set to true.
                // Turning it on refreshes the view once so that changes made while it was off get
                // sorted. Turning it off only stops Resort from refreshing.
                if (value) { this.View.Refresh(); }
            }
        }

        /// <summary>
        /// 登録したソートディスクリプションを再登録できるようにクリアを行うメソッド
        /// </summary>
        public void ClearAutoSortDescriptions()
        {
            // Both collections are cleared together so the same descriptions can be added again; a
            // condition left behind would make Dictionary.Add throw ArgumentException when its
            // property name is registered a second time.
            this.SortDescriptions.Clear();
            this.resortConditions.Clear();
        }

        /// <summary>
        /// ソートディスクリプションを登録するメソッド
        /// </summary>
        /// <param name="autoSortDescription"></param>
        public void AddAutoSortDescriptions(SortDescriptionEntity autoSortDescription)
        {
            // The sort description is always added to the base collection, but a resort condition
            // is stored only when one is given.
            this.SortDescriptions.Add(autoSortDescription.Sortdescription);

            if (autoSortDescription.ResortCondition != null)
            {
                // The key is the sort property name and the value is the property whose change
                // triggers a refresh. Registering two conditions for the same sort property throws
                // ArgumentException.
                this.resortConditions.Add(autoSortDescription.Sortdescription.PropertyName, autoSortDescription.ResortCondition);
            }
        }

        /// <summary>
        /// ソースが変更した場合にイベントを登録する
        /// </summary>
        /// <param name="oldSource"></param>
        /// <param name="newSource"></param>
        protected override void OnSourceChanged(object oldSource, object newSource)
        {
            // The old collection and its items are unhooked before the new ones are hooked, so
            // items that have left the view no longer cause refreshes.
            if (oldSource != null)
            {
                RemoveSourceEvents(oldSource, SourceCollectionChanged);
                // The source is cast to IEnumerable, so a Source that cannot be enumerated fails
                // here with InvalidCastException.
                RemoveItemsEvents((IEnumerable)oldSource, Resort);
            }
            if (newSource != null)
            {
                this.AddSourceEvents(newSource, SourceCollectionChanged);
                this.AddItemsEvents((IEnumerable)newSource, Resort);
            }
            // The base class handles the view itself only after the subscriptions have been moved.
            base.OnSourceChanged(oldSource, newSource);
        }

        /// <summary>
        /// オブジェクトのイベントを登録する
        /// </summary>
        /// <param name="source"></param>
        /// <param name="eventHandler"></param>
        private void AddSourceEvents(object source, NotifyCollectionChangedEventHandler eventHandler)
        {
            // A source without INotifyCollectionChanged gets no CollectionChanged handler, so only
            // the items present at assignment are hooked.
            INotifyCollectionChanged incc = source as INotifyCollectionChanged;
            if (incc != null)
            {
                incc.CollectionChanged += eventHandler;
            }
        }

        /// <summary>
        /// オブジェクトのイベントを削除する
        /// </summary>
        /// <param name="source">対象オブジェクト</param>
        /// <param name="eventHandler">対象ハンドラ</param>
        private void RemoveSourceEvents(object source, NotifyCollectionChangedEventHandler eventHandler)
        {
            INotifyCollectionChanged incc = source as INotifyCollectionChanged;
            if (incc != null)
            {
                incc.CollectionChanged -= eventHandler;
            }
        }

        /// <summary>
        ///  オブジェクトのイベントのグループを登録する
        /// </summary>
        /// <param name="items">対象オブジェクト</param>
        /// <param name="eventHandler">対象ハンドラ</param>
        private void AddItemsEvents(IEnumerable items, PropertyChangedEventHandler eventHandler)
        {
            // Items that do not implement INotifyPropertyChanged are skipped inside
            // RegisterItemEvents, so mixed collections are accepted.
            foreach (var item in items)
            {
                this.RegisterItemEvents(item, eventHandler, true);
            }
        }

        /// <summary>
        /// オブジェクトのイベントのグループを削除する
        /// </summary>
        /// <param name="items">対象オブジェクト</param>
        /// <param name="eventHandler">ベントハンドラ</param>
        private void RemoveItemsEvents(IEnumerable items, PropertyChangedEventHandler eventHandler)
        {
            foreach (var item in items)
            {
                this.RegisterItemEvents(item, eventHandler, false);
            }
        }

        /// <summary>
        /// オブジェクト、ハンドラを登録する
        /// </summary>
        /// <param name="item">対象オブジェクト</param>
        /// <param name="eventHandler">対象ハンドラ</param>
        /// <param name="isAdd">追加削除の判断</param>
        private void RegisterItemEvents(object item, PropertyChangedEventHandler eventHandler, bool isAdd)
        {
            INotifyPropertyChanged inpc = item as INotifyPropertyChanged;
            if (inpc != null)
            {
                if (isAdd)
                {
                    inpc.PropertyChanged += eventHandler;
                }
                else
                {
                    inpc.PropertyChanged -= eventHandler;
                }
            }
        }

        /// <summary>
        /// ソースですコレクションが変更した時の動作する
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SourceCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Only Add, Remove and Replace change item subscriptions. Move needs no change because
            // the set of items stays the same.
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                this.AddItemsEvents(e.NewItems, this.Resort);
            }
            else if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                this.RemoveItemsEvents(e.OldItems, this.Resort);
            }
            else if (e.Action == NotifyCollectionChangedAction.Replace)
            {
                // For Replace the outgoing items are unhooked before the incoming ones are hooked,
                // so an item that appears on both sides ends up subscribed once.
                this.RemoveItemsEvents(e.OldItems, this.Resort);
                this.AddItemsEvents(e.NewItems, this.Resort);
            }
        }

        /// <summary>
        /// リソートを行う
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        /// <example>
        /// 基本的にViewModelになるので、リソートに使うモデルでINPCが実装されている前提
        /// </example>
        private void Resort(object sender, PropertyChangedEventArgs e)
        {
            // While sorting is disabled, property changes are ignored; enabling it later refreshes
            // once through the IsSortEnable setter.
            if (!this.IsSortEnable) { return; }

            foreach (var sd in this.SortDescriptions)
            {
                // With a mapped condition, only the mapped name triggers. For example, sorting by
                // "DisplayOrder" with condition "Order" refreshes when "Order" changes but not
                // when "DisplayOrder" changes. Without a condition the sort property's own name is
                // used.
                string pname = this.resortConditions.ContainsKey(sd.PropertyName) ? this.resortConditions[sd.PropertyName] : sd.PropertyName;
                if (pname == e.PropertyName)
                {
                    this.View.Refresh();
                    // At most one refresh is done per change, even if several sort descriptions
                    // match the same property.
                    break;
                }
            }
        }

        /// <summary>
        /// リソート条件
        /// </summary>
        private Dictionary<string, string> resortConditions = new Dictionary<string, string>();
    }
}
