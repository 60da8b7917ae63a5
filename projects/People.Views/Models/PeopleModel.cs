/*
 * Loads and saves a list of people as XML through an EntityPeopleSerializer, wrapping the list in
 * an XmlPeopleroot. The file name is read from the global configuration in the constructor; if no
 * configuration is stored, the file name stays null. Deserialize hands back the list only when the
 * serializer reports success, and IsSerializeError passes on the serializer's error state.
 */
using System.Collections.Generic;

using Livet;

using Common.Library;

using _selmeTro.Common.Wpf.Manager;

namespace People.Models
{
	public class PeopleModel : NotificationObject
	{
		private EntityPeopleSerializer serializer;
		private string groupfile;

		public PeopleModel()
		{
			EntityConfig entcon = (EntityConfig)GlobalVariableManager.Instance.GetValue(GlobalVariableKeyEnum.CONFIG);
			if (entcon != null)
			{
				this.groupfile = entcon.PeopleXmlFilename;
			}

			this.serializer = new EntityPeopleSerializer();
			serializer.ErrorMessageKey = "E00009";
		}

		/// <summary>
		/// シリアライズ処理
		/// </summary>
		/// <param name="ent">List&lt;EntityPeople&gt;</param>
		public void Serializer(List<EntityPeople> ent)
		{

			XmlPeopleroot ser = new XmlPeopleroot();
			ser.List = ent;
			this.serializer.Serialize(ser, this.groupfile);
		}

		/// <summary>
		/// デシリアライズ処理
		/// </summary>
		/// <param name="ent">List&lt;EntityPeople&gt;</param>
		/// <returns>true:正常終了 false:エラー</returns>
		public bool Deserialize(out List<EntityPeople> ent)
		{
			// The caller gets null whenever deserialization fails.
			ent = null;
			XmlPeopleroot ser = new XmlPeopleroot();
			bool isdeserial = this.serializer.Deserialize(out ser, this.groupfile);
			if (isdeserial)
			{
				ent = ser.List;
			}

			return isdeserial;
		}

		public bool IsSerializeError()
		{
			return this.serializer.IsSerializeError();
		}
	}
}
