namespace melriza {
	using System.Windows;
	using System.Windows.Media.Animation;
	using System.Windows.Threading;
	using System.Windows.Controls;
	using System.Windows.Controls.Primitives;
	using System.Windows.Forms;
	using System.Management;
		
	using System.Deployment.Application;
	
	/// <summary>
	/// Interaction logic for App.xaml
	/// </summary>
	public partial class App : System.Windows.Application {
	}
}
