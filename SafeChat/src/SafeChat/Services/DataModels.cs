/*
 * Holds plain property containers for sign-in, device, user settings, profile and outgoing request
 * data, with no behaviour beyond a single conversion. A request pairs a string payload with
 * metadata whose abstract base keeps the fields shared by its registration and posting variants.
 * Registration metadata also carries session key details. User profiles are built from the network
 * service's profile DTO by copying each field across.
 */
using System;
using SafeChat.Services.Network.Service;
namespace SafeChat.Services
{
    public class AuthInfo
    {
		public string UserObjId { get; set; }
		public string AccessToken { get; set; }
		public long ExpiresOn { get; set; }
	}

	public class DeviceInfo
	{
        public string UDID { get; set; }
        public string SCID { get; set; }
        public string SCIDExpiresOn { get; set; }
        /// <summary>
        /// Nested hub credentials; null unless a caller assigns them.
        /// </summary>
        public IOTHubInfo IOTHubInfo { get; set; }
        public string UserAgent { get; set; }        
    }

    public class IOTHubInfo
    {
        public string IOTHubId { get; set; }
        public string IOTHubKey { get; set; }
    }
        
    public class UserSettings
    {
        public string TenantId { get; set; }        
        public string Passcode { get; set; }
        /// <summary>
        /// Kept next to Passcode so the code can be stored while checking stays switched off.
        /// </summary>
        public bool PassCodeEnabled
        {
            get;
            set;
        }

        public bool MobileDataEnabled
        {
            get;
            set;
        }
        public string Environment { get; set; }
    }

    public class UserProfile
    {
		public string Id { get; set; }
		public string FirstName { get; set; }
		public string LastName { get; set; }
		public string UserName { get; set; }
		public string EmailAddress { get; set; }
        public string LastUsed { get; set; }
		public string MobileNumber { get; set; }
        public bool? EmailMeDocs { get; set; }
		public bool? EmailMeMilestones { get; set; }
		public bool? IsProPicAvailable { get; set; }
		public bool? TextMeDocs { get; set; }
		public bool? TextMeMilestones { get; set; }

        /// <summary>
        /// Copies field for field, with dto.UserId becoming Id; nullable flags pass through, so an
        /// unset DTO value stays null. A null dto throws NullReferenceException on the first read.
        /// </summary>
        public static UserProfile ConvertFromUserProfileDTO(UserProfileDTO dto)
        {
			return new UserProfile()
            {
				Id = dto.UserId,
				FirstName = dto.FirstName,
				LastName = dto.LastName,
				UserName = dto.UserName,            
				EmailAddress = dto.EmailAddress,
                LastUsed = dto.LastUsed,
                MobileNumber = dto.MobileNumber ,
                EmailMeDocs = dto.EmailMeDocs,
				EmailMeMilestones = dto.EmailMeMilestones,
                TextMeDocs = dto.TextMeDocs,
				TextMeMilestones = dto.TextMeMilestones,
                IsProPicAvailable = dto.IsProPicAvailable

			};
        }
    }


    public class RequestViewModel
    {
        public string Payload { get; set; }

        /// <summary>
        /// MetaData is abstract, so this must hold a derived instance such as RegisterMetaData or
        /// PostMetaData.
        /// </summary>
        public MetaData MetaData { get; set; }
    }

    /// <summary>
    /// Shared by both request kinds; Type and DeviceType are free strings here, with no checking of
    /// their values.
    /// </summary>
    public abstract class MetaData
    {
        public string SCID { get; set; }
        public string HMAC { get; set; }
        public string DeviceType { get; set; }
        public string Type { get; set; }
    }

    public class RegisterMetaData : MetaData
    {
        /// <summary>
        /// Sent only with registration metadata, holding the encrypted AES key and IV as strings.
        /// </summary>
        public SessionKeyInfo SessionKeyInfo { get; set; }
    }

    public class PostMetaData : MetaData
    {
        public string TennentId { get; set; }
    }

    public class SessionKeyInfo
    {
        public string EncryptedAESKey { get; set; }
        public string AESIV { get; set; }
    }
}
