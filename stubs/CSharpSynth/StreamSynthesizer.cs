// Replaces the CSharpSynth library (a software MIDI synthesizer): a small working replacement
// that sounds every note that is on as a decaying sine. The program number is not used: all
// notes share the one timbre.
using System;
using System.Collections.Generic;

namespace CSharpSynth.Synthesis
{
	public class StreamSynthesizer
	{
		// Seconds for a held note to fall to about a third of its level, and for a released one.
		private const float HoldDecay = 0.4f;
		private const float ReleaseDecay = 0.06f;

		private class Voice
		{
			public int channel;
			public int note;
			public double phase;
			public double step;
			public float level;
			public bool released;
		}

		private readonly int sampleRate;
		private readonly int channels;
		private readonly int polyphony;
		private readonly float holdFactor;
		private readonly float releaseFactor;
		private readonly List<Voice> voices = new List<Voice>();
		private readonly object sync = new object();

		/// <param name="sampleRate">Output samples per second.</param>
		/// <param name="channels">Interleaved output channels; every channel gets the same signal.</param>
		/// <param name="polyphony">Most voices at once; a new note beyond it takes the oldest voice.</param>
		public StreamSynthesizer(int sampleRate, int channels, int polyphony)
		{
			this.sampleRate = sampleRate;
			this.channels = channels;
			this.polyphony = polyphony;
			holdFactor = (float)Math.Exp(-1.0 / (HoldDecay * sampleRate));
			releaseFactor = (float)Math.Exp(-1.0 / (ReleaseDecay * sampleRate));
		}

		public void NoteOn(int channel, int note, int velocity, int program)
		{
			Voice voice = new Voice();
			voice.channel = channel;
			voice.note = note;
			voice.step = 2 * Math.PI * 440.0 * Math.Pow(2, (note - 69) / 12.0) / sampleRate;
			voice.level = 0.3f * velocity / 127f;
			lock (sync)
			{
				if (voices.Count >= polyphony)
				{
					voices.RemoveAt(0);
				}
				voices.Add(voice);
			}
		}

		/// <summary>
		/// Releases the channel's voices of this note: they fade out quickly instead of stopping,
		/// so a NoteOn followed at once by NoteOff still sounds as a short click.
		/// </summary>
		public void NoteOff(int channel, int note)
		{
			lock (sync)
			{
				foreach (Voice voice in voices)
				{
					if (voice.channel == channel && voice.note == note)
					{
						voice.released = true;
					}
				}
			}
		}

		/// <summary>
		/// Fills the whole buffer (interleaved frames) with the sound of the voices, advancing them.
		/// </summary>
		public void GetNext(float[] buffer)
		{
			Array.Clear(buffer, 0, buffer.Length);
			lock (sync)
			{
				int frames = buffer.Length / channels;
				foreach (Voice voice in voices)
				{
					float factor = voice.released ? releaseFactor : holdFactor;
					for (int f = 0; f < frames; f++)
					{
						float sample = voice.level * (float)Math.Sin(voice.phase);
						voice.phase += voice.step;
						voice.level *= factor;
						for (int c = 0; c < channels; c++)
						{
							buffer[f * channels + c] += sample;
						}
					}
					voice.phase %= 2 * Math.PI;
				}
				voices.RemoveAll(v => v.level < 0.0001f);
			}
		}
	}
}
