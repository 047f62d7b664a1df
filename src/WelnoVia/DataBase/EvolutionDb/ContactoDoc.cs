/*
 * Holds one Evolution contact record with an attached document and inserts it into the database
 * through ODBC. The constructor stores the connection string and calls LoadDefault, which sends
 * placeholder values through Load. Callers then overwrite fields with Load or the setters before
 * calling AltaContactoDoc. AltaContactoDoc opens a connection, binds every field in the
 * procedure's positional order via AltaContactoDoc_CommandParameters, runs sp_AltaContactoDoc,
 * then rewrites the three timestamps with a plain UPDATE on tbContactos. The new contact id ends
 * up both in the return value and in IdContacto, with -1 signalling failure.
 */
using System;
using System.Data;
using System.Data.Odbc;

using WelnoVia;
using WelnoVia.Enumerator;
using System.Windows.Forms;

namespace WelnoVia.DataBase.EvolutionDb
{
    /*
     *      Fichero de clase para tratar con Documentos adjuntos a contactos de Evolution.
     */
    public class ContactoDoc
    {
        public long     IdContacto          { get; private set; }
        public long     IdDocument          { get; set; }
        public string   sSubject            { get; set; }

        public long     IdTransaccion       { get; set; }
        public long     IdSesionAgente      { get; set; }
        public long     IdServicio          { get; set; }
        public long     IdCampanya          { get; set; }
        /// <summary>
        /// IdSegmento and IdSujeto with value 0 are sent to the procedure as NULL, not as 0.
        /// </summary>
        public long     IdSegmento          { get; set; }
        public long     IdSujeto            { get; set; }
        public long     IdAgente            { get; set; }

        /// <summary>
        /// These three are written by the follow-up UPDATE in AltaContactoDoc as text in yyyyMMdd
        /// HH:mm:ss.fff; tEstablecimiento is also passed to the procedure in that form.
        /// </summary>
        public DateTime tInicio             { get; set; }
        public DateTime tEstablecimiento    { get; set; }
        public DateTime tFinal              { get; set; }

        public ETipoContacto    nTipo       { get; set; }
        public ESentidoContacto nSentido    { get; set; }
        public ECanal           nCanal      { get; set; }

        public bool     bSecundario         { get; set; }
        public string   sOrigen             { get; set; }
        public string   sDestino            { get; set; }

        public string   sContenido          { get; set; }
        /// <summary>
        /// Not sent to sp_AltaContactoDoc; inside AltaContactoDoc a local of the same name holds
        /// the insert result instead.
        /// </summary>
        public int      nResultado          { get; set; }
        public string   sLocalizadorUsado   { get; set; }
        /// <summary>
        /// Set once by the constructor; each AltaContactoDoc call opens a fresh connection with it.
        /// </summary>
        private string  EvolutionDbConnectionString
                                            { get; set; }

        /// <summary>
        /// The object starts in the LoadDefault state, so an immediate AltaContactoDoc call would
        /// send -1 as the contact id along with the default dates.
        /// </summary>
        public ContactoDoc(string sEvolutionDbConnectionString)
        {
            EvolutionDbConnectionString = sEvolutionDbConnectionString;
            LoadDefault();
        }

        /// <summary>
        /// Overwrites every field at once, including IdContacto, which has no public setter; no
        /// argument is checked here.
        /// </summary>
        public void Load(long idContacto, long idDocument, string sSubject, long idTransaccion, long idSesionAgente, long idServicio, long idCampanya, long idSegmento, 
                         long idSujeto, long idAgente, DateTime tInicio, DateTime tEstablecimiento, DateTime tFinal, ETipoContacto nTipo, ESentidoContacto nSentido,
                         ECanal nCanal, bool bSecundario, string sOrigen, string sDestino, string sContenido, int nResultado, string sLocalizadorUsado)
        {
            IdContacto          = idContacto;
            IdDocument          = idDocument;
            this.sSubject       = sSubject;
            IdTransaccion       = idTransaccion;
            IdSesionAgente      = idSesionAgente;
            IdServicio          = idServicio;
            IdCampanya          = idCampanya;
            IdSegmento          = idSegmento;
            IdSujeto            = idSujeto;
            IdAgente            = idAgente;
            this.tInicio        = tInicio;
            this.tEstablecimiento = tEstablecimiento;
            this.tFinal         = tFinal;
            this.nTipo          = nTipo;
            this.nSentido       = nSentido;
            this.nCanal         = nCanal;
            this.bSecundario    = bSecundario;
            this.sOrigen        = sOrigen;
            this.sDestino       = sDestino;
            this.sContenido     = sContenido;
            this.nResultado     = nResultado;
            this.sLocalizadorUsado = sLocalizadorUsado;
        }

        public void LoadDefault()
        {
            // Defaults are contact id -1, other ids and result 0, every string null, enums at
            // their Desconocido or Unknown members, secondary false, and each timestamp at the
            // year-1900 value shown. Because IdSegmento and IdSujeto stay 0, an insert from
            // defaults sends NULL for both.
            Load(-1, 0, null, 0, 0, 0, 0, 0, 0, 0,
                 new System.DateTime(1900, 1, 1), new System.DateTime(1900, 1, 1), new System.DateTime(1900, 1, 1),
                 ETipoContacto.Desconocido, ESentidoContacto.Desconocido, ECanal.Unknown,
                 false, null, null, null, 0, null);
        }

        /// <summary>
        /// Returns the new contact id, or -1 when the procedure reports a non-zero code or anything
        /// inside the command block throws; those failures are logged through zaltevanTracer and
        /// not rethrown. Failures outside that block, such as opening the connection, surface as a
        /// zaltevanException wrapping the original.
        /// </summary>
        public long AltaContactoDoc()
        {
            try
            {
                long nResultado = -1;
                using (OdbcConnection conn = new OdbcConnection(EvolutionDbConnectionString))
                {
                    // Open sits outside the inner try, so a connection failure skips the logging
                    // path and reaches the outer catch.
                    conn.Open();
                    try
                    {
                        using (OdbcCommand cmd = new OdbcCommand())
                        {
                            cmd.Connection = conn;
                            cmd.CommandType = CommandType.Text;

                            // ODBC call escape with a return value and 20 positional markers; the
                            // parameter list built next must match that count and order, because
                            // OdbcCommand binds by position, not by name.
                            cmd.CommandText = "{? = call sp_AltaContactoDoc (?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?) }";

                            OdbcParameter idContacto_parameter;
                            OdbcParameter retVal_parameter = AltaContactoDoc_CommandParameters(cmd, out idContacto_parameter);

                            cmd.ExecuteNonQuery();

                            // A return code of 0 means success; any other code becomes an
                            // exception that the inner catch logs, leaving the result at -1.
                            if (Convert.ToInt32(retVal_parameter.Value) == 0)
                            {
                                // The output parameter is declared Decimal, so its boxed value
                                // must be unboxed as decimal before narrowing to long.
                                nResultado = (long)(decimal)idContacto_parameter.Value;
                            }
                            else
                            {
                                throw new Exception(string.Format("El stored sp_AltaContactoDoc ha devuelto el error {0}. IdTransaccion={1}.", Convert.ToInt32(retVal_parameter.Value), IdTransaccion));
                            }

                            //update para incluir fechas. Al pasarle una fecha por parámetro, el procedimiento almacenado de Odbc lo parte y queda mal
                            cmd.CommandType = CommandType.Text;
                            // Each timestamp becomes eight date digits, a space and
                            // hours:minutes:seconds.milliseconds, and the row is picked by the id
                            // just returned, so this must run after the procedure succeeds.
                            cmd.CommandText = "UPDATE tbContactos SET tInicio='" + string.Format("{0:yyyyMMdd HH:mm:ss.fff}", tInicio) + "'," +
                                "tEstablecimiento='" + string.Format("{0:yyyyMMdd HH:mm:ss.fff}", tEstablecimiento) + "', " +
                                "tFinal='" + string.Format("{0:yyyyMMdd HH:mm:ss.fff}", tFinal) + "' " + 
                                "WHERE idContacto=" + nResultado.ToString() ;

                            cmd.ExecuteNonQuery();

                            IdContacto = nResultado;
                        }
                    }
                    catch (Exception ex)
                    {
                        zaltevanTracer.Error(string.Format("ContactoDoc - AltaContactoDoc() - Exception: {0}", ex.Message));
                        // Any step above, whether the procedure call, its return-code check or the
                        // date UPDATE, ends here with the result reset to -1.
                        nResultado = -1;
                    }
                }
                // Reached on both paths, so IdContacto mirrors the return value, including -1
                // after a logged failure.
                IdContacto = nResultado;
                return nResultado;
            }
            catch (Exception ex)
            {
                throw new zaltevanException("Error - EvolutionDb - ContactoDoc - AltaContactoDoc()", ex);
            }
        }

        ////Esta funcion debe coincidir con sp_AltaContactoDoc de evolution
        private OdbcParameter AltaContactoDoc_CommandParameters(OdbcCommand command, out OdbcParameter idContacto_parameter)
        {
            // The return-value parameter must be added first so it maps to the leading ? in the
            // call escape; the caller reads it to decide success.
            OdbcParameter retVal_parameter = new OdbcParameter("RetVal", OdbcType.Int);
            retVal_parameter.Direction = ParameterDirection.ReturnValue;
            command.Parameters.Add(retVal_parameter);

            OdbcParameter nCanal_parametro = new OdbcParameter("@nCanal", OdbcType.Decimal);
            nCanal_parametro.Direction = ParameterDirection.Input;
            nCanal_parametro.Value = nCanal.ValueToInt32();
            command.Parameters.Add(nCanal_parametro);

            OdbcParameter idTransaccion_param = new OdbcParameter("@idTransaccion", OdbcType.Decimal);
            idTransaccion_param.Direction = ParameterDirection.Input;
            idTransaccion_param.Value = IdTransaccion;
            command.Parameters.Add(idTransaccion_param);

            OdbcParameter idSesionAgente_param = new OdbcParameter("@idSesionAgente", OdbcType.Decimal);
            idSesionAgente_param.Direction = ParameterDirection.Input;
            idSesionAgente_param.Value = IdSesionAgente;
            command.Parameters.Add(idSesionAgente_param);

            OdbcParameter idServicio_param = new OdbcParameter("@idServicio", OdbcType.Decimal);
            idServicio_param.Direction = ParameterDirection.Input;
            idServicio_param.Value = IdServicio;
            command.Parameters.Add(idServicio_param);

            OdbcParameter idCampanya_param = new OdbcParameter("@idCampanya", OdbcType.Decimal);
            idCampanya_param.Direction = ParameterDirection.Input;
            idCampanya_param.Value = IdCampanya;
            command.Parameters.Add(idCampanya_param);

            OdbcParameter idSegmento_param = new OdbcParameter("@idSegmento", OdbcType.Decimal);
            idSegmento_param.Direction = ParameterDirection.Input;
            idSegmento_param.Value = IdSegmento;
            // Zero is treated as no segment and bound as NULL; IdSujeto below follows the same
            // rule.
            if (IdSegmento==0) idSegmento_param.Value = DBNull.Value;
            command.Parameters.Add(idSegmento_param);

            OdbcParameter idSujeto_param = new OdbcParameter("@idSujeto", OdbcType.Decimal);
            idSujeto_param.Direction = ParameterDirection.Input;
            idSujeto_param.Value = IdSujeto;
            if (IdSujeto == 0) idSujeto_param.Value = DBNull.Value;
            command.Parameters.Add(idSujeto_param);

            OdbcParameter idAgente_param = new OdbcParameter("@idAgente", OdbcType.Decimal);
            idAgente_param.Direction = ParameterDirection.Input;
            idAgente_param.Value = IdAgente;
            command.Parameters.Add(idAgente_param);

            OdbcParameter idAgenteInterlocutor_param = new OdbcParameter("@idAgenteInterlocutor", OdbcType.Decimal);
            idAgenteInterlocutor_param.Direction = ParameterDirection.Input;
            // The interlocutor agent and external contact id are not fields of this class; they
            // are always sent as 0 and an empty string.
            idAgenteInterlocutor_param.Value = 0;
            command.Parameters.Add(idAgenteInterlocutor_param);

            OdbcParameter sIdContactoExterno_param = new OdbcParameter("@sIdContactoExterno", OdbcType.VarChar, 50);
            sIdContactoExterno_param.Direction = ParameterDirection.Input;
            sIdContactoExterno_param.Value = "";
            command.Parameters.Add(sIdContactoExterno_param);

            OdbcParameter nTipo_param = new OdbcParameter("@nTipo", OdbcType.Decimal);
            nTipo_param.Direction = ParameterDirection.Input;
            nTipo_param.Value = nTipo;
            command.Parameters.Add(nTipo_param);

            OdbcParameter nSentido_param = new OdbcParameter("@nSentido", OdbcType.Decimal);
            nSentido_param.Direction = ParameterDirection.Input;
            nSentido_param.Value = nSentido;
            command.Parameters.Add(nSentido_param);

            OdbcParameter sOrigen_param = new OdbcParameter("@sOrigen", OdbcType.VarChar, 128);
            sOrigen_param.Direction = ParameterDirection.Input;
            sOrigen_param.Value = sOrigen;
            command.Parameters.Add(sOrigen_param);

            OdbcParameter sDestino_param = new OdbcParameter("@sDestino", OdbcType.VarChar, 128);
            sDestino_param.Direction = ParameterDirection.Input;
            sDestino_param.Value = sDestino;
            command.Parameters.Add(sDestino_param);

            OdbcParameter sContenido_param = new OdbcParameter("@sContenido", OdbcType.Text);
            sContenido_param.Direction = ParameterDirection.Input;
            sContenido_param.Value = sContenido;
            command.Parameters.Add(sContenido_param);

            OdbcParameter sLocalizadorUsado_param = new OdbcParameter("@sLocalizadorUsado", OdbcType.VarChar, 128);
            sLocalizadorUsado_param.Direction = ParameterDirection.Input;
            sLocalizadorUsado_param.Value = sLocalizadorUsado;
            command.Parameters.Add(sLocalizadorUsado_param);

            OdbcParameter idDocument_param = new OdbcParameter("@idDocument", OdbcType.Decimal);
            idDocument_param.Direction = ParameterDirection.Input;
            idDocument_param.Value = IdDocument;
            command.Parameters.Add(idDocument_param);

            OdbcParameter sSubject_param = new OdbcParameter("@sSubject", OdbcType.VarChar, 255);
            sSubject_param.Direction = ParameterDirection.Input;
            sSubject_param.Value = sSubject;
            command.Parameters.Add(sSubject_param);

            OdbcParameter tEstablecimiento_param = new OdbcParameter("@tEstablecimiento", OdbcType.VarChar);
            tEstablecimiento_param.Direction = ParameterDirection.Input;
            // Sent as text in the same format that the later UPDATE uses for all three timestamps.
            tEstablecimiento_param.Value = tEstablecimiento.ToString("yyyyMMdd HH:mm:ss.fff");
            command.Parameters.Add(tEstablecimiento_param);

            // Last positional parameter; InputOutput sends the current IdContacto in and receives
            // the new id back, which AltaContactoDoc reads after execution.
            idContacto_parameter = new OdbcParameter("@idContacto", OdbcType.Decimal);
            idContacto_parameter.Direction = ParameterDirection.InputOutput;
            idContacto_parameter.Value = IdContacto;
            command.Parameters.Add(idContacto_parameter);

            return retVal_parameter;
        }
    }
}
