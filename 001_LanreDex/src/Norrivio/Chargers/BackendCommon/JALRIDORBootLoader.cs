/*
 * Plain request containers for port operations: reserving a port with a reservation time,
 * unblocking a port, and sending a command with a string parameter.
 */
namespace Norrivio.Chargers.BackendCommon
{
    #region Data containers
    public class ReservePortData
    {
        public ReservePortData(long portId, long reservationTime)
        {
            PortId = portId;
            ReservationTime = reservationTime;
        }

        public long PortId { get; set; }
        public long ReservationTime { get; set; }
    }

    public class UnblockPortData
    {
        public UnblockPortData(long portId)
        {
            PortId = portId;
        }

        public long PortId { get; set; }
    }

    public class ManagePortData
    {
        public ManagePortData(long portId, PortCommandEnum command, string parameter)
        {
            PortId = portId;
            // Keeps the enum member's name rather than its number, so the command travels as text.
            Command = command.ToString();
            Parameter = parameter;
        }

        public long PortId { get; set; }
        public string Command { get; set; }
        public string Parameter { get; set; }
    }
    #endregion
}
