/*
 * Tests the zaltevanDatabase stored-procedure wrapper and the DapperV2 unit of work against a
 * server started by Host.Stub under the name SqlServer. SqlServer writes the given elements under
 * a Data root into a temporary file and passes the file's quoted path, the port and an optional
 * quoted database name to that server. Results are checked both in what the client returns and in
 * the lines the server reports through Said.
 */
using System;
using System.Data;
using System.IO;
using DapperV2;
using DapperV2.UnitOfWork;
using ZALTEVAN.Core.Logging;
using Xunit;

namespace WelnoVia.Tests
{
    public class SqlServerTests
    {
        /// <summary>Test helper: the SQL Server stand-in over a data file with the given elements, handing on to the database if one is given.</summary>
        public static Host SqlServer(string elements, string database = "")
        {
            string data = Path.GetTempFileName();
            File.WriteAllText(data, "<Data>" + elements + "</Data>");
            // The database argument is quoted and added only when it is not empty.
            return Host.Stub("SqlServer", "\"" + data + "\" {port} " + (database == "" ? "" : "\"" + database + "\""));
        }

        [Fact]
        public void StoredProcedureGivesRowsAndOutputValues()
        {
            using (var sql = SqlServer("<Message IdEnvioMensaje='1' tipo='mail' eTo='ana@example.com' sAsunto='Hola' sBody='Cuerpo' />" +
                                       "<Message IdEnvioMensaje='2' idLog='7' tipo='mail' eTo='luis@example.com' sAsunto='Otro' sBody='Texto' />" +
                                       "<Message IdEnvioMensaje='3' tipo='sms' eTo='600111222' sAsunto='' sBody='Sms' />"))
            {
                // An empty server argument throws ArgumentException, and its message must not
                // contain the password.
                Assert.DoesNotContain("secret", Assert.Throws<ArgumentException>(() => new zaltevanDatabase("", "Evolution", "sa", "secret")).Message);
                var db = new zaltevanDatabase("127.0.0.1," + sql.Port, "Evolution", "sa", "secret");
                // Each parameter takes one row of four columns, filled by CargaParam. After the
                // call, the output @nRet is read back from column 2 of its row, where -1 is
                // expected to turn into 2.
                object[,] parameters = new object[3, 4];
                db.CargaParam(parameters, 0, "@msgType", "email", SqlDbType.VarChar);
                db.CargaParam(parameters, 1, "@nInt", 3, SqlDbType.Int);
                db.CargaParam(parameters, 2, "@nRet", -1, SqlDbType.Int, ParameterDirection.Output);
                DataTable rows = db.getDataSet("sp_GetMessages", parameters).Tables[0];
                Assert.Equal(2, parameters[2, 2]);
                Assert.Equal(new object[] { 2, 7, "mail", "luis@example.com", "Otro", "Texto" }, new object[] { rows.Rows[1][0], rows.Rows[1][1], rows.Rows[1][2], rows.Rows[1][3], rows.Rows[1][4], rows.Rows[1][5] });
                // The first row has no idLog attribute, so it comes back as DBNull. FechaProgEnvio
                // is a DateTime column even though the data file never sets it.
                Assert.Equal(DBNull.Value, rows.Rows[0]["idLog"]);
                Assert.IsType<DateTime>(rows.Rows[0]["FechaProgEnvio"]);

                object[,] update = new object[7, 4];
                db.CargaParam(update, 0, "@msgType", "email", SqlDbType.VarChar);
                db.CargaParam(update, 1, "@nIdEnvioMessage", 1, SqlDbType.Int);
                db.CargaParam(update, 2, "@nRespuestaEnvio", 0, SqlDbType.Int);
                db.CargaParam(update, 3, "@FechaProgEnvio", new DateTime(2030, 1, 2, 3, 4, 5), SqlDbType.DateTime);
                db.CargaParam(update, 4, "@nIntentosMAX", 3, SqlDbType.Int);
                db.CargaParam(update, 5, "@nidLog", -1, SqlDbType.Int);
                db.CargaParam(update, 6, "@nRet", -1, SqlDbType.Int, ParameterDirection.Output);
                db.execStoredProcedure("sp_ActualizaMessage", update);
                Assert.Equal(0, update[6, 2]);
                // The server must record the update of message 1 with one attempt and the given
                // date in year-month-day form.
                Assert.True(sql.Said("sp_ActualizaMessage IdEnvioMensaje=1 estado=0 intentos=1 FechaProgEnvio=2030-01-02T03:04:05"));

                // An empty name, a null parameter array and an unknown procedure must each raise
                // zaltevanException.
                Assert.Throws<zaltevanException>(() => db.getDataSet(""));
                Assert.Throws<zaltevanException>(() => db.execStoredProcedure("", null));
                Assert.Throws<zaltevanException>(() => db.getDataSet("sp_NoSuchProcedure"));
            }
        }

        [Fact]
        public void UnitOfWorkCommitsOnceAndRollsBackWithoutSaveChanges()
        {
            using (var sql = SqlServer(""))
            {
                // The factory gets a connection string to the server's port, the schema "dbo", a
                // 30-second timeout and a logger that discards output.
                var factory = new DefaultADODbContextFactory("Data Source=127.0.0.1," + sql.Port + ";Initial Catalog=Evolution;User ID=sa;Password=secret", "dbo", TimeSpan.FromSeconds(30), new DummyLoggerAdapter());
                var context = (MSSQLAdoDBContext)factory.CreateDbContext();
                // Creating the unit of work begins transaction 1 on the server. SaveChanges
                // commits it, and a second SaveChanges throws InvalidOperationException.
                using (IUnitOfWork work = context.CreateUnitOfWork())
                {
                    Assert.True(sql.Said("BEGIN TRANSACTION 1"));
                    work.SaveChanges();
                    Assert.True(sql.Said("COMMIT TRANSACTION 1"));
                    Assert.Throws<InvalidOperationException>(() => work.SaveChanges());
                }
                // The second unit of work comes from a new context and opens transaction 2.
                // Disposing it without SaveChanges rolls it back and never commits it.
                using (factory.CreateDbContext().CreateUnitOfWork())
                {
                    Assert.True(sql.Said("BEGIN TRANSACTION 2"));
                }
                Assert.True(sql.Said("ROLLBACK TRANSACTION 2"));
                Assert.False(sql.Said("COMMIT TRANSACTION 2"));
            }
        }
    }
}
