namespace LEGO.DBIX
{
    /// <summary>
    /// This interface allows the Editor to communicate with the game
    /// scripts for the installed actions.
    /// </summary>
    public interface IDbixMessageReceiver
    {
        /// <summary>
        /// Fire-and-forget message; args are specific to each message type.
        /// </summary>
        void OnMessageReceived(object sender, DbixMessages.MessageType message, params object[] args);
        /// <summary>
        /// Get-style request returning several values, where OnGetMessageReceived returns one.
        /// </summary>
        object[] OnGetMessageReceivedMany(object sender, DbixMessages.GetMessageType message, params object[] args);
        object OnGetMessageReceived(object sender, DbixMessages.GetMessageType message, params object[] args);
    }
}
