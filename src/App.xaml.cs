/*
 * Signs the user in and records the UI thread before base startup runs, so later code has both a
 * user and a dispatcher.
 */
using DalviTraTools;
using System.Windows;

namespace DalviTra
{
    /// <summary>
    /// 启动：登录（替身），记下 UI 线程
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            SignInStandIn.SignIn();
            DispatcherHelper.Initialize();
            base.OnStartup(e);
        }
    }
}
