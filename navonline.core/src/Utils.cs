/*
 * Holds shared logging paths and small helpers. The static paths start at a fixed directory.
 * Constructing a Utils instance switches both paths to a log folder under the temp path and
 * creates that folder. This changes where every later Logger and Log call writes, including the
 * calls from HttpUtil.
 */
using System;
using System.IO;
using System.Text;

namespace navonline.core
{
    public class Utils
    {
        public static string loggerpath = @"d:\temp\log\Logger.log";
        public static string xmlpath = @"d:\temp\log\";

        public Utils()
        {
            xmlpath = Path.GetTempPath() + @"\log\";
            loggerpath = Path.GetTempPath() + @"\log\logger.log";
            
            if (!Directory.Exists(Path.GetTempPath() + @"\log"))
            {
                Directory.CreateDirectory(Path.GetTempPath() + @"\log");
            }
        }

        public static string Base64Encode(string plainText)
        {
            var plainTextBytes = Encoding.UTF8.GetBytes(plainText);
            return Convert.ToBase64String(plainTextBytes);
        }

        /// <summary>
        /// Opens, appends to and closes the file on each call; the directory must already exist.
        /// </summary>
        public static void Logger(string lines, string path, bool showInConsole)
        {
            var sw = new StreamWriter(path, true);
            sw.WriteLine(lines);
            sw.Close();
            if (showInConsole)
            {
                Console.WriteLine(lines);
            }
        }

        public static void Log(string lines)
        {
            var sw = new StreamWriter(loggerpath, true);
            sw.WriteLine(DateTime.Now);
            sw.WriteLine(lines);
            sw.Close();
        }

        public static bool isvatnumberok(string vatnum)
        {
            if (string.IsNullOrEmpty(vatnum)) return false;
            vatnum = vatnum.Trim();
            // Checks the format only: "12345678-1-42" has 13 characters with hyphens at indexes 8
            // and 10 and passes; the digits are not checked.
            if (!((vatnum.Length == 13) && (vatnum.Substring(8, 1) == "-") && (vatnum.Substring(10, 1) == "-")))
            {
                return false;
            }
            return true;
        }
    }
}
