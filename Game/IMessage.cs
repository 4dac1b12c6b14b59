using System.Collections.Generic;

/// <summary>
/// A data class that travels in a ServiceMessages.Message and is stored as a
/// Persistence.DatabaseObject: what every message and state class holds in common.
/// ServiceMessages.IMessage is the same contract under the name the service messages use.
/// </summary>
public interface IMessage
{
	void Serialize(ServiceMessages.Message message);

	void ParseFromMessage(ServiceMessages.Message message);

	void ParseFromMessage(ServiceMessages.Message message, ref uint offset);

	Persistence.DatabaseObject ToDatabaseObject();

	void FromDatabaseObject(Persistence.DatabaseObject dbObject);

	void SerializeIntoStrDictionary(Dictionary<string, string> _dict, string _prefix = "");
}
