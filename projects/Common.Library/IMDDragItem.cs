/*
 * Contract for items in drag handling: item type, id and two placement flags.
 */
namespace Common.Library
{
    public interface IMDDragItem
    {
        MDDragItemType ItemType { get; set; }
        string Id { get; set; }
        bool IsStackIn { get; set; }
        bool IsInViewer { get; set; }
    }
}
