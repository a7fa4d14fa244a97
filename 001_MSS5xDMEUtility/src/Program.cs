using System;
using System.Windows;
using System.Windows.Controls;

namespace MSS5x_DME_Utility
{
    public class App : System.Windows.Application
    {
    /// <summary>
    /// InitializeComponent
    /// </summary>
    [System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
    public void InitializeComponent() {
        
        this.StartupUri = new System.Uri("MainWindow.xaml", System.UriKind.Relative);
        
    }
    
    /// <summary>
    /// Application Entry Point.
    /// </summary>
    [System.STAThreadAttribute()]
    [System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
    public static void Main() {
        MSS5x_DME_Utility.App app = new MSS5x_DME_Utility.App();
        app.InitializeComponent();
        app.Run();
    }
}

}
