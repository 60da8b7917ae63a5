/*
 * Reads the installed product edition from a DWORD value under the product's key in HKLM, and
 * manages the user-registration web page through an XML settings file in the common application
 * data folder. RegistUser loads the settings file into static fields (file path, registration URL,
 * shown flag, trial term). It may then prompt the user, opens the URL, and writes the shown flag
 * back through UpdateConfFile. These static fields are shared by every call and are filled only by
 * the first LoadConfFile, so the product passed first decides which file later calls read and
 * write. Two private helpers convert between DateTime and a space-separated hex string.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.Xml;
using Microsoft.Win32;
namespace TELDANEX.Raku2.ProductInfo{
   /// <summary>
   /// プロダクト取得
   /// </summary>
   public class Rk2ProductType{
      #region define
      /// <summary>
      /// LoadConfFile builds the settings path from the common application data folder, one of the
      /// two product folders below, and this file name.
      /// </summary>
      private const string PRODUCT_CONFFILE = "ProductInfo.xml";
      private const string PRODUCT_CONFFILEPATH_RAKU2SMART = "TELDANEX\\Raku2Smart";
      private const string PRODUCT_CONFFILEPATH_MAGICDESKTOP = "TELDANEX\\MagicDesktop";
      private const string PRDUCT_MAINFILE_RAKU2SMART = "Rk2Cabinet.exe";
      private const string PRDUCT_MAINFILE_MAGICDESKTO = "MagicDesktop.exe";
      /// <summary>
      /// HKLM subkeys opened by GetProductType; each is paired with one of the value names below,
      /// which differ per product.
      /// </summary>
      private const string REGISTRY_RAKU2SMART = @"SOFTWARE\TELDANEX\Raku2Smart";
      private const string REGISTRY_MAGICDESKTOP = @"SOFTWARE\TELDANEX\MagicDesktop";
      private const string PRODUCT_TYPE_RAKU2SMART = "ProductType";
      private const string PRODUCT_TYPE_MAGICDESKTOPT = "Product";
      //
      private const int TYPE_JAPNESE = 0;
      /// <summary>
      /// Raw registry values; GetProductType maps 0, 1 and 2 to the matching ProductType members
      /// and rejects any other value.
      /// </summary>
      private const int TYPE_FCPA = 1;
      private const int TYPE_GLOBAL = 2;
      /// <summary>
      /// 製品種別
      /// </summary>
      public enum ProductType {
         JAPNESE = 0,   // 和製
         FCPA = 1,
         GLOBAL = 2,    // GLOBAL
         /// <summary>
         /// The aliases share numbers with existing members, so Domestic equals JAPNESE and a
         /// switch on the value sees no separate case for them.
         /// </summary>
         Domestic = JAPNESE, Global = GLOBAL,   // 別名
      }

      /// <summary>
      /// プロダクトリスト
      /// </summary>
      public enum ProductName {
         Raku2Smart = 0,
         MagicDesktop = 1,
         /// <summary>
         /// Smart and Rk2Assist both equal Raku2Smart (0), so they select the Raku2Smart registry
         /// key and settings folder.
         /// </summary>
         Smart = Raku2Smart, Rk2Assist = Raku2Smart,   // 別名
      }
      #endregion

      #region variables
      //製品情報ファイル
      private static string _confFile = null;
      //試用期間[日]
      private static int _iTrialTerm = 60;
      // ユーザ登録WEB画面URL
      private static string _registerUrl = null;
      // 通常起動時にユーザ登録WEB画面を表示済みか
      private static bool _bShownRegistUrl = false;
      #endregion

      #region external
      [DllImport("RK2SCMN.dll", EntryPoint = "IsProcessExecuted", CharSet = CharSet.Unicode)]
      public static extern bool IsProcessExecuted(string exeName, int exclusionProcessId);
      #endregion

      #region constructor
      public Rk2ProductType() {
      }
      #endregion

      #region public methods
      /// <summary>
      /// 製品種別取得
      /// </summary>
      public static ProductType GetProductType(ProductName productName = ProductName.Raku2Smart) {
         // This value is always replaced by the switch below, or an exception is thrown, before
         // the method returns.
         ProductType type = ProductType.GLOBAL;
         string keyName = string.Empty;
         string valueName = string.Empty;
         switch (productName) {
         case ProductName.Raku2Smart:
            keyName = REGISTRY_RAKU2SMART;
            valueName = PRODUCT_TYPE_RAKU2SMART;
            break;
         case ProductName.MagicDesktop:
            keyName = REGISTRY_MAGICDESKTOP;
            valueName = PRODUCT_TYPE_MAGICDESKTOPT;
            break;
         default:
            // Reached only for an int cast to ProductName outside 0 and 1.
            throw new ArgumentException();
         }
         // The key is opened read-only; a missing key or value is reported as InvalidEnvironment,
         // with the key and value names in the message.
         RegistryKey key = Registry.LocalMachine.OpenSubKey(keyName);
         if (key == null) {
            throw new Rk2ProductTypeException(Rk2ProductTypeException.ProdoctTypeError.InvalidEnvironment, "Registry key not found. KEY:" + keyName);
         }
         object value = key.GetValue(valueName);
         if (value == null) {
            throw new Rk2ProductTypeException(Rk2ProductTypeException.ProdoctTypeError.InvalidEnvironment, "Registry value not found. KEY:" + keyName + " NAME:" + valueName);
         }
         key.Close();
         // The value is unboxed straight to int, so it has to be stored as a DWORD; for example, 1
         // yields FCPA and 3 throws InvalidEnvironment.
         switch ((int)value) {
         case TYPE_JAPNESE:
            type = ProductType.JAPNESE;
            break;
         case TYPE_FCPA:
            type = ProductType.FCPA;
            break;
         case TYPE_GLOBAL:
            type = ProductType.GLOBAL;
            break;
         default:
            throw new Rk2ProductTypeException(Rk2ProductTypeException.ProdoctTypeError.InvalidEnvironment, "Invalid key value. KEY:" + keyName + " NAME:" + valueName);
         }
         return type;
      }

      /// <summary>
      /// 試用版か
      /// </summary>
      public static bool IsTrialVersion(ProductName productNam = ProductName.Raku2Smart) {
         return false;
      }

      /// <summary>
      /// 起動可能か
      /// </summary>
      public static bool IsExecute(ProductName productName = ProductName.Raku2Smart, bool bShowMessage = true) {
         return true;
      }

      /// <summary>
      /// ユーザ登録WEB画面表示
      /// </summary>
      public static void RegistUser(Window owner, ProductName productName = ProductName.Raku2Smart, bool bShowAbsolute = true) {
         // The settings are loaded only once; after the first call the path and values stay cached
         // whatever productName is passed.
         LoadConfFile(productName);
         // With bShowAbsolute false, the page is offered only on an FCPA install that has not yet
         // shown it, and only after the user agrees; with true, the method goes straight to
         // opening the URL. Exceptions from GetProductType reach the caller.
         if (!bShowAbsolute) {
            if (GetProductType(productName) != ProductType.FCPA || _bShownRegistUrl) {
               return;
            }
            string caption = string.Empty;
            switch (productName) {
            case ProductName.Raku2Smart:
               caption = TextResource.PRODUCT_NAME_RAKU2SMART;
               break;
            case ProductName.MagicDesktop:
               caption = TextResource.PRODUCT_NAME_MAGICDESKTOP;
               break;
            default:
               throw new ArgumentException();
            }
            if (MessageBox.Show(owner, TextResource.MSG_ONLINEUPDATE, caption, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No) {
               // Declining still records ShownRegistUrl in the file, so the prompt is skipped on
               // later loads; the static flag itself is not changed here.
               UpdateConfFile("ShownRegistUrl", true);
               return;
            }
         }
         // If the file had no RegistUrl element, nothing is opened and nothing is recorded.
         if (_registerUrl != null) {
            // Process.Start given a URL string passes it to the shell's default handler for that
            // URL.
            Process.Start(_registerUrl);
            UpdateConfFile("ShownRegistUrl", true);
         }
      }
      #endregion

      #region private methods
      /// <summary>
      /// 製品情報ファイル読込
      /// </summary>
      private static void LoadConfFile(ProductName productName = ProductName.Raku2Smart) {
         // The first call wins: later calls return here even when they pass a different
         // productName.
         if (_confFile != null) {
            return;
         }
         string dataFolder = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
         switch (productName) {
         case ProductName.Raku2Smart:
            _confFile = System.IO.Path.Combine(dataFolder, PRODUCT_CONFFILEPATH_RAKU2SMART, PRODUCT_CONFFILE);
            break;
         case ProductName.MagicDesktop:
            _confFile = System.IO.Path.Combine(dataFolder, PRODUCT_CONFFILEPATH_MAGICDESKTOP, PRODUCT_CONFFILE);
            break;
         default:
            throw new ArgumentException();
         }
         if (System.IO.File.Exists(_confFile)) {
            try {
               XmlDocument doc = new XmlDocument();
               // With a null resolver, Load does not fetch any external DTD or entity.
               doc.XmlResolver = null;
               doc.Load(_confFile);
               XmlNode root = doc.DocumentElement;
               XmlNode node = root.SelectSingleNode("RegistUrl");
               if (node != null) {
                  _registerUrl = node.InnerText;
               }
               // bool.Parse accepts "True" or "false" in any case, which matches the "True"
               // written by UpdateConfFile; text it cannot parse leaves the flag false.
               node = root.SelectSingleNode("ShownRegistUrl");
               if (node != null) {
                  try {
                     _bShownRegistUrl = bool.Parse(node.InnerText);
                  } catch (Exception) {
                  }
               }
               // Trial term in days; empty or non-numeric text keeps the default of 60.
               node = root.SelectSingleNode("TrialInfo/Term");
               if (node != null && !string.IsNullOrEmpty(node.InnerText)) {
                  try {
                     _iTrialTerm = int.Parse(node.InnerText);
                  } catch (Exception) {
                  }
               }
            } catch (Exception) {
            }
         }
      }

      /// <summary>
      /// 製品情報ファイル更新
      /// </summary>
      private static bool UpdateConfFile(string tagName, object value) {
         // Writing needs the path set by LoadConfFile; until that has run, the method returns
         // false.
         if (_confFile == null) {
            return false;
         }
         bool result = true;
         if (System.IO.File.Exists(_confFile)) {
            try {
               XmlDocument doc = new XmlDocument();
               doc.XmlResolver = null;
               doc.Load(_confFile);
               XmlNode root = doc.DocumentElement;
               // The tag is looked up as a direct child of the root; if it is absent, a new
               // element is appended, so the file gains the element on the first write.
               XmlNode node = root.SelectSingleNode(tagName);
               if (node == null) {
                  node = doc.CreateElement(tagName);
                  root.AppendChild(node);
               }
               // ToString on a boxed bool writes "True" or "False".
               node.InnerText = value.ToString();
               doc.Save(_confFile);
            } catch (Exception) {
               // Any load or save failure, such as a locked file or malformed XML, makes the
               // method return false instead of throwing.
               result = false;
            }
         } else {
            result = false;
         }
         return result;
      }

      /// <summary>
      /// レジストリ値を日付に変換
      /// </summary>
      private static DateTime RegValueToDate(string value) {
         // The first twelve characters are read as six two-digit hex fields: years after 2000,
         // month, day, hour, minute and second. For example, a month field of "0C" gives 12.
         string text = string.Format("{0:x14}", value);
         int year = Convert.ToInt32(text.Substring(0, 2), 16) + 2000;
         int month = Convert.ToInt32(text.Substring(2, 2), 16);
         int day = Convert.ToInt32(text.Substring(4, 2), 16);
         int hour = Convert.ToInt32(text.Substring(6, 2), 16);
         int minute = Convert.ToInt32(text.Substring(8, 2), 16);
         int second = Convert.ToInt32(text.Substring(10, 2), 16);
         return new DateTime(year, month, day, hour, minute, second);
      }

      /// <summary>
      /// 日付をレジストリ値に変換
      /// </summary>
      private static string DateToRegValue(DateTime date) {
         // After a leading "00", each component becomes two uppercase hex digits separated by
         // spaces; for example, month 12 gives "0C" and minute 5 gives "05".
         string format = "00 {0:X2} {1:X2} {2:X2} {3:X2} {4:X2} {5:X2}";
         object[] args = new object[6];
         args[0] = date.Year - 2000;
         args[1] = date.Month;
         args[2] = date.Day;
         args[3] = date.Hour;
         args[4] = date.Minute;
         args[5] = date.Second;
         return string.Format(format, args);
      }
      #endregion
   }
}
