// Stand-in for UnityEngine's audio: AudioClip (a name and a length) and AudioSource, which records
// what it plays and reports isPlaying until the clip's length has passed. No sound is made.
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class AudioClip : Object
	{
		AudioClip() { }

		public float length { get; private set; }
		public int samples { get; private set; }
		public int channels { get; private set; }
		public int frequency { get; private set; }

		public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
		{
			return new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency, length = frequency == 0 ? 0f : (float)lengthSamples / frequency };
		}
	}

	public class AudioSource : Behaviour
	{
		readonly List<string> played = new List<string>();
		float playingUntil = -1f;

		public AudioClip clip { get; set; }
		public float volume { get; set; } = 1f;
		public bool loop { get; set; }

		/// <summary>True while the last clip started is still playing.</summary>
		public bool isPlaying { get { return loop && clip != null && playingUntil >= 0f || Time.time < playingUntil; } }

		/// <summary>The names of the clips played, oldest first.</summary>
		public List<string> Played() { lock (played) return new List<string>(played); }

		void Start(AudioClip c)
		{
			lock (played) played.Add(c.name);
			playingUntil = Mathf.Max(playingUntil, Time.time + c.length);
		}

		public void PlayOneShot(AudioClip c) { PlayOneShot(c, 1f); }

		public void PlayOneShot(AudioClip c, float volumeScale)
		{
			if (c == null)
			{
				Debug.LogWarning("PlayOneShot was called with a null AudioClip.");
				return;
			}
			Start(c);
		}

		public void Play() { if (clip != null) Start(clip); }
		public void Stop() { playingUntil = -1f; }
	}

	public class AudioListener : Behaviour
	{
		public static float volume { get; set; } = 1f;
		public static bool pause { get; set; }
	}
}
