/*
 * Exception that wraps an I/O failure. Message and optional inner exception go to Exception, and
 * no constructor sets folderPath.
 */
using System;

namespace Common.Library.CommonException
{

    public class IOExceptionWrapperException : Exception
    {
        public string folderPath;

        public IOExceptionWrapperException(string msg)
            : base(msg)
        {
        }
        public IOExceptionWrapperException(string msg, Exception innerException)
            : base(msg, innerException)
        {
        }
    }
}
