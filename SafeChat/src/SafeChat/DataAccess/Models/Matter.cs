using System;
using SQLite;

namespace SafeChat.DataAccess.Models
{
    /// <summary>
    /// A case ("matter") of the signed-in client, keyed by the server's case id.
    /// </summary>
    public class Matter
    {
        [PrimaryKey]
        public string Id { get; set; }
        public string MatterName { get; set; }
        public string MatterRef { get; set; }
        public DateTime? Created { get; set; }
        public DateTime? LastUpdatedOnServer { get; set; }
        public string CaseHandlerId { get; set; }
        public string AppId { get; set; }
        public string FileId { get; set; }
        public string BranchId { get; set; }
        public string Client { get; set; }
        public string MatterDetails { get; set; }
        public string NextStep { get; set; }
        public DateTime? ReviewDate { get; set; }
        public string SolsRef { get; set; }
        /// <summary>
        /// Local time stamp of the sync that last wrote the row.
        /// </summary>
        public DateTime LastModified { get; set; }
    }
}
