using log4net;
namespace Desktop.ViewModels.Windows
{
	/// <summary>
	/// Desktop.ViewModels.Windows名前空間に関する説明です。
	/// </summary>
	class NamespaceDoc
	{
	}
}
