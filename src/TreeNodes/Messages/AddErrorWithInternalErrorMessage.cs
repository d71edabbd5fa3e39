namespace torneTec.SystemDesk.Entities.EntityFoundation.TreeNodes.Messages
{
    /// <summary>Message for 'Add Error With Internal Error'.</summary>
    /// <summary xml:lang="de">Meldung für "Add Error With Internal Error".</summary>
    /// <remarks>This message is called during adding something not allowed, like an internal error.<para>This is a template message:
    /// You can replug this message to <see cref="torneTec.SystemDesk.Core.MessageForwarder.GenericMessage">GenericMessage</see>
    /// </para></remarks>
    /// <remarks xml:lang="de">Diese Meldung wird angezeigt, wenn der Versuch etwas hinzuzufügen fehlschlägt, beispielsweise weil ein interner Fehler vorliegt.<para>Dies ist eine Vorlage: Die Meldung kann an die generische Meldung <see cref="torneTec.SystemDesk.Core.MessageForwarder.GenericMessage">GenericMessage</see> angesteckt werden.</para></remarks>
    public  class AddErrorWithInternalErrorMessage : torneTec.SystemDesk.Core.RawMessage
    {
        /// <summary>Constructor of message 'Add Error With Internal Error'</summary>
        /// <summary xml:lang="de">Konstruktor für die Meldung "Add Error With Internal Error".</summary>
        public AddErrorWithInternalErrorMessage() : base(torneTec.SystemDesk.Core.Severity.Error)
        {
            this.MainModuleNumber = 101;  // SystemDesk2
            this.SubModuleNumber = 100;  // Entities
            // Code 1004 is unique within module 101/100. It is the internal-error variant of Add
            // Error, which uses 1002, and the text is supplied at runtime.
            this.MessageCode = 1004;  // -; Add Error With Internal Error
            this.DialogFormat = torneTec.SystemDesk.Core.DialogFormat.DynamicText;
        }
    }
}
