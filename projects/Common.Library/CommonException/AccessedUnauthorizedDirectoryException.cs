/*
 * Exception for a disallowed directory access. Message and optional inner exception go to
 * Exception, and no constructor sets the public filePath field.
 */
using System;

namespace Common.Library.CommonException
{

    public class AccessedUnauthorizedDirectoryException : Exception
    {
        public string filePath;

        public AccessedUnauthorizedDirectoryException(string msg)
            : base(msg)
        {
        }
        public AccessedUnauthorizedDirectoryException(string msg, Exception innerException)
            : base(msg, innerException)
        {
        }
    }
}
