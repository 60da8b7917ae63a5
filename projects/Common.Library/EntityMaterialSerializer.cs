namespace Common.Library
	{
	/// <summary>
	/// 素材XMLデータシリアライザクラス
	/// </summary>
	public class EntityMaterialSerializer:EntitySerializer<XmlMaterialroot>
		{
		}
	}
