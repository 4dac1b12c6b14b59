/// <summary>
/// Receives a message from a GameClient; sender is the client that raised it.
/// </summary>
public delegate void MessageHandler(object sender, ServiceMessages.Message m);
