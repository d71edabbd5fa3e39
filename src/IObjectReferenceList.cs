namespace torneTec.SystemDesk.Entities.EntityFoundation
{
    public interface IObjectReferenceList<T> : IEntityList<T> where T : ObjectReference
    {
        /// <summary>
        /// The first reference of the list to the target, or null.
        /// </summary>
        T GetReferenceForTarget(IBaseElement target);
    }
}
