/*
 * Keeps one lazily created, scene-persistent component that collects Unity log messages and its
 * own static Debug through Exception calls. It appends them as AES-encrypted records to one file
 * per day under persistentDataPath/log. Each message first passes IsFiltered, where a set bit in
 * filterLevel drops that level. PrintToFile then opens or rolls over the day's file, pruning old
 * files first, and LogFile writes each record as a length prefix followed by the ciphertext.
 * CollectLog reads every log file back, decrypts the records and writes them to a stream or
 * returns them as text. _now is refreshed in Update and sets both the timestamps and the file
 * date.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;
using Debug = UnityEngine.Debug;

public class SysLog : MonoBehaviour
{
    public enum Level
    {
        /// <summary>
        /// Values are distinct bits so several levels can be combined in filterLevel.
        /// </summary>
        Debug = 01,
        Info = 02,
        Warning = 04,
        Assert = 08,
        Error = 16,
        Exception = 32,
    }

    /// <summary>
    /// Number of dated log files RemoveOld leaves before a new file is opened, so right after a day
    /// rolls over there can be one more.
    /// </summary>
    public int maxFiles = 14;
    public bool useFiles = true;
    /// <summary>
    /// Bitmask of dropped levels. Initialize sets Debug, Info and Assert (1 | 2 | 8 = 11), so by
    /// default only Warning, Error and Exception are written.
    /// </summary>
    public int filterLevel;
    public bool includeStackTrace = true;

    /// <summary>
    /// _Append writes the length prefix only when encrypting, while _CollectLog expects a prefix on
    /// every record and decrypts each one.
    /// </summary>
    protected bool _encrypt = true;
    protected bool _useConsole = false;

    protected AESCrypt _crypt;
    public AESCrypt Crypt
    {
        get { return _crypt; }
    }

    private static readonly string key = "PLACEHOLDER_KEY_";

    protected static SysLog _instance;
    protected static bool _initialized;
    public static SysLog Instance
    {
        get
        {
            // _instance is assigned before Initialize, so the Filter calls inside it get this
            // object back from Instance. The lookup happens only once. If the object is later
            // destroyed, Instance returns a destroyed reference, the static helpers' null checks
            // fail and their messages are skipped.
            if (_instance == null && !_initialized)
            {
                _initialized = true;
                _instance = FindObjectOfType(typeof (SysLog)) as SysLog;
                if (_instance == null)
                {
                    GameObject go = new GameObject("SysLogger");
                    _instance = go.AddComponent<SysLog>();
                }
                _instance.Initialize();
            }
            return _instance;
        }
    }

    protected LogFile _logFile;
    protected StringBuilder _strBuilder;
    protected DateTime _now;
    private bool _reportingOpenFailure;

    public string LogDir
    {
        get 
        {
            return Path.Combine(Application.persistentDataPath, "log");
        }
    }

    public string[] LogFiles
    {
        get
        {
            string[] files;
            try
            {
                // Matches names of the form log-Y-M-D.log; a missing log directory throws and
                // yields an empty list.
                files = Directory.GetFiles(LogDir, "log-*-*-*.log");
            }
            catch (Exception)
            {
                files = new string[0];
            }
            return files;
        }
    }

    protected void Initialize()
    {
        DontDestroyOnLoad(gameObject);

        _now = DateTime.Now;
        _logFile = null;
        _strBuilder = new StringBuilder(1024);
        _crypt = new AESCrypt(key, null, 128, System.Security.Cryptography.CipherMode.CBC, System.Security.Cryptography.PaddingMode.PKCS7);

        Filter(Level.Debug);
        Filter(Level.Info);
        Filter(Level.Assert);

        Application.RegisterLogCallback(OnDebugIntercepted);
    }

    protected void OnDebugIntercepted(string logString, string stackTrace, LogType type)
    {
        Level level;
        switch (type)
        {
            // LogType.Log and LogType.Assert both map to Level.Debug here, so by default they are
            // filtered out.
            default:
                level = Level.Debug;
                break;
            case LogType.Warning:
                level = Level.Warning;
                break;
            case LogType.Error:
                level = Level.Error;
                break;
            case LogType.Exception:
                level = Level.Exception;
                break;
        }

        if (IsFiltered(level))
            return;

        // Intercepted messages go only to the file, never back to the console, and the stack trace
        // is appended on a new line when present.
        if (useFiles)
        {
            string msg = logString;
            if (includeStackTrace && stackTrace != null && stackTrace.Length > 0)
            {
                msg += "\n" + stackTrace;
            }
            PrintToFile(level, msg);
        }
    }

    protected void Print(Level level, string msg, UnityEngine.Object context = null)
    {
        if (IsFiltered(level))
            return;

        // Console and file output are exclusive: with _useConsole false, messages from the static
        // helpers go to the file.
        if (_useConsole)
        {
            PrintConsole(level, msg, context);
        }
        else if (useFiles)
        {
            PrintToFile(level, msg);
        }
    }

    protected void PrintToFile(Level level, string msg)
    {
        // Re-open a new log file at the next day
        if (_logFile != null && _now.Date != _logFile._date)
        {
            _logFile.Close();
            _logFile = null;
        }

        if (_logFile == null)
        {
            RemoveOld();

            try
            {
                // Month and day are not zero-padded, e.g. month 3 and day 7 give "-3-7.log", which
                // is why RemoveOld parses the numbers instead of comparing names.
                string filename = "log-" + _now.Year + "-" + _now.Month + "-" + _now.Day + ".log";
                filename = Path.Combine(LogDir, filename);

                CreateBaseDirectory(filename);
                _logFile = new LogFile(filename, _now.Date);
                _logFile._crypt = _crypt;
                _logFile._strBuilder = _strBuilder;

                // The header line is written only to a new or empty file; reopening a file from
                // earlier in the same day simply appends.
                if (_logFile.Length == 0)
                {
                    _logFile.AppendDate(_now, _encrypt);
                }
            }
            catch (Exception e)
            {
                // PrintConsole logs an error, which comes back through OnDebugIntercepted into
                // PrintToFile. If opening fails again there, this flag stops a second console
                // report, so the loop ends after one nested attempt. The message is dropped and
                // _logFile stays null, so the next message retries.
                if (!_reportingOpenFailure)
                {
                    _reportingOpenFailure = true;
                    try
                    {
                        PrintConsole(Level.Error, "SysLog failed to open log file for writing: " + e);
                    }
                    finally
                    {
                        _reportingOpenFailure = false;
                    }
                }
                return;
            }
        }

        _logFile.Append(_now, level, msg, _encrypt);
    }

    public bool IsFiltered(Level level)
    {
        return (filterLevel & (int)level) != 0;
    }

    protected void RemoveOld()
    {
        string[] files = LogFiles;
        Dictionary<string, DateTime> set = new Dictionary<string, DateTime>();
        foreach (string file in files)
        {
            string name = Path.GetFileNameWithoutExtension(file);
            // Each index is the position just after a dash, and IndexOf returning -1 gives 0. The
            // ordering check then rejects names with fewer than three dashes before the substrings
            // between the dashes are parsed as year, month and day.
            int idx_y = name.IndexOf("-") + 1;
            int idx_m = name.IndexOf("-", idx_y) + 1;
            int idx_d = name.IndexOf("-", idx_m) + 1;
            
            int y, m, d;
            if (idx_d > idx_m && idx_m > idx_y && 
                int.TryParse(name.Substring(idx_y, idx_m - idx_y - 1), out y) && 
                int.TryParse(name.Substring(idx_m, idx_d - idx_m - 1), out m) && 
                int.TryParse(name.Substring(idx_d), out d))
            {
                set[file] = new DateTime(y, m, d);
            }
        }

        // Remove 
        if (set.Count <= maxFiles)
            return;

        List<KeyValuePair<string, DateTime>> list = new List<KeyValuePair<string, DateTime>>(set);
        list.Sort((a, b) =>
        {
            return (a.Value.CompareTo(b.Value));
        });

        for (int i = 0; i + maxFiles < list.Count; i++)
        {
            try
            {
                File.Delete(list[i].Key);
            }
            catch (Exception)
            {
            }
        }
    }

    private static void CreateBaseDirectory(string path)
    {
        string dir = Path.GetDirectoryName(path);
        if (!string.IsNullOrEmpty(dir) && !Directory.Exists(dir))
        {
            // Automatically creates all directories in the path.
            Directory.CreateDirectory(dir);
        }
    }

    protected void Update()
    {
        // Messages logged in the same frame share one timestamp, and those logged before the first
        // Update use the time taken in Initialize.
        _now = System.DateTime.Now;
    }

    protected void OnDestroy()
    {
        if (_logFile != null)
        {
            _logFile.Close();
            _logFile = null;
        }

        // Unregister the log callback.
        Application.RegisterLogCallback(null);
    }

    public static void Debug(string msg, UnityEngine.Object context = null)
    {
        SysLog s = Instance;
        if (s != null)
            s.Print(SysLog.Level.Debug, msg, context);
    }

    public static void Info(string msg, UnityEngine.Object context = null)
    {
        SysLog s = Instance;
        if (s != null)
            s.Print(SysLog.Level.Info, msg, context);
    }

    public static void Warning(string msg, UnityEngine.Object context = null)
    {
        SysLog s = Instance;
        if (s != null)
            s.Print(SysLog.Level.Warning, msg, context);
    }

    public static void Assert(string msg, UnityEngine.Object context = null)
    {
        SysLog s = Instance;
        if (s != null)
            s.Print(SysLog.Level.Assert, msg, context);
    }

    public static void Error(string msg, UnityEngine.Object context = null)
    {
        SysLog s = Instance;
        if (s != null)
            s.Print(SysLog.Level.Error, msg, context);
    }

    public static void Exception(string msg, UnityEngine.Object context = null)
    {
        SysLog s = Instance;
        if (s != null)
            s.Print(SysLog.Level.Exception, msg, context);
    }

    /// <summary>
    /// Filter sets the level's bit so it is dropped; Unfilter clears it again.
    /// </summary>
    public static void Filter(Level level)
    {
        SysLog s = Instance;
        if (s != null)
            s.filterLevel |= (int)level;
    }

    public static void Unfilter(Level level)
    {
        SysLog s = Instance;
        if (s != null)
            s.filterLevel &= ~(int)level;
    }

    protected static void PrintConsole(Level level, string msg, UnityEngine.Object context = null)
    {
        switch (level)
        {
            // Debug and Info go to Debug.Log, Warning to LogWarning, and Assert, Error and
            // Exception to LogError.
            default:
                UnityEngine.Debug.Log(msg, context);
                break;
            case Level.Info:
                UnityEngine.Debug.Log(msg, context);
                break;
            case Level.Warning:
                UnityEngine.Debug.LogWarning(msg, context);
                break;
            case Level.Assert:
                UnityEngine.Debug.LogError(msg, context);
                break;
            case Level.Error:
                UnityEngine.Debug.LogError(msg, context);
                break;
            case Level.Exception:
                UnityEngine.Debug.LogError(msg, context);
                break;
        }
    }

    public static void CollectLog(Stream outputStream)
    {
        Instance._CollectLog(outputStream);
    }

    private void _CollectLog(Stream outputStream)
    {
        if (outputStream == null)
        {
            return;
        }

        string[] files = LogFiles;
        if (files == null || files.Length == 0)
        {
            return;
        };

        // Files are processed in ordinal path order.
        Array.Sort(files);

        foreach (string file in files)
        {
            try
            {
                // FileShare.ReadWrite lets today's file be read while LogFile still holds it open
                // for appending.
                using (FileStream fs = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    byte[] outbuf;

                    BinaryReader br = new BinaryReader(fs);

                    string msgFileStart = string.Format("*** Log Start: {0}\n", file);
                    outbuf = TextUtils.StringToByteArray(msgFileStart);
                    outputStream.Write(outbuf, 0, outbuf.Length);

                    long n = fs.Length;
                    // Each record is a 4-byte length followed by that many encrypted bytes.
                    // Reading stops at a truncated prefix or a length that is negative or runs
                    // past the end of the file, and zero-length records are skipped. A file that
                    // throws is skipped, and the loop goes on to the next file.
                    while (n > 0)
                    {
                        if (n < sizeof(Int32))
                            break;

                        int len = br.ReadInt32();
                        n -= sizeof(Int32);

                        if (len < 0 || len > n)
                            break;;

                        if (len != 0)
                        {
                            n -= len;
                            outbuf = br.ReadBytes(len);
                            outbuf = _crypt.DecryptBytes(outbuf);
                            outputStream.Write(outbuf, 0, outbuf.Length);
                        }
                    }

                    msgFileStart = string.Format("*** Log End: {0}\n", file);
                    outbuf = TextUtils.StringToByteArray(msgFileStart);
                    outputStream.Write(outbuf, 0, outbuf.Length);
                }
            }
            catch (Exception)
            {
            }
        }
    }

    public static string CollectLog()
    {
        return Instance._CollectLog();
    }

    private string _CollectLog()
    {
        try
        {
            MemoryStream ms = new MemoryStream();
            _CollectLog(ms);
            // The collected bytes are decoded as UTF-8; any exception while collecting or decoding
            // returns null.
            return Encoding.UTF8.GetString(ms.ToArray());
        }
        catch (System.Exception)
        {
            return null;
        }
    }

    protected class LogFile
    {
        public DateTime _date;
        FileStream _stream;
        BinaryWriter _writer;
        /// <summary>
        /// Shared with SysLog and cleared before each record, so records are built one at a time.
        /// </summary>
        public StringBuilder _strBuilder;
        public AESCrypt _crypt;

        public LogFile(string filename, DateTime _date)
        {
            // FileMode.Append continues an existing file for the same day, and FileShare.ReadWrite
            // leaves it readable by _CollectLog.
            _stream = new FileStream(filename, FileMode.Append, FileAccess.Write, FileShare.ReadWrite);
            _writer = new BinaryWriter(_stream);

            this._date = _date;
        }

        public long Length
        {
            get
            {
                return _stream.Length;
            }
        }

        public void AppendDate(DateTime time, bool encrypt)
        {
            _strBuilder.Length = 0;
            _strBuilder.AppendFormat("[{0:0000}/{1:00}/{2:00}] Log file created\n",
                    time.Year,
                    time.Month,
                    time.Day);
            _Append(_strBuilder.ToString(), encrypt);
        }

        public void Append(DateTime time, Level level, string msg, bool encrypt)
        {
            // Setup
            _strBuilder.Length = 0;
            _strBuilder.AppendFormat("[{0:00}:{1:00}:{2:00}][{3}] ",
                    time.Hour,
                    time.Minute,
                    time.Second,
                    level.ToString());

            // Write
            _strBuilder.Append(msg);
            _strBuilder.Append("\n");
            _Append(_strBuilder.ToString(), encrypt);
        }

        protected void _Append(string str, bool encrypt)
        {
            byte[] b = Encoding.UTF8.GetBytes(str);

            if (encrypt)
            {
                b = _crypt.Encrypt(b);
                // BinaryWriter writes the length as a 4-byte Int32, matching ReadInt32 in
                // _CollectLog. The flush after every record puts it on disk before the next
                // message.
                _writer.Write(b.Length);
            }

            _writer.Write(b);
            _writer.Flush();
        }

        /// <summary>
        /// Flushes the writer and closes the stream, ignoring any exception.
        /// </summary>
        public void Close()
        {
            try
            {
                if (_writer != null)
                {
                    _writer.Flush();
                    _writer = null;
                }

                if (_stream != null)
                {
                    _stream.Close();
                    _stream = null;
                }
            }
            catch (System.Exception)
            {
            }
        }
    }
}
