/*
 * Builds the main window from tab items exported through MEF in this assembly and wires shared
 * services to its elements. Each tab's view is added and shown, and tabs that supply alerts get
 * their alert views added with visibility following each alert's IsShow. Tips, the right-click
 * menu and several messenger events are routed into the window. Key presses, restore from
 * minimised and command-line files opened at launch are turned into messenger events.
 */
using DalviTra.Core;
using DalviTraTools;
using System.ComponentModel.Composition.Hosting;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace DalviTra
{
    /// <summary>
    /// 主窗口：显示 MEF 导出的首页标签与其弹框、提示、加载与右键列表，并把窗口事件转为消息
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Starts as Normal, the enum default, so the first state change never counts as a restore.
        /// </summary>
        private WindowState lastState;

        public MainWindow()
        {
            InitializeComponent();
            // Only parts exported in this executable's own assembly are found.
            var exports = new CompositionContainer(new AssemblyCatalog(typeof(MainWindow).Assembly));
            foreach (var tab in exports.GetExportedValues<IHomeTabItem>("IHomeTabItem"))
            {
                tabs.Children.Add(tab.TabView);
                tab.RefreshShow();
                tab.IsShowing = true;
                // Tabs that do not implement the alert interface get an empty list and add no
                // alerts.
                foreach (var alert in (tab as IHomeTabItemNeedAlert)?.GetHomeAlertVMs() ?? new System.Collections.Generic.List<IHomeAlert>())
                {
                    var view = ((IHomeTabItemNeedAlert)tab).GetHomeAlertView(alert);
                    alerts.Children.Add(view);
                    view.Visibility = alert.IsShow ? Visibility.Visible : Visibility.Collapsed;
                    // The handler is replaced rather than added to, so each alert drives only this
                    // one view.
                    alert.IsShowChangedEvent = () => view.Visibility = alert.IsShow ? Visibility.Visible : Visibility.Collapsed;
                }
            }
            TipManager.TipShown += text => DispatcherHelper.BeginInvoke(() =>
            {
                tipText.Text = text;
                tip.Visibility = Visibility.Visible;
                // Each tip stays visible for 2000 ms.
                TimerHelper.Deley(2000, () => tip.Visibility = Visibility.Collapsed, "Tip");
            });
            RightMenuManager.Showing += (items, offsetX, offsetY) =>
            {
                rightMenuItems.ItemsSource = items;
                rightMenu.HorizontalOffset = offsetX;
                rightMenu.VerticalOffset = offsetY;
                rightMenu.IsOpen = true;
            };
            MessengerHelper.Register(this, CommonEvents.EndCoursewareEditName, msg =>
                (Keyboard.FocusedElement as UIElement)?.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next)));
            MessengerHelper.Register(this, CommonEvents.Compent_Show, msg => MessengerHelper.Send(CommonEvents.CoursewareEditOperation, msg.data));
            MessengerHelper.Register(this, CommonEvents.Compent_Close, msg => MessengerHelper.Send(CommonEvents.CoursewareEditRecover, msg.data));
            PreviewKeyDown += (sender, e) =>
            {
                // Keys typed into text boxes are left alone so editing works normally.
                if (!(e.OriginalSource is TextBox))
                {
                    MessengerHelper.Send(CommonEvents.CoursewareRefresh, e);
                    // Up and Down are marked handled so the window's own controls do not also act
                    // on them after the message is sent.
                    e.Handled = e.Key == Key.Up || e.Key == Key.Down;
                }
            };
            StateChanged += (sender, e) =>
            {
                // Sends Restore only when leaving the minimised state, whatever the new state is.
                if (lastState == WindowState.Minimized)
                {
                    MessengerHelper.Send(WindowMessageType.Restore);
                }
                lastState = WindowState;
            };
            Loaded += (sender, e) =>
            {
                // args[0] is the program path, so args[1] is the first file passed on launch.
                string[] args = System.Environment.GetCommandLineArgs();
                var type = args.Length > 1 ? FileManager.GetFileType(args[1]) : FileManager.LocalFileType.Unknown;
                if (type == FileManager.LocalFileType.DalviTra)
                {
                    MessengerHelper.Send(HomeEvents.OpenFromOuterQJ, args[1]);
                }
                else if (type == FileManager.LocalFileType.PPT || type == FileManager.LocalFileType.PDFFile)
                {
                    MessengerHelper.Send(HomeEvents.OpenFromOuterPPT, args[1]);
                }
            };
        }

        private void RightMenuItem_Click(object sender, RoutedEventArgs e)
        {
            rightMenu.IsOpen = false;
            // The popup is closed before the clicked item, taken from the button's data context,
            // is passed on.
            RightMenuManager.Choose((ListAlertItem)((Button)sender).DataContext);
        }
    }
}
