namespace torneTec.SystemDesk.Entities.EntityFoundation
{
    /// <summary>
    /// An entity that can sort its own child elements.
    /// </summary>
    public interface IChildSortableEntity
    {
        void SortChilds();
    }
}
