/*
 * Reads an audited entity's column values through Entity Framework's DbEntityEntry, either as
 * stored in the database or as held in memory, and turns its key columns into one loggable value.
 */
using System.Collections.Generic;
using System.Data.Entity.Infrastructure;
using System.Linq;

namespace Projeto.Models.Auditoria.Extensions
{
    public static class DbEntryExtensions
    {
        /// <summary>
        /// get the current value in the database
        /// </summary>
        /// <param name="dbEntry"></param>
        /// <param name="columnName"></param>
        /// <returns></returns>
        public static object GetDatabaseValue(this DbEntityEntry dbEntry, string columnName)
        {
            // GetDatabaseValues queries the database on each call, so this returns the stored
            // value, not any unsaved change on the entity.
            var values = dbEntry.GetDatabaseValues();
            return values.GetValue<object>(columnName);
        }

        public static object GetPrimaryKeyValues(this DbEntityEntry dbEntry, IEnumerable<string> columnNames)
        {
            var count = columnNames.Count();

            // One key yields its raw value; several yield a braced, comma-joined string in the
            // given order, e.g. Id 5 and Seq 7 give "{5,7}", with one database read per column.
            if (count == 1) return dbEntry.GetDatabaseValues().GetValue<object>(columnNames.First());
            if (count > 1) return "{" +
                                  string.Join(",", columnNames.Select(colName => dbEntry.GetDatabaseValues().GetValue<object>(colName))) +
                                   "}";


            // Reached only when no key column names are given.
            throw new KeyNotFoundException("key not found for " + dbEntry.Entity.GetType().FullName);
        }

        /// <summary>
        /// get the currentValue dbEntry
        /// </summary>
        /// <param name="dbEntry"></param>
        /// <param name="columnName"></param>
        /// <returns></returns>
        public static object GetCurrentValue(this DbEntityEntry dbEntry, string columnName)
        {
            // Unlike GetDatabaseValue, reads the in-memory current value, so unsaved changes are
            // included.
            return dbEntry.CurrentValues.GetValue<object>(columnName);
        }
    }
}
