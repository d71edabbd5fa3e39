namespace torneTec.SystemDesk.Entities.EntityFoundation.TreeNodes.Messages
{
    /// <summary>Message for 'Delete Error With Internal Error'.</summary>
    /// <summary xml:lang="de">Meldung für "Delete Error With Internal Error".</summary>
    /// <remarks>This message is called during deleting something not allowed, like an internal error.<para>This is a template message:
    /// You can replug this message to <see cref="torneTec.SystemDesk.Core.MessageForwarder.GenericMessage">GenericMessage</see>
    /// </para></remarks>
    /// <remarks xml:lang="de">Diese Meldung wird angezeigt, wenn der Versuch etwas zu Löschen fehlschlägt, beispielsweise weil ein interner Fehler vorliegt.<para>Dies ist eine Vorlage: Die Meldung kann an die generische Meldung <see cref="torneTec.SystemDesk.Core.MessageForwarder.GenericMessage">GenericMessage</see> angesteckt werden.</para></remarks>
    public  class DeleteErrorWithInternalErrorMessage : torneTec.SystemDesk.Core.RawMessage
    {
        /// <summary>Constructor of message 'Delete Error With Internal Error'</summary>
        /// <summary xml:lang="de">Konstruktor für die Meldung "Delete Error With Internal Error".</summary>
        public DeleteErrorWithInternalErrorMessage() : base(torneTec.SystemDesk.Core.Severity.Error)
        {
            this.MainModuleNumber = 101;  // SystemDesk2
            this.SubModuleNumber = 100;  // Entities
            // Code 1005 is unique within module 101/100. It is the internal-error variant of
            // Delete Error, which uses 1003, and the text is supplied at runtime.
            this.MessageCode = 1005;  // -; Delete Error With Internal Error
            this.DialogFormat = torneTec.SystemDesk.Core.DialogFormat.DynamicText;
        }
    }
}
