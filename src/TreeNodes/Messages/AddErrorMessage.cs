namespace torneTec.SystemDesk.Entities.EntityFoundation.TreeNodes.Messages
{
    /// <summary>Message for 'Add Error'.</summary>
    /// <summary xml:lang="de">Meldung für "Add Error".</summary>
    /// <remarks>This message is called during adding something not allowed, like the same (sub-)entity name several times.<para>This is a template message:
    /// You can replug this message to <see cref="torneTec.SystemDesk.Core.MessageForwarder.GenericMessage">GenericMessage</see>
    /// </para></remarks>
    /// <remarks xml:lang="de">Diese Meldung wird angezeigt, wenn der Versuch etwas hinzuzufügen fehlschlägt, beispielsweise weil Sub-Entitäten mehrfach verwendet werden.<para>Dies ist eine Vorlage: Die Meldung kann an die generische Meldung <see cref="torneTec.SystemDesk.Core.MessageForwarder.GenericMessage">GenericMessage</see> angesteckt werden.</para></remarks>
    public  class AddErrorMessage : torneTec.SystemDesk.Core.RawMessage
    {
        /// <summary>Constructor of message 'Add Error'</summary>
        /// <summary xml:lang="de">Konstruktor für die Meldung "Add Error".</summary>
        public AddErrorMessage() : base(torneTec.SystemDesk.Core.Severity.Error)
        {
            this.MainModuleNumber = 101;  // SystemDesk2
            this.SubModuleNumber = 100;  // Entities
            // Code 1002 is unique within module 101/100. The dialog text comes at runtime through
            // the DynamicText format, like the other messages in this set.
            this.MessageCode = 1002;  // -; Add Error
            this.DialogFormat = torneTec.SystemDesk.Core.DialogFormat.DynamicText;
        }
    }
}
