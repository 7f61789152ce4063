/// <summary>
/// Anything that registers with PlayerIoManager to hear the game server's messages.
/// </summary>
public interface IPlayerIoListener
{
    /// <summary>
    /// Called for every message that arrives from the game server.
    /// </summary>
    /// <param name="message">the player io message.</param>
    void GotMessage(PlayerIOClient.Message message);
}
