/*
 * Keeps one lazily created SQLite async connection for the app, opened on a safechat.db3 file
 * inside a folder supplied by an IDatabaseFolderPath helper. Initialize must run before
 * Connection, CreateTables or DropTables is used, since the connection stays null until then. Each
 * table call blocks until its async work finishes.
 */
using SafeChat.DataAccess.Models;
using SQLite;
using System.IO;

namespace SafeChat.DataAccess
{
    public class AppDatabase
    {
        private static AppDatabase _current;
        public static AppDatabase Current
        {
            get
            {
                // The first access creates the single instance, and later accesses return that
                // same one.
                if (_current==null)
                {
                    _current = new AppDatabase();
                }

                return _current;
            }
        }

        private SQLiteAsyncConnection _connection { get; set; }
        public static SQLiteAsyncConnection Connection { get { return Current._connection; } }
        private bool initialized { get; set; } = false; 

        
        private AppDatabase()
        {
            
        }

        public void Initialize(IDatabaseFolderPath dpPathHelper)
        {
            string databasePath = Path.Combine(dpPathHelper.GetDatabasePath(), "safechat.db3");

            // The true argument makes sqlite-net store DateTime values as ticks.
            _connection = new SQLiteAsyncConnection(databasePath, true); 
            CreateTables(); 
            updateTables();
            initialized = true; 
        }

        /// <summary>
        /// CreateTableAsync keeps existing tables and their rows, so repeated startups are
        /// harmless.
        /// </summary>
        public void CreateTables()
        {
            // only create if not exists
            Connection.CreateTableAsync<Matter>().GetAwaiter().GetResult();
            Connection.CreateTableAsync<ChatUser>().GetAwaiter().GetResult();
            Connection.CreateTableAsync<ChatMatterUser>().GetAwaiter().GetResult();
            Connection.CreateTableAsync<ChatMessage>().GetAwaiter().GetResult();
        }

        /// <summary>
        /// Dropping deletes all stored rows, so CreateTables must run again before any table is
        /// queried.
        /// </summary>
        public void DropTables()
        {
            Connection.DropTableAsync<Matter>().GetAwaiter().GetResult();
            Connection.DropTableAsync<ChatUser>().GetAwaiter().GetResult();
            Connection.DropTableAsync<ChatMatterUser>().GetAwaiter().GetResult();
            Connection.DropTableAsync<ChatMessage>().GetAwaiter().GetResult();
        }

        private void updateTables()
        {
        }

    }
}
