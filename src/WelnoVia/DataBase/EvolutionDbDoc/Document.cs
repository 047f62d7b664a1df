/*
 * Maps one row of the document table, its optional document_content row and its document_property
 * name/value rows onto an in-memory object, and writes them back over ODBC. Every database method
 * opens its own connection from the string given to the constructor, so the object holds no open
 * connection between calls. Reads fill the public properties, while Save, Update and Delete act on
 * the current property values and on IdDocument, where -1 marks a document with no row behind it.
 * Save gets a new id from the get_free_id procedure before inserting. Writes run in a
 * ReadCommitted transaction so their rows change together.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Odbc;

namespace WelnoVia.DataBase.EvolutionDbDoc
{
    public class Document
    {
        #region Propiedades

        /// <summary>
        /// -1 means no database row: LoadDefaultDocument sets it, a failed Save stores it, and
        /// Update and Delete do nothing in the database while it holds.
        /// </summary>
        public Int64 IdDocument { get; set; }

        public DateTime CreatedOn { get; set; }

        public DateTime? ModifiedOn { get; set; }

        public String MimeType { get; set; }

        public String Subject { get; set; }

        /// <summary>
        /// The Load methods never leave this null; they fall back to an empty array. An empty array
        /// still makes Save write a content row of length 0, while null skips that row.
        /// </summary>
        public Byte[] Content { get; set; }

        /// <summary>
        /// Filled only by Load(Int64, Boolean) from content_len, or 0 when the document has no
        /// content row; Save and Update write Content.Length instead and do not read this value.
        /// </summary>
        public Int64 ContentLen { get; set; }
        
        /// <summary>
        /// Name-to-value pairs kept as document_property rows; dictionary keys are unique, so each
        /// name maps to one row per document.
        /// </summary>
        public Dictionary<String, String> Properties { get; set; }

        /// <summary>
        /// Each database method builds a fresh OdbcConnection from this string.
        /// </summary>
        private String EvolutionDbDocConnectionString { get; set; }
        #endregion

        /// <summary>
        /// Gives an unsaved document with id -1 and placeholder values, ready to be filled and
        /// passed to Save.
        /// </summary>
        public Document( String sEvolutionDbDocConnectionString )
        {
            this.EvolutionDbDocConnectionString = sEvolutionDbDocConnectionString;
            LoadDefaultDocument();
        }

        /// <summary>
        /// Loads the row, the content bytes and the properties; an id with no row yields the
        /// default document.
        /// </summary>
        public Document( Int64 idDocument , String sEvolutionDbDocConnectionString )
        {
            this.EvolutionDbDocConnectionString = sEvolutionDbDocConnectionString;
            Load( idDocument );
        }

        /// <summary>
        /// With loadContent false the bytes are not fetched, Content stays empty and ContentLen
        /// still reports the stored length; LoadContent can fetch the bytes later.
        /// </summary>
        public Document( Int64 idDocument , Boolean loadContent , String sEvolutionDbDocConnectionString )
        {
            this.EvolutionDbDocConnectionString = sEvolutionDbDocConnectionString;
            Load( idDocument , loadContent );
        }

        #region LoadDocumento

        /// <summary>
        /// Reads the document row and its properties over one connection. If no row matches, the
        /// object falls back to the default document, but properties are still queried for the
        /// requested id, so they end up empty. Any failure is wrapped in zaltevanException.
        /// </summary>
        public void Load( Int64 idDocument , Boolean loadContent = true )
        {
            try
            {
                using ( OdbcConnection conn = new OdbcConnection( EvolutionDbDocConnectionString ) )
                {
                    conn.Open();

                    #region Documento

                    using ( OdbcCommand cmd = new OdbcCommand() )
                    {
                        cmd.Connection = conn;
                        cmd.CommandType = System.Data.CommandType.Text;
                        // The content column is selected only when loadContent is true, so the
                        // bytes are not transferred otherwise. The LEFT JOIN keeps the document
                        // row when no document_content row exists, and content_len then comes back
                        // NULL.
                        cmd.CommandText = " SELECT   d.document_id, d.createdon, d.modifiedon, d.mimetype, d.subject, c.content_len" +
                            ( loadContent ? ", c.content " : " " ) +
                            " FROM   document AS d" +
                            " LEFT JOIN document_content AS c" +
                            " ON   c.document_id = d.document_id " +
                            " WHERE   d.document_id = " + idDocument.ToString();
                        OdbcDataAdapter dbAdapter = null;
                        DataTable dbTable = null;
                        try
                        {
                            dbAdapter = new OdbcDataAdapter( cmd );
                            dbTable = new DataTable();
                            dbAdapter.Fill( dbTable );

                            if ( dbTable != null && dbTable.Rows != null && dbTable.Rows.Count > 0 )
                            {
                                this.IdDocument = idDocument;
                                // A NULL createdon fails this cast, and the whole load surfaces as
                                // zaltevanException.
                                this.CreatedOn = (DateTime) dbTable.Rows[0]["createdon"];
                                this.ModifiedOn = ( dbTable.Rows[0]["modifiedon"] == DBNull.Value ? (DateTime?) null : Convert.ToDateTime( dbTable.Rows[0]["modifiedon"] ) );
                                this.MimeType = Convert.ToString( dbTable.Rows[0]["mimetype"] );
                                this.Subject = Convert.ToString( dbTable.Rows[0]["subject"] );
                                // Example: a document saved with null Content has no content row,
                                // so content_len is NULL here and ContentLen becomes 0.
                                this.ContentLen = ( dbTable.Rows[0]["content_len"] != DBNull.Value ) ? Convert.ToInt64( dbTable.Rows[0]["content_len"] ) : 0;
                                this.Content = null;
                                // Content is reset to an empty array first, so a NULL content
                                // column or loadContent false leaves no bytes from an earlier
                                // load.
                                this.Content = new Byte[0];

                                // loadContent is tested first because the content column is absent
                                // from the result when it is false, and reading it would throw.
                                if ( loadContent && dbTable.Rows[0]["content"] != DBNull.Value )
                                {
                                    this.Content = (Byte[]) dbTable.Rows[0]["content"];
                                }
                            }
                            else
                            {
                                // Also overwrites every field left from an earlier load with the
                                // placeholder values.
                                LoadDefaultDocument();
                            }
                        }
                        finally
                        {
                            if ( dbAdapter != null )
                                dbAdapter.Dispose();
                            if ( dbTable != null )
                                dbTable.Dispose();
                        }
                    }

                    #endregion Documento

                    #region Propiedades

                    // Runs on the same open connection after the document query; the connection
                    // closes when the outer using ends.
                    using ( OdbcCommand cmd = new OdbcCommand() )
                    {
                        cmd.Connection = conn;
                        cmd.CommandType = System.Data.CommandType.Text;
                        cmd.CommandText = " SELECT   name, value " +
                            " FROM   document_property" +
                            " WHERE   document_id = " + idDocument.ToString();
                        OdbcDataAdapter dbAdapter = null;
                        DataTable dbTable = null;
                        try
                        {
                            dbAdapter = new OdbcDataAdapter( cmd );
                            dbTable = new DataTable();
                            dbAdapter.Fill( dbTable );

                            // Clearing rather than merging means the result holds only the rows
                            // this query returns.
                            if ( this.Properties == null )
                            {
                                this.Properties = new Dictionary<string, string>();
                            }
                            else
                            {
                                this.Properties.Clear();
                            }
                            if ( dbTable != null && dbTable.Rows != null && dbTable.Rows.Count > 0 )
                            {
                                foreach ( DataRow row in dbTable.Rows )
                                {
                                    // Add throws on a repeated name, which aborts the whole load
                                    // as zaltevanException. A NULL name or value arrives as null
                                    // through the as-cast; a null name makes Add throw.
                                    this.Properties.Add( row["name"] as string , row["value"] as string );
                                }
                            }
                        }
                        finally
                        {
                            if ( dbAdapter != null )
                                dbAdapter.Dispose();
                            if ( dbTable != null )
                                dbTable.Dispose();
                        }
                    }

                    #endregion Propiedades
                }
            }
            catch ( Exception ex )
            {
                throw new zaltevanException( "Error - EvolutionDbDoc - Document - LoadContent()" , ex );
            }
        }

        /// <summary>
        /// Refreshes only Content for the current IdDocument. The other fields and ContentLen keep
        /// their values, and an id with no content row leaves Content as an empty array. Errors are
        /// wrapped in zaltevanException.
        /// </summary>
        public void LoadContent()
        {
            // Declared outside the try so the finally can dispose them even when Open or Fill
            // throws.
            OdbcDataAdapter dbAdapter = null;
            DataTable dbTable = null;

            try
            {
                using ( OdbcConnection conn = new OdbcConnection( EvolutionDbDocConnectionString ) )
                {
                    conn.Open();

                    #region Documento

                    using ( OdbcCommand cmd = new OdbcCommand() )
                    {
                        cmd.Connection = conn;
                        cmd.CommandType = System.Data.CommandType.Text;
                        cmd.CommandText = " SELECT   content " +
                            " FROM   document_content " +
                            " WHERE   document_id = " + this.IdDocument.ToString();
                        dbAdapter = new OdbcDataAdapter( cmd );
                        dbTable = new DataTable();
                        dbAdapter.Fill( dbTable );

                        this.Content = null;
                        this.Content = new Byte[0];
                        if ( dbTable != null
                            && dbTable.Rows != null
                            && dbTable.Rows.Count > 0
                            && dbTable.Rows[0]["content"] != DBNull.Value )
                        {
                            this.Content = (Byte[]) dbTable.Rows[0]["content"];
                        }
                    }

                    #endregion Documento
                }
            }
            catch ( Exception ex )
            {
                throw new zaltevanException( "Error - EvolutionDbDoc - Document - Load()" , ex );
            }
            finally
            {
                if ( dbAdapter != null )
                    dbAdapter.Dispose();
                if ( dbTable != null )
                    dbTable.Dispose();
            }
        }

        /// <summary>
        /// Copies another document's values through the full Load overload. ContentLen and the
        /// connection string are not copied, and a null argument throws before any field changes.
        /// </summary>
        public void Load( Document document )
        {
            Load( document.IdDocument , document.CreatedOn , document.ModifiedOn , document.MimeType , document.Subject , document.Content , document.Properties );
        }

        /// <summary>
        /// Sets the fields without database access. The Content array is taken by reference, so
        /// later changes to it show in both objects, while properties are copied into a new
        /// dictionary. Null content or properties become empty ones, and ContentLen is left
        /// unchanged.
        /// </summary>
        public void Load( Int64 idDocument , DateTime createdOn , DateTime? modifiedOn , String mimeType , String subject , Byte[] content , Dictionary<string , string> properties )
        {
            this.IdDocument = idDocument;
            this.CreatedOn = createdOn;
            this.ModifiedOn = modifiedOn;
            this.MimeType = mimeType;
            this.Subject = subject;
            this.Content = null;
            this.Content = new Byte[0];
            if ( content != null )
            {
                this.Content = content;
            }

            this.Properties = null;
            if ( properties == null )
            {
                this.Properties = new Dictionary<string , string>();
            }
            else
            {
                this.Properties = new Dictionary<string , string>( properties );
            }
        }

        /// <summary>
        /// Placeholder state: id -1, created 1900-01-01, no modified date, both texts Desconocido,
        /// empty content and no properties.
        /// </summary>
        public void LoadDefaultDocument()
        {
            this.Load( (long) -1 , new DateTime( 1900 , 1 , 1 ) , (DateTime?) null , "Desconocido" , "Desconocido" , new Byte[0] , new Dictionary<string , string>() );
        }
        #endregion LoadDocumento

        #region Save
        /// <summary>
        /// Inserts a new document under an id from get_free_id and stores that id in IdDocument,
        /// including -1 on failure. Document, content and property rows go in one transaction, so a
        /// failure rolls them all back and returns -1 instead of throwing. Only errors outside the
        /// transaction, such as failing to open the connection, surface as zaltevanException.
        /// </summary>
        public Int64 Save()
        {
            try
            {
                Int64 freeId = -1;

                using ( OdbcConnection conn = new OdbcConnection( EvolutionDbDocConnectionString ) )
                {
                    conn.Open();
                    using ( OdbcCommand cmd = new OdbcCommand() )
                    {
                        cmd.Connection = conn;
                        cmd.CommandType = CommandType.Text;

                        #region INSERT DOC CON ID

                        // Get_free_id runs before BeginTransaction and outside it. When it returns
                        // -1, no insert is attempted and -1 flows to IdDocument and the return
                        // value.
                        freeId = Get_free_id( conn );
                        if ( freeId != -1 )
                        {
                            OdbcTransaction transaction = conn.BeginTransaction( IsolationLevel.ReadCommitted );

                            try
                            {
                                cmd.Transaction = transaction;

                                // The id is formatted into the SQL, while text goes through ?
                                // markers. createdon and modifiedon both take the server's
                                // GETDATE(), so the CreatedOn and ModifiedOn properties are not
                                // written.
                                cmd.CommandText = String.Format( "INSERT INTO document( document_id, createdon, modifiedon, mimetype, subject ) " +
                                                                 "VALUES ( {0}, GETDATE(), GETDATE(), ?, ? )" ,
                                                                 freeId );
                                // ODBC binds ? markers by position, so these must be added as
                                // mimetype then subject. The text values pass through Left with 50
                                // and 255.
                                cmd.Parameters.Add( new OdbcParameter( "mimetype" , OdbcType.VarChar ) { Direction = ParameterDirection.Input , Value = MimeType.Left( 50 ) } );
                                cmd.Parameters.Add( new OdbcParameter( "subject" , OdbcType.VarChar ) { Direction = ParameterDirection.Input , Value = Subject.Left( 255 ) } );
                                cmd.ExecuteNonQuery();

                                // Null Content skips the document_content row; an empty array
                                // still inserts one with content_len 0.
                                if ( this.Content != null )
                                {
                                    // The same command object is reused, so the previous
                                    // statement's parameters must be cleared or they would shift
                                    // the positional binding.
                                    cmd.Parameters.Clear();
                                    cmd.CommandText = String.Format( "INSERT INTO document_content ( document_id, content_len, content ) " +
                                                                     "VALUES ( {0} ,{1}, ? )" ,
                                                                     freeId ,
                                                                     this.Content.Length );
                                    OdbcParameter p = new OdbcParameter( "content" , OdbcType.VarBinary ) { Direction = ParameterDirection.Input , Value = this.Content };
                                    cmd.Parameters.Add( p );
                                    cmd.ExecuteNonQuery();

                                }

                                if ( this.Properties != null )
                                {
                                    // Each property is a separate insert in the same transaction,
                                    // so one failing insert also rolls back the document and
                                    // content rows.
                                    foreach ( KeyValuePair<string , string> kvp in this.Properties )
                                    {
                                        cmd.Parameters.Clear();
                                        cmd.CommandText = String.Format( "INSERT INTO document_property ( document_id , name , value) " +
                                                                         "VALUES ( {0}, ?, ? )" ,
                                                                         freeId );
                                        cmd.Parameters.Add( new OdbcParameter( "name" , OdbcType.VarChar ) { Direction = ParameterDirection.Input , Value = kvp.Key.Left( 100 ) } );
                                        cmd.Parameters.Add( new OdbcParameter( "value" , OdbcType.VarChar ) { Direction = ParameterDirection.Input , Value = kvp.Value.Left( 255 ) } );
                                        cmd.ExecuteNonQuery();
                                    }
                                }

                                transaction.Commit();
                            }
                            catch ( Exception ex )
                            {
                                // The exception is traced and not rethrown, so callers learn of
                                // the failure only from the -1 result.
                                zaltevanTracer.Error( String.Format( "Document - Save() - Exception:" ) , ex.Message );
                                transaction.Rollback();
                                freeId = -1;
                            }
                        }

                        #endregion INSERT DOC CON ID
                    }
                }

                // Runs after both commit and rollback, so a failed save also replaces any earlier
                // id with -1.
                this.IdDocument = freeId;

                return freeId;
            }
            catch ( Exception ex )
            {
                throw new zaltevanException( "Error - EvolutionDbDoc - Document - Save()" , ex );
            }
        }

        /// <summary>
        /// Writes the current fields onto the row at IdDocument and returns true only after commit.
        /// It returns false when IdDocument is -1, when no document row matches, or when a
        /// statement fails and the transaction rolls back. Connection errors surface as
        /// zaltevanException.
        /// </summary>
        public Boolean Update()
        {
            try
            {
                using ( OdbcConnection conn = new OdbcConnection( EvolutionDbDocConnectionString ) )
                {
                    conn.Open();
                    using ( OdbcCommand cmd = new OdbcCommand() )
                    {
                        cmd.Connection = conn;
                        cmd.CommandType = CommandType.Text;

                        if ( this.IdDocument != -1 )
                        {
                            OdbcTransaction transaction = conn.BeginTransaction( IsolationLevel.ReadCommitted );

                            try
                            {
                                cmd.Transaction = transaction;

                                // A null or empty MimeType or Subject drops that column from the
                                // SET list, so the stored value is kept, while modifiedon is
                                // refreshed in every case. Example: empty Subject and MimeType set
                                // gives SET modifiedon=GETDATE() , mimetype=?.
                                cmd.CommandText = String.Format( "UPDATE document SET modifiedon=GETDATE() {0} {1} " +
                                                                 "WHERE document_id={2}" ,
                                                                 String.IsNullOrEmpty( this.MimeType ) ? "" : ", mimetype=?" ,
                                                                 String.IsNullOrEmpty( this.Subject ) ? "" : ", subject=?" ,
                                                                 this.IdDocument );
                                // Parameters are added under the same tests as the SET fragments,
                                // so their count and order match the ? markers.
                                if ( !String.IsNullOrEmpty( this.MimeType ) )
                                {
                                    cmd.Parameters.Add( new OdbcParameter( "mimetype" , OdbcType.VarChar ) { Direction = ParameterDirection.Input , Value = MimeType.Left( 50 ) } );
                                }
                                if ( !String.IsNullOrEmpty( this.Subject ) )
                                {
                                    cmd.Parameters.Add( new OdbcParameter( "subject" , OdbcType.VarChar ) { Direction = ParameterDirection.Input , Value = Subject.Left( 255 ) } );
                                }
                                Int32 count = cmd.ExecuteNonQuery();

                                // Zero rows means no document with this id. Returning here leaves
                                // the transaction uncommitted, and no content or property
                                // statement runs.
                                if ( count == 0 )
                                {
                                    return false;
                                }

                                // Only an existing document_content row is changed. The affected
                                // count is not checked, so a document saved without content gets
                                // no content row here.
                                if ( this.Content != null )
                                {
                                    cmd.Parameters.Clear();
                                    cmd.CommandText = String.Format( "UPDATE document_content SET content_len={0}, content=? " +
                                                                     "WHERE document_id={1}" ,
                                                                     this.Content.Length ,
                                                                     this.IdDocument );
                                    OdbcParameter p = new OdbcParameter( "content" , OdbcType.VarBinary ) { Direction = ParameterDirection.Input , Value = this.Content };
                                    cmd.Parameters.Add( p );
                                    cmd.ExecuteNonQuery();
                                }

                                if ( this.Properties != null )
                                {
                                    // Each property is upserted: an UPDATE first, then an INSERT
                                    // when the UPDATE changed no row. Names no longer in the
                                    // dictionary keep their stored rows.
                                    foreach ( KeyValuePair<string , string> kvp in this.Properties )
                                    {
                                        cmd.Parameters.Clear();
                                        cmd.CommandText = String.Format( "UPDATE document_property SET value=? " +
                                                                         "WHERE document_id={0} and name=?" ,
                                                                         this.IdDocument );
                                        // value is added before name because its ? comes first in
                                        // the SQL, and ODBC matches by position, not by name.
                                        cmd.Parameters.Add( new OdbcParameter( "value" , OdbcType.VarChar ) { Direction = ParameterDirection.Input , Value = kvp.Value.Left( 255 ) } );
                                        cmd.Parameters.Add( new OdbcParameter( "name" , OdbcType.VarChar ) { Direction = ParameterDirection.Input , Value = kvp.Key.Left( 100 ) } );
                                        count = cmd.ExecuteNonQuery();
                                        if ( count == 0 )
                                        {
                                            cmd.Parameters.Clear();
                                            cmd.CommandText = String.Format( "INSERT INTO document_property ( document_id, name, value) " +
                                                                             "VALUES ( {0}, ?, ? )" ,
                                                                             this.IdDocument );
                                            cmd.Parameters.Add( new OdbcParameter( "name" , OdbcType.VarChar ) { Direction = ParameterDirection.Input , Value = kvp.Key.Left( 100 ) } );
                                            cmd.Parameters.Add( new OdbcParameter( "value" , OdbcType.VarChar ) { Direction = ParameterDirection.Input , Value = kvp.Value.Left( 255 ) } );
                                            cmd.ExecuteNonQuery();
                                        }
                                    }
                                }

                                transaction.Commit();

                                return true;
                            }
                            catch ( Exception ex )
                            {
                                zaltevanTracer.Error( String.Format( "Document - Update() - Exception:" ) , ex.Message );
                                transaction.Rollback();
                                return false;
                            }
                        }
                    }
                }

                return false;
            }
            catch ( Exception ex )
            {
                throw new zaltevanException( "Error - EvolutionDbDoc - Document - Update()" , ex );
            }
        }
        #endregion Save

        #region Delete
        /// <summary>
        /// Removes the property, content and document rows in one transaction. A rollback returns
        /// false, and id -1 returns true without touching the database. IdDocument and the other
        /// fields keep their values after a delete.
        /// </summary>
        public Boolean Delete()
        {
            try
            {
                if ( this.IdDocument != -1 )
                {
                    using ( OdbcConnection conn = new OdbcConnection( EvolutionDbDocConnectionString ) )
                    {
                        conn.Open();
                        using ( OdbcCommand cmd = new OdbcCommand() )
                        {
                            cmd.Connection = conn;
                            cmd.CommandType = CommandType.Text;

                            OdbcTransaction transaction = conn.BeginTransaction( IsolationLevel.ReadCommitted );

                            try
                            {
                                cmd.Transaction = transaction;

                                // Rows keyed by document_id in the other two tables are deleted
                                // before the document row itself.
                                cmd.CommandText = String.Format( "DELETE FROM document_property WHERE document_id = {0}" , this.IdDocument );
                                cmd.ExecuteNonQuery();

                                cmd.CommandText = String.Format( "DELETE FROM document_content WHERE document_id = {0}" , this.IdDocument );
                                cmd.ExecuteNonQuery();

                                cmd.CommandText = String.Format( "DELETE FROM document WHERE document_id = {0}" , this.IdDocument );
                                cmd.ExecuteNonQuery();

                                transaction.Commit();
                            }
                            catch ( Exception )
                            {
                                // The exception is discarded; only the false result reports it.
                                transaction.Rollback();
                                return false;
                            }
                        }
                    }
                }

                return true;
            }
            catch ( Exception ex )
            {
                throw new zaltevanException( "Error - EvolutionDbDoc - Document - Delete()" , ex );
            }
        }
        #endregion

        #region Id
        /// <summary>
        /// Asks the get_free_id stored procedure for a new id over the caller's open connection.
        /// Any exception, including a NULL or non-decimal return value failing the cast, yields -1,
        /// and the command is disposed in every case.
        /// </summary>
        private Int64 Get_free_id( OdbcConnection conn )
        {
            Int64 id = -1;
            OdbcCommand cmdStoreProcedure = null;

            try
            {
                // ODBC call escape syntax: the first ? receives the procedure's return value and
                // the second is the input argument, matching the order the parameters are added.
                cmdStoreProcedure = new OdbcCommand( "{? = call get_free_id ( ? ) }" , conn );
                {
                    cmdStoreProcedure.CommandType = CommandType.StoredProcedure;

                    OdbcParameter p1 = new OdbcParameter( "RetVal" , OdbcType.Decimal );
                    p1.Direction = ParameterDirection.ReturnValue;
                    cmdStoreProcedure.Parameters.Add( p1 );

                    OdbcParameter p2 = new OdbcParameter( "@id" , OdbcType.Decimal );
                    p2.Direction = ParameterDirection.Input;
                    p2.Value = 1;
                    cmdStoreProcedure.Parameters.Add( p2 );

                    int rowsAffected = cmdStoreProcedure.ExecuteNonQuery();
                    // The return value arrives boxed as Decimal, so it is unboxed to Decimal
                    // before narrowing to Int64.
                    id = (Int64) (Decimal) p1.Value;
                }
            }
            catch ( Exception )
            {
                return -1;
            }
            finally
            {
                if ( cmdStoreProcedure != null )
                {
                    cmdStoreProcedure.Dispose();
                }
            }
            return id;
        }
        #endregion Id
    }
}
