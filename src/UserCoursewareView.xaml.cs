/*
 * Code-behind for the courseware list, bound to the shared UserCoursewareVM. Two messages scroll
 * the list to a pixel offset or bring an item index into view; the ScrollViewer used for offsets
 * is found lazily and cached. Dropped files are imported one at a time with a loading dialog and a
 * 500 ms pause each, handing PPT and PDF files off as messages. Rename handlers record the old
 * name when the box appears or gains focus, then reject blank names and names clashing with
 * another item of the same kind. Paging resets to page 1, and the mouse wheel shows or hides the
 * title.
 */
using GalaSoft.MvvmLight.Messaging;
using DalviTraModel;
using DalviTraTools;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System;

namespace DalviTra
{
    /// <summary>
    /// UserCoursewareView.xaml 的交互逻辑
    /// </summary>
    public partial class UserCoursewareView : UserControl
    {
        /// <summary>
        /// Text captured when the rename box becomes visible; restored when a file name clashes
        /// with an existing file.
        /// </summary>
        private string oldName;
        /// <summary>
        /// Cached only when the found ScrollViewer has the Tag "gridViewScroll"; otherwise it stays
        /// null and the search is retried on the next scroll message.
        /// </summary>
        private ScrollViewer gridScroll;//保存滾動列表
        /// <summary>
        /// Text captured on focus or load; restored for blank names, folder-name clashes and
        /// rejected characters.
        /// </summary>
        private string oldCoursewareName;
        public UserCoursewareView()
        {
            InitializeComponent();
            this.DataContext = UserCoursewareVM.Instance;
            this.Loaded += UserCoursewareView_Loaded;
            //滚动listview
            MessengerHelper.Register(this, HomeEvents.ScrollUserCoursewareView, (MsgBase msg) =>
            {
                if (Visibility != Visibility.Visible)
                {
                    return;
                }
                // Negative offsets are ignored, and scrolling happens only while CanContentScroll
                // is true.
                int offset = Convert.ToInt32(msg.data);
                if (gridScroll == null)
                {
                    FindScroll();
                }
                if (gridScroll != null && offset >= 0 && gridScroll.CanContentScroll)
                {
                    gridScroll.ScrollToVerticalOffset(offset);
                }

            });
            MessengerHelper.Register(this, HomeEvents.CoursewareListItemMakeIntoView, (MsgBase msg) =>
            {
                // The payload must be a boxed int; an index outside 0 to Count-1, such as 5 in a
                // five-item list, does nothing.
                int index = (int)msg.data;
                if (index >= 0 && index < listView.Items.Count)
                    listView.ScrollIntoView(listView.Items[index]);
            });

        }

        void UserCoursewareView_Loaded(object sender, RoutedEventArgs e)
        {
            FindScroll();
        }
        void FindScroll()
        {
            ScrollViewer gridScroll = UIFindHelper.FindChild<ScrollViewer>(listView);
            if (gridScroll != null)
            {
                if ("gridViewScroll".Equals(gridScroll.Tag))
                    this.gridScroll = gridScroll;
            }
        }

        private void Grid_Drop(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                // Only file drops are handled; the array is copied into a list that EmbedFiles
                // consumes.
                List<string> strFileNames = new List<string>((string[])e.Data.GetData(DataFormats.FileDrop));
                // Progress starts at 1, so three files show 1/3, 2/3 and 3/3.
                EmbedFiles(strFileNames, strFileNames.Count, 1);
            }
        }

        //检查文件并嵌入课件，错误提示
        private void EmbedFiles(List<string> files, int totalCount, int current)
        {
            // A null or empty list ends the chain, after the last file or after cancel, and hides
            // the loading dialog.
            if (files == null || files.Count == 0)
            {
                LoadingManager.HideDelay("导入完成");
                return;
            }
            string file = files[0];
            files.RemoveAt(0);

            // The cancel callback empties the shared list, so the chain stops after the file
            // already scheduled.
            LoadingManager.Show(string.Format("正在导入课件，请稍后 ({0}/{1})...", current, totalCount), false, 15, null, () =>
            {
                files.Clear();
                LoadingManager.HideDelay("导入中止");
            });
            // The next call is made inside this delayed callback, so files are handed off strictly
            // one after another.
            TimerHelper.Deley(500, () =>
            {

                if (FileManager.GetFileType(file) == FileManager.LocalFileType.PPTFile)
                {
                    MessengerHelper.Send(HomeEvents.DropPPTFile, file);
                }
                else if (FileManager.GetFileType(file) == FileManager.LocalFileType.PDFFile)
                {
                    MessengerHelper.Send(HomeEvents.DropPDFFile, file);
                    // Clearing after a PDF stops the import: dropping PPT, PDF, PPT hands off the
                    // first two and then ends.
                    files.Clear();
                }
                EmbedFiles(files, totalCount, current + 1);
            });
        }

        #region 课件/分组名称相关动作
        private void TextBox_KeyDown(object sender, KeyEventArgs e)
        {
            // 判断键盘输入是否为“Enter”键
            if (e.Key == Key.Return)
            {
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
        }

        /// <summary>
        /// 输入框失去焦点
        /// </summary>
        private void TextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            TextBox txt = (TextBox)sender;
            // Only boxes bound to an ICousewareItem are validated; other boxes are just trimmed.
            if (txt.DataContext is ICousewareItem)
            {
                ICousewareItem model = (ICousewareItem)txt.DataContext;
                if (model == null)
                {
                    return;
                }

                //输入框为空
                if (txt.Text.Trim() == "")
                {
                    TipManager.Tips("名称不能为空！");
                    model.NameText = oldCoursewareName.Trim();
                    model.IsNew = false;
                    e.Handled = true;
                    return;
                }

                //检查是否有重复名称
                ObservableCollection<ICousewareItem> viewSource = listView.ItemsSource as ObservableCollection<ICousewareItem>;
                if (viewSource != null)
                {
                    if (model is PresentationGroupDbModel)
                    {
                        //文件夹已重名
                        if (viewSource.Any(r => r.IfGroup && model.NameText == r.NameText && model.ModelId != r.ModelId))
                        {
                            TipManager.Tips("已经有相同的文件夹名称！");
                            model.NameText = oldCoursewareName.Trim();
                            model.IsNew = false;
                            e.Handled = true;
                            return;
                        }
                    }
                    else
                    {
                        //文件已存在
                        if (viewSource.Any(r => !r.IfGroup && model.NameText == r.NameText && model.ModelId != r.ModelId))
                        {
                            TipManager.Tips("已经有相同的文件名称！");
                            // A clashing file name returns to the text recorded when the box
                            // became visible, not the one recorded on focus.
                            model.NameText = oldName;
                            model.IsNew = false;
                            e.Handled = true;
                            return;
                        }
                    }
                }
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
                txt.SelectAll();
            }
        }

        private void TextBox_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            TextBox txt = sender as TextBox;
            if (txt.Visibility == Visibility.Visible)
            {
                // Hiding clears only oldCoursewareName, so oldName keeps its last value.
                oldName = txt.Text;
                //提示触发输入框后，选中编辑 new文件夹（新建文件夹）
                txt.SelectAll();
            }
            else
            {
                oldCoursewareName = string.Empty;

            }
            txt.Focus();
        }

        //文本屏蔽右键
        private void PresentationName_PreviewMouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
        }

        private void TextLText_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            var txtBox = (TextBox)sender;
            string txt = string.Empty;
            //屏蔽输入冗余字符，并提示
            if (CommonUtils.LimitSpecialCharacter(e.Text, t => txt = t))
            {
                TipManager.Tips("名称不能包含以下字符:" + txt);
                ((ICousewareItem)txtBox.DataContext).NameText = oldCoursewareName.Trim();
                e.Handled = true;
            }
        }


        #endregion //课件/分组名称相关动作

        /// <summary>
        /// Depth-first search returning the first descendant of the requested type, or null; each
        /// child is checked before its own children.
        /// </summary>
        private childItem FindVisualChild<childItem>(DependencyObject obj) where childItem : DependencyObject
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(obj, i);
                if (child != null && child is childItem)
                    return (childItem)child;
                else
                {
                    childItem childOfChild = FindVisualChild<childItem>(child);
                    if (childOfChild != null)
                        return childOfChild;
                }
            }
            return null;
        }

        private void PageSize_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The size goes first: only PageIndex's setter reloads the list.
            UserCoursewareVM.Instance.PageSize = (int)((ComboBox)sender).SelectedItem;
            UserCoursewareVM.Instance.PageIndex = 1;
        }

        private void ListView_OnPreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // The ScrollViewer is searched for again on every wheel event rather than taken from
            // gridScroll.
            ScrollViewer scroll = FindVisualChild<ScrollViewer>(listView);
            if (scroll != null)
            {
                // The offset is read before this wheel step scrolls: scrolling up shows the title
                // only when already at offset 0, and scrolling down always hides it.
                if (e.Delta > 0)
                {
                    if (scroll.VerticalOffset > 0)
                    {
                        TitleTextBlock.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        TitleTextBlock.Visibility = Visibility.Visible;
                    }
                }
                else
                {
                    TitleTextBlock.Visibility = Visibility.Collapsed;
                }
            }
        }
    }
}
