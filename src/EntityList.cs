/*
 * Keeps entities in order in a plain List<T> and raises ListChanged after each change. The
 * EntityListChangedEventArgs carry both the standard ListChangedType with its indexes and an
 * EntityListChangedType, which says whether NewEntity, NewEntityList or RemovedEntityList holds
 * the entities. CheckAdd and CheckRemove only answer whether a change would be allowed; Add,
 * Insert, Remove and the indexer don't call them, so callers check first. Every event is raised
 * after the list has already changed, so handlers see the new contents.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace torneTec.SystemDesk.Entities.EntityFoundation
{
    public class EntityList<T> : IEntityList<T> where T : class, IBaseElement
    {
        private readonly List<T> items = new List<T>();

        public event ListChangedEventHandler ListChanged;

        public int Count
        {
            get { return this.items.Count; }
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        /// <summary>
        /// Setting an entity is told as the removal of the old one and the insert of the new one.
        /// </summary>
        public T this[int index]
        {
            get { return this.items[index]; }
            set
            {
                // Two events follow, both raised after the slot already holds the new entity:
                // first ItemReplaced with the old entity, then ItemInserted with the new one at
                // the same index.
                T oldEntity = this.items[index];
                this.items[index] = value;
                this.OnListChanged(new EntityListChangedEventArgs(EntityListChangedType.ItemReplaced, ListChangedType.ItemChanged, index, index) { RemovedEntityList = new T[] { oldEntity } });
                this.OnListChanged(new EntityListChangedEventArgs(EntityListChangedType.ItemInserted, ListChangedType.ItemAdded, index, -1) { NewEntity = value });
            }
        }

        /// <summary>
        /// Refuses null, a deleted entity, an entity the list has and a name another entity of the
        /// list has.
        /// </summary>
        public ElementCheckResult CheckAdd(T entity)
        {
            if (entity == null)
            {
                return ElementCheckResult.Refuse("There is no entity to add.");
            }
            if (entity.IsDeleted)
            {
                return ElementCheckResult.Refuse("A deleted entity can't be added.");
            }
            if (this.items.Contains(entity))
            {
                return ElementCheckResult.Refuse("The entity is already in the list.");
            }
            INamedEntity namedEntity = entity as INamedEntity;
            // Names are compared with ==, so case counts: 'Engine' and 'engine' may both be added.
            // Only named entities are compared, and only with the named items of the list.
            if (namedEntity != null && this.items.OfType<INamedEntity>().Any(item => item.Name == namedEntity.Name))
            {
                return ElementCheckResult.Refuse("The name '" + namedEntity.Name + "' is already used in the list.");
            }
            return ElementCheckResult.Allowed;
        }

        public ElementCheckResult CheckRemove(T entity)
        {
            return entity != null && this.items.Contains(entity) ? ElementCheckResult.Allowed : ElementCheckResult.Refuse("The entity is not in the list.");
        }

        public void Add(T item)
        {
            this.items.Add(item);
            // The new index is the last slot: appending to a list of two gives NewIndex 2.
            this.OnListChanged(new EntityListChangedEventArgs(EntityListChangedType.ItemAdded, ListChangedType.ItemAdded, this.items.Count - 1, -1) { NewEntityList = new T[] { item } });
        }

        public void Insert(int index, T item)
        {
            this.items.Insert(index, item);
            // Unlike Add, the entity is told in NewEntity, not in NewEntityList.
            this.OnListChanged(new EntityListChangedEventArgs(EntityListChangedType.ItemInserted, ListChangedType.ItemAdded, index, -1) { NewEntity = item });
        }

        public bool Remove(T item)
        {
            int index = this.items.IndexOf(item);
            // An entity that isn't in the list changes nothing and raises no event.
            if (index < 0)
            {
                return false;
            }
            this.RemoveAt(index);
            return true;
        }

        public void RemoveAt(int index)
        {
            T item = this.items[index];
            this.items.RemoveAt(index);
            this.OnListChanged(new EntityListChangedEventArgs(EntityListChangedType.ItemDeleted, ListChangedType.ItemDeleted, index, index) { RemovedEntityList = new T[] { item } });
        }

        public void Clear()
        {
            // The array is taken before the list empties so RemovedEntityList can hold every
            // entity; an empty list still raises the event, with an empty array.
            T[] removed = this.items.ToArray();
            this.items.Clear();
            this.OnListChanged(new EntityListChangedEventArgs(EntityListChangedType.Cleared, ListChangedType.Reset, -1, -1) { RemovedEntityList = removed });
        }

        public void Move(int from, int to)
        {
            T item = this.items[from];
            // The target index counts in the list after the removal: Move(0, 2) on A, B, C removes
            // A to leave B, C, then inserts it at 2 to give B, C, A, told with NewIndex 2 and
            // OldIndex 0.
            this.items.RemoveAt(from);
            this.items.Insert(to, item);
            this.OnListChanged(new EntityListChangedEventArgs(EntityListChangedType.ItemMoved, ListChangedType.ItemMoved, to, from) { NewEntityList = new T[] { item } });
        }

        /// <summary>
        /// Sorts the entities; the new order is told as Reset.
        /// </summary>
        public void Sort(Comparison<T> comparison)
        {
            // List.Sort isn't stable, so entities that compare equal may change places; the Reset
            // event carries no entities.
            this.items.Sort(comparison);
            this.OnListChanged(new EntityListChangedEventArgs(EntityListChangedType.Reset, ListChangedType.Reset, -1, -1));
        }

        public bool IsIncludedInEventHandlerList(ListChangedEventHandler handler)
        {
            ListChangedEventHandler listChanged = this.ListChanged;
            // Array.IndexOf compares by Equals, so a separate delegate to the same method and
            // target counts as included.
            return listChanged != null && Array.IndexOf(listChanged.GetInvocationList(), handler) >= 0;
        }

        public bool Contains(T item)
        {
            return this.items.Contains(item);
        }

        public int IndexOf(T item)
        {
            return this.items.IndexOf(item);
        }

        public void CopyTo(T[] array, int arrayIndex)
        {
            this.items.CopyTo(array, arrayIndex);
        }

        public IEnumerator<T> GetEnumerator()
        {
            return this.items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        protected void OnListChanged(EntityListChangedEventArgs e)
        {
            // Copying the delegate to a local keeps the null test and the call on the same
            // invocation list.
            ListChangedEventHandler handler = this.ListChanged;
            if (handler != null)
            {
                handler(this, e);
            }
        }
    }
}
