using System;
using System.Data;
using System.Data.Odbc;
using WelnoVia.Enumerator;

namespace WelnoVia.ZALTEVAN.DataBase.EvolutionDb
{
    /// <summary>
    /// Clase Common para operaciones comunes con la base de datos.
    /// </summary>
    internal class Common
    {
        #region Métodos Estáticos
        /// <summary>
        /// Método que me recoge el identificador libre para la tabla pasada como parámetro.
        /// </summary>
        /// <param name="tabla">Tabla donde queremos recoger el identificador.</param>
        /// <param name="ConnectionString"> Cadena de conexión con la BD.</param>
        /// <returns>Valor de identificador o -1 si ocurre un error</returns>
        public static long GetFreeId(MaxTablas tabla, string ConnectionString)
        {
            // -1 is the failure value handed back to callers; a successful call overwrites it with
            // the procedure's result.
            long freeId = -1;
            try
            {
                using (OdbcConnection odbcConnection = new OdbcConnection(ConnectionString))
                {
                    odbcConnection.Open();
                    // ODBC call escape: the first placeholder receives the procedure's return
                    // value and the second carries the table number.
                    using (OdbcCommand cmd = new OdbcCommand("{? = call getFreeId ( ? ) }", odbcConnection))
                    {
                        cmd.CommandType = CommandType.StoredProcedure;
                        OdbcParameter parRetVal = new OdbcParameter("RetVal", OdbcType.Decimal);
                        parRetVal.Direction = ParameterDirection.ReturnValue;
                        // The return-value parameter is added first because ODBC binds the ?
                        // placeholders by position, not by name.
                        cmd.Parameters.Add(parRetVal);
                        OdbcParameter par = new OdbcParameter("@id", OdbcType.Decimal);
                        par.Direction = ParameterDirection.Input;
                        par.Value = tabla.ValueToInt32();
                        cmd.Parameters.Add(par);

                        cmd.ExecuteNonQuery();
                        // The value arrives boxed as decimal, so it must be unboxed to decimal
                        // before it is narrowed to long.
                        freeId = (long)(decimal)parRetVal.Value;
                    }
                }
            }
            catch (Exception)
            {
                // Any failure, including a null return value that cannot be cast, is reported as
                // -1 instead of being thrown.
                return -1;
            }
            return freeId;
        }
        #endregion
    }
}
