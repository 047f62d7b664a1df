/*
 * Runs SQL Server stored procedures with credentials fixed at construction, and opens the
 * connection on demand and closes it after each call. Callers fill a two-dimensional parameter
 * array with CargaParam, one row per parameter, with one column each for name, value, SqlDbType
 * and direction. They then pass the array to getDataSet or execStoredProcedure. Both methods open
 * through AbrirConexion, bind each named row as a SqlParameter and run the procedure. They copy
 * Output values back into the value column of the same array and call CerrarConexion on both the
 * success and the failure path.
 */
using System;
using System.Collections;
using System.Data.SqlClient;
using System.Data;

namespace WelnoVia
{
    /// <summary>
    /// All calls on an instance share the single connection field, so each method that opens it
    /// also replaces or closes whatever an earlier call left there.
    /// </summary>
    public class zaltevanDatabase : zaltevanBase
    {
        /// <summary>
        /// Null until the first query call; Open assigns a new SqlConnection each time it runs,
        /// replacing the object held here.
        /// </summary>
        private System.Data.SqlClient.SqlConnection _cnCpacSql;
        private string _sSQLServerName;
        private string _sDBName;
        private string _sDBUser;
        /// <summary>
        /// These four fields feed the connection string built in Open; the password is shown as
        /// **** in ToString and in the Open debug line.
        /// </summary>
        private string _sDBPassword;

        protected override void LiberarRecursos()
        {
        }

        /// <summary>
        /// Setting these protected properties after construction bypasses the constructor's null
        /// and empty checks.
        /// </summary>
        protected System.Data.SqlClient.SqlConnection m_cnSql {
            get { return _cnCpacSql; }
            set { _cnCpacSql = value; }
        }
        protected string m_sSQLServerName
        {
            get { return _sSQLServerName; }
            set { _sSQLServerName = value; }
        }
        protected string m_sDBName
        {
            get { return _sDBName; }
            set { _sDBName = value; }
        }
        protected string m_sDBUser
        {
            get { return _sDBUser; }
            set { _sDBUser = value; }
        }
        protected string m_sDBPassword
        {
            get { return _sDBPassword; }
            set { _sDBPassword = value; }
        }

        /// <summary>
        /// Constructor de la clase zaltevanDatabase.
        /// </summary>
        /// 
        public zaltevanDatabase(string sSQLServerName, string sDBName, string sDBUser, string sDBPassword)
        {
            // Null is tested for all four arguments before any empty test, so a null gives
            // ArgumentNullException with no parameter name even when another argument is empty.
            if (sSQLServerName == null || sDBName == null || sDBUser == null || sDBPassword == null)
            {
                throw new System.ArgumentNullException();
            }

            if (sSQLServerName == "")
            {
                // The message embeds every argument but the password, which is masked as in ToString.
                throw new System.ArgumentException("zaltevanDatabase - zaltevanDatabase(" + sSQLServerName + ", " + sDBName + ", " + sDBUser + ", ****)", "sSQLServerName");
            }

            if (sDBName == "")
            {
                throw new System.ArgumentException("zaltevanDatabase - zaltevanDatabase(" + sSQLServerName + ", " + sDBName + ", " + sDBUser + ", ****)", "sDBName");
            }

            if (sDBUser == "")
            {
                throw new System.ArgumentException("zaltevanDatabase - zaltevanDatabase(" + sSQLServerName + ", " + sDBName + ", " + sDBUser + ", ****)", "sDBUser");
            }

            if (sDBPassword == "")
            {
                throw new System.ArgumentException("zaltevanDatabase - zaltevanDatabase(" + sSQLServerName + ", " + sDBName + ", " + sDBUser + ", ****)", "sDBPassword");
            }

            m_sSQLServerName = sSQLServerName; 
            m_sDBName = sDBName; 
            m_sDBUser = sDBUser; 
            m_sDBPassword = sDBPassword;
            // Nothing is opened here; the first getDataSet or execStoredProcedure call opens the
            // connection through AbrirConexion.
            m_cnSql = null;
            // Formatting with this calls ToString, so the log line masks the password.
            Debug(String.Format("Creado objeto zaltevanDatabase [ {0} ]", this));
        }

        public override string ToString()
        {
            return string.Format("m_sSQLServerName = {0} : m_sDBName = {1} : m_sDBUser = {2} : m_sDBPassword = ****", m_sSQLServerName, m_sDBName, m_sDBUser);
        }


        /// <summary>
        /// Realiza la conexión con la BBDD
        /// </summary>
        private bool Open()
        {
            bool bRetorno = false;

            try
            {
                // Replaces whatever m_cnSql held; AbrirConexion calls this only when that object
                // is null, Closed or Broken.
                m_cnSql = new System.Data.SqlClient.SqlConnection();
                m_cnSql.ConnectionString = "Data Source=" + m_sSQLServerName + ";Initial Catalog=" + m_sDBName + ";Persist Security Info=True;User ID=" + m_sDBUser + ";PWD=" + m_sDBPassword;
                m_cnSql.Open();
                bRetorno = true;
                Debug(string.Format("Completado. [ m_sSQLServerName = {0} : m_sDBName = {1} : m_sDBUser = {2} : m_sDBPassword = **** ]", m_sSQLServerName, m_sDBName, m_sDBUser));
            }
            catch (Exception ex)
            {
                // Any failure, bad credentials included, is rethrown as zaltevanException; the
                // method never returns false.
                throw new zaltevanException("zaltevanDatabase - Open()", ex);
            }

            return (bRetorno);
        }


        /// <summary>
        /// Valida el estado de la conexión. Si no existe la reabre. Si está abierta la devuelve.
        /// </summary>
        /// 
        private bool AbrirConexion()
        {
            // Returns true only when it actually opened a connection. If m_cnSql is already Open,
            // Connecting, Executing or Fetching, it returns false, and callers go on with that
            // connection; the query methods ignore the result.
            bool bRetorno = false;

            try
            {
                if (m_cnSql != null)
                {
                    ConnectionState cs = m_cnSql.State;

                    if (cs == ConnectionState.Closed || cs == ConnectionState.Broken)
                    {
                        bRetorno = Open();
                    }
                }
                else
                {
                    bRetorno = Open();
                }

                Debug(String.Format("Completado."));
            }
            catch (Exception ex)
            {
                // Open already wraps its own errors, so a failed open arrives as a
                // zaltevanException nested in another, and each layer logs an Error through
                // zaltevanTracer.
                throw new zaltevanException("zaltevanDatabase - AbrirConexion()", ex);
            }
            return (bRetorno);
        }

        /// <summary>
        /// Cierra la conexión si esta abierta
        /// </summary>
        /// 
        private bool CerrarConexion()
        {
            // Returns true only when Close was called: a Closed or Broken connection returns false
            // after a debug line, and a null connection returns false with a warning instead of
            // throwing.
            bool bRetorno = false;

            if (m_cnSql != null)
            {
                ConnectionState cs = m_cnSql.State;

                // Connecting and Executing count as open here, so a connection in either state is
                // also closed.
                if (cs == ConnectionState.Open || cs == ConnectionState.Connecting || cs == ConnectionState.Executing)
                {
                    try
                    {
                        m_cnSql.Close();
                        bRetorno = true;
                    }
                    catch (Exception ex)
                    {
                        throw new zaltevanException("zaltevanDatabase - CerrarConexion()", ex);
                    }
                }
                Debug(String.Format("Completado."));
            }
            else
            {
                Warning(String.Format("No completado. m_cnSql = null."));
            }

            return (bRetorno);
        }

        /// <summary>
        /// Carga un parámetro en la posición id del VectorListaParam 
        /// </summary>
        /// <param name="posicion">Posición en la que se insertará el parámetro</param>
        /// <param name="szParamNombre">Nombre del parámetro</param>
        /// <param name="oParamValor">Valor del parámetro</param>
        /// <param name="sqlTipo">Tipo del parámetro</param>
        public bool CargaParam(object[,] array, int posicion, string szParamNombre, object oParamValor, SqlDbType sqlTipo)
        {
            // Shorthand that marks the row as an Input parameter.
            return (CargaParam(array, posicion, szParamNombre, oParamValor, sqlTipo, ParameterDirection.Input));
        }

        /// <summary>
        /// Writes one row of the caller's array, using the column indexes from
        /// zaltevanDatabaseParamType to place name, value, type and direction. It never grows the
        /// array, so the caller sizes it with one row per parameter. It returns true or throws,
        /// never false.
        /// </summary>
        public bool CargaParam(object[,] array, int posicion, string szParamNombre, object oParamValor, SqlDbType sqlTipo, ParameterDirection direccion)
        {
            bool bRetorno = false;
            try
            {
                // An out-of-range posicion or an array narrower than 4 columns throws, and the
                // error is wrapped as zaltevanException.
                array[posicion, zaltevanDatabaseParamType.C_PARAMNOMBRE] = szParamNombre;
                array[posicion, zaltevanDatabaseParamType.C_PARAMVALOR] = oParamValor;
                array[posicion, zaltevanDatabaseParamType.C_PARAMTIPO] = sqlTipo;
                array[posicion, zaltevanDatabaseParamType.C_PARAMDIRECCION] = direccion;

                bRetorno = true;
            }
            catch (Exception ex)
            {
                throw new zaltevanException("zaltevanDatabase - CargaParam()", ex);
            }

            return (bRetorno);
        }

        /// <summary>
        /// Runs the procedure with no parameters.
        /// </summary>
        public System.Data.DataSet getDataSet(string SP)
        {
            return (getDataSet(SP, null));
        }

        /// <summary>
        /// Ejecuta un procedimiento almacenado SP y devuelve un DataSet con los resultados
        /// </summary>
        /// <param name="SP">Nombre del procedimiento almacenado</param>
        /// <returns>Tabla con los resultados de la ejecución del SP</returns>
        /// 
        public System.Data.DataSet getDataSet(string SP , object[,] vParams)
        {
            // Checked before the try, so an empty name is rejected without touching the
            // connection.
            if ((SP == null) || (SP == ""))
            {
                throw new zaltevanException("zaltevanDatabase - getDataSet(\"" + SP + "\")", new System.ArgumentException("zaltevanDatabase - getDataSet()", "SP"));
            }

            System.Data.SqlClient.SqlCommand objSqlCommand = null;
            System.Data.DataSet Tabla = null;
            System.Data.SqlClient.SqlDataAdapter sqlDataAdapter = null;

            try
            {
                // Row indexes of Output parameters, collected while binding and read after the
                // procedure has run to copy values back.
                ArrayList vOutParams = new ArrayList();

                sqlDataAdapter = new SqlDataAdapter();
                objSqlCommand = new SqlCommand(SP);
                Tabla = new System.Data.DataSet();

                // The result is ignored; an already open connection is reused as it is.
                AbrirConexion();

                objSqlCommand.CommandType = CommandType.StoredProcedure;
                objSqlCommand.Connection = m_cnSql;

                if (vParams != null)
                {
                    // Every row of the array is visited, so every row must be filled: a row whose
                    // name cell is null throws on ToString and ends the call through the catch
                    // block.
                    for (int i = 0; i < vParams.GetLength(0); i++)
                    {
                        // Rows with an empty name are not bound as parameters.
                        if (vParams[i, zaltevanDatabaseParamType.C_PARAMNOMBRE].ToString() != "")
                        {
                            // The parameter takes the declared SqlDbType; the value and the
                            // direction are set on the next two lines.
                            objSqlCommand.Parameters.Add(vParams[i, zaltevanDatabaseParamType.C_PARAMNOMBRE].ToString(), (SqlDbType)vParams[i, zaltevanDatabaseParamType.C_PARAMTIPO]);
                            objSqlCommand.Parameters[vParams[i, zaltevanDatabaseParamType.C_PARAMNOMBRE].ToString()].Value = vParams[i, zaltevanDatabaseParamType.C_PARAMVALOR];
                            objSqlCommand.Parameters[vParams[i, zaltevanDatabaseParamType.C_PARAMNOMBRE].ToString()].Direction = ((ParameterDirection)vParams[i, zaltevanDatabaseParamType.C_PARAMDIRECCION]);
                        }

                        // This check sits outside the name test, so an unnamed Output row looks up
                        // an empty parameter name, which throws.
                        if (ParameterDirection.Output == ((ParameterDirection)vParams[i, zaltevanDatabaseParamType.C_PARAMDIRECCION]))
                        {
                            // A VarChar output parameter gets Size 1000.
                            if (objSqlCommand.Parameters[vParams[i, zaltevanDatabaseParamType.C_PARAMNOMBRE].ToString()].SqlDbType == SqlDbType.VarChar)
                            {
                                objSqlCommand.Parameters[vParams[i, zaltevanDatabaseParamType.C_PARAMNOMBRE].ToString()].Size = 1000;
                            }
                            // Only Output rows are collected; InputOutput and ReturnValue
                            // parameters are bound, but their values are not copied back into the
                            // array.
                            vOutParams.Add(i);
                        }
                    }
                }

                sqlDataAdapter.SelectCommand = objSqlCommand;
                // The connection is already open, so Fill leaves it open; each result set becomes
                // a table named Tabla, Tabla1 and so on.
                sqlDataAdapter.Fill(Tabla, "Tabla");

                // Output values are read only after Fill, because SqlClient sets them once the
                // results have been consumed; writing them into the caller's array makes it carry
                // both inputs and results.
                if (vOutParams.Count > 0)
                {
                    for (short i = 0; i < vOutParams.Count; i++)
                    {
                        vParams[(int)vOutParams[i], zaltevanDatabaseParamType.C_PARAMVALOR] = objSqlCommand.Parameters[vParams[(int)vOutParams[i], zaltevanDatabaseParamType.C_PARAMNOMBRE].ToString()].Value;
                    }
                }
                // Closing here and again in the catch block leaves the connection closed after
                // both successful and failed calls.
                CerrarConexion();

                Debug(String.Format("Completado. zaltevanDatabase - getDataSet(\"" + SP + "\")."));

                return Tabla;
            }
            catch (Exception ex)
            {
                // If CerrarConexion throws here, its exception replaces the one being handled.
                CerrarConexion();
                throw new zaltevanException("zaltevanDatabase - getDataSet(\"" + SP + "\")", ex);
            }
            finally
            { //liberación de recursos in matter what
                // The command and adapter are disposed after each call, while the connection
                // object stays in m_cnSql for the next one.
                if (objSqlCommand != null) { objSqlCommand.Dispose(); }
                if (Tabla != null) { Tabla.Dispose(); }
                if (sqlDataAdapter != null) { sqlDataAdapter.Dispose(); }
            }
        }


        /// <summary>
        /// Ejecuta un procedimiento almacenado SP sin acceso a tablas.
        /// </summary>
        /// <param name="SP">Nombre del procedimiento almacenado</param>
        /// <returns>Número de líneas afectadas</returns>
        /// 
        public int execStoredProcedure(string SP, object[,] vParams)
        {
            // Same flow as getDataSet but with ExecuteNonQuery; here the Output check sits inside
            // the name test, so rows with an empty name are skipped entirely.
            if ((SP == null) || (SP == ""))
            {
                throw new zaltevanException("zaltevanDatabase - execStoredProcedure(\"" + SP + "\")",new System.ArgumentException("zaltevanDatabase - execStoredProcedure()", "SP"));
            }
            System.Data.SqlClient.SqlCommand objSqlCommand = null;

            try
            {
                objSqlCommand = new SqlCommand(SP);
                ArrayList vOutParams = new ArrayList();

                AbrirConexion();

                objSqlCommand.CommandType = CommandType.StoredProcedure;
                objSqlCommand.Connection = m_cnSql;

                if (vParams != null)
                {
                    for (int i = 0; i < vParams.GetLength(0); i++)
                    {
                        if (vParams[i, zaltevanDatabaseParamType.C_PARAMNOMBRE].ToString() != "")
                        {
                            objSqlCommand.Parameters.Add(vParams[i, zaltevanDatabaseParamType.C_PARAMNOMBRE].ToString(), (SqlDbType)vParams[i, zaltevanDatabaseParamType.C_PARAMTIPO]);
                            objSqlCommand.Parameters[vParams[i, zaltevanDatabaseParamType.C_PARAMNOMBRE].ToString()].Value = vParams[i, zaltevanDatabaseParamType.C_PARAMVALOR];
                            objSqlCommand.Parameters[vParams[i, zaltevanDatabaseParamType.C_PARAMNOMBRE].ToString()].Direction = ((ParameterDirection)vParams[i, zaltevanDatabaseParamType.C_PARAMDIRECCION]);

                            if (ParameterDirection.Output == ((ParameterDirection)vParams[i, zaltevanDatabaseParamType.C_PARAMDIRECCION]))
                            {
                                if (objSqlCommand.Parameters[vParams[i, zaltevanDatabaseParamType.C_PARAMNOMBRE].ToString()].SqlDbType == SqlDbType.VarChar)
                                {
                                    objSqlCommand.Parameters[vParams[i, zaltevanDatabaseParamType.C_PARAMNOMBRE].ToString()].Size = 1000;
                                }
                                vOutParams.Add(i);
                            }
                        }
                    }
                }

                // Rows affected as reported by SQL Server; -1 when the procedure sets NOCOUNT ON
                // or runs no data statement.
                int nLineasAfectadas = objSqlCommand.ExecuteNonQuery();

                // No reader remains open after ExecuteNonQuery, so Output values can be read
                // straight away.
                if (vOutParams.Count > 0)
                {
                    for (short i = 0; i < vOutParams.Count; i++)
                    {
                        vParams[(int)vOutParams[i], zaltevanDatabaseParamType.C_PARAMVALOR] = objSqlCommand.Parameters[vParams[(int)vOutParams[i], zaltevanDatabaseParamType.C_PARAMNOMBRE].ToString()].Value;
                    }
                }

                CerrarConexion();

                Debug(String.Format("Completado. zaltevanDatabase - execStoredProcedure(\"" + SP + "\")."));

                return nLineasAfectadas;
            }
            catch (Exception ex)
            {
                CerrarConexion();
                throw new zaltevanException("zaltevanDatabase - execStoredProcedure(\"" + SP + "\")", ex);
            }
            finally
            { //liberación de recursos in matter what
                // Only the command needs disposing on this path; the connection stays in m_cnSql.
                if (objSqlCommand != null) { objSqlCommand.Dispose(); }
            }
        }
    }
}
