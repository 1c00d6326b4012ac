// Replaces the MusicXml library (a MusicXML score reader): a small working replacement.
using System.Collections.Generic;

namespace MusicXml.Domain
{
	public class Part
	{
		internal List<Measure> measureList = new List<Measure>();

		public List<Measure> GetMeasureList()
		{
			return measureList;
		}
	}
}
