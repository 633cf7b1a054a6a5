/*
 * Lists the room states the server can report.
 */
namespace proto.msg_system
{
    public enum MachineStatusCode
    {
        ST_WAITING,
        ST_READY
    }
}
