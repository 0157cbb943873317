/*
 * Code-behind that only loads the XAML of the courseware container view.
 */
using System.Windows;
using System.Windows.Controls;

namespace DalviTra
{
	/// <summary>
	/// UserCoursewareContainerView.xaml 的交互逻辑
	/// </summary>
	public partial class UserCoursewareContainerView : UserControl
	{
		public UserCoursewareContainerView()
		{
			this.InitializeComponent();
		}
	}
}
