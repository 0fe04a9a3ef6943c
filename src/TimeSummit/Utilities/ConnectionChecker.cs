using dotTime.DataLayer;

namespace TimeSummit.Utilities
{
    public class ConnectionChecker
    {
        public bool IsTimeSummitConnectConnection()
        {
            // Any connection string containing ".net", in any case, counts as hosted.
            return Connections.CurrentConnection.IndexOf(".net", System.StringComparison.OrdinalIgnoreCase) >= 0;
        }
    }
}
