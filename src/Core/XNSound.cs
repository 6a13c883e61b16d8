using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;

namespace Core
{
    /// <summary>
    /// Sound effects: fire-and-forget plays, and pools of instances registered by key for sounds
    /// a caller keeps hold of so that repeated triggers do not stack.
    /// </summary>
    public static class XNSound
    {
        /// <summary>
        /// Half the 1280-wide layout: an emitter this far to one side of the listener pans fully
        /// to that side, and beyond it the sound starts to fade.
        /// </summary>
        private const float HalfScreenWidth = 640f;

        /// <summary>
        /// Distance at which a positioned sound has faded to silence: one screen width.
        /// </summary>
        private const float SilentDistance = 1280f;

        /// <summary>
        /// Per key, one pool of instances per variant.
        /// </summary>
        private static readonly Dictionary<string, SoundEffectInstance[][]> pools = new Dictionary<string, SoundEffectInstance[][]>();

        /// <summary>
        /// Empties the registry, disposing the pooled instances.
        /// </summary>
        public static void Initialise()
        {
            foreach (SoundEffectInstance[][] variants in pools.Values)
            {
                foreach (SoundEffectInstance[] pool in variants)
                {
                    foreach (SoundEffectInstance instance in pool)
                    {
                        instance.Dispose();
                    }
                }
            }
            pools.Clear();
        }

        /// <summary>
        /// Registers count instances of effect under key.
        /// </summary>
        public static void AddInstance(string key, SoundEffect effect, int count)
        {
            AddInstance(key, new SoundEffect[] { effect }, count);
        }

        /// <summary>
        /// Registers a group of variants under one key, count instances of each, for
        /// <see cref="PlayVariantIfFinished"/> to pick from. The array itself is not kept.
        /// </summary>
        public static void AddInstance(string key, SoundEffect[] variants, int count)
        {
            SoundEffectInstance[][] pool = new SoundEffectInstance[variants.Length][];
            for (int v = 0; v < variants.Length; v++)
            {
                pool[v] = new SoundEffectInstance[count];
                for (int i = 0; i < count; i++)
                {
                    pool[v][i] = variants[v].CreateInstance();
                }
            }
            pools[key] = pool;
        }

        public static void Play(SoundEffect sound)
        {
            sound.Play(ClampVolume(1f), 0f, 0f);
        }

        public static void Play(SoundEffect sound, float volume, float pitch, float pan)
        {
            sound.Play(ClampVolume(volume), ClampUnit(pitch), ClampUnit(pan));
        }

        /// <summary>
        /// Plays a sound from position as heard at listener: panned to the emitter's side and
        /// quieter with distance.
        /// </summary>
        public static void Play(SoundEffect sound, float volume, float pitch, Vector2 position, Vector2 listener)
        {
            float pan;
            volume = Place(volume, position, listener, out pan);
            if (volume > 0f)
            {
                sound.Play(volume, ClampUnit(pitch), pan);
            }
        }

        /// <summary>
        /// Plays an instance the caller owns, such as a looping footstep, with these settings.
        /// </summary>
        public static void Play(SoundEffectInstance instance, float volume, float pitch, float pan)
        {
            instance.Volume = ClampVolume(volume);
            instance.Pitch = ClampUnit(pitch);
            instance.Pan = ClampUnit(pan);
            instance.Play();
        }

        /// <summary>
        /// Returns current untouched while it is still playing or paused. Otherwise plays a free
        /// pooled instance of key, positioned as in the positional Play, and returns it for the
        /// caller to pass back next time. An unregistered key, or a pool with no free instance,
        /// plays nothing and returns current.
        /// </summary>
        public static SoundEffectInstance PlayIfFinished(SoundEffectInstance current, string key, float volume, float pitch, Vector2 position, Vector2 listener)
        {
            SoundEffectInstance[][] variants;
            if (IsBusy(current) || !pools.TryGetValue(key, out variants))
            {
                return current;
            }
            return PlayFree(current, variants[0], volume, pitch, position, listener);
        }

        /// <summary>
        /// As <see cref="PlayIfFinished"/>, with a variant of the key's group picked at random.
        /// </summary>
        public static SoundEffectInstance PlayVariantIfFinished(SoundEffectInstance current, string key, float volume, float pitch, Vector2 position, Vector2 listener)
        {
            SoundEffectInstance[][] variants;
            if (IsBusy(current) || !pools.TryGetValue(key, out variants))
            {
                return current;
            }
            return PlayFree(current, variants[XNMath.Random.Next(variants.Length)], volume, pitch, position, listener);
        }

        private static bool IsBusy(SoundEffectInstance instance)
        {
            return instance != null && !instance.IsDisposed && instance.State != SoundState.Stopped;
        }

        private static SoundEffectInstance PlayFree(SoundEffectInstance current, SoundEffectInstance[] pool, float volume, float pitch, Vector2 position, Vector2 listener)
        {
            foreach (SoundEffectInstance instance in pool)
            {
                if (instance.State == SoundState.Stopped)
                {
                    float pan;
                    instance.Volume = Place(volume, position, listener, out pan);
                    instance.Pitch = ClampUnit(pitch);
                    instance.Pan = pan;
                    instance.Play();
                    return instance;
                }
            }
            return current;
        }

        /// <summary>
        /// The volume heard at listener from position, with the pan towards the emitter's side.
        /// Within half a screen the volume is kept; it then fades to silence at a screen width.
        /// </summary>
        private static float Place(float volume, Vector2 position, Vector2 listener, out float pan)
        {
            pan = MathHelper.Clamp((position.X - listener.X) / HalfScreenWidth, -1f, 1f);
            float distance = Vector2.Distance(position, listener);
            float fade = MathHelper.Clamp((SilentDistance - distance) / (SilentDistance - HalfScreenWidth), 0f, 1f);
            return ClampVolume(volume) * fade;
        }

        /// <summary>
        /// Every volume played passes through here, so the player's effects volume from the
        /// settings scales each sound.
        /// </summary>
        private static float ClampVolume(float volume)
        {
            return MathHelper.Clamp(volume, 0f, 1f) * SettingsStorage.Settings.SfxVolume;
        }

        // MonoGame throws for pitch or pan outside -1..1, and callers add random variations.
        private static float ClampUnit(float value)
        {
            return MathHelper.Clamp(value, -1f, 1f);
        }
    }
}
