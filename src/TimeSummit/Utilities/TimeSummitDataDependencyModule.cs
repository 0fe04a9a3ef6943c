using System.Configuration;
using System.Data.Common;
using ExakTime.DependencyResolution;

namespace TimeSummit.Utilities
{
    /// <summary>
    /// Registers the provider that every database call of the program uses: the one that the
    /// DatabaseProvider setting of App.config names, else SQL Server's.
    /// </summary>
    public class TimeSummitDataDependencyModule : IDependencyModule
    {
        public void Load()
        {
            IoC.Register(DbProviderFactories.GetFactory(ConfigurationManager.AppSettings["DatabaseProvider"] ?? "System.Data.SqlClient"));
        }
    }
}
