using System;
using SafeChat.DataAccess;

namespace SafeChat.Droid.DataAccess
{
    /// <summary>
    /// The database lives in the app's private files folder, beside the saved documents.
    /// </summary>
    public class DataBaseFolderPath : IDatabaseFolderPath
    {
        public string GetDatabasePath()
        {
            return Environment.GetFolderPath(Environment.SpecialFolder.Personal);
        }
    }
}
