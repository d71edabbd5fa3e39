using torneTec.SystemDesk.Core;

namespace torneTec.SystemDesk.Entities.EntityFoundation
{
    /// <summary>
    /// The answer of a check: it converts to true when the action is allowed, and a refusal
    /// carries its reason as Message.
    /// </summary>
    public sealed class ElementCheckResult
    {
        public static readonly ElementCheckResult Allowed = new ElementCheckResult(null);

        private readonly RawMessage message;

        private ElementCheckResult(RawMessage message)
        {
            this.message = message;
        }

        /// <summary>
        /// The reason of a refusal; null when the action is allowed.
        /// </summary>
        public RawMessage Message
        {
            get { return this.message; }
        }

        public static ElementCheckResult Refuse(string reason)
        {
            return new ElementCheckResult(new RawMessage(Severity.Error) { DialogFormat = DialogFormat.DynamicText, Text = reason });
        }

        public static implicit operator bool(ElementCheckResult result)
        {
            return result.message == null;
        }

        /// <summary>
        /// Allowed when both are; otherwise the first refusal.
        /// </summary>
        public static ElementCheckResult operator &(ElementCheckResult left, ElementCheckResult right)
        {
            return left ? right : left;
        }
    }
}
