/*
 * Tests smartfind end to end by running it as a separate process. Each test writes fixture files
 * into its own temporary folder with Write and starts the program through Run, using that folder
 * as the working directory. It then checks the captured standard output, or which files still
 * exist. xUnit builds a new instance for every test, so each test gets a fresh dir, and Dispose
 * removes that folder afterwards. Count lets a test assert how many times a report line appears,
 * not just that it appears.
 */
namespace smartfind.Tests
{
    // Ogni test avvia smartfind.exe come il README (mono, MONO_IOMAP=all) in una cartella nuova,
    // perche' Module1 tiene le opzioni in campi statici che Main non azzera.
    public class SmartfindTests : global::System.IDisposable
    {
        /// <summary>
        /// The folder name is a new GUID in the compact "N" form (32 hex digits, no hyphens) under
        /// the system temp path. The folder is created only when Write or Run is first called.
        /// </summary>
        private readonly string dir = global::System.IO.Path.Combine(global::System.IO.Path.GetTempPath(), global::System.Guid.NewGuid().ToString("N"));

        /// <summary>
        /// The Exists check covers a test that fails before creating anything. The recursive delete
        /// removes nested fixtures such as sub/deep.
        /// </summary>
        public void Dispose()
        {
            if (global::System.IO.Directory.Exists(dir))
                global::System.IO.Directory.Delete(dir, true);
        }

        /// <summary>
        /// Creates any missing parent folders from the relative name. For example, "sub/deep/c.log"
        /// creates dir/sub/deep first. An existing file is overwritten.
        /// </summary>
        private void Write(string name, string text)
        {
            var path = global::System.IO.Path.Combine(dir, name);
            global::System.IO.Directory.CreateDirectory(global::System.IO.Path.GetDirectoryName(path));
            global::System.IO.File.WriteAllText(path, text);
        }

        private bool Exists(string name)
        {
            return global::System.IO.File.Exists(global::System.IO.Path.Combine(dir, name));
        }

        /// <summary>
        /// Each argument is wrapped in double quotes and the list is joined with spaces. This way
        /// patterns like *.log and paths with spaces reach smartfind as single arguments.
        /// </summary>
        private string Run(params string[] args)
        {
            global::System.IO.Directory.CreateDirectory(dir);
            var exe = global::System.IO.Path.Combine(global::System.AppDomain.CurrentDomain.BaseDirectory, "smartfind.exe");
            var psi = new global::System.Diagnostics.ProcessStartInfo("mono", "\"" + exe + "\" \"" + string.Join("\" \"", args) + "\"");
            psi.WorkingDirectory = dir;
            psi.UseShellExecute = false;
            psi.RedirectStandardOutput = true;
            psi.EnvironmentVariables["MONO_IOMAP"] = "all";
            using (var p = global::System.Diagnostics.Process.Start(psi))
            {
                // Reading stdout asynchronously before waiting lets the child keep writing even if
                // the pipe buffer fills. Waiting first could leave both sides blocked.
                var output = p.StandardOutput.ReadToEndAsync();
                // After 60 seconds the child is killed and the test fails with a TimeoutException
                // instead of hanging.
                if (!p.WaitForExit(60000))
                {
                    p.Kill();
                    throw new global::System.TimeoutException("smartfind did not end: " + string.Join(" ", args));
                }

                return output.Result;
            }
        }

        private static int Count(string output, string text)
        {
            // Regex.Escape makes the text literal, so "Code \d+" is counted as backslash-d
            // characters, not as a pattern. Overlapping occurrences are not counted twice.
            return global::System.Text.RegularExpressions.Regex.Matches(output, global::System.Text.RegularExpressions.Regex.Escape(text)).Count;
        }

        [global::Xunit.Fact]
        public void FewerThanTwoArgumentsPrintTheUsage()
        {
            Write("a.log", "error");
            // Only one argument is given, so the usage text is expected and no search summary.
            var output = Run("*.log");
            global::Xunit.Assert.Contains("smartfind [FILES] [SEARCH] [OPTIONS]", output);
            global::Xunit.Assert.DoesNotContain("Total Files", output);
        }

        [global::Xunit.Fact]
        public void UnknownOptionIsRefused()
        {
            Write("a.log", "error");
            var output = Run("*.log", "error", "-Q");
            global::Xunit.Assert.Contains("-Q OPZIONE NON RICONOSCIUTA", output);
            global::Xunit.Assert.DoesNotContain("FOUND", output);
            global::Xunit.Assert.DoesNotContain("Total Files", output);
        }

        [global::Xunit.Fact]
        public void TextIsFoundIgnoringCaseInMatchingFilesOfAllSubfolders()
        {
            Write("a.log", "An ERROR here");
            Write("b.log", "nothing");
            Write(global::System.IO.Path.Combine("sub", "deep", "c.log"), "error deep");
            Write("d.txt", "error in another kind of file");
            // "Error" matches "An ERROR here" and "error deep" regardless of case. d.txt falls
            // outside the pattern, so 3 .log files are counted and 2 are matched.
            var output = Run("*.log", "Error");
            global::Xunit.Assert.Equal(2, Count(output, "FOUND String Error"));
            global::Xunit.Assert.Contains("a.log n.", output);
            global::Xunit.Assert.Contains("c.log n.", output);
            global::Xunit.Assert.Contains("Total Files: 3", output);
            global::Xunit.Assert.Contains("N. Files to Find : 2", output);
            global::Xunit.Assert.Contains("N Files Deleted: 0", output);
        }

        [global::Xunit.Fact]
        public void SearchStartingWithStarIsARegularExpression()
        {
            Write("a.log", "code 42 error");
            Write("b.log", "code error");
            // The leading star marks an expression and is absent from the reported "Exp Code \d+".
            // Only a.log has digits after "code".
            var output = Run("*.log", "*Code \\d+");
            global::Xunit.Assert.Equal(1, Count(output, "FOUND Exp Code \\d+"));
            global::Xunit.Assert.Contains("a.log n.1", output);
            global::Xunit.Assert.Contains("N. Files to Find : 1", output);
        }

        [global::Xunit.Fact]
        public void DictionaryLinesArePlainTextOrExpressions()
        {
            Write("dict.txt", "Zeta\n*Al[f]a\n");
            Write("a.log", "ZETA");
            Write("b.log", "alfa");
            Write("c.log", "beta");
            // dict.txt is not a .log file, so it is not searched itself. c.log ("beta") matches
            // neither dictionary line.
            var output = Run("*.log", "-F=" + global::System.IO.Path.Combine(dir, "dict.txt"));
            global::Xunit.Assert.Contains("Search in Dictionary: ", output);
            global::Xunit.Assert.Contains("a.log n.", output);
            global::Xunit.Assert.Contains("FOUND String Zeta", output);
            global::Xunit.Assert.Contains("b.log n.", output);
            global::Xunit.Assert.Contains("FOUND Exp Al[f]a", output);
            global::Xunit.Assert.Contains("N. Files to Find : 2", output);
        }

        [global::Xunit.Fact]
        public void DeleteRemovesOnlyTheMatchedFiles()
        {
            Write("a.log", "error");
            Write("b.log", "fine");
            Write(global::System.IO.Path.Combine("sub", "c.log"), "error");
            // Matched files in subfolders are deleted too; the unmatched b.log must survive.
            var output = Run("*.log", "error", "-D");
            global::Xunit.Assert.False(Exists("a.log"));
            global::Xunit.Assert.True(Exists("b.log"));
            global::Xunit.Assert.False(Exists(global::System.IO.Path.Combine("sub", "c.log")));
            global::Xunit.Assert.Contains("N Files Deleted: 2", output);
        }

        [global::Xunit.Fact]
        public void LogIsWrittenInTheCurrentFolderOrTheGivenOne()
        {
            // il log sta fra i *.log cercati e contiene il testo: la ricerca deve finire lo stesso
            Write("a.log", "error");
            // The log name uses today's date in yyyyMMdd form, which the tests rebuild to find the
            // file.
            var logName = "smartfind_" + global::System.DateTime.Now.ToString("yyyyMMdd") + ".log";
            Run("*.log", "error", "-L");
            var lines = global::System.IO.File.ReadAllLines(global::System.IO.Path.Combine(dir, logName));
            global::Xunit.Assert.Contains(lines, l => global::System.Text.RegularExpressions.Regex.IsMatch(l, @"^\d{4}-\d\d-\d\d \d\d:\d\d:\d\d\|Search String: error$"));
            // Total Files is 2 because the new log file sits in dir and matches *.log alongside
            // a.log.
            global::Xunit.Assert.Contains(lines, l => l.EndsWith("|Total Files: 2"));

            // The empty keep.txt makes the logs folder exist, so -L= points to a real folder, and
            // gives *.txt one file to count.
            Write(global::System.IO.Path.Combine("logs", "keep.txt"), "");
            Run("*.txt", "error", "-L=" + global::System.IO.Path.Combine(dir, "logs"));
            global::Xunit.Assert.True(Exists(global::System.IO.Path.Combine("logs", logName)));

            // una cartella di log che non c'e': l'errore si mostra una volta e la ricerca continua
            var output = Run("*.txt", "error", "-L=" + global::System.IO.Path.Combine(dir, "missing"));
            // Exactly one ECCEZIONE is expected. Total Files: 1 is keep.txt, found in the logs
            // subfolder.
            global::Xunit.Assert.Equal(1, Count(output, "ECCEZIONE"));
            global::Xunit.Assert.Contains("Total Files: 1", output);
        }

        [global::Xunit.Fact]
        public void FilesOverTheSizeLimitAreSkippedUnlessRaisedWithB()
        {
            // 2048001 x characters plus "error" make 2048006 bytes, since WriteAllText writes
            // UTF-8 without a byte order mark. The default limit skips this file, and -B=3 raises
            // it enough for the file to be read.
            Write("big.log", new string('x', 2048001) + "error");
            var output = Run("*.log", "error");
            global::Xunit.Assert.Contains("big.log SKIP, length: 2048006", output);
            global::Xunit.Assert.DoesNotContain("FOUND", output);
            output = Run("*.log", "error", "-B=3");
            global::Xunit.Assert.Contains("FOUND String error", output);
        }
    }
}
