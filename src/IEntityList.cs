using System.Collections.Generic;
using System.ComponentModel;

namespace torneTec.SystemDesk.Entities.EntityFoundation
{
    /// <summary>
    /// A list of entities that tells each of its changes by ListChanged with
    /// EntityListChangedEventArgs.
    /// </summary>
    public interface IEntityList<T> : IList<T> where T : class, IBaseElement
    {
        event ListChangedEventHandler ListChanged;

        ElementCheckResult CheckAdd(T entity);

        ElementCheckResult CheckRemove(T entity);

        void Move(int from, int to);

        bool IsIncludedInEventHandlerList(ListChangedEventHandler handler);
    }
}
