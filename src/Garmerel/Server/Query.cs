/*
 * Gathers name/value pairs for a server request and writes each cleaned value into a Unity
 * WWWForm, a dictionary and a query string at the same moment, so all three stay in step for
 * whichever the caller reads.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Garmerel.Server
{
	public class Query
	{
		public string method;
		public string platform;

		readonly WWWForm _form;
		readonly Dictionary<string, string> _dict;

		string _query;

		public Query()
		{
			_form = new WWWForm();
			_dict = new Dictionary<string, string>();
			_query = string.Empty;
		}

		public void Add(string name, string value)
		{
			if (value == null)
				value = string.Empty;

			// A null value becomes empty; %22 is turned back into a quote and ampersands are
			// percent-encoded so a value cannot split the query string, then line breaks and
			// apostrophes are dropped.
			value = value.Replace("%22", "\"");

			value = value.Replace("&", "%26");

			value = value.Replace("\n", string.Empty);
			value = value.Replace("\r", string.Empty);
			value = value.Replace("'", string.Empty);

			_form.AddField(name, value);

			// Adding the same name twice makes this dictionary Add throw.
			_dict.Add(name, value);

			_query += name + "=" + value + "&";
		}

		public WWWForm GetForm() { return _form; }

		public Dictionary<string, string> GetDict() { return _dict; }

		/// <summary>
		/// Turns a built "a=1&amp;b=2&amp;" into "?a=1&amp;b=2" by dropping the final ampersand.
		/// </summary>
		public string GetString() { return "?" + _query.Remove(_query.Length - 1, 1); }
	}
}
