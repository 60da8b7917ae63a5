/*
 * Exchanges strings between processes through WM_COPYDATA. The sending side finds the target
 * window by its title, starting the target program if needed. It packs the string as ANSI bytes
 * with the message type in wParam and maps the receiver's reply onto ResultType. The receiving
 * side installs WndProc as a hook on an HwndSource; it unpacks incoming strings, checks folder
 * paths for one message type, and hands the data to the MessageOK or MessageBk delegate.
 * ErrorString carries the reason for a failure on either side.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Interop;

namespace Common.Library
{
  /// <summary>
  /// Win32Apiクラス
  /// </summary>
  public class Win32Class
  {
    #region イベント定義

    /// <summary>
    /// イベント処理デリゲート定義
    /// </summary>
    /// <param name="sender">sender</param>
    /// <param name="e">e</param>
    public delegate void Win32EventHandler(object sender, Win32EventArgs e);
    #endregion

    #region フィールド

    /// <summary>
    /// コールバックイベント
    /// </summary>
    private Win32EventHandler messageOK;

    /// <summary>
    /// バックイベント
    /// </summary>
    private Win32EventHandler messageBk;

    /// <summary>
    /// エラー内容
    /// </summary>
    private string errorString;
    #endregion

    #region プロパティ

    /// <summary>
    /// 要求コールバック時はこちらにイベントを生やしてください。
    /// </summary>
    public Win32EventHandler MessageOK
    {
      // This is a plain delegate property rather than an event, so assigning it replaces any
      // earlier handler. WndProc calls it for SRcvDp and SRcvPT messages.
      get { return messageOK; }
      set { messageOK = value; }
    }

    /// <summary>
    /// 返答コールバック時はこちらにイベントを生やしてください。
    /// </summary>
    public Win32EventHandler MessageBk
    {
      get { return messageBk; }
      set { messageBk = value; }
    }

    /// <summary>
    /// エラーが発生したときにセットされる
    /// </summary>
    public string ErrorString
    {
      // SendMsg clears it at the start of each call and sets it on failure. WndProc sets it when
      // SRcvPT validation fails and never clears it.
      get { return errorString; }
      set { errorString = value; }
    }
    #endregion

    #region 列挙宣言

    /// <summary>
    /// メッセージ種類定義
    /// </summary>
    public enum MessageType
    {
      /// <summary>
      /// Dpへなにかしてほしい
      /// </summary>
      SRcvDp = 0,

      /// <summary>
      /// フォーマット定義要求
      /// </summary>
      SRcvPT = 1,

      /// <summary>
      /// Addinトリガ要求受取
      /// </summary>
      DpBack = 2,
    }

    /// <summary>
    /// SendMessageの戻り定義
    /// </summary>
    public enum ResultType
    {
      /// <summary>
      /// 相手側エラー
      /// </summary>
      SdError = -3,

      /// <summary>
      /// 処理するものが無かったらしい
      /// </summary>
      RvNothing = -2,

      /// <summary>
      /// 相手側エラー
      /// </summary>
      RvError = -1,

      /// <summary>
      /// 対象が処理中
      /// </summary>
      RvBusy = 0,

      /// <summary>
      /// 対象がOK
      /// </summary>
      RvOK = 1,
    }
    #endregion

    #region イベントパラメータクラス

    /// <summary>
    /// メッセージイベント
    /// </summary>
    public class Win32EventArgs : EventArgs
    {
      /// <summary>
      /// メッセージ番号
      /// </summary>
      private int messageNo;

      /// <summary>
      /// ダイレクトパス
      /// </summary>
      private string dataString;

      /// <summary>
      /// メッセージイベントコンストラクタ
      /// </summary>
      /// <param name="messageNo">メッセージ番号</param>
      /// <param name="dataString">データ文字列</param>
      public Win32EventArgs(int messageNo, string dataString)
      {
        this.messageNo = messageNo;
        this.dataString = dataString;
      }


      /// <summary>
      /// メッセージ
      /// </summary>
      public int MessageNo
      {
        get { return messageNo; }
        set { messageNo = value; }
      }

      /// <summary>
      /// データ
      /// </summary>
      public string DataString
      {
        get { return dataString; }
        set { dataString = value; }
      }
    }
    #endregion

    #region ターゲットハンドル取得

    #region Public関数宣言

    /// <summary>
    /// 対象のPGを見つける
    /// </summary>
    /// <param name="trgClsName">探すウィンドウの「ウィンドウ種類名」</param>
    /// <param name="trgPrgName">見つからない場合に起動するプロセスファイル</param>
    /// <returns>対象見つかったらNULL以外</returns>
    public static IntPtr FindWin(string trgClsName, string trgPrgName)
    {
      // Returns IntPtr.Zero when the window is still missing after one launch attempt, or when
      // starting the program throws.
      IntPtr intPtrWinForm = System.IntPtr.Zero;

      // FindWindow関数で、ターゲットのハンドル取得
      //　引数による指定です。名称をnull指定すると全てが対象となり、
      //　最初に見つかった物が返り値になります
      if ((intPtrWinForm = Win32IFClass.FindWindow(null, trgClsName)) == System.IntPtr.Zero)
      {
        // プロセス起動
        try
        {
          // The target is started only when no window with that title exists. It is then given a
          // fixed two seconds before a single retry, so a program that is slower to create its
          // window yields IntPtr.Zero.
          Process startProcess = new Process();
          startProcess.StartInfo.FileName = trgPrgName;
          startProcess.StartInfo.CreateNoWindow = true;
          startProcess.Start();
          //起動を待つ
          System.Threading.Thread.Sleep(2000);

          //ハンドル再取得
          intPtrWinForm = Win32IFClass.FindWindow(null, trgClsName);
        }
        catch (Exception exception)
        {
          string errorMessage = exception.Message;
          return intPtrWinForm;
        }
      }

      return intPtrWinForm;
    }

    /// <summary>
    /// プロセスを起動して対象のウィンドウを探す
    /// </summary>
    /// <param name="trgClsName">対象のクラスあるいはウィンドウ名</param>
    /// <param name="trgPrgName">受け側プロセスファイル</param>
    /// <param name="param">起動パラメータ</param>
    /// <returns></returns>
    public static IntPtr FindWin(string trgClsName, string trgPrgName, string param)
    {
      // Unlike the two-argument overload, this one always starts a new process with the given
      // arguments, even if a matching window already exists. It waits only 500 ms before its
      // single lookup.
      IntPtr intPtrWinForm = System.IntPtr.Zero;

      // プロセス起動
      try
      {
        Process startProcess = new Process();
        startProcess.StartInfo.FileName = trgPrgName;
        startProcess.StartInfo.Arguments = param;
        startProcess.StartInfo.CreateNoWindow = true;
        startProcess.Start();

        //起動を待つ
        System.Threading.Thread.Sleep(500);

        //ハンドル再取得
        intPtrWinForm = Win32IFClass.FindWindow(null, trgClsName);

      }
      catch (Exception exception)
      {
        string errorMessage = exception.Message;
        return intPtrWinForm;
      }

      return intPtrWinForm;
    }

    /// <summary>
    /// 外部プロセス起動
    /// </summary>
    /// <param name="trgPrgName">受け側プロセスファイル</param>
    /// <param name="param">起動パラメータ</param>
    /// <returns></returns>
    public static bool ExecProcess(string trgPrgName, string param)
    {
      // Reports true as soon as Process.Start returns without throwing; it does not wait for the
      // program or check what it did.
      try
      {
        Process startProcess = new Process();
        startProcess.StartInfo.FileName = trgPrgName;
        startProcess.StartInfo.Arguments = param;
        startProcess.StartInfo.WindowStyle = ProcessWindowStyle.Normal;
        startProcess.Start();

        return true;
      }
      catch (Exception exception)
      {
        string errorMessage = exception.Message;
        return false;
      }
    }
    #endregion

    #region メッセージ送信

    /// <summary>
    /// メッセージを送る。上記Findwindowで対象を見つける
    /// </summary>
    /// <param name="trgClsName">対象のウィンドウクラス名</param>
    /// <param name="trgprgName">対象の起動Path名を知らせる</param>
    /// <param name="swparam">integer型を渡す</param>
    /// <param name="slparam">送信する文字列を渡す</param>
    /// <returns>メッセージ送信結果</returns>
    public ResultType SendMsg(string trgClsName,string trgprgName, uint swparam, string slparam)
    {
      // Cleared first so that a caller reading ErrorString after RvOK does not see a message left
      // from an earlier call.
      this.ErrorString = string.Empty;
      try
      {
        IntPtr hWinForm;
        // The message type, a MessageType value, travels in wParam.
        IntPtr intPtr = (IntPtr)(long)swparam;
        Win32IFClass.COPYDATASTRUCT cds;
        cds = new Win32IFClass.COPYDATASTRUCT();

        //送信対象のウィンドウハンドルを取得
        try
        {
          // Goes through the two-argument FindWin, so a missing target is launched and waited for
          // before sending.
          hWinForm = Win32Class.FindWin(trgClsName,trgprgName);
        }
        catch (Exception findException)
        {
          this.ErrorString = "FindWindowApiエラー:" + findException.Message;
          return Win32Class.ResultType.SdError;
        }

        //データをSendMessageで送る
        try
        {
          if (hWinForm != System.IntPtr.Zero)
          {
            // The string is copied into unmanaged memory as ANSI. Cbdata is its byte count in the
            // system default code page, which excludes the terminating zero; for "abc" that is 3
            // bytes, matching the length WndProc passes to PtrToStringAnsi.
            cds.Lpdata = Marshal.StringToHGlobalAnsi(slparam);
            Encoding enc = Encoding.GetEncoding(Encoding.Default.CodePage);
            cds.Cbdata = (uint)enc.GetByteCount(slparam);

            // SendMessage blocks until the receiver returns, so the buffer is freed only after the
            // receiver has copied the string. The reply is narrowed to int: a receiver returning
            // -1 comes back as 0xFFFFFFFF, which the cast turns into -1 (RvError), while 1 becomes
            // RvOK.
            ResultType ret = (ResultType)(int)Win32IFClass.SendMessage(hWinForm, (uint)Win32IFClass.DefineWin32.WM_COPYDATA, intPtr, ref cds);
            Marshal.FreeHGlobal(cds.Lpdata);
            return ret;
          }
          else
          {
            this.ErrorString = "ターゲットアプリ未起動[" + trgprgName + "]";
            return Win32Class.ResultType.SdError;
          }
        }
        catch (Exception sendException)
        {
          this.ErrorString = "SendMessageエラー:" + sendException.Message;
          return Win32Class.ResultType.SdError;
        }
      }
      catch (Exception paramException)
      {
        // This outer handler catches anything thrown outside the two inner blocks. Every failure
        // path ends in SdError with a prefixed ErrorString.
        this.ErrorString = "パラメータエラー:" + paramException.Message;
        return Win32Class.ResultType.SdError;
      }
    }
    #endregion

    #endregion

    #region ウィンドウクラス登録

    /// <summary>
    /// HwndSourceのウィンドウクラスを登録する
    /// </summary>
    /// <param name="hwndSource">HwndSource</param>
    public void RegistWindowClass(HwndSource hwndSource)
    {
      // After this call, WndProc sees every message sent to that window, so incoming WM_COPYDATA
      // requests are handled on the thread that owns the window.
      hwndSource.AddHook(new HwndSourceHook(this.WndProc));
    }
    #endregion

    #region ウインドウプロシージャ

    /// <summary>
    /// ウィンドウプロシージャ
    /// </summary>
    /// <param name="hwnd">ウィンドウハンドル</param>
    /// <param name="msg">同期メッセージ</param>
    /// <param name="wparam">POST時の設定値</param>
    /// <param name="lparam">送信データ格納先を示す</param>
    /// <param name="handled">処理済みならTrue</param>
    /// <returns>返答値</returns>
    public IntPtr WndProc(
        IntPtr hwnd,
        int msg,
        IntPtr wparam,
        IntPtr lparam,
        ref bool handled)
    {

      // Stays null when the incoming data is empty, so handlers must accept a null argument.
      Win32EventArgs tmpEventArgs = null;
      Win32EventHandler messageTrigger = null;
      Win32IFClass.COPYDATASTRUCT cds;
      cds = new Win32IFClass.COPYDATASTRUCT();
      // For any message or message type not matched below, zero is returned and handled is left
      // unchanged.
      IntPtr result = System.IntPtr.Zero;

      switch (msg)
      {
        case (int)Win32IFClass.DefineWin32.WM_COPYDATA:
          switch ((uint)(int)wparam)
          {
            case (uint)Win32Class.MessageType.SRcvDp:
            case (uint)Win32Class.MessageType.SRcvPT:
              // フォルダ送受信する場合
              cds = (Win32IFClass.COPYDATASTRUCT)Marshal.PtrToStructure(lparam, typeof(Win32IFClass.COPYDATASTRUCT));
              // Data is read only when the sender supplied a non-zero byte count. The pointer is
              // read as ANSI text of exactly Cbdata bytes, the way SendMsg packs it.
              if (cds.Cbdata > 0)
              {
                // 受信したファイルパスを読み出す
                string tmpPrintPath = Marshal.PtrToStringAnsi(cds.Lpdata, (int)cds.Cbdata);

                // Only SRcvPT is validated: the path must be an existing directory, and every file
                // under it, searched recursively, must have non-zero length. Either failure
                // returns -1, which SendMsg reports as RvError, without calling MessageOK.
                if ((int)wparam == (int)Win32Class.MessageType.SRcvPT)
                {
                  // 定義ファイル投入は、存在チェックをする
                  if (!IOHelper.ExistDirectory(tmpPrintPath))
                  {
                    this.ErrorString = "Directory存在チェックエラー:" + tmpPrintPath;
                    result = new System.IntPtr(-1);
                    return result;
                  }

                  //下の階層にあるファイルサイズをチェックする
                  List<string> underFileList = new List<string>();
                  underFileList = IOHelper.GetSubFiles(tmpPrintPath, true); // 再帰

                  foreach (string eachPath in underFileList)
                  {
                    if (IOHelper.FileLength(eachPath) == 0)     /* ファイルサイズ */
                    {
                      this.ErrorString = "ファイル長チェックエラー:" + eachPath;
                      result = new System.IntPtr(-1);
                      return result;
                    }
                  }
                }
                // イベントトリガ送信する
                tmpEventArgs = new Win32EventArgs((int)wparam, tmpPrintPath);
              }

              // ここでイベントコール
              messageTrigger = this.MessageOK;
              // The handler runs on the receiving window's thread while the sender is still
              // blocked in SendMessage, so a slow handler delays the sender's reply.
              if (messageTrigger != null)
              {
                messageTrigger(this, tmpEventArgs);
              }

              // 処理完了戻し
              handled = true;
              // SendMsg reads the reply 1 as RvOK.
              result = new System.IntPtr(1);
              break;

            // DpBack is not validated and goes to MessageBk instead of MessageOK; otherwise it
            // follows the same steps.
            case (uint)Win32Class.MessageType.DpBack:
              // フォルダ送受信する場合
              cds = (Win32IFClass.COPYDATASTRUCT)Marshal.PtrToStructure(lparam, typeof(Win32IFClass.COPYDATASTRUCT));
              if (cds.Cbdata > 0)
              {
                // 受信したファイルパスを読み出す
                string tmpPrintPath = Marshal.PtrToStringAnsi(cds.Lpdata, (int)cds.Cbdata);

                // イベントトリガ送信する
                tmpEventArgs = new Win32EventArgs((int)wparam, tmpPrintPath);
              }

              // ここでイベントコール
              messageTrigger = this.MessageBk;
              if (messageTrigger != null)
              {
                messageTrigger(this, tmpEventArgs);
              }

              // 処理完了戻し
              handled = true;
              result = new System.IntPtr(1);
              break;
          }
          break;
      }

      return result;
    }

    #endregion
  }
}
