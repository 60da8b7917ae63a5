namespace Desktop.Views.SplashWindow
{
  /// <summary>
  /// このクラスは名前空間を定義する
  /// </summary>
  class NamespaceDoc
  {
  }
}
