/*
 * Converts one audio file to CSV from command-line arguments. Two arguments (input file, output
 * directory) export the whole file, and four arguments add a start and end in milliseconds. Main
 * chooses LoadFromWav or LoadFromMp3 by the lowered extension and prints the returned exception's
 * message, or "Successful" when the loader returns null.
 */
using System;
using System.IO;

namespace ConsoleApp1
{
    class Program
    {
        static void Main(string[] args)
        {
            AudioToCSV audioToCSV = new AudioToCSV();
            string fileName = "", fileExtension = "", filePath = "";
            // The argument count picks the mode: two arguments mean the whole file, four add a
            // range, and any other count only prints "Unknown command".
            switch (args.Length)
            {
                case 2:
                    {
                        try
                        {
                            fileName = args[0];
                            // The extension is lowered so ".WAV" or ".MP3" selects its branch too.
                            fileExtension = Path.GetExtension(args[0]).ToLowerInvariant();
                            filePath = args[1];
                        }
                        catch (Exception exc)
                        {
                            Console.WriteLine(exc.Message);
                        }

                        switch (fileExtension)
                        {
                            case ".wav":
                                {
                                    // Passing 0 and 0 asks for the whole file, because the loader
                                    // shifts both values down to -1, which the save step reads as
                                    // its whole-file signal. The input's name without its
                                    // extension becomes the prefix of the CSV file name.
                                    Exception result = audioToCSV.LoadFromWav(fileName, filePath, Path.GetFileNameWithoutExtension(fileName), 0, 0);
                                    if (result != null)
                                        Console.WriteLine(result.Message);
                                    else
                                        Console.WriteLine("Successful");
                                    break;
                                }
                            case ".mp3":
                                {
                                    Exception result = audioToCSV.LoadFromMp3(fileName, filePath, Path.GetFileNameWithoutExtension(fileName), 0, 0);
                                    if (result != null)
                                        Console.WriteLine(result.Message);
                                    else
                                        Console.WriteLine("Successful");
                                    break;
                                }
                        }
                        break;
                    }

                case 4:
                    {
                        int start = 0, end = 0;
                        try
                        {
                            fileName = args[0];
                            fileExtension = Path.GetExtension(args[0]).ToLowerInvariant();
                            filePath = args[1];

                            // Convert.ToInt32 throws on text that is not a whole number; the catch
                            // prints the message, and the break then leaves this case without
                            // converting anything.
                            start = Convert.ToInt32(args[2]);
                            end = Convert.ToInt32(args[3]);
                        }
                        catch (Exception exc)
                        {
                            Console.WriteLine(exc.Message);
                            break;
                        }
                        // Ordering the bounds keeps start at or below end, so arguments 500 and
                        // 100 become the range 100..500.
                        if (end < start)
                        {
                            int buffer = end;
                            end = start;
                            start = buffer;
                        }

                        switch (fileExtension)
                        {
                            case ".wav":
                                {
                                    // A range typed as 0 0 behaves like the two-argument form,
                                    // since both values become -1 inside the loader and select the
                                    // whole file.
                                    Exception result = audioToCSV.LoadFromWav(fileName, filePath, Path.GetFileNameWithoutExtension(fileName), start, end);
                                    if (result != null)
                                        Console.WriteLine(result.Message);
                                    else
                                        Console.WriteLine("Successful");
                                    break;
                                }
                            case ".mp3":
                                {
                                    // The MP3 path takes the same bounds; its frame offsets are
                                    // multiplied by the channel count because MP3 samples are
                                    // stored interleaved.
                                    Exception result = audioToCSV.LoadFromMp3(fileName, filePath, Path.GetFileNameWithoutExtension(fileName), start, end);
                                    if (result != null)
                                        Console.WriteLine(result.Message);
                                    else
                                        Console.WriteLine("Successful");

                                    break;
                                }
                        }
                        break;
                    }

                default:
                    {
                        Console.WriteLine("Unknown command");
                        break;
                    }
            }

            // Waiting for a key keeps the console window open, so the printed result can be read
            // before the program exits.
            Console.ReadKey();
        }
    }
}
