/*
 * Fixed identifiers for the program's application and its administrator role in the security
 * tables, and the connection string that the security queries read, which must be set before any
 * Enterprise query runs.
 */
using System;

namespace dotTime.Security
{
    public static class SecurityGUIDs
    {
        public static readonly Guid TimeSummit_AppSecID = new Guid("4f1c2a7e-0b35-4d8e-9a61-3c5e2f7d8b10");
    }

    public static class SecurityRole
    {
        public static readonly Guid TimeSummit_AdministratorRoleGuid = new Guid("9b7d3e21-6a4c-4f0e-8d25-1e6f4a9c2b37");
    }
}

namespace dotTime.Security.DataLayer
{
    public static class Connection
    {
        /// <summary>
        /// The connection string that the security queries use.
        /// </summary>
        public static string CurrentConnection { get; set; }
    }
}
