namespace JalnoTo.Helpers
{
    /// <summary>
    /// Facebook message and field names shared by the app and the Android sign-in service.
    /// </summary>
    public static class SocialEnums
    {
        public enum FacebookMessageStatus
        {
            GetInfoSuccesfull,
            PostCompleted,
            TokenExpired,
            InsufficientPermissions,
            Error
        }

        public enum FacebookAccountPropierties
        {
            access_token
        }

        public enum FacebookPropertiesProfile
        {
            id,
            name,
            email
        }
    }
}
