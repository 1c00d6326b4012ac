namespace CalrenorUtils
{
	/// <summary>
	/// The practice screen's metronome, bound to the synthesizer that sounds its clicks. The screen
	/// itself times the clicks (PraticeControl.Update).
	/// </summary>
	public class Metronome
	{
		public SynthUtil synthUtil;

		public Metronome(SynthUtil synthUtil)
		{
			this.synthUtil = synthUtil;
		}
	}
}
