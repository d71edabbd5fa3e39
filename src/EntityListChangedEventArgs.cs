/*
 * Extends ListChangedEventArgs with the entity-level kind of change and the entities involved,
 * passing the standard type and both indexes on to the base.
 */
using System.Collections;
using System.ComponentModel;

namespace torneTec.SystemDesk.Entities.EntityFoundation
{
    /// <summary>
    /// Tells a change of an entity list; EntityListChangedType says which members carry it.
    /// </summary>
    public class EntityListChangedEventArgs : ListChangedEventArgs
    {
        public EntityListChangedEventArgs(EntityListChangedType entityListChangedType, ListChangedType listChangedType, int newIndex, int oldIndex)
            : base(listChangedType, newIndex, oldIndex)
        {
            this.EntityListChangedType = entityListChangedType;
            // Both lists start empty, so a handler can enumerate them for any kind of change
            // without a null test; NewEntity stays null unless it is set.
            this.NewEntityList = new object[0];
            this.RemovedEntityList = new object[0];
        }

        public EntityListChangedType EntityListChangedType { get; private set; }

        public object NewEntity { get; set; }

        public IList NewEntityList { get; set; }

        public IList RemovedEntityList { get; set; }
    }
}
