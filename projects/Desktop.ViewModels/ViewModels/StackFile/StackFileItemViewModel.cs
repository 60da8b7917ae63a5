/*
 * A bindable item for the stack file view that exposes a container width and an index. Both
 * setters return early on an equal value, so PropertyChanged fires only on a real change. The
 * initialize and uninitialize overrides do nothing beyond calling the base class.
 */
namespace Desktop.ViewModels.StackFile
{
	using System;
	using System.Linq;
	using System.Windows;
	using Common.Library.Utility;
	using Common.Library.Mvvm;
	using Common.Library;
	using Livet;
	using Livet.Commands;
	using Livet.Messaging;
	
	using System.Windows.Controls;
	using Desktop.ViewModels.Windows;
	
	using Application = System.Windows.Application;

	/// <summary>
	/// Viewmodel：テーブルビュー　スタック操作クラス　viewmodel
	/// </summary>
	public class StackFileItemViewModel : Common.Library.Mvvm.ViewModelBase
	{
		#region ItemContainerWidthプロパティ

		private double itemContainerWidth;
		/// <summary>
		/// ItemContainerの横幅
		/// </summary>
		public double ItemContainerWidth
		{
			get { return this.itemContainerWidth; }
			set
			{
				// This is an exact double comparison, so widths of 100.0 and 100.0000001 count as
				// different and still raise a notification.
				if (this.itemContainerWidth == value) { return; }

				this.itemContainerWidth = value;
				this.RaisePropertyChanged(() => this.ItemContainerWidth);
			}
		}

		#endregion
		#region Indexプロパティ

		private int index;
		/// <summary>
		/// インデックス
		/// </summary>
		public int Index
		{
			get { return this.index; }
			set
			{
				if (this.index == value) { return; }
				
				this.index = value;
				this.RaisePropertyChanged(() => this.Index);
			}
		}
		#endregion

		#region コンストラクタ

		/// <summary>
		/// コンストラクタ・初期化
		/// </summary>
		public StackFileItemViewModel()
		{

		}

		/// <summary>
		/// 初期化・初回
		/// </summary>
		public override void OnInitialize()
		{
			base.OnInitialize();
		}

		/// <summary>
		/// 終了処理
		/// </summary>
		protected override void OnUninitialize()
		{
			base.OnUninitialize();
		}
		#endregion
	}
}
