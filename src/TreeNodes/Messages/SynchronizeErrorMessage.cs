namespace torneTec.SystemDesk.Entities.EntityFoundation.TreeNodes.Messages
{
    /// <summary>Message for 'Synchronize Error'.</summary>
    /// <summary xml:lang="de">Meldung für "Synchronize Error".</summary>
    /// <remarks>This message is called when the attempt to synchronize something fails.<para>This is a template message:
    /// You can replug this message to <see cref="torneTec.SystemDesk.Core.MessageForwarder.GenericMessage">GenericMessage</see>
    /// </para></remarks>
    /// <remarks xml:lang="de">Diese Meldung wird angezeigt, wenn der Versuch der Synchronisation etwas fehlschlägt.<para>Dies ist eine Vorlage: Die Meldung kann an die generische Meldung <see cref="torneTec.SystemDesk.Core.MessageForwarder.GenericMessage">GenericMessage</see> angesteckt werden.</para></remarks>
    public  class SynchronizeErrorMessage : torneTec.SystemDesk.Core.RawMessage
    {
        /// <summary>Constructor of message 'Synchronize Error'</summary>
        /// <summary xml:lang="de">Konstruktor für die Meldung "Synchronize Error".</summary>
        public SynchronizeErrorMessage() : base(torneTec.SystemDesk.Core.Severity.Error)
        {
            // Together with MessageCode, these module numbers identify this message. The module
            // numbers are the same for every message in this set, and only MessageCode differs,
            // here 1000.
            this.MainModuleNumber = 101;  // SystemDesk2
            this.SubModuleNumber = 100;  // Entities
            this.MessageCode = 1000;  // -; Synchronize Error
            // DynamicText means the dialog text is supplied at runtime and not fixed by the
            // message type.
            this.DialogFormat = torneTec.SystemDesk.Core.DialogFormat.DynamicText;
        }
    }
}
