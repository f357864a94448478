/*
 * An item of the navigation tree: what the tree needs to open its page.
 */
namespace MCManager.Models
{
    public interface ITreeItem
    {
        NavigationInfo NavInfo { get; }
    }
}
