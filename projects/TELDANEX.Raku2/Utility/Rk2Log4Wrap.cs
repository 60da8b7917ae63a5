using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text;
using log4net;
using log4net.Config;
using Microsoft.Win32;

namespace TELDANEX.Raku2.Utility
{
	/// <summary>
	/// アプリケーションタイプ
	/// </summary>
	public enum Rk2AssemblyTypes
	{
		/// <summary>
		/// cabinet
		/// </summary>
		Cabinet = 0,

		/// <summary>
		/// viewer
		/// </summary>
		Viewer = 1,

		/// <summary>
		/// scantoraku2
		/// </summary>
		ScanToRaku2 = 2,

		/// <summary>
		/// update
		/// </summary>
		Updater = 3,

		/// <summary>
		/// applicationprint
		/// </summary>
		ApplicationPrint = 4,

		/// <summary>
		/// magicdesktop
		/// </summary>
		MagicDesktop = 5,

		/// <summary>
		/// sacntodesktop
		/// </summary>
		ScanToDesktop = 6,

		/// <summary>
		/// cardminder
		/// </summary>
		CardMinder = 7,

		/// <summary>
		/// officeprt
		/// </summary>
		OfficePrt = 8,

		/// <summary>
		/// checkbookdata
		/// </summary>
		CheckBookData = 9
	}

	/// <summary>
	/// log4net.dll のラッパー
	/// </summary>
	public class Rk2LogRecord
	{
		// LOG4NET クラスのインスタンス
		private ILog log4instance;

		// コンフィグファイルを格納
		private static Dictionary<Rk2AssemblyTypes, string> _configs = new Dictionary<Rk2AssemblyTypes, string>()
		{
			{Rk2AssemblyTypes.Cabinet, "Config\\log4net.Config"},
			{Rk2AssemblyTypes.Viewer, "Config\\log4net-vwr.Config"},
			{Rk2AssemblyTypes.ScanToRaku2, "Config\\log4net-str.Config"},
			{Rk2AssemblyTypes.Updater, "Config\\log4net-upd.Config"},
			{Rk2AssemblyTypes.ApplicationPrint, "Config\\log4net-buw.Config"},
			{Rk2AssemblyTypes.MagicDesktop, "Config\\log4net-mdp.Config"},
			{Rk2AssemblyTypes.ScanToDesktop, "Config\\log4net-std.Config"},
			{Rk2AssemblyTypes.CardMinder, "Config\\log4net-cm.Config"},
			{Rk2AssemblyTypes.OfficePrt, "Config\\log4net-ofp.Config"},
			{Rk2AssemblyTypes.CheckBookData, "Config\\log4net-cbd.Config"}
		};

		// アプリのファイル名を格納
		private static Dictionary<Rk2AssemblyTypes, List<string>> _assemblies = new Dictionary<Rk2AssemblyTypes, List<string>>
		{
			{ Rk2AssemblyTypes.Cabinet, 
				new List<string>()
				{
					"rk2cabinet.exe",
					"rk2cabinet.vshost.exe"
				} 
			},
			{ Rk2AssemblyTypes.Viewer, 
				new List<string>() 
				{
					"rk2viewer.exe",
					"rk2viewer.vshost.exe"
				} 
			},
			{ Rk2AssemblyTypes.ScanToRaku2, 
				new List<string>()
				{
					"rk2scantoraku2.exe",
					"rk2scantoraku2.vshost.exe"
				} 
			},
			{ Rk2AssemblyTypes.Updater, 
				new List<string>()
				{
					"rk2update.exe",
					"rk2update.vshost.exe"
				} 
			},
			{ Rk2AssemblyTypes.ApplicationPrint, 
				new List<string>()
				{
					"rk2binderutilitywrap.exe",
					"rk2binderutilitywrap.vshost.exe"
				} 
			},
			{ Rk2AssemblyTypes.MagicDesktop, 
				new List<string>()
				{
					"magicdesktop.exe",
					"magicdesktop.vshost.exe"
				} 
			},
			{ Rk2AssemblyTypes.ScanToDesktop, 
				new List<string>()
				{
					"scantodesktop.exe",
					"scantodesktop.vshost.exe"
				} 
			},
			{ Rk2AssemblyTypes.CardMinder, 
				new List<string>()
				{
					"rk2cardminder.exe",
					"rk2cardminder.vshost.exe"
				} 
			},
			{ Rk2AssemblyTypes.OfficePrt, 
				new List<string>()
				{
					"teldanex.raku2.core.officeprt.exe",
					"teldanex.raku2.core.officePrt.vshost.exe"
				} 
			},
			{ Rk2AssemblyTypes.CheckBookData, 
				new List<string>() 
				{
					"rk2checkbookdata.exe",
					"rk2checkbookdata.vshost.exe"
				} 
			}
		};

		// application name
		public String aname = "null";

		/// <summary>
		/// Constructor
		/// </summary>
		public Rk2LogRecord()
		{
			// A subclass constructor runs this base constructor first, so every subclass instance
			// configures log4net twice: once with the Cabinet file here, then again with its own
			// file. The second call decides the final configuration.
			Initialize();
		}


		/// <summary>
		/// Initialize
		/// </summary>
		protected void Initialize(Type type = null)
		{
			// ViewerからFormBinderCoreを使用した場合にフルパスでconfigfileを取得しておかないとおかしな挙動になる
			Assembly _asm = Assembly.GetEntryAssembly();    // 起動するEXEを取得
            // The directory comes from the entry assembly, so when the Viewer hosts other
            // components they still read the Viewer's Config folder.
            string location = Path.GetDirectoryName(_asm.Location);
			// The relative entry from _configs is resolved against the entry EXE's folder, not the
			// current directory. For example, a Viewer started from D resolves to
			// D\Config\log4net-vwr.Config.
			string configPath = Path.Combine(location, GetConfigPath(type));
			FileInfo configFile = new FileInfo(configPath);
			// Log4netコンフィグ
			XmlConfigurator.Configure(configFile);
			if (type == null)
			{
				// LOG4NETクラスインスタンス化
				log4instance = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
			}
			else
			{
				// The logger is named after the given subclass type, so each application's entries
				// carry its own logger name.
				log4instance = LogManager.GetLogger(type);
			}
		}

		/// <summary>
		/// Matching is by exact type, so null and any type not listed fall through to the Cabinet
		/// file.
		/// </summary>
		static string GetConfigPath(Type type)
		{
			if (type == typeof(Rk2Log4Viewer))
				return _configs[Rk2AssemblyTypes.Viewer];
			else if (type == typeof(Rk2Log4ScanToRaku2))
				return _configs[Rk2AssemblyTypes.ScanToRaku2];
			else if (type == typeof(Rk2Log4Update))
				return _configs[Rk2AssemblyTypes.Updater];
			else if (type == typeof(Rk2Log4BinderUtilityWrap))
				return _configs[Rk2AssemblyTypes.ApplicationPrint];
			else if (type == typeof(Rk2Log4MagicDesktop))
				return _configs[Rk2AssemblyTypes.MagicDesktop];
			else if (type == typeof(Rk2Log4ScanToDesktop))
				return _configs[Rk2AssemblyTypes.ScanToDesktop];
			else if (type == typeof(Rk2Log4CardMinder))
				return _configs[Rk2AssemblyTypes.CardMinder];
			else if (type == typeof(Rk2Log4OfficePrint))
				return _configs[Rk2AssemblyTypes.OfficePrt];
			else if (type == typeof(Rk2Log4CheckBookData))
				return _configs[Rk2AssemblyTypes.CheckBookData];
			else
				return _configs[Rk2AssemblyTypes.Cabinet];
		}

        #region   デバッグレベル情報を出力

        /// <summary>
		/// デバッグレベル情報を出力
		/// </summary>
		/// <param name="strLogMSG">ログ出力メッセージ</param>
		/// <param name="strCode">コード情報(テストを行っているチームメンバーの名前の１部をID情報とする)</param>
		/// <remarks>
		/// コード情報は、テストを行っているチームメンバーの名前の一部をID情報とする
		/// テストプログラムでは、必ずStackTrace情報を出力するようになっている
		/// 指定がなくとも自動出力される
		/// </remarks>
		public void Debug(string strLogMSG, string strCode)
		{   
			// This forwarding call is the extra frame that MakeLogSentence's skip count of 3
			// expects.
			Debug(strLogMSG, strCode, null);
		}

		/// <summary>
		/// デバッグレベル情報を出力
		/// </summary>
		/// <param name="strLogMSG">ログ出力メッセージ</param>
		/// <param name="strCode">コード情報(テストを行っているチームメンバーの名前の１部をID情報とする)</param>
		/// <param name="ex">例外情報</param>
		/// <remarks>
		/// コード情報は、テストを行っているチームメンバーの名前の一部をID情報とする
		/// テストプログラムでは、必ずStackTrace情報を出力するようになっている
		/// 指定がなくとも自動出力される
		/// </remarks>
		public void Debug(string strLogMSG, string strCode,Exception ex)
		{
			// The level check comes before the message is built, so a disabled level never pays
			// for the StackTrace capture in MakeLogSentence.
			if (!log4instance.IsDebugEnabled)
			{
				return;
			}

			// Formatting or appender failures are swallowed, so a logging call never throws into
			// the caller.
			try
			{
				string sLogMessage;
			
				if (ex == null)
				{
					sLogMessage = MakeLogSentence(strLogMSG, strCode, false);
					log4instance.Debug(sLogMessage);
				}
				else
				{
					sLogMessage = MakeLogSentence(strLogMSG, strCode, true);
					log4instance.Debug(sLogMessage, ex);
				}
			}
			catch
			{}
		}

		/// <summary>
		/// デバッグレベル情報を出力
		/// </summary>
		/// <param name="ClassName">クラス名称</param>
		/// <param name="MethodName">メソッド名称</param>
		/// <param name="strLogMSG">ログ出力メッセージ</param>
		/// <param name="strCode">コード情報(テストを行っているチームメンバーの名前の１部をID情報とする)</param>
		/// <remarks>
		/// コード情報は、テストを行っているチームメンバーの名前の一部をID情報とする
		/// テストプログラムでは、デバッグ分として、クラス名、メソッド名のStackTrace情報を出力することを基本とするようになっている
		/// </remarks>
		public void Debug(string ClassName, string MethodName, string strLogMSG, string strCode, Exception ex = null)
		{
			if (!log4instance.IsDebugEnabled)
			{
				return;
			}

			// This path takes class and method names from the caller and never walks the stack, so
			// it has no call-depth requirement.
			try
			{
				string sLogMessage = MakeLogSentence(ClassName, MethodName, strLogMSG, strCode);
				if (ex == null)
				{
					log4instance.Debug(sLogMessage);
				}
				else
				{
					log4instance.Debug(sLogMessage, ex);
				}
			}
			catch
			{}
		}
		#endregion

		/// <summary>
		/// デバッグ情報出力可能かどうか
		/// </summary>
		/// <returns>true 可能 false 不可能</returns>
		public bool IsDebugEnabled()
		{
			return (log4instance.IsDebugEnabled);
		}


		#region   情報レベル情報を出力

		/// <summary>
		/// 情報レベル情報を出力
		/// </summary>
		/// <param name="strLogMSG">ログ出力メッセージ</param>
		/// <param name="strCode">コード情報(テストを行っているチームメンバーの名前の１部をID情報とする)</param>
		/// <remarks>
		/// コード情報は、テストを行っているチームメンバーの名前の一部をID情報とする
		/// テストプログラムでは、必ずStackTrace情報を出力するようになっている
		/// 指定がなくとも自動出力される
		/// </remarks>
		public void Info(string strLogMSG, string strCode)
		{
			// This forwarding call is the extra frame that MakeLogSentence's skip count of 3
			// expects.
			Info(strLogMSG, strCode, null);
		}

		/// <summary>
		/// 情報レベル情報を出力
		/// </summary>
		/// <param name="strLogMSG">ログ出力メッセージ</param>
		/// <param name="strCode">コード情報(テストを行っているチームメンバーの名前の１部をID情報とする)</param>
		/// <param name="ex">例外情報</param>
		/// <remarks>
		/// コード情報は、テストを行っているチームメンバーの名前の一部をID情報とする
		/// テストプログラムでは、必ずStackTrace情報を出力するようになっている
		/// 指定がなくとも自動出力される
		/// </remarks>
        public void Info(string strLogMSG, string strCode, Exception ex)
		{
			// The level check comes before the message is built, so a disabled level never pays
			// for the StackTrace capture.
			if (!log4instance.IsInfoEnabled)
			{
				return;
			}

			try
			{
				string sLogMessage;
				
				if (ex == null)
				{
					sLogMessage = MakeLogSentence(strLogMSG, strCode, false);
					log4instance.Info(sLogMessage);
				}
				else
				{
					sLogMessage = MakeLogSentence(strLogMSG, strCode, true);
					log4instance.Info(sLogMessage, ex);
				}
			}
			catch
			{}
		}

		/// <summary>
		/// 情報レベル情報を出力
		/// </summary>
		/// <param name="methodBase">出力元メソッド</param>
		/// <param name="message">ログ出力メッセージ</param>
		/// <param name="code">コード情報(省略時は 0x111111)</param>
		/// <param name="ex">例外情報</param>
		public void Info(MethodBase methodBase, string message, string code = null, Exception ex = null)
		{
			// Only null is replaced with the default code; an empty string is passed on and then
			// left out of the line.
			if (code == null)
			{
				code = "0x111111";
			}
			// A null methodBase throws here, outside any try block, so unlike the other failures
			// this one reaches the caller.
			Info(methodBase.DeclaringType.FullName.ToString(), methodBase.Name.ToString(), message, code, ex);
		}

		/// <summary>
		/// 情報レベル情報を出力
		/// </summary>
		/// <param name="ClassName">クラス名称</param>
		/// <param name="MethodName">メソッド名称</param>
		/// <param name="strLogMSG">ログ出力メッセージ</param>
		/// <param name="strCode">コード情報(テストを行っているチームメンバーの名前の１部をID情報とする)</param>
		/// <remarks>
		/// コード情報は、テストを行っているチームメンバーの名前の一部をID情報とする
		/// テストプログラムでは、情報分として、クラス名、メソッド名のStackTrace情報を出力することを基本とするようになっている
		/// </remarks>
        public void Info(string ClassName, string MethodName, string strLogMSG, string strCode, Exception ex = null)
		{
			if (!log4instance.IsInfoEnabled)
			{
				return;
			}

			try
			{
				string sLogMessage = MakeLogSentence(ClassName, MethodName, strLogMSG, strCode);
				if (ex == null)
				{
					log4instance.Info(sLogMessage);
				}
				else
				{
					log4instance.Info(sLogMessage, ex);
				}
			}
			catch
			{}
		}
		#endregion

		/// <summary>
		/// 情報レベル情報出力可能かどうか
		/// </summary>
		/// <returns>true 可能 false 不可能</returns>
		public bool IsInfoEnabled()
		{
			return (log4instance.IsInfoEnabled);
		}


		#region   ワーニングレベル情報を出力

		/// <summary>
		/// ワーニングレベル情報を出力
		/// </summary>
		/// <param name="strLogMSG">ログ出力メッセージ</param>
		/// <param name="strCode">コード情報(テストを行っているチームメンバーの名前の１部をID情報とする)</param>
		/// <remarks>
		/// コード情報は、テストを行っているチームメンバーの名前の一部をID情報とする
		/// テストプログラムでは、必ずStackTrace情報を出力するようになっている
		/// 指定がなくとも自動出力される
		/// </remarks>
		public void Warning(string strLogMSG, string strCode)
		{
			// This forwarding call is the extra frame that MakeLogSentence's skip count of 3
			// expects.
			Warning(strLogMSG, strCode, null);
		}

		/// <summary>
		/// ワーニングレベル情報を出力
		/// </summary>
		/// <param name="strLogMSG">ログ出力メッセージ</param>
		/// <param name="strCode">コード情報(テストを行っているチームメンバーの名前の１部をID情報とする)</param>
		/// <param name="ex">例外情報</param>
		/// <remarks>
		/// コード情報は、テストを行っているチームメンバーの名前の一部をID情報とする
		/// テストプログラムでは、必ずStackTrace情報を出力するようになっている
		/// 指定がなくとも自動出力される
		/// </remarks>
        public void Warning(string strLogMSG, string strCode, Exception ex)
		{
			// The level check comes before the message is built, so a disabled level never pays
			// for the StackTrace capture.
			if (!log4instance.IsWarnEnabled)
			{
				return;
			}

			try
			{
				string sLogMessage;
			
				if (ex == null)
				{
					sLogMessage = MakeLogSentence(strLogMSG, strCode, false);
					log4instance.Warn(sLogMessage);
				}
				else
				{
					sLogMessage = MakeLogSentence(strLogMSG, strCode, true);
					log4instance.Warn(sLogMessage, ex);
				}
			}
			catch
			{}
		}

		/// <summary>
		/// ワーニングレベル情報を出力
		/// </summary>
		/// <param name="methodBase">出力元メソッド</param>
		/// <param name="message">ログ出力メッセージ</param>
		/// <param name="code">コード情報(省略時は 0x111111)</param>
		/// <param name="ex">例外情報</param>
		public void Warning(MethodBase methodBase, string message, string code = null, Exception ex = null)
		{
			// Only null is replaced with the default code; an empty string is passed on and then
			// left out of the line.
			if (code == null)
			{
				code = "0x111111";
			}
			// A null methodBase throws here, outside any try block, so the exception reaches the
			// caller.
			Warning(methodBase.DeclaringType.FullName.ToString(), methodBase.Name.ToString(), message, code, ex);
		}

		/// <summary>
		/// ワーニングレベル情報を出力
		/// </summary>
		/// <param name="ClassName">クラス名称</param>
		/// <param name="MethodName">メソッド名称</param>
		/// <param name="strLogMSG">ログ出力メッセージ</param>
		/// <param name="strCode">コード情報(テストを行っているチームメンバーの名前の１部をID情報とする)</param>
		/// <remarks>
		/// コード情報は、テストを行っているチームメンバーの名前の一部をID情報とする
		/// テストプログラムでは、情報分として、クラス名、メソッド名のStackTrace情報を出力することを基本とするようになっている
		/// </remarks>
        public void Warning(string ClassName, string MethodName, string strLogMSG, string strCode, Exception ex = null)
		{
			if (!log4instance.IsWarnEnabled)
			{
				return;
			}

			try
			{
				string sLogMessage = MakeLogSentence(ClassName, MethodName, strLogMSG, strCode);
				if (ex == null)
				{
					log4instance.Warn(sLogMessage);
				}
				else
				{
					log4instance.Warn(sLogMessage, ex);
				}
			}
			catch
			{}
		}
		#endregion

		/// <summary>
		/// ワーニング情報を出力可能かどうか
		/// </summary>
		/// <returns>true 可能 false 不可能</returns>
		public bool IsWarnEnabled()
		{
			return (log4instance.IsWarnEnabled);
		}


		#region   エラーレベル情報を出力

		/// <summary>
		/// エラーレベル情報を出力
		/// </summary>
		/// <param name="strLogMSG">ログ出力メッセージ</param>
		/// <param name="strCode">コード情報(テストを行っているチームメンバーの名前の１部をID情報とする)</param>
		/// <remarks>
		/// コード情報は、テストを行っているチームメンバーの名前の一部をID情報とする
		/// テストプログラムでは、必ずStackTrace情報を出力するようになっている
		/// 指定がなくとも自動出力される
		/// </remarks>
		public void Error(string strLogMSG, string strCode)
		{
			// This forwarding call is the extra frame that MakeLogSentence's skip count of 3
			// expects.
			Error(strLogMSG, strCode, null);
		}

		/// <summary>
		/// エラーレベル情報を出力
		/// </summary>
		/// <param name="strLogMSG">ログ出力メッセージ</param>
		/// <param name="strCode">コード情報(テストを行っているチームメンバーの名前の１部をID情報とする)</param>
		/// <param name="ex">例外情報</param>
		/// <remarks>
		/// コード情報は、テストを行っているチームメンバーの名前の一部をID情報とする
		/// テストプログラムでは、必ずStackTrace情報を出力するようになっている
		/// 指定がなくとも自動出力される
		/// </remarks>
		public void Error(string strLogMSG, string strCode, Exception ex)
		{
			// The level check comes before the message is built, so a disabled level never pays
			// for the StackTrace capture.
			if (!log4instance.IsErrorEnabled)
			{
				return;
			}

			try
			{
				string sLogMessage;
			
				if (ex == null)
				{
					sLogMessage = MakeLogSentence(strLogMSG, strCode, false);
					log4instance.Error(sLogMessage);
				}
				else
				{
					sLogMessage = MakeLogSentence(strLogMSG, strCode, true);
					log4instance.Error(sLogMessage, ex);
				}
			}
			catch
			{}
		}

		/// <summary>
		/// エラーレベル情報を出力
		/// </summary>
		/// <param name="methodBase">出力元メソッド</param>
		/// <param name="message">ログ出力メッセージ</param>
		/// <param name="code">コード情報(省略時は 0x111111)</param>
		/// <param name="ex">例外情報</param>
		public void Error(MethodBase methodBase, string message, string code = null, Exception ex = null)
		{
			// Only null is replaced with the default code; an empty string is passed on and then
			// left out of the line.
			if (code == null)
			{
				code = "0x111111";
			}
			// A null methodBase throws here, outside any try block, so the exception reaches the
			// caller.
			Error(methodBase.DeclaringType.FullName.ToString(), methodBase.Name.ToString(), message, code, ex);
		}

		/// <summary>
		/// エラーレベル情報を出力
		/// </summary>
		/// <param name="ClassName">クラス名称</param>
		/// <param name="MethodName">メソッド名称</param>
		/// <param name="strLogMSG">ログ出力メッセージ</param>
		/// <param name="strCode">コード情報(テストを行っているチームメンバーの名前の１部をID情報とする)</param>
		/// <remarks>
		/// コード情報は、テストを行っているチームメンバーの名前の一部をID情報とする
		/// テストプログラムでは、情報分として、クラス名、メソッド名のStackTrace情報を出力することを基本とするようになっている
		/// </remarks>
        public void Error(string ClassName, string MethodName, string strLogMSG, string strCode, Exception ex = null)
		{
			if (!log4instance.IsErrorEnabled)
			{
				return;
			}

			try
			{
				string sLogMessage = MakeLogSentence(ClassName, MethodName, strLogMSG, strCode);
				if (ex == null)
				{
					log4instance.Error(sLogMessage);
				}
				else
				{
					log4instance.Error(sLogMessage, ex);
				}
			}
			catch
			{}
		}
		#endregion

		/// <summary>
		/// エラー情報を出力可能かどうか
		/// </summary>
		/// <returns>true 可能 false 不可能</returns>
		public bool IsErrorEnabled()
		{
			return (log4instance.IsErrorEnabled);
		}

		/// <summary>
		/// クラス、メソッド分が指定されて出力したいログを作る
		/// </summary>
		/// <param name="ClassName">クラス名称</param>
		/// <param name="MethodName">メソッド名称</param>
		/// <param name="strLogMSG">ログ出力メッセージ</param>
		/// <param name="strCode">コード情報</param>
		/// <returns>作った文章</returns>
		private string MakeLogSentence(string ClassName, string MethodName, string strLogMSG, string strCode)
		{
			StringBuilder sb = new StringBuilder();

			// クラス名
			if(!String.IsNullOrEmpty(ClassName))
			{
				sb.Append(ClassName);
				sb.Append(" ");
			}
			// メソッド名
			if(!String.IsNullOrEmpty(MethodName))
			{
				sb.Append(MethodName);
				sb.Append(" ");
			}
			// コードを挿入
			if (!string.IsNullOrEmpty(strCode))
			{
				sb.Append(strCode);
				sb.Append(" ");
			}
			// 実際のログ出力情報
			if (!String.IsNullOrEmpty(strLogMSG))
			{
				sb.Append(strLogMSG);
			}

			return sb.ToString();
		}

		/// <summary>
		/// 対象メソッドを示すログを作る
		/// </summary>
		/// <param name="strLogMSG">ログ出力メッセージ</param>
		/// <param name="strCode">コード情報</param>
		/// <param name="bOutputExcetionInfo">例外</param>
		/// <returns>作った文章</returns>
		private string MakeLogSentence(string strLogMSG, string strCode,bool bOutputExcetionInfo)
		{
			//avoid DebugのStackTraceを作る
			StackTrace stackTrace;
			if (bOutputExcetionInfo)//Catch時ならStackTrace作る
			{
				// The skip counts assume fixed call depths. With an exception, frame 0 is
				// MakeLogSentence and frame 1 is the three-argument Debug/Info/Warning/Error, so
				// skipping 2 lands on that method's caller.
				stackTrace = new StackTrace(2, true);//このファイル::MakeLogSentenceから遡り に遡る の長さ
			}
			else
			{
				// Without an exception, the two-argument overload adds one more frame, so skipping
				// 3 lands on its caller. Calling the three-argument overload directly with a null
				// exception therefore reports the frame one level above the real caller.
				stackTrace = new StackTrace(3, true);//このファイル::MakeLogSentenceから遡り に遡る の長さ
			}

			int lineNumber = 0;
			// ファイルの行番號を返す
			lineNumber = stackTrace.GetFrame(0).GetFileLineNumber();
			//Methodの名称を返す
			string MethodName = stackTrace.GetFrame(0).GetMethod().Name;
			//Classの名称を返す
			string ClassName = stackTrace.GetFrame(0).GetMethod().DeclaringType.ToString();

			StringBuilder sb = new StringBuilder();
			// クラス名
			sb.Append(ClassName);
			sb.Append(" ");
			// メソッド名
			sb.Append(MethodName);
			sb.Append(" ");
			// 行
			sb.Append(lineNumber.ToString());
			sb.Append(" ");
			// コード情報を挿入
			sb.Append(strCode.ToString());
			sb.Append(" ");
			// 実際のログ出力メッセージを挿入
			sb.Append(strLogMSG);

			return sb.ToString();
		}

	}

	/// <summary>
	/// Viewerアプリケーションのログ出力クラス用
	/// </summary>
	public class Rk2Log4Viewer : Rk2LogRecord
	{
		/// <summary>
		/// Constructor
		/// </summary>
		public Rk2Log4Viewer()
		{
			// DeclaringType is fixed to Rk2Log4Viewer, not the runtime type, so a class derived
			// from this one still gets the Viewer config and logger name. The same applies to
			// every sibling class below.
			Initialize(MethodBase.GetCurrentMethod().DeclaringType);
		}
	}

	/// <summary>
	/// ScanToRaku2アプリケーションのログ出力クラス用
	/// </summary>
	public class Rk2Log4ScanToRaku2 : Rk2LogRecord
	{
		/// <summary>
		/// Constructor
		/// </summary>
		public Rk2Log4ScanToRaku2()
		{
			Initialize(MethodBase.GetCurrentMethod().DeclaringType);
		}
	}

	/// <summary>
	/// Updateアプリケーションのログ出力クラス用
	/// </summary>
	public class Rk2Log4Update : Rk2LogRecord
	{
		/// <summary>
		/// Constructor
		/// </summary>
		public Rk2Log4Update()
		{
			Initialize(MethodBase.GetCurrentMethod().DeclaringType);
		}
	}

	/// <summary>
	/// アプリケーションプリントのログ出力クラス用
	/// </summary>
	public class Rk2Log4BinderUtilityWrap : Rk2LogRecord
	{
		/// <summary>
		/// Constructor
		/// </summary>
		public Rk2Log4BinderUtilityWrap()
		{
			Initialize(MethodBase.GetCurrentMethod().DeclaringType);
		}

	}

	/// <summary>
	/// RK2用マジックデスクトップの出力クラス用
	/// </summary>
	public class Rk2Log4MagicDesktop : Rk2LogRecord
	{
		/// <summary>
		/// Constructor
		/// </summary>
		public Rk2Log4MagicDesktop()
		{
			Initialize(MethodBase.GetCurrentMethod().DeclaringType);
		}

	}

	/// <summary>
	/// RK2用スキャンtoデスクトップの出力クラス用
	/// </summary>
	public class Rk2Log4ScanToDesktop : Rk2LogRecord
	{
		/// <summary>
		/// Constructor
		/// </summary>
		public Rk2Log4ScanToDesktop()
		{
			Initialize(MethodBase.GetCurrentMethod().DeclaringType);
		}
	}
	
	/// <summary>
	/// RK2証憑貼付ツールの出力クラス用
	/// </summary>
	public class Rk2Log4CardMinder : Rk2LogRecord
	{
		/// <summary>
		/// Constructor
		/// </summary>
		public Rk2Log4CardMinder()
		{
			Initialize(MethodBase.GetCurrentMethod().DeclaringType);
		}
	}

	/// <summary>
	/// RK2_WORD_EXCELの出力クラス用
	/// </summary>
	public class Rk2Log4OfficePrint : Rk2LogRecord
	{
		/// <summary>
		/// Constructor
		/// </summary>
		public Rk2Log4OfficePrint()
		{
			Initialize(MethodBase.GetCurrentMethod().DeclaringType);
		}

	}

	/// <summary>
	/// Logger for the CheckBookData application; GetConfigPath maps this exact type to the
	/// CheckBookData file.
	/// </summary>
	public class Rk2Log4CheckBookData : Rk2LogRecord
	{
		/// <summary>
		/// Constructor
		/// </summary>
		public Rk2Log4CheckBookData()
		{
			Initialize(MethodBase.GetCurrentMethod().DeclaringType);
		}

	}


}
