namespace torneTec.SystemDesk.Entities.EntityFoundation.TreeNodes.Messages
{
    /// <summary>Message for 'CheckSetName Error'.</summary>
    /// <summary xml:lang="de">Meldung für "CheckSetName Error".</summary>
    /// <remarks>This message is called during CheckSetName if the given new value is not allowed.<para>This is a template message:
    /// You can replug this message to <see cref="torneTec.SystemDesk.Core.MessageForwarder.GenericMessage">GenericMessage</see>
    /// </para></remarks>
    /// <remarks xml:lang="de">Diese Meldung wird angezeigt, wenn der CheckSetName fehlschlägt, weil der gegebene Wert nicht zulässig ist.<para>Dies ist eine Vorlage: Die Meldung kann an die generische Meldung <see cref="torneTec.SystemDesk.Core.MessageForwarder.GenericMessage">GenericMessage</see> angesteckt werden.</para></remarks>
    public  class CheckSetNameErrorMessage : torneTec.SystemDesk.Core.RawMessage
    {
        /// <summary>Constructor of message 'CheckSetName Error'</summary>
        /// <summary xml:lang="de">Konstruktor für die Meldung "CheckSetName Error".</summary>
        public CheckSetNameErrorMessage() : base(torneTec.SystemDesk.Core.Severity.Error)
        {
            this.MainModuleNumber = 101;  // SystemDesk2
            this.SubModuleNumber = 100;  // Entities
            // Code 1001 sets this message apart from the other messages of module 101/100. It is
            // used when a new name is rejected during a rename, and the reason is added as a child
            // message.
            this.MessageCode = 1001;  // -; CheckSetName Error
            this.DialogFormat = torneTec.SystemDesk.Core.DialogFormat.DynamicText;
        }
    }
}
