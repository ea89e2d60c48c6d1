/*
 * Shows a version line built from the executing assembly's major, minor and build numbers. The
 * constructor subscribes to MainWindow's static ClosingWindow event so this window closes when it
 * fires, and Window_Closing removes that subscription.
 */
using System;





using System.Windows;

using System.Windows.Controls;








using System.Reflection;



namespace EZXO

{
    /// <summary>

    /// Interaction logic for About.xaml

    /// </summary>

    public partial class About : Window

    {

        public About()

        {

            this.InitializeComponent();



            _versionTextBlock.Text = "Version: ";



            System.Reflection.Assembly executing = System.Reflection.Assembly.GetExecutingAssembly();

            System.Reflection.AssemblyName assemblyName = executing.GetName(false);

            if (assemblyName != null)

            {

                string version = string.Format("{0}.{1}.{2}",

                    assemblyName.Version.Major, assemblyName.Version.Minor, assemblyName.Version.Build);

                _versionTextBlock.Text += version;

            }



            MainWindow.ClosingWindow += RegMapEditor_ClosingWindow;

        }



        void RegMapEditor_ClosingWindow()

        {

            this.Close();

        }



        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)

        {

            // Unsubscribing stops the static event from keeping this closed window referenced and
            // calling Close on it again.
            MainWindow.ClosingWindow -= RegMapEditor_ClosingWindow;

        }

    }

}
