using System;
using System.IO;
using System.Linq;

using Microsoft.Win32;

using ObmeLix.Common;

namespace ObmeLix.Core.Manager
{
    /// <summary>
    /// Virtual drives (subst) registered under the DOS Devices key of the system.
    /// </summary>
    public class VirtualDriveManager
    {
        /// <summary>
        /// True when a registered virtual drive is not mounted yet, which takes a restart.
        /// </summary>
        public bool IsNeedReboot
        {
            get
            {
                try
                {
                    using (var key = Registry.LocalMachine.OpenSubKey(Const.VirtualDriveRegPath))
                    {
                        if (key == null) return false;
                        var mounted = DriveInfo.GetDrives().Select(drive => drive.Name.Substring(0, 1).ToUpper()).ToList();
                        return key.GetValueNames().Where(name => (key.GetValue(name) as string ?? string.Empty).StartsWith(Const.VirtualDrivePrefix))
                            .Any(name => !mounted.Contains(name.Substring(0, 1).ToUpper()));
                    }
                }
                catch (Exception ex)
                {
                    Log.WriteLine(ex.ToString());
                    return false;
                }
            }
        }
    }
}
