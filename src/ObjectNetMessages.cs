using UnityEngine.Networking;

/// <summary>
/// Message ids of the action server protocol, cast to short; each is the Flag of the message class
/// sent under it.
/// </summary>
public enum ObjectNetMessages {
    Connect = MsgType.Connect,
    AgentID = NewAgentID.Flag,
    Bucket = BucketSync.Flag,
    BroadcastEvent = EventBroadcastData.Flag,
    Register = PlayerRegister.Flag,
    NicknameQuery = global::NicknameQuery.Flag,
    SpawnObjectCommand = global::SpawnObjectCommand.Flag,
}
