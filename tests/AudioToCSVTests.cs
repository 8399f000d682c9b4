using NAudio.Wave;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

namespace ConsoleApp1.Tests
{
    public class AudioToCSVTests : IDisposable
    {
        private static readonly string mp3 = Path.Combine(AppContext.BaseDirectory, "data", "tone.mp3");
        private readonly string folder = Directory.CreateTempSubdirectory("audiotocsv").FullName;

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        /** @brief - Writes song.wav as 32-bit float, frame i holding i on channel 0 and -i on channel 1 */
        private string WriteWav(int sampleRate, int channels, int frames)
        {
            string path = Path.Combine(folder, "song.wav");
            using (WaveFileWriter writer = new WaveFileWriter(path, WaveFormat.CreateIeeeFloatWaveFormat(sampleRate, channels)))
            {
                for (int i = 0; i < frames; i++)
                    for (int j = 0; j < channels; j++)
                        writer.WriteSample(j == 0 ? i : -i);
            }
            return path;
        }

        /** @brief - Reads the CSV of that name from the output folder, one array of values per line */
        private float[][] ReadCsv(string name)
        {
            return File.ReadAllLines(Path.Combine(folder, name)).Select(line => line.Split(';').Select(float.Parse).ToArray()).ToArray();
        }

        /** @brief - Checks that each channel holds the test tone: 0.5 on the left, 0.25 on the right */
        private static void AssertTone(float[][] lines, int count)
        {
            Assert.Equal(2, lines.Length);
            Assert.All(lines, line => Assert.Equal(count, line.Length));
            Assert.InRange(lines[0].Max(Math.Abs), 0.4f, 0.6f);
            Assert.InRange(lines[1].Max(Math.Abs), 0.15f, 0.35f);
        }

        /** @brief - Runs the built program with stdin redirected, so its closing ReadKey throws after the result */
        private string Run(params string[] args)
        {
            ProcessStartInfo info = new ProcessStartInfo("dotnet") { WorkingDirectory = folder, RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true };
            info.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "ConsoleApp1.dll"));
            foreach (string arg in args)
                info.ArgumentList.Add(arg);
            using (Process process = Process.Start(info))
            {
                string output = process.StandardOutput.ReadToEnd();
                process.StandardError.ReadToEnd();
                process.WaitForExit();
                return output.Trim();
            }
        }

        [Fact]
        public void WavWholeFile()
        {
            // 100 frames at 8000 Hz last 12.5 ms.
            Assert.Null(new AudioToCSV().LoadFromWav(WriteWav(8000, 2, 100), folder, "song", 0, 0));

            float[][] lines = ReadCsv("song_32_8000_2_1_12.csv");
            Assert.Equal(Enumerable.Range(0, 100).Select(i => (float)i), lines[0]);
            Assert.Equal(Enumerable.Range(0, 100).Select(i => (float)-i), lines[1]);
        }

        [Fact]
        public void WavRange()
        {
            // Bounds 101 and 201 become 100 and 200 ms, frames 4410 to 8820 inclusive at 44100 Hz.
            string wav = WriteWav(44100, 1, 11025);
            Assert.Null(new AudioToCSV().LoadFromWav(wav, folder, "song", 101, 201));

            float[][] lines = ReadCsv("song_32_44100_1_101_201.csv");
            Assert.Single(lines);
            Assert.Equal(Enumerable.Range(4410, 4411).Select(i => (float)i), lines[0]);

            // A start of 0 reads from the first frame.
            Assert.Null(new AudioToCSV().LoadFromWav(wav, folder, "song", 0, 101));
            Assert.Equal(Enumerable.Range(0, 4411).Select(i => (float)i), ReadCsv("song_32_44100_1_0_101.csv")[0]);
        }

        [Fact]
        public void Mp3WholeFile()
        {
            // tone.mp3 decodes to 14 frames of 576 samples at 22050 Hz: 365.7 ms.
            Assert.Null(new AudioToCSV().LoadFromMp3(mp3, folder, "tone", 0, 0));

            AssertTone(ReadCsv("tone_32_22050_2_1_365.csv"), 8064);
        }

        [Fact]
        public void Mp3Range()
        {
            // 100 ms to 200 ms at 22050 Hz: frames 2205 to 4410 inclusive.
            Assert.Null(new AudioToCSV().LoadFromMp3(mp3, folder, "tone", 101, 201));

            AssertTone(ReadCsv("tone_32_22050_2_101_201.csv"), 2206);

            // A start of 0 reads from the first frame: 101 ms is 2227 frames, inclusive of the end.
            Assert.Null(new AudioToCSV().LoadFromMp3(mp3, folder, "tone", 0, 101));
            AssertTone(ReadCsv("tone_32_22050_2_0_101.csv"), 2228);
        }

        [Fact]
        public void MainRules()
        {
            WriteWav(44100, 1, 11025);

            Assert.Equal("Successful", Run("song.wav", folder, "201", "101"));
            Assert.True(File.Exists(Path.Combine(folder, "song_32_44100_1_101_201.csv")));
            Assert.Equal("Unknown command", Run("song.wav", folder, "101"));
            Assert.Equal(Record.Exception(() => Convert.ToInt32("abc")).Message, Run("song.wav", folder, "abc", "201"));
        }

        [Fact]
        public void MissingInputIsReturned()
        {
            string missing = Path.Combine(folder, "missing");

            Assert.IsType<FileNotFoundException>(new AudioToCSV().LoadFromWav(missing + ".wav", folder, "missing", 0, 0));
            Assert.IsType<FileNotFoundException>(new AudioToCSV().LoadFromMp3(missing + ".mp3", folder, "missing", 0, 0));
            Assert.Empty(Directory.GetFiles(folder));
        }

        [Fact]
        public void RangePastTheEndIsReturned()
        {
            string wav = WriteWav(8000, 2, 100);

            Assert.NotNull(new AudioToCSV().LoadFromWav(wav, folder, "song", 1, 9000));
            Assert.NotNull(new AudioToCSV().LoadFromMp3(mp3, folder, "tone", 1, 9000));
            Assert.Equal(new[] { wav }, Directory.GetFiles(folder));
        }
    }
}
