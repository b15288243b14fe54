// Заглушка Unity (не сам движок и не звуковое устройство): клипы и источники звука, у которых
// идёт время воспроизведения и кончаются клипы; звук не выводится.
namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        int _samples, _frequency;

        public float length => _frequency > 0 ? (float)_samples / _frequency : 0f;

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip { name = name, _samples = lengthSamples, _frequency = frequency };
    }

    public class AudioSource : Behaviour
    {
        float _volume = 1f;
        bool _playing, _paused;
        bool _oneShot;

        public AudioClip clip;
        public bool loop;
        public bool playOnAwake = true;
        public float pitch = 1f;
        public float time;

        public float volume { get => _volume; set => _volume = Mathf.Clamp01(value); }
        public bool isPlaying => _playing && !_paused;

        public void Play()
        {
            if (clip == null) return;
            _playing = true;
            _paused = false;
        }

        public void Stop()
        {
            _playing = _paused = false;
            time = 0f;
        }

        public void Pause() => _paused = _playing;
        public void UnPause() => _paused = false;

        /// <summary>Объект «One shot audio» в точке играет клип и уничтожается в его конце.</summary>
        public static void PlayClipAtPoint(AudioClip clip, Vector3 position)
        {
            var go = new GameObject("One shot audio");
            go.transform.position = position;
            var source = go.AddComponent<AudioSource>();
            source.clip = clip;
            source._oneShot = true;
            source.Play();
        }

        /// <summary>Время идёт по немасштабированному времени × pitch; в конце клипа — по кругу или стоп.</summary>
        internal static void Advance(float seconds)
        {
            foreach (var s in FindObjectsByType<AudioSource>(FindObjectsSortMode.None))
            {
                if (!s.enabled || !s.isPlaying || s._queued) continue;
                s.time += seconds * s.pitch;
                float length = s.clip.length;
                if (s.time < length) continue;
                if (s.loop && length > 0f) s.time %= length;
                else
                {
                    s.Stop();
                    if (s._oneShot) Destroy(s.gameObject);
                }
            }
        }
    }
}
