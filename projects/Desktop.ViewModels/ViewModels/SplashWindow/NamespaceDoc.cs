using log4net;
namespace Desktop.ViewModels.SplashWindow
{
	/// <summary>
	/// Desktop.ViewModels.SplashWindow名前空間に関する説明です
	/// </summary>
	class NamespaceDoc
	{
	}
}
