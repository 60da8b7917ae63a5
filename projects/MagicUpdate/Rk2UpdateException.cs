// アップデーターの例外：表示するメッセージ、終了コード、レベルを持つ
using System;

namespace TELDANEX.MagicUpdate.Update
{
    /// <summary>
    /// アップデート処理の例外
    /// </summary>
    public class Rk2UpdateException : Exception
    {
        /// <summary>
        /// 終了コード
        /// </summary>
        public enum ErrorCode
        {
            NG = -1,
        }

        public ErrorCode UpdateErrorCode { get; private set; }

        public Rk2MessageLevel Level { get; private set; }

        /// <summary>
        /// Returns the base Message, which is the message passed to the constructor.
        /// </summary>
        public string UpdateMessage { get { return this.Message; } }

        /// <summary>
        /// The base constructor turns inner into InnerException and message into Message. Code and
        /// level are only stored.
        /// </summary>
        public Rk2UpdateException(Exception inner, string message, ErrorCode code, Rk2MessageLevel level)
            : base(message, inner)
        {
            this.UpdateErrorCode = code;
            this.Level = level;
        }
    }
}
