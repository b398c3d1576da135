using UnityEngine.Networking;

public partial class HRDNetManager {

    /// <summary>
    /// Message ids of the lobby protocol; each is the Flag of the message class sent under it.
    /// </summary>
    public static class NetCommand {
        public const short Connect = MsgType.Connect;
        public const short BucketSync = global::BucketSync.Flag;
        public const short BroadcastEvent = EventBroadcastData.Flag;
        public const short GameServerStatus = GameServerPing.Flag;
        public const short PlayerRegister = global::PlayerRegister.Flag;
        public const short LobbyState = global::LobbyState.Flag;
        public const short StartGame = StartGameData.Flag;
        public const short RegisterListener = global::RegisterListener.Flag;
        public const short DeviceInfoCommand = global::DeviceInfoCommand.Flag;
    }
}
