/*
 * Records log messages to the console and to an encrypted log file in the log folder under
 * AppDef.ROOT_SPECIALFOLDER. Log stamps each message and drops it when bLog is false or its
 * magnitude is below verbosity. It prints the message on some platforms in debug builds, then
 * hands it to LogToFile. The first entry filed picks a file name from the current time, prunes
 * older files and creates the file through FileSystemUtils. Later entries are appended to that
 * file, whose name CopyLogFile also uses for export.
 */
using System;
using System.Linq;
using Xamarin.Forms;

namespace ralrovio.Utils
{
    public class LOGUtils
    {
        /// <summary>
        /// Minimum magnitude that gets output; magnitudes run 0 debug, 1 info, 2 warning, 3 and
        /// above error.
        /// </summary>
        static int verbosity = AppDef.VerbD;
        static bool log_to_file = true;
        /// <summary>
        /// Null until the first entry is filed; after that it names the file for every later entry.
        /// </summary>
        static string log_filename = null;
        /// <summary>
        /// Lets only one caller at a time check the file and append to it.
        /// </summary>
        static object locker = new object();

        /// <summary>
        /// The LOG object and its colour are built on every call, but output happens only when bLog
        /// is true and _magnitude reaches verbosity. Console output needs AppDef.DEBUG and appears
        /// only on iOS, Android and macOS, with iOS omitting the timestamp. The file is written
        /// whether or not DEBUG is set.
        /// </summary>
        public static void Log(string _TAG, string _msg, int _magnitude = 0, bool bLog = true)
        {
            LOG log = new LOG { Time = DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss.fff"), TAG = _TAG, Msg = _msg, Magnitude = _magnitude };

            log.LogColor = GetColorFromMag(log.Magnitude);

            if (bLog && log.Magnitude >= verbosity)
            {
                string mag = GetMagnitudeStr(_magnitude);
                if (AppDef.DEBUG)
                {
                    switch (Device.RuntimePlatform)
                    {
                        case Device.UWP:
                            break;
                        case Device.WPF:
                            break;
                        case Device.iOS:
                            Console.WriteLine(mag + " " + log.TAG + " : " + log.Msg);
                            break;
                        case Device.Android:
                            Console.WriteLine(log.Time + " - " + mag + " " + log.TAG + " : " + log.Msg);
                            break;
                        case Device.macOS:
                            Console.WriteLine(log.Time + " - " + mag + " " + log.TAG + " : " + log.Msg);
                            break;
                        default:
                            break;
                    }
                }

                LogToFile(log);
            }
        }

        private static void LogToFile(LOG log)
        {
            if (log_to_file == false)
                return;

            // Runs on the first entry. GenerateFilename puts the year first and zero-pads every
            // field, so names sort in time order. After the descending sort the first four are the
            // newest, and the rest are deleted; with seven files, the three oldest go.
            if(log_filename == null)
            {
                string[] existing_file = FileSystemUtils.GetFileListInDirectory(AppDef.ROOT_SPECIALFOLDER, AppDef.LOG_FOLDER_NAME);

                string[] old_deleted_file = null;
                if (existing_file != null && existing_file.Length > 4)
                {
                    old_deleted_file = new string[existing_file.Length - 4];

                    Array.Sort(existing_file);
                    Array.Reverse(existing_file);

                    for (int i = 4; i < existing_file.Length; i++)
                    {
                        FileSystemUtils.DeleteFileInDirectory(AppDef.ROOT_SPECIALFOLDER, AppDef.LOG_FOLDER_NAME, existing_file[i]);
                        old_deleted_file[i - 4] = existing_file[i];
                    }
                }

                log_filename = GenerateFilename();
                if (log_filename != null)
                {
                    try
                    {
                        lock (locker)
                        {
                            if (FileSystemUtils.FileExists(AppDef.ROOT_SPECIALFOLDER, log_filename, AppDef.LOG_FOLDER_NAME) == false)
                            {
                                InitFile(log_filename);
                            }
                            // Records each deleted name in the new file so the pruning can be
                            // traced later.
                            if (old_deleted_file != null)
                            {
                                if (FileSystemUtils.FileExists(AppDef.ROOT_SPECIALFOLDER, log_filename, AppDef.LOG_FOLDER_NAME))
                                {
                                    for (int i = 0; i < old_deleted_file.Length; i++)
                                    {
                                        // Each line is encrypted on its own, and the newline stays
                                        // outside the encrypted text, so the file can be split by
                                        // line and each entry decrypted separately.
                                        string content = Cryptography.Encrypt("Deleted old Log file : " + old_deleted_file[i]) + "\n";
                                        FileSystemUtils.AppendString(AppDef.ROOT_SPECIALFOLDER, log_filename, content, AppDef.LOG_FOLDER_NAME);
                                    }
                                }
                            }
                        }
                    }
                    catch
                    {

                    }
                }
            }

            // Appends only while the file exists; otherwise the entry is dropped. Exceptions are
            // swallowed, so this step never throws to Log's caller.
            if(log_filename != null)
            {
                try
                {
                    lock (locker)
                    {
                        if (FileSystemUtils.FileExists(AppDef.ROOT_SPECIALFOLDER, log_filename, AppDef.LOG_FOLDER_NAME))
                        {
                            string mag = GetMagnitudeStr(log.Magnitude);
                            string content = Cryptography.Encrypt(log.Time + " - " + mag + log.TAG + " : " + log.Msg) + "\n";
                            FileSystemUtils.AppendString(AppDef.ROOT_SPECIALFOLDER, log_filename, content, AppDef.LOG_FOLDER_NAME);
                        }
                    }
                }
                catch
                {

                }
            }
        }

        /// <summary>
        /// Builds "log_" + year-month-day_hour-minute + ".txt" with zero padding; month 3, for
        /// example, becomes "03". Two sessions started in the same minute get the same name, and
        /// the later one appends to the existing file because InitFile only runs when the file is
        /// missing.
        /// </summary>
        private static string GenerateFilename()
        {
            int val = DateTime.Now.Year;
            string str = string.Format("{0:D4}", val); // like 2014

            string name = "log_" + str + "-";
            val = DateTime.Now.Month;
            str = string.Format("{0:D2}", val); // like 11
            name += str + "-";

            val = DateTime.Now.Day;
            str = string.Format("{0:D2}", val); // like 11
            name += str + "_";

            val = DateTime.Now.Hour;
            str = string.Format("{0:D2}", val); // like 11
            name += str + "-";

            val = DateTime.Now.Minute;
            str = string.Format("{0:D2}", val); // like 11
            name += str + ".txt";

            return name;
        }

        /// <summary>
        /// Sorts names ascending so the oldest come first, deletes all but the five newest, then
        /// creates the empty new file.
        /// </summary>
        private static void InitFile(string log_filename)
        {
            string[] existing_file = FileSystemUtils.GetFileListInDirectory(AppDef.ROOT_SPECIALFOLDER, AppDef.LOG_FOLDER_NAME);
            if (existing_file != null)
                Array.Sort(existing_file, StringComparer.InvariantCulture);

            if (existing_file != null && existing_file.Length >= 5)
            {
                int delete_n = existing_file.Length - 5;
                for (int i = 0; i < delete_n; i++)
                {
                    FileSystemUtils.DeleteFileInDirectory(AppDef.ROOT_SPECIALFOLDER, AppDef.LOG_FOLDER_NAME, existing_file[i]);
                }
            }

            FileSystemUtils.NewFile(AppDef.ROOT_SPECIALFOLDER, log_filename, AppDef.LOG_FOLDER_NAME);
        }

        /// <summary>
        /// Copies the current session's file into dst_path joined with AppDef.EXPORT_FOLDER_NAME,
        /// creating that folder when needed and overwriting an earlier copy. Returns the
        /// destination file path. It relies on log_filename, which is set only after a first entry
        /// has been filed.
        /// </summary>
        public static string CopyLogFile(string dst_path)
        {
            if (dst_path == null)
                return null;

            dst_path = System.IO.Path.Combine(dst_path, AppDef.EXPORT_FOLDER_NAME);
            if (System.IO.Directory.Exists(dst_path) == false)
            {
                // Try to create the directory.
                System.IO.DirectoryInfo di = System.IO.Directory.CreateDirectory(dst_path);
                if (di.Exists == false)
                    return null;
            }

            string dst_file_path = System.IO.Path.Combine(dst_path, log_filename);
            if (dst_file_path == null)
                return null;

            string src_path = System.Environment.GetFolderPath(AppDef.ROOT_SPECIALFOLDER);
            if (src_path == null)
                return null;

            src_path = System.IO.Path.Combine(src_path, AppDef.LOG_FOLDER_NAME);
            if (src_path == null)
                return null;

            string src_file_path = System.IO.Path.Combine(src_path, log_filename);
            if (src_file_path == null)
                return null;

            System.IO.File.Copy(src_file_path, dst_file_path, true);

            return dst_file_path;
        }

        /// <summary>
        /// Magnitudes of 3 and above share red, and negative ones fall through to light gray.
        /// </summary>
        private static System.Drawing.Color GetColorFromMag(int mag)
        {
            if (mag == 0) return System.Drawing.Color.White;
            else if (mag == 1) return System.Drawing.Color.Yellow;
            else if (mag == 2) return System.Drawing.Color.Orange;
            else if (mag >= 3) return System.Drawing.Color.Red;
            else return System.Drawing.Color.LightGray;
        }

        /// <summary>
        /// Uses the same bands as GetColorFromMag, with "[0]" for negative magnitudes.
        /// </summary>
        private static string GetMagnitudeStr(int mag)
        {
            if (mag == 0) return "[D]";
            else if (mag == 1) return "[I]";
            else if (mag == 2) return "[W]";
            else if (mag >= 3) return "[E]";
            else return "[0]";
        }

        /// <summary>
        /// A single entry; Time is already formatted text, and LogColor is derived from Magnitude.
        /// </summary>
        public class LOG
        {
            public string Time { get; set; }
            public string TAG { get; set; }
            public string Msg { get; set; }
            public int Magnitude { get; set; }
            public System.Drawing.Color LogColor { get; set; }
        }
    }
}
