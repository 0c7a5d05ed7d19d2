// Stand-in for the game engine's animation, particles, sound and asset bundles (UnityEngine);
// written for this project. Nothing moves on screen and nothing is heard: each keeps what it plays,
// with its timing, so that a run or a test can read it back.
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public enum QueueMode
    {
        PlayNow = 4
    }

    public class AnimationClip : Object
    {
    }

    /// <summary>
    /// A clip added to an Animation under a name, on a layer.
    /// </summary>
    public class AnimationState
    {
        public string name;
        public int layer;
        public bool enabled;
    }

    /// <summary>
    /// Plays named clips; playing one stops the others of its layer, blending adds one beside them.
    /// </summary>
    public class Animation : Behaviour, IEnumerable
    {
        private readonly List<AnimationState> states = new List<AnimationState>();

        public AnimationState this[string name]
        {
            get { return states.FirstOrDefault(x => x.name == name); }
        }

        public void AddClip(AnimationClip clip, string newName)
        {
            states.Add(new AnimationState { name = newName });
        }

        public bool Play(string animation)
        {
            AnimationState state = this[animation];
            if (state == null)
            {
                return false;
            }

            states.Where(x => x.layer == state.layer).ToList().ForEach(x => x.enabled = false);
            state.enabled = true;
            return true;
        }

        public AnimationState PlayQueued(string animation, QueueMode queue)
        {
            Play(animation);
            return this[animation];
        }

        public void Blend(string animation, float targetWeight, float fadeLength)
        {
            AnimationState state = this[animation];
            state.enabled = true;
        }

        public bool IsPlaying(string name)
        {
            AnimationState state = this[name];
            return state != null && state.enabled;
        }

        public IEnumerator GetEnumerator()
        {
            return states.ToList().GetEnumerator();
        }
    }

    public struct AnimatorStateInfo
    {
        private readonly string stateName;

        internal AnimatorStateInfo(string stateName)
        {
            this.stateName = stateName;
        }

        public bool IsName(string name)
        {
            return stateName == name;
        }
    }

    /// <summary>
    /// Layers of states from the controller that the scene gives; a state that was played goes back
    /// to its layer's first (idle) state after its length.
    /// </summary>
    public class Animator : Behaviour
    {
        private readonly Dictionary<int, List<KeyValuePair<string, float>>> layers = new Dictionary<int, List<KeyValuePair<string, float>>>();
        private readonly Dictionary<int, string> current = new Dictionary<int, string>();
        private readonly Dictionary<int, float> startTime = new Dictionary<int, float>();

        /// <summary>
        /// A state of the controller, with its length in seconds; the first of a layer is its idle.
        /// </summary>
        public void AddState(string stateName, float length, int layer = 0)
        {
            if (!layers.ContainsKey(layer))
            {
                layers[layer] = new List<KeyValuePair<string, float>>();
            }

            layers[layer].Add(new KeyValuePair<string, float>(stateName, length));
        }

        public void Play(string stateName, int layer)
        {
            current[layer] = stateName;
            startTime[layer] = Time.time;
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layer)
        {
            List<KeyValuePair<string, float>> states;
            if (!layers.TryGetValue(layer, out states) || states.Count == 0)
            {
                return new AnimatorStateInfo(null);
            }

            string stateName;
            if (current.TryGetValue(layer, out stateName))
            {
                float length = states.FirstOrDefault(x => x.Key == stateName).Value;
                if (Time.time - startTime[layer] < length)
                {
                    return new AnimatorStateInfo(stateName);
                }
            }

            return new AnimatorStateInfo(states[0].Key);
        }
    }

    /// <summary>
    /// Plays for its duration from Play, or until Stop.
    /// </summary>
    public class ParticleSystem : Component
    {
        private bool playing;
        private float playTime;

        /// <summary>
        /// The length of one run in seconds, as the scene sets it.
        /// </summary>
        public float duration = 1f;

        public bool isPlaying
        {
            get { return playing && Time.time - playTime < duration; }
        }

        public void Play(bool withChildren = true)
        {
            foreach (ParticleSystem system in withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this })
            {
                system.playing = true;
                system.playTime = Time.time;
            }
        }

        public void Stop(bool withChildren = true)
        {
            foreach (ParticleSystem system in withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this })
            {
                system.playing = false;
            }
        }
    }

    public class AudioClip : Object
    {
        public float length { get; private set; }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip { name = name, length = (float)lengthSamples / frequency };
        }
    }

    /// <summary>
    /// Plays a clip (looped or for its length) and one-shots; what it played can be read back.
    /// </summary>
    public class AudioSource : Behaviour
    {
        private bool playing;
        private float playTime;

        public AudioClip clip;
        public bool loop;
        public float volume = 1f;

        /// <summary>
        /// Every clip played as a one-shot, in order.
        /// </summary>
        public List<AudioClip> OneShots { get; private set; }

        public AudioSource()
        {
            OneShots = new List<AudioClip>();
        }

        public bool isPlaying
        {
            get { return playing && clip != null && Time.time >= playTime && (loop || Time.time < playTime + clip.length); }
        }

        public void Play()
        {
            PlayDelayed(0f);
        }

        public void PlayDelayed(float delay)
        {
            playing = true;
            playTime = Time.time + delay;
        }

        public void PlayOneShot(AudioClip oneShot)
        {
            OneShots.Add(oneShot);
        }

        public void Stop()
        {
            playing = false;
        }
    }

    /// <summary>
    /// A downloaded bundle of assets; there is none where no file is, nor while a bundle of the
    /// same file is still loaded.
    /// </summary>
    public class AssetBundle : Object
    {
        private static HashSet<string> loadedPaths = new HashSet<string>();
        private string path;

        public static AssetBundle CreateFromFile(string path)
        {
            if (!File.Exists(path) || !loadedPaths.Add(path))
            {
                return null;
            }

            return new AssetBundle { name = Path.GetFileNameWithoutExtension(path), path = path };
        }

        /// <summary>
        /// Releases the bundle; the assets already loaded from it stay.
        /// </summary>
        public void Unload(bool unloadAllLoadedObjects)
        {
            loadedPaths.Remove(path);
        }

        public Object[] LoadAllAssets()
        {
            return new Object[0];
        }
    }
}
