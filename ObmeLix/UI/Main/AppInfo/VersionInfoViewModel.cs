using System;
using System.Diagnostics;
using System.Reflection;

namespace ObmeLix.UI.Main.AppInfo
{
    public class VersionInfoViewModel : ViewModelBase
    {
        public bool Activated = false;

        public VersionInfoViewModel()
        {
        }

        public string ProductName
        {
            get
            {
                var attributes = Attribute.GetCustomAttribute(
                    Assembly.GetExecutingAssembly(),
                    typeof(AssemblyProductAttribute)) as AssemblyProductAttribute;
                return attributes.Product;
            }
        }

        public string Version
        {
            get
            {
                // FileVersionInfo reads the version resource of the file at the assembly's
                // location, so this is the file version rather than the assembly version.
                return Convert.ToString(FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion);
            }
        }

        public string Copyright
        {
            get
            {
                var attributes = Attribute.GetCustomAttribute(
                    Assembly.GetExecutingAssembly(),
                    typeof(AssemblyCopyrightAttribute)) as AssemblyCopyrightAttribute;
                return attributes.Copyright;
            }
        }
        
    }
}
