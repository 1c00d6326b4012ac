namespace CalrenorUtils
{
	/// <summary>
	/// The practice screen's metronome, made with the synthesizer that sounds its clicks. The screen
	/// itself times and sounds the clicks (PraticeControl.Update).
	/// </summary>
	public class Metronome
	{
		public Metronome(SynthUtil synthUtil)
		{
		}
	}
}
