using System;
using System.Collections.Generic;

namespace SafeChat.Services.Network.Service
{
    /// <summary>
    /// A chat message that arrived in real time over the IoT hub.
    /// </summary>
    public class ChatMessageEventArgs : EventArgs
    {
        public ChatMessageDTO RTChatMessage { get; set; }
    }

    /// <summary>
    /// A chat message as the server sends it; dates are UTC strings.
    /// </summary>
    public class ChatMessageDTO
    {
        public int? Id { get; set; }
        public string SourceId { get; set; }
        public string Text { get; set; }
        public ChatUserDTO MessageSender { get; set; }
        public string MatterID { get; set; }
        public string DateViewed { get; set; }
        public string DatePosted { get; set; }
        public string DocVersionId { get; set; }
        public bool IsMilestone { get; set; }
        public DocumentDetailsDTO DocumentDetails { get; set; }
    }

    /// <summary>
    /// The document a message carries; dates are UTC strings.
    /// </summary>
    public class DocumentDetailsDTO
    {
        public int? Version { get; set; }
        public string Note { get; set; }
        public string Lettername { get; set; }
        public string FileName { get; set; }
        public string LastAccessed { get; set; }
        public string OnDate { get; set; }
        public string AESKey { get; set; }
        public string AESIV { get; set; }
        public string Status { get; set; }
    }

    public class ChatUserDTO
    {
        public string Id { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string UserName { get; set; }
        public string EmailAddress { get; set; }
        public bool IsProPicAvailable { get; set; }
    }

    /// <summary>
    /// A case as the server sends it; dates are UTC strings.
    /// </summary>
    public class CaseDTO
    {
        public string Id { get; set; }
        public string MatterName { get; set; }
        public string MatterRef { get; set; }
        public string CreatedOn { get; set; }
        public string LastUpdated { get; set; }
        public ChatUserDTO CaseHandler { get; set; }
        public string AppId { get; set; }
        public string FileId { get; set; }
        public string BranchId { get; set; }
        public string Client { get; set; }
        public string MatterDetail { get; set; }
        public string NextStep { get; set; }
        public string ReviewDate { get; set; }
        public string SolsRef { get; set; }
    }

    /// <summary>
    /// A case changed since the last sync, with its messages changed since then.
    /// </summary>
    public class RecentCaseDTO : CaseDTO
    {
        public List<ChatMessageDTO> ChatMessages { get; set; }
    }

    public class RecentDataDTO
    {
        public RecentCaseListDTO Data { get; set; }
    }

    public class RecentCaseListDTO
    {
        public List<RecentCaseDTO> CaseList { get; set; }
    }

    /// <summary>
    /// Where a document's blob lives: a SAS URL for one read or upload, and the AES key and IV the
    /// blob is encrypted with (Base64).
    /// </summary>
    public class FileSASUriDTO
    {
        public string DocumentVersionID { get; set; }
        public string FileSasUri { get; set; }
        public string Container { get; set; }
        public string SELNERIODocPath { get; set; }
        public string AesKey { get; set; }
        public string AesIV { get; set; }
    }

    /// <summary>
    /// The signed-in company (tenant) as CompanyDetailsActivity shows it.
    /// </summary>
    public class CompanyDetailsDTO
    {
        public string DBPointer { get; set; }
        public string Name { get; set; }
        public string Contact { get; set; }
        public string Phone { get; set; }
        public string Email { get; set; }
    }
}
