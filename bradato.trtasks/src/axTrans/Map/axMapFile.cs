using System;
using System.Xml;

namespace axTrans.Map
{
	/// <summary>
	/// Reads a map file (.xmp):
	/// <code>
	/// &lt;map&gt;
	///   &lt;property name="batch" value="1"/&gt;
	///   &lt;input delimiter=","&gt;
	///     &lt;field name="id"/&gt; ...
	///     &lt;query&gt;SELECT id, qty FROM orders WHERE region = ?&lt;/query&gt;
	///     &lt;param property="region"/&gt;
	///   &lt;/input&gt;
	///   &lt;output delimiter=";"&gt;
	///     &lt;field name="id"/&gt; &lt;field property="batch"/&gt; ...
	///   &lt;/output&gt;
	/// &lt;/map&gt;
	/// </code>
	/// Delimiters default to ",".
	/// </summary>
	public class axMapFile
	{
		public static axMap Load(string fileName)
		{
			XmlDocument doc = new XmlDocument();
			doc.Load(fileName);
			XmlElement root = doc.DocumentElement;

			axMap map = new axMap(fileName);
			foreach (XmlElement node in root.SelectNodes("property"))
				map.Properties[node.GetAttribute("name")] = node.GetAttribute("value");
			foreach (XmlElement node in root.SelectNodes("input"))
			{
				if (node.HasAttribute("delimiter")) map.InputDelimiter = node.GetAttribute("delimiter");
				foreach (XmlElement field in node.SelectNodes("field"))
					map.InputFields.Add(field.GetAttribute("name"));
				foreach (XmlElement query in node.SelectNodes("query"))
					map.Query = query.InnerText;
				foreach (XmlElement param in node.SelectNodes("param"))
					map.QueryParams.Add(param.GetAttribute("property"));
			}
			foreach (XmlElement node in root.SelectNodes("output"))
			{
				if (node.HasAttribute("delimiter")) map.OutputDelimiter = node.GetAttribute("delimiter");
				foreach (XmlElement field in node.SelectNodes("field"))
					map.OutputFields.Add(new axMapField(field.GetAttribute("name"), field.GetAttribute("property")));
			}
			return map;
		}
	}
}
