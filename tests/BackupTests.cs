/*
 * Exercises backup, restore and import through Program.Main. Each test builds small SQLite
 * databases holding one bells row and reads that row back to see which copy ended up in the data
 * folder. The relative folders saved and old land in the fresh temporary working directory that
 * ProgramTest sets up. The data folder is a fixed path shared by every test.
 */
using System;
using System.IO;
using System.Linq;
using Microsoft.Data.Sqlite;
using Xunit;

namespace okulZili.Tests
{
    public class BackupTests : ProgramTest
    {
        static SqliteConnection open(string path)
        {
            // Pooling is off so that disposing the connection releases the file, letting the tests
            // delete or replace the database straight afterwards.
            SqliteConnection connection = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = path, Pooling = false }.ToString());
            connection.Open();
            return connection;
        }

        static void makeDatabase(string path, string value)
        {
            using (SqliteConnection connection = open(path))
            {
                SqliteCommand command = connection.CreateCommand();
                // Opening creates the file when it does not exist, and the row's value is bound as
                // the $value parameter.
                command.CommandText = "CREATE TABLE bells (name TEXT); INSERT INTO bells VALUES ($value)";
                command.Parameters.AddWithValue("$value", value);
                command.ExecuteNonQuery();
            }
        }

        static string readDatabase(string path)
        {
            using (SqliteConnection connection = open(path))
            {
                SqliteCommand command = connection.CreateCommand();
                command.CommandText = "SELECT name FROM bells";
                return (string)command.ExecuteScalar();
            }
        }

        [Fact]
        public void BackupThenRestoreBringsBackDatabaseAndAudio()
        {
            // Seeds the data folder with a database and one audio file, so there is something to
            // back up.
            Directory.CreateDirectory(dataPath + @"\audioFiles");
            makeDatabase(dataPath + "AM01.db", "morning");
            File.WriteAllText(Path.Combine(dataPath + @"\audioFiles", "bell.wav"), "audio");

            Assert.Equal((0, "True\n"), run("backup", "saved"));

            // Single fails the test unless exactly one matching folder remains once names ending
            // in data or audioFiles are excluded. GetFileName keeps only that folder's own name,
            // which is what restore is given.
            string backupFolder = Path.GetFileName(Directory.GetDirectories(folder, @"saved\dorsavik_*").Single(d => !d.EndsWith("data") && !d.EndsWith("audioFiles")));
            // Deleting the originals means the next asserts can only pass if restore copied both
            // back.
            File.Delete(dataPath + "AM01.db");
            File.Delete(Path.Combine(dataPath + @"\audioFiles", "bell.wav"));

            Assert.Equal((0, "1\n"), run("restore", backupFolder));
            Assert.Equal("morning", readDatabase(dataPath + "AM01.db"));
            Assert.Equal("audio", File.ReadAllText(Path.Combine(dataPath + @"\audioFiles", "bell.wav")));
        }

        [Fact]
        public void RestoreReportsTheFirstMissingPiece()
        {
            // Each step supplies one more piece, and the code moves to the next one: -1 for no
            // folder, -2 for no data subfolder, -3 for no audioFiles subfolder, -4 for no database
            // file, and -5 for a file that does not open as a database.
            Assert.Equal((0, "-1\n"), run("restore", "old"));
            Directory.CreateDirectory("old");
            Assert.Equal((0, "-2\n"), run("restore", "old"));
            Directory.CreateDirectory(@"old\data");
            Assert.Equal((0, "-3\n"), run("restore", "old"));
            Directory.CreateDirectory(@"old\audioFiles");
            Assert.Equal((0, "-4\n"), run("restore", "old"));
            File.WriteAllText(@"old\data\AM01.db", "not a database");
            Assert.Equal((0, "-5\n"), run("restore", "old"));
            // getReadBackupDatabase returns 0 when opening or querying throws SqliteException,
            // before it reaches File.Copy, so the rejected file must not appear in the data
            // folder.
            Assert.False(File.Exists(dataPath + "AM01.db"));
        }

        [Fact]
        public void ImportPutsTheChosenDatabaseInPlace()
        {
            makeDatabase("first.db", "first");
            makeDatabase("second.db", "second");

            // The second import overwrites the first, which the second read confirms.
            Assert.Equal((0, ""), run("import", "first.db"));
            Assert.Equal("first", readDatabase(dataPath + "AM01.db"));
            Assert.Equal((0, ""), run("import", "second.db"));
            Assert.Equal("second", readDatabase(dataPath + "AM01.db"));
        }

        [Fact]
        public void BackupInTheSameSecondReplacesTheEarlierOne()
        {
            DateTime now = DateTime.Now;
            // Pre-creates folders named for now and the next four seconds in the same unpadded
            // form. For example, 9:05:07 gives the ending 9_5_7. Whichever second the backup runs
            // in, its folder already exists.
            string[] names = Enumerable.Range(0, 5).Select(i => now.AddSeconds(i)).Select(t => @"saved\dorsavik_" + t.Year + "_" + t.Month + "_" + t.Day + "_" + t.Hour + "_" + t.Minute + "_" + t.Second).ToArray();
            foreach (string name in names)
            {
                Directory.CreateDirectory(name);
            }
            Directory.CreateDirectory(dataPath + @"\audioFiles");
            makeDatabase(dataPath + "AM01.db", "noon");

            Assert.Equal((0, "True\n"), run("backup", "saved"));
            // Exactly one of those folders must end up holding a data database with noon in it,
            // showing that the backup wrote into the existing folder.
            Assert.Equal("noon", readDatabase(names.Single(n => File.Exists(n + @"\data\AM01.db")) + @"\data\AM01.db"));
        }
    }
}
