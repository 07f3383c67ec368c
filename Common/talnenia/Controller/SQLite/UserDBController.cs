/*
 * Keeps the tool history in a SQLite file under the user's roaming application data. Each insert
 * opens a fresh connection through Open. Open creates the folder and runs the schema before
 * returning, so no setup call is needed before InsertHistory.
 */
using System;
using System.IO;
using Microsoft.Data.Sqlite;

namespace talnenia.Controller.SQLite
{
    /// <summary>The user's database, created with its schema when missing.</summary>
    public sealed class UserDBController
    {
        /// <summary>
        /// Id is the primary key, so inserting a row whose Id is already present fails with a
        /// constraint error instead of adding a second row.
        /// </summary>
        private const string Schema =
            "CREATE TABLE IF NOT EXISTS History (" +
            "Id TEXT PRIMARY KEY, ToolId INTEGER NOT NULL, Template TEXT, Count TEXT, Action TEXT, Status TEXT, " +
            "Date TEXT NOT NULL)";

        public static UserDBController Instance { get; } = new UserDBController();

        public static string DatabasePath => Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "talnenia technologies", "System Mechanic", "user.db");

        private UserDBController()
        {
        }

        private static SqliteConnection Open()
        {
            // The folder may not exist on first use, and SQLite creates the file but not its
            // folders.
            Directory.CreateDirectory(Path.GetDirectoryName(DatabasePath));
            var connection = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = DatabasePath }.ToString());
            // The connection is returned open, and the caller owns it and must dispose it, as
            // InsertHistory does with using.
            connection.Open();
            // The schema runs on every open, and IF NOT EXISTS makes it do nothing once the table
            // exists.
            using (var command = new SqliteCommand(Schema, connection))
            {
                command.ExecuteNonQuery();
            }
            return connection;
        }

        /// <summary>Adds one row to the history: what a tool did, when, and how it ended.</summary>
        public void InsertHistory(int toolId, string template, string count, string action, string id, string status)
        {
            using (var connection = Open())
            using (var command = new SqliteCommand(
                "INSERT INTO History (Id, ToolId, Template, Count, Action, Status, Date) " +
                "VALUES ($id, $toolId, $template, $count, $action, $status, $date)", connection))
            {
                // Values are bound as parameters, so quotes in a template or action cannot break
                // the statement.
                command.Parameters.AddWithValue("$id", id);
                command.Parameters.AddWithValue("$toolId", toolId);
                command.Parameters.AddWithValue("$template", template);
                command.Parameters.AddWithValue("$count", count);
                command.Parameters.AddWithValue("$action", action);
                command.Parameters.AddWithValue("$status", status);
                // The date is stored as round-trip "o" text of the local time, with its offset, so
                // it parses back to the same moment.
                command.Parameters.AddWithValue("$date", Utils.DateTimeNow.ToString("o"));
                command.ExecuteNonQuery();
            }
        }
    }
}
