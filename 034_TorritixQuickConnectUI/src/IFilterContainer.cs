/*
 * Contract for a container that moves a child up or down, deletes it, finds its container and says
 * whether its up or down arrow is shown.
 */
namespace Torritix.QuickConnect.UI
{
    public interface IFilterContainer<ContainerType, ChildType>
    {
        void MoveChildUp(ChildType rule);
        void MoveChildDown(ChildType rule);
        ContainerType GetContainerForChild(ChildType rule);
        void DeleteChild(ChildType Child);
        bool IsDownArrowVisible(ChildType Child);
        bool IsUpArrowVisible(ChildType Child);
    }
}
