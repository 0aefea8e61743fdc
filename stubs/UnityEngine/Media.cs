// Stand-in for the game engine's WWW, textures and audio: files, packaged assets and http read without a device;
// a PNG gives its size, an Ogg Vorbis file its length (through NVorbis); AudioSource keeps time as frames pass, no sound.
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine
{
	public enum AudioType { OGGVORBIS = 14 }
	public enum AudioDataLoadState { Unloaded, Loading, Loaded, Failed }
	public enum FFTWindow { Hamming }

	public class WWW : CustomYieldInstruction, IDisposable
	{
		static readonly HttpClient http = new HttpClient();
		volatile bool done;
		byte[] data;
		string failure;
		public string url { get; private set; }

		/// <summary>
		/// Local paths are read in full here, so isDone is already true on return; Unity's WWW
		/// loads in the background.
		/// </summary>
		public WWW(string url)
		{
			this.url = url;
			if (url.StartsWith("http://") || url.StartsWith("https://")) Task.Run(() => Fetch(url));
			else Read(url);
		}

		async Task Fetch(string address)
		{
			try
			{
				using (HttpResponseMessage r = await http.GetAsync(address))
				{
					data = await r.Content.ReadAsByteArrayAsync();
					if (!r.IsSuccessStatusCode) failure = (int)r.StatusCode + " " + r.ReasonPhrase;
				}
			}
			catch (Exception e) { failure = e.Message; data = new byte[0]; }
			done = true;
		}

		void Read(string address)
		{
			string path = address;
			string jar = "jar:file://" + Application.dataPath + "!/assets/";
			if (path.StartsWith(jar)) path = Path.Combine(Application.streamingAssetsPath, path.Substring(jar.Length));
			else if (path.StartsWith("file://")) path = path.Substring("file://".Length);
			try { data = File.ReadAllBytes(path); }
			catch (Exception e) { failure = e.Message; data = new byte[0]; }
			done = true;
		}

		public bool isDone { get { return done; } }
		public override bool keepWaiting { get { return !done; } }
		public byte[] bytes { get { return data; } }
		public string error { get { return failure; } }

		public void LoadImageIntoTexture(Texture2D texture)
		{
			// Only the PNG header is read, for width and height; no pixels are decoded and other
			// formats leave the texture as it was, whereas Unity decodes PNG and JPG data.
			if (data != null && data.Length >= 24 && data[1] == 'P' && data[2] == 'N' && data[3] == 'G')
			{
				texture.width = data[16] << 24 | data[17] << 16 | data[18] << 8 | data[19];
				texture.height = data[20] << 24 | data[21] << 16 | data[22] << 8 | data[23];
			}
		}

		public AudioClip GetAudioClip() { return new AudioClip(this); }
		public AudioClip GetAudioClip(bool threeD, bool stream) { return new AudioClip(this); }
		/// <summary>
		/// Every overload ignores its arguments and always decodes the data as Ogg Vorbis.
		/// </summary>
		public AudioClip GetAudioClip(bool threeD, bool stream, AudioType audioType) { return new AudioClip(this); }

		public void Dispose() { }
	}

	public class Texture : Object
	{
		public int width { get; internal set; }
		public int height { get; internal set; }
	}

	public class Texture2D : Texture
	{
		public Texture2D(int width, int height) { this.width = width; this.height = height; }
	}

	public class AudioClip : Object
	{
		readonly WWW source;
		AudioDataLoadState state = AudioDataLoadState.Loading;
		float seconds;
		int rate = 44100;

		internal AudioClip(WWW source) { this.source = source; name = Path.GetFileNameWithoutExtension(source.url); }

		public AudioDataLoadState loadState
		{
			get
			{
				if (state == AudioDataLoadState.Loading && source.isDone)
				{
					try
					{
						using (var reader = new NVorbis.VorbisReader(new MemoryStream(source.bytes), true))
						{
							seconds = (float)reader.TotalTime.TotalSeconds;
							rate = reader.SampleRate;
						}
						state = string.IsNullOrEmpty(source.error) ? AudioDataLoadState.Loaded : AudioDataLoadState.Failed;
					}
					catch (Exception) { state = AudioDataLoadState.Failed; }
				}
				return state;
			}
		}

		public float length { get { return loadState == AudioDataLoadState.Loaded ? seconds : 0f; } }
		public int frequency { get { return rate; } }
	}

	public class AudioSource : Behaviour
	{
		public AudioClip clip;
		public bool loop;
		float position;
		bool playing;

		public bool isPlaying { get { return playing; } }

		public float time
		{
			get { return position; }
			set { position = value; }
		}

		public int timeSamples
		{
			get { return clip == null ? 0 : (int)(position * clip.frequency); }
			set { position = clip == null ? 0f : (float)value / clip.frequency; }
		}

		public void Play() { if (clip != null) playing = true; }
		public void Pause() { playing = false; }
		public void Stop() { playing = false; position = 0f; }

		void Update()
		{
			if (!playing) return;
			if (clip == null) { playing = false; position = 0f; return; }
			position += Time.deltaTime;
			float length = clip.length;
			if (position < length) return;
			if (loop && length > 0f) position %= length;
			else { playing = false; position = 0f; }
		}
	}

	public static class AudioListener
	{
		/// <summary>
		/// Zero-fills the array; Unity fills it with the spectrum of the audio being heard.
		/// </summary>
		public static void GetSpectrumData(float[] samples, int channel, FFTWindow window) { Array.Clear(samples, 0, samples.Length); }
	}
}
