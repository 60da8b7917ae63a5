/*
 * Wraps System.IO file and folder operations with retries, unique naming and fixed work folders
 * under the user's temp and roaming application data paths. Most writes go through retrying
 * wrappers (CreateDirectory, CreateFile, OpenFileStream, DeleteFile, CopyFile, MoveFile), which
 * take their attempt count and pause from ApplicationConfig.FA_RETRY_COUNT and FA_RETRY_INTERVAL.
 * The work-folder getters combine the roots tempPath and tempPathForEditFile with a subfolder and
 * pass the result to naming helpers. Those helpers loop over random, timestamp or numbered names
 * until one is unused. SaveUpdateXML and ReplaceFile swap files through .new and .old siblings,
 * and LoadXml falls back to the .old copy. Error handling differs by method: some log and return
 * -1, 0, empty, null or false, and others rethrow after their retries.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using log4net;
using Common.Library.Setting;
using Dorbetra.Common.Library;
using DORBETRA = Dorbetra.Common.Library.IO;
using SWC = System.Windows.Controls;

namespace Common.Library
	{
	/// <summary>
	/// ファイル、フォルダ操作に関する静的クラスです。
	/// </summary>
	[Serializable]
	public partial class IOHelper
		{

		#region class private field declaration

		/// <sumarry>
		/// ログ出力クラス
		/// </sumarry>
		private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		/// <summary>
		/// デスクトップ標準の作業用ローカルパス
		/// </summary>
		private static readonly string tempPath = Path.GetTempPath() + @"TELDANEX\MagicDesktop\";
		/// <summary>
		/// 編集モードの作業用ローカルパス
		/// </summary>
		private static readonly string tempPathForEditFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), @"TELDANEX\MagicDesktop");

		#endregion

		#region インスタンスメソッド

		#region ファイル操作メソッド

		/// <summary>
		/// ファイルサイズ取得
		/// </summary>
		/// <param name="path">ファイルパス</param>
		/// <returns>ファイルサイズ</returns>
		public static long FileLength(string path)
			{
			// Any failure becomes -1, including a missing file or a directory path, where
			// FileInfo.Length throws. Callers must therefore treat a negative value as an unknown
			// size.
			try
				{
				var fi = new System.IO.FileInfo(path);
				return fi.Length;
				}
			catch (System.Exception e)
				{
				var m = e.Message;
				return -1;
				}
			}


		/// <summary>
		/// ディスク空き容量チェック
		/// </summary>
		/// <param name="minSize">チェックサイズ</param>
		/// <param name="drive">ドライブ名</param>
		/// <returns>1:正常 0:準備未完 -1:異常</returns>
		public static int CheckDiskFreeSpace(long minSize, string drive)
			{
			// Returns 1 when the drive is ready and AvailableFreeSpace is at least minSize, and -1
			// when it is below. It returns 0 when the drive is not ready or any step throws; an
			// empty drive string fails in Substring and lands in the catch as 0.
			try
				{
				//引数でドライブ文字以外が入ってきた時の対策（とりあえず先頭1文字だけ取る）
				string d = drive.Substring(0, 1);

				// Only the first character is used, so "C:\work" becomes "C", which DriveInfo
				// accepts as a drive letter.
				DriveInfo di = new DriveInfo(d);
				if (di.IsReady == true)
					{
					//空き容量
					long iVolumeSize = di.AvailableFreeSpace;

					//空き容量が少ない時
					if (iVolumeSize < minSize)
						{
						// AvailableFreeSpace is the space available to the current user, which can
						// be smaller than the drive's total free space when disk quotas apply.
						logger.Warn("ディスクの空き容量が不足してます。");
						return -1;
						}

					//OK
					return 1;
					}
				else
					{
					//準備が完了していない
					logger.Warn("ドライブの準備ができていません。[" + drive + "]");
					return 0;
					}

				}
			catch (System.Exception ex)
				{
				logger.Error("ディスク空き領域の取得でエラーが発生しました。[" + drive + "]" + ex.Message);
				return 0;
				}
			}

		/// <summary>
		/// 拡張子文字列を取得
		/// </summary>
		/// <param name="path">ファイルパス</param>
		/// <returns>文字列</returns>
		public static string GetExtensionString(string path)
			{
			try
				{
				// The result keeps the leading dot, e.g. "dir\b.txt" gives ".txt". A name without
				// an extension gives an empty string, and a null path returns null without
				// reaching the catch.
				return Path.GetExtension(path);
				}
			catch (System.Exception ex)
				{
				logger.Error("拡張子の取得でエラーが発生しました。[" + path + "]" + ex.Message);
				return string.Empty;
				}
			}

		/// <summary>
		/// ディレクトリを削除します。
		/// </summary>
		/// <param name="dirPath">削除対象のディレクトリパス</param>
		public static void DeleteLocalDirectory(string dirPath)
			{
			// パスが無い場合は処理しない。
			if (string.IsNullOrEmpty(dirPath) || !Directory.Exists(dirPath))
				{
				// An empty or absent path is a no-op, so cleanup code may call this
				// unconditionally.
				return;
				}

			// Up to three recursive deletes are tried: a plain one, one after clearing read-only
			// flags throughout the tree, and one after a 100 ms pause. Every failure is only
			// logged, so the method never throws and the directory may still exist on return.
			try
				{
				// 一度何もせずに削除する。
				Directory.Delete(dirPath, true);
				}
			catch (Exception e)
				{
				// 例外発生時はディレクトリの削除を試みる。
				// 例外をもみ消すことが目的の１つなので、Exceptionは例外通知しない。
				logger.Error("シリアライズの失敗 [" + e.Message + "]", e);

				try
					{
					// ReadOnlyのファイルがあると消すことが出来ないので、削除できるようにする。
					var d = new DirectoryInfo(dirPath);
					// Directory.Delete fails on read-only entries, so the flags of the directory
					// and everything below it are reset before the second attempt.
					RemoveReadonlyAttribute(d);
					// 削除を再度実行
					Directory.Delete(dirPath, true);
					}
				catch (Exception e2)
					{
					logger.Error("シリアライズの失敗 [" + e2.Message + "]", e2);

					try
						{
						// A fixed wait gives a process still holding a handle inside the tree time
						// to release it before the final attempt.
						System.Threading.Thread.Sleep(100);
						Directory.Delete(dirPath, true);
						}
					catch (Exception ex)
						{
						logger.Error("シリアライズの失敗 [" + ex.Message + "]", ex);
						}
					}

				}
			}

		/// <summary>
		/// ファイルを削除します。
		/// </summary>
		/// <param name="path">削除対象のファイルパス</param>
		public static void DeleteFile(string path)
			{

			//引数のファイルが存在しない時
			if (File.Exists(path) == false) { return ; }

			// After the first failure the delete is retried FA_RETRY_COUNT times,
			// FA_RETRY_INTERVAL ms apart. With the defaults 2 and 100 that is at most three
			// attempts over about 200 ms. With a count of 0 no retry runs and the first exception
			// is not rethrown.
			try
				{
				// ファイル削除
				File.Delete(path);
				}
			catch (System.Exception e)
				{
				// 設定ファイルからリトライ設定を取得
				int cnt = ApplicationConfig.FA_RETRY_COUNT;
				int interval = ApplicationConfig.FA_RETRY_INTERVAL;

				for (int i = 0; i < cnt; i++)
					{
					// リトライインターバル分待機
					System.Threading.Thread.Sleep(interval);
					try
						{
						// 再度ファイル削除実施
						File.Delete(path);
						}
					catch (System.Exception ex)
						{
						logger.Warn($"ファイル削除リトライ {i + 1}回目失敗:{e.ToString()}");
						// Earlier retry failures fall through to the next wait; only a failure on
						// the last retry escapes to the caller.
						if (i < cnt - 1)
							{// まだリトライ回数が残っている場合
							continue;
							}
						throw ex;
						}
					}
				}
			}

		/// <summary>
		/// Readonly属性を外す
		/// </summary>
		/// <param name="path">削除対象のファイルorディレクトリパス</param>
		public static void RemoveReadonlyAttribute(string path)
			{
			// A path that names neither an existing file nor an existing directory is ignored
			// without error.
			if (File.Exists(path) == true)
				{
				FileInfo fi = new FileInfo(path);
				RemoveReadonlyAttribute(fi);
				}
			else if (Directory.Exists(path) == true)
				{
				DirectoryInfo di = new DirectoryInfo(path);
				RemoveReadonlyAttribute(di);
				}
			}

		/// <summary>
		/// ファイルの更新日時を取得する。
		/// </summary>
		/// <param name="path">ファイルパス</param>
		/// <returns>更新日時</returns>
		public static DateTime GetFileLastWriteTime(string path)
			{
			// DateTime.MinValue is returned for a path that is not an existing file.
			DateTime result = DateTime.MinValue;

			if (File.Exists(path) == true)
				{
				// check exclusive lock
				using (var fs = OpenFileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
					{
					}
				// Execution reaches here only after the file opened for reading while letting
				// others only read, so no other handle could be writing it. If the file is locked,
				// OpenFileStream retries and then throws instead of a time being returned.
				result = File.GetLastWriteTime(path);
				}
			return result;
			}

		/// <summary>
		/// 作業ローカルフォルダを作成する。
		/// </summary>
		/// <param name="prefix">識別子</param>
		/// <param name="suffix">拡張子</param>
		/// <returns></returns>
		public static string CreateTempDir(string prefix = null, string suffix = null)
			{
			// result starts as the temp root and is replaced by the folder that gets created,
			// which is the value returned.
			string result = Path.GetTempPath();

			bool exit = false;
			while (!exit)
				{
				var basedir = Path.Combine(result, "TELDANEX", "MagicDesktop");
				// The name is the DateTime.ToBinary value of the current time in hexadecimal,
				// optionally wrapped as prefix.name.suffix. For example, prefix "job" and suffix
				// "tmp" give "job.<hex>.tmp" under the temp work root.
				var filename = System.Convert.ToString(DateTime.Now.ToBinary(), 16);
				if (prefix != null)
					filename = prefix + "." + filename;
				if (suffix != null)
					filename = filename + "." + suffix;
				var path = Path.Combine(basedir, filename);

				if (Directory.Exists(path))
					{
					// A taken name means the clock value has not advanced yet. A 10 ms pause lets
					// the next timestamp differ before the name is rebuilt.
					System.Threading.Thread.Sleep(10);
					continue;
					}
				else
					{
					// The path is registered with LastDirectoryFile.Instance() before
					// CreateDirectory runs, so the registration has already happened if creation
					// throws after its retries.
					LastDirectoryFile.Instance().SetDirectory(path);
					CreateDirectory(path);
					result = path;
					exit = true;
					}
				}


			return result;
			}

		/// <summary>
		/// 共通フォルダ配下のDataAccessフォルダの作業用パスを返す
		/// </summary>
		/// <returns></returns>
		public static string GetWorkPathForMDDataAccess()
			{
			// Path.GetTempPath ends with a separator, so plain concatenation forms the
			// tempPath-based DataAccess path with a trailing backslash.
			// CreateGuidFileForMDDataAccess appends to that trailing backslash.
			return tempPath + @"DataAccess\";
			}

		/// <summary>
		/// 共通のテンポラリフォルダ配下に作業用ランダム名フォルダを作成する。
		/// </summary>
		/// <returns>フォルダＩＦ</returns>
		public static DirectoryInfo CreateTempFolderForMDDataAccess()
			{
			// The DataAccess folder need not exist beforehand, because DirectoryInfo.Create inside
			// CreateDirectory also creates missing parents.
			return CreateFolderOfRandomName(GetWorkPathForMDDataAccess(), null);
			}

		/// <summary>
		/// 共通のテンポラリフォルダ配下にGUID名フォルダを作成する。
		/// </summary>
		/// <returns>フォルダＩＦ</returns>
		public static DirectoryInfo CreateTempFolderNameForMDDataAccess()
			{
			// Unlike CreateTempFolderForMDDataAccess, this returns a path that did not exist when
			// checked and does not create it.
			return CreateUniqueFolderName(GetWorkPathForMDDataAccess(), null);
			}
		/// <summary>
		/// 共通のテンポラリフォルダ配下にGUID名ファイルを作成する。
		/// </summary>
		/// <param name="extension">拡張子[省略可]</param>
		/// <param name="addpath">追加パス[省略可]</param>
		/// <returns>ファイルＩＦ</returns>
		public static FileInfo CreateGuidFileForMDDataAccess(string extension, string addpath, string settingfilename)
			{
			// addpath is concatenated after the trailing backslash, so it must be a relative
			// subpath without a leading separator. settingfilename is the preferred name; numbered
			// variants are tried when it is taken.
			return CreateFileOfSetName(GetWorkPathForMDDataAccess() + addpath, extension, settingfilename);
			}



		/// <summary>
		/// 共通フォルダ配下のScanToDesktopフォルダの作業用パスを返す
		/// </summary>
		/// <returns></returns>
		public static string GetWorkPathForMDScanToDesktop()
			{
			// This path has no trailing separator, unlike the DataAccess path, and the folder is
			// not created here.
			return Path.Combine(tempPath, "ScanToDesktop");
			}

		/// <summary>
		/// 共通のテンポラリフォルダ配下に作業用ランダム名フォルダを作成する。
		/// </summary>
		/// <returns>フォルダＩＦ</returns>
		public static DirectoryInfo CreateTempFolderMDScanToDesktop()
			{
			return CreateFolderOfRandomName(GetWorkPathForMDScanToDesktop(), null);
			}


		/// <summary>
		/// 編集モード用の作業用ローカルパスを返す
		/// </summary>
		/// <returns></returns>
		private static string GetWorkPathForEditFile()
			{
			// Edit-mode work folders sit under the roaming application data folder, not under the
			// temp path used by the other work folders.
			return Path.Combine(tempPathForEditFile, "EditFile");
			}

		/// <summary>
		/// 編集モード用の作業用ローカルフォルダを作成する。
		/// </summary>
		/// <returns>フォルダＩＦ</returns>
		public static DirectoryInfo CreateTempFolderEditFile()
			{
			// Each call creates a new randomly named subfolder under EditFile, creating EditFile
			// itself if needed.
			return CreateFolderOfRandomName(GetWorkPathForEditFile(), null);
			}


		/// <summary>
		/// 共通フォルダ配下のImageFileフォルダの作業用パスを返す
		/// </summary>
		/// <returns></returns>
		public static string GetWorkPathForImageFile()
			{
			// This is the only work-path getter that creates its folder before returning it.
			string path = Path.Combine(tempPath, "ImageFile");

			if (!Directory.Exists(path))
				{
				CreateDirectory(path);
				}
			return path;
			}


		/// <summary>
		/// 共通フォルダ配下のExportFileフォルダの作業用パスを返す
		/// </summary>
		/// <returns></returns>
		public static string GetWorkPathForExportMaterials()
			{
			return Path.Combine(tempPath, "ExportFile");
			}

		/// <summary>
		/// 共通のテンポラリフォルダ配下に作業用ランダム名フォルダを作成する。
		/// </summary>
		/// <returns>フォルダＩＦ</returns>
		public static DirectoryInfo CreateTempFolderForExport()
			{
			// Each call yields a fresh random subfolder under ExportFile, so separate calls never
			// get the same existing folder.
			return CreateFolderOfRandomName(GetWorkPathForExportMaterials(), null);
			}
		/// <summary>
		/// 指定されたフォルダに指定名のファイルを作成する
		/// （プロジェクト外）
		/// </summary>
		/// <param name="basepath">親フォルダ</param>
		/// <param name="extension">拡張子</param>
		/// <returns>作成したファイルのＩＦ</returns>
		public static FileInfo CreateFileOfSetName(string basepath, string extension, string settingfilename)
			{
			// Attempt 0 uses settingfilename, with its extension replaced when extension is set,
			// and later attempts append _i. For example, "report.txt" with extension "csv" tries
			// report.csv, then report_1.csv and report_2.csv. With no extension it tries
			// report.txt, then report_1.txt.
			for (int i = 0; i < Int32.MaxValue; i++)
				{
				// ファイル名を取得する
				string filename = settingfilename;
				if (!string.IsNullOrEmpty(extension))
					{
					if (i == 0)
						{
						filename = Path.ChangeExtension(filename, extension);
						}
					else
						{
						// The numbered form puts extension after a literal dot, so "csv" gives
						// report_1.csv.
						filename = string.Format("{0}_{1}.{2}", Path.GetFileNameWithoutExtension(filename), i, extension);
						}
					}
				else if (i > 0)
					{
					filename = string.Format("{0}_{1}{2}", Path.GetFileNameWithoutExtension(filename), i, Path.GetExtension(filename));
					}
				// パスを生成する
				string path = Path.Combine(basepath, filename);
				logger.Debug(System.Reflection.MethodBase.GetCurrentMethod() + "[" + path + "]");
				// ファイルの存在チェック
				var fileinfo = new FileInfo(path);
				// ファイル作成があるのでフォルダには存在チェックは不要
				if (!fileinfo.Exists)
					{
					// ファイルを作成する
					CreateFile(fileinfo).Close();

					// The empty file created above stays on disk to reserve the name, and its
					// stream is already closed. The caller gets the FileInfo and opens the file
					// itself.
					return fileinfo;
					}
				}
			// null is reached only after every index up to Int32.MaxValue - 1 is taken.
			return null;
			}

		/// <summary>
		/// 指定されたフォルダにランダム名ファイルを作成する
		/// （プロジェクト外）
		/// </summary>
		/// <param name="basepath">作成するフォルダ</param>
		/// <param name="extension">拡張子</param>
		/// <returns>作成したファイルのファイルパス</returns>
		public static string CreateUniqueFile(string basepath, string extension = null)
			{
			// The hexadecimal timestamp is the base name. CreateFileOfSetName adds _1, _2 and so
			// on if that name already exists.
			string file = System.Convert.ToString(DateTime.Now.ToBinary(), 16);
			FileInfo finfo = CreateFileOfSetName(basepath, extension, file);
			return finfo.FullName;
			}

		/// <summary>
		/// 指定されたフォルダを作成する
		/// （プロジェクト外）
		/// </summary>
		/// <param name="basepath">作成するフォルダ</param>
		/// <returns>作成したフォルダのフォルダＩＦ</returns>
		public static DirectoryInfo CreateFolderOfSetName(string basepath)
			{
			// An existing folder is returned as it is with no suffix, so repeated calls with one
			// path give the same folder.
			logger.Debug(System.Reflection.MethodBase.GetCurrentMethod() + "[" + basepath + "]");
			var d = new DirectoryInfo(basepath);
			if (!d.Exists)
				{
				// フォルダを作成する
				CreateDirectory(d);
				return d;
				}
			return d;
			}

		/// <summary>
		/// 指定されたフォルダを作成する（推奨ではありません）
		/// 存在していればサフィクスを付けた名前で新規に作成します。
		/// （プロジェクト外）
		/// </summary>
		/// <param name="basepath">作成するフォルダ（サフィクス無し）</param>
		/// <returns>実際に作成したフォルダ名（サフィクス付き？）フォルダＩＦ</returns>
		public static DirectoryInfo CreateFolderOfSetNameEx(string basepath)
			{
			logger.Debug(System.Reflection.MethodBase.GetCurrentMethod() + "[" + basepath + "]");
			var d = new DirectoryInfo(basepath);
			if (!d.Exists)
				{
				// フォルダを作成する
				CreateDirectory(d);
				return d;
				}
			// フォルダ名_のフォルダ名を作る
			for (int i = 1; i < Int32.MaxValue; i++)
				{
				// Suffixes start at 1: if "C:\out\data" exists, "C:\out\data_1" is tried, then
				// "C:\out\data_2", until one is missing.
				d = new DirectoryInfo(string.Format("{0}_{1}", basepath, i));
				if (!d.Exists)
					{
					// フォルダを作成する
					CreateDirectory(d);
					return d;
					}
				}
			return null;
			}

		/// <summary>
		/// 指定されたフォルダにランダム名フォルダを作成する
		/// （プロジェクト外）
		/// </summary>
		/// <param name="basepath">親フォルダ</param>
		/// <param name="extension">拡張子</param>
		/// <returns>作成したフォルダのフォルダＩＦ</returns>
		public static DirectoryInfo CreateFolderOfRandomName(string basepath, string extension)
			{
			// The loop has no limit and ends only when a random name is not yet a directory. A
			// creation failure after retries propagates from CreateDirectory.
			do
				{
				// ランダムなファイル名を取得する
				string filename = System.IO.Path.GetRandomFileName();
				if (!string.IsNullOrEmpty(extension))
					{
					// GetRandomFileName returns a name like "abcdefgh.xyz", so ChangeExtension
					// replaces its random extension instead of adding a second one.
					filename = System.IO.Path.ChangeExtension(filename, extension);
					}
				// パスを生成する
				string path = System.IO.Path.Combine(basepath, filename);
				logger.Debug(System.Reflection.MethodBase.GetCurrentMethod() + "[" + path + "]");
				// ファイルの存在チェック
				var d = new DirectoryInfo(path);
				// ファイル作成があるのでフォルダには存在チェックは不要
				if (!d.Exists)
					{
					// フォルダを作成する
					CreateDirectory(d);
					return d;
					}
				} while (true);
			}
		/// <summary>
		/// ランダムなフォルダ名を返す
		/// （プロジェクト外）
		/// </summary>
		/// <param name="basepath">親フォルダ</param>
		/// <param name="extension">拡張子</param>
		/// <returns>作成したフォルダのフォルダＩＦ</returns>
		public static DirectoryInfo CreateUniqueFolderName(string basepath, string extension)
			{
			// Same naming as CreateFolderOfRandomName, but nothing is created; the returned
			// DirectoryInfo names a path that did not exist when checked.
			do
				{
				// ランダムなファイル名を取得する
				string filename = Path.GetRandomFileName();
				if (!string.IsNullOrEmpty(extension))
					{
					filename = Path.ChangeExtension(filename, extension);
					}
				// パスを生成する
				string path = Path.Combine(basepath, filename);
				logger.Debug(System.Reflection.MethodBase.GetCurrentMethod() + "[" + path + "]");
				// ファイルの存在チェック
				var d = new DirectoryInfo(path);
				// ファイル作成があるのでフォルダには存在チェックは不要
				if (!d.Exists)
					{
					// フォルダを返却する
					return d;
					}
				} while (true);
			}

		/// <summary>
		/// 指定したファイルの存在チェック
		/// </summary>
		/// <param name="filePath">ファイルパス</param>
		/// <returns>true:存在、false:存在しない</returns>
		public static bool ExistFile(string filePath)
			{
			return File.Exists(filePath);
			}

		/// <summary>
		/// 指定されたディレクトリ以下のファイルパス一覧を取得する
		/// </summary>
		/// <param name="path">パス</param>
		/// <returns>ファイルパスリスト</returns>
		public static List<string> GetFilePathList(string path)
			{
			// Collects the files directly in path and those in each immediate subdirectory; deeper
			// levels are not visited. A missing path yields an empty list.
			var result = new List<string>();

			if (!Directory.Exists(path)) { return result; }

			string[] my_files;
			try
				{
				my_files = Directory.GetFiles(path, "*.*", SearchOption.TopDirectoryOnly);
				result.AddRange(my_files);
				}
			catch (Exception e)
				{
				logger.Warn("GetFilePathList() GetFilesでエラーが発生しました。", e);
				logger.WarnFormat("path={0}", path);
				}

			string[] my_dirs;
			try
				{
				my_dirs = Directory.GetDirectories(path);
				}
			catch (Exception e)
				{
				logger.Warn("GetFilePathList() GetDirectoriesでエラーが発生しました。", e);
				logger.WarnFormat("path={0}", path);
				// If the subdirectories cannot be listed, the top-level files gathered so far are
				// returned.
				return result;
				}

			foreach (string my_dir in my_dirs)
				{
				// A failure in one subdirectory is logged and skipped. The list may then be
				// partial with no error reaching the caller.
				try
					{
					my_files = Directory.GetFiles(my_dir, "*.*", SearchOption.TopDirectoryOnly);
					if (my_files != null)
						result.AddRange(my_files);
					}
				catch (Exception e)
					{
					logger.Warn("GetFilePathList() GetFilesでエラーが発生しました。", e);
					logger.WarnFormat("directory={0}", my_dir);
					}
				}
			
			return result;
			}

		/// <summary>
		/// ディレクトリ配下のファイル一覧を昇順で取得する
		/// </summary>
		/// <param name="dirPath">対象ディレクトリのパス</param>
		/// <param name="isFullPath">フルパスで返却するか</param>
		/// <returns>ファイル配列</returns>
		public static List<string> GetSubFiles(string dirPath, bool isFullPath)
			{
			var files = new List<string>();
			// Directory.GetFiles throws for a missing or inaccessible directory, and unlike
			// GetFilePathList nothing is caught here.
			string[] result = Directory.GetFiles(dirPath);
			if (isFullPath == false)
				{
				for (int i = 0; i < result.Length; i++)
					{
					result[i] = Path.GetFileName(result[i]);
					}
				}

			files.AddRange(result);
			// The sort runs after names are stripped, so entries are ordered by file name or by
			// full path depending on isFullPath. It uses the default culture-sensitive string
			// comparison.
			files.Sort();
			return files;
			}

		/// <summary>
		/// ディレクトリの存在チェック
		/// </summary>
		/// <param name="dirPath">チェック対象のディレクトリパス</param>
		/// <returns>true:存在、false:存在しない</returns>
		public static bool ExistDirectory(string dirPath)
			{
			return Directory.Exists(dirPath);
			}

		/// <summary>
		/// ディレクトリ配下のディレクトリ一覧を取得する
		/// </summary>
		/// <param name="dirPath">対象ディレクトリのパス</param>
		/// <param name="isFullPath">フルパスで返却するか</param>
		/// <returns>ディレクトリのリスト</returns>
		public static List<string> GetSubDirectories(string dirPath, bool isFullPath)
			{
			var directories = new List<string>();
			string[] result = Directory.GetDirectories(dirPath);
			if (isFullPath == false)
				{
				for (int i = 0; i < result.Length; i++)
					{
					// Relative names come from removing dirPath plus a backslash, so dirPath must
					// carry no trailing separator. For example, "C:\w" with child "C:\w\01" gives
					// "01". The list is not sorted.
					result[i] = result[i].Replace(dirPath + @"\", string.Empty);
					}
				}

			directories.AddRange(result);
			return directories;
			}

		/// <summary>
		/// 同一ディレクトリ内で一意な、"連番＋入力ファイルの拡張子"を返す。
		/// 9999を上限とする
		/// </summary>
		/// <param name="filePath">拡張子取得対象のファイルのパス</param>
		/// <param name="parentDirPath">検索対象のディレクトリのパス</param>
		/// <param name="seqColNum">連番の桁数</param>
		/// <returns></returns>
		public string GetNewFileName(string filePath, string parentDirPath, int seqColNum)
			{
			// seqColNum zeros form a custom numeric format: 4 gives "0000", so i.ToString("0000")
			// turns 1 into "0001".
			var fileName = string.Empty;
			int i;
			for (i = 0; i < seqColNum; i++)
				{
				fileName += "0";
				}

			// ディレクトリ内全ファイルの、拡張子なしファイル名のリストを作成する
			List<string> filesInDir = GetSubFiles(parentDirPath, false);
			List<string> filesName = new List<string>();

			foreach (var file in filesInDir)
				{
				// Extensions are dropped from existing names, so "0001.xml" blocks number 0001 for
				// a file of any extension.
				filesName.Add(System.IO.Path.GetFileNameWithoutExtension(file));
				}

			// 空いている連番があれば、連番＋拡張子のファイル名を返す
			for (i = 1; i < Math.Pow(10, seqColNum); i++)
				{
				// Numbers run from 1 to 10^seqColNum - 1, so four digits give 0001 through 9999.
				// With seqColNum 0 the loop never runs and null is returned.
				string sqlFileName = i.ToString(fileName);
				if (!filesName.Contains(sqlFileName))
					{
					// The extension comes from filePath. For "a\query.sql", when 0001 and 0002 are
					// taken, the result is "0003.sql".
					return sqlFileName + System.IO.Path.GetExtension(filePath);
					}
				}

			/* 9999までに拡張子付きファイル名リストの空きが無かった場合、
			 * nullを返す為、呼出し元で戻り値判別の実装が必要 */
			return null;
			}

		/// <summary>
		/// XDocumentのローダ
		/// </summary>
		/// <param name="filePath">ファイルパス</param>
		/// <param name="isPreserveWhitespace">スペースをそのまま残す場合、true</param>
		/// <returns>XDocument</returns>
		public XDocument LoadXml(string filePath, bool isPreserveWhitespace)
			{
			// When filePath is missing, the sibling with extension .old is read instead; this is
			// the copy SaveUpdateXML leaves during its swap. null means neither file exists, and
			// XML that is not well-formed makes XDocument.Load throw.
			string tmppath = filePath;
			if (!File.Exists(filePath))
				{
				tmppath = Path.ChangeExtension(filePath, ".old");
				if (!File.Exists(tmppath))
					{
					return null;
					}
				}
			if (isPreserveWhitespace)
				{
				return XDocument.Load(tmppath, LoadOptions.PreserveWhitespace);
				}

			return XDocument.Load(tmppath);
			}


		/// <summary>
		/// アップデートxmlファイル保存（上書き保存）
		/// </summary>
		/// <param name="stringxmldata">XML文字列データ</param>
		/// <returns>true:保存できた場合</returns>
		public static bool SaveUpdateXML(string stringxmldata)
			{
			// Replacement runs in four steps: write the .new sibling, delete any .old, move the
			// current file to .old, then move .new into place. At every point either the target or
			// its .old copy exists for LoadXml to read.
			try
				{
				// フォルダ生成
				string folderPath = GetUpdateXMLFilePath();
				if (!Directory.Exists(folderPath))
					{
					CreateDirectory(folderPath);
					}
				// The file name is appended after a literal backslash, because
				// GetUpdateXMLFilePath returns no trailing separator.
				folderPath += @"\MagicUpdate.XML";

				//XML Copy
				if (File.Exists(folderPath))
					{
					// ChangeExtension swaps the ".XML" extension, so both siblings sit in the same
					// folder under the same base name.
					string newPath = Path.ChangeExtension(folderPath, ".new");
					string oldPath = Path.ChangeExtension(folderPath, ".old");

					//Delete .old / Rename / Move
					var sw = new StreamWriter(newPath);
					sw.Write(stringxmldata);
					sw.Close();

					// 失敗してもいいので消す
					DeleteFile(oldPath);

					// MoveFile runs here without forcedelete, and File.Move fails when the
					// destination exists, which is why .old is deleted first. The .old copy
					// remains after a successful swap.
					MoveFile(folderPath, oldPath);
					MoveFile(newPath, folderPath);
					}
				else
					{
					// StreamWriter(path) truncates any existing file and writes UTF-8 without a
					// byte order mark, the same as the .new branch.
					var sw = new StreamWriter(folderPath);
					sw.Write(stringxmldata);
					sw.Close();
					}

				}
			catch (UnauthorizedAccessException e)
				{
				// Access-denied errors reach the caller. Any other failure, including a move that
				// still fails after its retries, is reported only as false.
				throw e;
				}
			catch
				{
				return false;
				}

			return true;
			}
		/// <summary>
		/// XMLファイルの格納フォルダパスを返す
		/// </summary>
		/// <returns></returns>
		public static string GetUpdateXMLFilePath()
			{
			return tempPath + @"MagicUpdate";
			}

		/// <summary>
		/// ファイルコピー(退避リトライ対応版)
		/// </summary>
		/// <param name="srcfilepath">コピー元ファイルパス</param>
		/// <param name="tgtfilepath">コピー先ファイルパス</param>
		/// <param name="overwrite">上書きの可否</param>
		public static void CopyFile(string srcfilepath, string tgtfilepath, bool overwrite = false)
			{
			// Up to FA_RETRY_COUNT + 2 attempts are made, with i running from 0 to cnt + 1. With
			// the default count 2 that is four copies, with a 100 ms wait after each of the first
			// three failures.
			int cnt = ApplicationConfig.FA_RETRY_COUNT;
			int interval = ApplicationConfig.FA_RETRY_INTERVAL;

			for (int i = 0; i <= cnt + 1; i++)
				{
				Exception error = null;
				try
					{
					// Without overwrite, an existing target raises IOException, which is retried
					// like any other I/O failure and thrown at the end.
					File.Copy(srcfilepath, tgtfilepath, overwrite);
					break;
					}
				catch (UnauthorizedAccessException e)
					{
					logger.Error(string.Format("ファイルコピー失敗 {0}回目:{1}", i + 1, e.Message));
					error = e;
					continue;
					}
				catch (System.IO.IOException e)
					{
					logger.Error(string.Format("ファイルコピー失敗 {0}回目:{1}", i + 1, e.Message));
					error = e;
					continue;
					}
				finally
					{
					// The finally block runs on both continue and break. After a stored failure it
					// waits FA_RETRY_INTERVAL, or on the last index throws. Only
					// UnauthorizedAccessException and IOException are stored, so other exception
					// types propagate at once without retry.
					if (error != null)
						{
						if (i == cnt + 1)
							{
							throw error;
							}
						System.Threading.Thread.Sleep(interval);
						}
					}
				}
			}

		/// <summary>
		/// ファイル移動(退避リトライ対応版)
		/// </summary>
		/// <param name="tgtfilepath">移動対象ファイルパス</param>
		/// <param name="newfilepath">移動先ファイルパス</param>
		///<param name="forcedelete">移動先同名ファイル削除要否</param>
		public static void MoveFile(string tgtfilepath, string newfilepath, bool forcedelete)
			{
			// Uses the same retry shape as CopyFile: FA_RETRY_COUNT + 2 attempts with waits
			// between them, retrying only UnauthorizedAccessException and IOException.
			int cnt = ApplicationConfig.FA_RETRY_COUNT;
			int interval = ApplicationConfig.FA_RETRY_INTERVAL;

			for (int i = 0; i <= cnt + 1; i++)
				{
				Exception error = null;
				try
					{
					// File.Move throws when the destination exists, so forcedelete removes it
					// first, with DeleteFile's own retries running inside each attempt. A missing
					// source raises FileNotFoundException, an IOException, so it is retried until
					// the attempts run out.
					if (forcedelete && File.Exists(newfilepath))
						{
						DeleteFile(newfilepath);
						}

					File.Move(tgtfilepath, newfilepath);
					break;
					}
				catch (UnauthorizedAccessException e)
					{
					logger.Error(string.Format("ファイル変名失敗 {0}回目:{1}", i + 1, e.Message));
					error = e;
					continue;
					}
				catch (System.IO.IOException e)
					{
					logger.Error(string.Format("ファイル変名失敗 {0}回目:{1}", i + 1, e.Message));
					error = e;
					continue;
					}
				finally
					{
					if (error != null)
						{
						if (i == cnt + 1)
							{
							throw error;
							}
						System.Threading.Thread.Sleep(interval);
						}
					}
				}
			}

		/// <summary>
		/// ファイル移動(退避リトライ対応版)
		/// </summary>
		/// <param name="tgtfilepath">移動対象ファイルパス</param>
		/// <param name="newfilepath">移動先ファイルパス</param>
		public static void MoveFile(string tgtfilepath, string newfilepath)
			{
			// Without forcedelete, an existing destination makes every attempt fail and the last
			// IOException is thrown.
			MoveFile(tgtfilepath, newfilepath, false);
			}

		/// <summary>
		/// ファイル入替え
		/// </summary>
		/// <param name="srcfilepath">入替え先ファイルパス</param>
		/// <param name="newfilepath">入替え元ファイルパス</param>
		/// <param name="ignore_srcfilemove_error">入替え元ファイルの退避に失敗しても入替え元ファイルのコピーとリネームを実行する場合はtrue</param>
		public static void ReplaceFile(string srcfilepath, string newfilepath, bool ignore_srcfilemove_error = true)
			{
			// The siblings are formed by appending rather than replacing the extension: "app.dll"
			// uses "app.dll.new" and "app.dll.old".
			string tgtfilepath = srcfilepath + ".new";
			string oldfilepath = srcfilepath + ".old";

			// 新ファイルコピー（.new）
			try
				{
				// Step one copies the replacement next to the target. If that fails, the partial
				// .new file is removed where possible and the copy error is rethrown, leaving the
				// original untouched.
				CopyFile(newfilepath, tgtfilepath, true);
				}
			catch(System.Exception)
				{
				// エラーが発生してもできるだけ削除を試行
				try
					{
					DeleteFile(tgtfilepath);
					}
				catch(System.Exception)
					{
					}

				throw;
				}

			// 既存ファイル退避（.old）
			try
				{
				// Step two moves the current file to .old, deleting any stale .old first. When the
				// target does not exist yet, this fails after its retries; with the default
				// ignore_srcfilemove_error the new file is installed anyway.
				MoveFile(srcfilepath, oldfilepath, true);
				}
			catch(System.Exception)
				{
				if(!ignore_srcfilemove_error)
					{
					throw;
					}
				}

			// 新ファイル登録
			try
				{
				// Step three moves .new into place. On failure the .old file is moved back, any
				// error in that restore is swallowed, and the original exception is rethrown.
				MoveFile(tgtfilepath, srcfilepath, false);
				}
			catch(System.Exception)
				{
				// 退避に成功した場合は退避ファイルを復活させる
				try
					{
					MoveFile(oldfilepath, srcfilepath, false);
					}
				catch(System.Exception)
					{
					}

				throw;
				}
				

			// 退避ファイル削除（退避ファイルが存在しない場合は何もしない）
			DeleteFile(oldfilepath);
			}


		/// <summary>
		/// パス連結
		/// </summary>
		/// <param name="path1">パス１</param>
		/// <param name="path2">パス２</param>
		/// <returns>パスの結果</returns>
		public string CombinePath(string path1, string path2)
			{
			return Path.Combine(path1, path2);
			}

		/// <summary>
		/// 同一ディレクトリ内で一意な、"連番"を返す。
		/// 9999を上限とする
		/// </summary>
		/// <param name="parentDirPath">検索対象のディレクトリのパス</param>
		/// <param name="seqColNum">連番の桁数</param>
		/// <param name="childrenPath">検索対象に含める追加のフォルダパス</param>
		/// <returns>サブディレクトリのパス</returns>
		public string GetNewDirectoryName(string parentDirPath, string prefix, int seqColNum, List<string> childrenPath)
			{
			// Works like GetNewFileName, but for folder names made of prefix plus a zero-padded
			// number. For example, prefix "P" and seqColNum 3 give "P001", "P002" and so on.
			var dirName = string.Empty;
			int i;
			for (i = 0; i < seqColNum; i++)
				{
				dirName += "0";
				}

			// ディレクトリ内全サブディレクトリ名のリストを作成する
			List<string> dirsInDir = GetSubDirectories(parentDirPath, false);
			// childrenPath adds names that count as taken though they are not on disk yet. They
			// are compared as plain relative names like those from GetSubDirectories. Union drops
			// duplicates and throws ArgumentNullException for a null list.
			dirsInDir = dirsInDir.Union(childrenPath).ToList();

			dirsInDir.Sort();
			// 空いている連番があれば、そのディレクトリ名を返す
			for (i = 1; i < Math.Pow(10, seqColNum); i++)
				{
				var sqlDirName = prefix + i.ToString(dirName);
				CombinePath(parentDirPath, sqlDirName);
				if (!dirsInDir.Contains(sqlDirName))
					{
					// Only the name is returned, not the combined path.
					return sqlDirName;
					}
				}

			// 9999までにディレクトリ名リストの空きが無かった場合、
			// nullを返す為、呼出し元で戻り値判別の実装が必要
			return null;
			}

		/// <summary>
		/// ディレクトリ作成
		/// ※リトライ機能付
		/// </summary>
		/// <param name="dirPath">作成するディレクトリのパス</param>
		public static void CreateDirectory(string dirPath)
			{
			// On failure the create is retried FA_RETRY_COUNT times, FA_RETRY_INTERVAL ms apart,
			// and the last retry's exception is thrown. Directory.CreateDirectory also creates
			// missing parents and succeeds when the folder already exists.
			try
				{
				Directory.CreateDirectory(dirPath);
				}
			catch (Exception e)
				{
				logger.Warn(string.Format("failed CreateDirectory : {0}", e.Message));
				// 設定ファイルからリトライ設定を取得
				int cnt = ApplicationConfig.FA_RETRY_COUNT;
				int interval = ApplicationConfig.FA_RETRY_INTERVAL;
				Exception tmppe = null;
				for (int i = 0; i < cnt; i++)
					{
					System.Threading.Thread.Sleep(interval);
					try
						{
						Directory.CreateDirectory(dirPath);
						return;
						}
					catch (Exception tmpe)
						{
						tmppe = tmpe;
						logger.Warn(string.Format("retry failed CreateDirectory({0}) : {1}", i + 1, tmpe.Message));
						}
					}
				throw tmppe;
				}
			}

		/// <summary>
		/// ディレクトリ作成
		/// ※リトライ機能付
		/// </summary>
		/// <param name="dirinfo">作成するディレクトリの情報</param>
		public static void CreateDirectory(System.IO.DirectoryInfo dirinfo)
			{
			// Uses the same retry scheme as the string overload on a given DirectoryInfo. Create
			// also makes missing parents and does nothing when the folder exists.
			try
				{
				dirinfo.Create();
				}
			catch (Exception e)
				{
				logger.Warn(string.Format("failed CreateDirectory : {0}", e.Message));
				// 設定ファイルからリトライ設定を取得
				int cnt = ApplicationConfig.FA_RETRY_COUNT;
				int interval = ApplicationConfig.FA_RETRY_INTERVAL;
				Exception tmppe = null;
				for (int i = 0; i < cnt; i++)
					{
					System.Threading.Thread.Sleep(interval);
					try
						{
						dirinfo.Create();
						return;
						}
					catch (Exception tmpe)
						{
						tmppe = tmpe;
						logger.Warn(string.Format("retry failed CreateDirectory({0}) : {1}", i + 1, tmpe.Message));
						}
					}
				throw tmppe;
				}
			}

		/// <summary>
		/// ディレクトリを削除する
		/// </summary>
		/// <param name="dirPath">削除対象のディレクトリのパス</param>
		public void DeleteDirectory(string dirPath)
			{
			// Delegates to DeleteLocalDirectory, so it ignores missing paths and never throws.
			DeleteLocalDirectory(dirPath);
			}

		/// <summary>
		/// フルパスを親フォルダと子フォルダに分割する
		/// </summary>
		/// <param name="fullpath">フルパス（ただしフォルダのパスのみ）</param>
		/// <returns>親フォルダのフルパス、子フォルダ名</returns>
		public string[] SplitPath(string fullpath)
			{
			// Returns the parent's full path and the last folder name: "C:\a\b\" gives ["C:\a",
			// "b"].
			String[] path = new String[2];

			//引数のフルパスの語尾の「\」を削除しておく。
			fullpath = TrimEndDelimiter(fullpath);

			// A root such as "C:\" has no parent and GetParent returns null for it, so fullpath
			// must name a folder below a root.
			path[0] = Directory.GetParent(fullpath).FullName;
			// The child name is cut out by removing the parent plus a backslash, which assumes an
			// absolute path written with backslashes.
			path[1] = fullpath.Replace(path[0] + @"\", string.Empty);

			return path;
			}

		/// <summary>
		/// フルパスの語尾の「\」を削除した文字列を返却する。
		/// </summary>
		/// <param name="path"></param>
		/// <returns></returns>
		public string TrimEndDelimiter(string path)
			{
			// All trailing backslashes are removed, e.g. "C:\a\\" becomes "C:\a". Forward slashes
			// stay as they are, and null or blank input is returned unchanged.
			string retstr = path;

			//引数が空（null、空文字列（""）、空白文字（" "）とかNULL文字）でなく、かつ末尾が「\」の場合
			if (!string.IsNullOrWhiteSpace(path) && path.EndsWith(@"\"))
				{
				//末尾の「\」を削除する
				retstr = retstr.TrimEnd(new char[] { '\\' });
				}

			return retstr;
			}

		#endregion

		#region advanced file/directory operation methods

		/// <summary>
		/// ファイルストリームを開く
		/// </summary>
		/// <param name="filepath">ファイルパス</param>
		/// <param name="mode">FileMode</param>
		/// <param name="access">FileAccess</param>
		/// <param name="share">FileShare</param>
		/// <param name="bufferSize">バッファサイズ [省略可、デフォルト値:4096]</param>
		/// <param name="useAsync">非同期の使用要否 [省略可、デフォルト値:false]</param>
		/// <returns>ファイルストリーム</returns>
		/// <remarks>システムリソースの枯渇によるOpenエラーに対応するためリトライで開く</remarks>
		public static FileStream OpenFileStream(string filepath, FileMode mode, FileAccess access = FileAccess.ReadWrite, FileShare share = FileShare.Read, int bufferSize = 4096, bool useAsync = false)
			{
			// FileStream rejects FileMode.Append with any access other than Write, so the caller's
			// access value is overridden instead of failing.
			if (mode == FileMode.Append)
				{
				// FileMode.Append時はFileAccesは変更できない。(=FileAccess.Write)
				access = FileAccess.Write;
				}

			try
				{
				// Any exception triggers retries, including a missing file with FileMode.Open, so
				// such errors surface only after FA_RETRY_COUNT waits. The returned stream belongs
				// to the caller, who must dispose it.
				return new System.IO.FileStream(filepath, mode, access, share, bufferSize, useAsync);
				}
			catch (Exception e)
				{
				logger.Error("failed construct FileStream : " + e.Message);

				// 設定ファイルからリトライ設定を取得
				int cnt = ApplicationConfig.FA_RETRY_COUNT;
				int interval = ApplicationConfig.FA_RETRY_INTERVAL;

				Exception tmppe = null;
				for (int i = 0; i < cnt; i++)
					{
					// リトライインターバル分待機
					System.Threading.Thread.Sleep(interval);
					try
						{
						// ファイルストリーム取得
						FileStream fstream = new FileStream(filepath, mode, access, share, bufferSize, useAsync);
						// 取得成功はループから離脱
						return fstream;
						}
					catch (Exception tmpe)
						{
						// 何例外でも取得できなかった場合
						tmppe = tmpe;
						logger.Error(string.Format("failed construct FileStream (retry {0}) : {1}", i + 1, tmpe.Message));
						}
					}
				// リトライ回数を消費してもファイルストリームが取得できない場合、最後に発生した例外を通知
				throw tmppe;
				}
			}

		/// <summary>
		/// StreamReaderを開く
		/// </summary>
		/// <param name="filepath">ファイルパス</param>
		/// <param name="encoding">エンコーディング [省略可、デフォルト値:null]</param>
		/// <returns>StreamReader</returns>
		/// <remarks>システムリソースの枯渇によるOpenエラーに対応するためリトライで開く</remarks>
		public static StreamReader OpenStreamReader(string filepath, System.Text.Encoding encoding = null)
			{
			try
				{
				// A null encoding becomes UTF-8 before the first attempt and retries reuse it.
				// StreamReader still honours a byte order mark in the file.
				if (encoding == null)
					{
					// 省略時はUTF-8で開く
					encoding = System.Text.Encoding.GetEncoding("UTF-8");
					}
				return new StreamReader(filepath, encoding);
				}
			catch (Exception e)
				{
				logger.Error("failed construct StreamReader : " + e.Message);

				// 設定ファイルからリトライ設定を取得
				int cnt = ApplicationConfig.FA_RETRY_COUNT;
				int interval = ApplicationConfig.FA_RETRY_INTERVAL;

				Exception tmppe = null;
				// Uses the same scheme as OpenFileStream: FA_RETRY_COUNT further tries after the
				// first, each after FA_RETRY_INTERVAL ms, and the last error is thrown.
				for (int i = 0; i < cnt; i++)
					{
					// リトライインターバル分待機
					System.Threading.Thread.Sleep(interval);
					try
						{
						if (encoding == null)
							{
							return new StreamReader(filepath);
							}
						return new StreamReader(filepath, encoding);
						}
					catch (Exception tmpe)
						{
						// 何例外でも取得できなかった場合
						tmppe = tmpe;
						logger.Error(string.Format("failed construct StreamReader (retry {0}) : {1}", i + 1, tmpe.Message));
						}
					}
				// リトライ回数を消費してもファイルストリームが取得できない場合、最後に発生した例外を通知
				throw tmppe;
				}
			}

		/// <summary>
		/// StreamWriterを開く
		/// </summary>
		/// <param name="filepath">ファイルパス</param>
		/// <param name="append">ファイルへの追加要否</param>
		/// <param name="encoding">エンコーディング [省略可、デフォルト値:null]</param>
		/// <returns>StreamWriter</returns>
		/// <remarks>システムリソースの枯渇によるOpenエラーに対応するためリトライで開く</remarks>
		public static StreamWriter OpenStreamWriter(string filepath, bool append, System.Text.Encoding encoding = null)
			{
			try
				{
				// A null encoding becomes UTF-8. With append false an existing file is truncated,
				// and with append true text is added at its end.
				if (encoding == null)
					{
					// 省略時はUTF-8で開く
					encoding = System.Text.Encoding.GetEncoding("UTF-8");
					}
				return new StreamWriter(filepath, append, encoding);
				}
			catch (Exception e)
				{
				logger.Error("failed construct StreamWriter : " + e.Message);

				// 設定ファイルからリトライ設定を取得
				int cnt = ApplicationConfig.FA_RETRY_COUNT;
				int interval = ApplicationConfig.FA_RETRY_INTERVAL;

				Exception tmppe = null;
				for (int i = 0; i < cnt; i++)
					{
					// リトライインターバル分待機
					System.Threading.Thread.Sleep(interval);
					try
						{
						return new StreamWriter(filepath, append, encoding);
						}
					catch (Exception tmpe)
						{
						// 何例外でも取得できなかった場合
						tmppe = tmpe;
						logger.Error(string.Format("failed construct StreamWriter (retry {0}) : {1}", i + 1, tmpe.Message));
						}
					}
				// リトライ回数を消費してもファイルストリームが取得できない場合、最後に発生した例外を通知
				throw tmppe;
				}
			}

		/// <summary>
		/// ファイルを作成する
		/// </summary>
		/// <param name="fileinfo">作成するファイル情報</param>
		/// <returns>FileStream</returns>
		/// <remarks>システムリソースの枯渇によるOpenエラーに対応するためリトライで開く</remarks>
		public static FileStream CreateFile(FileInfo fileinfo)
			{
			try
				{
				// FileInfo.Create truncates an existing file and returns an open read-write stream
				// that the caller must dispose, as CreateFileOfSetName does with Close.
				return fileinfo.Create();
				}
			catch (Exception e)
				{
				logger.Error("failed CreateFile : " + e.Message);

				// 設定ファイルからリトライ設定を取得
				int cnt = ApplicationConfig.FA_RETRY_COUNT;
				int interval = ApplicationConfig.FA_RETRY_INTERVAL;

				Exception tmppe = null;
				for (int i = 0; i < cnt; i++)
					{
					// リトライインターバル分待機
					System.Threading.Thread.Sleep(interval);
					try
						{
						return fileinfo.Create();
						}
					catch (Exception tmpe)
						{
						// 何例外でも取得できなかった場合
						tmppe = tmpe;
						logger.Error(string.Format("failed CreateFile (retry {0}) : {1}", i + 1, tmpe.Message));
						}
					}
				// リトライ回数を消費してもファイルストリームが取得できない場合、最後に発生した例外を通知
				throw tmppe;
				}
			}

		/// <summary>
		/// ファイルを作成する
		/// </summary>
		/// <param name="filepath">作成するファイルパス</param>
		/// <returns>FileStream</returns>
		public static FileStream CreateFile(string filepath)
			{
			try
				{
				// Same retry scheme as the FileInfo overload, applied to a path string;
				// File.Create also truncates an existing file.
				return File.Create(filepath);
				}
			catch (Exception e)
				{
				logger.Error("failed CreateFile : " + e.Message);

				// 設定ファイルからリトライ設定を取得
				int cnt = ApplicationConfig.FA_RETRY_COUNT;
				int interval = ApplicationConfig.FA_RETRY_INTERVAL;

				Exception tmppe = null;
				for (int i = 0; i < cnt; i++)
					{
					// リトライインターバル分待機
					System.Threading.Thread.Sleep(interval);
					try
						{
						return File.Create(filepath);
						}
					catch (Exception tmpe)
						{
						// 何例外でも取得できなかった場合
						tmppe = tmpe;
						logger.Error(string.Format("failed CreateFile (retry {0}) : {1}", i + 1, tmpe.Message));
						}
					}
				// リトライ回数を消費してもファイルストリームが取得できない場合、最後に発生した例外を通知
				throw tmppe;
				}
			}


		#endregion



		#region private method

		/// <summary>
		/// Setting Attributes to Normal clears every attribute, not only ReadOnly, on each entry
		/// that had ReadOnly. The walk recurses through the whole tree, and GetFiles or
		/// GetDirectories throw on a folder that cannot be listed.
		/// </summary>
		private static void RemoveReadonlyAttribute(DirectoryInfo dirInfo)
			{

			// ディレクトリの属性を削除
			if ((dirInfo.Attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
				dirInfo.Attributes = FileAttributes.Normal;

			// ディレクトリ以下のすべてのファイル、ディレクトリの属性を削除
			foreach (FileInfo fileInfo in dirInfo.GetFiles())
				{
				RemoveReadonlyAttribute(fileInfo);
				}
			foreach (DirectoryInfo subDirInfo in dirInfo.GetDirectories())
				{
				RemoveReadonlyAttribute(subDirInfo);
				}
			}

		/// <summary>
		/// Only files marked read-only are changed; other files keep flags such as hidden or
		/// archive.
		/// </summary>
		private static void RemoveReadonlyAttribute(FileInfo fileInfo)
			{

			// ファイルの属性を削除
			if ((fileInfo.Attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
				fileInfo.Attributes = FileAttributes.Normal;

			}

		/// <summary>
		/// ファイルやフォルダを丸ごとコピーする
		/// </summary>
		/// <param name="sourcePath">コピー元パス</param>
		/// <param name="destinationPath">コピー先パス</param>
		public static void CopyDirectory(string sourcePath, string destinationPath)
			{

			// The target folder is created first, without the retry wrapper. Files are then copied
			// with overwrite through CopyFile and its retries, and subfolders by recursion, so the
			// tree is copied depth first.
			Directory.CreateDirectory(destinationPath);

			//ファイルのコピー
			foreach (string file in GetSubFiles(sourcePath, true))
				{

				string destination = Path.Combine(destinationPath, Path.GetFileName(file));
				CopyFile(file, destination, true);
				}

			//ディレクトリのコピー（再帰を使用）
			foreach (string directory in GetSubDirectories(sourcePath, true))
				{

				// Path.GetFileName on a folder path with no trailing separator gives its last
				// segment, e.g. "C:\src\img" gives "img".
				string destination = Path.Combine(destinationPath, Path.GetFileName(directory));
				CopyDirectory(directory, destination);
				}

			}

		/// <summary>
		/// ディレクトリのサイズを取得する
		/// </summary>
		/// <param name="directoryPath">取得元ディレクトリパス</param>
		public static long GetDirectorySize(string directoryPath)
			{
			// Only the files directly inside directoryPath are summed; subfolders are not counted.
			// A missing folder yields 0 and an enumeration error yields -1.
			long size = 0;

			try
				{
				// 対象ディレクトリへアクセスチェック
				if (!ExistDirectory(directoryPath)) {
					return size;
				}

				// ファイルサイズの集計
				foreach (string file in GetSubFiles(directoryPath, true))
					{
					long fsize = FileLength(file);
					// ファイルサイズ加算
					size += fsize;
					}
				}
			catch (Exception e)
				{
				logger.Error("GetDirectorySize：ファイルにアクセスできずサイズを取得できませんでした" + e.Message);
				size = -1;
				}

			return size;
			}

		/// <summary>
		/// 指定パスに書き込み可能か確認する
		/// </summary>
		/// <param name="directoryPath">確認パス</param>
		public static void CheckDirectoryWritable(string directoryPath)
			{
			// 確認用にファイル作成する
			string filepath = Dorbetra.Common.Library.IO.IOHelper.CreateUniqueFileName(directoryPath, null).FullName;
			// Writability is shown by creating and deleting an empty, uniquely named file. The
			// method returns nothing, so a failure surfaces only as the exception from creation or
			// deletion.
			using (var fs = File.Create(filepath))
				{
				}
			// 後始末
			File.Delete(filepath);
			}

		#endregion

		#region テンポラリフォルダ管理

		/// <summary>
		/// Returns tempPath combined with add, creating that folder when it is missing.
		/// </summary>
		private static string GetWorkPathForRk2xx(string add)
			{
			string path = Path.GetTempPath();
			path = Path.Combine(tempPath, add);
			if (!Directory.Exists(path))
				{
				CreateDirectory(path);
				}
			return path;
			}
		#endregion


		#endregion
		}
	}
