using System;

namespace torneTec.SystemDesk.Entities.EntityFoundation
{
    /// <summary>
    /// An element that refers to another element, its target.
    /// </summary>
    public class ObjectReference : BaseElement
    {
        private readonly IBaseElement target;

        public ObjectReference(IBaseElement target)
        {
            this.target = target;
        }

        public IBaseElement Target
        {
            get { return this.target; }
        }

        /// <summary>
        /// The type of the target, or null without a target.
        /// </summary>
        public Type TargetType
        {
            get { return this.target == null ? null : this.target.GetType(); }
        }

        public bool TryTargetAs<T>(out T typedTarget) where T : class
        {
            typedTarget = this.target as T;
            return typedTarget != null;
        }
    }
}
