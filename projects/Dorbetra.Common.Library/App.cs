/*
 * WPF application class whose constructor adds nothing to the base Application.
 */
using System.Windows;
using Dorbetra.Common.Library.IO;

namespace Dorbetra.Common.Library
{
  public class App : System.Windows.Application
  {
    public App()
    {}
  }
}
