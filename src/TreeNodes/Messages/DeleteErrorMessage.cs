namespace torneTec.SystemDesk.Entities.EntityFoundation.TreeNodes.Messages
{
    /// <summary>Message for 'Delete Error'.</summary>
    /// <summary xml:lang="de">Meldung für "Delete Error".</summary>
    /// <remarks>This message is called during deleting something not allowed, like a child entity with same name.<para>This is a template message:
    /// You can replug this message to <see cref="torneTec.SystemDesk.Core.MessageForwarder.GenericMessage">GenericMessage</see>
    /// </para></remarks>
    /// <remarks xml:lang="de">Diese Meldung wird angezeigt, wenn der Versuch etwas zu löschen fehlschlägt, beispielsweise eine Unter-Entität, die gleichen Namens ist.<para>Dies ist eine Vorlage: Die Meldung kann an die generische Meldung <see cref="torneTec.SystemDesk.Core.MessageForwarder.GenericMessage">GenericMessage</see> angesteckt werden.</para></remarks>
    public  class DeleteErrorMessage : torneTec.SystemDesk.Core.RawMessage
    {
        /// <summary>Constructor of message 'Delete Error'</summary>
        /// <summary xml:lang="de">Konstruktor für die Meldung "Delete Error".</summary>
        public DeleteErrorMessage() : base(torneTec.SystemDesk.Core.Severity.Error)
        {
            this.MainModuleNumber = 101;  // SystemDesk2
            this.SubModuleNumber = 100;  // Entities
            // Code 1003 is unique within module 101/100. It follows Add Error, 1002, in this
            // numbering, and the text is supplied dynamically at runtime.
            this.MessageCode = 1003;  // -; Delete Error
            this.DialogFormat = torneTec.SystemDesk.Core.DialogFormat.DynamicText;
        }
    }
}
