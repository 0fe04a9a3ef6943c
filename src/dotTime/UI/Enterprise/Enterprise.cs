using System;
using System.Data;
using dotTime.DataLayer;

namespace dotTime.UI.Enterprise
{
    /// <summary>
    /// Enterprise security: who may use which application, from the security tables.
    /// </summary>
    public static class Enterprise
    {
        public static bool Enabled => Convert.ToInt32(Query("SELECT EnterpriseSecurity FROM tb_Settings").Rows[0][0]) == 1;

        public static bool CheckAdministratorsExist(Guid application, Guid role)
        {
            return Query("SELECT * FROM tb_SecurityUserRole WHERE ApplicationID = @p0 AND RoleID = @p1", application.ToString(), role.ToString()).Rows.Count > 0;
        }

        /// <summary>
        /// Whether a role of the logged-in user in the application holds the permission.
        /// </summary>
        public static bool HasPermission(Guid application, string permission)
        {
            return Query("SELECT * FROM tb_SecurityUserRole r JOIN tb_SecurityRolePermission p ON p.ApplicationID = r.ApplicationID AND p.RoleID = r.RoleID"
                + " WHERE r.EmployeeID = @p0 AND r.ApplicationID = @p1 AND p.Permission = @p2", UserContext.LoggedInUser.ToString(), application.ToString(), permission).Rows.Count > 0;
        }

        internal static DataTable Query(string sql, params object[] values)
        {
            return Connections.Query(Security.DataLayer.Connection.CurrentConnection, sql, values);
        }
    }
}
