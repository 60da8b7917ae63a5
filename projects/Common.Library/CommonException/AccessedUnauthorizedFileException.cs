/*
 * Exception for a disallowed file access. Message and optional inner exception go to Exception,
 * and no constructor sets the public filePath field.
 */
using System;

namespace Common.Library.CommonException
{

    public class AccessedUnauthorizedFileException : Exception
    {
        public string filePath;

        public AccessedUnauthorizedFileException(string msg)
            : base(msg)
        {
        }
        public AccessedUnauthorizedFileException(string msg, Exception innerException)
            : base(msg, innerException)
        {
        }
    }
}
