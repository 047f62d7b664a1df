/*
 * Builds a fixed-width parser from a flat XML configuration read by zaltevanXML, and can also
 * parse a data file at once. The configuration gives COLUM_NUMBER and, for each column n counted
 * from 1, the elements KEYn, INIn, FINn and TYPEn, which become addColumn calls in that order.
 */
using System;
using WelnoVia;

namespace WelnoVia
{
    public class zaltevanFileParserByXMLConfig : zaltevanFileParser
    {
        private string _sNombre;
        private string _sDescription;
        private zaltevanXML _zaltevanXMLConfig;
        public string m_sNombre
        {
            get { return _sNombre; }
            set { _sNombre = value; }
        }
        public string m_sDescription
        {
            get { return _sDescription; }
            set { _sDescription = value; }
        }
        public zaltevanXML m_zaltevanXMLConfig
        {
            get { return _zaltevanXMLConfig; }
            set { _zaltevanXMLConfig = value; }
        }
  
        public zaltevanFileParserByXMLConfig(string fileConfigPath)
            : this(fileConfigPath, null)
        {
        }

        public zaltevanFileParserByXMLConfig(string fileConfigPath, string fileToParse)
        {
            try
            {
                // Cargar el XML con la configuración
            
                m_zaltevanXMLConfig = new zaltevanXML(fileConfigPath);

                // Montar el fichero con las columnas que se van a obtener.
            
                m_sNombre = m_zaltevanXMLConfig["NOMBRE"];
                m_sDescription = m_zaltevanXMLConfig["DESCRIPTION"];

                string sKEYPropiedad;
                string sINIPropiedad = "INI";
                string sFINPropiedad = "FIN";
                string sTYPEPropiedad = "TYPE";

                string sNombreColumna = "";
                int nNumeroLinia = 0;
                int FIN = 0;
                int INI = 0;

                sKEYPropiedad = "KEY";
                // Example: COLUM_NUMBER 2 reads KEY1, INI1, FIN1 and TYPE1, then KEY2 to TYPE2. A
                // missing entry reads as an empty string, and Convert.ToInt32 of an empty string
                // throws, so a missing count or position fails the whole load.
                for (int i = 1, niCOLUM_NUMBER = System.Convert.ToInt32(m_zaltevanXMLConfig["COLUM_NUMBER"]); i <= niCOLUM_NUMBER; i++)
                {
                    sNombreColumna = m_zaltevanXMLConfig[sKEYPropiedad + i.ToString()];
                    INI = System.Convert.ToInt32(m_zaltevanXMLConfig[sINIPropiedad + i.ToString()]);
                    FIN = System.Convert.ToInt32(m_zaltevanXMLConfig[sFINPropiedad + i.ToString()]);
                    string sTYPE = m_zaltevanXMLConfig[sTYPEPropiedad + i.ToString()];
                    addColumn(sNombreColumna, INI, FIN, sTYPE);
                }
                // Sets parseLine's expected width from the last column; with no columns the index
                // is -1, and the catch reports the configuration as invalid.
                _NCaracteresLinia = ((Column)m_ColumnsInfo[m_ColumnsInfo.Count - 1]).m_PositionEnd + 1;
            }
            catch (System.Exception ex)
            {
                // Only the inner message text is kept; the inner exception is not attached.
                throw new zaltevanException("El ficheroXML " + fileConfigPath + " NO es correcto." + ex.Message);
            }
            
            if (fileToParse != null)
            {
                // Runs outside the try, so errors reading the data file arrive as fillDataSet's
                // own exceptions rather than as a configuration error.
                fillDataSet(fileToParse);
            }
        }
    }
}
