namespace JalnoTo.Models
{
    /// <summary>
    /// Names of the MessagingCenter messages sent between pages.
    /// </summary>
    public enum MessageCenterEnum
    {
        DeleteNotificationOfList,
        AddedFriend,
        DeleteFriend,
        Notifications
    }
}
