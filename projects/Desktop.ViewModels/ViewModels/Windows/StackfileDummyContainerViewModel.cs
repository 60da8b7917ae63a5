/*
 * A placeholder container for a stack file: it cannot be dragged, but it accepts drops. When
 * serialized, it writes only an XML fragment that holds the entity's GUID. Its import and export
 * just defer to the base class, and its EventSweep listeners are released when the view model is
 * uninitialized.
 */
using System;
using System.Reflection;
using System.Runtime.Serialization;
using log4net;
using Common.Library;
using Common.Library.Mvvm;
using _selmeTro.Common.Wpf.Utility;

namespace Desktop.ViewModels.Windows
{
    /// <summary>
    /// スタックファイルDummyコンテナのViewModel
    /// </summary>
    [Serializable]
    public class StackfileDummyContainerViewModel : WindowContainerViewModel, ISerializable
    {
        #region フィールド群
        /// <summary>
        /// ロガー
        /// </summary>
        private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        #endregion

        /// <summary>
        /// イベントスイープ用のクラス
        /// </summary>
        private EventSweep esweep;

        /// <summary>
        /// StackfileDummyContainerViewModel副コンストラクタ
        /// </summary>
        public StackfileDummyContainerViewModel()
        {
            // ドラッグアイテム種別の初期化
            this.ItemType = MDDragItemType.STACKFILE;

            // ドラッグ不可
            this.CanDrag = false;

            // ドロップ可
            this.CanDrop = true;
            // The sweep object is created here so that OnUninitialize can detach its listeners
            // later.
            this.esweep = new EventSweep();
        }

        /// <summary>
        /// シリアライズ用ヘルパメソッド（ISerializable）
        /// </summary>
        /// <param name="info">SerializationInfo情報</param>
        /// <param name="context">StreamingContext情報</param>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // The GUID is concatenated into the text as it is; for example, GUID abc gives <item
            // type="stackfile">abc</item>. No base-class state is written.
            string xml = "<item type=\"stackfile\">" + this.Entity.GUID + "</item>";
            info.AddValue("item", xml);
        }

        /// <summary>
        /// 破棄時処理
        /// </summary>
        protected override void OnUninitialize()
        {
            base.OnUninitialize();
            // The base cleanup runs first, and then this instance's event listeners are detached.
            this.esweep.LeaveEventListener();
        }

        /// <summary>
        /// DBからインポート
        /// </summary>
        public override void EntityImport()
        {
            //何もしない
            base.EntityImport();
        }

        /// <summary>
        /// DBからエクスポート
        /// </summary>
        protected override void EntityExport()
        {
            //何もしない
            base.EntityExport();
        }
    }
}
