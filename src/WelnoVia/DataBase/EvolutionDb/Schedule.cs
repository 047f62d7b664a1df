/*
 * Reads and writes schedules in tbSchedule over ODBC, together with their condition rows in
 * tbScheduleConditions. Each instance keeps a connection string, and every database method opens
 * its own connection with it. The id constructor runs DbGet, which fills Name and Description and
 * then builds one ScheduleCondition per condition row, keyed by condition id. The list methods
 * build a header-only Schedule from each row through the DataRow constructor and skip any row that
 * throws. Failures come back as text in an out msgError, which is empty on success; only the
 * DataRow constructor logs the error and rethrows it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Odbc;
using System.Linq;
using WelnoVia.ZALTEVAN.DataBase.EvolutionDb;
using WelnoVia.Enumerator;
using System.Configuration;

namespace WelnoVia.DataBase.EvolutionDb
{
    public class Schedule
    {
        /// <summary>
        /// Set only by SetSchedule from a loaded row, so it stays 0 on instances made with the
        /// connection-string constructor.
        /// </summary>
        public Int64 IdSchedule { get; private set; }
        public string Name { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// Keyed by IdScheduleCondition and filled by SetScheduleConditions; it stays empty when
        /// the schedule has no condition rows or was not loaded through DbGet.
        /// </summary>
        public Dictionary<Int64, ScheduleCondition> ScheduleConditions { get; set; }

        /// <summary>
        /// Used by every query here and passed on to each ScheduleCondition and to each Schedule
        /// built by the list methods.
        /// </summary>
        private string EvolutionDbConnectionString { get; set; }

        /// <summary>
        /// Builds an empty instance that only holds the connection, for calling DbGetList,
        /// DbInsert, DbUpdate or DbDelete.
        /// </summary>
        public Schedule(string sEvolutionDbConnectionString)
        {
            ScheduleConditions = new Dictionary<Int64, ScheduleCondition>();
            EvolutionDbConnectionString = sEvolutionDbConnectionString;
        }

        /// <summary>
        /// The row must have IdSchedule, Name and Description columns; conditions are not loaded
        /// here. The connection string defaults to empty when none is passed.
        /// </summary>
        public Schedule(DataRow dataRow, string sEvolutionDbConnectionString = "")
        {
            ScheduleConditions = new Dictionary<Int64, ScheduleCondition>();
            EvolutionDbConnectionString = sEvolutionDbConnectionString;
            try
            {
                SetSchedule(dataRow);
            }
            catch (Exception ex)
            {
                // Logs the thread id and the fields set before the failure. If IdSchedule is
                // DBNull, Convert.ToInt64 throws first, so the log shows IdSchedule 0 and empty
                // Name and Description.
                string msg = string.Format("[{0}] Error al crear Schedule [ IdSchedule:{1}, Name:{2}, Description:{3}, Error:{4} ]", System.Threading.Thread.CurrentThread.ManagedThreadId,
                    IdSchedule, Name, Description, ex.Message);
                zaltevanTracer.Error(msg,"Schedule");
                // Rethrows so that DbGetList and DbGetListByCampaign can drop the row.
                throw;
            }
        }

        /// <summary>
        /// The bool from DbGet is discarded, so callers must check msgError: it is empty on
        /// success, and holds a not-found text or the exception message otherwise.
        /// </summary>
        public Schedule(Int64 idSchedule, string sEvolutionDbConnectionString, out string msgError)
        {
            ScheduleConditions = new Dictionary<Int64, ScheduleCondition>();
            EvolutionDbConnectionString = sEvolutionDbConnectionString;
            DbGet(idSchedule, out msgError);
        }

        /// <summary>
        /// Runs two queries in sequence on one connection: the header first, then the conditions. A
        /// missing header returns false with a message, while zero condition rows still count as
        /// success.
        /// </summary>
        private bool DbGet(Int64 idSchedule, out string msgError)
        {
            OdbcDataAdapter odaDatosSchedule = null;
            DataTable dtDatosSchedule = null;
            OdbcDataAdapter odaDatosScheduleConditions = null;
            DataTable dtDatosScheduleConditions = null;
            try
            {
                using (OdbcConnection conn = new OdbcConnection(EvolutionDbConnectionString))
                {
                    conn.Open();
                    using (OdbcCommand cmd = new OdbcCommand())
                    {
                        cmd.Connection = conn;
                        cmd.CommandType = System.Data.CommandType.Text;
                        cmd.CommandText = String.Format("SELECT idSchedule, Name, Description FROM tbSchedule WHERE idSchedule = {0}", idSchedule);
                        odaDatosSchedule = new OdbcDataAdapter(cmd);
                        dtDatosSchedule = new DataTable();
                        odaDatosSchedule.Fill(dtDatosSchedule);
                        // Only the first matching row is used.
                        if (dtDatosSchedule != null && dtDatosSchedule.Rows != null && dtDatosSchedule.Rows.Count > 0)
                        {
                            SetSchedule(dtDatosSchedule.Rows[0]);
                            msgError = "";
                        }
                        else
                        {
                            msgError = string.Format("No se encuentra el calendario ({0}).", idSchedule);
                            return false;
                        }
                        // Reuses the same command and open connection, and only changes the text.
                        cmd.CommandText = String.Format("SELECT idScheduleCondition, idSchedule, Type, DateStart, DateFinish, TimeStart, TimeFinish, "
                            + " Month, MonthStart, MonthFinish, MonthDay, MonthDayStart, MonthDayFinish, WeekDay, WeekDayStart, WeekDayFinish"
                            + " FROM tbScheduleConditions WHERE idSchedule = {0}", idSchedule);
                        odaDatosScheduleConditions = new OdbcDataAdapter(cmd);
                        dtDatosScheduleConditions = new DataTable();
                        odaDatosScheduleConditions.Fill(dtDatosScheduleConditions);
                        // With no rows the dictionary stays empty and msgError keeps the empty
                        // value set above.
                        if (dtDatosScheduleConditions != null && dtDatosScheduleConditions.Rows != null && dtDatosScheduleConditions.Rows.Count > 0)
                        {
                            SetScheduleConditions(dtDatosScheduleConditions.Rows);
                            msgError = "";
                        }
                    }
                    // The data has already been copied into properties, so the finally block can
                    // dispose the adapters and tables.
                    return true;
                }
            }
            catch (Exception ex)
            {
                // The fields set before the exception stay on the instance, and the method returns
                // false below.
                msgError = ex.Message;
            }
            finally
            {
                // Each object is disposed only if it was created, because an exception can occur
                // before any of them exist.
                if (odaDatosSchedule != null) { odaDatosSchedule.Dispose(); }
                if (dtDatosSchedule != null) { dtDatosSchedule.Dispose(); }
                if (odaDatosScheduleConditions != null) { odaDatosScheduleConditions.Dispose(); }
                if (dtDatosScheduleConditions != null) { dtDatosScheduleConditions.Dispose(); }
            }
            return false;
        }

        /// <summary>
        /// DataColumnCollection falls back to a case-insensitive match, so "IdSchedule" finds the
        /// selected idSchedule column. Convert.ToString turns DBNull into an empty string, and
        /// Convert.ToInt64 throws on DBNull.
        /// </summary>
        private void SetSchedule(DataRow row)
        {
            IdSchedule = Convert.ToInt64(row["IdSchedule"]);
            Name = Convert.ToString(row["Name"]);
            Description = Convert.ToString(row["Description"]);
        }
        /// <summary>
        /// The first time a condition id appears, this creates a ScheduleCondition, whose
        /// constructor runs its own query on a separate connection while the outer one is still
        /// open. Every row then overwrites the condition's fields, so a repeated id keeps the
        /// values of its last row. The constructor's error message is ignored.
        /// </summary>
        private void SetScheduleConditions(DataRowCollection rows)
        {
            string sMsgError = string.Empty;
            Int64 idScheduleCondition;
            foreach (DataRow row in rows)
            {
                idScheduleCondition = Convert.ToInt64(row["IdScheduleCondition"]);
                if (!ScheduleConditions.ContainsKey(idScheduleCondition))
                {
                    ScheduleCondition sc = new ScheduleCondition(Convert.ToInt64(row["IdSchedule"]), idScheduleCondition, EvolutionDbConnectionString, out sMsgError);
                    ScheduleConditions.Add(idScheduleCondition, sc);
                }
                ScheduleConditions[idScheduleCondition].SetScheduleConditions(row);
            }
        }

        /// <summary>
        /// Returns every schedule ordered by Name, with header fields only. If the query throws, it
        /// returns the list built so far, which is empty because Fill runs before any row is added,
        /// and puts the message in msgError.
        /// </summary>
        public List<Schedule> DbGetList(out string msgError)
        {
            List<Schedule> Lista = new List<Schedule>();
            OdbcDataAdapter odaDatos = null;
            DataTable dtDatos = null;

            try
            {
                using (OdbcConnection conn = new OdbcConnection(EvolutionDbConnectionString))
                {
                    conn.Open();
                    using (OdbcCommand cmd = new OdbcCommand())
                    {
                        cmd.Connection = conn;
                        cmd.CommandType = System.Data.CommandType.Text;
                        cmd.CommandText = String.Format("SELECT idSchedule, Name, Description FROM tbSchedule ORDER BY Name");
                        odaDatos = new OdbcDataAdapter(cmd);
                        dtDatos = new DataTable();
                        odaDatos.Fill(dtDatos);
                        if (dtDatos != null && dtDatos.Rows != null)
                        {
                            foreach (DataRow row in dtDatos.Rows)
                            {
                                try
                                {
                                    // A bad row is left out. The DataRow constructor has already
                                    // logged it.
                                    Lista.Add(new Schedule(row, EvolutionDbConnectionString));
                                }
                                catch (Exception) { }
                            }
                        }
                    }
                }
                msgError = "";
                return Lista;
            }
            catch (Exception ex)
            {
                msgError = ex.Message;
            }
            finally
            {
                if (odaDatos != null) { odaDatos.Dispose(); }
                if (dtDatos != null) { dtDatos.Dispose(); }
            }
            return Lista;
        }

        /// <summary>
        /// The campaign ids are joined into the IN list. For example, [3, 7] gives "3,7", and that
        /// produces IN (3,7). An empty list gives IN (); any exception from that query comes back
        /// through msgError with an empty result.
        /// </summary>
        public List<Schedule> DbGetListByCampaign(List<Int64> campaignList, out string msgError)
        {
            List<Schedule> Lista = new List<Schedule>();
            OdbcDataAdapter odaDatos = null;
            DataTable dtDatos = null;

            try
            {
                using (OdbcConnection conn = new OdbcConnection(EvolutionDbConnectionString))
                {
                    conn.Open();
                    using (OdbcCommand cmd = new OdbcCommand())
                    {
                        string sCampaignIds = string.Join(",", campaignList);
                        cmd.Connection = conn;
                        cmd.CommandType = System.Data.CommandType.Text;
                        // The subquery selects the schedule ids of the listed campaigns. A
                        // schedule used by several of them still appears once, because the filter
                        // applies to tbSchedule rows.
                        string query = "SELECT idSchedule, Name, Description FROM tbSchedule " +
                                       "WHERE idSchedule IN (select IdSchedule from CAMPANYA where IDCAMPANYA in ("+ sCampaignIds + ")) " +
                                       "ORDER BY Name";
                        cmd.CommandText = query;
                        odaDatos = new OdbcDataAdapter(cmd);
                        dtDatos = new DataTable();
                        odaDatos.Fill(dtDatos);
                        if (dtDatos != null && dtDatos.Rows != null)
                        {
                            foreach (DataRow row in dtDatos.Rows)
                            {
                                try
                                {
                                    Lista.Add(new Schedule(row, EvolutionDbConnectionString));
                                }
                                catch (Exception) { }
                            }
                        }
                    }
                }
                msgError = "";
                return Lista;
            }
            catch (Exception ex)
            {
                msgError = ex.Message;
            }
            finally
            {
                if (odaDatos != null) { odaDatos.Dispose(); }
                if (dtDatos != null) { dtDatos.Dispose(); }
            }
            return Lista;
        }

        #region INSERT

        /// <summary>
        /// Takes a new id from Common.GetFreeId. A return of -1 means no id was obtained, and the
        /// method returns 0 with a message. On success it returns the new id and leaves this
        /// instance's fields unchanged.
        /// </summary>
        public Int64 DbInsert(string Name, string Description, out string msgError)
        {
            msgError = String.Empty;
            // The Owner setting is put directly in front of the table name. If the setting is
            // missing, the null formats as empty text.
            string sOwner = System.Configuration.ConfigurationManager.AppSettings["Owner"] as string;

            try
            {
                long lContact = global::WelnoVia.ZALTEVAN.DataBase.EvolutionDb.Common.GetFreeId(MaxTablas.TbSchedule, EvolutionDbConnectionString);
                if (lContact != -1)
                {
                    using (OdbcConnection conn = new OdbcConnection(EvolutionDbConnectionString))
                    {
                        conn.Open();
                        // ODBC binds the ? markers by position, in the order the parameters are
                        // added. The "@Name" and "@Description" labels play no part in matching.
                        using (OdbcCommand cmd = new OdbcCommand(string.Format(" INSERT INTO {0}[tbSchedule] ([idSchedule], [Name], [Description]) VALUES ( {1}, ?, ? )", sOwner, lContact), conn))
                        {
                            cmd.Parameters.AddWithValue("@Name", Name ?? string.Empty);
                            cmd.Parameters.AddWithValue("@Description", Description ?? string.Empty);
                            cmd.ExecuteNonQuery();
                            return lContact;
                        }
                    }
                }
                else
                {
                    msgError = "No se ha podido obtener idSchedule.";
                    return 0;
                }
            }
            catch (Exception ex)
            {
                msgError = ex.Message;
                return 0;
            }
        }

        #endregion

        #region UPDATE

        /// <summary>
        /// The Name and Description parameters hide the properties; only the database row changes,
        /// not this instance.
        /// </summary>
        public bool DbUpdate(Int64 idSchedule, string Name, string Description, out string msgError)
        {
            string sOwner = System.Configuration.ConfigurationManager.AppSettings["Owner"] as string;

            try
            {
                using (OdbcConnection conn = new OdbcConnection(EvolutionDbConnectionString))
                {
                    conn.Open();

                    using (OdbcCommand cmd = new OdbcCommand(string.Format("UPDATE {0}tbSchedule SET Name=?, Description=? where idSchedule={1}", sOwner, idSchedule)
                        , conn))
                    {
                        cmd.Parameters.AddWithValue("@Name", Name ?? string.Empty);
                        cmd.Parameters.AddWithValue("@Description", Description ?? string.Empty);
                        int iResult = cmd.ExecuteNonQuery();

                        // Zero affected rows means no schedule has that id, and the method reports
                        // failure.
                        if (iResult > 0)
                        {
                            msgError = string.Empty;
                            return true;
                        }
                        else
                        {
                            msgError = "Error al actualizar el calendario.";
                            return false;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                msgError = ex.Message;
                return false;
            }
        }
        #endregion

        #region DELETE

        /// <summary>
        /// Removes the header first and removes its conditions only if the header existed. The
        /// condition count is not checked, so a schedule with no conditions still returns true.
        /// </summary>
        public bool DbDelete(long idSchedule, out string msgError)
        {
            string sOwner = System.Configuration.ConfigurationManager.AppSettings["Owner"] as string;

            try
            {
                using (OdbcConnection conn = new OdbcConnection(EvolutionDbConnectionString))
                {
                    conn.Open();
                    using (OdbcCommand cmdActualizar = new OdbcCommand(string.Format(" DELETE {0}[tbSchedule] WHERE [idSchedule] = {1}", sOwner, idSchedule), conn))
                    {
                        int iResult = cmdActualizar.ExecuteNonQuery();

                        if (iResult > 0)
                        {
                            cmdActualizar.CommandText = string.Format(" DELETE {0}[tbScheduleConditions] WHERE [idSchedule] = {1}", sOwner, idSchedule);
                            // This runs as a separate statement. If it throws, the header is
                            // already deleted and the catch returns false with the message.
                            iResult = cmdActualizar.ExecuteNonQuery();
                            msgError = string.Empty;
                            return true;
                        }
                        else
                        {
                            // Zero affected rows means no schedule had that id, so the condition
                            // rows are left untouched.
                            msgError = "Error al actualizar el calendario.";
                            return false;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                msgError = ex.Message;
                return false;
            }
        }
        #endregion
    }
}
