/*
 * Keeps a two-way map between entities and their ObjectReferences in two dictionaries that the
 * members keep in step. Reads, counts, enumeration and the ICollection members work on the
 * entity-to-reference map. The reverse map serves only the lookup by reference and the remove
 * steps. The two indexer setters keep the pairs one-to-one by first removing any old pair of the
 * entity and of the reference through RemoveOldPairs, while Add only replaces the reverse entry.
 */
using System.Collections;
using System.Collections.Generic;
using torneTec.SystemDesk.Entities.EntityFoundation.Core;

namespace torneTec.SystemDesk.Entities.EntityFoundation.Collections
{
    /// <summary>
    /// Helping class to operate with Entities and their ObjectReferences
    /// </summary>
    /// <typeparam name="EntityType">Entity type, that is used as collection items</typeparam>
    public class ContainedObjectReferences<EntityType> : IDictionary<EntityType, ObjectReference>
        where EntityType : class, IBaseElement
    {
        #region IDictionary<EntityType,ObjectReference> Members

        /// <summary>
        /// Dictionary.Add throws for an entity already present, before the reverse map is touched,
        /// so a failed call changes nothing. A reference already mapped to another entity is
        /// re-pointed to the new one, but that other entity keeps its forward entry: after Add(A,
        /// r) and Add(B, r), A still yields r while r yields B.
        /// </summary>
        public void Add(EntityType key, ObjectReference value)
        {
            this.internalDictionary.Add(key, value);
            if (this.reverseDictionary.ContainsKey(value))
            {
                this.reverseDictionary.Remove(value);
            }
            this.reverseDictionary.Add(value, key);
        }

        public bool ContainsKey(EntityType key)
        {
            return this.internalDictionary.ContainsKey(key);
        }

        public ICollection<EntityType> Keys
        {
            get
            {
                return this.internalDictionary.Keys;
            }
        }

        /// <summary>
        /// The key must be present, because the forward indexer throws KeyNotFoundException
        /// otherwise. The result is that of the reverse removal when that step runs, else that of
        /// the forward removal.
        /// </summary>
        public bool Remove(EntityType key)
        {
            ObjectReference value = this.internalDictionary[key];
            bool result;

            result = this.internalDictionary.Remove(key);
            // The reverse entry goes only while it still points to this entity, so a reference
            // remapped to another entity keeps that entity's entry.
            EntityType mappedEntity;
            if (this.reverseDictionary.TryGetValue(value, out mappedEntity) && mappedEntity.Equals(key))
            {
                result = this.reverseDictionary.Remove(value);
            }

            return result;
        }

        public bool TryGetValue(EntityType key, out ObjectReference value)
        {
            return this.internalDictionary.TryGetValue(key, out value);
        }

        public ICollection<ObjectReference> Values
        {
            get
            {
                return this.internalDictionary.Values;
            }
        }

        public ObjectReference this[EntityType key]
        {
            get
            {
                // Unlike Dictionary, a missing entity gives null instead of throwing.
                if (this.internalDictionary.ContainsKey(key))
                {
                    return this.internalDictionary[key];
                }
                else
                {
                    return null;
                }
            }
            // Setting one direction also sets the other; the old pairs of the entity and of the
            // reference leave both maps first.
            set
            {
                // Example: with A→r1 and B→r2, setting this[A] = r2 removes A with r1 and B with
                // r2, then stores A→r2 and r2→A, so B is left without a reference.
                this.RemoveOldPairs(key, value);
                this.internalDictionary[key] = value;
                this.reverseDictionary[value] = key;
            }
        }

        /// <summary>
        /// Lookup by reference goes through the reverse map, and a missing reference gives null.
        /// The setter mirrors the entity-keyed setter with the roles swapped.
        /// </summary>
        public EntityType this[ObjectReference objRef]
        {
            get
            {
                if (this.reverseDictionary.ContainsKey(objRef))
                {
                    return this.reverseDictionary[objRef];
                }
                else
                {
                    return null;
                }
            }
            set
            {
                this.RemoveOldPairs(value, objRef);
                this.reverseDictionary[objRef] = value;
                this.internalDictionary[value] = objRef;
            }
        }

        #endregion

        /// <summary>
        /// Removes the pair of the entity and the pair of the reference, where there are such.
        /// </summary>
        private void RemoveOldPairs(EntityType key, ObjectReference value)
        {
            // Both steps go through Remove, so each old pair leaves both maps. The second lookup
            // runs after the first removal, so when key and value were already paired with each
            // other it finds nothing left to remove.
            if (this.internalDictionary.ContainsKey(key))
            {
                this.Remove(key);
            }
            if (this.reverseDictionary.ContainsKey(value))
            {
                this.Remove(this.reverseDictionary[value]);
            }
        }

        #region ICollection<KeyValuePair<EntityType,ObjectReference>> Members

        public void Add(KeyValuePair<EntityType, ObjectReference> item)
        {
            this.Add(item.Key, item.Value);
        }

        public void Clear()
        {
            // Both maps are emptied together so that no reverse entry outlives its forward pair.
            this.internalDictionary.Clear();
            this.reverseDictionary.Clear();
        }

        /// <summary>
        /// The value is checked against the value stored for this key.
        /// </summary>
        public bool Contains(KeyValuePair<EntityType, ObjectReference> item)
        {
            return ((ICollection<KeyValuePair<EntityType, ObjectReference>>)this.internalDictionary).Contains(item);
        }

        /// <summary>
        /// Items are written from arrayIndex on, in forward-map order. The array needs room for
        /// Count items there, or indexing throws after the earlier slots are already written.
        /// </summary>
        public void CopyTo(KeyValuePair<EntityType, ObjectReference>[] array, int arrayIndex)
        {
            IEnumerator<KeyValuePair<EntityType, ObjectReference>> enumerator =
                this.internalDictionary.GetEnumerator();
            int index = arrayIndex;
            while (enumerator.MoveNext())
            {
                array[index] = enumerator.Current;
                index++;
            }
        }

        public int Count
        {
            get 
            {
                // Counts the entity-keyed pairs only.
                return this.internalDictionary.Count;
            }
        }

        public bool IsReadOnly
        {
            get 
            {
                return false;
            }
        }

        /// <summary>
        /// Removes by key alone: the pair's value is not compared, so a pair with a different
        /// reference still removes the entity's entry.
        /// </summary>
        public bool Remove(KeyValuePair<EntityType, ObjectReference> item)
        {
            return this.Remove(item.Key);
        }

        #endregion

        #region IEnumerable<KeyValuePair<EntityType,ObjectReference>> Members

        public IEnumerator<KeyValuePair<EntityType, ObjectReference>> GetEnumerator()
        {
            return this.internalDictionary.GetEnumerator();
        }

        #endregion

        #region IEnumerable Members

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.internalDictionary.GetEnumerator();
        }

        #endregion

        /// <summary>
        /// Dictionary to link entities to their ObjectReferences
        /// </summary>
        private Dictionary<EntityType, ObjectReference>
            internalDictionary = new Dictionary<EntityType, ObjectReference>();

        /// <summary>
        /// Dictionary to link ObjectReferences to their Entities
        /// </summary>
        private Dictionary<ObjectReference, EntityType>
            reverseDictionary = new Dictionary<ObjectReference, EntityType>();

    }
}
