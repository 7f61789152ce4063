/// <summary>
/// A manager that MetaManager collects at start-up (by cast) and hands its messages to, through
/// Send and Broadcast.
/// </summary>
public interface ISingletonManager
{
    /// <summary>
    /// Called when MetaManager sends or broadcasts a message.
    /// </summary>
    /// <param name="message">the message received.</param>
    void OnReceive(MetaManager.ManagerMessage message);
}
