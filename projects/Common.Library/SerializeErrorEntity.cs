/*
 * Records the keys whose serialization failed in a Hashtable, plus a single error path;
 * IsFatalSerialize is true while at least one key remains.
 */
using System.Collections.Generic;
using System.Collections;

namespace Common.Library
{
    public class SerializeErrorEntity
    {
        public void SetPath(string path)
        {
            this.errorPath[0] = path;
        }

        public void Entry(string key)
        {
            if (!map.ContainsKey(key))
            {
                // Duplicate entries are ignored; the stored true is never read, only the key's
                // presence.
                map.Add(key, true);
            }
        }

        public void Restore(string key)
        {
            if (map.ContainsKey(key))
            {
                map.Remove(key);
            }

            // Clears the path whether or not the key was present, leaving a fresh one-slot array
            // for SetPath.
            this.errorPath = new string[1];
        }

        public bool ContainsKey(string key)
        {
            return map.ContainsKey(key);
        }


        public bool IsFatalSerialize()
        {
            return map.Count > 0;
        }

        //キーは VIEW 定数
        Hashtable map = new Hashtable();

        /// <summary>ログ履歴から復元を抑止するためのファイルパス</summary>
        public string[] errorPath = new string[1];
    }
}
