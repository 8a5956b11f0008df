// Stand-in for the web server's sign-in: every request is made by user 1, "admin", in locale 0.
namespace CVCoreCommonFunctions
{
    public static class WebSessionInfo
    {
        public static int LocaleId
        {
            get { return 0; }
        }

        public static void GetLoggedInUserInfo(out string sUserGuid, out int nUserId, out string sUserName)
        {
            sUserGuid = "";
            nUserId = 1;
            sUserName = "admin";
        }
    }
}
