/*
 * Static helpers read and write whole files as ASCII text or raw bytes, and find a free file name
 * by putting a bracketed counter before the extension. The text and byte methods open one stream,
 * do a single read or write, and close the stream in a finally block; any exception is thrown on
 * to the caller. GetUniqueFilename calls GetIndexedFilename in a loop until File.Exists finds no
 * such file; both log unexpected exceptions through SELogging and return null instead of throwing.
 */
using System;
using System.Windows.Forms;
using System.IO;
using System.Text;

using Microsoft.VisualStudio.Shell;

using EnvDTE;

using CalteBex.Logging;

namespace CalteBex.Gadgets
{
    /// <summary>
    /// This class provides APIs for manipulating files.  It provides APIs to do
    /// the following:
    /// 
    /// - get/write file data
    /// 
    /// </summary>
    public class FileUtility
    {
        /// <summary>
        /// Get string of file contents
        /// </summary>
        /// <param name="filename">full path to file</param>
        /// <returns></returns>
        public static string GetFileString(string filename)
        {
            string strFileContents = "";
            StreamReader sr = null;
            try
            {
                // ASCII decoding turns every byte above 127 into '?', so non-ASCII text does not
                // come back as it was written.
                sr = new StreamReader(filename, System.Text.Encoding.ASCII);
                strFileContents = sr.ReadToEnd();
            }
            catch (Exception e)
            {
                throw e;
            }
            finally
            {
                if (sr != null)
                    sr.Close();
            }
            return strFileContents;
        }

        /// <summary>
        /// Write string to file.  If the file exists, it will be deleted first.
        /// </summary>
        /// <param name="filename"></param>
        /// <param name="data"></param>
        public static void WriteFileString(string filename, string data)
        {
            byte[] bArray = null;
            FileStream fs = null;
            try
            {
                // The CreateNew mode used below throws IOException when the file exists, so an
                // existing file has to be removed before it.
                if (System.IO.File.Exists(filename) == true)
                {
                    System.IO.File.Delete(filename);
                }

                // Characters outside ASCII are written as '?' bytes.
                bArray = System.Text.Encoding.ASCII.GetBytes(data);

                fs = new FileStream(filename, System.IO.FileMode.CreateNew);
                fs.Write(bArray, 0, bArray.Length);
            }
            catch (Exception e)
            {
                throw e;
            }
            finally
            {
                if (fs != null)
                    fs.Close();
            }
        }

        /// <summary>
        /// Appends a string to end of a file.  If the file does not exist, it will 
        /// be created with the data.
        /// </summary>
        /// <param name="filename">Name of the file to modify.</param>
        /// <param name="data">Actual string data to write to the end of the file.</param>
        public static void AppendFileString(string filename, string data)
        {
            byte[] bArray = null;
            FileStream fs = null;
            try
            {
                bArray = System.Text.Encoding.ASCII.GetBytes(data);
                // Append writes after the existing content; the else branch creates the file when
                // it is missing.
                if (System.IO.File.Exists(filename) == true)
                {
                    fs = new FileStream(filename, System.IO.FileMode.Append);
                }
                else
                {
                    fs = new FileStream(filename, System.IO.FileMode.CreateNew);
                }
                fs.Write(bArray, 0, bArray.Length);
            }
            catch (Exception e)
            {
                throw e;
            }
            finally
            {
                if (fs != null)
                    fs.Close();
            }
        }

        public static byte[] GetFileBuffer(string fileName)
        {
            FileStream FileManipStream = null;
            byte[] FileManipBuffer = null;
            try
            {
                FileManipStream = new FileStream(fileName, FileMode.Open, FileAccess.Read);
                // The buffer is sized to the whole file length, and that length is cast to int for
                // Read, so the file has to fit in one array.
                FileManipBuffer = new byte[FileManipStream.Length];
                FileManipStream.Read(FileManipBuffer, 0, (int)FileManipStream.Length);
            }
            catch (Exception e)
            {
                throw e;
            }
            finally
            {
                if (FileManipStream != null)
                    FileManipStream.Close();
            }
            return FileManipBuffer;
        }

        public static void WriteFileFromBuffer(string filename, byte[] data)
        {
            FileStream file = null;
            try
            {
                if (System.IO.File.Exists(filename) == true)
                {
                    System.IO.File.Delete(filename);
                }

                // As in WriteFileString, deleting first is what lets CreateNew succeed.
                file = new FileStream(filename, System.IO.FileMode.CreateNew);
                file.Write(data, 0, data.Length);
            }
            catch (Exception e)
            {
                throw e;
            }
            finally
            {
                if (file != null)
                    file.Close();
            }
        }

        /// <summary>
        /// Returns the first free numbered name. With files a.txt and a (1).txt present in C:\d,
        /// passing C:\d\a.txt tries C:\d\a (1).txt, then returns C:\d\a (2).txt.
        /// </summary>
        public static string GetUniqueFilename(string filename, bool testOriginalFilename)
        {
            int fileIndex = 1;
            string indexStr = "";
            string newFilename = "";

            try
            {
                // With testOriginalFilename false the original name is never returned, even when
                // no such file exists.
                if (testOriginalFilename == true && File.Exists(filename) == false)
                {
                    return filename;
                }

                do
                {
                    indexStr = "(" + fileIndex + ")";
                    newFilename = GetIndexedFilename(filename, indexStr);
                    // The counter goes up after each candidate is built, so the first candidate
                    // uses (1).
                    fileIndex++;
                } while (File.Exists(newFilename) == true);
                return newFilename;
            }
            catch (Exception e)
            {
                SELogging.HandleException(SEExceptionPolicy.UnexpectedException, e);
            }

            return null;
        }

        /// <summary>
        /// Joins directory, stem, a space, the index and the extension; C:\d\report.log with index
        /// "(3)" gives C:\d\report (3).log.
        /// </summary>
        public static string GetIndexedFilename(string filename, string index)
        {
            string dirname = "";
            string totalFilename = "";
            string filenameOnly = "";
            string extension = "";
            string newFilename = "";

            try
            {
                dirname = Path.GetDirectoryName(filename);
                totalFilename = Path.GetFileName(filename);
                filenameOnly = Path.GetFileNameWithoutExtension(totalFilename);
                extension = Path.GetExtension(totalFilename);

                // Combining the directory with the stem, not the full name, is what puts the index
                // before the extension; a null path makes Path.Combine throw, which is logged and
                // yields null.
                newFilename = Path.Combine(dirname, filenameOnly) + " " + index + extension;
                return newFilename;
            }
            catch (Exception e)
            {
                SELogging.HandleException(SEExceptionPolicy.UnexpectedException, e);
            }
            return null;
        }
    }
}
