using System;

namespace WelnoVia
{
    /// <summary>
    /// Read-only view of one registry subkey. Values are read through this object, and the subkey
    /// is closed in LiberarRecursos.
    /// </summary>
    public class zaltevanRegistry : zaltevanBase
    {
        private Microsoft.Win32.RegistryKey _rkRegKey;

        protected Microsoft.Win32.RegistryKey m_rkRegKey
        {
            get { return _rkRegKey; }
            set { _rkRegKey = value; }
        }

        /// <summary>
        /// Devuelve el valor de una entrada
        /// </summary>
        public string this[string key]
        {
            get
            {
                // A missing value reads as an empty string, never null.
                return (getStringValue(key, ""));
            }
            set { throw new WelnoVia.zaltevanException("La colección de zaltevanRegistry es de solo lectura"); }
        }
        
        /// <summary>
        /// Genera una referencia al registro a partir de una Subclave en el equipo local.
        /// </summary>
        public zaltevanRegistry(string subkey) : this(Microsoft.Win32.Registry.LocalMachine, subkey) { }
        
        /// <summary>
        /// Genera una referencia al registro a partir de una Clave raíz y una Subclave.
        /// </summary>
        public zaltevanRegistry(Microsoft.Win32.RegistryKey RegKey, string subkey)
        {
            try
            {
                m_rkRegKey = RegKey;
                Debug("Accediendo a [" + subkey + "]");
                // OpenSubKey with one argument opens read-only, and it returns null rather than
                // throwing when the key is missing or not accessible.
                m_rkRegKey = m_rkRegKey.OpenSubKey(subkey);
                if (m_rkRegKey == null)
                {
                    throw new Exception("No se ha podido abrir la subclave, o no existe o no tenemos permisos");
                }
            }
            catch (Exception ex)
            {
                throw new zaltevanException("zaltevanRegistry(" + RegKey + "," + subkey + ")", ex);
            }
        }

        protected override void LiberarRecursos()
        {
            if (m_rkRegKey != null)
            {
                m_rkRegKey.Close();
            }
        }

        /// <summary>
        ///  Devuelve si el nombre es el de una clave
        /// </summary>
        public bool existsKey(string key)
        {
            try
            {
                string[] valores = m_rkRegKey.GetValueNames();

                foreach (string valor in valores)
                {
                    // Registry value names are compared without case.
                    if (string.Equals(valor, key, StringComparison.OrdinalIgnoreCase))
                    {
                        return (true);
                    }
                }
            }
            catch (Exception ex)
            {
                throw new zaltevanException("existKey(" + key + ")", ex);
            }
            return (false);
        }

        /// <summary>
        ///  Devuelve el valor del parámetro requerido como Object
        /// </summary>
        public Object getValue(string key, Object predeterminado)
        {
            try
            {
                Object valor = m_rkRegKey.GetValue(key, predeterminado);
                // If the value is missing and predeterminado is null, this ToString throws and the
                // error is wrapped below.
                Debug("[" + key + "] = " + valor.ToString());
                return (valor);
            }
            catch (Exception ex)
            {
                throw new zaltevanException("getValue(" + key + "," + (predeterminado!= null?predeterminado.ToString():null) + ")", ex);
            }
        }


        /// <summary>
        ///  Devuelve el valor del parámetro requerido como int
        ///  Como es un zaltevanBase no genera error;
        /// </summary>
        public int getIntValue(string key, int predeterminado)
        {
            try
            {
                string valor = getValue(key, predeterminado).ToString();
                double resultado;
                // The parse uses the invariant culture, and the parsed number is what is converted,
                // so a value like "1.5" gives 2.
                bool b = double.TryParse(Convert.ToString(valor), System.Globalization.NumberStyles.Any, System.Globalization.NumberFormatInfo.InvariantInfo, out resultado);
                if (b)
                {
                    return Convert.ToInt32(resultado);
                }
                return (predeterminado);
            }
            catch (Exception ex)
            {
                throw new zaltevanException("getIntValue(" + key + "," + predeterminado.ToString() + ")", ex);
            }
        }
        
        /// <summary>
        ///  Devuelve el valor del parámetro requerido como string
        /// </summary>
        public string getStringValue(string key, string predeterminado)
        {
            try
            {
                return (Convert.ToString(getValue(key, predeterminado)));
            }
            catch (Exception ex)
            {
                throw new zaltevanException("getStringValue(" + key + "," + predeterminado + ")", ex);
            }
        }
        /// <summary>
        /// Devuelve una colección con los nombres de todos las claves key dentro
        /// </summary>
        /// <returns>Devuelve los nombres de todos las claves key dentro.</returns>
        public string[] GetValueNames()
        {
            try
            {
                return m_rkRegKey.GetValueNames();
            }
            catch (Exception ex)
            {
                throw new zaltevanException("GetValueNames()", ex);
            }
        }
    }
}
