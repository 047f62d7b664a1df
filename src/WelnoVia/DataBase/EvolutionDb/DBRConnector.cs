/*
 * Represents one row of tbDBRConnector and does its database reads and writes over ODBC. Every
 * constructor creates the QueryString and Properties dictionaries first. The loading ones then
 * call Set, either directly or through DbGet. Set copies the row's columns, parses URL into
 * Protocol, host, port, credentials and query parameters through ParseURL, and then loads extra
 * key/value pairs through GetProperties, which needs IdDBRConnector to be set already. DbGetList
 * builds one connector per active row and keeps only those whose classes and protocol appear in
 * the caller's lists. The event handlers send error messages, properties and the faulty flag back
 * to the database through DbSetErrorMsg and DbSetProperty.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Data.Odbc;
using System.Linq;
using System.Web;
using WelnoVia;
using WelnoVia.Net;

namespace WelnoVia.DataBase.EvolutionDb
{
    /// <summary>
    /// Each instance keeps its own connection string and opens a new OdbcConnection for every query
    /// or update, so no connection is shared between calls or instances.
    /// </summary>
    public class DBRConnector
    {
        /// <summary>
        /// Only Set assigns this. Every update's WHERE clause, equality and the hash code depend on
        /// it, so an instance that was never loaded keeps 0.
        /// </summary>
        public long IdDBRConnector { get; private set; }


        public string Name { get; set; }

        /// <summary>
        /// After Set it holds only one of two values: Active's value when the stored state equals
        /// it, and Inactive's value for any other number.
        /// </summary>
        public int ConnectorState { get; set; }

        public long IdStrategy { get; set; }

        /// <summary>
        /// Raw address as stored in sURL, credentials included. ParseURL reads it and URLSecretFree
        /// masks a copy of it for display.
        /// </summary>
        public string URL { get; set; }

        /// <summary>
        /// Builds a display copy of URL with secrets replaced by "******". It parses the address
        /// with UriBuilder, collects the query keys into a case-insensitive map, masks keys chosen
        /// by Protocol plus any user-info password, then writes the map back as the query. Any
        /// exception becomes a text result, so reading the property never throws.
        /// </summary>
        public string URLSecretFree
        {
            get
            {
                try
                {
                    // A raw '#' would start a fragment and cut off the rest of the query. Encoding
                    // it keeps the whole query available for masking, the same way ParseURL reads
                    // it.
                    string sURL = URL.Replace("#", "%23");

                    UriBuilder uri = new UriBuilder(sURL);

                    // ParseQueryString decodes the values, so the masked map works on plain text.
                    // Iterating the collection below yields its keys.
                    System.Collections.Specialized.NameValueCollection qs = HttpUtility.ParseQueryString(uri.Query);

                    QueryStringBuilder nuevaQueryString = new QueryStringBuilder();

                    // Only the first value of each repeated key is kept, and the query is rebuilt
                    // from this map. A repeated parameter therefore appears once in the masked
                    // address. Keys are compared without case, as ParseURL reads them; a
                    // parameter without a value (a null key) is left out.
                    Dictionary<string, string> entries = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                    foreach (var key in qs)
                    {
                        if (key != null && !entries.ContainsKey(key.ToString()))
                        {
                            entries.Add(key.ToString(), qs.Get(key.ToString()));
                        }
                    }

                    // CAMBIAR PARÁMETROS SENSIBLES POR "******"
                    switch (Protocol)
                    {
                        // The dictionary ignores case, so a key written as "ConsumerSecret" in the
                        // URL is still found and masked by the lowercase lookup.
                        case DBRConnectorType.TWITTER:
                            if (entries.ContainsKey("consumersecret"))
                            {
                                entries["consumersecret"] = "******";
                            }
                            if (entries.ContainsKey("accesstokensecret"))
                            {
                                entries["accesstokensecret"] = "******";
                            }
                            break;

                        case DBRConnectorType.FBM:
                            if (entries.ContainsKey("accesstoken"))
                            {
                                entries["accesstoken"] = "******";
                            }
                            if (entries.ContainsKey("appsecret"))
                            {
                                entries["appsecret"] = "******";
                            }
                            break;

                        case DBRConnectorType.TGM:
                            if (entries.ContainsKey("token"))
                            {
                                entries["token"] = "******";
                            }
                            break;

                        case DBRConnectorType.WHATS:
                            if (entries.ContainsKey("token"))
                            {
                                entries["token"] = "******";
                            }
                            break;
                        // GEN and CHATWIDGET share one rule. The "Credentials" lookup also ignores
                        // case, so "credentials=" is masked too.
                        case DBRConnectorType.GEN:
                        case DBRConnectorType.CHATWIDGET:
                            if (entries.ContainsKey("secret"))
                            {
                                entries["secret"] = "******";
                            }
                            if (entries.ContainsKey("Credentials"))
                            {
                                entries["Credentials"] = "******";
                            }
                            break;
                        // The query of these four protocols is left as it is. Their user-info
                        // password is still masked by the step after this switch.
                        case DBRConnectorType.POP3:
                        case DBRConnectorType.POP3S:
                        case DBRConnectorType.IMAP:
                        case DBRConnectorType.IMAPS:
                            // NO REDACTAR CONTRASEÑAS, SALEN INVISIBLES
                            break;

                        // Covers every other protocol, Unknown included: only "password" and
                        // "secret" query values are masked.
                        default:
                            if (entries.ContainsKey("password"))
                            {
                                entries["password"] = "******";
                            }
                            if (entries.ContainsKey("secret"))
                            {
                                entries["secret"] = "******";
                            }
                            break;
                    }

                    // Redactar la contraseña de la URL
                    if (!string.IsNullOrEmpty(uri.Password))
                    {
                        // Runs for every protocol, after the switch. For example, user info
                        // "user1:pw" becomes "user1:******", while an address without a password
                        // is left unchanged.
                        uri.Password = "******";
                    }

                    foreach (var parametro in entries)
                    {
                        nuevaQueryString.addOrUpdate(parametro.Key, parametro.Value);
                    }

                    // The query is replaced by the one rebuilt from the map, so masked values and
                    // the other surviving keys are all that remain in it.
                    uri.Query = nuevaQueryString.UnEscapedQueryString;

                    return uri.ToString();
                }
                catch(Exception e)
                {
                    // The result carries the full exception text instead of an address, so callers
                    // that display this value show the error in its place.
                    return "Uri parse error ["+e.ToString()+"]";
                }

            }
        }


        /// <summary>
        /// Set only by ParseURL, from the URL scheme. It chooses how ParseURL fills the other
        /// fields, which keys URLSecretFree masks, and whether DbGetList keeps the connector.
        /// </summary>
        public DBRConnectorType Protocol{ get; set; }


        /// <summary>
        /// Filled only for POP3, POP3S, IMAP, IMAPS and Unknown. It stays null for the other
        /// protocols.
        /// </summary>
        public string User { get; set; }


        /// <summary>
        /// URL-decoded for the POP3 and IMAP variants but left raw for Unknown. For example,
        /// "p%3Aw" becomes "p:w" in the first group and stays as written in the second.
        /// </summary>
        public string Password { get; set; }

        public string HostName { get; set; }

        /// <summary>
        /// For POP3, POP3S, IMAP and IMAPS a URL without a port gets 110, 995, 143 or 993. Unknown
        /// keeps whatever Uri reports, which can be -1.
        /// </summary>
        public int Port { get; set; }

        /// <summary>
        /// Assigned only for GEN and CHATWIDGET, from the "route" query key. It stays null when the
        /// key is absent.
        /// </summary>
        public string Route { get; set; }

        public bool UseSsl { get; set; }

        /// <summary>
        /// Query parameters with lowercased keys, filled by ParseURL for every protocol except POP3
        /// and POP3S.
        /// </summary>
        public Dictionary<string,string> QueryString { get; set; }

        /// <summary>
        /// Mirrors sErrorMsg. After loading, a NULL column reads as "", because Convert.ToString
        /// returns an empty string for DBNull.
        /// </summary>
        public string ErrorMessage { get; set; }

        /// <summary>
        /// Comma-separated class names from the Classes column. matches compares them against the
        /// caller's supported classes.
        /// </summary>
        public string Classes { get; set; }

        /// <summary>
        /// Builds a new list on each read, so callers may remove items without changing Classes.
        /// Parts are not trimmed: "Main, Class1" yields "Main" and " Class1", and "" yields one
        /// empty entry.
        /// </summary>
        public List<string> ClassesList => Classes.Split(',').ToList();

        /// <summary>
        /// Filled once by GetProperties. DbSetProperty writes to the table but does not update this
        /// dictionary.
        /// </summary>
        public Dictionary<string, string> Properties { get; set; }


        /// <summary>
        /// Set to true only by OnFaultyConnector. Nothing in this class sets it back to false.
        /// </summary>
        public bool Faulty { get; set; }

        /// <summary>
        /// Used by every database method here. It must be a valid ODBC connection string before any
        /// loading or update runs.
        /// </summary>
        private string EvolutionDbConnectionString { get; set; }



        /// <summary>
        /// Constructor de la clase DBRConnector
        /// </summary>
        /// <param name="sEvolutionDbConnectionString">Connection String de la base de datos de Evolution</param>
        public DBRConnector(string sEvolutionDbConnectionString)
        {
            // The dictionaries must exist before anything else, because ParseURL and GetProperties
            // add to them directly. This constructor loads nothing, so IdDBRConnector stays 0.
            QueryString = new Dictionary<string, string>();
            Properties = new Dictionary<string, string>();
            Faulty = false;

            EvolutionDbConnectionString = sEvolutionDbConnectionString;
        }

        /// <summary>
        /// Constructor de la clase DBRConnector
        /// </summary>
        /// <param name="dataRow">Fila de la tabla tbDBRConnector con los datos del conector</param>
        /// <param name="sEvolutionDbConnectionString">Connection String de la base de datos de Evolution</param>
        public DBRConnector(DataRow dataRow, string sEvolutionDbConnectionString = "")
        {
            // Created before Set runs, because Set fills both dictionaries through ParseURL and
            // GetProperties.
            QueryString = new Dictionary<string, string>();
            Properties = new Dictionary<string, string>();
            Faulty = false;
            EvolutionDbConnectionString = sEvolutionDbConnectionString;

            try
            {
                // Set can throw, for example when a column is NULL and cannot be converted to a
                // number, or when the URL cannot be parsed.
                Set(dataRow);
            }
            catch (Exception ex)
            {
                // The log shows whichever fields Set managed to assign before failing. A failure
                // while parsing the URL still reports Id and Name, because those are read first.
                zaltevanTracer.Error(string.Format("[{0}] Error al crear DBRConnector [ IdDBRConnector:{1}, Name:{2}, URL:{3}, Error:{4} ]",
                                              System.Threading.Thread.CurrentThread.ManagedThreadId,
                                              IdDBRConnector,
                                              Name,
                                              URL,
                                              ex.Message), "DBRConnector");
                // Writes the error to the row with the current IdDBRConnector, which is still 0 if
                // Set failed before reading it.
                SetErrorMsg(String.Format("Error al crear Conector DBR. Descripción:{0}", ex.Message));
                // The exception is rethrown after logging, so DbGetList's per-row catch sees it
                // and skips that row.
                throw;
            }

        }

        /// <summary>
        /// Constructor de la clase DBRConnector
        /// </summary>
        /// <param name="idStrategy">Identificador del Conector DBR</param>
        /// <param name="sEvolutionDbConnectionString">Connection String de la base de datos de Evolution</param>
        /// <param name="msgError">Error de ejecución.</param>
        public DBRConnector(long idStrategy, string sEvolutionDbConnectionString, out string msgError)
        {
            QueryString = new Dictionary<string, string>();
            Properties = new Dictionary<string, string>();
            Faulty = false;
            EvolutionDbConnectionString = sEvolutionDbConnectionString;

            // The value is used as idDBRConnector in the query. A failure is reported only through
            // msgError, and the object is left with whatever fields were set before the error.
            DbGet(idStrategy, out msgError);
        }

        #region DataBase
        /// <summary>
        /// Obtención de los datos de un Conector DBR de la Base de Datos.
        /// </summary>
        /// <param name="msgError">Error de ejecución.</param>
        /// <returns>true / false</returns>
        private bool DbGet(long idDBRConnector, out string msgError)
        {
            // Declared outside the try so that the finally block can dispose them on every path.
            OdbcDataAdapter odbcDataAdapter = null;
            DataTable dataTable = null;

            try
            {
                using (OdbcConnection odbcConnection = new OdbcConnection(EvolutionDbConnectionString))
                {
                    odbcConnection.Open();

                    using (OdbcCommand odbcCommand = new OdbcCommand())
                    {
                        odbcCommand.Connection = odbcConnection;
                        odbcCommand.CommandType = System.Data.CommandType.Text;
                        // The id is formatted into the SQL text as a number. Only the columns that
                        // Set reads are selected.
                        odbcCommand.CommandText = String.Format("SELECT idDBRConnector, sName, state, dbr.idStrategy, sURL, dbr.sErrorMsg, dbr.Classes FROM tbDBRConnector AS dbr WHERE idDBRConnector = {0}",
                                                                idDBRConnector);

                        odbcDataAdapter = new OdbcDataAdapter(odbcCommand);
                        dataTable = new DataTable();
                        odbcDataAdapter.Fill(dataTable);

                        if ((dataTable != null)
                            && (dataTable.Rows != null)
                            && (dataTable.Rows.Count > 0))
                        {
                            // Only the first matching row is used. Exceptions from Set, including
                            // those from ParseURL, are caught below and turned into msgError.
                            Set(dataTable.Rows[0]);
                            msgError = "";
                            return true;
                        }
                        else
                        {
                            // No row was found. msgError is set here and control falls through to
                            // return false.
                            msgError = String.Format("No se encuentra la estrategia({0}).", idDBRConnector);
                        }
                    }
                }


            }
            catch (Exception ex)
            {
                msgError = ex.Message;
            }
            finally
            {
                if (odbcDataAdapter != null)
                {
                    odbcDataAdapter.Dispose();
                }

                if (dataTable != null)
                {
                    dataTable.Dispose();
                }
            }

            return false;
        }

        /// <summary>
        /// Obtener un DBRConnector de una fila de la tabla tbDBRConnector
        /// </summary>
        private void Set(DataRow row)
        {

            // DataRow column lookup ignores case when there is no exact match, so "IdDBRConnector"
            // finds the selected idDBRConnector column.
            IdDBRConnector = Convert.ToInt64(row["IdDBRConnector"]);
            ErrorMessage = Convert.ToString(row["sErrorMsg"]);
            Name = Convert.ToString(row["sName"]);

            // Starts from Inactive. A NULL state makes Convert.ToInt64 throw, which leaves the
            // connector unloaded.
            ConnectorState = DBRConnectorState.Inactive.ValueToInt32();
            if (Convert.ToInt64(row["state"]) == DBRConnectorState.Active.ValueToInt32())
            {
                ConnectorState = DBRConnectorState.Active.ValueToInt32();
            }
            IdStrategy = Convert.ToInt64(row["IdStrategy"]);

            URL = Convert.ToString(row["sURL"]);

            // A NULL Classes column becomes "", which matches later treats as the single class
            // "Main".
            Classes = Convert.ToString(row["Classes"]);

            // Runs before GetProperties, and its boolean result is ignored. The Uri constructor
            // runs outside ParseURL's try, so an address that cannot be parsed throws out of Set.
            ParseURL(URL);

            // Depends on IdDBRConnector, which was assigned above. A failure here is logged inside
            // GetProperties and does not stop the load.
            GetProperties();

        }


        /// <summary>
        /// Extraer los parámetros de la URL del Connector
        /// </summary>
        /// <param name="sURL">URL del Connector</param>
        /// <returns>bool</returns>
        private bool ParseURL(string sURL)
        {
            // The raw '#' is encoded the same way as in URLSecretFree, so a '#' inside a value
            // stays in the query instead of starting a fragment.
            Uri uri = new Uri(sURL.Replace("#", "%23"));
            try
            {
                // Both sides are lowercased, so the scheme matches its type regardless of case.
                // The first match in this chain wins, and a scheme with no match gives Unknown.
                if (uri.Scheme.ToLower() == DBRConnectorType.AST.StringValue().ToLower())
                {
                    Protocol = DBRConnectorType.AST;
                }
                else if (uri.Scheme.ToLower() == DBRConnectorType.WSAPI.StringValue().ToLower())
                {
                    Protocol = DBRConnectorType.WSAPI;
                }
                else if (uri.Scheme.ToLower() == DBRConnectorType.POP3.StringValue().ToLower())
                {
                    Protocol = DBRConnectorType.POP3;
                }
                else if (uri.Scheme.ToLower() == DBRConnectorType.POP3S.StringValue().ToLower())
                {
                    Protocol = DBRConnectorType.POP3S;
                }
                else if (uri.Scheme.ToLower() == DBRConnectorType.CISCO.StringValue().ToLower())
                {
                    Protocol = DBRConnectorType.CISCO;
                }
                else if (uri.Scheme.ToLower() == DBRConnectorType.TWITTER.StringValue().ToLower())
                {
                    Protocol = DBRConnectorType.TWITTER;
                }
                else if (uri.Scheme.ToLower() == DBRConnectorType.IMAP.StringValue().ToLower())
                {
                    Protocol = DBRConnectorType.IMAP;
                }
                else if (uri.Scheme.ToLower() == DBRConnectorType.IMAPS.StringValue().ToLower())
                {
                    Protocol = DBRConnectorType.IMAPS;
                }
                else if (uri.Scheme.ToLower() == DBRConnectorType.WHATS.StringValue().ToLower())
                {
                    Protocol = DBRConnectorType.WHATS;
                }
                else if (uri.Scheme.ToLower() == DBRConnectorType.FBM.StringValue().ToLower())
                {
                    Protocol = DBRConnectorType.FBM;
                }
                else if (uri.Scheme.ToLower() == DBRConnectorType.TGM.StringValue().ToLower())
                {
                    Protocol = DBRConnectorType.TGM;
                }
                else if (uri.Scheme.ToLower() == DBRConnectorType.GEN.StringValue().ToLower())
                {
                    Protocol = DBRConnectorType.GEN;
                }
                else if (uri.Scheme.ToLower() == DBRConnectorType.ITGM.StringValue().ToLower())
                {
                    Protocol = DBRConnectorType.ITGM;
                }
                else if (uri.Scheme.ToLower() == DBRConnectorType.CHATWIDGET.StringValue().ToLower())
                {
                    Protocol = DBRConnectorType.CHATWIDGET;
                }
                else
                {
                    Protocol = DBRConnectorType.Unknown;
                }

                // Values come back decoded. A key repeated with the same spelling arrives as a
                // single key.
                var qs = HttpUtility.ParseQueryString(uri.Query);
                string route = null;

                switch (Protocol)
                {
                    case DBRConnectorType.POP3:
                        HostName = uri.Host;
                        // uri.Port is -1 when the address gives no port and the scheme has no
                        // default known to Uri. Then 110 is used, while ":2110" is kept as 2110.
                        Port = uri.Port != -1 ? uri.Port : 110;
                        // UserInfo is still escaped, so it is split at the first ':' before
                        // decoding. "user1:p%3Aw" gives User "user1" and Password "p:w", and a
                        // decoded ':' no longer acts as a separator.
                        User = HttpUtility.UrlDecode(LeftOf(uri.UserInfo, ":"));
                        Password = HttpUtility.UrlDecode(RightOf(uri.UserInfo, ":"));
                        break;

                    case DBRConnectorType.POP3S:
                        HostName = uri.Host;
                        Port = uri.Port != -1 ? uri.Port : 995;
                        User = HttpUtility.UrlDecode(LeftOf(uri.UserInfo, ":"));
                        Password = HttpUtility.UrlDecode(RightOf(uri.UserInfo, ":"));
                        break;

                    case DBRConnectorType.IMAP:
                        HostName = uri.Host;
                        Port = uri.Port != -1 ? uri.Port : 143;
                        User = HttpUtility.UrlDecode(LeftOf(uri.UserInfo, ":"));
                        Password = HttpUtility.UrlDecode(RightOf(uri.UserInfo, ":"));

                        foreach (string key in qs)
                        {
                            // Keys are lowercased before Add, so later lookups such as "route"
                            // must use lowercase keys.
                            QueryString.Add(key.ToLower(), qs[key]);
                        }

                        break;

                    case DBRConnectorType.IMAPS:
                        HostName = uri.Host;
                        Port = uri.Port != -1 ? uri.Port : 993;
                        User = HttpUtility.UrlDecode(LeftOf(uri.UserInfo, ":"));
                        Password = HttpUtility.UrlDecode(RightOf(uri.UserInfo, ":"));

                        foreach (string key in qs)
                        {
                            QueryString.Add(key.ToLower(), qs[key]);
                        }

                        break;

			        // Unlike the mail protocols, no decoding and no default port are applied, so
			        // User and Password keep any escapes and Port may be -1.
			        case DBRConnectorType.Unknown:
                        HostName = uri.Host;
                        Port = uri.Port;
                        User = LeftOf(uri.UserInfo, ":");
                        Password = RightOf(uri.UserInfo, ":");

						foreach (string key in qs)
                        {
                            QueryString.Add(key.ToLower(), qs[key]);
                        }

                        break;
                    case DBRConnectorType.GEN:
                    case DBRConnectorType.CHATWIDGET:
                        foreach (string key in qs)
                        {
                            QueryString.Add(key.ToLower(), qs[key]);
                        }

                        // The key was lowercased above, so "Route=x" in the URL also sets Route to
                        // "x". A missing key leaves route null.
                        QueryString.TryGetValue("route", out route);

                        Route = route;

                        break;

                    // Every other known protocol only fills QueryString. HostName, Port, User and
                    // Password keep their previous values.
                    default:
                        foreach (string key in qs)
                        {
                            QueryString.Add(key.ToLower(), qs[key]);
                        }

                        break;
                }
                return true;
            }
            catch (Exception ex)
            {
                // A failure partway through leaves Protocol and any fields or keys already
                // assigned in place. Set ignores this result.
                return false;
            }
        }


        /// <summary>
        /// Obtener las propiedades (provenientes de la tabla tbDBRConnectorProperties).
        /// </summary>
        /// <returns>true / false</returns>
        private bool GetProperties()
        {
            OdbcDataAdapter odbcDataAdapter = null;
            DataTable dataTable = null;

            try
            {
                using (OdbcConnection odbcConnection = new OdbcConnection(EvolutionDbConnectionString))
                {
                    odbcConnection.Open();

                    using (OdbcCommand odbcCommand = new OdbcCommand())
                    {
                        odbcCommand.Connection = odbcConnection;
                        odbcCommand.CommandType = System.Data.CommandType.Text;
                        // Properties are looked up by the IdDBRConnector already set by Set.
                        odbcCommand.CommandText = String.Format("SELECT sKey, sValue FROM tbDBRConnectorProperties WHERE idDBRConnector = {0}",
                                                                IdDBRConnector);

                        odbcDataAdapter = new OdbcDataAdapter(odbcCommand);
                        dataTable = new DataTable();
                        odbcDataAdapter.Fill(dataTable);

                        if ((dataTable != null)
                            && (dataTable.Rows != null)
                            && (dataTable.Rows.Count > 0))
                        {

                            foreach (DataRow rowProperty in dataTable.Rows)
                            {
                                // Add throws on a second row with the same sKey. The catch below
                                // then logs it, and the entries added before it remain.
                                Properties.Add(rowProperty["sKey"].ToString(), rowProperty["sValue"].ToString());
                            }



                            // Returns true only when at least one row exists. Zero rows and errors
                            // both give false.
                            return true;
                        }
                    }
                }


            }
            catch (Exception ex)
            {
                zaltevanTracer.Error(string.Format("[{0}] Error al leer las propiedades del DBRConnector [ IdDBRConnector:{1}, Error:{2} ]",
                                              System.Threading.Thread.CurrentThread.ManagedThreadId, IdDBRConnector, ex.Message), "DBRConnector");
            }
            finally
            {
                if (odbcDataAdapter != null)
                {
                    odbcDataAdapter.Dispose();
                }

                if (dataTable != null)
                {
                    dataTable.Dispose();
                }
            }

            return false;
        }

        /// <summary>
        /// Returns the text before the first occurrence of stringToStopAt, compared without case,
        /// or the whole text when the separator is absent. For an empty UserInfo the Substring
        /// check throws, so the catch returns "".
        /// </summary>
        private string LeftOf(string stream, string stringToStopAt)
        {
            try
            {
                if (stringToStopAt == null || stringToStopAt == string.Empty)
                {
                    return (stream);
                }

                int valueLength = stream.Length;
                int stringToStopAtLength = stringToStopAt.Length;

                stringToStopAt = stringToStopAt.ToLower();
                string toSearch = stream.ToLower();

                // The search uses lowercased copies, but the result is cut from the original
                // stream, so the original case of the returned text is kept.
                int index = toSearch.IndexOf(stringToStopAt);
                if ((index <= -1) && (stringToStopAt != toSearch.Substring(0, stringToStopAtLength))
                    || (index == -1))
                {
                    return (stream);
                }

                string leftPart = stream.Substring(0, index);
                return (leftPart);
            }
            catch (Exception ex)
            {
                return (String.Empty);
            }

        }

        /// <summary>
        /// Returns the text after the first occurrence of stringToStartAfter, or the whole text
        /// when it is absent. An exception, such as on empty input, gives "".
        /// </summary>
        private string RightOf(string stream, string stringToStartAfter)
        {
            try
            {
                if (stringToStartAfter == null || stringToStartAfter == string.Empty)
                {
                    return (stream);
                }

                stringToStartAfter = stringToStartAfter.ToLower();
                string toSearch = stream.ToLower();

                int stringToStartAfterLength = stringToStartAfter.Length;
                int index = toSearch.IndexOf(stringToStartAfter);
                if ((index <= -1) && (stringToStartAfter != toSearch.Substring(0, stringToStartAfterLength))
                    || (index == -1))
                {
                    return (stream);
                }

                // For "user1:pass", index is 5 and the length is 1, so Substring(6, 4) returns
                // "pass".
                string rightPart = stream.Substring(index + stringToStartAfterLength, stream.Length - (index + stringToStartAfterLength));

                return (rightPart);
            }
            catch (Exception ex)
            {
                return (String.Empty);
            }

        }

        /// <summary>
        /// Un objeto DBRConnector es igual a otro si tienen el mismo IdDBRConnector
        /// </summary>
        private static bool EsIgual(DBRConnector xDBRConnector1, DBRConnector xDBRConnector2)
        {
            // Identity depends on the id alone. Name, URL and the other fields are not compared.
            if (xDBRConnector1.IdDBRConnector == xDBRConnector2.IdDBRConnector)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Obtener lista de Conectores DBR desde la Base de Datos.
        /// </summary>
        /// <param name="msgError">Error de ejecución.</param>
        /// <returns>Lista de Conectores DBR</returns>
        public List<DBRConnector> DbGetList(out string msgError)
        {
            // Passes null for both filters. The other overload replaces them with empty lists.
            return DbGetList(null, null, out msgError);
        }

        public List<DBRConnector> DbGetList(List<string> supportedClasses, List<DBRConnectorType> supportedConnectorTypes, out string msgError)
        {
            List<DBRConnector> DBRConnectorList = new List<DBRConnector>();

            OdbcDataAdapter odbcDataAdapter = null;
            DataTable dataTable = null;

            // Null is treated as an empty list. The filter below keeps a connector only when all
            // its classes and its Protocol appear in these lists.
            if (supportedClasses == null)
            {
                supportedClasses = new List<string>();
            }

            if (supportedConnectorTypes == null)
            {
                supportedConnectorTypes = new List<DBRConnectorType>();
            }


            try
            {
                using (OdbcConnection odbcConnection = new OdbcConnection(EvolutionDbConnectionString))
                {
                    odbcConnection.Open();

                    using (OdbcCommand odbcCommand = new OdbcCommand())
                    {
                        odbcCommand.Connection = odbcConnection;
                        odbcCommand.CommandType = System.Data.CommandType.Text;
                        // Only rows whose state equals Active's value are read, in id order. The
                        // joined DN column is selected, but Set does not read it.
                        odbcCommand.CommandText = String.Format("SELECT idDBRConnector, sName, state, dbr.idStrategy, strat.DN, sURL, dbr.sErrorMsg, dbr.Classes FROM tbDBRConnector AS dbr LEFT JOIN tbRouteStrategy AS strat ON dbr.idStrategy = strat.idStrategy WHERE state = {0} ORDER BY idDBRConnector",
                                                                DBRConnectorState.Active.ValueToInt32());

                        odbcDataAdapter = new OdbcDataAdapter(odbcCommand);
                        dataTable = new DataTable();
                        odbcDataAdapter.Fill(dataTable);

                        if ((dataTable != null)
                            && (dataTable.Rows != null))
                        {
                            foreach (DataRow rowDBRConnector in dataTable.Rows)
                            {
                                try
                                {
                                    // Each connector runs its own GetProperties query on a new
                                    // connection while this one is still open.
                                    DBRConnector xDBRConnector = new DBRConnector(rowDBRConnector, EvolutionDbConnectionString);
                                    if ((xDBRConnector.matches(supportedClasses) == true) && (xDBRConnector.matches(supportedConnectorTypes) == true))
                                    {
                                        DBRConnectorList.Add(xDBRConnector);
                                    }

                                }
                                catch (Exception ex)
                                {
                                }
                            }

                        }
                    }
                }

                // Reached only when the query finished. The catch path returns the connectors
                // gathered so far, together with the exception message.
                msgError = "";
                return DBRConnectorList;

            }
            catch (Exception ex)
            {
                msgError = ex.Message;
            }
            finally
            {
                if (odbcDataAdapter != null)
                {
                    odbcDataAdapter.Dispose();
                }

                if (dataTable != null)
                {
                    dataTable.Dispose();
                }
            }

            return DBRConnectorList;
        }	

        /// <summary>
        /// Si la lista de clases de la estrategia son { "Class1", "Class2" } y la lista (supportedClasses) que pasan por parámetros es { "Class1" },
        /// entonces se trata de un Connector no coincidente porque supportedClasses no contiene todas las clases que necesita el Connector.
        /// Si el conector no tiene clases se considera de clase Main.
        /// 
        /// Si classes = { "Main" } y supportedClasses = {"Class1"} -> NO COINCIDE
        /// Si classes = { "Main" } y supportedClasses = {"Class1, Main"} -> SI COINCIDE
        /// Si classes = { "Main", "Class1" } y supportedClasses = {"Class1, Main"} -> SI COINCIDE
        /// Si classes = { "Main", "Class1" } y supportedClasses = {"Main"} -> NO COINCIDE
        /// </summary>
        /// <param name="supportedClasses">Clases soportadas</param>
        /// <returns>true / false</returns>
        private bool matches(List<string> supportedClasses)
        {
            // ClassesList returns a new list, so removing empty entries does not change Classes. A
            // connector with no names is treated as having the single class "Main".
            List<string> classes = ClassesList;
            classes.RemoveAll(x => string.IsNullOrEmpty(x));
            if (classes.Count == 0) // Si no tiene NADA es implicitamente Main
            {
                classes = new List<string>();
                classes.Add("Main");
            }

            foreach(string class_ in classes)
            {
                if (class_ != string.Empty)
                {
                    // Every class of the connector must be supported, compared without case.
                    // Classes "Main,Class1" with supported {"main"} fail on "Class1", while
                    // classes "" with supported {"MAIN"} pass.
                    if (!supportedClasses.Any(x => x.Equals(class_, StringComparison.InvariantCultureIgnoreCase)))
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        private bool matches(List<DBRConnectorType> supportedConnectorTypes)
        {
            // An exact enum match. An empty list accepts no connector.
            return supportedConnectorTypes.Contains(Protocol);
        }

        /// <summary>
        /// Identificar si 2 Conectores DBR son iguales en sus propiedades.
        /// </summary>
        /// <returns>true / false</returns>
        public static bool SonIdenticos(DBRConnector xDBRConnector1, DBRConnector xDBRConnector2)
        {
            // The connectors must share the id, the parsed connection fields and the raw URL.
            // Name, state, Classes and Properties are not compared.
            return (xDBRConnector1.IdDBRConnector == xDBRConnector2.IdDBRConnector &&
                    xDBRConnector1.Protocol == xDBRConnector2.Protocol &&
                    xDBRConnector1.HostName == xDBRConnector2.HostName &&
                    xDBRConnector1.Port == xDBRConnector2.Port &&
                    xDBRConnector1.User == xDBRConnector2.User &&
                    xDBRConnector1.Password == xDBRConnector2.Password &&
                    xDBRConnector1.URL == xDBRConnector2.URL);
        }


        /// <summary>
        /// Actualizar mensaje de error en la Base de Datos
        /// </summary>
        /// <param name="errorMsg">Mensaje de error a guardar</param>
        /// <param name="msgError">Error de ejecución.</param>
        /// <returns>true / false</returns>
        public bool DbSetErrorMsg(string errorMsg, out string msgError)
        {
            try
            {
                using (OdbcConnection odbcConnection = new OdbcConnection(EvolutionDbConnectionString))
                {
                    odbcConnection.Open();

                    int nRespuesta = 0;

                    using (OdbcCommand odbcCommand = new OdbcCommand())
                    {
                        odbcCommand.Connection = odbcConnection;
                        odbcCommand.CommandType = CommandType.Text;
                        // A null message writes SQL NULL. Otherwise the text is cut with
                        // Left(2000) and its quotes are doubled, so "can't" is sent as 'can''t'.
                        odbcCommand.CommandText = String.Format("UPDATE tbDBRConnector SET sErrorMsg={0} WHERE idDBRConnector = {1}",
                                                                errorMsg == null ? "NULL" : String.Format("'{0}'", errorMsg.Left(2000).Replace("'", "''")),
                                                                IdDBRConnector);
                        nRespuesta = odbcCommand.ExecuteNonQuery();
                    }

                    // Zero affected rows means no row has this id, as with an unloaded instance
                    // whose id is 0. This is reported as a failure.
                    msgError = nRespuesta > 0 ? "" : String.Format("No se ha encontrado el conector con idDBRConnector = {0}", IdDBRConnector);
                    return (nRespuesta > 0);
                }

            }
            catch (Exception ex)
            {
                msgError = ex.Message;
            }

            return false;
        }

        public void OnSetErrorMsg(object sender, ErrorMsgEventArgs ee)
        {
            SetErrorMsg(ee.ErrorMessage);
        }


        public void SetErrorMsg(string sErrorMessage)
        {
            string msgError = "";
            // Skips the write when the text equals the cached one. The cache changes only after
            // the update succeeds, so a failed write is tried again on the next call. A null
            // argument still differs from "".
            if (sErrorMessage != ErrorMessage)
            {
                if (DbSetErrorMsg(sErrorMessage, out msgError))
                {
                    ErrorMessage = sErrorMessage;
                }
            }
        }


        public void OnSetProperty(object sender, PropertyEventArgs ee)
        {
            DbSetProperty(ee.Key, ee.Value);
        }

        /// <summary>
        /// Actualizar propiedad en la Base de Datos
        /// </summary>
        /// <param name="sKey">Clave de la propiedad</param>
        /// <param name="sValue">Valor de la propiedad</param>
        /// <returns>true / false</returns>
        public bool DbSetProperty(string sKey, string sValue)
        {
            try
            {
                using (OdbcConnection odbcConnection = new OdbcConnection(EvolutionDbConnectionString))
                {

                    odbcConnection.Open();

                    // A null value is stored as DBNull, and other values are cut with Left(255). A
                    // null key becomes "", so the statements always receive a key parameter.
                    object oValue = sValue == null ? (object)DBNull.Value : sValue.Left(255);
                    object oKey = sKey ?? string.Empty;

                    using (OdbcCommand odbcCommand = new OdbcCommand())
                    {
                        odbcCommand.Connection = odbcConnection;
                        odbcCommand.CommandType = CommandType.Text;
                        // ODBC binds '?' placeholders by position, not by name, so the
                        // AddWithValue calls must follow the placeholder order of each statement.
                        odbcCommand.CommandText = "UPDATE tbDBRConnectorProperties SET sValue=? WHERE idDBRConnector = ? and sKey = ?";
                        odbcCommand.Parameters.AddWithValue("@sValue", oValue);
                        odbcCommand.Parameters.AddWithValue("@idDBRConnector", IdDBRConnector);
                        odbcCommand.Parameters.AddWithValue("@sKey", oKey);

                        // When no row was updated, the property is inserted instead, using the
                        // same connection and values. Properties in memory is not changed by
                        // either statement.
                        if (odbcCommand.ExecuteNonQuery() <= 0)
                        {
                            using (OdbcCommand odbcCommand2 = new OdbcCommand())
                            {
                                odbcCommand2.Connection = odbcConnection;
                                odbcCommand2.CommandType = CommandType.Text;
                                odbcCommand2.CommandText = "INSERT into tbDBRConnectorProperties ( idDBRConnector, sKey, sValue ) values ( ?, ?, ?)";
                                odbcCommand2.Parameters.AddWithValue("@idDBRConnector", IdDBRConnector);
                                odbcCommand2.Parameters.AddWithValue("@sKey", oKey);
                                odbcCommand2.Parameters.AddWithValue("@sValue", oValue);

                                odbcCommand2.ExecuteNonQuery();
                            }

                        }
                    }
                }

                // Returns true after either the update or the insert. The insert's row count is
                // not checked.
                return true;
            }
            catch (Exception ex)
            {
                // Any database error is logged with the key and reported as false. It is not
                // rethrown.
                zaltevanTracer.Error(string.Format("[{0}] Error al guardar la propiedad del DBRConnector [ IdDBRConnector:{1}, Key:{2}, Error:{3} ]",
                                              System.Threading.Thread.CurrentThread.ManagedThreadId, IdDBRConnector, sKey, ex.Message), "DBRConnector");
            }

            return false;
        }

        public void OnFaultyConnector(object sender, FaultyConnectorEventArgs e)
        {
            // The flag is set before the database write, so it stays true even when SetErrorMsg
            // cannot save the "Faulty: " message.
            Faulty = true;
            SetErrorMsg("Faulty: " + e.ErrorMessage);
        }

        public override bool Equals(object obj)
        {
            // Equality depends on IdDBRConnector alone, matching GetHashCode below, so equal
            // connectors produce equal hash codes.
            return EsIgual(this, (DBRConnector)obj);
        }

        public override int GetHashCode()
        {
            // Derived only from IdDBRConnector, the same field Equals compares.
            return Convert.ToInt32(IdDBRConnector);
        }

        #endregion
    }
}
