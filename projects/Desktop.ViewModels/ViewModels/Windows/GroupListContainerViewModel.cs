/*
 * Holds one group's ID, material number, color brush and color name for binding.
 * GroupReleaseCommand runs GroupRelease, which packs GroupId and MaterialId into an ExpandoObject.
 * It then posts BOOKOFFSET_RESET_GROUP with that object, followed by BOOKOFFSET_PAGES_CHEK,
 * through CommunicationProxy.
 */
using System.Dynamic;
using Common.Library;
using Common.Library.Mvvm;
using Livet.Commands;
using Livet.Messaging;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Media;

namespace Desktop.ViewModels.Windows
{
	/// <summary>
	/// グループ情報を保持するViewmodel　
	/// </summary>
	public class GroupListContainerViewModel : ViewModelBase
	{
		private static readonly log4net.ILog logger = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
		#region GroupIdプロパティ
		private string groupId;
		/// <summary>
		/// グループID
		/// </summary>
		public string GroupId
		{
			get { return groupId; }
			set
			{
				if (groupId != value)
				{
					groupId = value;
					RaisePropertyChanged(() => GroupId);
				}
			}
		}
		#endregion

		#region MaterialIdプロパティ
		private string materialId;
		/// <summary>
		/// 資料番号
		/// </summary>
		public string MaterialId
		{
			get { return materialId; }
			set
			{
				if (materialId != value)
				{
					materialId = value;
					RaisePropertyChanged(() => MaterialId);
				}
			}
		}
		#endregion

		#region Colorプロパティ
		private SolidColorBrush color;
		/// <summary>
		/// グループの色
		/// </summary>
		public SolidColorBrush Color
		{
			get { return color; }
			set
			{
				if (color != value)
				{
					color = value;
					RaisePropertyChanged(() => Color);
				}
			}
		}
		#endregion

		#region Nameプロパティ
		private string name;
		/// <summary>
		/// グループの色の名前(Red,Blue,Black,White,Yellow,Green,Gray,Orange,Pink,Purple)
		/// </summary>
		public string Name
		{
			get { return name; }
			set
			{
				if (name != value)
				{
					name = value;
					RaisePropertyChanged(() => Name);
				}
			}
		}
		#endregion

		#region GroupReleaseCommandプロパティ
		private ListenerCommand<string> groupReleaseCommand;

		/// <summary>
		/// Created on first access and reused afterwards; each execution passes its string argument
		/// to GroupRelease.
		/// </summary>
		public ListenerCommand<string> GroupReleaseCommand
		{
			get
			{
				if (groupReleaseCommand == null)
					groupReleaseCommand = new ListenerCommand<string>(GroupRelease);

				return groupReleaseCommand;
			}
		}

		#endregion

		#region メソッド

		/// <summary>
		/// グループ分類解除
		/// </summary>
		/// <param name="parameter">'GroupId'</param>
		public void GroupRelease(string parameter)
		{
			// The string parameter is never read; the payload comes from this object's GroupId and
			// MaterialId at the time of the call.
			logger.Info("OP:グループ分類解除ボタン押下");

			//パラメータ（groupid,materialid）取得
			dynamic dynamicObject = new ExpandoObject();
			// Members are added at runtime under these exact names, so renaming them changes the
			// shape of the payload without any compile-time error.
			dynamicObject.GroupId = GroupId;
			dynamicObject.MaterialId = MaterialId;

			//グループ再設定要求を送る
			_selmeTro.Common.Wpf.Manager.CommunicationProxy.Instance.PostMessage(CommunicationKeyEnum.BOOKOFFSET_RESET_GROUP, dynamicObject);
			// Sent after the reset request, in that order, and carries no payload.
			_selmeTro.Common.Wpf.Manager.CommunicationProxy.Instance.PostMessage(CommunicationKeyEnum.BOOKOFFSET_PAGES_CHEK);
		}
		#endregion

	}
}
