using System;
using System.Text;
using System.Web;
using System.Text.RegularExpressions;
using System.Security.Cryptography;
using System.Security;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;

namespace WelnoVia
{
	/// <summary>
	/// Text helpers for encoding, hashing, file names, plain-text-to-HTML conversion, parsing and
	/// joining.
	/// </summary>
	public static class StringExtensionMethods
	{
		private static string _paraBreak = Environment.NewLine + Environment.NewLine;
		private static string _link = "<a href=\"{0}\">{1}</a>";
		private static string _linkNoFollow = "<a href=\"{0}\" rel=\"nofollow\">{1}</a>";
		private static readonly string[] _linkSchemes = { "http:", "https:", "ftp:", "ftps:", "mailto:", "news:" };

		/// <summary>
		/// HtmlEncode
		/// </summary>
        /// <param name="st"></param>
		/// <returns></returns>
		public static string HtmlEncode(this string st)
		{
			return HttpUtility.HtmlEncode(st);
		}

		/// <summary>
		/// XmlEncode
		/// </summary>
        /// <param name="st"></param>
		/// <returns></returns>
		public static string XmlEncode(this string st)
		{
			return SecurityElement.Escape(st);
		}

		/// <summary>
		/// GetMD5
		/// </summary>
        /// <param name="st"></param>
		/// <returns></returns>
		public static string GetMD5(this string st)
		{
			// The result is "0x" followed by 32 uppercase hex digits, so it is 34 characters long.
			return st.GetMD5WithPrefix("0x");
		}

		/// <summary>
		/// GetMD5WithPrefix
		/// </summary>
        /// <param name="st"></param>
		/// <param name="prefix"></param>
		/// <returns></returns>
		public static string GetMD5WithPrefix(this string st, string prefix)
		{
			MD5CryptoServiceProvider md5 = null;

			try
			{
				md5 = new MD5CryptoServiceProvider();

				// The hash is taken over the UTF-8 bytes, so the same text always gives the same
				// hash. A null string throws.
				byte[] data = UTF8Encoding.UTF8.GetBytes(st);
				data = md5.ComputeHash(data);

				StringBuilder sMD5 = new StringBuilder(prefix);
				foreach (var b in data)
				{
					// "X2" writes two uppercase hex digits per byte, so 16 hash bytes give 32
					// characters.
					sMD5.Append(b.ToString("X2"));
				}
				return sMD5.ToString();
			}
			finally
			{
                if (md5 != null)
                {
                    md5.Dispose();
                }
			}
		}

		/// <summary>
		/// AsHexString
		/// </summary>
        /// <param name="bs"></param>
		/// <returns></returns>
		public static string AsHexString(this byte[] bs)
		{
			StringBuilder sHex = new StringBuilder();
			foreach (var b in bs)
			{
				sHex.Append(b.ToString("X2"));
			}
			return sHex.ToString();
		}

		/// <summary>
		/// FileNameEncode
		/// </summary>
        /// <param name="fileName"></param>
		/// <param name="nLength"></param>
		/// <returns></returns>
		public static string FileNameEncode(this string fileName, int nLength)
		{
			// Invalid characters are replaced one for one, so cutting the string after encoding
			// keeps nLength characters of the cleaned name.
			return fileName.FileNameEncode().Left(nLength);
		}

		/// <summary>
		/// FileNameEncode
		/// </summary>
        /// <param name="fileName"></param>
		/// <returns></returns>
		public static string FileNameEncode(this string fileName)
		{
			// Each invalid file-name character becomes a single space, so the length does not
			// change. Regex.Escape keeps a backslash in the set from being read as an escape
			// inside the character class.
			return Regex.Replace(fileName, "[" + Regex.Escape(new string(Path.GetInvalidFileNameChars())) + "]", " ");
		}

		/// <summary>
		/// Left
		/// </summary>
        /// <param name="fileName"></param>
		/// <param name="nLength"></param>
		/// <returns></returns>
		public static string Left(this string fileName, int nLength)
		{
			// nLength must not be negative; a negative value makes Substring throw.
			return (fileName.Length > nLength)? fileName.Substring(0, nLength) : fileName;
		}

		/// <summary>
		/// In
		/// </summary>
		/// <param name="str"></param>
		/// <param name="set"></param>
		/// <returns></returns>
		public static bool In(this string str, params string[] set)
		{
			// Uses ordinal, case-sensitive string.Equals(string). A null set, or an empty one,
			// gives false.
			return (set != null) &&
				   set.Any(str.Equals);
		}

		/// <summary>
		/// In
		/// </summary>
		/// <param name="str"></param>
        /// <param name="stringComparison"></param>
		/// <param name="set"></param>
		/// <returns></returns>
		public static bool In(this string str, StringComparison stringComparison, params string[] set)
		{
			return (set != null) &&
				   set.Any(s => str.Equals(s, stringComparison));
		}

        /// <summary>
        /// ToHtml
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
		public static string ToHtml(this string s)
		{
			return s.ToHtml(false);
		}

		/// <summary>
		/// ToHtml
		/// </summary>
        /// <param name="s"></param>
		/// <param name="nofollow"></param>
		/// <returns></returns>
		public static string ToHtml(this string s, bool nofollow)
		{
			StringBuilder stringBuilder = new StringBuilder();
			
			// All line-ending styles become Environment.NewLine so the paragraph split on two
			// of them and the <br /> replacement both match. "\r\n" comes first in the pattern so
			// a CRLF pair counts as one break. Example: on Windows "a\n\nb" becomes "a\r\n\r\nb",
			// which gives two paragraphs.
			string text = Regex.Replace(s, "\\r\\n|\\n\\r|\\n|\\r", Environment.NewLine);
			int end = 0;

			while (end < text.Length)
			{
				int start = end;
				// Each run up to the next blank line becomes one <p>. Four line breaks in a row
				// leave an empty paragraph between the two texts. Empty input emits nothing.
				end = text.IndexOf(_paraBreak, start);
				if (end < 0)
				{
					end = text.Length;
				}
				// Trimming stops leftover line breaks at the edges from turning into leading or
				// trailing <br /> tags.
				string paragraph = text.Substring(start, end - start).Trim();
				EncodeParagraph(paragraph, stringBuilder, nofollow);
				// Stepping past the break can go beyond text.Length at the end, which ends the
				// loop.
				end += _paraBreak.Length;
			}
			return stringBuilder.ToString();
		}

		/// <summary>
		/// EncodeParagraph
		/// </summary>
        /// <param name="s"></param>
		/// <param name="sb"></param>
		/// <param name="nofollow"></param>
		private static void EncodeParagraph(string s, StringBuilder sb, bool nofollow)
		{
			sb.AppendLine("<p>");

			// Encoding must come before any markup is added. Otherwise the <br /> and <a> tags
			// inserted below would be escaped too.
			s = s.HtmlEncode();
			// Links are found before each remaining line break becomes "<br />" followed by a CRLF,
			// so no break tag ends up inside a link.
			s = Linkify(s, nofollow);
			s = s.Replace(Environment.NewLine, "<br />\r\n");
			EncodeLinks(s, sb, nofollow);

			sb.AppendLine("\r\n</p>");
		}

		/// <summary>
		/// Linkify
		/// </summary>
		/// <param name="searchText"></param>
		/// <returns></returns>
		private static string Linkify(string searchText, bool nofollow)
		{
			Regex regex = new Regex(@"\b(((\S+)?)(@|mailto\:|(news|(ht|f)tp(s?))\://)\S+)\b", RegexOptions.IgnoreCase);

			// The text is already encoded here. Turning &nbsp; into a space lets \S+ stop at it.
			searchText = searchText.Replace("&nbsp;", " ");

			// Each match is replaced once, where it stands.
			return regex.Replace(searchText, match => match.Value.StartsWith("http")
				? "<a href='" + match.Value + "'" + (nofollow ? " rel='nofollow'" : "") + ">" + match.Value + "</a>" : match.Value);
		}

		/// <summary>
		/// EncodeLinks
		/// </summary>
        /// <param name="s"></param>
		/// <param name="sb"></param>
		/// <param name="nofollow"></param>
		private static void EncodeLinks(string s,
										StringBuilder sb,
										bool nofollow)
		{
			int end = 0;
			while (end < s.Length)
			{
				int start = end;
				end = s.IndexOf("[[", end);
				if (end < 0)
				{
					end = s.Length;
				}
				sb.Append(s.Substring(start, end - start));
				if (end < s.Length)
				{
					// Skip past the opening "[[".
					start = end + 2;
					end = s.IndexOf("]]", start);
					if (end < 0)
					{
						end = s.Length;
					}
					string text = s.Substring(start, end - start);
					string target;
					// "][" separates the display text (left) from the target (right). Without it,
					// the text is used as both.
					int separator = text.IndexOf("][");
					if (separator >= 0)
					{
						target = text.Substring(separator + 2);
						text = text.Substring(0, separator);
					}
					else
					{
						target = text;
					}
					if (IsLinkTarget(target))
					{
						sb.Append(string.Format(
								  nofollow ? _linkNoFollow : _link,
								  target, text));
					}
					else
					{
						// A target that is rejected keeps only the display text, without any
						// markup.
						sb.Append(text);
					}
					// Skip the closing "]]". When the "]]" is missing, this moves past the end and
					// ends the loop.
					end += 2;
				}
			}
		}

		/// <summary>
		/// IsLinkTarget
		/// </summary>
		/// <param name="url"></param>
		/// <returns></returns>
		private static bool IsLinkTarget(string url)
		{
			// With no colon, the target is relative and is accepted.
			int colon = url.IndexOf(':');
			if (colon < 0)
			{
				return true;
			}
			// A colon after '/', '?' or '#' belongs to a path, query or fragment, not a scheme.
			// Example: "page?a=b:c" is accepted.
			int delimiter = url.IndexOfAny(new[] { '/', '?', '#' });
			if (delimiter >= 0 && delimiter < colon)
			{
				return true;
			}
			// Otherwise the scheme must be in _linkSchemes, compared case-insensitively, so
			// "javascript:x" is rejected.
			return _linkSchemes.Any(p => url.StartsWith(p, StringComparison.OrdinalIgnoreCase));
		}

        /// <summary>
        /// SplitJson
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
		public static string[] SplitJson(this string s)
		{
			// Strips backslashes, braces and quotes, then splits on commas. Example:
			// {"a":"1","b":"2"} gives "a:1" and "b:2". A value that contains a comma is split as
			// well.
			return s.Replace("\\", "")
					.Replace("{", "")
					.Replace("}", "")
					.Replace("\"", "")
					.Split(',');
		}

        /// <summary>
        /// GetObj
        /// </summary>
        /// <param name="sValue"></param>
        /// <param name="outObjType"></param>
        /// <returns>Object</returns>
        public static object GetObj(this string sValue, Type outObjType)
        {
            // Calls Get<T> for a type known only at run time. GetMethod("Get") needs Get to be the
            // only public method of that name here. Errors thrown by Get arrive wrapped in
            // TargetInvocationException.
            return typeof(StringExtensionMethods)
                     .GetMethod("Get")                                      
                     .MakeGenericMethod(outObjType)
                     .Invoke(null, new object[] { sValue });
        }

		/// <summary>
		/// Get objet from string. Example: "Hello World".Get<string>()
		/// </summary>
		/// <typeparam name="T"></typeparam>
        /// <param name="sValue"></param>
		/// <returns></returns>
		public static T Get<T>(this string sValue)
		{
			object objValue = null;
            // Null becomes default(T) for reference and Nullable types. Any other value type
            // throws.
            if (sValue == null)
            {
                if (IsNullable(typeof(T)))
                {
                    return default(T);
                }
                else
                {
                    throw new Exception("Invalid string null for non nullable Type [" + typeof(T).Name + "]");
                }
            }
			if (typeof(T) == typeof(string))
			{
				objValue = sValue;
			}
			else if ((typeof(T) == typeof(DateTime)) || (typeof(T) == typeof(DateTime?)))
			{
				// DateTime, int and long parse with the current culture and throw FormatException
				// or OverflowException on bad input. char.Parse needs exactly one character.
				objValue = DateTime.Parse(sValue);
			}
			else if (typeof(T) == typeof(int) || typeof(T) == typeof(int?))
			{
				objValue = int.Parse(sValue);
			}
			else if (typeof(T) == typeof(long) || typeof(T) == typeof(long?))
			{
				objValue = long.Parse(sValue);
			}
			else if (typeof(T) == typeof(char) || typeof(T) == typeof(char?))
			{
				objValue = char.Parse(sValue);
			}
			else
			{
                TypeConverter converter = TypeDescriptor.GetConverter(typeof(T));
				if (converter == null)
				{
					throw new Exception("No type converter");
				}
				// IsValid is checked first so bad input throws this message rather than the
				// converter's own exception.
				if (!converter.IsValid(sValue))
				{
					throw new Exception("Invalid string [" + sValue + "] for converter");
				}
				objValue = converter.ConvertFromString(sValue);
			}
			// A boxed int unboxes to int? as well, so the nullable branches above need no separate
			// handling.
			return (T)objValue;
		}

		/// <summary>
		/// Is nullable
		/// </summary>
		/// <param name="type"></param>
		/// <returns></returns>
		private static bool IsNullable(Type type)
		{
			// Reference types and Nullable<T> both count as nullable.
			if (type.IsValueType == false)
			{
				return true; // Es un reference type
			}
			if (Nullable.GetUnderlyingType(type) != null)
			{
				return true; // Es otra nullable
			}
			return false; // Non Nullable Value Type
		}

		/// <summary>
		/// Or default
		/// </summary>
        /// <param name="text"></param>
		/// <returns></returns>
		public static string OrDefault(this string text)
		{
			return string.IsNullOrEmpty(text) ? "" : text;
		}

		/// <summary>
		/// Or default
		/// </summary>
		/// <param name="text"></param>
		/// <param name="default_value"></param>
		/// <returns></returns>
		public static string OrDefault(this string text, string default_value)
		{
            // A null or empty default_value also gives "".
            return string.IsNullOrEmpty(text) ? default_value.OrDefault() : text;
		}

		/// <summary>
		/// True alias
		/// </summary>
		public static readonly string[] TrueStringAlias = { "1", "true", "yes", "enabled", "enable" }; 

		/// <summary>
		/// Is true string
		/// </summary>
        /// <param name="text"></param>
		/// <returns></returns>
		public static bool IsTrueString(this string text)
		{
            if (string.IsNullOrEmpty(text))
            {
                return false;
            }
			// Matching ignores case but does not trim, so " yes" is false.
			return TrueStringAlias.Any(t => t == text.ToLower());
		}

        /// <summary>
        /// Append join
        /// </summary>
        /// <param name="me"></param>
        /// <param name="separator"></param>
        /// <param name="values"></param>
        /// <returns></returns>
        public static StringBuilder AppendJoin(this StringBuilder me, string separator, params object[] values)
        {
            // A null separator acts as an empty one. Null values add nothing, but their separators
            // stay. Example: ",", "a", null, "b" gives "a,,b".
            if (separator == null)
            {
                separator = string.Empty;
            }
            return me.AppendJoinCore(separator, separator.Length, values);
        }

        /// <summary>
        /// Append join
        /// </summary>
        /// <param name="me"></param>
        /// <param name="separator"></param>
        /// <param name="values"></param>
        /// <returns></returns>
        public static StringBuilder AppendJoin<T>(this StringBuilder me, string separator, IEnumerable<T> values)
        {
            if (separator == null)
            {
                separator = string.Empty;
            }
            // A null values argument throws from ToArray before the join starts.
            return AppendJoinCore(me, separator, separator.Length, values.ToArray());
        }

        /// <summary>
        /// Append join
        /// </summary>
        /// <param name="me"></param>
        /// <param name="separator"></param>
        /// <param name="values"></param>
        /// <returns></returns>
        public static StringBuilder AppendJoin(this StringBuilder me, string separator, params string[] values)
        {
            if (separator == null)
            {
                separator = string.Empty;
            }
            return me.AppendJoinCore(separator, separator.Length, values);
        }

        /// <summary>
        /// Append join
        /// </summary>
        /// <param name="me"></param>
        /// <param name="separator"></param>
        /// <param name="values"></param>
        /// <returns></returns>
        public static StringBuilder AppendJoin(this StringBuilder me, char separator, params object[] values)
        {
            // The char is written once between items.
            return me.AppendJoinCore(separator, 1, values);
        }

        /// <summary>
        /// Append join
        /// </summary>
        /// <param name="me"></param>
        /// <param name="separator"></param>
        /// <param name="values"></param>
        /// <returns></returns>
        public static StringBuilder AppendJoin<T>(this StringBuilder me, char separator, IEnumerable<T> values)
        {
            return me.AppendJoinCore(separator, 1, values);
        }

        /// <summary>
        /// Append join
        /// </summary>
        /// <param name="me"></param>
        /// <param name="separator"></param>
        /// <param name="values"></param>
        /// <returns></returns>
        public static StringBuilder AppendJoin(this StringBuilder me, char separator, params string[] values)
        {
            return me.AppendJoinCore(separator, 1, values);
        }

        /// <summary>
        /// Append join core
        /// </summary>
        /// <param name="me"></param>
        /// <param name="separator"></param>
        /// <param name="separatorLength"></param>
        /// <param name="values"></param>
        /// <returns></returns>
        private static StringBuilder AppendJoinCore<T>(this StringBuilder me, char separator, int separatorLength, IEnumerable<T> values)
        {
            if (values == null)
                throw new ArgumentNullException("values");

            using (var e = values.GetEnumerator())
            {
                // An empty sequence leaves the builder unchanged. Separators only go between
                // items.
                if (!e.MoveNext())
                {
                    return me;
                }
                var value = e.Current;

                // Written this way for better performance. Doing null checks every iteration
                // of the loop seemed wasteful when value types can never be null and most
                // people are joining lists/arrays of string.
                if (value != null)
                {
                    me.Append(value.ToString());
                }

                while (e.MoveNext())
                {
                    me.Append(separator, separatorLength);
                    value = e.Current;
                    if (value != null)
                    {
                        me.Append(value.ToString());
                    }
                }
            }
            return me;
        }

        /// <summary>
        /// Append join core
        /// </summary>
        /// <param name="me"></param>
        /// <param name="separator"></param>
        /// <param name="separatorLength"></param>
        /// <param name="values"></param>
        /// <returns></returns>
        private static StringBuilder AppendJoinCore<T>(this StringBuilder me, string separator, int separatorLength, T[] values)
        {
            if (values == null)
                throw new ArgumentNullException("values");

            if (values.Length == 0)
            {
                return me;
            }

            // Written this way for better performance. Doing null checks every iteration
            // of the loop seemed wasteful when value types can never be null and most
            // people are joining lists/arrays of string.
            if (values[0] != null)
            {
                me.Append(values[0].ToString());
            }

            for (int i = 1; i < values.Length; i++)
            {
                me.Append(separator);
                if (values[i] != null)
                {
                    me.Append(values[i].ToString());
                }
            }
            return me;
        }

        /// <summary>
        /// Join as string
        /// </summary>
        /// <param name="me"></param>
        /// <param name="separator"></param>
        /// <returns></returns>
        public static string JoinAsString(this IEnumerable<string> me, string separator)
        {
            // A null separator joins with nothing. Null items become empty strings.
            if (separator == (string)null)
            {
                separator = string.Empty;
            }
            return String.Join(separator, me);
        }

        /// <summary>
        /// Is null or empty
        /// </summary>
        /// <param name="me"></param>
        /// <returns></returns>
        public static bool IsNullOrEmpty(this IEnumerable<string> me)
        {
            // Returns true if the sequence is null or any item is null or empty. An empty sequence
            // gives false.
            if (me == null)
            {
                return true;
            }
            foreach (string str in me)
            {
                if (String.IsNullOrEmpty(str))
                {
                    return true;
                }
            }
            return false;
        }

	}
}
