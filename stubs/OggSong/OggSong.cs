// Stand-in for the OggSong class the game played its music with: an Ogg Vorbis song decoded by
// NVorbis and streamed through MonoGame's DynamicSoundEffectInstance.

using System;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using NVorbis;

/// <summary>
/// An Ogg Vorbis song streamed from an open stream. Buffers are decoded in BufferNeeded, which
/// MonoGame raises from the game loop, so the song advances only while the game runs.
/// </summary>
public sealed class OggSong : IDisposable
{
    /// <summary>
    /// Decoded buffers kept queued; with 100 ms each this covers several slow frames.
    /// </summary>
    private const int QueuedBuffers = 3;

    private const int BuffersPerSecond = 10;

    private readonly VorbisReader reader;
    private readonly DynamicSoundEffectInstance instance;
    private readonly bool seekable;
    private readonly float[] samples;
    private readonly byte[] pcm;

    /// <summary>
    /// Set when the decoder reached the end without Repeat; the song stops once the queued
    /// buffers have played.
    /// </summary>
    private bool ended;

    /// <summary>
    /// Opens the song. The stream must stay open for the song's life and is closed by Dispose;
    /// it must support seeking for Stop and Repeat to rewind.
    /// </summary>
    /// <param name="seekable">Whether <see cref="Position"/> may be set; when false, setting it
    /// is ignored.</param>
    public OggSong(Stream stream, bool seekable)
    {
        reader = new VorbisReader(stream, true);
        if (reader.Channels > 2)
        {
            reader.Dispose();
            throw new NotSupportedException("Only mono and stereo songs can be played.");
        }
        this.seekable = seekable;
        instance = new DynamicSoundEffectInstance(reader.SampleRate, reader.Channels == 1 ? AudioChannels.Mono : AudioChannels.Stereo);
        instance.BufferNeeded += OnBufferNeeded;
        samples = new float[reader.SampleRate / BuffersPerSecond * reader.Channels];
        pcm = new byte[samples.Length * 2];
    }

    /// <summary>
    /// Whether the song starts over when it reaches its end.
    /// </summary>
    public bool Repeat { get; set; }

    /// <summary>
    /// Volume from 0 to 1; values outside are clamped.
    /// </summary>
    public float Volume
    {
        get { return instance.Volume; }
        set { instance.Volume = MathHelper.Clamp(value, 0f, 1f); }
    }

    public SoundState State
    {
        get { return instance.State; }
    }

    /// <summary>
    /// The playback position in seconds. Reading gives the decoder's position, which runs ahead of
    /// what is heard by the queued buffers. Setting it seeks (if the song is seekable) and the
    /// song carries on from there, or starts there on the next Play if stopped.
    /// </summary>
    public float Position
    {
        get
        {
            return (float)reader.TimePosition.TotalSeconds;
        }
        set
        {
            if (!seekable)
            {
                return;
            }
            SoundState state = instance.State;
            // Stopping drops the buffers decoded before the seek.
            instance.Stop();
            reader.TimePosition = TimeSpan.FromSeconds(MathHelper.Clamp(value, 0f, (float)reader.TotalTime.TotalSeconds));
            ended = false;
            if (state != SoundState.Stopped)
            {
                Start();
                if (state == SoundState.Paused)
                {
                    instance.Pause();
                }
            }
        }
    }

    /// <summary>
    /// Plays from the current position: the start, unless stopped after a seek.
    /// </summary>
    public void Play()
    {
        if (instance.State == SoundState.Stopped)
        {
            Start();
        }
    }

    /// <summary>
    /// Stops and rewinds to the start.
    /// </summary>
    public void Stop()
    {
        instance.Stop();
        reader.TimePosition = TimeSpan.Zero;
        ended = false;
    }

    public void Pause()
    {
        instance.Pause();
    }

    public void Resume()
    {
        if (instance.State == SoundState.Paused)
        {
            instance.Resume();
        }
    }

    public void Dispose()
    {
        instance.BufferNeeded -= OnBufferNeeded;
        instance.Dispose();
        reader.Dispose();
    }

    private void Start()
    {
        ended = false;
        Fill();
        instance.Play();
    }

    private void OnBufferNeeded(object sender, EventArgs e)
    {
        if (ended && instance.PendingBufferCount == 0)
        {
            Stop();
            return;
        }
        Fill();
    }

    private void Fill()
    {
        while (!ended && instance.PendingBufferCount < QueuedBuffers)
        {
            int count = reader.ReadSamples(samples, 0, samples.Length);
            if (count == 0)
            {
                if (Repeat && reader.TotalSamples > 0)
                {
                    reader.TimePosition = TimeSpan.Zero;
                    continue;
                }
                ended = true;
                return;
            }

            for (int i = 0; i < count; i++)
            {
                short value = (short)(MathHelper.Clamp(samples[i], -1f, 1f) * short.MaxValue);
                pcm[i * 2] = (byte)value;
                pcm[i * 2 + 1] = (byte)(value >> 8);
            }
            instance.SubmitBuffer(pcm, 0, count * 2);
        }
    }
}
