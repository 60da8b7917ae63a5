/*
 * Generic ListBox that creates its item containers as T and gives subclasses paired setup and
 * teardown hooks around each container's life. When a container is generated, the first attached
 * behavior implementing IItemContainerAwareBehavior is told about the new container.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interactivity;


namespace Common.Library.Controls
{
  /// <summary>
  /// MDListBox
  /// </summary>
  /// <typeparam name="T"></typeparam>
  public class MDListBox<T> : ListBox
        where T: ListBoxItem, new()
  {
    /// <summary>
    /// Containerアイテムを削除する前に、自身を設定解除します
    /// </summary>
    /// <param name="element">これInitializeItemContainerOverrideを通して、子要素で作成されます。</param>
    /// <param name="item">削除する項目。</param>
    protected override void ClearContainerForItemOverride(DependencyObject element, object item)
    {
      T itemContainer = (T)element;
      // The teardown hook runs before the base clears the container, so subclasses still see it in
      // its prepared state. The cast assumes every container came from
      // GetContainerForItemOverride.
      this.UnInitializeItemContainerOverride(itemContainer);
      base.ClearContainerForItemOverride(element, item);
    }

    /// <summary>
    /// ContainerAndItem作成するために使用されます。
    /// </summary>
    /// <returns></returns>
    protected override DependencyObject GetContainerForItemOverride()
    {
      T it = new T();
      this.InitializeItemContainerOverride(it);

      //ビヘイビアを呼び出し
      BehaviorCollection behaviorCollection = Interaction.GetBehaviors(this);
      // The loop stops at the first matching behavior, so any later behaviors implementing the
      // interface are not notified.
      foreach (Behavior behavior in behaviorCollection)
      {
        if (behavior is _selmeTro.Common.Library.Interactivities.IItemContainerAwareBehavior)
        {
          ((_selmeTro.Common.Library.Interactivities.IItemContainerAwareBehavior)behavior).OnItemContainerGenerated(it);

          break;
        }
      }

      return it;
    }

    /// <summary>
    /// Containerのインスタンスが作成された後に呼び出すことにより、個々のアイテムコンテナのInitializeItemContainerOverrideです。
    /// この上書きは、必要に応じて、個々のアイテムコンテナを設定するために使用されます。
    /// </summary>
    /// <param name="itemContainer">子Container</param>
    protected virtual void InitializeItemContainerOverride(T itemContainer)
    {
    }

    /// <summary>
    /// Containerを削除する前に呼び出されます。
    /// </summary>
    /// <param name="itemContainer">子Container</param>
    protected virtual void UnInitializeItemContainerOverride(T itemContainer)
    {
    }
  }
}
