using System.Collections.Generic;
using System.Linq;

namespace WelnoVia
{
    public static class DictionaryExtensionMethods
    {
        /// <summary>
        /// Genera un diccionario a partir de la mezcla de varios diccionarios.
        /// En caso de clave duplicada gana el valor del último diccionario añadido.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <typeparam name="K"></typeparam>
        /// <typeparam name="V"></typeparam>
        /// <param name="me"></param>
        /// <param name="others"></param>
        /// <returns></returns>
        public static T MergeLeft<T, K, V>(this T me, params IDictionary<K, V>[] others)
            where T : IDictionary<K, V>, new()
        {
            T newMap = new T();
            var dics = new List<IDictionary<K, V>> { me }.Concat(others);
            foreach (IDictionary<K, V> dic in dics)
            {
                foreach (KeyValuePair<K, V> item in dic)
                {
                    newMap[item.Key] = item.Value;
                }
            }
            return newMap;
        }

        /// <summary>
        /// Añade o reemplaza un registro en un diccionario
        /// </summary>
        /// <param name="dictionary"></param>
        /// <param name="key"></param>
        /// <param name="value"></param>
        public static void AddOrUpdate(this Dictionary<string, object> dictionary, string key, object value)
        {
            // Equivalent to the indexer setter; throws on a null key.
            if (dictionary.ContainsKey(key)) dictionary[key] = value;
            else dictionary.Add(key, value);
        }

    }
}
