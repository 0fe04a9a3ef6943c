using dotTime.DataLayer;

namespace TimeSummit.Utilities
{
    public class ConnectionChecker
    {
        public bool IsTimeSummitConnectConnection()
        {
            // Any connection string containing ".net", compared case-sensitively, counts as
            // hosted.
            return Connections.CurrentConnection.Contains(".net");
        }
    }
}
