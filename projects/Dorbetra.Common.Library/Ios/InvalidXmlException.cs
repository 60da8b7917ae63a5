/*
 * Message-only exception, thrown by GetPath when content escapes the directory.
 */
using System;

namespace Dorbetra.Common.Library.Ios
{
  public class InvalidXmlException : Exception
  {
    public InvalidXmlException(string msg) : base(msg)
    { }
  }
}
