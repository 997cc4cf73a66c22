namespace smartfind.My
{
    [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never), global::System.CodeDom.Compiler.GeneratedCode("MyTemplate", "8.0.0.0")]
    internal class MyApplication : global::Microsoft.VisualBasic.ApplicationServices.ConsoleApplicationBase
    {
        [global::System.Diagnostics.DebuggerNonUserCode]
        public MyApplication() : base()
        {
        }
    }
}
namespace smartfind.My
{
    [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never), global::System.CodeDom.Compiler.GeneratedCode("MyTemplate", "8.0.0.0")]
    internal class MyComputer : global::Microsoft.VisualBasic.Devices.Computer
    {
        [global::System.Diagnostics.DebuggerHidden, global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
        public MyComputer() : base()
        {
        }
    }
}
namespace smartfind.My
{
    [global::Microsoft.VisualBasic.HideModuleName, global::System.CodeDom.Compiler.GeneratedCode("MyTemplate", "8.0.0.0")]
    [global::Microsoft.VisualBasic.CompilerServices.StandardModule]
    internal sealed class MyProject
    {
        private static readonly MyApplication m_AppObject = new MyApplication();

        [global::System.ComponentModel.Design.HelpKeyword("My.Application")]
        internal static MyApplication Application
        {
            [global::System.Diagnostics.DebuggerHidden]
            get
            {
                return m_AppObject;
            }
        }
    }
}
namespace smartfind
{
    [global::Microsoft.VisualBasic.CompilerServices.StandardModule]
    internal sealed class Module1
    {
        private static string tmp;
        private static string strPath;
        private static string strSearch;
        private static string strFiles;
        private static string strTesto;
        private static string m_Path;
        private static string strFile;
        private static string argo;
        private static string strOpt;
        private static global::System.DateTime m_dt;
        private static global::Microsoft.VisualBasic.FileAttribute m_att;
        private static long FileMax;
        private static long nDel;
        private static long nFound;
        private static global::System.Array arDirs;
        private static string strDir;
        private static string opzDict;
        private static string opzDictFile;
        private static string opzDelete;
        private static string opzAttributi;
        private static string opzMove;
        private static string opzLog;
        private static string opzLogPath;
        private static string opzBig;
        private const int MaxDimFile = 2;
        private static long conta = 0L;
        private static int opzBigValue = MaxDimFile;
        private static int opzThread = 3;
        private static string strOggi;
        private static string[] arOpz;
        private static object oDict;
        [global::System.STAThread]
        public static void Main(string[] ARGS)
        {
            FileMax = 2048000L; strPath = ""; strFiles = "*.log"; strTesto = ""; strOpt = ""; strSearch = "";
            opzDictFile = ""; strOggi = ""; nFound = 0L;
            global::System.Collections.Generic.List<string> filesToProc;
            try
            {
                tmp = global::Microsoft.VisualBasic.CompilerServices.Conversions.ToString(global::Microsoft.VisualBasic.DateAndTime.Now.Year).PadLeft(4, '0');
                tmp += global::Microsoft.VisualBasic.CompilerServices.Conversions.ToString(global::Microsoft.VisualBasic.DateAndTime.Now.Month).PadLeft(2, '0');
                strOggi = tmp + global::Microsoft.VisualBasic.CompilerServices.Conversions.ToString(global::Microsoft.VisualBasic.DateAndTime.Now.Day).PadLeft(2, '0');
                if (ARGS.Length < 2)
                {
                    System.Console.WriteLine("Find Text in Files");
                    System.Console.WriteLine("");
                    System.Console.WriteLine("smartfind [FILES] [SEARCH] [OPTIONS]");
                    System.Console.WriteLine("");
                    System.Console.WriteLine("   FILES     Files (example *.log) in current dir and subdirs");
                    System.Console.WriteLine("");
                    System.Console.WriteLine("   SEARCH    Text to Search");
                    System.Console.WriteLine("             OR *Text to Search with RegExp");
                    System.Console.WriteLine("             OR -F=File Dictionary (Full path)");
                    System.Console.WriteLine("");
                    System.Console.WriteLine("   OPTIONS:");
                    System.Console.WriteLine("   -D        Delete Files");
                    System.Console.WriteLine("   -L        Log (-L=PathFileLog)");
                    System.Console.WriteLine("   -B        Big Files over 2 Mb, value MB (-B=10 up to 10Mb)");
                    return;
                }
                strPath = global::Microsoft.VisualBasic.FileSystem.CurDir();
                if (!strPath.EndsWith(@"\"))
                    strPath += @"\";
                strFiles = ARGS[0];
                strSearch = ARGS[1];
                // Per ogni opzione controlla
                foreach (var argo in ARGS)
                {
                    if (argo.StartsWith("-") & argo.Length > 1)
                    {
                        tmp = argo.Substring(0, 2);
                        switch (tmp)
                        {
                            case "-D":
                                {
                                    opzDelete = argo;
                                    break;
                                }

                            case "-F":
                                {
                                    opzDict = argo;
                                    if (argo.Contains("="))
                                    {
                                        arOpz = global::Microsoft.VisualBasic.Strings.Split(argo, "=", -1, global::Microsoft.VisualBasic.CompareMethod.Binary);
                                        opzDict = arOpz[0];
                                        opzDictFile = arOpz[1];
                                        if (opzDictFile.Length > 0)
                                            strSearch = "";
                                        oDict = System.IO.File.ReadAllLines(opzDictFile);
                                    }

                                    break;
                                }

                            case "-L":
                                {
                                    opzLog = argo;
                                    if (argo.Contains("="))
                                    {
                                        arOpz = global::Microsoft.VisualBasic.Strings.Split(argo, "=", -1, global::Microsoft.VisualBasic.CompareMethod.Binary);
                                        opzLog = arOpz[0];
                                        opzLogPath = arOpz[1];
                                    }

                                    break;
                                }

                            case "-B":
                                {
                                    opzBig = argo;
                                    if (argo.Contains("="))
                                    {
                                        arOpz = global::Microsoft.VisualBasic.Strings.Split(argo, "=", -1, global::Microsoft.VisualBasic.CompareMethod.Binary);
                                        opzBig = arOpz[0];
                                        if (string.IsNullOrEmpty(arOpz[1]))
                                            opzBigValue = MaxDimFile;
                                        else if (global::Microsoft.VisualBasic.CompilerServices.Conversions.ToInteger(arOpz[1]) > 0)
                                            opzBigValue = global::Microsoft.VisualBasic.CompilerServices.Conversions.ToInteger(arOpz[1]);
                                        FileMax = checked(opzBigValue * 1024000L);
                                    }

                                    break;
                                }

                            default:
                                {
                                    System.Console.WriteLine(argo + " OPZIONE NON RICONOSCIUTA");
                                    return;
                                }
                        }
                    }
                }

                System.Console.WriteLine("");
                Log("Search in directory: " + strPath);
                System.Console.WriteLine("");
                switch (opzThread)
                {
                    case 1:
                        {
                            System.Threading.Thread.CurrentThread.Priority = System.Threading.ThreadPriority.Lowest;
                            break;
                        }

                    case 2:
                        {
                            System.Threading.Thread.CurrentThread.Priority = System.Threading.ThreadPriority.BelowNormal;
                            break;
                        }

                    case 3:
                        {
                            System.Threading.Thread.CurrentThread.Priority = System.Threading.ThreadPriority.Normal;
                            break;
                        }

                    case 4:
                        {
                            System.Threading.Thread.CurrentThread.Priority = System.Threading.ThreadPriority.AboveNormal;
                            break;
                        }

                    case 5:
                        {
                            System.Threading.Thread.CurrentThread.Priority = System.Threading.ThreadPriority.Highest;
                            break;
                        }
                }

                Log("Path to Search: " + strPath);
                Log("Files match: " + strFiles);
                if (global::Microsoft.VisualBasic.CompilerServices.Operators.CompareString(opzDict, "-F", false) == 0 & global::Microsoft.VisualBasic.Strings.Len(opzDictFile) > 0)
                    Log("Search in Dictionary: " + opzDictFile);
                else
                {
                    Log("Search String: " + strSearch);
                }

                Log("");
            }
            catch (global::System.Exception ex)
            {
                System.Console.WriteLine(ex.Message);
                System.Console.WriteLine(" ");
                System.Console.WriteLine(ex.InnerException);
                return;
            }

            Log("Processing DIR: " + strPath);
            filesToProc = ListDirs(strPath, strFiles);
            Log("n. Files : " + filesToProc.Count.ToString());
            System.Console.WriteLine(" ");
            foreach (var strFile in filesToProc)
            {
                // controllo i file
                ProcessFile(strFile);
                conta = checked(conta + 1L);
            }

            // Cerchia file nelle subdirs
            arDirs = System.IO.Directory.GetDirectories(strPath);
            Log("Processing SubDirectory");
            foreach (string strDir in arDirs)
            {
                Log("Processing DIR: " + strDir);
                System.Collections.Generic.List<string> filesDir = ListDirs(strDir, strFiles, true);
                Log("n. Files : " + filesDir.Count.ToString());
                System.Console.WriteLine(" ");
                // controllo i file nella subdir
                foreach (var strFile in filesDir)
                {
                    ProcessFile(strFile);
                    conta = checked(conta + 1L);
                }
            }

            Log("Total Files: " + conta.ToString());
            Log("N. Files to Find : " + nFound.ToString());
            Log("N Files Deleted: " + nDel.ToString());
        }

        public static string MakeFilePath(string strFile)
        {
            var nomeFile = System.IO.Path.GetFileName(strFile);
            tmp = strFile.Substring(0, checked(strFile.Length - nomeFile.Length));
            string dir;
            if (tmp.Length > 32)
                dir = tmp.Substring(0, 14) + ".." + tmp.Substring(checked(tmp.Length - 16), 16) + nomeFile;
            else
            {
                dir = strFile;
            }

            return dir;
        }

        public static void ProcessFile(string strFile)
        {
            var nomeFile = System.IO.Path.GetFileName(strFile);
            // Controlla ogni file
            System.Threading.Thread.Sleep(100);
            var nomeMostra = MakeFilePath(strFile);
            System.Console.WriteLine(nomeMostra);
            if (!System.IO.File.Exists(strFile))
            {
                Log(nomeMostra + " FILE NOT FOUND!!! ");
                System.Threading.Thread.Sleep(500);
            }
            else
            {
                var infoFile = new System.IO.FileInfo(strFile);
                if (global::Microsoft.VisualBasic.CompilerServices.Operators.CompareString(strOpt, "-C", false) == 0)
                {
                    m_dt = global::Microsoft.VisualBasic.FileSystem.FileDateTime(strFile);
                    m_att = (global::Microsoft.VisualBasic.FileAttribute)System.IO.File.GetAttributes(strFile);
                    if (m_dt.CompareTo(global::Microsoft.VisualBasic.DateAndTime.Today) < 0)
                    {
                        System.IO.File.SetAttributes(strFile, System.IO.FileAttributes.Compressed);
                        Log(nomeMostra + " COMPRESS");
                        System.Threading.Thread.Sleep(500);
                    }
                }
                else
                {
                    // File grandi
                    if (infoFile.Length > FileMax)
                    {
                        Log(nomeMostra + " SKIP, length: " + global::Microsoft.VisualBasic.CompilerServices.Conversions.ToString(infoFile.Length));
                        System.Threading.Thread.Sleep(500);
                        return;
                    }

                    if (SearchFileContents(strFile, strSearch, opzDictFile))
                    {
                        // trovato   
                        System.Threading.Thread.Sleep(100);
                        try
                        {
                            if (global::Microsoft.VisualBasic.CompilerServices.Operators.CompareString(opzDelete, "-D", false) == 0)
                            {
                                System.IO.File.Delete(strFile);
                                nDel = checked(nDel + 1L);
                                Log(nomeMostra + " DELETE!!! n. " + nDel.ToString());
                                System.Threading.Thread.Sleep(100);
                            }

                            switch (strOpt)
                            {
                                case "-A":
                                    {
                                        m_att = (global::Microsoft.VisualBasic.FileAttribute)System.IO.File.GetAttributes(strFile);
                                        Log(nomeMostra + " ATTRIB: " + m_att.ToString());
                                        System.Threading.Thread.Sleep(100);
                                        break;
                                    }

                                case "-C":
                                    {
                                        break;
                                    }

                                case "-CT":
                                    {
                                        m_dt = System.IO.File.GetCreationTime(strFile);
                                        Log(nomeMostra + " CHANGE DATE CREATION:" + m_dt.ToString());
                                        System.Threading.Thread.Sleep(100);
                                        break;
                                    }

                                case "-WT":
                                    {
                                        m_dt = global::Microsoft.VisualBasic.FileSystem.FileDateTime(strFile);
                                        Log(nomeMostra + " CHANGE DATE LAST WRITE" + m_dt.ToString());
                                        System.Threading.Thread.Sleep(100);
                                        break;
                                    }

                                case "-M":
                                    {
                                        if (m_Path.EndsWith(global::Microsoft.VisualBasic.CompilerServices.Conversions.ToString(System.IO.Path.DirectorySeparatorChar)))
                                        {
                                            System.IO.File.Move(strFile, System.IO.Path.GetDirectoryName(m_Path) + System.IO.Path.GetFileName(nomeFile));
                                            Log(nomeMostra + " MOVE " + System.IO.Path.GetFullPath(m_Path) + System.IO.Path.GetFileName(nomeFile));
                                            System.Threading.Thread.Sleep(100);
                                        }
                                        else
                                        {
                                            System.IO.File.Move(strFile, System.IO.Path.GetDirectoryName(m_Path) + global::Microsoft.VisualBasic.CompilerServices.Conversions.ToString(System.IO.Path.DirectorySeparatorChar) + System.IO.Path.GetFileName(nomeFile));
                                            Log(nomeMostra + " MOVE " + System.IO.Path.GetFullPath(m_Path) + global::Microsoft.VisualBasic.CompilerServices.Conversions.ToString(System.IO.Path.DirectorySeparatorChar) + System.IO.Path.GetFileName(nomeFile));
                                            System.Threading.Thread.Sleep(100);
                                        }

                                        break;
                                    }
                            }
                        }
                        catch (global::System.Exception ex)
                        {
                            System.Console.WriteLine(nomeFile + global::Microsoft.VisualBasic.Constants.vbTab + ex.Message);
                        }
                    }
                }
            }
        }

        public static System.Collections.Generic.List<string> ListDirs(string initial, string tipo = "*.*", bool dirs = false)
        {
            var mFiles = new System.Collections.Generic.List<string> { };
            var ToSearch = new System.Collections.Generic.Stack<string> { };
            ToSearch.Push(initial);
            while (ToSearch.Count > 0)
            {
                string s = ToSearch.Pop();
                try
                {
                    mFiles.AddRange(System.IO.Directory.GetFiles(s, tipo));
                    if (dirs)
                    {
                        foreach (var directories in System.IO.Directory.GetDirectories(s))
                            ToSearch.Push(directories);
                    }
                }
                catch (global::System.Exception ex)
                {
                    System.Console.WriteLine(ex.Message);
                    System.Console.WriteLine(" ");
                    System.Console.WriteLine(ex.InnerException);
                }
            }

            return mFiles;
        }

        public static bool SearchFileContents(string arg_FileName, string arg_Text, string arg_dict)
        {
            string strBody;
            string StrToFind;
            bool bolResult = false;
            global::System.IO.StreamReader myFile;
            string Pattern;
            global::System.Text.RegularExpressions.Regex re;
            try
            {
                if (global::Microsoft.VisualBasic.Strings.Len(arg_dict) > 0)
                {
                    myFile = new System.IO.StreamReader(arg_FileName);
                    strBody = myFile.ReadToEnd();
                    myFile.Close();
                    strBody = strBody.ToLowerInvariant();
                    foreach (object strLine in (System.Collections.IEnumerable)oDict)
                    {
                        StrToFind = global::Microsoft.VisualBasic.CompilerServices.Conversions.ToString(strLine);
                        if (StrToFind.StartsWith("*"))
                        {
                            Pattern = StrToFind.Substring(1);
                            re = new System.Text.RegularExpressions.Regex(Pattern, System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                            if (re.IsMatch(strBody))
                            {
                                bolResult = true;
                                nFound = checked(nFound + 1L);
                                Log(MakeFilePath(arg_FileName) + " n." + nFound.ToString() + " FOUND Exp " + Pattern);
                                break;
                            }
                        }
                        else
                        {
                            StrToFind = global::Microsoft.VisualBasic.Strings.Replace(StrToFind, "*", " ", 1, -1, global::Microsoft.VisualBasic.CompareMethod.Binary);
                            StrToFind = global::Microsoft.VisualBasic.Strings.Trim(StrToFind);
                            if (StrToFind.Length > 0)
                            {
                                bolResult = strBody.Contains(StrToFind.ToLowerInvariant());
                                if (bolResult)
                                {
                                    nFound = checked(nFound + 1L);
                                    Log(MakeFilePath(arg_FileName) + " n." + nFound.ToString() + " FOUND String " + StrToFind);
                                    break;
                                }
                            }
                        }
                    }
                }
                else
                {
                    myFile = new System.IO.StreamReader(arg_FileName);
                    strBody = myFile.ReadToEnd();
                    myFile.Close();
                    strBody = strBody.ToLowerInvariant();
                    if (arg_Text.StartsWith("*"))
                    {
                        Pattern = arg_Text.Substring(1);
                        re = new System.Text.RegularExpressions.Regex(Pattern, System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                        if (re.IsMatch(strBody))
                        {
                            bolResult = true;
                            nFound = checked(nFound + 1L);
                            Log(MakeFilePath(arg_FileName) + " n." + nFound.ToString() + " FOUND Exp " + Pattern);
                        }
                    }
                    else
                    {
                        bolResult = strBody.Contains(arg_Text.ToLowerInvariant());
                        if (bolResult)
                        {
                            nFound = checked(nFound + 1L);
                            Log(MakeFilePath(arg_FileName) + " n." + nFound.ToString() + " FOUND String " + arg_Text);
                        }
                    }
                }
            }
            catch (global::System.Exception ex)
            {
                System.Console.WriteLine(ex.Message);
                System.Console.WriteLine(" ");
                System.Console.WriteLine(ex.InnerException);
                bolResult = false;
            }

            return bolResult;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining | System.Runtime.CompilerServices.MethodImplOptions.NoOptimization)]
        public static void Log(string logMessage)
        {
            System.Console.WriteLine(logMessage);
            if (string.IsNullOrEmpty(opzLog))
            {
            }
            else
            {
                if (string.IsNullOrEmpty(opzLogPath))
                    opzLogPath = strPath;
                if (!opzLogPath.EndsWith(@"\"))
                    opzLogPath += @"\";

                var DataLog = DataIso(global::Microsoft.VisualBasic.DateAndTime.Now).Substring(0, 8);

                // Nome del file, senza Oggi, perche' gia messo
                var logFile = opzLogPath + smartfind.My.MyProject.Application.Info.AssemblyName + "_" + DataLog;
                string FormattedDate;
                double dlength;
                string s;
                int tentativi = 0;

                // Formata la data
                FormattedDate = global::Microsoft.VisualBasic.Strings.Format(global::Microsoft.VisualBasic.DateAndTime.Now, "yyyy-MM-dd HH:mm:ss");

                // Se il file di Log non esiste lo crea
                if (!System.IO.File.Exists(logFile + ".log"))
                {
                    try
                    {
                        var sw = System.IO.File.AppendText(logFile + ".log");
                        sw.WriteLine("{0}|{1}", FormattedDate, "");
                        sw.Flush();
                        sw.Close();
                    }
                    catch (global::System.Exception ex)
                    {
                        s = "Log Files " + logFile + ".log " + logMessage;
                        // il log non si puo' creare: da qui i messaggi vanno solo a video
                        opzLog = null;
                        System.Diagnostics.EventLog.WriteEntry(smartfind.My.MyProject.Application.Info.AssemblyName, s, System.Diagnostics.EventLogEntryType.Information);
                        ExceptionManager(ex, s);
                        return;
                    }
                }

                // se File di log troppo grande, lo chiude con un suffisso
                try
                {
                    var fs = System.IO.File.OpenRead(logFile + ".log");
                    dlength = fs.Length;
                    fs.Dispose();
                    if (dlength > 5e+06)
                    {
                        do
                        {
                            System.Threading.Thread.Sleep(10);
                            try
                            {
                                System.IO.File.Move(logFile + ".log", logFile + "_" + DataIso(global::Microsoft.VisualBasic.DateAndTime.Now) + ".log");
                                break;
                            }
                            catch (global::System.Exception)
                            {
                                System.Threading.Thread.Sleep(100);
                            }
                        }
                        while (++tentativi < 300);
                    }
                }
                catch (global::System.Exception)
                {
                    System.Threading.Thread.Sleep(100);
                }

                // Aggiunge il contenuto alla fine del file di Log
                tentativi = 0;
                do 
                {
                    try
                    {
                        var sw = System.IO.File.AppendText(logFile + ".log");
                        // Se viene passata una stringa per Procedura, dataora, messaggio (evento)
                        sw.WriteLine("{0}|{1}", FormattedDate, logMessage);
                        // Chiude e libera il testo
                        sw.Flush();
                        sw.Close();
                        break;
                    }
                    catch (global::System.Exception)
                    {
                        System.Threading.Thread.Sleep(10);
                    }
                }
                while (++tentativi < 300);
            }
        }

        public static string DataIso(global::System.DateTime dataOra)
        {
            var Oggi = dataOra.Year.ToString().PadLeft(4, '0');
            Oggi += dataOra.Month.ToString().PadLeft(2, '0');
            Oggi += dataOra.Day.ToString().PadLeft(2, '0');
            Oggi += dataOra.Hour.ToString().PadLeft(2, '0');
            Oggi += dataOra.Minute.ToString().PadLeft(2, '0');
            Oggi += dataOra.Second.ToString().PadLeft(2, '0');
            return Oggi;
        }

        public static bool ExceptionManager(global::System.Exception ex, string strNote)
        {
            bool ExceptionManager = default;
            string strMessaggio;
            strMessaggio = "ECCEZIONE " + strNote + " -- Error=" + ex.Message + " " + ex.StackTrace;

            // Registra come Error nel file di Log
            Log(ex.TargetSite.ToString() + ": " + strMessaggio);

            // Attende
            System.Threading.Thread.Sleep(3000);
            return ExceptionManager;
        }
    }
}
