/*
 * Maps one tbScheduleConditions row: a ScheduleState type, date and time ranges, and nullable
 * month, month-day and weekday fields. It is loaded either by the constructor, when the id is
 * non-zero, or by Schedule through SetScheduleConditions with rows already fetched. Insert and
 * update build the SQL as text: dates are quoted and formatted with EDateFormat.IsoDateTime,
 * integers go through SqlInt, and absent values become NULL. Times are stored as hour and minute
 * on a fixed base date. On read, a null date or one before that base date becomes
 * DateTime.MinValue, which DbUpdate writes back as NULL.
 */
using System;
using System.Data;
using System.Data.Odbc;
using WelnoVia.ZALTEVAN.DataBase.EvolutionDb;
using WelnoVia.Enumerator;
using System.Configuration;

namespace WelnoVia.DataBase.EvolutionDb
{
    public class ScheduleCondition
    {
        public Int64 IdScheduleCondition { get; set; }
        public Int64 IdSchedule { get; set; }
        /// <summary>
        /// Read by casting the integer Type column, and written back through ValueToInt32.
        /// </summary>
        public ScheduleState Type { get; set; }
        /// <summary>
        /// DateTime.MinValue here means the column was null or earlier than the base date.
        /// </summary>
        public DateTime DateStart { get; set; }
        public DateTime DateFinish { get; set; }
        /// <summary>
        /// Only the hour and minute carry meaning, because writes put them on the base date;
        /// DateTime.MinValue means no time.
        /// </summary>
        public DateTime TimeStart { get; set; }
        public DateTime TimeFinish { get; set; }
        public Int32? Month { get; set; }
        public Int32? MonthStart { get; set; }
        public Int32? MonthFinish { get; set; }
        public Int32? MonthDay { get; set; }
        public Int32? MonthDayStart { get; set; }
        public Int32? MonthDayFinish { get; set; }
        /// <summary>
        /// The stored integer is cast unchecked, so 1 becomes DayOfWeek.Monday, and a value outside
        /// 0 to 6 gives an undefined DayOfWeek.
        /// </summary>
        public DayOfWeek? WeekDay { get; set; }
        public DayOfWeek? WeekDayStart { get; set; }
        public DayOfWeek? WeekDayFinish { get; set; }

        /// <summary>
        /// Used by DbGet, DbInsert, DbUpdate and DbDelete, and set once by the constructor.
        /// </summary>
        private string EvolutionDbConnectionString { get; set; }

        /// <summary>
        /// An id of 0 skips the load, which suits a new condition that DbInsert will add under
        /// idSchedule. The bool from DbGet is discarded, so only msgError shows a failure.
        /// </summary>
        public ScheduleCondition(Int64 idSchedule, Int64 idScheduleCondition, string sEvolutionDbConnectionString, out string msgError)
        {
            msgError = String.Empty;
            IdSchedule = idSchedule;
            IdScheduleCondition = idScheduleCondition;
            EvolutionDbConnectionString = sEvolutionDbConnectionString;
            if (idScheduleCondition != 0)
            {
                DbGet(idScheduleCondition, out msgError);
            }
        }

        /// <summary>
        /// If no row matches, it still returns true with an empty msgError and leaves every field
        /// except the two ids at its default.
        /// </summary>
        private bool DbGet(Int64 idScheduleCondition, out string msgError)
        {
            msgError = string.Empty;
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
                        cmd.CommandText = String.Format("SELECT idScheduleCondition, idSchedule, Type, DateStart, DateFinish, TimeStart, TimeFinish, "
                            + " Month, MonthStart, MonthFinish, MonthDay, MonthDayStart, MonthDayFinish, WeekDay, WeekDayStart, WeekDayFinish"
                            + " FROM tbScheduleConditions WHERE idScheduleCondition = {0}", idScheduleCondition);
                        odaDatos = new OdbcDataAdapter(cmd);
                        dtDatos = new DataTable();
                        odaDatos.Fill(dtDatos);
                        if (dtDatos != null && dtDatos.Rows != null && dtDatos.Rows.Count > 0)
                        {
                            SetScheduleConditions(dtDatos.Rows[0]);
                            msgError = "";
                        }
                    }
                    // The row has already been copied into the properties, so disposing the
                    // adapter and table in finally is harmless.
                    return true;
                }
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
            return false;
        }

        #region INSERT

        /// <summary>
        /// Inserts under this instance's IdSchedule, which must already be set by the constructor.
        /// It takes the id from the same MaxTablas.TbSchedule counter that Schedule.DbInsert uses.
        /// It returns the new id, or 0 with a message, and leaves this instance's properties
        /// unchanged.
        /// </summary>
        public Int64 DbInsert(ScheduleState Type, DateTime? DateStart, DateTime? DateFinish, DateTime? TimeStart, DateTime? TimeFinish,
            Int32? Month, Int32? MonthStart, Int32? MonthFinish, Int32? MonthDay, Int32? MonthDayStart, Int32? MonthDayFinish,
            Int32? WeekDay, Int32? WeekDayStart, Int32? WeekDayFinish, out string msgError)
        {
            msgError = String.Empty;
            string sOwner = System.Configuration.ConfigurationManager.AppSettings["Owner"] as string;

            try
            {
                long lContact = global::WelnoVia.ZALTEVAN.DataBase.EvolutionDb.Common.GetFreeId(MaxTablas.TbSchedule, EvolutionDbConnectionString);
                if (lContact != -1)
                {
                    using (OdbcConnection conn = new OdbcConnection(EvolutionDbConnectionString))
                    {
                        conn.Open();
                        // Keeps only hour and minute on the base date. For example, a TimeStart of
                        // 14:35:50 becomes the base date plus 14 hours and 35 minutes, and the
                        // seconds and the original date are dropped.
                        DateTime TSTime = new DateTime(1911, 1, 1, 0, 0, 0);
                        DateTime TFTime = new DateTime(1911, 1, 1, 0, 0, 0);
                        if (TimeStart.HasValue)
                        {
                            TSTime = TSTime.AddHours(TimeStart.Value.Hour);
                            TSTime = TSTime.AddMinutes(TimeStart.Value.Minute);
                        }
                        if (TimeFinish.HasValue)
                        {
                            TFTime = TFTime.AddHours(TimeFinish.Value.Hour);
                            TFTime = TFTime.AddMinutes(TimeFinish.Value.Minute);
                        }

                        // Type is written inside quotes as its integer, for example '2'. A null
                        // date gives NULL, but unlike DbUpdate, DateTime.MinValue is formatted as
                        // a real date.
                        using (OdbcCommand cmd = new OdbcCommand(string.Format(" INSERT INTO {0}[tbScheduleConditions] (idScheduleCondition, idSchedule, Type, DateStart, DateFinish, TimeStart, TimeFinish, "
                        + " Month, MonthStart, MonthFinish, MonthDay, MonthDayStart, MonthDayFinish, WeekDay, WeekDayStart, WeekDayFinish) VALUES ( {1}, {2}, '{3}', {4}, {5}, {6}, {7}, "
                        + " {8}, {9}, {10}, {11}, {12}, {13}, {14}, {15}, {16} )", sOwner, lContact, IdSchedule, Type.ValueToInt32(),
                        (DateStart == null ? "NULL" : "'" + DateStart.Value.ToString(EDateFormat.IsoDateTime) + "'"),
                        (DateFinish == null ? "NULL" : "'" + DateFinish.Value.ToString(EDateFormat.IsoDateTime) + "'"),
                        (TimeStart == null ? "NULL" : "'" + TSTime.ToString(EDateFormat.IsoDateTime) + "'"),
                        (TimeFinish == null ? "NULL" : "'" + TFTime.ToString(EDateFormat.IsoDateTime) + "'"),
                        SqlInt(Month), SqlInt(MonthStart), SqlInt(MonthFinish), SqlInt(MonthDay), SqlInt(MonthDayStart), SqlInt(MonthDayFinish),
                        SqlInt(WeekDay), SqlInt(WeekDayStart), SqlInt(WeekDayFinish)
                        ), conn))
                        {
                            // The affected-row count is not checked; success is measured only by
                            // the absence of an exception.
                            cmd.ExecuteNonQuery();
                            return lContact;
                        }
                    }
                }
                else
                {
                    msgError = "No se ha podido obtener idScheduleCondition.";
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
        /// Overwrites every column of row IdScheduleCondition, so a value left null clears that
        /// column. A null or DateTime.MinValue date writes NULL, so values read back through
        /// SetScheduleConditions keep their NULLs.
        /// </summary>
        public bool DbUpdate(ScheduleState Type, DateTime? DateStart, DateTime? DateFinish, DateTime? TimeStart, DateTime? TimeFinish,
            Int32? Month, Int32? MonthStart, Int32? MonthFinish, Int32? MonthDay, Int32? MonthDayStart, Int32? MonthDayFinish,
            Int32? WeekDay, Int32? WeekDayStart, Int32? WeekDayFinish, out string msgError)
        {
            string sOwner = System.Configuration.ConfigurationManager.AppSettings["Owner"] as string;

            try
            {
                using (OdbcConnection conn = new OdbcConnection(EvolutionDbConnectionString))
                {
                    conn.Open();
                    // Folds times the same way as DbInsert, so a stored time always sits on the
                    // base date that SetScheduleConditions accepts.
                    DateTime TSTime = new DateTime(1911, 1, 1, 0, 0, 0);
                    DateTime TFTime = new DateTime(1911, 1, 1, 0, 0, 0);
                    if (TimeStart.HasValue)
                    {
                        TSTime = TSTime.AddHours(TimeStart.Value.Hour);
                        TSTime = TSTime.AddMinutes(TimeStart.Value.Minute);
                    }
                    if (TimeFinish.HasValue)
                    {
                        TFTime = TFTime.AddHours(TimeFinish.Value.Hour);
                        TFTime = TFTime.AddMinutes(TimeFinish.Value.Minute);
                    }

                    // Here Type is unquoted, and IdSchedule is not changed.
                    using (OdbcCommand cmd = new OdbcCommand(string.Format("UPDATE {0}tbScheduleConditions SET Type={1}, DateStart={2}, DateFinish={3}, TimeStart={4}, "
                    + "TimeFinish={5}, Month={6}, MonthStart={7}, MonthFinish={8}, MonthDay={9}, MonthDayStart={10}, "
                    + "MonthDayFinish={11}, WeekDay={12}, WeekDayStart={13}, WeekDayFinish={14} where idScheduleCondition={15}"
                    , sOwner, Type.ValueToInt32(),
                    (DateStart.HasValue && DateStart != DateTime.MinValue ? "'" + DateStart.Value.ToString(EDateFormat.IsoDateTime) + "'" : "NULL"),
                    (DateFinish.HasValue && DateFinish != DateTime.MinValue ? "'" + DateFinish.Value.ToString(EDateFormat.IsoDateTime) + "'" : "NULL"),
                    (TimeStart.HasValue && TimeStart != DateTime.MinValue ? "'" + TSTime.ToString(EDateFormat.IsoDateTime) + "'" : "NULL"),
                    (TimeFinish.HasValue && TimeFinish != DateTime.MinValue ? "'" + TFTime.ToString(EDateFormat.IsoDateTime) + "'" : "NULL"),
                    SqlInt(Month), SqlInt(MonthStart), SqlInt(MonthFinish), SqlInt(MonthDay), SqlInt(MonthDayStart), SqlInt(MonthDayFinish),
                    SqlInt(WeekDay), SqlInt(WeekDayStart), SqlInt(WeekDayFinish), IdScheduleCondition
                    ), conn))
                    {
                        int iResult = cmd.ExecuteNonQuery();

                        // Zero rows means no condition with this IdScheduleCondition exists.
                        if (iResult > 0)
                        {
                            msgError = string.Empty;
                            return true;
                        }
                        else
                        {
                            msgError = "Error al actualizar la condición del calendario.";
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
        /// Deletes by this instance's IdScheduleCondition, so it relies on that id being loaded or
        /// set beforehand.
        /// </summary>
        public bool DbDelete(out string msgError)
        {
            string sOwner = System.Configuration.ConfigurationManager.AppSettings["Owner"] as string;

            try
            {
                using (OdbcConnection conn = new OdbcConnection(EvolutionDbConnectionString))
                {
                    conn.Open();
                    using (OdbcCommand cmdActualizar = new OdbcCommand(string.Format(" DELETE {0}[tbScheduleConditions] WHERE [idScheduleCondition] = {1}", sOwner, IdScheduleCondition), conn))
                    {
                        int iResult = cmdActualizar.ExecuteNonQuery();

                        // Zero rows means the condition was already gone or the id was 0.
                        if (iResult > 0)
                        {
                            msgError = string.Empty;
                            return true;
                        }
                        else
                        {
                            msgError = "Error al eliminar la condición de calendario.";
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

        #region Metodos auxiliares

        /// <summary>
        /// Public so that Schedule can fill a condition from rows it already queried. The column
        /// names match the selected ones case-insensitively.
        /// </summary>
        public void SetScheduleConditions(DataRow row)
        {
            IdSchedule = Convert.ToInt64(row["IdSchedule"]);
            IdScheduleCondition = Convert.ToInt64(row["IdScheduleCondition"]);
            Type = (ScheduleState)Convert.ToInt32(row["Type"]);
            // This is the same base date used when writing times, and it is not earlier than
            // itself, so stored times pass the filter. A null value or an earlier value becomes
            // DateTime.MinValue.
            DateTime DateFiltroMinimo = new DateTime(1911, 1, 1);
            DateStart = (row["DateStart"] == System.DBNull.Value || Convert.ToDateTime(row["DateStart"]) < DateFiltroMinimo ? DateTime.MinValue : Convert.ToDateTime(row["DateStart"]));
            DateFinish = (row["DateFinish"] == System.DBNull.Value || Convert.ToDateTime(row["DateFinish"]) < DateFiltroMinimo ? DateTime.MinValue : Convert.ToDateTime(row["DateFinish"]));
            TimeStart = (row["TimeStart"] == System.DBNull.Value || Convert.ToDateTime(row["TimeStart"]) < DateFiltroMinimo ? DateTime.MinValue : Convert.ToDateTime(row["TimeStart"]));
            TimeFinish = (row["TimeFinish"] == System.DBNull.Value || Convert.ToDateTime(row["TimeFinish"]) < DateFiltroMinimo ? DateTime.MinValue : Convert.ToDateTime(row["TimeFinish"]));

            // Null columns stay null.
            Month = row["Month"].ToIntNullable();
            MonthStart = row["MonthStart"].ToIntNullable();
            MonthFinish = row["MonthFinish"].ToIntNullable();
            MonthDay = row["MonthDay"].ToIntNullable();
            MonthDayStart = row["MonthDayStart"].ToIntNullable();
            MonthDayFinish = row["MonthDayFinish"].ToIntNullable();
            // The cast turns the nullable integer into DayOfWeek?; for example, 0 gives Sunday and
            // null stays null.
            WeekDay = (DayOfWeek?)row["WeekDay"].ToIntNullable();
            WeekDayStart = (DayOfWeek?)row["WeekDayStart"].ToIntNullable();
            WeekDayFinish = (DayOfWeek?)row["WeekDayFinish"].ToIntNullable();
        }

        /// <summary>
        /// The value as SQL text: the number, or NULL.
        /// </summary>
        private static string SqlInt(Int32? value)
        {
            // The result goes into the SQL text unquoted, so 12 becomes 12 and null becomes NULL.
            return value.HasValue ? value.Value.ToString() : "NULL";
        }

        #endregion
    }
}
