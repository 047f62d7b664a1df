/*
 * Holds string name/value pairs in a plain dictionary so they can travel through serialization.
 * Entries are loaded from a NameValueCollection or StringDictionary by a constructor and written
 * back out by the matching CopyTo overload.
 */
namespace WelnoVia.ZALTEVAN.ExtendedClases
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Collections.Specialized;

	[Serializable]
	public class SerializableCollection
	{
		#region Properties

		IDictionary<string, string> Collection = new Dictionary<string, string>();

		#endregion
		#region Constructors

		public SerializableCollection()
		{
		}

		public SerializableCollection(NameValueCollection coll)
		{
			// The NameValueCollection indexer joins multiple values for one key with commas, so a
			// multi-valued entry is stored as one string.
			foreach (string key in coll.Keys)
				Collection.Add(key, coll[key]);
		}

		public SerializableCollection(System.Collections.Specialized.StringDictionary coll)
		{
			// StringDictionary keeps its keys in lowercase, so keys stored from it are lowercase.
			foreach (string key in coll.Keys)
				Collection.Add(key, coll[key]);
		}

		#endregion

		#region Public methods

		public void CopyTo(NameValueCollection scol)
		{
			// NameValueCollection.Add appends, so an existing key gains another value instead of
			// being replaced.
			foreach (string key in Collection.Keys)
				scol.Add(key, Collection[key]);
		}

		public void CopyTo(StringDictionary scol)
		{
			foreach (string key in Collection.Keys)
            {
				// A key that fails to copy is traced and skipped, and the loop goes on with the
				// remaining keys.
				try
				{
					if (scol.ContainsKey(key))
						scol[key] = Collection[key];
					else
						scol.Add(key, Collection[key]);
				}
				catch (Exception ex)
                {
					zaltevanTracer.Trace("SerializableCollection.CopyTo: No se pudo copiar [" + key + "] con valor [" + Collection[key] + "]Ex:" + ex);
                }

			}
		}

		#endregion
	}
}
