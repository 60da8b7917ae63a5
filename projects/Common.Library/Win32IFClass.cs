using System;
using System.Runtime.InteropServices;

namespace Common.Library
{
  /// <summary>
  /// Win32Apiクラス
  /// </summary>
  public class Win32IFClass
  {
    /// <summary>
    /// 送信情報格納構造体
    /// </summary>
    public struct COPYDATASTRUCT
    {
      /// <summary>
      /// データハンドル
      /// </summary>
      public IntPtr Dwdata;

      /// <summary>
      /// バイト長
      /// </summary>
      public uint Cbdata;

      /// <summary>
      /// データポインタ
      /// </summary>
      public IntPtr Lpdata;
    }

    /// <summary>
    /// Win32定義
    /// </summary>
    public enum DefineWin32
    {
      /// <summary>
      /// Windowsメッセージ番号
      /// </summary>
      WM_COPYDATA = 74,
    }

    /// <summary>
    /// ウィンドウプロシージャの宣言
    /// </summary>
    /// <param name="hWnd">ハンドラ</param>
    /// <param name="msg">メッセージ</param>
    /// <param name="wParam">パラメータ1</param>
    /// <param name="lParam">パラメータ2</param>
    /// <returns>ウィンドウプロシージャ</returns>
    private delegate IntPtr WindowProcedure(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam);

    /// <summary>
    /// ウィンドウクラス使用のAPI3
    /// </summary>
    private struct WNDCLASSEX
    {
      /// <summary>
      /// 構造体サイズ 
      /// </summary>
      public int CbSize;

      /// <summary>
      /// クラススタイル
      /// </summary>
      public int Style;

      /// <summary>
      /// ウィンドウプロシージャ
      /// </summary>
      public WindowProcedure LpfnWndProc;

      /// <summary>
      /// クラス ワークスペース 
      /// </summary>
      public int CbClsExtra;

      /// <summary>
      /// ワークスペースを使うか使わないか
      /// </summary>
      public int CbWndExtra;

      /// <summary>
      /// ハンドラ 
      /// </summary>
      public IntPtr HInstance;

      /// <summary>
      /// スモールアイコンのハンドラ 
      /// </summary>
      public IntPtr HIcon;

      /// <summary>
      /// マウスカーソルのハンドラ 
      /// </summary>
      public IntPtr HCursor;

      /// <summary>
      /// 背景ブラシのハンドラ 
      /// </summary>
      public IntPtr HbrBackground;

      /// <summary>
      /// メニュー名 
      /// </summary>
      public string LpszMenuName;

      /// <summary>
      /// クラス名 
      /// </summary>
      public string LpszClassName;

      /// <summary>
      /// サスモールアイコンのハンドラ 
      /// </summary>
      public IntPtr HIconSm;
    }

    /// <summary>
    /// ウィンドウハンドルを探す
    /// </summary>
    /// <param name="lpclassName">探すウィンドウの「ウィンドウ種類名」</param>
    /// <param name="lpwindowName">ウィンドウ名 File名の最後のデリミタのあとからexeの前まで</param>
    /// <returns>見つかったウィンドウのハンドル</returns>
    [DllImport("user32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
    public static extern IntPtr FindWindow(
      string lpclassName,
      string lpwindowName);

    /// <summary>
    /// 指定した文字列をもつ子ウィンドウのハンドルを取得する
    /// </summary>
    /// <param name="hwnd">親ウィンドウのハンドル</param>
    /// <param name="hwndChildAfter">前方検索を行う子ウィンドウのハンドル</param>
    /// <param name="lpclassName">子ウィンドウのクラス名</param>
    /// <param name="lpwindowName">子ウィンドウの名称</param>
    /// <returns>見つかったウィンドウのハンドル</returns>
    [DllImport("user32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
    public static extern IntPtr FindWindowEx(
        IntPtr hwnd,
        IntPtr hwndChildAfter,
        string lpclassName,
        string lpwindowName);

    /// <summary>
    /// メッセージを送信する
    /// </summary>
    /// <param name="hwnd">送信するウィンドウのハンドル </param>
    /// <param name="msg">送信するメッセージの種類</param>
    /// <param name="wparam">最初のメッセージ・パラメータ</param>
    /// <param name="lparam">COPYDATASTRUCTから送信データ バイト長とデータポインタを取得 </param>
    /// <returns>処理したメッセージの戻し値</returns>
    [DllImport("user32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
    public static extern uint SendMessage(
        IntPtr hwnd,
        uint msg,
        IntPtr wparam,
        ref COPYDATASTRUCT lparam);

    /// <summary>
    /// メッセージを送信する
    /// </summary>
    /// <param name="hwnd">送信するウィンドウのハンドル </param>
    /// <param name="msg">送信するメッセージの種類</param>
    /// <param name="wparam">最初のメッセージ・パラメータ</param>
    /// <param name="lparam">メッセージの最後のパラメータ </param>
    /// <returns>非同期ポストしたら非0、メッセージのキューが一杯なら0</returns>
    [DllImport("user32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
    public static extern int PostMessage(
        IntPtr hwnd,
        int msg,
        IntPtr wparam,
        IntPtr lparam);

    /// <summary>
    /// 指定したウィンドウをアクティブ・前面に表示する
    /// </summary>
    /// <param name="hwnd">アクティブ化するウィンドウのハンドル </param>
    /// <returns>アクティブ化したら非0、失敗したら0</returns>
    [DllImport("user32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
    public static extern bool SetForegroundWindow(
        IntPtr hwnd);

    /// <summary>
    /// ウィンドウの表示状態を制御する
    /// </summary>
    /// <param name="hwnd">ウィンドウのハンドル</param>
    /// <param name="ncmdShow">ウィンドウの表示状態を指定する値</param>
    /// <returns>ウィンドウが表示状態にあれば非0、そうでなければ0</returns>
    [DllImport("user32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
    public static extern bool ShowWindowAsync(
        IntPtr hwnd,
        int ncmdShow);

    /// <summary>
    /// 指定ウィンドウが、最小化されているかどうかを判定する
    /// </summary>
    /// <param name="hwnd">ウィンドウのハンドル</param>
    /// <returns>ウィンドウが最小化されていれば非0を、そうでなければ0</returns>
    [DllImport("user32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
    public static extern bool IsIconic(
        IntPtr hwnd);


  }
}
