namespace torneTec.SystemDesk.Entities.EntityFoundation.Core
{
    /// <summary>
    /// Marks a tree node that shows the target of an object reference; its delete command
    /// removes the reference.
    /// </summary>
    public interface IObjectReferenceTreeNode
    {
    }
}
