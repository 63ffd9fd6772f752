/*
 * Extension methods used when querying through ADO.NET. One reads a column and turns database NULL
 * into the type's default value. The other attaches a named, typed parameter to a command.
 */
using System.Data;
using System.Data.Common;
using System.Threading.Tasks;

namespace Dalrobex.Components.DataSourceServices.Shared.Helpers
{
    /// <summary>
    /// <see cref="DataSourceHelper"/> Is where anything related to D.B. queries alot can live.
    /// </summary>
    public static class DataSourceHelper
    {
        /// <summary>
        /// Returns default(TValueType) for a NULL column: 0 for int, null for string or int?.
        /// Otherwise it reads the value as that type.
        /// </summary>
        public static async Task<TValueType> GetNullableFieldValueAsync<TValueType>(this DbDataReader reader, int ordinal)
        {
            TValueType value;

            if (await reader.IsDBNullAsync(ordinal))
            {
                value = default;
            }
            else
            {
                value = await reader.GetFieldValueAsync<TValueType>(ordinal);
            }

            return value;
        }
        
        public static void AddParameter(this IDbCommand command, string name, object value, DbType type)
        {
            // The parameter is created by the command's own provider. Its name must match a
            // placeholder in the command text, such as "limit" in GetReaderAsync.
            var parameter = command.CreateParameter();
            parameter.ParameterName = name;
            parameter.Value = value;
            parameter.DbType = type;
            command.Parameters.Add(parameter);
        }

    }
}
