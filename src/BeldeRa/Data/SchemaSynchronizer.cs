/*
 * Brings an SQLite database in line with C# model types. For each type passed to EnsureSchema, it
 * creates the table if absent and then adds a column for every public instance property the table
 * lacks. Table names come from a [Table] attribute or the type name, and column types come from
 * MapClrTypeToSqlite. It only creates tables and adds columns; existing columns are never changed
 * or dropped, and extra columns are left alone.
 */
using Dapper;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data;
using System.Data.SQLite;
using System.Linq;
using System.Reflection;

namespace BeldeRa.Data
{
    public static class SchemaSynchronizer
    {
        /// <summary>
        /// Uses the same connection string as Cache, so it works on the seeded working copy.
        /// </summary>
        static string GetConnectionString() => Cache.GetConnectionString();

        /// <summary>
        /// For each model type, ensure the table exists and
        /// that every public property is a column.
        /// </summary>
        public static void EnsureSchema(params Type[] entityTypes)
        {
            using (var db = new SQLiteConnection(GetConnectionString()))
            {
                db.Open();

                // Types are handled in order on one open connection with no transaction, so a
                // failure partway keeps the changes already made for earlier types.
                foreach (Type t in entityTypes)
                {
                    // 1) Table name (use [Table("xyz")] if supplied)
                    var tableName = t.GetCustomAttribute<TableAttribute>()?.Name ?? t.Name;

                    // 2) Does the table exist? Table names are case-insensitive in SQLite.
                    var exists = db.ExecuteScalar<int>(
                            "SELECT COUNT(1) FROM sqlite_master WHERE type='table' AND name=@Table COLLATE NOCASE;",
                            new { Table = tableName }
                        );

                    // Example: Contact carries [Table("contact")], and a table created as Contact
                    // is found by the NOCASE match, so no second table is made.
                    if (exists == 0)
                    {
                        // Table does not exist → create it
                        var cols = new List<string>();
                        foreach (var prop in t.GetProperties(BindingFlags.Public | BindingFlags.Instance))
                        {
                            var colName = prop.Name;
                            var sqlType = MapClrTypeToSqlite(prop.PropertyType);
                            // A property named Id in any letter case, typed int or long, becomes
                            // the autoincrementing primary key written as [Id]. An Id of any other
                            // type becomes an ordinary column.
                            if (string.Equals(colName, "Id", StringComparison.OrdinalIgnoreCase)
                                && (prop.PropertyType == typeof(int) || prop.PropertyType == typeof(long)))
                            {
                                cols.Add("[Id] INTEGER PRIMARY KEY AUTOINCREMENT");
                            }
                            else
                            {
                                cols.Add($"[{colName}] {sqlType}");
                            }
                        }
                        // A table created here already has every property as a column, so the
                        // column pass below finds nothing to add for it.
                        var createSql = $"CREATE TABLE [{tableName}] ({string.Join(", ", cols)});";
                        db.Execute(createSql);
                    }

                    // 3) Existing columns via PRAGMA
                    var existingCols = db.Query<PragmaColumn>(
                            $"PRAGMA table_info([{tableName}]);",
                            commandType: null,         // default
                            buffered: true,            // stream into a List
                            commandTimeout: null       // default
                        )
                        .Select(c => c.name)
                        .ToHashSet(StringComparer.OrdinalIgnoreCase);

                    // 4) Which props are missing?
                    foreach (var prop in t.GetProperties(BindingFlags.Public | BindingFlags.Instance))
                    {
                        var colName = prop.Name;
                        // The added column has no default or NOT NULL, so existing rows hold NULL
                        // in it.
                        if (!existingCols.Contains(colName))
                        {
                            var sqlType = MapClrTypeToSqlite(prop.PropertyType);
                            var alter = $"ALTER TABLE [{tableName}] ADD COLUMN [{colName}] {sqlType};";
                            db.Execute(alter);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Receives table_info rows, which Dapper maps by column name; that is why the property
        /// names are lower case. Only name is read.
        /// </summary>
        class PragmaColumn
        {
            public int cid { get; set; }
            public string name { get; set; }
            public string type { get; set; }
            public bool notnull { get; set; }
            public string dflt_value { get; set; }
            public bool pk { get; set; }
        }

        /// <summary>
        /// Very simple CLR→SQLite type mapping.
        /// </summary>
        static string MapClrTypeToSqlite(Type t)
        {
            // Unwraps Nullable<T>, so int? maps like int to INTEGER.
            t = Nullable.GetUnderlyingType(t) ?? t;

            // integers & other whole-number CLR types
            if (t == typeof(int)
                || t == typeof(long)
                || t.IsEnum)
            {
                // Enums map to INTEGER, which matches Dapper writing enum parameters as their
                // numeric value.
                return "INTEGER";
            }

            // booleans (SQLite doesn’t have a native boolean—recommend INTEGER 0/1)
            if (t == typeof(bool))
            {
                return "INTEGER";
            }

            // floating-point
            if (t == typeof(double)
                || t == typeof(float)
                || t == typeof(decimal))
            {
                // decimal is stored as REAL, a floating-point type, so digits beyond double
                // precision are lost.
                return "REAL";
            }

            // strings & dates
            if (t == typeof(string)
                || t == typeof(DateTime))
            {
                // DateTime gets a TEXT column; the provider chooses the text format it writes.
                return "TEXT";
            }

            // binary blobs
            if (t == typeof(byte[]))
            {
                return "BLOB";
            }

            // fallback
            return "TEXT";
        }
    }
}
