/*
 * Turns each row of the table named tb_ plus the entity type's name into a new instance, copying
 * each column into the public property of the same name after converting it to that property's
 * type. All reads share one connection, opened with the current connection string when the
 * repository is created and closed by Dispose. GetAll yields lazily, so the query runs only when
 * enumeration starts.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using dotTime.DataLayer;

namespace dotTime.EntityFramework.QueryRepository
{
    /// <summary>
    /// Reads entities from their tables (tb_&lt;entity&gt;) on one connection.
    /// </summary>
    public class ApplicationQueryRepository : IDisposable
    {
        private readonly DbConnection _connection = Connections.Open(Connections.CurrentConnection);

        public IEnumerable<T> GetAll<T>() where T : new()
        {
            foreach (DataRow row in Connections.Query(_connection, "SELECT * FROM tb_" + typeof(T).Name).Rows)
            {
                var entity = new T();
                foreach (DataColumn column in row.Table.Columns)
                {
                    // A column with no matching property, or a null value, is skipped and leaves
                    // the property at its default.
                    var property = typeof(T).GetProperty(column.ColumnName);
                    if (property != null && !row.IsNull(column))
                        property.SetValue(entity, Convert.ChangeType(row[column], property.PropertyType));
                }
                yield return entity;
            }
        }

        public void Dispose()
        {
            _connection.Dispose();
        }
    }
}
