/*
 * A static OpenAL wrapper that loads WAV files into buffers and plays them through fixed pools of
 * sources. Init must run first, because it starts ALUT, sets the listener and creates the empty
 * lists that the other methods index. LoadWav appends a buffer and maps its bare file name to the
 * buffer's index. AddSourceGroup appends a run of new sources and returns the group's index.
 * PlaySound picks a free source in a group round-robin, takes over a busy one when none is free,
 * and returns the global source id that StopSound takes.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using OpenALDotNet;
using AdvanceMath;
using System.IO;

namespace EvdeFen
{
    /// <summary>
    /// One pool of sources. Ids are indices into the global Source list, and curId is the position
    /// in Ids last handed out, where the round-robin search resumes.
    /// </summary>
    public class SourceGroup
    {
        public int curId;
        public int[] Ids;
    }

    public class SoundEngine
    {
        private static string Path;
        private static List<AudioBuffer> Buffer;
        /// <summary>
        /// Runs parallel to Source and holds the buffer index last queued on each source, or -1 if
        /// none has been queued yet.
        /// </summary>
        private static List<int> SourceAssignment;
        private static List<AudioSource> Source;
        private static List<SourceGroup> SourceGroup;
        private static bool IsEnabled = true;
        /// <summary>
        /// Maps a file name without its folder part to its Buffer index. Loading the same name
        /// again overwrites the entry.
        /// </summary>
        private static Dictionary<string, int> BufferByName;

        public static void Init(string path)
        {
            OpenAudioLibrary.AlutInit();
            InitListener();
            Source = new List<AudioSource>();
            SourceGroup = new List<SourceGroup>();
            SourceAssignment = new List<int>();
            InitBuffer(path);
        }

        public static void InitListener()
        {
            AudioListener.Position = new Vector3D(0, 0, 0);
            AudioListener.Velocity = new Vector3D(0, 0, 0);
            AudioListener.Orientation = new Orientation(new Vector3D(1, 1, 0), new Vector3D(0, 1, 0));
        }

        public static void InitBuffer(string path)
        {
            Path = path;
            Buffer = new List<AudioBuffer>();
            BufferByName = new Dictionary<string, int>();
        }

        /// <summary>
        /// Replaces the source at an existing index, so the list must already hold that slot.
        /// </summary>
        private static void InitSource(int id)
        {
            Source[id] = new AudioSource();
            Source[id].Stopped += new EventHandler(Source_Stopped);
            Source[id].Position = new Vector3D(0, 0, 0);
            Source[id].Velocity = new Vector3D(0, 0, 0);
        }

        public static void Enabled(bool enabled)
        {
            IsEnabled = enabled;
        }

        public static int AddSourceGroup(int numSources)
        {
            SourceGroup sg = new SourceGroup();
            sg.curId = 0;
            sg.Ids = new int[numSources];
            // New ids continue after the sources of earlier groups, so groups never share a
            // source. For example, a first group of 4 gets ids 0 to 3 and a following group of 2
            // gets 4 and 5.
            int idStart = Source.Count;
            for (int i = 0; i < numSources; i++)
            {
                int id = idStart + i;
                sg.Ids[i] = id;
                SourceAssignment.Add(-1);
                Source.Add(new AudioSource());
                Source[id].Stopped += new EventHandler(Source_Stopped);
                Source[id].Position = new Vector3D(0, 0, 0);
                Source[id].Velocity = new Vector3D(0, 0, 0);
            }
            SourceGroup.Add(sg);
            return SourceGroup.Count - 1;
        }

        public static int LoadWav(string filename)
        {
            // Path is prepended as it is, so it must end with its own separator.
            if (!File.Exists(Path + filename))
            {
                throw new Exception("Sound file " + filename + " not found.");
            }
            Buffer.Add(AudioBuffer.LoadFile(Path + filename));
            // Only the part after the last backslash becomes the key, so a file loaded as
            // "sfx\hit.wav" is later played as "hit.wav".
            string[] split = filename.Split('\\');
            filename = split[split.Length - 1];
            int id = Buffer.Count - 1;
            BufferByName[filename] = id;
            return id;
        }

        public static bool HasBuffer(string filename)
        {
            return BufferByName.ContainsKey(filename);
        }

        public static int PlaySound(int sourceGroupId, string filename)
        {
            // Indexing the dictionary throws when the name was never loaded; HasBuffer checks for
            // this first.
            int soundHandle = BufferByName[filename];
            return PlaySound(sourceGroupId, soundHandle, false, 1.0f);
        }

        public static int PlaySound(int sourceGroupId, string filename, bool doLoop)
        {
            int soundHandle = BufferByName[filename];
            return PlaySound(sourceGroupId, soundHandle, doLoop, 1.0f);
        }

        public static int PlaySound(int sourceGroupId, string filename, bool doLoop, float gain)
        {
            int soundHandle = BufferByName[filename];
            return PlaySound(sourceGroupId, soundHandle, doLoop, gain);
        }

        public static int PlaySound(int sourceGroupId, int soundHandle)
        {
            return PlaySound(sourceGroupId, soundHandle, false, 1.0f);
        }

        public static int PlaySound(int sourceGroupId, int soundHandle, bool doLoop)
        {
            return PlaySound(sourceGroupId, soundHandle, doLoop, 1.0f);
        }

        public static int PlaySound(int sourceGroupId, int soundHandle, bool doLoop, float gain)
        {
            return PlaySound(sourceGroupId, soundHandle, doLoop, gain, 1.0f);
        }

        public static int PlaySound(int sourceGroupId, int soundHandle, bool doLoop, float gain, float pitch)
        {
            // When sound is disabled, -1 is returned instead of a source id.
            if (!IsEnabled)
            {
                return -1;
            }

            SourceGroup sg = SourceGroup[sourceGroupId];

            bool ok = false;
            bool failed = false;
            int fails = 0;
            int startId = sg.curId;

            int id = -1;
            // The scan starts after curId. A source is free if it never held a buffer or has
            // stopped. Each busy source adds one fail, so once all Ids.Count sources are busy the
            // scan gives up. For example, with 3 ids and curId 0, positions 1, 2 and 0 are checked
            // in that order.
            while (!ok && !failed)
            {
                sg.curId = ((sg.curId + 1) % sg.Ids.Count());
                id = sg.Ids[sg.curId];
                if (SourceAssignment[id] == -1 || Source[id].SourceState == SourceState.Stopped)
                {
                    ok = true;
                }
                else
                {
                    fails++;
                }

                if (fails == sg.Ids.Count())
                {
                    failed = true;
                }
            }
            // When every source is busy, the first one tried (right after the starting position)
            // is stopped and reused, and curId stays there.
            if (failed)
            {
                sg.curId = ((startId + 1) % sg.Ids.Count());
                id = sg.Ids[sg.curId];
                Source[id].Stop();
            }

            // Buffers are swapped only when the source last held a different sound. Replaying the
            // same sound keeps its queued buffer.
            if (SourceAssignment[id] != soundHandle)
            {
                if (SourceAssignment[id] != -1)
                {
                    Source[id].DequeueBuffer();
                }

                Source[id].EnqueueBuffer(Buffer[soundHandle]);
            }

            SourceAssignment[id] = soundHandle;
            Source[id].IsLooping = doLoop;
            Source[id].Gain = gain;
            Source[id].Pitch = pitch;
            Source[id].Play();

            return id;
        }

        public static void StopSounds()
        {
            if (!IsEnabled)
            {
                return;
            }
            for (int i = 0; i < Source.Count; i++)
            {
                Source[i].Stop();
            }
        }

        /// <summary>
        /// The id must be a value PlaySound returned.
        /// </summary>
        public static void StopSound(int id, int soundHandle)
        {
            if (!IsEnabled)
            {
                return;
            }
            Source[id].Stop();
        }

        /// <summary>
        /// Stops every source in the group, whether playing or not.
        /// </summary>
        public static void StopSoundGroup(int soundGroupId)
        {
            if (!IsEnabled)
            {
                return;
            }
            for (int i = 0; i < SourceGroup[soundGroupId].Ids.Count(); i++)
            {
                Source[SourceGroup[soundGroupId].Ids[i]].Stop();
            }
        }

        private static void Source_Stopped(object sender, EventArgs e)
        {
        }
    }
}
