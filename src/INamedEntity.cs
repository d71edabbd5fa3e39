namespace torneTec.SystemDesk.Entities.EntityFoundation
{
    /// <summary>
    /// An element with a name that the user may change.
    /// </summary>
    public interface INamedEntity : IBaseElement
    {
        string Name { get; set; }

        ElementCheckResult CheckGetName();

        ElementCheckResult CheckSetName(string name);

        /// <summary>
        /// Sets the name when CheckSetName allows it, and returns that check.
        /// </summary>
        ElementCheckResult TrySetName(string name);
    }
}
