/*
 * Carries the server's room state from a STATUS line.
 */
namespace proto.msg_system
{
    public class MachineStatus
    {
        public MachineStatusCode status;
    }
}
