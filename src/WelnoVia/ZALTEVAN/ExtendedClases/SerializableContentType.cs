/*
 * Copies a ContentType's boundary, charset, media type, name and parameters into plain fields for
 * serialization. GetContentType builds a new ContentType from those fields.
 */
namespace WelnoVia.ZALTEVAN.ExtendedClases
{
	using System;
	using System.Collections.Generic;
	using System.Net.Mime;

	[Serializable]
	internal class SerializableContentType
	{
		public SerializableContentType(ContentType contentType)
		{
			Boundary = contentType.Boundary;
			CharSet = contentType.CharSet;
			MediaType = contentType.MediaType;
			Name = contentType.Name;
			// ContentType.Parameters is a StringDictionary, so this calls that constructor
			// overload.
			Parameters = new SerializableCollection(contentType.Parameters);
		}

		public ContentType GetContentType()
		{
			ContentType returnValue = new ContentType();
			returnValue.Boundary = this.Boundary;
			returnValue.CharSet = this.CharSet;
			returnValue.MediaType = this.MediaType;
			returnValue.Name = this.Name;
			Parameters.CopyTo(returnValue.Parameters);
			return returnValue;
		}

		string Boundary;
		string CharSet;
		string MediaType;
		string Name;

		SerializableCollection Parameters;
	}
}
