using System;
using System.Reflection;
using System.Windows;
using System.Diagnostics;
using System.IO;

namespace obdaTix
{
    public partial class AboutBox : Window
    {
        public AboutBox()
        {
            InitializeComponent();
            labName.Content = AssemblyProduct;
            labVersion.Content = String.Format("Версия {0}", AssemblyVersion);
            labCopy.Content = AssemblyCopyright;
            labCompany.Content = AssemblyCompany;
            tbDescription.Text = AssemblyDescription;
        }


        #region Методы доступа к атрибутам сборки

        public string AssemblyTitle
        {
            get
            {
                object[] attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyTitleAttribute), false);
                if (attributes.Length > 0)
                {
                    AssemblyTitleAttribute titleAttribute = (AssemblyTitleAttribute)attributes[0];
                    // An empty title counts as missing and falls through to the file name below.
                    if (titleAttribute.Title != "")
                    {
                        return titleAttribute.Title;
                    }
                }
                // CodeBase is a URI string. The last path segment is returned without its
                // extension, so an application run as Viewer.exe gives Viewer.
                return System.IO.Path.GetFileNameWithoutExtension(Assembly.GetExecutingAssembly().CodeBase);
            }
        }

        public string AssemblyVersion
        {
            get { return Assembly.GetExecutingAssembly().GetName().Version.ToString(); }
        }

        public string AssemblyDescription
        {
            get
            {
                object[] attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyDescriptionAttribute), false);
                if (attributes.Length == 0)
                {
                    return "";
                }
                return ((AssemblyDescriptionAttribute)attributes[0]).Description;
            }
        }

        public string AssemblyProduct
        {
            get
            {
                object[] attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyProductAttribute), false);
                if (attributes.Length == 0)
                {
                    return "";
                }
                return ((AssemblyProductAttribute)attributes[0]).Product;
            }
        }

        public string AssemblyCopyright
        {
            get
            {
                object[] attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyCopyrightAttribute), false);
                if (attributes.Length == 0)
                {
                    return "";
                }
                return ((AssemblyCopyrightAttribute)attributes[0]).Copyright;
            }
        }

        public string AssemblyCompany
        {
            get
            {
                object[] attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyCompanyAttribute), false);
                if (attributes.Length == 0)
                {
                    return "";
                }
                return ((AssemblyCompanyAttribute)attributes[0]).Company;
            }
        }
        #endregion

        #region Обработчики событий
        private void ExitButEvent(object sender, RoutedEventArgs e)
        {
            Close();
        } // ExitButEvent

        private void LinkEvent(object sender, RoutedEventArgs e)
        {
            // Process.Start hands the web address to the shell, which opens it with the default
            // browser.
            Process.Start("http://www.camvendor.example");
        } // LinkEvent

        private void MailEvent(object sender, RoutedEventArgs e)
        {
            // The mailto address opens the default mail client in the same way.
            Process.Start("mailto:info@camvendor.example");
        } // MailEvent

        #endregion
    }
}
