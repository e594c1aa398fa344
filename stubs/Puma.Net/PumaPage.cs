// Stand-in for the Windows-only Puma.Net library: hands recognition on to the tesseract command.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace Puma.Net
{
    public enum PumaFileFormat
    {
        pumsTXTSmartNL
    }

    public enum PumaLanguage
    {
        German, English, French, Spanish, Italian, Russian
    }

    public class PumaPage : IDisposable
    {
        // The tesseract code of each PumaLanguage, in the order of its values.
        private static readonly string[] TesseractCodes = new string[] { "deu", "eng", "fra", "spa", "ita", "rus" };

        private readonly string[] InstalledCodes;
        private string ImageFile;

        public PumaFileFormat FileFormat { get; set; }
        public bool EnableSpeller { get; set; }
        public PumaLanguage Language { get; set; }
        public bool AutoRotateImage { get; set; }
        public bool OneColumnMode { get; set; }
        public bool UseTextFormating { get; set; }

        /// <summary>
        /// Connects to the engine by asking tesseract for its installed languages; throws
        /// COMException when tesseract can't be started.
        /// </summary>
        public PumaPage()
        {
            try
            {
                InstalledCodes = RunTesseract(new List<string> { "--list-langs" }).Split('\n', StringSplitOptions.TrimEntries);
            }
            catch (Win32Exception ex)
            {
                throw new COMException("tesseract can't be started: " + ex.Message);
            }
        }

        internal bool IsInstalled(PumaLanguage language)
        {
            return Array.IndexOf(InstalledCodes, TesseractCodes[(int)language]) >= 0;
        }

        public void LoadImage(string fileName)
        {
            ImageFile = fileName;
        }

        public string RecognizeToString()
        {
            List<string> arguments = new List<string> { ImageFile, "stdout", "-l", TesseractCodes[(int)Language] };
            if (OneColumnMode)
            {
                arguments.AddRange(new string[] { "--psm", "4" });
            }
            else if (AutoRotateImage)
            {
                arguments.AddRange(new string[] { "--psm", "1" });
            }
            if (UseTextFormating)
            {
                arguments.AddRange(new string[] { "-c", "preserve_interword_spaces=1" });
            }
            // TrimEnd drops the page's trailing blank lines and form feed.
            return RunTesseract(arguments).TrimEnd();
        }

        /// <summary>
        /// Writes the recognized text in the ANSI code page of a German Windows, Windows-1252.
        /// </summary>
        public void RecognizeToFile(string fileName)
        {
            File.WriteAllText(fileName, RecognizeToString(), CodePagesEncodingProvider.Instance.GetEncoding(1252));
        }

        private static string RunTesseract(List<string> arguments)
        {
            ProcessStartInfo start = new ProcessStartInfo("tesseract", arguments);
            start.RedirectStandardOutput = true;
            start.RedirectStandardError = true;
            start.StandardOutputEncoding = Encoding.UTF8;
            using (Process tesseract = Process.Start(start))
            {
                System.Threading.Tasks.Task<string> error = tesseract.StandardError.ReadToEndAsync();
                string output = tesseract.StandardOutput.ReadToEnd();
                tesseract.WaitForExit();
                if (tesseract.ExitCode != 0)
                {
                    throw new InvalidOperationException("tesseract failed: " + error.Result.Trim());
                }
                return output;
            }
        }

        // The engine holds nothing between calls, so there is nothing to release.
        public void Dispose()
        {
        }
    }
}
