/*
 * Writes an exception and each of its inner exceptions to a log4net logger, outermost first, as
 * three lines per level: type, message and stack trace, at either Fatal or Error level.
 */
using System;
using log4net;
using Common.Library;

namespace Common.Library.Utility
{
    /// <summary>
    /// ログ出力ユーティリティ
    /// </summary>
    public class LogUtility
    {
        /// <summary>
        /// log4net Fatalの詳細ログ
        /// </summary>
        /// <param name="logger">log4net.ILog</param>
        /// <param name="e">例外</param>
        public static void OutputFatalVerboseLog(log4net.ILog logger, Exception e)
        {
            // Follows InnerException until null, so an exception with one inner exception produces
            // six log lines.
            do
            {
                logger.Fatal("例外種別:" + e.GetType().ToString());
                logger.Fatal("メッセージ:" + e.Message);
                logger.Fatal("スタックトレース:" + e.StackTrace);
                e = e.InnerException;
            } while (e != null);
        }

        /// <summary>
        /// log4net Errorの詳細ログ
        /// </summary>
        /// <param name="logger">log4net.ILog</param>
        /// <param name="e">例外</param>
        public static void OutputErrorVerboseLog(log4net.ILog logger, Exception e)
        {
            do
            {
                logger.Error("例外種別:" + e.GetType().ToString());
                logger.Error("メッセージ:" + e.Message);
                logger.Error("スタックトレース:" + e.StackTrace);
                e = e.InnerException;
            } while (e != null);
        }
    }
}
