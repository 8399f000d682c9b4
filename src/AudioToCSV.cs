using NAudio.Wave;
using System;
using System.Collections.Generic;
using System.IO;

namespace ConsoleApp1
{
    internal class AudioToCSV
    {
        private WaveFileReader wavefr;
        private Mp3FileReader mpfr;
        private List<float[]> samples;
        private float[] mp3Samples;

        /**
         * @brief - Loads data from file into memory
         * @param - fileName - name of input file
         * @param - filePath - path for output csv file
         * @param - file - csv file name
         * @param - start - start of chunk
         * @param - end - end of chunk
         * @return of function - System::Exception
         */
        public Exception LoadFromWav(string fileName, string filePath, string file, int start, int end)
        {
            try
            {
                wavefr = new WaveFileReader(fileName);
                samples = new List<float[]>();
            }
            catch (Exception exc)
            {
                return exc;
            }

            while (true)
            {
                // Each frame holds one float per channel; a null frame marks the end of the file.
                float[] currentSamples;

                try
                {
                    currentSamples = wavefr.ReadNextSampleFrame();
                }
                catch (Exception exc)
                {
                    wavefr.Dispose();
                    return exc;
                }
                if (currentSamples == null)
                {
                    break;
                }

                samples.Add(currentSamples);
            }
            wavefr.Dispose();

            // Both bounds arrive shifted down by one, so a whole-file call with 0 and 0 reaches
            // saveCsv as -1 and -1, and a range 1..3 becomes 0..2 ms.
            return saveCsv(filePath, file, start - 1, end - 1);
        }


        /**
         * @brief - Saves data from samples array into csv file
         * @param - filePath - path for output csv file
         * @param - file - csv file name
         * @param - start - start of chunk
         * @param - end - end of chunk
         * @return of function - System::Exception
         */
        private Exception saveCsv(string filePath, string file, int start, int end)
        {
            int modStart, modEnd;
            List<List<object>> sampleLines = new List<List<object>>();

            // The pair -1, -1 means "whole recording"; any other pair is read as a range in
            // milliseconds.
            if ((end == -1) && (start == -1))
            {
                modStart = 1;
                modEnd = Convert.ToInt32(wavefr.SampleCount * 1000 / wavefr.WaveFormat.SampleRate);

                end = Convert.ToInt32(wavefr.SampleCount - 1);
                start = 0;
            }
            else
            {
                modStart = start + 1;
                modEnd = end + 1;

                // A millisecond maps to SampleRate * ms / 1000 frames; at 44100 Hz start 10 maps
                // to frame 441.
                start = Convert.ToInt32((long)wavefr.WaveFormat.SampleRate * Math.Max(start, 0) / 1000);
                end = Convert.ToInt32((long)wavefr.WaveFormat.SampleRate * end / 1000);
            }

            for (int i = 0; i < wavefr.WaveFormat.Channels; i++)
                sampleLines.Add(new List<object>());

            try
            {
                // The range is inclusive of end, and an index past the frames read throws, which
                // is returned as the result rather than written.
                for (int i = start; i <= end; i++)
                {
                    for (int j = 0; j < wavefr.WaveFormat.Channels; j++)
                    {
                        sampleLines[j].Add(samples[i][j]);
                    }
                }
            }
            catch (Exception exc)
            {
                return exc;
            }

            // The output name encodes bits per sample, sample rate, channel count and the range,
            // for example name_16_44100_2_1_2000.csv.
            using (StreamWriter sw = new StreamWriter(new FileStream(filePath + Path.DirectorySeparatorChar + file + "_" + wavefr.WaveFormat.BitsPerSample.ToString() + "_" + wavefr.WaveFormat.SampleRate + "_" + wavefr.WaveFormat.Channels.ToString() + "_" + modStart.ToString() + "_" + modEnd.ToString() + ".csv", FileMode.Create, FileAccess.Write)))
            {
                // One CSV line per channel, with values separated by semicolons.
                foreach (List<object> lst in sampleLines)
                    sw.WriteLine(String.Join(";", lst));
            }

            return null;
        }


        /**
         * @brief - Saves mp3 data from samples array into csv file
         * @param - filePath - path for output csv file
         * @param - file - csv file name
         * @param - start - start of chunk
         * @param - end - end of chunk
         * @return of function - System::Exception
         */
        private Exception saveMp3Csv(string filePath, string file, int start, int end)
        {
            int modStart, modEnd;
            List<List<object>> sampleLines = new List<List<object>>();

            if (end == -1 && start == -1)
            {
                end = mp3Samples.Length - 1;
                start = 0;

                modStart = 1;
                // mp3Samples holds interleaved values for all channels.
                modEnd = Convert.ToInt32((long)mp3Samples.Length / mpfr.WaveFormat.Channels * 1000 / mpfr.WaveFormat.SampleRate);
            }
            else
            {
                modStart = start + 1;
                modEnd = end + 1;

                // Samples are interleaved, so a millisecond offset is scaled by both frames per
                // millisecond and the channel count to give an array index.
                start = Convert.ToInt32((long)mpfr.WaveFormat.SampleRate * Math.Max(start, 0) / 1000) * mpfr.WaveFormat.Channels;
                // end is measured from the already scaled start, so the span covers (modEnd -
                // modStart) milliseconds of interleaved values.
                end = start + Convert.ToInt32((long)mpfr.WaveFormat.SampleRate * (modEnd - modStart) / 1000) * mpfr.WaveFormat.Channels;
            }

            for (int i = 0; i < mpfr.WaveFormat.Channels; i++)
                sampleLines.Add(new List<object>());

            try
            {
                // i advances inside the inner loop, one value per channel, so each pass takes one
                // whole frame and deals its values to the channel lists in order.
                for (int i = start; i <= end;)
                {
                    for (int j = 0; j < mpfr.WaveFormat.Channels; j++)
                    {
                        sampleLines[j].Add(mp3Samples[i++]);
                    }

                }
            }
            catch (Exception exc)
            {
                return exc;
            }

            using (StreamWriter sw = new StreamWriter(new FileStream(filePath + Path.DirectorySeparatorChar + file + "_" + mpfr.WaveFormat.BitsPerSample.ToString() + "_" + mpfr.WaveFormat.SampleRate + "_" + mpfr.WaveFormat.Channels.ToString() + "_" + modStart.ToString() + "_" + modEnd.ToString() + ".csv", FileMode.Create, FileAccess.Write)))
            {
                foreach (List<object> lst in sampleLines)
                    sw.WriteLine(String.Join(";", lst));
            }

            return null;
        }


        /**
         * @brief - Loads data from mp3 file into memory
         * @param - fileName - name of input file
         * @param - filePath - path for output csv file
         * @param - file - csv file name
         * @param - start - start of chunk
         * @param - end - end of chunk
         * @return of function - System::Exception
         */
        public Exception LoadFromMp3(string fileName, string filePath, string file, int start, int end)
        {
            int numSamplesRead;

            try
            {
                mpfr = new Mp3FileReader(fileName);
                var sampleProvider = mpfr.ToSampleProvider();
                // The buffer is sized from the reader's byte length and trimmed below to the count
                // actually read.
                mp3Samples = new float[mpfr.Length];
                numSamplesRead = sampleProvider.Read(mp3Samples, 0, mp3Samples.Length);
                mpfr.Dispose();
            }
            catch (Exception exc)
            {
                mpfr?.Dispose();
                return exc;
            }

            // Trimming keeps the whole-file branch from reading past the decoded samples into
            // unused zeroed slots.
            Array.Resize(ref mp3Samples, numSamplesRead);
            // As with WAV, 0 and 0 become -1 and -1, which selects the whole recording.
            return saveMp3Csv(filePath, file, start - 1, end - 1);
        }
    }
}
