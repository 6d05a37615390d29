/*
 * Lists twelve chat item kinds, each MY_ member mirrored by an OTHER_ member with the same
 * content.
 */
namespace SafeChat.Droid.Fragments
{
    public enum ChatItemViewType
    {
        MY_MESSAGE_ONLY,
        MY_DOC_ONLY,
        MY_MESSAGE_WITH_DOC,
        MY_XML_ONLY,
        MY_MESSAGE_WITH_XML,
        OTHER_MESSAGE_ONLY,
        OTHER_DOC_ONLY,
        OTHER_MESSAGE_WITH_DOC,
        OTHER_XML_ONLY,
        OTHER_MESSAGE_WITH_XML,
        /// <summary>
        /// These two sit after all OTHER_ members, so their implicit values are 10 and 11.
        /// </summary>
        MY_MESSAGE_WITH_EDITABLE_DOC,
        OTHER_MESSAGE_WITH_EDITABLE_DOC,
    }
}
