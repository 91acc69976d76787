// Stands in for Plugin.AudioRecorder: the headless phone's microphone records silence into a WAV file in a temp folder.
using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;

namespace Plugin.AudioRecorder
{
    public class AudioRecorderService
    {
        const int SampleRate = 8000;
        TaskCompletionSource<string> recordTask;
        Stopwatch clock;

        /// <summary>
        /// StopRecordingOnSilence and AudioSilenceTimeout are never read, so only TotalAudioTimeout
        /// or StopRecording ends a recording; the real plugin also stops after that much silence.
        /// </summary>
        public bool StopRecordingOnSilence { get; set; } = true;
        public TimeSpan AudioSilenceTimeout { get; set; } = TimeSpan.FromSeconds(2);
        public bool StopRecordingAfterTimeout { get; set; } = true;
        public TimeSpan TotalAudioTimeout { get; set; } = TimeSpan.FromSeconds(30);
        public bool IsRecording => recordTask != null;
        public string FilePath { get; set; }

        public Task<Task<string>> StartRecording()
        {
            if (IsRecording) throw new InvalidOperationException("Already recording");
            if (FilePath == null) FilePath = Path.Combine(Path.GetTempPath(), "ZALTALIA", "Audio", "ARS_recording_" + Guid.NewGuid().ToString("N") + ".wav");
            var task = recordTask = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);
            clock = Stopwatch.StartNew();
            if (StopRecordingAfterTimeout)
                Task.Delay(TotalAudioTimeout).ContinueWith(_ => { if (recordTask == task) Stop(); });
            return Task.FromResult(task.Task);
        }

        public Task StopRecording(bool continueProcessing = true)
        {
            Stop();
            return Task.CompletedTask;
        }

        public string GetAudioFilePath() => FilePath;

        void Stop()
        {
            var task = System.Threading.Interlocked.Exchange(ref recordTask, null);
            if (task == null) return;
            var elapsed = clock.Elapsed < TotalAudioTimeout || !StopRecordingAfterTimeout ? clock.Elapsed : TotalAudioTimeout;
            var samples = (int)(Math.Max(elapsed.TotalSeconds, 0.1) * SampleRate);
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
            using (var w = new BinaryWriter(File.Create(FilePath)))
            {
                w.Write("RIFF"u8); w.Write(36 + samples * 2); w.Write("WAVE"u8);
                w.Write("fmt "u8); w.Write(16); w.Write((short)1); w.Write((short)1); w.Write(SampleRate); w.Write(SampleRate * 2); w.Write((short)2); w.Write((short)16);
                w.Write("data"u8); w.Write(samples * 2); w.Write(new byte[samples * 2]);
            }
            task.TrySetResult(FilePath);
        }
    }
}
