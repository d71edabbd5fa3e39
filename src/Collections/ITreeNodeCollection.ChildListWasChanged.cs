using torneTec.SystemDesk.Entities.EntityFoundation.Core;


namespace torneTec.SystemDesk.Entities.EntityFoundation.Collections
{
    /// <summary> 
	/// Defines members which are needed for the management of tree node collections  
	/// which are represented by nodes in the tree view. Their lifetime is, therefore,  
	/// usually linked to a project. 
    /// </summary> 
     public partial interface ITreeNodeCollection
    {

        /// <summary> 
        /// Gets or sets the property for the state of changing the order of the child tree nodes  
        /// in the collection of tree nodes. Used in the commands for the "Sort" context menu item, 
        /// in which the flag is explicitly reset. It is needed to check, if the child tree nodes  
        /// in the children collection were only rearranged: Used in the tree view manager, 
        /// where, for example, this flag indicates the possibility to discard the changes in the  
        /// console tree. 
        /// </summary>
        bool ChildListWasChanged { get; set; }
    }
}
