/*
 * Converts MP3 files to WAV and trims WAV files with NAudio, reporting trim progress through the
 * static uploadPercent. Start runs Worker on a new thread. Worker raises Progress every 100 ms
 * until uploadPercent reaches 100, then resets it to 0. trimWavFile always ends by setting it to
 * 100, which stops the worker. Because the field is static, every instance reads and writes the
 * same progress.
 */
using System;
using System.Linq;
using System.Threading;

namespace okulZili.utils
{
    class soundProcessing
    {
       public static int uploadPercent = 0;

        public delegate void ProgressDelegate(string message, int percent);
        public event ProgressDelegate Progress;

        Thread workerThread = null;

        /// <summary>
        /// Only one worker runs per instance. workerThread is never cleared, so a later Start on the same
        /// instance does nothing.
        /// </summary>
        public void Start()
        {
            if (workerThread == null)
            {
                workerThread = new Thread(Worker);
                workerThread.Start();
            }
        }
        private void Worker()
        {

            // Progress handlers run on this worker thread.
            while (uploadPercent < 100)
            {
                Thread.Sleep(100);
                   Progress("", uploadPercent);
            }

           uploadPercent = 0;
        }


        /// <summary>
        /// Returns 1 once the MP3 has been decoded to PCM and written as a WAV file, and 0 on any
        /// exception.
        /// </summary>
        public int NAudioMp3ToWav(String mp3File, String outwavFile)
        {
            int result = 0;
            try
            {
                using (var mp3 = new NAudio.Wave.Mp3FileReader(mp3File))
                {
                    using (var pcm = NAudio.Wave.WaveFormatConversionStream.CreatePcmStream(mp3))
                    {
                        NAudio.Wave.WaveFileWriter.CreateWaveFile(outwavFile, pcm);

                    }
                }
                result = 1;
            }

            catch (Exception)
            {
                result = 0;
            }
            return result;

        }
        
        public int trimWavFile(string inPath, string outPath, TimeSpan cutFromStart, TimeSpan timeLenght)
        {
            try { 
                using NAudio.Wave.WaveFileReader ControlReader = new NAudio.Wave.WaveFileReader(inPath);
                // A file shorter than the requested length is rejected with 0 before anything is
                // written. If the file cannot even be opened here, the error is ignored and the
                // second attempt fails instead.
                if (ControlReader.TotalTime < timeLenght)
                {
                    uploadPercent = 100;
                    return 0;
                }
            }
            catch (Exception)
            {
            }

            try
            {
                using (NAudio.Wave.WaveFileReader reader = new NAudio.Wave.WaveFileReader(inPath))
                {
                    using (NAudio.Wave.WaveFileWriter writer = new NAudio.Wave.WaveFileWriter(outPath, reader.WaveFormat))
                    {
                        // For example, 22050 bytes per second gives 22.05 bytes per ms.
                        float bytesPerMillisecond = reader.WaveFormat.AverageBytesPerSecond / 1000.0f;

                        // The cast truncates the milliseconds before the multiply, and the result
                        // is then rounded down to whole sample blocks: 1500 ms at 22.05 gives
                        // 33075, which becomes 33074 with BlockAlign 2.
                        var startPos = (int)cutFromStart.TotalMilliseconds * bytesPerMillisecond;
                        startPos = startPos - startPos % reader.WaveFormat.BlockAlign;

                        // The end is measured from the start of the data, not from startPos, so
                        // the copied span is endPos minus startPos.
                        var endBytes = (int)timeLenght.TotalMilliseconds * bytesPerMillisecond;
                        var endPos = endBytes;

                        double kontrol = reader.TotalTime.TotalMilliseconds - timeLenght.TotalMilliseconds;

                        // When less than a second of audio lies past the end point in a 22050
                        // byte-per-second file, the end moves one ms later: 3000 ms gives 3001 ×
                        // 22.05 = 66172.05, which is cut to 66172 with BlockAlign 2.
                        if (kontrol < 1000 && reader.WaveFormat.AverageBytesPerSecond == 22050)
                        {
                            endBytes = (int)(timeLenght.TotalMilliseconds + 1) * bytesPerMillisecond;                          
                            var mod = endBytes % reader.WaveFormat.BlockAlign;
                            endPos = endBytes- mod;
                        }

                        else
                        {
                            var mod = endBytes % reader.WaveFormat.BlockAlign;
                            endPos = endBytes- mod;
                        }

                        // The copy ends where the data ends.
                        endPos = Math.Min(endPos, reader.Length);
                        TrimWavFile(reader, writer, (int)startPos, (int)endPos);
                    }

                }
                return 1;
            }
            catch (Exception)
            {
                return 0;
            }
            finally
            {
                // Ends Worker however the trim ends.
                uploadPercent = 100;
            }
        }

        /// <summary>
        /// Copies 1024-byte chunks from startPos up to endPos and updates uploadPercent as a share
        /// of endPos, and stops early where the file ends. Exceptions reach trimWavFile, which returns 0.
        /// </summary>
        private void TrimWavFile(NAudio.Wave.WaveFileReader reader, NAudio.Wave.WaveFileWriter writer, int startPos, int endPos)
        {
            reader.Position = startPos;
            byte[] buffer = new byte[1024];
            while (reader.Position < endPos)
            {
                int bytesRequired = (int)(endPos - reader.Position);
                if (bytesRequired > 0)
                {
                    int bytesToRead = Math.Min(bytesRequired, buffer.Length);
                    int bytesRead = reader.Read(buffer, 0, bytesToRead);
                    if (bytesRead > 0)
                    {
                        writer.Write(buffer, 0, bytesRead);
                    }
                    else { return; }
                }
                else { return; }

                // Percent is measured from the data start, so it begins at the startPos share:
                // with startPos 33074 and endPos 66150, the first 1024-byte chunk gives 51.
                uploadPercent = (int)((reader.Position * 100) / endPos);
            }
        }
        
    }
}
