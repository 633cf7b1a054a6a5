namespace proto.msg_system
{
    /// <summary>
    /// The game server that the lobby gives for a room.
    /// </summary>
    public class Machine
    {
        public string code;
        public string host;
        public int port;
    }
}
