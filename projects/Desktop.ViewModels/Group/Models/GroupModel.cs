/*
 * Saves and loads a list of groups as an XML file whose path comes from the shared configuration
 * at construction time. Each save or load goes through one serializer instance, and its error
 * state can be checked afterwards.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Data;
using System.Windows;

using Livet;

using Common.Library;
using _selmeTro.Common.Wpf.Manager;

namespace Group.Models
{
    /// <summary>
    /// Groupモデルクラス
    /// </summary>
    public class GroupModel : NotificationObject
    {
        /// <summary>
        /// One instance serves every save and load, so IsSerializeError reflects whichever call ran
        /// last on this model.
        /// </summary>
        private EntityGroupSerializer serializer;
        private string groupfile;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <exception cref="Common.Exception.QflException"></exception>
        public GroupModel()
        {
            EntityConfig conf = (EntityConfig)GlobalVariableManager.Instance.GetValue(GlobalVariableKeyEnum.CONFIG);
            // If no configuration is registered, groupfile stays null and later saves and loads
            // receive a null path.
            if (conf != null)
            {
                groupfile = conf.GroupXMLFilename;
            }
            serializer = new EntityGroupSerializer();
            serializer.ErrorMessageKey = "E00007";
        }

        /// <summary>
        /// グループリストを端末ファイルに保存します
        /// </summary>
        /// <param name="ent">グループリスト</param>
        /// <exception cref="Common.Exception.QflException"></exception>
        public void Serializer(List<EntityGroup> ent)
        {
            XmlGrouperoot xmlGroup = new XmlGrouperoot();
            xmlGroup.List = ent;

            serializer.Serialize(xmlGroup, groupfile);
        }

        /// <summary>
        /// 読み込んだグループリストを引数に格納します
        /// </summary>
        /// <param name="ent">グループリスト格納領域</param>
        /// <returns>成功であればTrue</returns>
        /// <exception cref="Common.Exception.QflException"></exception>
        public bool Deserialize(out List<EntityGroup> ent)
        {
            // The out value starts as null so callers always get it assigned, even when loading
            // fails.
            ent = null;
            XmlGrouperoot xmlmsg = null;
            bool isSuccess = serializer.Deserialize(out xmlmsg, groupfile);
            // A successful read with a null root still returns true, leaving ent null, so callers
            // must check both.
            if (isSuccess && xmlmsg != null)
            {
                ent = xmlmsg.List;
            }
            return isSuccess;
        }

        /// <summary>
        /// シリアライズ処理が異常終了したかどうか確認します
        /// </summary>
        /// <returns>シリアライズ処理が異常終了していたらTRUE</returns>
        public bool IsSerializeError()
        {
            return serializer.IsSerializeError();
        }

    }
}
