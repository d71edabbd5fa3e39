namespace torneTec.SystemDesk.Entities.EntityFoundation.Core
{
    /// <summary> 
	/// Defines methods needed for sorting the tree node and activation of the related commands  
	/// in the context menu. These members are implemented especially for tree nodes  
	/// which are represented by entities of RF model elements.  
    /// </summary> 
    public interface ISortableTreeNode
    {
        bool AreChildsSortable { get; }
    
        /// <summary>
        /// SetChildsSorted changes this state and returns a result that callers can check.
        /// </summary>
        bool AreChildsSorted { get; }
    
        bool SetChildsSorted(bool value);
    }
}
