// Replaces the MusicXml library (a MusicXML score reader): a small working replacement that
// reads score-partwise MusicXML with System.Xml, keeping only what the scripts call.
using System.Collections.Generic;
using MusicXml.Domain;
using MusicXml.Parser;

namespace MusicXml
{
	public class Score
	{
		private List<Part> parts;

		public Score(string musicXml)
		{
			parts = MusicXmlParser.GetParts(musicXml);
		}

		/// <summary>
		/// The part at a 1-based position, in the order the parts appear in the file.
		/// </summary>
		public Part GetPart(int number)
		{
			return parts[number - 1];
		}

		/// <summary>
		/// The beats of the first measure's time signature (4 when the score has none).
		/// </summary>
		public int GetFirstMeasureBeats()
		{
			if (parts.Count == 0 || parts[0].GetMeasureList().Count == 0)
			{
				return 4;
			}
			return parts[0].GetMeasureList()[0].beats;
		}
	}

	public class Measure
	{
		/// <summary>
		/// Beats of the time signature in force in this measure.
		/// </summary>
		public int beats;
	}
}
