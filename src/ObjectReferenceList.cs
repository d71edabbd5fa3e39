/*
 * Holds object references and finds the first one whose target is that same instance, or null when
 * none matches.
 */
using System.Linq;

namespace torneTec.SystemDesk.Entities.EntityFoundation
{
    public class ObjectReferenceList<T> : EntityList<T>, IObjectReferenceList<T> where T : ObjectReference
    {
        public T GetReferenceForTarget(IBaseElement target)
        {
            return this.FirstOrDefault(reference => reference.Target == target);
        }
    }
}
