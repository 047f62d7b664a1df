/*
 * Splits fixed-width text lines into named fields using column ranges registered with addColumn.
 * Each range counts from zero and is inclusive at both ends. fillDataSet reads a whole file as
 * Windows-1252 and adds one DataTable of string rows to m_DataSet, while parseLine turns a single
 * line into a name-to-value dictionary. Both reject lines of the wrong length, trim each field,
 * and pass fields typed fecha or hora through TrataFecha and TrataHora, which derived classes may
 * override. The column list must be filled before either method is called.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.IO;

namespace WelnoVia
{
    public class zaltevanFileParser : zaltevanBase
    {
        private DataSet _DataSet;
        private ArrayList _ColumnsInfo;
        /// <summary>
        /// Expected width used only by parseLine; it stays 0 until a derived class sets it, as
        /// zaltevanFileParserByXMLConfig does.
        /// </summary>
        protected int _NCaracteresLinia=0;

        public System.Data.DataSet m_DataSet
        {
            get { return _DataSet; }
            set { _DataSet = value; }
        }
        public ArrayList m_ColumnsInfo
        {
            get { return _ColumnsInfo; }
            set { _ColumnsInfo = value; }
        }

        public zaltevanFileParser()
        {
            m_DataSet = new DataSet();
            m_ColumnsInfo = new ArrayList();
        }

        /// <summary>
        /// Columns are kept in call order, which is also the order of the DataTable columns and of
        /// each parsed row.
        /// </summary>
        public void addColumn(string ColumnName, int iniIndex, int finIndex, string type)
        {
            m_ColumnsInfo.Add(new Column(ColumnName, iniIndex, finIndex, type));
        }

        /// <summary>
        /// Example: a column Name spanning 0..9 gives Name padded to 25 characters followed by
        /// (0..9).
        /// </summary>
        public string getColumnInfo(int index)
        {
            Column column = (Column)m_ColumnsInfo[index];
            return (column.m_ColumnName.PadRight(25, ' ') + " (" + column.m_PositionIni.ToString() + ".." + column.m_PositionEnd.ToString() + ")");
        }

        public void fillDataSet(string FileToParse)
        {
            FileStream fs = null;
            StreamReader sr = null;
            DataTable dt = null;
            try
            {
                try
                {
                    fs = File.OpenRead(FileToParse);
                    sr = new StreamReader(fs, System.Text.Encoding.GetEncoding("Windows-1252"));
                }
                catch (Exception ex)
                {
                    // The finally block only disposes sr, so the stream is disposed here when the
                    // reader could not be built.
                    if (fs != null) { fs.Dispose(); }
                    throw new zaltevanException("Abriendo fichero para parsear " + FileToParse, ex);
                }

                dt = new DataTable("Tabla con el fichero " + FileToParse + "parseado");

                // Crear columnas en la tabla
                foreach (Column column in m_ColumnsInfo)
                {
                    dt.Columns.Add(column.m_ColumnName);
                }

                string line = sr.ReadLine();
                string[] data;

                // Calcular la longitud que deberia de tener la linia leida
                int nLongitudObjetiva = ((Column)m_ColumnsInfo[m_ColumnsInfo.Count - 1]).m_PositionEnd + 1;

                int nloop = 0;

                while (line != null)
                {
                    // A wrong length ends the whole read, and no table is added, because dt is
                    // attached to m_DataSet only after the loop; the reported line number counts
                    // from 1.
                    if (line.Length != nLongitudObjetiva)
                    {
                        throw new zaltevanException("El fichero " + FileToParse + " no respeta el formato de fichero esperado.\n Error en la linea " + (nloop+1).ToString());
                    }

                    data = new string[m_ColumnsInfo.Count];

                    int INI, FIN;
                    for (int i = 0; i < m_ColumnsInfo.Count; i++)
                    {
                        INI = ((Column)m_ColumnsInfo[i]).m_PositionIni;
                        FIN = ((Column)m_ColumnsInfo[i]).m_PositionEnd;
                        // Length FIN + 1 - INI makes the range inclusive: 4..11 takes 8
                        // characters.
                        data[i] = line.Substring(INI, FIN + 1 - INI).Trim();
                        switch (((Column)m_ColumnsInfo[i]).m_Type)
                        {
                            case "fecha":
                                data[i] = TrataFecha(data[i]);
                                break;
                            case "hora":
                                data[i] = TrataHora(data[i]);
                                break;
                            default:
                            break;

                        }
                    }
                    // A string array fills the columns by position, so data must follow the
                    // m_ColumnsInfo order.
                    dt.Rows.Add(data);
                    line = sr.ReadLine();
                    nloop++;
                }
                m_DataSet.Tables.Add(dt);
            }
            finally
            {
                //liberación de recursos in matter what
                if (dt != null) { dt.Dispose(); }
                // Disposing the reader also closes the FileStream it wraps.
                if (sr != null) { sr.Dispose(); }
            }
        }

        /// <summary>
        /// Two columns with the same name make Dictionary.Add throw here, just as
        /// DataTable.Columns.Add does in fillDataSet.
        /// </summary>
        public IDictionary<string,string> parseLine(string sData, int numLinea)
        {
            int INI, FIN;
            IDictionary<string, string> oDataRow = null;

            if (sData == null) {
                throw new zaltevanException("Línea vacía.");
            }

            if (sData.Length != _NCaracteresLinia)
            {
                throw new zaltevanException("Linea " + numLinea.ToString() + ": tiene " + sData.Length.ToString() + " caracteres, se esperaban " + _NCaracteresLinia.ToString() + " caracteres.");
            }
            oDataRow = new Dictionary<string,string>();
            foreach(Column col in m_ColumnsInfo)
            {
                INI = col.m_PositionIni;
                FIN = col.m_PositionEnd;
                oDataRow.Add(col.m_ColumnName, sData.Substring(INI, FIN + 1 - INI).Trim());

                switch (col.m_Type)
                {
                    case "fecha":
                        oDataRow[col.m_ColumnName] = TrataFecha(oDataRow[col.m_ColumnName]);
                        break;
                    case "hora":
                        oDataRow[col.m_ColumnName] = TrataHora(oDataRow[col.m_ColumnName]);
                        break;
                }
            }
            return (oDataRow);
        }

        /// <summary>
        /// Reorders an eight-character value: 12345678 gives 78/56/1234. Input shorter than eight
        /// characters is returned unchanged with a trace line, and characters after the eighth are
        /// dropped.
        /// </summary>
        protected virtual string TrataFecha(string Fecha) {

            string nuevaFecha ="";

            try{
                nuevaFecha = Fecha.Substring(6,2)+"/"+ Fecha.Substring(4,2)+"/"+Fecha.Substring(0,4);
            }
            catch (System.Exception ex)
            {
                Trace("Error en la conversion de formato de la fecha :" + Fecha + ". La fecha se deja sin tratar."+ex.Message);
                nuevaFecha = Fecha;
            }
            return (nuevaFecha);
        }

        /// <summary>
        /// 1234 gives 12:34 and 123456 also gives 12:34; input under four characters is returned
        /// unchanged with a trace line.
        /// </summary>
        protected virtual string TrataHora(string Hora)
        {

            string nuevaHora = "";

            try
            {
                nuevaHora = Hora.Substring(0, 2) + ":" + Hora.Substring(2, 2);
            }
            catch (System.Exception ex)
            {
                Trace("Error en la conversion de formato de la hora: " + Hora + ". La hora se deja sin tratar."+ex.Message);
                nuevaHora = Hora;
            }
            return (nuevaHora);
        }

    }

    /// <summary>
    /// Holds one field's name, start and end positions and type tag; only negative positions are
    /// rejected.
    /// </summary>
    class Column
    {
        private string _ColumnName;
        private int _PositionIni;
        private int _PositionEnd;
        private string _Type;
        public string m_ColumnName
        {
            get { return _ColumnName; }
            set
            {
                _ColumnName = value;
            }
        }
        public int m_PositionIni
        {
            get { return _PositionIni; }
            set
            {
                if (value < 0)
                {
                    
                    throw new zaltevanException("El valor " + value.ToString() + " no es correcto para la posición Inicial de la columna" + m_ColumnName);
                }
                _PositionIni = value;
            }
        }
        public int m_PositionEnd
        {
            get { return _PositionEnd; }
            set
            {
                if (value < 0)
                {
                    
                    throw new zaltevanException("El valor " + value.ToString() + " no es correcto para la posición Final de la columna" + m_ColumnName);
                }
                _PositionEnd = value;
            }
        }
        public string m_Type
        {
            get { return _Type; }
            set
            {
                _Type = value;
            }
        }

        public Column(string columName, int ini, int end, string type)
        {
            // The name is set first so that the position setters can include it in their error
            // messages.
            m_ColumnName = columName;
            m_PositionIni = ini;
            m_PositionEnd = end;
            m_Type = type;
        }

    }
}
