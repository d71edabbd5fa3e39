namespace torneTec.SystemDesk.Entities.EntityFoundation
{
    /// <summary>
    /// What changed in an entity list, and so which members of EntityListChangedEventArgs tell it.
    /// </summary>
    public enum EntityListChangedType
    {
        /// <summary>RemovedEntityList holds the removed entity.</summary>
        ItemDeleted,
        /// <summary>RemovedEntityList holds the removed entities.</summary>
        ItemsDeleted,
        /// <summary>RemovedEntityList holds every entity the list had.</summary>
        Cleared,
        /// <summary>RemovedEntityList holds the replaced entity.</summary>
        ItemReplaced,
        /// <summary>RemovedEntityList holds the replaced entities.</summary>
        ItemsReplaced,
        /// <summary>NewEntityList holds the entity appended to the list.</summary>
        ItemAdded,
        /// <summary>NewEntityList holds the entities appended to the list.</summary>
        ItemsAdded,
        /// <summary>NewEntity was inserted at NewIndex; -1 means appended.</summary>
        ItemInserted,
        /// <summary>NewEntityList holds the entity moved from OldIndex to NewIndex.</summary>
        ItemMoved,
        /// <summary>NewEntityList holds the entities moved from OldIndex to NewIndex.</summary>
        ItemsMoved,
        /// <summary>Anything may have changed, e.g. the order after a sort.</summary>
        Reset
    }
}
