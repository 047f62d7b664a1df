using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Odbc;
using System.Linq;
using DapperV2;
using DapperV2.UnitOfWork;
using WelnoVia.DataBase.EvolutionDb;
using WelnoVia.DataBase.EvolutionDbDoc;
using WelnoVia.Enumerator;
using ZALTEVAN.Core.Logging;
using Xunit;

namespace WelnoVia.Tests
{
    /// <summary>The Evolution database: PostgreSQL on 127.0.0.1 with src/WelnoVia/DataBase/EvolutionDb.sql, started by .ci/run.</summary>
    public class EvolutionDbTests
    {
        public const string Evolution = "Driver={PostgreSQL Unicode};Server=127.0.0.1;Port=5432;Database=evolution;Uid=evolution;Pwd=evolution;";

        /// <summary>Test helper: runs a statement with positional parameters and gives the first column of its first row.</summary>
        private static object Sql(string sql, params object[] values)
        {
            using (var connection = new OdbcConnection(Evolution))
            using (var command = new OdbcCommand(sql, connection))
            {
                connection.Open();
                foreach (object value in values) command.Parameters.AddWithValue("p", value);
                return command.ExecuteScalar();
            }
        }

        [Fact]
        public void ConnectorsLoadWithPropertiesAndWriteBackThroughTheirHandlers()
        {
            Sql("DELETE FROM tbDBRConnectorProperties WHERE idDBRConnector IN (1, 2, 3)");
            Sql("DELETE FROM tbDBRConnector WHERE idDBRConnector IN (1, 2, 3)");
            Sql("DELETE FROM tbRouteStrategy WHERE idStrategy = 10");
            Sql("INSERT INTO tbRouteStrategy (idStrategy, DN) VALUES (?, ?)", 10, "5000");
            Sql("INSERT INTO tbDBRConnector (idDBRConnector, sName, state, idStrategy, sURL, Classes) VALUES (?, ?, ?, ?, ?, ?)", 1, "Cisco", 1, 10, "ciscocm://cucm.example.com:2748/?user=tapi&Password=secret", "voice");
            Sql("INSERT INTO tbDBRConnector (idDBRConnector, sName, state, idStrategy, sURL, Classes) VALUES (?, ?, ?, ?, ?, ?)", 2, "Mail", 1, 10, "imaps://agent:secret@mail.example.com/", "mail");
            Sql("INSERT INTO tbDBRConnector (idDBRConnector, sName, state, idStrategy, sURL, Classes) VALUES (?, ?, ?, ?, ?, ?)", 3, "Off", 0, 10, "ast://pbx.example.com/", "voice");
            Sql("INSERT INTO tbDBRConnectorProperties (idDBRConnector, sKey, sValue) VALUES (?, ?, ?)", 1, "line", "100");

            string error;
            List<DBRConnector> voice = new DBRConnector(Evolution).DbGetList(new List<string> { "voice" }, new List<DBRConnectorType> { DBRConnectorType.CISCO, DBRConnectorType.AST }, out error);
            Assert.Equal("", error);
            DBRConnector cisco = voice.Single();
            Assert.Equal(DBRConnectorType.CISCO, cisco.Protocol);
            Assert.Equal("100", cisco.Properties["line"]);
            Assert.Equal("ciscocm://cucm.example.com:2748/?user=tapi&Password=******", cisco.URLSecretFree);
            Assert.Equal(new[] { 1L, 2L }, new DBRConnector(Evolution).DbGetList(new List<string> { "voice", "mail" },
                new List<DBRConnectorType> { DBRConnectorType.CISCO, DBRConnectorType.IMAPS }, out error).Select(c => c.IdDBRConnector));

            var mail = new DBRConnector(2, Evolution, out error);
            Assert.Equal("", error);
            Assert.Equal(DBRConnectorType.IMAPS, mail.Protocol);
            Assert.Equal("agent", mail.User);

            string down = "line down: " + new string('x', 400);
            cisco.OnSetErrorMsg(this, new ErrorMsgEventArgs(down));
            Assert.Equal(down, Sql("SELECT sErrorMsg FROM tbDBRConnector WHERE idDBRConnector = 1"));
            cisco.OnSetProperty(this, new PropertyEventArgs("Line", "101", "line"));
            cisco.OnSetProperty(this, new PropertyEventArgs("Device", "SEP01", "device"));
            Assert.Equal("101", Sql("SELECT sValue FROM tbDBRConnectorProperties WHERE idDBRConnector = 1 AND sKey = 'line'"));
            Assert.Equal("SEP01", Sql("SELECT sValue FROM tbDBRConnectorProperties WHERE idDBRConnector = 1 AND sKey = 'device'"));
            cisco.OnFaultyConnector(this, new FaultyConnectorEventArgs(1, "no CTI"));
            Assert.True(cisco.Faulty);
            Assert.Equal("Faulty: no CTI", Sql("SELECT sErrorMsg FROM tbDBRConnector WHERE idDBRConnector = 1"));
        }

        /// <summary>Test helper: the SQL Server stand-in handing on to the Evolution database, and its FreeTDS connection string.</summary>
        private static Host SqlServer(out string connectionString)
        {
            Host host = SqlServerTests.SqlServer("", Evolution);
            connectionString = "Driver={FreeTDS};Server=127.0.0.1;Port=" + host.Port + ";TDS_Version=7.4;UID=evolution;PWD=evolution;Database=evolution";
            return host;
        }

        [Fact]
        public void SchedulesAndConditionsAreInsertedLoadedListedUpdatedAndDeletedOverFreeTds()
        {
            string tds, error;
            using (SqlServer(out tds))
            {
                long office = new Schedule(tds).DbInsert("Office", "Weekdays", out error);
                long night = new Schedule(tds).DbInsert("Night", null, out error);
                Assert.Equal("", error);
                long hoursId = new ScheduleCondition(office, 0, tds, out error).DbInsert(ScheduleState.On, null, null, new DateTime(2000, 1, 1, 9, 0, 30),
                    new DateTime(2000, 1, 1, 18, 0, 0), null, null, null, null, null, null, null, (int)DayOfWeek.Monday, (int)DayOfWeek.Friday, out error);
                Assert.Equal("", error);
                long holiday = new ScheduleCondition(office, 0, tds, out error).DbInsert(ScheduleState.Off, new DateTime(2026, 12, 25), new DateTime(2026, 12, 26),
                    null, null, 12, null, null, 25, null, null, null, null, null, out error);

                var loaded = new Schedule(office, tds, out error);
                Assert.Equal("", error);
                Assert.Equal("Office", loaded.Name);
                ScheduleCondition hours = loaded.ScheduleConditions[hoursId];
                Assert.Equal(new DateTime(1911, 1, 1, 9, 0, 0), hours.TimeStart);
                Assert.Equal(new int?[] { null, null, null }, new[] { hours.Month, hours.MonthDay, hours.MonthFinish });
                Assert.Null(loaded.ScheduleConditions[holiday].WeekDayStart);
                Assert.Equal(DayOfWeek.Friday, hours.WeekDayFinish);
                Assert.Equal(ScheduleState.Off, loaded.ScheduleConditions[holiday].Type);
                Assert.Equal(new int?[] { 12, 25 }, new[] { loaded.ScheduleConditions[holiday].Month, loaded.ScheduleConditions[holiday].MonthDay });
                Assert.Equal(DateTime.MinValue, loaded.ScheduleConditions[holiday].TimeStart);

                Sql("DELETE FROM CAMPANYA WHERE IDCAMPANYA IN (30, 31)");
                Sql("INSERT INTO CAMPANYA (IDCAMPANYA, IdSchedule) VALUES (?, ?), (?, ?)", 30, office, 31, night);
                Assert.Equal(new[] { "Night", "Office" }, new Schedule(tds).DbGetListByCampaign(new List<long> { 30, 31 }, out error).Select(s => s.Name));
                Assert.Empty(new Schedule(tds).DbGetListByCampaign(new List<long>(), out error));
                Assert.NotEqual("", error);

                Assert.True(loaded.DbUpdate(office, "Office hours", "Mon-Fri", out error));
                Assert.True(hours.DbUpdate(ScheduleState.On, null, null, new DateTime(2000, 1, 1, 8, 30, 0), new DateTime(2000, 1, 1, 17, 0, 0),
                    null, null, null, null, null, null, null, (int)DayOfWeek.Monday, (int)DayOfWeek.Thursday, out error));
                Assert.True(loaded.ScheduleConditions[holiday].DbDelete(out error));
                var updated = new Schedule(office, tds, out error);
                Assert.Equal("Office hours", updated.Name);
                Assert.Equal(new[] { hoursId }, updated.ScheduleConditions.Keys);
                Assert.Equal(new DateTime(1911, 1, 1, 8, 30, 0), updated.ScheduleConditions[hoursId].TimeStart);
                Assert.Equal(DayOfWeek.Thursday, updated.ScheduleConditions[hoursId].WeekDayFinish);

                Assert.True(new Schedule(tds).DbDelete(office, out error));
                Assert.Equal(0L, Convert.ToInt64(Sql("SELECT count(*) FROM tbScheduleConditions WHERE idSchedule = ?", office)));
                Assert.False(new Schedule(tds).DbDelete(office, out error));
                Assert.Equal("Error al actualizar el calendario.", error);
            }
        }

        [Fact]
        public void ContactoDocIsAddedByItsProcedureAndGetsItsTimesOverFreeTds()
        {
            string tds;
            using (SqlServer(out tds))
            {
                var contact = new ContactoDoc(tds);
                var start = new DateTime(2026, 1, 5, 9, 30, 0);
                contact.Load(-1, 77, "Factura", 11, 12, 13, 14, 0, 15, 16, start, start.AddSeconds(5), start.AddMinutes(3), ETipoContacto.Sujeto,
                    ESentidoContacto.Entrada, ECanal.Telefonico, false, "ana@example.com", "soporte@example.com", "Texto", 0, "loc");
                long id = contact.AltaContactoDoc();
                Assert.True(id > 0);
                Assert.Equal(id, contact.IdContacto);
                Assert.Equal("77 Factura 11 15 ana@example.com Texto 1 1 2026-01-05 09:30:00 2026-01-05 09:30:05 2026-01-05 09:33:00",
                    Sql("SELECT concat_ws(' ', idDocument, sSubject, idTransaccion, idSujeto, sOrigen, sContenido, nTipo, nSentido, tInicio, tEstablecimiento, tFinal) " +
                        "FROM tbContactos WHERE idContacto = ?", id));
            }
        }

        [Fact]
        public void DocumentsAreSavedLoadedUpdatedAndDeleted()
        {
            var document = new Document(Evolution)
            {
                MimeType = "text/plain", Subject = "Contrato", Content = new byte[] { 1, 2, 3, 0, 255 },
                Properties = new Dictionary<string, string> { { "cliente", "42" }, { "canal", "mail" } },
            };
            long id = document.Save();
            Assert.True(id > 0);

            var loaded = new Document(id, Evolution);
            Assert.Equal("Contrato", loaded.Subject);
            Assert.Equal(new byte[] { 1, 2, 3, 0, 255 }, loaded.Content);
            Assert.Equal(5, loaded.ContentLen);
            Assert.Equal("42", loaded.Properties["cliente"]);

            loaded.Subject = "Contrato firmado";
            loaded.Content = new byte[] { 9 };
            loaded.Properties = new Dictionary<string, string> { { "cliente", "43" }, { "estado", "firmado" } };
            Assert.True(loaded.Update());
            var updated = new Document(id, Evolution);
            Assert.Equal("Contrato firmado", updated.Subject);
            Assert.Equal(new byte[] { 9 }, updated.Content);
            Assert.Equal(new[] { "canal", "cliente", "estado" }, updated.Properties.Keys.OrderBy(k => k));
            Assert.Equal("43", updated.Properties["cliente"]);

            Assert.True(updated.Delete());
            Assert.Null(Sql("SELECT subject FROM document WHERE document_id = ?", id));
            Assert.Null(Sql("SELECT name FROM document_property WHERE document_id = ?", id));
        }

        [Fact]
        public void OdbcUnitOfWorkCommitsOnceAndRollsBackWithoutSaveChanges()
        {
            var factory = new DefaultOdbcContextFactory(Evolution, "", TimeSpan.FromSeconds(30), new DummyLoggerAdapter());
            DbContext committed = factory.CreateDbContext();
            using (IUnitOfWork work = committed.CreateUnitOfWork())
            {
                Assert.True(committed.IsTransactionStarted);
                work.SaveChanges();
                Assert.False(committed.IsTransactionStarted);
                Assert.Throws<InvalidOperationException>(() => work.SaveChanges());
            }
            DbContext rolledBack = factory.CreateDbContext();
            using (rolledBack.CreateUnitOfWork())
            {
                Assert.True(rolledBack.IsTransactionStarted);
            }
            Assert.False(rolledBack.IsTransactionStarted);
        }
    }
}
