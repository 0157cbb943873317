/*
 * Code-behind for the copy/move dialog, whose data context is the shared CopyOrMoveVM singleton.
 * Most handlers manage an inline name box: Enter ends editing by message, gaining focus records
 * the current name and selects it, and leaving the box rejects a blank name and trims the rest.
 * The recorded name lives in oldCoursewareName, which the load, visibility and focus handlers
 * write and the lost-focus handler reads. Clicking a folder's text toggles that folder open or
 * shut and selects it.
 */
using DalviTraModel;
using DalviTraTools;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace DalviTra
{
    /// <summary>
    /// CopyOrMoveView.xaml 的交互逻辑
    /// </summary>
    public partial class CopyOrMoveView : UserControl
    {
        /// <summary>
        /// Name text captured when the box loads, becomes visible or gains focus; TextBox_LostFocus
        /// puts it back when the user leaves the box blank.
        /// </summary>
        private string oldCoursewareName;
        public CopyOrMoveView()
        {
            InitializeComponent();
            DataContext = CopyOrMoveVM.Instance;
        }

        #region 课件/分组名称相关动作
        private void TextBox_KeyDown(object sender, KeyEventArgs e)
        {
            // 判断键盘输入是否为“Enter”键
            if (e.Key == Key.Return)
            {
                // Enter ends editing through a broadcast message, and Handled keeps the key from
                // reaching other handlers.
                MessengerHelper.Send(CommonEvents.EndCoursewareEditName);
                e.Handled = true;
                return;
            }
        }

        //获取焦点
        private void TextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            TextBox txt = (TextBox)sender;
            oldCoursewareName = txt.Text;
            txt.SelectAll();
        }

        /// <summary>
        /// 输入框失去焦点
        /// </summary>
        private void TextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            TextBox txt = (TextBox)sender;
            //输入框为空
            if (txt.Text.Trim() == "")
            {
                TipManager.Tips("名称不能为空！");
                // The restored name is trimmed too, so a name saved with stray spaces comes back
                // without them.
                txt.Text = oldCoursewareName.Trim();
                return;
            }

            //去掉头尾空格
            txt.Text = txt.Text.Trim();
        }

        //输入文件名和编辑输入文件名自动获取焦点
        private void txtName_Loaded(object sender, RoutedEventArgs e)
        {
            TextBox txt = sender as TextBox;
            if (txt.Visibility == Visibility.Visible)
            {
                oldCoursewareName = txt.Text;
                txt.Focus();
            }
        }

        private void TextBox_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            TextBox txt = (TextBox)sender;
            if (txt.Visibility == Visibility.Visible)
            {
                oldCoursewareName = txt.Text;
            }
            else
            {
                oldCoursewareName = string.Empty;
            }
            // Focus is requested whether the box appeared or was hidden; if focus is taken,
            // TextBox_GotFocus runs and records the name again.
            txt.Focus();
        }

        //文本屏蔽右键
        private void PresentationName_PreviewMouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
        }

        private void TextLText_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            if (CommonUtils.LimitSpecialCharacter(e.Text))
            {
                TextBox txt = sender as TextBox;
                // When the typed text is rejected, any '*' or '|' already in the box is also
                // removed, and Handled discards the typed characters.
                string tip = txt.Text.Replace("*", "");
                tip = tip.Replace("|", "");
                txt.Text = tip;
                TipManager.Tips("名称不能包含以下字符:\n\\ / : * ? \" < > |");
                e.Handled = true;
            }
        }
        #endregion //课件/分组名称相关动作

        private void TextB_OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The clicked TextBlock's DataContext is taken as a folder, so one click flips it from
            // collapsed to expanded or back and marks it selected.
            object obj = (sender as TextBlock).DataContext;
            e.Handled = true;
            ICoursewareFolder folder = obj as ICoursewareFolder;
            folder.IsExpanded = !folder.IsExpanded;
            folder.IsSelect = true;
        }

    }
}
