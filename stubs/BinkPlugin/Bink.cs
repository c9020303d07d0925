// Stand-in for the Bink video plugin (BinkPlugin.Bink): opens a .bk2/.bik file, reads its header (frame count,
// size, frame rate) and plays its frames against unscaled time, with looping and pausing. Nothing is decoded or
// drawn: scheduled draws are taken and dropped.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace BinkPlugin
{
    public class Bink
    {
        public enum BufferingTypes { StreamUntilResident = 0, PreloadAll = 1, StreamPreload = 2, Stream = 3 }

        public enum SoundTrackTypes { SndNone = 0, SndSimple = 1, SndLanguageOverride = 2, Snd51 = 3, Snd51LanguageOverride = 4, Snd71 = 5, Snd71LanguageOverride = 6 }

        public enum PlayStates { Playing = 0, Paused = 1, Gotoing = 2, Closed = 3 }

        public struct Info
        {
            public uint Width;
            public uint Height;
            public uint Frames;
            public uint FrameNum;
            public uint TotalFrames;
            public uint FrameRate;
            public uint FrameRateDiv;
            public uint LoopsRemaining;
            public uint ReadError;
            public uint TextureError;
            public uint SoundTracks;
            public uint NumTracksEnabled;
            public uint SoundDropOuts;
            public uint PlaybackState;
        }

        class Movie
        {
            public uint Width, Height, Frames, FpsNum, FpsDen;
            public uint Loops = 1, LoopsDone;
            public double StartTime, PausedAt = -1;
            public bool Closed;
        }

        static readonly Dictionary<long, Movie> _movies = new Dictionary<long, Movie>();
        static long _nextHandle;
        static string _error = string.Empty;

        public static void RegisterPlugin() { }

        public static string GetError() { return _error; }

        // The movie sits at the start of its own file, wherever it is read from.
        public static ulong GetFileOffset(string containerPath, string fileName) { return 0; }

        // Opens a Bink file by reading its header: signature (4), size (4), frames (4), largest frame (4),
        // unused (4), width (4), height (4), frame-rate numerator (4) and denominator (4).
        public static IntPtr Open(string name, SoundTrackTypes soundTrackType, int soundTrackStart, BufferingTypes bufferingType, ulong fileOffset)
        {
            try
            {
                using (var reader = new BinaryReader(File.OpenRead(name)))
                {
                    // The sound track and buffering arguments are ignored here, so no audio plays
                    // and nothing streams, where the real plugin uses them to set up the movie's
                    // sound and reading.
                    reader.BaseStream.Seek((long)fileOffset, SeekOrigin.Begin);
                    var sig = reader.ReadBytes(4);
                    if (sig.Length < 4 || !((sig[0] == 'B' && sig[1] == 'I' && sig[2] == 'K') || (sig[0] == 'K' && sig[1] == 'B' && sig[2] == '2')))
                    {
                        _error = "Not a Bink file: " + name;
                        return IntPtr.Zero;
                    }
                    reader.ReadUInt32();
                    var movie = new Movie { Frames = reader.ReadUInt32() };
                    reader.ReadUInt32();
                    reader.ReadUInt32();
                    movie.Width = reader.ReadUInt32();
                    movie.Height = reader.ReadUInt32();
                    movie.FpsNum = reader.ReadUInt32();
                    movie.FpsDen = Math.Max(1u, reader.ReadUInt32());
                    movie.StartTime = Time.unscaledTime;
                    _movies[++_nextHandle] = movie;
                    return new IntPtr(_nextHandle);
                }
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                _error = "Can't open file: " + name;
                return IntPtr.Zero;
            }
        }

        static Movie Get(IntPtr bink) { return _movies.TryGetValue(bink.ToInt64(), out var m) ? m : null; }

        public static void Close(IntPtr bink) { _movies.Remove(bink.ToInt64()); }

        // 0 plays forever.
        public static void Loop(IntPtr bink, uint loops)
        {
            var m = Get(bink);
            if (m != null) { m.Loops = loops; m.LoopsDone = 0; }
        }

        // Non-zero pauses, zero resumes.
        public static void Pause(IntPtr bink, int pause)
        {
            var m = Get(bink);
            if (m == null || m.Closed) return;
            double now = Time.unscaledTime;
            if (pause != 0 && m.PausedAt < 0) m.PausedAt = now;
            else if (pause == 0 && m.PausedAt >= 0) { m.StartTime += now - m.PausedAt; m.PausedAt = -1; }
        }

        // Jumps to a frame (1-based; 0 counts as the first).
        public static void Goto(IntPtr bink, uint frame, int flags)
        {
            // No seek is made and flags is ignored: the start time is set back so the clock-based
            // frame lands on the one asked for, and a movie that had finished plays again.
            var m = Get(bink);
            if (m == null) return;
            double now = m.PausedAt >= 0 ? m.PausedAt : Time.unscaledTime;
            m.StartTime = now - Math.Max(0, (int)frame - 1) * (double)m.FpsDen / Math.Max(1u, m.FpsNum);
            m.LoopsDone = 0;
            m.Closed = false;
        }

        public static void GetInfo(IntPtr bink, ref Info info)
        {
            var m = Get(bink);
            if (m == null) { info = new Info { PlaybackState = (uint)PlayStates.Closed }; return; }
            uint frame = 1;
            if (m.Frames > 0 && m.FpsNum > 0)
            {
                double now = m.PausedAt >= 0 ? m.PausedAt : Time.unscaledTime;
                // The frame comes only from elapsed unscaled time, not from decoding: at 30/1 fps,
                // 2.5 s gives 75 frames played; with 60 frames and Loops at 0 that is frame 16,
                // and with Loops at 1 the movie closes on frame 60.
                long played = (long)Math.Floor((now - m.StartTime) * m.FpsNum / m.FpsDen + 1e-6);
                long loops = played / m.Frames;
                if (m.Loops != 0 && loops >= m.Loops) { m.Closed = true; m.LoopsDone = m.Loops - 1; frame = m.Frames; }
                else { m.LoopsDone = (uint)loops; frame = (uint)(played % m.Frames) + 1; }
            }
            info = new Info
            {
                Width = m.Width, Height = m.Height, Frames = m.Frames, TotalFrames = m.Frames, FrameNum = frame,
                FrameRate = m.FpsNum, FrameRateDiv = m.FpsDen,
                LoopsRemaining = m.Loops == 0 ? 0 : m.Loops - m.LoopsDone,
                PlaybackState = (uint)(m.Closed ? PlayStates.Closed : m.PausedAt >= 0 ? PlayStates.Paused : PlayStates.Playing),
            };
        }

        // Nothing is drawn; the draw counts as scheduled while the movie is open.
        public static int ScheduleToTexture(IntPtr bink, float x0, float y0, float x1, float y1, int depth, IntPtr renderTargetTexture, uint renderTargetWidth, uint renderTargetHeight)
        {
            return Get(bink) != null ? 1 : 0;
        }

        public static void SetHdrSettings(IntPtr bink, int tonemap, float exposure, int outNits) { }

        public static void SetAlphaSettings(IntPtr bink, float alphaValue) { }

        public static void AllScheduled() { }

        public static void SetOverlayRenderBuffer(IntPtr renderBuffer, int width, int height) { }

        public static IntPtr GetUnityEventFunc() { return IntPtr.Zero; }
    }
}
