// Stand-in for the host application's message system (torneTec.SystemDesk.Core): a message with
// its severity, module numbers, code, dialog format, text and child messages, and a forwarder that
// delivers each submitted message to whoever listens.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text;

namespace torneTec.SystemDesk.Core
{
    public enum Severity
    {
        Error
    }

    public enum DialogFormat
    {
        DynamicText
    }

    public class RawMessage
    {
        private readonly List<RawMessage> children = new List<RawMessage>();

        public RawMessage(Severity severity)
        {
            this.Severity = severity;
        }

        public Severity Severity { get; private set; }

        public int MainModuleNumber { get; set; }

        public int SubModuleNumber { get; set; }

        public int MessageCode { get; set; }

        public DialogFormat DialogFormat { get; set; }

        /// <summary>
        /// The text shown for a dynamic-text message, e.g. the reason a check gives.
        /// </summary>
        public string Text { get; set; }

        public ReadOnlyCollection<RawMessage> Children
        {
            get { return this.children.AsReadOnly(); }
        }

        /// <summary>
        /// Adds a child message, such as the cause of this one; a null child is ignored.
        /// </summary>
        public void AddChild(RawMessage child)
        {
            if (child != null)
            {
                this.children.Add(child);
            }
        }

        /// <summary>
        /// The message and its children, one a line, e.g. "Error 101/100/1001 CheckSetNameErrorMessage".
        /// </summary>
        public override string ToString()
        {
            StringBuilder text = new StringBuilder();
            this.AppendTo(text, string.Empty);
            return text.ToString().TrimEnd();
        }

        private void AppendTo(StringBuilder text, string indent)
        {
            text.Append(indent).Append(this.Severity).Append(' ');
            if (this.MessageCode != 0)
            {
                text.AppendFormat("{0}/{1}/{2} {3}", this.MainModuleNumber, this.SubModuleNumber, this.MessageCode, this.GetType().Name);
            }
            text.AppendLine(this.Text);
            foreach (RawMessage child in this.children)
            {
                child.AppendTo(text, indent + "  ");
            }
        }
    }

    public static class MessageForwarder
    {
        /// <summary>
        /// Raised for every submitted message; the flag tells whether it is to be displayed.
        /// </summary>
        public static event Action<RawMessage, bool> Delivered;

        public static void Submit(RawMessage message)
        {
            Deliver(message, false);
        }

        public static void SubmitDisplay(RawMessage message)
        {
            Deliver(message, true);
        }

        private static void Deliver(RawMessage message, bool display)
        {
            Action<RawMessage, bool> handler = Delivered;
            if (handler != null)
            {
                handler(message, display);
            }
        }
    }
}
