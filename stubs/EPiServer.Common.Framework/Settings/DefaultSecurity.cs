// Stand-in for the common framework's EPiServer.Common.Settings.DefaultSecurity. Who is signed in
// is a sign-in service's answer; here it is the member named by the appSettings key "CurrentUser".
using System.Configuration;
using System.Linq;
using EPiServer.Common.Security;

namespace EPiServer.Common.Settings
{
    public static class DefaultSecurity
    {
        public static IUser CurrentUser
        {
            get { return User.Load("spEPiServerCommonGetUserByName", ConfigurationManager.AppSettings["CurrentUser"]).FirstOrDefault(); }
        }
    }
}
