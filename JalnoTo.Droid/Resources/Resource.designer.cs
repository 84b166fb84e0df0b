// The resource ids Xamarin.Android generates for Resources/; here only the drawables the code names.
namespace JalnoTo.Droid
{
    public partial class Resource
    {
        public partial class Drawable
        {
            public const int Box = 0x7f020000;
            public const int BoxOn = 0x7f020001;
            public const int History = 0x7f020002;
            public const int HistoryOn = 0x7f020003;
            public const int Home = 0x7f020004;
            public const int HomeOn = 0x7f020005;
            public const int Notification = 0x7f020006;
            public const int NotificationOn = 0x7f020007;
            public const int Settings = 0x7f020008;
            public const int SettingsOn = 0x7f020009;
            public const int Shop = 0x7f02000a;
            public const int StoreOn = 0x7f02000b;
        }
    }
}
