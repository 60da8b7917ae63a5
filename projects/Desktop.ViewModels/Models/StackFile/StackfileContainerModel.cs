/*
 * Tracks the XML file and folder used for the current stack file through the entityUtility
 * instance, and deletes them again. PrepareXmlFolder sets up the paths, GetXmlPath reads them, and
 * DeleteGarbage removes the folder and clears both paths.
 */
using selmeTro.Common.Library;
using Common.Library;
using _selmeTro.Common.Wpf.Manager;

namespace Desktop.Models.StackFile
{
    public class StackfileContainerModel : Livet.NotificationObject
    {
        public string PrepareXmlFolder()
        {
            return this.entityUtility.PrepareRk2XmlFileName();
        }

        public void DeleteGarbage()
        {
            // The folder is deleted only if a path is set and its parent folder exists; the path
            // fields are cleared either way.
            if ((!string.IsNullOrEmpty(this.entityUtility.rk2XmlDirecotryPath)) &&
                System.IO.Directory.Exists(System.IO.Path.GetDirectoryName(this.entityUtility.rk2XmlDirecotryPath)))
            {
                // The delete is run on a separate copy of the path, because the fields are set to
                // null right after.
                string directoryPath = string.Copy(this.entityUtility.rk2XmlDirecotryPath);
                IOHelper.DeleteLocalDirectory(directoryPath); //rk2edit.xmlを含めて処理を終える前にDeleteLocalDirectoryが処理されたとき終了待機させるために同期処理
            }

            this.entityUtility.rk2XmlDirecotryPath = null;
            this.entityUtility.rk2XmlFilePath = null;
        }

        public string GetXmlPath() { return this.entityUtility.rk2XmlFilePath; }

        /// <summary>
        /// Created with the model and public, so callers can reach the paths directly.
        /// </summary>
        public EntityUtility entityUtility = new EntityUtility();
    }
}
