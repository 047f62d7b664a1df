using System;
using System.Data;

namespace DapperV2
{
    /// <summary>
    /// The dim reader.
    /// </summary>
    internal class WrappedReader : System.Data.IDataReader,IWrappedDataReader
    {
        /// <summary>
        /// Both fields are set to null by Dispose, and a null field is how the wrapper knows it has
        /// been disposed.
        /// </summary>
        private IDataReader reader;
        private IDbCommand cmd;

        /// <summary>
        /// Gets the reader.
        /// </summary>
        public IDataReader Reader
        {
            get
            {
                // The field is read once into a local so the null check and the return use the
                // same reference. Once disposed, this throws ObjectDisposedException rather than
                // NullReferenceException.
                var tmp = this.reader;
                if (tmp == null) throw new ObjectDisposedException(this.GetType().Name);
                return tmp;
            }
        }

        /// <summary>
        /// The command can only be reached through IWrappedDataReader, and it throws
        /// ObjectDisposedException once disposed.
        /// </summary>
        IDbCommand IWrappedDataReader.Command
        {
            get
            {
                var tmp = this.cmd;
                if (tmp == null) throw new ObjectDisposedException(this.GetType().Name);
                return tmp;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="WrappedReader"/> class.
        /// </summary>
        /// <param name="cmd">
        /// The cmd.
        /// </param>
        /// <param name="reader">
        /// The reader.
        /// </param>
        public WrappedReader(IDbCommand cmd, IDataReader reader)
        {
            // The wrapper takes ownership of both objects, and Dispose disposes the command as
            // well as the reader. Neither argument is checked, so a null reader makes every
            // forwarding member throw ObjectDisposedException.
            this.cmd = cmd;
            this.reader = reader;
        }

        /// <summary>
        ///     Closes the <see cref="T:System.Data.IDataReader" /> Object.
        /// </summary>
        void IDataReader.Close()
        {
            // Close only closes the inner reader. The fields stay set, so members still reach the
            // closed reader, and the command stays alive until Dispose. After Dispose, Close does
            // nothing.
            if (this.reader != null) this.reader.Close();
        }

        /// <summary>
        /// Gets the depth.
        /// </summary>
        int IDataReader.Depth
        {
            get
            {
                return this.Reader.Depth;
            }
        }

        /// <summary>
        /// The get schema table.
        /// </summary>
        /// <returns>
        /// The System.Data.DataTable.
        /// </returns>
        DataTable IDataReader.GetSchemaTable()
        {
            return this.Reader.GetSchemaTable();
        }

        /// <summary>
        /// Gets a value indicating whether is closed.
        /// </summary>
        bool IDataReader.IsClosed
        {
            // Unlike the other members, this does not throw after Dispose and reports true
            // instead.
            get { return this.reader == null || this.reader.IsClosed; }
        }

        /// <summary>
        ///     Advances the data reader to the next result, when reading the results of batch SQL statements.
        /// </summary>
        /// <returns>
        ///      returns true if there are more result sets; otherwise returns false.
        /// </returns>
        bool IDataReader.NextResult()
        {
            // Moving to the next result set is left to the inner reader, so batch results are seen
            // in the order the inner reader returns them.
            return this.Reader.NextResult();
        }

        /// <summary>
        ///      Advances the System.Data.IDataReader to the next record.
        /// </summary>
        /// <returns>
        ///     returns true if there are more rows; otherwise returns false.
        /// </returns>
        bool IDataReader.Read()
        {
            return this.Reader.Read();
        }

        /// <summary>
        /// The records affected.
        /// </summary>
        int IDataReader.RecordsAffected
        {
            get
            {
                return this.Reader.RecordsAffected;
            }
        }

        /// <summary>
        ///     Closes and disposes the reader and disposes the command.
        /// </summary>
        void IDisposable.Dispose()
        {
            // The reader is closed and disposed before the command is disposed. Nulling each field
            // afterwards makes a second Dispose do nothing and makes later member calls throw
            // ObjectDisposedException.
            if (this.reader != null) this.reader.Close();
            if (this.reader != null)
            {
                this.reader.Dispose();
            }
            this.reader = null;
            if (this.cmd != null)
            {
                this.cmd.Dispose();
            }
            this.cmd = null;
        }

        /// <summary>
        /// The field count.
        /// </summary>
        int System.Data.IDataRecord.FieldCount
        {
            // Every IDataRecord member goes through Reader, so each one throws
            // ObjectDisposedException after Dispose instead of touching a released reader.
            get { return this.Reader.FieldCount; }
        }

        /// <summary>
        /// The get boolean.
        /// </summary>
        /// <param name="i">
        /// The i.
        /// </param>
        /// <returns>
        /// The System.Boolean.
        /// </returns>
        bool System.Data.IDataRecord.GetBoolean(int i)
        {
            return this.Reader.GetBoolean(i);
        }

        /// <summary>
        /// The get byte.
        /// </summary>
        /// <param name="i">
        /// The i.
        /// </param>
        /// <returns>
        /// The System.Byte.
        /// </returns>
        byte System.Data.IDataRecord.GetByte(int i)
        {
            return this.Reader.GetByte(i);
        }

        /// <summary>
        /// The get bytes.
        /// </summary>
        /// <param name="i">
        /// The i.
        /// </param>
        /// <param name="fieldOffset">
        /// The field offset.
        /// </param>
        /// <param name="buffer">
        /// The buffer.
        /// </param>
        /// <param name="bufferoffset">
        /// The bufferoffset.
        /// </param>
        /// <param name="length">
        /// The length.
        /// </param>
        /// <returns>
        /// The System.Int64.
        /// </returns>
        long System.Data.IDataRecord.GetBytes(int i, long fieldOffset, byte[] buffer, int bufferoffset, int length)
        {
            // Offsets, buffer bounds and the returned count follow the inner reader's rules.
            // Nothing is checked or adjusted here.
            return this.Reader.GetBytes(i, fieldOffset, buffer, bufferoffset, length);
        }

        /// <summary>
        /// The get char.
        /// </summary>
        /// <param name="i">
        /// The i.
        /// </param>
        /// <returns>
        /// The System.Char.
        /// </returns>
        char System.Data.IDataRecord.GetChar(int i)
        {
            return this.Reader.GetChar(i);
        }

        /// <summary>
        /// The get chars.
        /// </summary>
        /// <param name="i">
        /// The i.
        /// </param>
        /// <param name="fieldoffset">
        /// The fieldoffset.
        /// </param>
        /// <param name="buffer">
        /// The buffer.
        /// </param>
        /// <param name="bufferoffset">
        /// The bufferoffset.
        /// </param>
        /// <param name="length">
        /// The length.
        /// </param>
        /// <returns>
        /// The System.Int64.
        /// </returns>
        long System.Data.IDataRecord.GetChars(int i, long fieldoffset, char[] buffer, int bufferoffset, int length)
        {
            return this.Reader.GetChars(i, fieldoffset, buffer, bufferoffset, length);
        }

        /// <summary>
        /// The get data.
        /// </summary>
        /// <param name="i">
        /// The i.
        /// </param>
        /// <returns>
        /// The System.Data.IDataReader.
        /// </returns>
        System.Data.IDataReader System.Data.IDataRecord.GetData(int i)
        {
            return this.Reader.GetData(i);
        }

        /// <summary>
        /// Gets the data type name.
        /// </summary>
        /// <param name="i">
        /// The i.
        /// </param>
        /// <returns>
        /// The System.String.
        /// </returns>
        string System.Data.IDataRecord.GetDataTypeName(int i)
        {
            return this.Reader.GetDataTypeName(i);
        }

        /// <summary>
        /// The get date time.
        /// </summary>
        /// <param name="i">
        /// The i.
        /// </param>
        /// <returns>
        /// The System.DateTime.
        /// </returns>
        DateTime System.Data.IDataRecord.GetDateTime(int i)
        {
            return this.Reader.GetDateTime(i);
        }

        /// <summary>
        /// The get decimal.
        /// </summary>
        /// <param name="i">
        /// The i.
        /// </param>
        /// <returns>
        /// The System.Decimal.
        /// </returns>
        decimal System.Data.IDataRecord.GetDecimal(int i)
        {
            return this.Reader.GetDecimal(i);
        }

        /// <summary>
        /// The get double.
        /// </summary>
        /// <param name="i">
        /// The i.
        /// </param>
        /// <returns>
        /// The System.Double.
        /// </returns>
        double System.Data.IDataRecord.GetDouble(int i)
        {
            return this.Reader.GetDouble(i);
        }

        /// <summary>
        /// The get field type.
        /// </summary>
        /// <param name="i">
        /// The i.
        /// </param>
        /// <returns>
        /// The System.Type.
        /// </returns>
        Type System.Data.IDataRecord.GetFieldType(int i)
        {
            return this.Reader.GetFieldType(i);
        }

        /// <summary>
        /// The get float.
        /// </summary>
        /// <param name="i">
        /// The i.
        /// </param>
        /// <returns>
        /// The System.Single.
        /// </returns>
        float System.Data.IDataRecord.GetFloat(int i)
        {
            return this.Reader.GetFloat(i);
        }

        /// <summary>
        /// The get GUID.
        /// </summary>
        /// <param name="i">
        /// The i.
        /// </param>
        /// <returns>
        /// The System.Guid.
        /// </returns>
        Guid System.Data.IDataRecord.GetGuid(int i)
        {
            return this.Reader.GetGuid(i);
        }

        /// <summary>
        /// The get int 16.
        /// </summary>
        /// <param name="i">
        /// The i.
        /// </param>
        /// <returns>
        /// The System.Int16.
        /// </returns>
        short System.Data.IDataRecord.GetInt16(int i)
        {
            return this.Reader.GetInt16(i);
        }

        /// <summary>
        /// The get int 32.
        /// </summary>
        /// <param name="i">
        /// The i.
        /// </param>
        /// <returns>
        /// The System.Int32.
        /// </returns>
        int System.Data.IDataRecord.GetInt32(int i)
        {
            return this.Reader.GetInt32(i);
        }

        /// <summary>
        /// The get int 64.
        /// </summary>
        /// <param name="i">
        /// The i.
        /// </param>
        /// <returns>
        /// The System.Int64.
        /// </returns>
        long System.Data.IDataRecord.GetInt64(int i)
        {
            return this.Reader.GetInt64(i);
        }

        /// <summary>
        /// The get name.
        /// </summary>
        /// <param name="i">
        /// The i.
        /// </param>
        /// <returns>
        /// The System.String.
        /// </returns>
        string System.Data.IDataRecord.GetName(int i)
        {
            return this.Reader.GetName(i);
        }

        /// <summary>
        /// The get ordinal.
        /// </summary>
        /// <param name="name">
        /// The name.
        /// </param>
        /// <returns>
        /// The System.Int32.
        /// </returns>
        int System.Data.IDataRecord.GetOrdinal(string name)
        {
            return this.Reader.GetOrdinal(name);
        }

        /// <summary>
        /// The get string.
        /// </summary>
        /// <param name="i">
        /// The i.
        /// </param>
        /// <returns>
        /// The System.String.
        /// </returns>
        string System.Data.IDataRecord.GetString(int i)
        {
            return this.Reader.GetString(i);
        }

        /// <summary>
        /// The get value.
        /// </summary>
        /// <param name="i">
        /// The i.
        /// </param>
        /// <returns>
        /// The System.Object.
        /// </returns>
        object System.Data.IDataRecord.GetValue(int i)
        {
            return this.Reader.GetValue(i);
        }

        /// <summary>
        /// The get values.
        /// </summary>
        /// <param name="values">
        /// The values.
        /// </param>
        /// <returns>
        /// The System.Int32.
        /// </returns>
        int System.Data.IDataRecord.GetValues(object[] values)
        {
            return this.Reader.GetValues(values);
        }

        /// <summary>
        /// The is d b null.
        /// </summary>
        /// <param name="i">
        /// The i.
        /// </param>
        /// <returns>
        /// The System.Boolean.
        /// </returns>
        bool System.Data.IDataRecord.IsDBNull(int i)
        {
            return this.Reader.IsDBNull(i);
        }

        /// <summary>
        /// The item.
        /// </summary>
        /// <param name="name">
        /// The name.
        /// </param>
        /// <returns>
        /// The System.Object.
        /// </returns>
        object System.Data.IDataRecord.this[string name]
        {
            get
            {
                // The indexers also go through Reader, so a name or ordinal that is not found
                // fails in the inner reader, not here.
                return Reader[name];
            }
        }

        /// <summary>
        /// The item.
        /// </summary>
        /// <param name="i">
        /// The i.
        /// </param>
        /// <returns>
        /// The System.Object.
        /// </returns>
        object System.Data.IDataRecord.this[int i]
        {
            get
            {
                return Reader[i];
            }
        }
    }
}
