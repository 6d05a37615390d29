/*
 * Tells where the database folder is.
 */
namespace SafeChat.DataAccess
{
    public interface IDatabaseFolderPath
    {
        string GetDatabasePath();
    }
}
