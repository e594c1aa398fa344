/*
 * Runs the program's entry point in-process through reflection, capturing what it prints, and
 * checks exit codes, console text and written files. Test images are copied into a temporary
 * folder that Dispose deletes; xunit builds a new instance for each test, so each test gets its
 * own folder.
 */
using System;
using System.IO;
using System.Reflection;
using System.Text;
using Xunit;

namespace bfarOcr.Tests
{
    // The tests share the console and PATH, so they stay in this one class, which xunit runs in sequence.
    public class ProgramTests : IDisposable
    {
        private readonly string Folder = Directory.CreateTempSubdirectory().FullName;

        // Calls the program's entry point as the runtime does; returns its exit code and what it printed.
        private static (int Code, string Printed) Run(params string[] args)
        {
            TextWriter console = Console.Out;
            StringWriter printed = new StringWriter();
            // The writer swap has to come before the call, so the test can read back everything
            // the program prints.
            Console.SetOut(printed);
            try
            {
                // An exception thrown inside the entry point comes out wrapped in
                // TargetInvocationException, and the cast assumes the entry point returns int.
                int code = (int)Assembly.Load("bfarOcr").EntryPoint.Invoke(null, new object[] { args });
                return (code, printed.ToString());
            }
            finally
            {
                // Restoring in finally keeps later tests writing to the real console even when the
                // call throws.
                Console.SetOut(console);
            }
        }

        private string Image(string name)
        {
            string path = Path.Combine(Folder, name);
            // The source images sit beside the test assembly. Copying them means output written
            // beside the image lands in the temporary folder.
            File.Copy(Path.Combine(AppContext.BaseDirectory, name), path);
            return path;
        }

        public void Dispose()
        {
            Directory.Delete(Folder, true);
        }

        [Fact]
        public void RecognizesGermanToAnsiTextFileBesideTheImage()
        {
            Assert.Equal(0, Run("-i:" + Image("de.png")).Code);
            // The file is decoded as Windows-1252, the encoding PumaPage.RecognizeToFile writes,
            // so umlauts and the euro sign compare correctly.
            string text = CodePagesEncodingProvider.Instance.GetEncoding(1252).GetString(File.ReadAllBytes(Path.Combine(Folder, "de.txt")));
            Assert.Equal("Größere Äpfel für 25 € bei Müller\n\nÜbung macht den Meister", text);
        }

        [Fact]
        public void RecognizesEnglishToTheGivenOutputFile()
        {
            string output = Path.Combine(Folder, "result.txt");
            Assert.Equal(0, Run("-i:" + Image("en.png"), "-o:" + output, "-l:English", "-onecolumn", "-usetextformat").Code);
            Assert.Equal("The quick brown fox\n\njumps over the lazy dog", File.ReadAllText(output));
            // With -o given, no default file appears beside the image.
            Assert.False(File.Exists(Path.Combine(Folder, "en.txt")));
        }

        [Fact]
        public void ConsolePrintsOnlyTheTextAndWritesNoFile()
        {
            (int code, string printed) = Run("-i:" + Image("de.png"), "-console");
            Assert.Equal(0, code);
            // The printed text carries one newline more than the file text.
            Assert.Equal("Größere Äpfel für 25 € bei Müller\n\nÜbung macht den Meister\n", printed);
            Assert.False(File.Exists(Path.Combine(Folder, "de.txt")));
        }

        [Fact]
        public void HelpPrintsTheUsageAndNoArgumentsExitOne()
        {
            (int code, string printed) = Run("-help");
            Assert.Equal(0, code);
            Assert.Contains("Aufruf: bfarOcr.exe -i:<Bilddatei>", printed);
            Assert.Equal(1, Run().Code);
        }

        [Fact]
        public void GetLanguagesListsTheInstalledLanguagesAndExitsZero()
        {
            (int code, string printed) = Run("-getlanguages");
            Assert.Equal(0, code);
            Assert.Contains("German\nEnglish\n", printed);
            Assert.DoesNotContain("Allgemeiner Fehler", printed);
        }

        [Fact]
        public void ErrorPathsEndWithTheirExitCodes()
        {
            string image = Image("de.png");
            Assert.Equal(2, Run("-onecolumn").Code);
            Assert.Equal(3, Run("-i:" + Path.Combine(Folder, "missing.png")).Code);
            File.WriteAllText(Path.Combine(Folder, "scan.pdf"), "");
            Assert.Equal(4, Run("-i:" + Path.Combine(Folder, "scan.pdf")).Code);
            (int code, string printed) = Run("-i:" + image, "-l:Klingon");
            Assert.Equal(6, code);
            Assert.Contains("Klingon", printed);
            Assert.Equal(7, Run("-i:" + image, "-o:" + Path.Combine(Folder, "missing", "out.txt")).Code);

            string path = Environment.GetEnvironmentVariable("PATH");
            // PATH then holds only the temporary folder, which has no tesseract, so PumaPage's
            // constructor can't start it and the program must exit with 5.
            Environment.SetEnvironmentVariable("PATH", Folder);
            try
            {
                Assert.Equal(5, Run("-i:" + image).Code);
            }
            finally
            {
                // PATH is restored in finally so later tests can still find tesseract.
                Environment.SetEnvironmentVariable("PATH", path);
            }
        }
    }
}
