/*
 * Keeps the courseware library's menu container as a lazily created singleton and makes it the
 * parent menu of the courseware list view model.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using DalviTraModel;
using System.Windows;

namespace DalviTra
{
    /// <summary>
    /// 课件库数据模型
    /// </summary>
    public class UserCoursewareContainerVM : HomeMenuBaseVM
    {
        protected static UserCoursewareContainerVM _instance = null;
        public static UserCoursewareContainerVM Instance
        {
            get { return _instance ?? (_instance = new UserCoursewareContainerVM()); }
        }

        public UserCoursewareContainerVM() : base()
        {
            // Any construction, even outside Instance, replaces the stored singleton.
            _instance = this;
            UserCoursewareVM.Instance.ParentMenu = this;
        }

    }
}
