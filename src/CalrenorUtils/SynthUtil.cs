using CSharpSynth.Synthesis;

namespace CalrenorUtils
{
	/// <summary>
	/// Owns the one software synthesizer of the app (used for the metronome clicks). The host
	/// mixes it into the audio output by calling GetNext on the audio thread.
	/// </summary>
	public class SynthUtil
	{
		public const int SampleRate = 44100;
		public const int Channels = 2;
		public const int Polyphony = 16;

		private static SynthUtil instance;

		private StreamSynthesizer synthesizer;

		public static SynthUtil Instance
		{
			get
			{
				if (instance == null)
				{
					instance = new SynthUtil();
				}
				return instance;
			}
		}

		private SynthUtil()
		{
			synthesizer = new StreamSynthesizer(SampleRate, Channels, Polyphony);
		}

		public StreamSynthesizer GetSynthesizer()
		{
			return synthesizer;
		}
	}
}
