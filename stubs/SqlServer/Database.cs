// Part of the SQL Server stand-in: hands on to a real database over ODBC (here psqlODBC to the
// evolution database on PostgreSQL) what SQL Server runs itself: batches, sp_executesql and
// calls of the database's routines. Statements written for SQL Server get the few rewrites that
// PostgreSQL needs: [name] as name, DELETE table WHERE as DELETE FROM table WHERE, an empty
// string given as a value as 0, and @Pn as ?, bound to the values in order.
using System;
using System.Collections.Generic;
using System.Data.Odbc;
using System.Linq;
using System.Text.RegularExpressions;

namespace SqlServer
{
    public class Database : IDisposable
    {
        readonly OdbcConnection _connection;

        public Database(string connectionString)
        {
            _connection = new OdbcConnection(connectionString);
            _connection.Open();
        }

        /// <summary>Runs a statement with its values: its result sets, or the rows it changed.</summary>
        public Result Execute(string sql, IEnumerable<object> values)
        {
            sql = Regex.Replace(sql, @"\[(\w+)\]", "$1");
            sql = Regex.Replace(sql, @"^(\s*DELETE\s+)(?!FROM\s)(\S+\s+WHERE\s)", "$1FROM $2", RegexOptions.IgnoreCase);
            sql = Regex.Replace(sql, @"([=,(]\s*)''", "${1}0");
            return Run(Regex.Replace(sql, @"@P\d+", "?"), values);
        }

        /// <summary>Calls the routine of that name: its first column is the return status, the next fill the output parameters in order.</summary>
        public Result Call(string name, List<Param> parameters)
        {
            Result result = Run("SELECT * FROM " + name + "(" + string.Join(", ", parameters.Select(p => "?")) + ")", parameters.Select(p => p.Value));
            if (result.Error != null) return result;
            object[] row = result.Tables[0].Value[0];
            result.ReturnStatus = Convert.ToInt32(row[0]);
            int column = 1;
            foreach (Param p in parameters.Where(p => p.Output)) p.Value = row[column++];
            result.Tables.Clear();
            return result;
        }

        Result Run(string sql, IEnumerable<object> values)
        {
            var result = new Result();
            Console.WriteLine(sql);
            try
            {
                using (var command = new OdbcCommand(sql, _connection))
                {
                    foreach (object value in values) command.Parameters.AddWithValue("p", value ?? DBNull.Value);
                    using (OdbcDataReader reader = command.ExecuteReader())
                    {
                        do
                        {
                            if (reader.FieldCount == 0) continue;
                            var rows = new List<object[]>();
                            while (reader.Read())
                                rows.Add(Enumerable.Range(0, reader.FieldCount).Select(c => reader.IsDBNull(c) ? null : reader.GetValue(c)).ToArray());
                            result.Tables.Add(new KeyValuePair<string[], List<object[]>>(Enumerable.Range(0, reader.FieldCount).Select(reader.GetName).ToArray(), rows));
                        } while (reader.NextResult());
                        if (result.Tables.Count == 0) result.Count = reader.RecordsAffected;
                    }
                }
            }
            catch (OdbcException e)
            {
                result.Error = e.Errors[0].Message;
            }
            return result;
        }

        public void Dispose()
        {
            _connection.Dispose();
        }
    }
}
