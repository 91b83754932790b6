// Plain stand-in for the OpenALDotNet sound library, which no package registry serves. It drives no
// sound device: it keeps each source's state, queued buffers and properties, and reads the files it
// is given, so that callers run as they would with sound.
using System;
using System.Collections.Generic;
using System.IO;
using AdvanceMath;

namespace OpenALDotNet
{
    public enum SourceState
    {
        Initial,
        Playing,
        Stopped
    }

    public static class OpenAudioLibrary
    {
        public static void AlutInit()
        {
        }
    }

    public struct Orientation
    {
        public Vector3D At;
        public Vector3D Up;

        public Orientation(Vector3D at, Vector3D up)
        {
            At = at;
            Up = up;
        }
    }

    public static class AudioListener
    {
        public static Vector3D Position;
        public static Vector3D Velocity;
        public static Orientation Orientation;
    }

    public class AudioBuffer
    {
        private readonly byte[] Data;

        private AudioBuffer(byte[] data)
        {
            Data = data;
        }

        public static AudioBuffer LoadFile(string filename)
        {
            return new AudioBuffer(File.ReadAllBytes(filename));
        }
    }

    public class AudioSource
    {
        private readonly Queue<AudioBuffer> Queued = new Queue<AudioBuffer>();

        public event EventHandler Stopped;
        public SourceState SourceState { get; private set; }
        public Vector3D Position;
        public Vector3D Velocity;
        public bool IsLooping;
        public float Gain = 1.0f;
        public float Pitch = 1.0f;

        public void EnqueueBuffer(AudioBuffer buffer)
        {
            Queued.Enqueue(buffer);
        }

        public void DequeueBuffer()
        {
            Queued.Dequeue();
        }

        public void Play()
        {
            SourceState = SourceState.Playing;
        }

        public void Stop()
        {
            bool wasPlaying = SourceState == SourceState.Playing;
            SourceState = SourceState.Stopped;
            if (wasPlaying && Stopped != null)
            {
                Stopped(this, EventArgs.Empty);
            }
        }
    }
}
