// Replaces the MusicXml library (a MusicXML score reader): a small working replacement.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml;
using MusicXml.Domain;

namespace MusicXml.Parser
{
	public static class MusicXmlParser
	{
		/// <summary>
		/// Reads the parts of a score-partwise document with their measures. A measure without a
		/// time signature keeps the one before it; before any, 4 beats.
		/// </summary>
		public static List<Part> GetParts(string musicXml)
		{
			XmlReaderSettings settings = new XmlReaderSettings();
			// MusicXML files name an external DTD; it is neither fetched nor needed.
			settings.DtdProcessing = DtdProcessing.Ignore;
			settings.XmlResolver = null;

			XmlDocument doc = new XmlDocument();
			using (XmlReader reader = XmlReader.Create(new StringReader(musicXml.TrimStart('\uFEFF')), settings))
			{
				doc.Load(reader);
			}
			List<Part> parts = new List<Part>();
			foreach (XmlElement partElem in doc.DocumentElement.SelectNodes("part"))
			{
				Part part = new Part();
				int beats = 4;
				foreach (XmlElement measureElem in partElem.SelectNodes("measure"))
				{
					XmlNode beatsNode = measureElem.SelectSingleNode("attributes/time/beats");
					if (beatsNode != null)
					{
						beats = int.Parse(beatsNode.InnerText, CultureInfo.InvariantCulture);
					}
					Measure measure = new Measure();
					measure.beats = beats;
					part.measureList.Add(measure);
				}
				parts.Add(part);
			}
			return parts;
		}
	}
}
