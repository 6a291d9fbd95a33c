namespace Chat
{
    /// <summary>
    /// Ids of the library's layouts and views. Id.none names no view of chat_screen, so the fragment's first
    /// spinner lookup finds nothing and it builds its own.
    /// </summary>
    public partial class Resource
    {
        public static class Layout
        {
            public const int chat_screen = 0x7f0b0001;
        }

        public static class Id
        {
            public const int chatRecyclerView = 0x7f080001;
            public const int closeButton = 0x7f080002;
            public const int chatSendBackground = 0x7f080003;
            public const int chatTextEntryBox = 0x7f080004;
            public const int none = 0x7f080005;
            public const int contentView = 0x7f080006;
        }
    }
}
