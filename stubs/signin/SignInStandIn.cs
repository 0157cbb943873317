using DalviTra.Module.Core;
using System.Configuration;

namespace DalviTra
{
    /// <summary>
    /// Stand-in for the program's sign-in service (not rebuilt here): signs in the user named by the setting UserId.
    /// </summary>
    public static class SignInStandIn
    {
        public static void SignIn()
        {
            UserInfo.UserId = ConfigurationManager.AppSettings["UserId"];
            UserInfo.IfLogin = true;
        }
    }
}
