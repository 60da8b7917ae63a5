/*
 * Extends a color picker so that recently picked colors persist in the shared user configuration.
 * When the template is applied, it loads the saved list and hooks the palette popup so the list is
 * reloaded whenever the popup opens. It also hooks the toggle button so that closing raises
 * ColorPickerClosed. A selection change while the popup is open starts a 100 ms timer. The tick
 * that finds the popup closed appends the final color to RecentColors, stops the timer and writes
 * the list back as strings. Unloading detaches the handlers and stops the timer.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using _selmeTro.Common.Wpf.Manager;
using System.Windows.Controls.Primitives;
using System.ComponentModel;
using System.Windows.Threading;
using Microsoft.Windows.Controls;

namespace Common.Library.Controls
{
  /// <summary>
  /// 最近使った色も表示するカラーピッカーコントロール
  /// </summary>
  public class RecentColorPicker : ColorPicker
  {
    /// <summary>
    /// 最近使った色が変更されるとき発生する
    /// </summary>
    public event EventHandler RecentColorChanged;

    /// <summary>
    /// カラーパレットが閉じられた際に発生する
    /// </summary>
    public event EventHandler ColorPickerClosed;

    /// <summary>
    /// 使われる間隔(100ms)
    /// </summary>
    private DispatcherTimer _DispatcherTimer;

    /// <summary>
    /// カラーパレットが開かれている時に表示するPopupオブジェクト
    /// </summary>
    private Popup _popup;

    /// <summary>
    /// カラーパレットのボタンの状態を管理するオブジェクト
    /// </summary>
    private ToggleButton _button;

    /// <summary>
    /// ToolTipを表示するかを設定(true:表示/false:非表示)
    /// </summary>
    public bool IsShowToolTip
    {
      get
      {
        return (bool)this.GetValue(IsShowToolTipProperty);
      }
      set
      {
        this.SetValue(IsShowToolTipProperty, value);
      }
    }
    /// <summary>
    /// Defaults to true. The change callback does nothing, so names are cleared only when the
    /// template is applied and when recent colors are loaded; changing the value later leaves
    /// existing items alone.
    /// </summary>
    public static readonly DependencyProperty IsShowToolTipProperty = DependencyProperty.Register("IsShowToolTip", typeof(bool), typeof(RecentColorPicker), new PropertyMetadata(true, new PropertyChangedCallback(OnIsShowToolTipChanged)));
    private static void OnIsShowToolTipChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
    {
    }


    /// <summary>
    /// 最近使った色も表示するコンストラクタ
    /// </summary>
    public RecentColorPicker()
    {
    }

    /// <summary>
    /// OnApplyTemplate
    /// </summary>
    public override void OnApplyTemplate()
    {
      // Runs before the base template is applied. It only sets names to null, so setting
      // IsShowToolTip back to true does not restore them.
      if (!this.IsShowToolTip)
      {
        this.ClearColoersName();
      }

      base.OnApplyTemplate();
      if (this.ShowRecentColors)
      {
        this.SetRecentColors();
        //色選択時
        this.SelectedColorChanged += new RoutedPropertyChangedEventHandler<Color>(colorPicker_SelectedColorChanged);
        //Popup開ける時
        if (_popup != null)
        {
          // The template can be applied more than once, so the handler is detached from the
          // previous popup first. Delegates built from the same method and instance compare equal,
          // so this removal works.
          _popup.Opened -= new EventHandler(OpenedHandler);
        }
        this._popup = this.GetTemplateChild("PART_ColorPickerPalettePopup") as Popup;
        if (_popup != null)
        {
          _popup.Opened += new EventHandler(OpenedHandler);
        }
        //Poup閉じる
        if (_button != null)
        {
          this._button.Unchecked -= new RoutedEventHandler(UncheckedHandler);
        }
        this._button = this.GetTemplateChild("PART_ColorPickerToggleButton") as ToggleButton;
        if (_button != null)
        {
          this._button.Unchecked += new RoutedEventHandler(UncheckedHandler);
        }

        this.Unloaded += new RoutedEventHandler(UnloadedHandler);
      }
    }

    /// <summary>
    /// OpenedHandler
    /// </summary>
    /// <param name="sender">sender</param>
    /// <param name="e">e</param>
    private void OpenedHandler(object sender, EventArgs e)
    {
      // Rebuilds RecentColors from the configuration on every opening, so colors saved through the
      // shared configuration appear here.
      this.SetRecentColors();
    }

    /// <summary>
    /// すべての色アイテムの名前をクリアします。
    /// </summary>
    private void ClearColoersName()
    {
      foreach (ColorItem ci in this.AvailableColors)
      {
        ci.Name = null;
      }

      foreach (ColorItem ci in this.StandardColors)
      {
        ci.Name = null;
      }
    }

    /// <summary>
    /// 最近使った色をセットする
    /// </summary>
    private void SetRecentColors()
    {
      EntityUserConfig userConfig = GlobalVariableManager.Instance.GetValue(GlobalVariableKeyEnum.USER_CONFIG) as EntityUserConfig;
      // With no user configuration or no saved list, the current RecentColors is left as is;
      // otherwise it is replaced entirely.
      if (userConfig == null)
      {
        return;
      }
      if (userConfig.RecentColors == null)
      {
        return;
      }

      this.RecentColors.Clear();

      //保存していた色を戻す
      Color colorFromString = new Color();
      TypeConverter conerter = TypeDescriptor.GetConverter(colorFromString);
      if (conerter != null)
      {
        foreach (string colorString in userConfig.RecentColors)
        {
          // The strings are written by SaveRecentColors with the same Color converter, so each one
          // converts back to the saved Color.
          colorFromString = (Color)conerter.ConvertFromString(colorString);
          ColorItem ci = new ColorItem(colorFromString, "RecentColor");
          if (!this.IsShowToolTip)
          {
            ci.Name = null;
          }
          this.RecentColors.Add(ci);
        }
      }
    }

    /// <summary>
    /// 最近使った色を保存する
    /// </summary>
    private void SaveRecentColors()
    {
      EntityUserConfig userConfig = GlobalVariableManager.Instance.GetValue(GlobalVariableKeyEnum.USER_CONFIG) as EntityUserConfig;
      List<string> colorList = new List<string>();

      TypeConverter conerter = TypeDescriptor.GetConverter(new Color());
      string colorString;
      foreach (ColorItem ci in this.RecentColors)
      {
        colorString = conerter.ConvertToString(ci.Color);
        colorList.Add(colorString);
      }

      userConfig.RecentColors = colorList.ToArray();
    }

    /// <summary>
    /// ColorがSelectedColorに変更されるとき発生する
    /// </summary>
    /// <param name="sender">sender</param>
    /// <param name="e">e</param>
    private void colorPicker_SelectedColorChanged(object sender, RoutedPropertyChangedEventArgs<Color> e)
    {
      this.StartTimer();
    }

    /// <summary>
    /// タイマー開始
    /// </summary>
    public void StartTimer()
    {
      // Selection changes made while the popup is closed are ignored; only picks made in the open
      // palette start tracking.
      if (!this.IsOpen)
      {
        return;
      }

      // Only one timer exists at a time. Further changes while it runs just let the pending tick
      // read the latest SelectedColor.
      if (this._DispatcherTimer == null)
      {
        this._DispatcherTimer = new DispatcherTimer(DispatcherPriority.Normal);
        this._DispatcherTimer.Interval = TimeSpan.FromMilliseconds(100);
        this._DispatcherTimer.Tick += new EventHandler(TickTimer);
        this._DispatcherTimer.Start();
      }
    }

    /// <summary>
    /// TickTimer
    /// </summary>
    /// <param name="sender">sender</param>
    /// <param name="e">e</param>
    private void TickTimer(object sender, EventArgs e)
    {
      // Each tick does nothing while the popup stays open. The first tick after it closes records
      // the color selected last, so intermediate picks never enter the list.
      if (!this.IsOpen)
      {
        //色アイテムのリストに要素が無いときはそのまま追加する
        if (this.RecentColors.Count == 0)
        {
          this.RecentColors.Add(new ColorItem(this.SelectedColor, "RecentColor"));
        }
        else if (this.RecentColors[this.RecentColors.Count - 1].Color != this.SelectedColor)
        {
          // A color equal to the newest entry is not added again, but the list is still saved
          // below. With fewer than ten entries, the color is simply appended.
          if (this.RecentColors.Count < 10)
          {
            this.RecentColors.Add(new ColorItem(this.SelectedColor, "RecentColor"));
          }
          else
          {
            //色アイテムのリストの要素が10個になった時、2つ目以降を一つ前に移動して最後に現在の色を設定する
            //最古の色が削除される
            for (int i = 1; i < this.RecentColors.Count; i++)
            {
              // Each Move carries the element at index 0 one place to the right. With entries A..J
              // the list ends as B..J,A, and the last slot, now holding the oldest color A, is
              // then replaced by the new color.
              this.RecentColors.Move(i, i - 1);
            }
            this.RecentColors[this.RecentColors.Count - 1] = new ColorItem(this.SelectedColor, "RecentColor");
          }

          if (this.RecentColorChanged != null)
          {
            this.RecentColorChanged(this, EventArgs.Empty);
          }
        }
        //色選択を変更して閉じられた場合と変更せずに閉じられた場合でTimerを止める
        this.StopTimer();

        //最近使った色を保存する
        this.SaveRecentColors();
      }
    }

    /// <summary>
    /// タイマー停止
    /// </summary>
    public void StopTimer()
    {
      if (this._DispatcherTimer != null)
      {
        this._DispatcherTimer.Stop();
        // Clearing the field lets the next StartTimer create and start a fresh timer.
        this._DispatcherTimer = null;
      }
    }

    /// <summary>
    /// UncheckedHandler
    /// </summary>
    /// <param name="sender">sender</param>
    /// <param name="e">e</param>
    private void UncheckedHandler(object sender, RoutedEventArgs e)
    {
      if (this.ColorPickerClosed != null)
      {
        this.ColorPickerClosed(this, EventArgs.Empty);
      }
    }

    /// <summary>
    /// UnloadedHandler
    /// </summary>
    /// <param name="sender">sender</param>
    /// <param name="e">e</param>
    private void UnloadedHandler(object sender, RoutedEventArgs e)
    {
      // Reverses the subscriptions made in OnApplyTemplate and stops any pending timer, so no tick
      // runs after the control is unloaded.
      if (this._popup != null)
      {
        this._popup.Opened -= new EventHandler(OpenedHandler);
      }
      if (this._button != null)
      {
        this._button.Unchecked -= new RoutedEventHandler(UncheckedHandler);
      }
      this.Unloaded -= new RoutedEventHandler(UnloadedHandler);
      this.StopTimer();
    }
  }
}
