/*
 * Appends a line to a text file or reads from one; a null path falls back to a fixed default file.
 */
using System;
using System.IO;

namespace okulZili.utils
{
    class fileProcess
    {
        /// <summary>
        /// Always returns 1; a failure to open or write throws to the caller.
        /// </summary>
        public int writeFile(String str,String path)
        {
            if (path == null)
            {
                path = @"D:\roleTest.txt";
            }

            StreamWriter sw = System.IO.File.AppendText(path);
            sw.WriteLine(str);
            sw.Close();

            return 1;
        }

        /// <summary>
        /// Returns only the first line, or null when the file is empty.
        /// </summary>
        public  String readFile(String path)
        {
            String result = "";
            if (path == null)
            {
                path = @"D:\roleTest.txt";
            }
            
            StreamReader sr = new StreamReader(path);

            result = sr.ReadLine();

            sr.Close();

            return result;

        }

        public String readAllDataFromFile(String path)
        {
            String result = string.Empty;

            if (path == null)
            {
                path = @"D:\roleTest.txt";
            }


            StreamReader sr = new StreamReader( path);

            String line = sr.ReadLine();
            // Each line gets a leading newline, so lines a and b give "\na\nb", and an empty file
            // gives an empty string.
            while (line != null)
            {
                result = result + "\n" + line;
                line = sr.ReadLine();
            }

            sr.Close();

            return result;

        }

    }
}
