/*
 * Backs up and restores a fixed data folder that holds the AM01.db database and an audioFiles
 * folder of recordings. dataBackup copies both into a new timestamped folder under a chosen
 * directory. applyBackup checks a backup folder's layout and hands its database to
 * backupAdaptor.getReadBackupDatabase, then copies back only the recordings not already present.
 * getBackup overwrites the live AM01.db with a chosen file. Depending on the method, failure comes
 * back as a negative code, as false, or not at all.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace okulZili.utils
{
    class backup
    {
        /// <summary>
        /// Returns 1 on success, or the code of the first failing check: -1 no backup folder, -2 no
        /// data folder, -3 no audioFiles folder, -4 no AM01.db, -5 when the database read does not
        /// return 1. All checks run before any copy, so a negative code means no recording was
        /// copied.
        /// </summary>
        public int applyBackup(string backupPath)
        {
            string savePath = @"C:\Users\Public\Documents\AM01\";

            if (!System.IO.Directory.Exists(backupPath))
            {
                return -1;
            }

            if (!System.IO.Directory.Exists(backupPath + @"\data"))
            {
                return -2;
            }
            
            if (!System.IO.Directory.Exists(backupPath + @"\audioFiles"))
            {
                return -3;
            }

            if (!System.IO.File.Exists(backupPath + @"\data\AM01.db"))
            {
                return -4;
            }

            okulZili.adapter.backupAdaptor backAdaptor = new okulZili.adapter.backupAdaptor();
            // Only a result of exactly 1 counts as success; any other value stops before the
            // recordings are copied.
            int readResult = backAdaptor.getReadBackupDatabase(backupPath+@"\data\AM01.db");
            
            if (readResult != 1)
            {
                return -5;
            }

            //ses kayıtları dosyasını kopyalama
            DirectoryInfo sourcedir = new DirectoryInfo(backupPath + @"\audioFiles");
            FileInfo[] filenames = sourcedir.GetFiles();
            foreach (FileInfo file in filenames)
            {
                // full path, including the file name
                String resultFileName = Path.Combine(savePath + @"\audioFiles", file.Name);
                // Recordings whose names already exist in the live folder are left untouched, so a
                // restore adds files but does not overwrite or remove them.
                if (!System.IO.File.Exists(resultFileName))
                {
                    file.CopyTo(resultFileName, false);
                }
            }

            return 1;

        }

        /// <summary>
        /// Returns true when the database and every recording were copied, and false on the first
        /// exception; files copied before that failure stay in the new folder.
        /// </summary>
        public bool dataBackup(string folderPathstr)
        {
            try
            {
                string path = @"C:\Users\Public\Documents\AM01\";
                // The timestamp parts are not zero-padded, so month 3 and minute 7 appear as 3 and
                // 7, and two backups made in the same second get the same name.
                String folderName = "dorsavik_" + DateTime.Now.Year.ToString() + "_" + DateTime.Now.Month.ToString() + "_" + DateTime.Now.Day.ToString() + "_" + DateTime.Now.Hour.ToString() + "_" + DateTime.Now.Minute.ToString() + "_" + DateTime.Now.Second.ToString();
                String folderPath = folderPathstr + @"\" + folderName;
                // A just-created folder has no data or audioFiles subfolder, so both are created
                // here before the copies.
                if (!System.IO.Directory.Exists(folderPath))
                {
                    System.IO.Directory.CreateDirectory(folderPath);

                    if (!System.IO.Directory.Exists(folderPath + @"\data"))
                    {
                        System.IO.Directory.CreateDirectory(folderPath + @"\data");
                    }

                    else
                    {
                        System.IO.Directory.Delete(folderPath + @"\data", true);
                    }


                    if (!System.IO.Directory.Exists(folderPath + @"\audioFiles"))
                    {
                        System.IO.Directory.CreateDirectory(folderPath + @"\audioFiles");
                    }

                    else
                    {
                        System.IO.Directory.Delete(folderPath + @"\audioFiles", true);
                    }

                    //database dosyasını kopyalama
                    System.IO.File.Copy(path + "AM01.db", folderPath + @"\data" + @"\AM01.db");


                    //ses kayıtları dosyasını kopyalama
                    DirectoryInfo sourcedir = new DirectoryInfo(path + @"\audioFiles");
                    FileInfo[] filenames = sourcedir.GetFiles();
                    foreach (FileInfo file in filenames)
                    {
                        // full path, including the file name
                        String resultFileName = Path.Combine(folderPath + @"\audioFiles", file.Name);
                        // The copy does not overwrite, so a name clash in the target throws and
                        // the method returns false.
                        file.CopyTo(resultFileName, false);
                    }

                }
                else
                {
                    // A folder with the same name, left by a backup in the same second, is deleted
                    // with its contents and rebuilt the same way.
                    System.IO.Directory.Delete(folderPath, true);

                    System.IO.Directory.CreateDirectory(folderPath);

                    if (!System.IO.Directory.Exists(folderPath + @"\data"))
                    {
                        System.IO.Directory.CreateDirectory(folderPath + @"\data");
                    }

                    else
                    {
                        System.IO.Directory.Delete(folderPath + @"\data", true);
                    }


                    if (!System.IO.Directory.Exists(folderPath + @"\audioFiles"))
                    {
                        System.IO.Directory.CreateDirectory(folderPath + @"\audioFiles");
                    }

                    else
                    {
                        System.IO.Directory.Delete(folderPath + @"\audioFiles", true);
                    }

                    //database dosyasını kopyalama
                    System.IO.File.Copy(path + "AM01.db", folderPath + @"\data" + @"\AM01.db");


                    //ses kayıtları dosyasını kopyalama
                    DirectoryInfo sourcedir = new DirectoryInfo(path + @"\audioFiles");
                    FileInfo[] filenames = sourcedir.GetFiles();
                    foreach (FileInfo file in filenames)
                    {
                        // full path, including the file name
                        String resultFileName = Path.Combine(folderPath + @"\audioFiles", file.Name);
                        file.CopyTo(resultFileName, false);
                    }
                }
            }
            catch (Exception)
            {
                return false;
            }

            return true;

        }

        /// <summary>
        /// Replaces the live AM01.db with selectedFile. Every error is swallowed, so the caller
        /// cannot tell whether the copy happened. If the old file cannot be deleted, the copy then
        /// fails on the existing target and the old database stays.
        /// </summary>
        public void getBackup(String selectedFile)
        {
            try
            {
                String path = @"C:\Users\Public\Documents\AM01\";

                if (!System.IO.File.Exists(path + "AM01.db"))
                {
                    System.IO.File.Copy(selectedFile, path + "AM01.db");
                }

                else
                {
                    try
                    {
                        System.IO.File.Delete(path + "AM01.db");
                    }
                    catch (Exception)
                    {

                    }
                    System.IO.File.Copy(selectedFile, path + "AM01.db");
                }


            }
            catch (Exception)
            {

            }
        } 
    }
}
