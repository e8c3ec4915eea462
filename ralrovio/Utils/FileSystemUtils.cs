/*
 * Wraps System.IO calls for listing, creating, writing, appending and reading files, in two
 * families of overloads. One family resolves a base folder from an Environment.SpecialFolder; the
 * other takes a base path string. Both optionally join a subdirectory before the file name. Most
 * methods rethrow any exception, while the byte-array WriteFile overloads and
 * GetFileListInDirectory log it and return an error code or null instead. Writers leave existing
 * files alone when overrideFile is false. The append methods only touch files that already exist,
 * so a file must be created first, for example with NewFile as LOGUtils does.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Xamarin.Forms;
using ralrovio;

namespace ralrovio.Utils
{
	public class FileSystemUtils
	{
        /// <summary>
        /// Tag for the log entries this class writes.
        /// </summary>
        const string TAG = "FileSystemUtils";

        /// <summary>
        /// Returns file names only, not full paths, for the files directly inside the special
        /// folder joined with folder_path, in the order Directory.GetFiles gives them. An empty
        /// folder gives an empty array. A missing folder or any other error is logged and gives
        /// null.
        /// </summary>
        public static string[] GetFileListInDirectory(Environment.SpecialFolder sf_path, string folder_path)
        {
            string[] file_entries = null;

            try
            {
                // Process the list of files found in the directory.
                string[] fileEntries = Directory.GetFiles(Path.Combine(Environment.GetFolderPath(sf_path), folder_path), "*");
                if (fileEntries != null)
                {
                    file_entries = new string[fileEntries.Length];
                    for (int i = 0; i < fileEntries.Length; i++)
                    {
                        int idx = -1;
                        // WPF paths are split on backslashes and other platforms on forward
                        // slashes. LastIndexOf returns -1 when no separator is found, so idx
                        // becomes 0 and the whole string is kept. For "/data/logs/a.txt" the last
                        // slash is at index 10, idx is 11 and the name is "a.txt".
                        if (Device.RuntimePlatform == Device.WPF) idx = fileEntries[i].LastIndexOf("\\", StringComparison.Ordinal) + 1;
                        else idx = fileEntries[i].LastIndexOf("/", StringComparison.Ordinal) + 1;
                        if (idx >= 0 && idx < fileEntries[i].Length)
                        {
                            string f = fileEntries[i].Substring(idx);
                            file_entries[i] = f;
                        }
                        else
                        {
                            // Only reached when the separator is the last character, leaving no
                            // name after it. The entry still fills its slot, so indexes line up
                            // with the listing.
                            file_entries[i] = "filename not valid";
                        }
                    }
                }
            }
            catch(Exception e)
            {
                LOGUtils.Log(TAG, "Exception " + e.Message, 2);
            }

            return file_entries;
        }

        /// <summary>
        /// Deletes every file directly in path. Subdirectories and their contents are untouched
        /// because Directory.GetFiles with "*" is not recursive. A failure on one file stops the
        /// loop, leaving the remaining files in place, and the exception is passed on to the
        /// caller.
        /// </summary>
        public static void DeleteFilesInDirectory(string path)
        {
            try
            {
                string[] fileEntries = Directory.GetFiles(path, "*");
                if (fileEntries.Length > 0)
                {
                    for (int i = 0; i < fileEntries.Length; i++)
                    {
                        File.Delete(fileEntries[i]);
                    }
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// A null folderName deletes from the special folder itself. A file that does not exist is
        /// not an error; nothing happens.
        /// </summary>
        public static void DeleteFileInDirectory(Environment.SpecialFolder specialFolder, string folderName, string file_to_delete)
        {
            try
            {
                var path = Environment.GetFolderPath(specialFolder);
                if (folderName != null)
                    path = Path.Combine(path, folderName);
                var file_path = Path.Combine(path, file_to_delete);
                if (File.Exists(file_path))
                {
                    File.Delete(file_path);
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Returns without creating anything when a file, not a folder, already has that name.
        /// Directory.CreateDirectory also creates missing parent folders and does nothing when the
        /// directory already exists.
        /// </summary>
        public static void CreateFolder(Environment.SpecialFolder specialFolder, string folderName)
        {
            try
            {
                var path = Environment.GetFolderPath(specialFolder);
                if (path != null)
                {
                    var folder_path = Path.Combine(path, folderName);
                    if (File.Exists(folder_path))
                    {
                        return;
                    }
                    Directory.CreateDirectory(folder_path);
                }
                else
                {
                    return;
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Path.Combine throws for a null folderName, and that exception reaches the caller.
        /// </summary>
        public static bool FolderExists(Environment.SpecialFolder specialFolder, string folderName)
        {
            try
            {
                return Directory.Exists(Path.Combine(Environment.GetFolderPath(specialFolder), folderName));
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Only builds the path string; nothing is checked or created on disk.
        /// </summary>
        public static string GetFolderPath(Environment.SpecialFolder specialFolder, string folderName)
        {
            try
            {
                return Path.Combine(Environment.GetFolderPath(specialFolder), folderName);
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Unlike most methods here, this one logs the exception at error level before passing it
        /// on.
        /// </summary>
        public static bool FileExists(Environment.SpecialFolder specialFolder, string file, string directory = null)
        {
            try
            {
                var path = Environment.GetFolderPath(specialFolder);
                if (directory != null)
                    path = Path.Combine(path, directory);
                return File.Exists(Path.Combine(path, file));
            }
            catch (Exception e)
            {
                LOGUtils.Log("File System", "Exception " + e.Message, AppDef.VerbE);
                throw e;
            }
        }

        /// <summary>
        /// With a null directory this checks the special folder itself.
        /// </summary>
        public static bool DirectoryExists(Environment.SpecialFolder specialFolder, string directory = null)
        {
            try
            {
                var path = Environment.GetFolderPath(specialFolder);
                if (directory != null)
                    path = Path.Combine(path, directory);
                return Directory.Exists(path);
            }
            catch (Exception e)
            {
                LOGUtils.Log("File System", "Exception " + e.Message, AppDef.VerbE);
                throw e;
            }
        }

		/// <summary>
		/// File.WriteAllText creates the file or replaces its whole content. With overrideFile
		/// false an existing file is kept, and the caller gets no sign that nothing was written.
		/// </summary>
		public static void WriteFile (Environment.SpecialFolder specialFolder, string file, string content, string directory = null, bool overrideFile = true)
		{
			try {

				var path = Environment.GetFolderPath (specialFolder);
				if (directory != null)
					path = Path.Combine (path, directory);
				var new_path = Path.Combine (path, file);

				if (overrideFile == true) {
					File.WriteAllText (new_path, content);
				} else {
					if (!File.Exists (new_path))
						File.WriteAllText (new_path, content);
				}
			} catch (Exception e) {
				throw e;
			}
		}

        /// <summary>
        /// Follows the same override rule as WriteFile; File.WriteAllLines ends every string with a
        /// line terminator.
        /// </summary>
        public static void WriteAllLines(Environment.SpecialFolder specialFolder, string file, string[] lines, string directory = null, bool overrideFile = true)
        {
            try
            {
                var path = Environment.GetFolderPath(specialFolder);
                if (directory != null)
                    path = Path.Combine(path, directory);
                var new_file = Path.Combine(path, file);

                if (overrideFile == true)
                {
                    File.WriteAllLines(new_file, lines);
                }
                else
                {
                    if (!File.Exists(new_file))
                        File.WriteAllLines(new_file, lines);
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Reports the outcome instead of throwing. It returns Success after writing, and
        /// FileAlreadyExists when overrideFile is false and the file is already there. A null base
        /// path, or any exception (logged at magnitude 2), gives FileGenError.
        /// </summary>
        public static ErrorCode WriteFile (Environment.SpecialFolder specialFolder, string file, byte[] content, string directory = null, bool overrideFile = true)
		{
            ErrorCode err_code = ErrorCode.FileGenError;
			try {
				var path = Environment.GetFolderPath (specialFolder);
				if (path != null) {
					if (directory != null)
						path = Path.Combine (path, directory);
					var new_path = Path.Combine (path, file);

					if (overrideFile == true) {
                        File.WriteAllBytes(new_path, content);
                        err_code = ErrorCode.Success;
                    } else {
						if (!File.Exists (new_path))
                        {
							File.WriteAllBytes (new_path, content);
                            err_code = ErrorCode.Success;
                        }
                        else
                        {
                            err_code = ErrorCode.FileAlreadyExists;
                        }
                    }
				} else {
                    err_code = ErrorCode.FileGenError;
                }
			} catch (Exception e) {
                err_code = ErrorCode.FileGenError;
                LOGUtils.Log (TAG, "Exception " + e.Message, 2);
            }

            return err_code;
		}

        /// <summary>
        /// With overrideFile true, an existing file is truncated to zero length. File.Create
        /// returns an open stream, and disposing it at once releases the handle so later appends
        /// can open the file. Exceptions are passed on, so this method never returns FileGenError
        /// from the catch.
        /// </summary>
        public static ErrorCode NewFile(Environment.SpecialFolder specialFolder, string file, string directory = null, bool overrideFile = true)
        {
            ErrorCode err_code = ErrorCode.FileGenError;
            try
            {
                
                var path = Environment.GetFolderPath(specialFolder);
                if (directory != null)
                    path = Path.Combine(path, directory);
                var new_path = Path.Combine(path, file);


                if (overrideFile == true)
                {
                    File.Create(new_path).Dispose();
                    err_code = ErrorCode.Success;
                }
                else
                {
                    if (!File.Exists(new_path))
                    {
                        File.Create(new_path).Dispose();
                        err_code = ErrorCode.Success;
                    }
                    else
                    {
                        err_code = ErrorCode.FileAlreadyExists;
                    }
                }
            }
            catch (Exception e)
            {
                err_code = ErrorCode.FileGenError;
                throw e;
            }

            return err_code;
        }

        /// <summary>
        /// Appends the raw bytes only when the file exists; otherwise nothing happens and no error
        /// is raised. FileMode.Append starts writing at the end, and the using block closes the
        /// stream even if Write throws.
        /// </summary>
        public static void AppendContent(Environment.SpecialFolder specialFolder, string file, byte[] content, string directory = null)
		{
			try {
				var path = Environment.GetFolderPath (specialFolder);
				if (directory != null)
					path = Path.Combine (path, directory);
				var new_path = Path.Combine (path, file);

				if (File.Exists (new_path) == true) {
					using (FileStream fs = new FileStream (new_path, FileMode.Append)) {
						fs.Write (content, 0, content.Length);
					}
				}
			} catch (Exception e) {
				throw e;
			}
		}

		/// <summary>
		/// Appends text without adding a newline, so callers add their own line ending, as LOGUtils
		/// does. A missing file is skipped silently.
		/// </summary>
		public static void AppendString (Environment.SpecialFolder specialFolder, string file, string content, string directory = null)
		{
			try {
				var path = Environment.GetFolderPath (specialFolder);
				if (directory != null)
					path = Path.Combine (path, directory);
				var new_path = Path.Combine (path, file);

				if (File.Exists (new_path) == true) {
					File.AppendAllText (new_path, content);
				}
			} catch (Exception e) {
				throw e;
			}
		}

        /// <summary>
        /// Ends each line with a line terminator; a missing file is skipped silently.
        /// </summary>
        public static void AppendAllLines(Environment.SpecialFolder specialFolder, string file, IEnumerable<string> lines, string directory = null)
        {
            try
            {
                var path = Environment.GetFolderPath(specialFolder);
                if (directory != null)
                    path = Path.Combine(path, directory);
                var new_path = Path.Combine(path, file);

                if (File.Exists(new_path) == true)
                {
                    File.AppendAllLines(new_path, lines);
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Returns null, not an empty string, when the file does not exist.
        /// </summary>
        public static string ReadFile (Environment.SpecialFolder specialFolder, string file, string directory = null)
		{
			try {
				var path = Environment.GetFolderPath (specialFolder);
				if (directory != null)
					path = Path.Combine (path, directory);

                var new_path = Path.Combine(path, file);

                if (File.Exists (new_path))
                {
					return File.ReadAllText (new_path);
				} else
					return null;
			} catch (Exception e) {
				throw e;
			}
		}

        /// <summary>
        /// Returns null when the file does not exist, so callers must check before using the array.
        /// </summary>
        public static byte[] ReadFileBytes(Environment.SpecialFolder specialFolder, string file, string directory = null)
        {
            try
            {
                var path = Environment.GetFolderPath(specialFolder);
                if (directory != null)
                    path = Path.Combine(path, directory);
                var new_path = Path.Combine(path, file);
                if (File.Exists(new_path))
                {
                    return File.ReadAllBytes(new_path);
                }
                else
                    return null;
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Has no existence check, so a missing file surfaces as the FileNotFoundException from
        /// File.ReadAllLines.
        /// </summary>
        public static string[] ReadFileLines(Environment.SpecialFolder specialFolder, string file, string directory = null)
        {
            try
            {
                var path = Environment.GetFolderPath(specialFolder);
                if (directory != null)
                    path = Path.Combine(path, directory);
                return File.ReadAllLines(Path.Combine(path, file));
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Works like the special-folder listing, but always splits on forward slashes whatever the
        /// platform. It logs the whole exception text rather than only its message.
        /// </summary>
        public static string[] GetFileListInDirectory(string path, string folder_path)
        {
            string[] file_entries = null;

            try
            {
                // Process the list of files found in the directory.
                string[] fileEntries = Directory.GetFiles(Path.Combine(path, folder_path), "*");
                if (fileEntries != null)
                {
                    file_entries = new string[fileEntries.Length];
                    for (int i = 0; i < fileEntries.Length; i++)
                    {
                        int idx = fileEntries[i].LastIndexOf("/", StringComparison.Ordinal) + 1;
                        // idx is at least 0 here, so only a trailing slash leads to the
                        // placeholder name.
                        if (idx < fileEntries[i].Length)
                        {
                            string f = fileEntries[i].Substring(idx);
                            file_entries[i] = f;
                        }
                        else
                        {
                            file_entries[i] = "filename not valid";
                        }
                    }
                }
            }
            catch (Exception e)
            {
                LOGUtils.Log(TAG, "Exception " + e, 2);
            }

            return file_entries;
        }

        /// <summary>
        /// Checks Directory.Exists, so an existing folder returns early, whereas the special-folder
        /// overload checks for a file of that name.
        /// </summary>
        public static void CreateFolder(string path, string folderName)
        {
            try
            {
                var folder_path = Path.Combine(path, folderName);
                if (Directory.Exists(folder_path))
                {
                    return;
                }
                Directory.CreateDirectory(folder_path);
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        public static bool FolderExists(string path, string folderName)
        {
            try
            {
                return Directory.Exists(Path.Combine(path, folderName));
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// path is used as given; directory, when not null, is inserted between it and file.
        /// </summary>
        public static bool FileExists(string path, string file, string directory = null)
        {
            try
            {
                var new_path = path;
                if (directory != null)
                    new_path = Path.Combine(new_path, directory);
                return File.Exists(Path.Combine(new_path, file));
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// With overrideFile false an existing file is left untouched, and the caller gets no
        /// indication of it.
        /// </summary>
        public static void WriteFile(string path, string file, string content, string directory = null, bool overrideFile = true)
        {
            try
            {
                var new_path = path;
                if (directory != null)
                    new_path = Path.Combine(new_path, directory);
                var new_file = Path.Combine(new_path, file);

                if (overrideFile == true)
                {
                    File.WriteAllText(new_file, content);
                }
                else
                {
                    if (!File.Exists(new_file))
                        File.WriteAllText(new_file, content);
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Gives the same results as the special-folder byte overload: Success, FileAlreadyExists,
        /// or FileGenError for a null path or any logged exception.
        /// </summary>
        public static ErrorCode WriteFile(string path, string file, byte[] content, string directory = null, bool overrideFile = true)
        {
            ErrorCode err_code = ErrorCode.FileGenError;
            try
            {
                var new_path = path;
                if (new_path != null)
                {
                    if (directory != null)
                        new_path = Path.Combine(new_path, directory);
                    var new_file = Path.Combine(new_path, file);

                    if (overrideFile == true)
                    {
                        File.WriteAllBytes(new_file, content);
                        err_code = ErrorCode.Success;
                    }
                    else
                    {
                        if (!File.Exists(new_file))
                        {
                            File.WriteAllBytes(new_file, content);
                            err_code = ErrorCode.Success;
                        }
                        else
                        {
                            err_code = ErrorCode.FileAlreadyExists;
                        }
                    }
                }
                else
                {
                    err_code = ErrorCode.FileGenError;
                }
            }
            catch (Exception e)
            {
                LOGUtils.Log(TAG, "Exception " + e, 2);
                err_code = ErrorCode.FileGenError;
            }

            return err_code;
        }

        /// <summary>
        /// Writing an empty byte array creates the file, or empties an existing one when
        /// overrideFile is true. Unlike the special-folder NewFile, no error code is returned.
        /// </summary>
        public static void NewFile(string path, string file, string directory = null, bool overrideFile = true)
        {
            try
            {
                var new_path = path;
                if (directory != null)
                    new_path = Path.Combine(new_path, directory);
                var new_file = Path.Combine(new_path, file);

                if (overrideFile == true)
                {
                    File.WriteAllBytes(new_file, new byte[] { });
                }
                else
                {
                    if (!File.Exists(new_file))
                        File.WriteAllBytes(new_file, new byte[] { });
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Appends only to an existing file, and adds no newline.
        /// </summary>
        public static void AppendString(string path, string file, string content, string directory = null)
        {
            try
            {
                var new_path = path;
                if (directory != null)
                    new_path = Path.Combine(new_path, directory);
                var new_file = Path.Combine(new_path, file);

                if (File.Exists(new_file) == true)
                {
                    File.AppendAllText(new_file, content);
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Returns null when the file is missing.
        /// </summary>
        public static string ReadFile(string path, string file, string directory = null)
        {
            try
            {
                var new_path = path;
                if (directory != null)
                    new_path = Path.Combine(new_path, directory);
                var new_file = Path.Combine(new_path, file);

                if (File.Exists(new_file))
                {
                    return File.ReadAllText(new_file);
                }
                else
                    return null;
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        public static byte[] ReadFileBytes(string path, string file, string directory = null)
        {
            try
            {
                var new_path = path;
                if (directory != null)
                    new_path = Path.Combine(new_path, directory);
                var new_file = Path.Combine(new_path, file);
                if (File.Exists(new_file))
                {
                    return File.ReadAllBytes(new_file);
                }
                else
                    return null;
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Lets the exception for a missing file reach the caller, like the special-folder
        /// overload.
        /// </summary>
        public static string[] ReadFileLines(string path, string file, string directory = null)
        {
            try
            {
                var new_path = path;
                if (directory != null)
                    new_path = Path.Combine(new_path, directory);
                return File.ReadAllLines(Path.Combine(new_path, file));
            }
            catch (Exception e)
            {
                throw e;
            }
        }
    }
}
