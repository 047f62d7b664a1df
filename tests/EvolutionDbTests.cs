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
            Sql("INSERT INTO tbDBRConnector (idDBRConnector, sName, state, idStrategy, sURL, Classes) VALUES (?, ?, ?, ?, ?, ?)", 1, "Cisco", 1, 10, "ciscocm://cucm.example.com:2748/?user=tapi&password=secret", "voice");
            Sql("INSERT INTO tbDBRConnector (idDBRConnector, sName, state, idStrategy, sURL, Classes) VALUES (?, ?, ?, ?, ?, ?)", 2, "Mail", 1, 10, "imaps://agent:secret@mail.example.com/", "mail");
            Sql("INSERT INTO tbDBRConnector (idDBRConnector, sName, state, idStrategy, sURL, Classes) VALUES (?, ?, ?, ?, ?, ?)", 3, "Off", 0, 10, "ast://pbx.example.com/", "voice");
            Sql("INSERT INTO tbDBRConnectorProperties (idDBRConnector, sKey, sValue) VALUES (?, ?, ?)", 1, "line", "100");

            string error;
            List<DBRConnector> voice = new DBRConnector(Evolution).DbGetList(new List<string> { "voice" }, new List<DBRConnectorType> { DBRConnectorType.CISCO, DBRConnectorType.AST }, out error);
            Assert.Equal("", error);
            DBRConnector cisco = voice.Single();
            Assert.Equal(DBRConnectorType.CISCO, cisco.Protocol);
            Assert.Equal("100", cisco.Properties["line"]);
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

        [Fact]
        public void SchedulesLoadWithConditionsListByCampaignAndUpdate()
        {
            Sql("DELETE FROM tbScheduleConditions WHERE idSchedule IN (20, 21)");
            Sql("DELETE FROM tbSchedule WHERE idSchedule IN (20, 21)");
            Sql("DELETE FROM CAMPANYA WHERE IDCAMPANYA IN (30, 31)");
            Sql("INSERT INTO tbSchedule (idSchedule, Name, Description) VALUES (?, ?, ?)", 20, "Office", "Weekdays");
            Sql("INSERT INTO tbSchedule (idSchedule, Name, Description) VALUES (?, ?, ?)", 21, "Night", "Nights");
            Sql("INSERT INTO CAMPANYA (IDCAMPANYA, IdSchedule) VALUES (?, ?), (?, ?)", 30, 20, 31, 21);
            Sql("INSERT INTO tbScheduleConditions (idScheduleCondition, idSchedule, Type, TimeStart, TimeFinish, WeekDayStart, WeekDayFinish) VALUES (?, ?, ?, ?, ?, ?, ?)",
                22, 20, 0, new DateTime(1911, 1, 1, 9, 0, 0), new DateTime(1911, 1, 1, 18, 0, 0), 1, 5);
            Sql("INSERT INTO tbScheduleConditions (idScheduleCondition, idSchedule, Type, DateStart, DateFinish) VALUES (?, ?, ?, ?, ?)",
                23, 20, 1, new DateTime(2026, 12, 25), new DateTime(2026, 12, 26));

            string error;
            var office = new Schedule(20, Evolution, out error);
            Assert.Equal("", error);
            Assert.Equal("Office", office.Name);
            ScheduleCondition hours = office.ScheduleConditions[22];
            Assert.Equal(new DateTime(1911, 1, 1, 9, 0, 0), hours.TimeStart);
            Assert.Equal(DayOfWeek.Friday, hours.WeekDayFinish);
            Assert.Equal(ScheduleState.Off, office.ScheduleConditions[23].Type);
            Assert.Equal(DateTime.MinValue, office.ScheduleConditions[23].TimeStart);

            Assert.Equal(new[] { "Night", "Office" }, new Schedule(Evolution).DbGetListByCampaign(new List<long> { 30, 31 }, out error).Select(s => s.Name));
            Assert.Empty(new Schedule(Evolution).DbGetListByCampaign(new List<long>(), out error));
            Assert.NotEqual("", error);

            Assert.True(office.DbUpdate(20, "Office hours", "Mon-Fri", out error));
            Assert.True(hours.DbUpdate(ScheduleState.On, null, null, new DateTime(2000, 1, 1, 8, 30, 0), new DateTime(2000, 1, 1, 17, 0, 0),
                0, 0, 0, 0, 0, 0, 0, (int)DayOfWeek.Monday, (int)DayOfWeek.Thursday, out error));
            var updated = new Schedule(20, Evolution, out error);
            Assert.Equal("Office hours", updated.Name);
            Assert.Equal(new DateTime(1911, 1, 1, 8, 30, 0), updated.ScheduleConditions[22].TimeStart);
            Assert.Equal(DayOfWeek.Thursday, updated.ScheduleConditions[22].WeekDayFinish);
            Assert.False(new Schedule(Evolution).DbUpdate(99, "None", "", out error));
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
