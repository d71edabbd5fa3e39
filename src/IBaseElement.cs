using System;
using System.ComponentModel;

namespace torneTec.SystemDesk.Entities.EntityFoundation
{
    /// <summary>
    /// An element of the entity model as the tree nodes see it.
    /// </summary>
    public interface IBaseElement : INotifyPropertyChanged
    {
        Guid Id { get; }

        bool IsDeleted { get; }

        /// <summary>
        /// Raised once when the element is deleted.
        /// </summary>
        event EventHandler NotifyDeleted;

        ElementCheckResult CheckDelete();
    }
}
