/// <summary>
/// Payload type a Messenger event is broadcast with; OnMessage subscribes with the matching
/// listener signature.
/// </summary>
public enum EventActionType
{
    VOID,
    STRING,
    INT,
    BOOL
}
