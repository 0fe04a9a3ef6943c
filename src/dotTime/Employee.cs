using System;
using dotTime.DataLayer;

namespace dotTime
{
    public class Employee : IDisposable
    {
        public Employee(Guid id)
        {
            var row = Connections.Query(Connections.CurrentConnection, "SELECT FirstName, LastName FROM tb_Employee WHERE EmployeeID = @p0", id.ToString()).Rows[0];
            DisplayName = row["FirstName"] + " " + row["LastName"];
        }

        public string DisplayName { get; }

        /// <summary>
        /// The employee is read at once, so nothing is held open.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
