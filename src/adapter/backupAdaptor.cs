using Microsoft.Data.Sqlite;

namespace okulZili.adapter
{
    /// <summary>
    /// The database half of a restore: checks a backup database and puts it in place of the
    /// program's database.
    /// </summary>
    class backupAdaptor
    {
        /// <summary>
        /// Returns 1 when the file at path reads as a database and has replaced AM01.db, and 0
        /// when it cannot be read as a database.
        /// </summary>
        public int getReadBackupDatabase(string path)
        {
            try
            {
                SqliteConnectionStringBuilder builder = new SqliteConnectionStringBuilder { DataSource = path, Mode = SqliteOpenMode.ReadOnly, Pooling = false };
                using (SqliteConnection connection = new SqliteConnection(builder.ToString()))
                {
                    connection.Open();
                    SqliteCommand command = connection.CreateCommand();
                    command.CommandText = "SELECT name FROM sqlite_master WHERE type = 'table'";
                    using (SqliteDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                        }
                    }
                }
            }
            catch (SqliteException)
            {
                return 0;
            }

            System.IO.File.Copy(path, @"C:\Users\Public\Documents\AM01\" + "AM01.db", true);
            return 1;
        }
    }
}
