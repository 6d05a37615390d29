/*
 * Newtonsoft.Json data shapes for user account and profile exchanges; they only store properties
 * and hold no logic.
 */
using System;
using Newtonsoft.Json;

namespace SafeChat.Services.Network.Service {

    /// <summary>
    /// Generic envelope in which "states", "data" and "errorDetails" map to the three properties;
    /// ErrorDetails is typed object, so any JSON shape there deserializes, with objects arriving as
    /// JSON token types rather than a fixed class.
    /// </summary>
    public class ResponseViewModel<T> {
        public ResponseViewModel() {

        }

        [JsonProperty(PropertyName = "states")]
        public string States { get; set; }

        [JsonProperty(PropertyName = "data")]
        public T Data { get; set; }

        [JsonProperty(PropertyName = "errorDetails")]
        public object ErrorDetails { get; set; }
    }

    /// <summary>
    /// Declares no members, so it serializes as an empty JSON object.
    /// </summary>
    public class UpdateMyDetailsViewModel {
        public UpdateMyDetailsViewModel() {
        }
    }

    /// <summary>
    /// Has no JsonProperty attributes, so Newtonsoft uses the property names as written; when
    /// reading, names are matched case-insensitively.
    /// </summary>
    public class UserViewModel {
        public UserViewModel() {
        }

        public string UserId { get; set; }
        public string Password { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string UserName { get; set; }
        public string EmailAddress { get; set; }
        public int SecurityLevel { get; set; }
        public DateTime DateCreated { get; set; }
        public DateTime LastUsed { get; set; }

        public string MobileNumber { get; set; }

        public bool TextMeDocs { get; set; }
        public bool TextMeMilestones { get; set; }

        public bool TweetMeDocs { get; set; }
        public bool TweetMeMilestones { get; set; }
        public string TweetName { get; set; }

        public bool EmailMeDocs { get; set; }
        public bool EmailMeMilestones { get; set; }
        public bool DisableUserEditing { get; set; }
        public string DisplayText{ get; set; }
    }

    /// <summary>
    /// Carries a subset of UserViewModel's fields, again mapped by property name.
    /// </summary>
    public class UpdateMyDetailsDTO {
        public UpdateMyDetailsDTO() {
        }

        public string UserId { get; set;}
        public string FirstName { get; set;}
        public string LastName { get; set;}
        public string MobileNumber { get; set;}

        public bool EmailMeDocs { get; set; }
        public bool EmailMeMilestones { get; set; }

        public bool TextMeDocs { get; set; }
        public bool TextMeMilestones { get; set; }
    }

    public class B2CPasswordChangeDTO {
        public B2CPasswordChangeDTO() {
        }
        public string Password { get; set; }
    }

    public class GetMyDetailsDTO {
        public GetMyDetailsDTO() {
        }

        /// <summary>
        /// The profile sits under the "user" key of the JSON.
        /// </summary>
        [JsonProperty(PropertyName = "user")]
        public UserProfileDTO UserProfile { get; set; }
    }

    public class UserProfileDTO {
        public UserProfileDTO() {
        }

        [JsonProperty(PropertyName = "userId")]
        public string UserId { get; set; }

        [JsonProperty(PropertyName = "firstName")]
        public string FirstName { get; set; }

        [JsonProperty(PropertyName = "isProPicAvailable")]
        public bool IsProPicAvailable { get; set; }

        [JsonProperty(PropertyName = "lastName")]
        public string LastName { get; set; }

        [JsonProperty(PropertyName = "userName")]
        public string UserName { get; set; }

        [JsonProperty(PropertyName = "emailAddress")]
        public string EmailAddress { get; set; }

        /// <summary>
        /// Kept as a string, so the date text passes through unparsed, unlike the DateTime fields
        /// in UserViewModel.
        /// </summary>
        [JsonProperty(PropertyName = "lastUsed")]
        public string LastUsed { get; set; }

        [JsonProperty(PropertyName = "mobileNumber")]
        public string MobileNumber { get; set; }

        [JsonProperty(PropertyName = "textMeDocs")]
        public bool TextMeDocs { get; set; }

        [JsonProperty(PropertyName = "textMeMilestones")]
        public bool TextMeMilestones { get; set; }

        [JsonProperty(PropertyName = "emailMeDocs")]
        public bool EmailMeDocs { get; set; }

        [JsonProperty(PropertyName = "emailMeMilestones")]
        public bool EmailMeMilestones { get; set; }
    }
}
