using System;
using System.Collections.Generic;

namespace WelnoVia.Net
{
 /// <summary>
 /// Builds a query string from unique keys. A later addOrUpdate for the same key replaces the
 /// earlier value.
 /// </summary>
 public class QueryStringBuilder
 {
  private Dictionary<string, string> queryStringDict;

  /// <summary>
  /// Devuelve el QueryString como una cadena escapada con los caracteres unicode codificados.
  /// </summary>
  public string EscapedQueryString
  {
   get
   {
    string szRetorno = "";
    foreach (KeyValuePair<string, string> keyvalue in queryStringDict)
    {
     // Form-style encoding: EscapeDataString percent-encodes Unicode as UTF-8, and spaces become
     // "+". For example "a b" becomes "a+b" and "ñ" becomes "%C3%B1".
     szRetorno += Uri.EscapeDataString(keyvalue.Key).Replace("%20","+") + "=" + Uri.EscapeDataString(keyvalue.Value).Replace("%20","+") + "&";
    }
    // Removes the trailing '&'. With no parameters the result is an empty string.
    if (szRetorno.Length>0 && szRetorno[szRetorno.Length-1]=='&')
     szRetorno = szRetorno.Remove(szRetorno.Length-1);
    return szRetorno;
   }
  }

  /// <summary>
  /// Devuelve el QueryString como una cadena sin escapar los caracteres unicode.
  /// </summary>
  public string UnEscapedQueryString
  {
   get
   {
    string szRetorno = "";
    foreach (KeyValuePair<string, string> keyvalue in queryStringDict)
    {
     // Raw output: keys or values containing & or = will change how the query string is parsed.
     szRetorno += keyvalue.Key + "=" + keyvalue.Value + "&";
    }
    if (szRetorno.Length>0 && szRetorno[szRetorno.Length-1]=='&')
     szRetorno = szRetorno.Remove(szRetorno.Length-1);
    return szRetorno;
   }
  }

  public QueryStringBuilder()
  {
   queryStringDict = new Dictionary<string, string>();
  }

  /// <summary>
  /// Añade o actualiza los parámetros al QueryString.
  /// </summary>
  /// <param name="key">Parámetro a añadir o a actualizar.</param>
  /// <param name="value">Valor del parámetro.</param>
  /// <returns>Devuelve this para permitir el encadenamiento.</returns>
  public QueryStringBuilder addOrUpdate(string key, string value)
  {
   string v;
   // TryGetValue and Add throw ArgumentNullException for a null key.
   if (queryStringDict.TryGetValue(key, out v))
     queryStringDict[key] = value;
   else
     queryStringDict.Add(key, value);
   return this;
  }

 }
}
