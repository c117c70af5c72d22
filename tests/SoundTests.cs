/*
 * Checks MP3 decoding and WAV trimming through Program.Main. Each test writes 16-bit mono WAV
 * files of random bytes, so every second holds sampleRate times 2 bytes. Trims go through
 * runWithin, so a trim that never ends fails after ten seconds instead of hanging. Afterwards the
 * test waits for the static uploadPercent on soundProcessing to read 0 again.
 */
using System;
using System.IO;
using System.Threading;
using NAudio.Wave;
using okulZili.utils;
using Xunit;

namespace okulZili.Tests
{
    public class SoundTests : ProgramTest
    {
        static void makeWav(string path, int sampleRate, int seconds)
        {
            using (WaveFileWriter writer = new WaveFileWriter(path, new WaveFormat(sampleRate, 16, 1)))
            {
                // For example, 22050 Hz for 3 s gives 132300 bytes, and the fixed seed makes the
                // data the same on every run.
                byte[] data = new byte[sampleRate * 2 * seconds];
                new Random(1).NextBytes(data);
                writer.Write(data, 0, data.Length);
            }
        }

        /// <summary>
        /// Runs a trim, waits for its progress worker to finish, and returns the printed result.
        /// </summary>
        string trim(params string[] args)
        {
            (int code, string output) = runWithin(10, args);
            Assert.Equal(0, code);
            // Polls for up to 5 s for uploadPercent to read 0, which the failure message links to
            // progress having reached 100.
            Assert.True(SpinWait.SpinUntil(() => soundProcessing.uploadPercent == 0, 5000), "the progress never reached 100");
            string[] lines = output.Split('\n', StringSplitOptions.RemoveEmptyEntries);
            // Progress lines end in %, so the result is the first line that does not.
            return Array.Find(lines, line => !line.EndsWith("%"));
        }

        [Fact]
        public void Mp3ToWavDecodesTheAnnouncement()
        {
            Assert.Equal((0, "1\n"), run("mp3towav", Path.Combine(AppContext.BaseDirectory, "data", "tone.mp3"), "tone.wav"));
            using (WaveFileReader reader = new WaveFileReader("tone.wav"))
            {
                // The decoded file must be 44.1 kHz 16-bit stereo, about one second long, and
                // contain some non-zero bytes.
                Assert.Equal(new WaveFormat(44100, 16, 2), reader.WaveFormat);
                Assert.InRange(reader.TotalTime.TotalSeconds, 0.9, 1.2);
                byte[] pcm = new byte[reader.Length];
                reader.ReadExactly(pcm);
                Assert.Contains(pcm, value => value != 0);
            }

            File.WriteAllText("notes.mp3", "not an MP3");
            // A file that is not MP3 prints 0, while the exit code stays 0.
            Assert.Equal((0, "0\n"), run("mp3towav", "notes.mp3", "notes.wav"));
        }

        [Fact]
        public void TrimCutsFromStartToLength()
        {
            makeWav("in.wav", 22050, 3);

            Assert.Equal("1", trim("trim", "in.wav", "out.wav", "00:00:01", "00:00:02"));
            using (WaveFileReader reader = new WaveFileReader("out.wav"))
            {
                Assert.Equal(new WaveFormat(22050, 16, 1), reader.WaveFormat);
                // Cutting from 1 s for 2 s in a 3 s file stops exactly at the end, leaving 1 s.
                Assert.Equal(TimeSpan.FromSeconds(1), reader.TotalTime);
            }

            Assert.Equal("1", trim("trim", "in.wav", "out.wav", "00:00:02", "00:00:01"));
        }

        [Fact]
        public void TrimOfACutShortFileEndsWhereItsDataEnds()
        {
            makeWav("in.wav", 22050, 3);
            byte[] bytes = File.ReadAllBytes("in.wav");
            // Drops the last 44100 bytes, one second at 22050 Hz 16-bit mono, while the header
            // still gives the original data size.
            File.WriteAllBytes("in.wav", bytes[..^44100]);

            Assert.Equal("1", trim("trim", "in.wav", "out.wav", "00:00:00", "00:00:02.5"));
            using (WaveFileReader reader = new WaveFileReader("out.wav"))
            {
                // The 2.5 s request yields 2 s, the data actually present after the cut.
                Assert.Equal(TimeSpan.FromSeconds(2), reader.TotalTime);
            }
        }

        [Fact]
        public void TrimPastTheEndGivesZero()
        {
            makeWav("in.wav", 22050, 3);

            // Start 1 s plus length 3.5 s runs past the 3 s end, so the result is 0 and no output
            // file is written.
            Assert.Equal("0", trim("trim", "in.wav", "out.wav", "00:00:01", "00:00:03.5"));
            Assert.False(File.Exists("out.wav"));
        }

        [Fact]
        public void TrimToTheEndAt22050BytesPerSecondEnds()
        {
            // 11025 Hz 16-bit mono is 22050 bytes per second. A trim from 0 over the full 3 s must
            // finish and keep all of it.
            makeWav("in.wav", 11025, 3);

            Assert.Equal("1", trim("trim", "in.wav", "out.wav", "00:00:00", "00:00:03"));
            using (WaveFileReader reader = new WaveFileReader("out.wav"))
            {
                Assert.Equal(TimeSpan.FromSeconds(3), reader.TotalTime);
            }
        }
    }
}
