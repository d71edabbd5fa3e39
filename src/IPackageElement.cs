namespace torneTec.SystemDesk.Entities.EntityFoundation
{
    /// <summary>
    /// An element that belongs to a package group of the project.
    /// </summary>
    public interface IPackageElement
    {
        /// <summary>
        /// The package group that contains the element, or null.
        /// </summary>
        IBaseElement PackageGroup { get; }
    }
}
