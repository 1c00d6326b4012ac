// Replaces the MusicXml library (a MusicXML score reader): a small working replacement.
using System;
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
			if (doc.DocumentElement.Name != "score-partwise")
			{
				throw new FormatException("Not a score-partwise MusicXML document: " + doc.DocumentElement.Name);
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
						beats = ParseBeats(beatsNode.InnerText);
					}
					Measure measure = new Measure();
					measure.number = measureElem.GetAttribute("number");
					measure.beats = beats;
					part.measureList.Add(measure);
				}
				parts.Add(part);
			}
			return parts;
		}

		// Composite signatures such as "3+2" add up.
		private static int ParseBeats(string text)
		{
			int sum = 0;
			foreach (string item in text.Split('+'))
			{
				sum += int.Parse(item.Trim(), CultureInfo.InvariantCulture);
			}
			return sum;
		}
	}
}
