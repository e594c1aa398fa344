/*
 * Runs OCR on one image file from the command line through a PumaPage, or lists the recognition
 * languages it reports. Main first turns the arguments into local flags and paths, then checks
 * them in turn (help, any arguments, input present, file exists, extension allowed), and returns a
 * distinct exit code at the first failure. A successful recognition is written to a text file, or
 * to standard output with -console. In console mode every status and error message is suppressed,
 * so the only output is the recognized text.
 */
using System;
using System.IO;

using Puma.Net;
using Puma.Net.Utilities;

namespace ConsoleApplication1
{
    class Program
    {
        /// <summary>
        /// Exit codes: 0 for help, the language list or success; 1 for no arguments; 2 for no input
        /// file; 3 for a missing file; 4 for an unsupported extension; 5 for a COM error; 6 for
        /// another startup error; 7 for a recognition error.
        /// </summary>
        static int Main(string[] args)
        {
            // Holds every argument joined with a trailing space, so it is non-empty whenever any
            // argument was given, even an unrecognized one.
            string ACall = "";
            string Inputfile = "";
            string Outputfile = "";
            // Default recognition language, used unless an -l: argument replaces it.
            string Language = "German";
            bool GetLanguages  = false;
            bool OCRSucceeded = false;
            bool OutputToConsole = false;
            bool Help = false;
            bool UseTextFormat = false;
            bool OneColumn = false;

            foreach (string parameter in args)
            {
                // Options can come in any order, and a repeated prefix option keeps its last
                // value.
                ACall = ACall + parameter + " ";
                // Substring(0, 3) needs at least three characters, so arguments of two characters
                // or fewer are skipped. A bare "-i:" passes this check and leaves Inputfile empty,
                // which later returns 2.
                if (parameter.Length > 2)
                {
                    if (parameter.Substring(0, 3) == "-i:")
                    {  
                        Inputfile = parameter.Substring(3, parameter.Length - 3);
                    }   

                    if (parameter.Substring(0, 3) == "-o:")
                    {  
                        Outputfile = parameter.Substring(3, parameter.Length - 3);
                    }   
                    
                    if (parameter == "-getlanguages")
                    {  
                        GetLanguages = true;
                    }

                    if (parameter == "-usetextformat")
                    {
                        UseTextFormat = true;
                    }

                    if (parameter == "-onecolumn")
                    {
                        OneColumn = true;
                    }

                    if (parameter.Substring(0, 3) == "-l:")
                    {
                        Language = parameter.Substring(3, parameter.Length - 3);
                    }

                    if (parameter == "-console")
                    {
                        OutputToConsole = true;
                    }

                    if (parameter == "-help")
                    {
                        Help = true;
                    }

                }
            }

            // The banner and usage text are printed on every run except in console mode, including
            // runs with -help.
            if (!OutputToConsole)
            {
                Console.WriteLine("mimetro-Archiv galtenexORC - Tool v3.4.0.1");
                Console.WriteLine("basiert auf die Cuneiform Recongnition Engine und Puma.Net");
                Console.WriteLine("(siehe Lizenzdatei)");
                Console.WriteLine("Aufruf: bfarOcr.exe -i:<Bilddatei>{-o:<Outputpfad>}{-l:<Language>}");
                Console.WriteLine("weitere Optionen:");
                Console.WriteLine("{-getlanguages}  erstellt eine Liste der installierten Sprachen");
                Console.WriteLine("{-onecolumn}  liest das Dokument einspaltig");
                Console.WriteLine("{-usetextformat}  versucht den Formataufbau beizubehalten");
                Console.WriteLine("{-help}  zeigt diese Hilfe an");
                Console.WriteLine("{-console}  Ausgabe direkt auf StdOut, es wird kein Textfile geschrieben");
                Console.WriteLine("mögliche Bilddateitypen: .bmp .gif .jpg .png .tif");
                Console.WriteLine("Standard Outputpfad ist Bilddatei.txt, Ausgabeformat ist Ansi");
                Console.WriteLine("Standard Sprache ist deutsch");
            }

            // -help stops here with 0, before any other argument is checked.
            if (Help)
            {
                return 0;
            }

            if (ACall != "")
            {
                if (!OutputToConsole)
                {
                    Console.WriteLine("Übergebene Parameter:" + ACall);
                }
            }
            else
            {
                if (!OutputToConsole)
                {
                    Console.WriteLine("Es wurden keine Parameter übergeben");
                }
                return 1;
            }

            if (!GetLanguages)
            {
                // Without -getlanguages, an input path is required.
                if (Inputfile == "" && !GetLanguages)
                {
                    if (!OutputToConsole)
                    {
                        Console.WriteLine("Es wurden keine Bilddatei übergeben");
                    }
                    return 2;
                }

                if (!File.Exists(Inputfile))
                {
                    if (!OutputToConsole)
                    {
                        Console.WriteLine("Bilddatei nicht gefunden");
                    }
                    return 3;
                }

                // Extension includes the leading dot, for example ".png" for "page.png", which
                // matches the list below.
                string BitmapExtension = new FileInfo(Inputfile).Extension;

                bool hit = false;

                string [] FileTypes = new string[]{ ".bmp", ".jpg", ".jpeg", ".gif", ".png", ".tif", ".tiff"};

                foreach (string FileType in FileTypes)
                {
                    // The comparison ignores case, so "SCAN.TIF" matches ".tif".
                    if (string.Equals(BitmapExtension, FileType, StringComparison.OrdinalIgnoreCase))
                    {
                        hit = true;
                        break;
                    }
                }

                if (!hit)
                {
                    if (!OutputToConsole)
                    {
                        Console.WriteLine("Bilddateiformat nicht unterstützt");
                    }
                    return 4;
                }
                if (Outputfile == "")
                {
                    // The default output sits beside the image with a .txt extension, for example
                    // C:\scans\page.png becomes C:\scans\page.txt. For a bare "page.png",
                    // GetDirectoryName yields an empty string and the result is just "page.txt".
                    Outputfile = Path.Combine(Path.GetDirectoryName(Inputfile), Path.GetFileNameWithoutExtension(Inputfile) + ".txt");
                }
            }
            else
            {
                // In language-list mode no image is loaded, so the path is cleared.
                Inputfile = null;
            }

            try
            {
                #region Puma

                // The using block disposes the page on every exit, including the returns inside
                // it.
                using (PumaPage puma = new PumaPage())
                {

                    // either start the OCR process
                    if (!GetLanguages)
                    {
                        // The image is loaded before the recognition settings are assigned.
                        puma.LoadImage(Inputfile);
                        puma.FileFormat = PumaFileFormat.pumsTXTSmartNL;
                        puma.EnableSpeller = false;
                        // The -l: text, or German by default, is passed to
                        // LanguageStrings.GetSupportedLanguage together with this page, and the
                        // result is assigned to the page.
                        puma.Language = LanguageStrings.GetSupportedLanguage(puma, Language);
                        puma.AutoRotateImage = true;
                        puma.OneColumnMode = OneColumn;
                        puma.UseTextFormating = UseTextFormat;

                        // This inner catch turns any failure during recognition, COM errors
                        // included, into 7. The outer catches only see failures from creating the
                        // page, loading the image, applying the settings or the language lookup.
                        try
                        {
                            if (!OutputToConsole)
                            {
                                puma.RecognizeToFile(Outputfile);
                            }
                            else
                            {
                                Console.WriteLine(puma.RecognizeToString());
                            }
                        }
                        catch (Exception eOCR)
                        {
                            if (!OutputToConsole)
                            {
                                Console.WriteLine("Allgemeiner Fehler bei der OCR: " + eOCR.Message);
                            }
                            return 7;
                        }
                        // The flag is set only after recognition returned without throwing.
                        OCRSucceeded = true;
                    }
                    else
                    {
                        // In console mode the languages are looked up but nothing is printed.
                        foreach(string SupportedLanguage in LanguageStrings.GetSupportedLanguages(puma))
                        {
                            if (!OutputToConsole)
                            {
                                Console.WriteLine(SupportedLanguage);
                            }

                        }
                        // Listing languages always ends here with 0, so OCR and listing never
                        // happen in one run.
                        return 0;
                    }
                }
                #endregion
            }
            catch (System.Runtime.InteropServices.COMException ex)
            {
                if (!OutputToConsole)
                {
                    Console.WriteLine("Error while loading Puma COM server. Check that it's registered. Inner error message: " + ex.Message);
                }
                return 5;   
            }
            catch (Exception ex)
            {
                if (!OutputToConsole)
                {
                    Console.WriteLine("Error while starting. Inner error message: " + ex.Message);
                }
                return 6;
            }

            // After the try block, the flag decides between the success message with code 0 and
            // the general error code 255.
            if (OCRSucceeded)
            {
                if (!OutputToConsole)
                {
                    Console.WriteLine("OCR erfolgreich durchgeführt.");
                    Console.WriteLine("Ergebnis als " + Outputfile + " gespeichert.");
                }
                return 0;
            }
            else
            {
                if (!OutputToConsole)
                {
                    Console.WriteLine("Allgemeiner Fehler bei der Programmausführung.");
                }
                return 255;
            }
        }
    }
}
