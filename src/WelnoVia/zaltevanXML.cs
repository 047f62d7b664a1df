/*
 * Loads a flat XML file into a dictionary that maps element names to the text that follows them,
 * and exposes it through a read-only string indexer. Loading happens once in the constructor, and
 * any failure is wrapped in zaltevanException, so the constructor never returns an object whose
 * load failed.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace WelnoVia
{
    public class zaltevanXML : zaltevanBase
    {
        private Dictionary<string, string> _dicItems;
        public Dictionary<string, string> m_dicItems
        {
            get { return _dicItems; }
            set { _dicItems = value; }
        }

        private string _XmlFile;
        private string m_XmlFile
        {
            get { return _XmlFile; }
            set { _XmlFile = value; }
        }

        /// <summary>
        /// Devuelve el valor de una entrada.
        /// </summary>
        public string this[string key]
        {
            get
            {
                // A missing key gives an empty string, never null; empty texts are never stored,
                // so an absent entry and an empty one look the same.
                if (m_dicItems.ContainsKey(key))
                    return m_dicItems[key];
                else
                    return "";
            }
            // Only this indexer refuses writes; the dictionary itself stays reachable through the
            // public m_dicItems.
            set { throw new WelnoVia.zaltevanException("La colección de zaltevanXML es de solo lectura"); }
        }

        /// <summary>
        /// Carga las entradas de configuración de un fichero XML.
        /// </summary>
        public zaltevanXML(string XmlFile)
        {
            try
            {
                m_XmlFile = XmlFile;
                m_dicItems = GetXmlConfig(m_XmlFile);
            }
            catch (Exception ex)
            {
                throw new WelnoVia.zaltevanException("zaltevanXML(" + XmlFile + ")", ex);
            }
        }

        protected override void LiberarRecursos()
        {
        }

        protected Dictionary<string,string> GetXmlConfig(string XmlFile)
        {
            Dictionary<string, string> dicConfig = new Dictionary<string, string>();
            string traceText = "";
            XmlTextReader reader = null;

            try
            {
                Debug("Iniciando lectura del fichero de configuración " + XmlFile);
                WelnoVia.zaltevanTracer.indentAll();

                reader = new XmlTextReader(XmlFile);
                // With no resolver, the reader does not fetch external DTDs or entities.
                reader.XmlResolver = null;
                string key = "";
                string value = "";
                // Pairs form as the reader walks: an element sets key, the next text node sets
                // value, and once both are non-empty the pair is stored and both are reset.
                // Example: <CFG><NOMBRE>x</NOMBRE></CFG> gives only NOMBRE = x, because NOMBRE
                // overwrites CFG before any text arrives; attributes are ignored.
                while (reader.Read())
                {
                    switch (reader.NodeType)
                    {
                        case XmlNodeType.Element:
                            key = reader.Name;
                            break;
                        case XmlNodeType.Text:
                            value = reader.Value;
                            break;
                    }
                    if (key != "" && value != "")
                    {
                        traceText = traceText + "<" + key + "> = " + value + "\n";
                        // A repeated element name makes Add throw, and then the whole load fails.
                        dicConfig.Add(key, value);
                        key = "";
                        value = "";
                    }
                }
                Debug(traceText);
            }
            catch (Exception ex)
            {
                dicConfig.Clear();
                throw new zaltevanException("GetXmlConfig(" + XmlFile + ")", ex);
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                }

                // Runs in finally so the indent made at the start is undone even when reading
                // fails.
                WelnoVia.zaltevanTracer.unindentAll();
            }

            Debug("Lectura del fichero de configuración completada.");
            
            return dicConfig;
        }

    }
}
