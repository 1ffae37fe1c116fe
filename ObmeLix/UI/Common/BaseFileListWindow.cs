/*
 * Abstract window base whose subclasses must refresh their whole file list, refresh only given
 * files, or remove given files.
 */
using System.Collections.Generic;
using System.Windows;

namespace ObmeLix.UI.Common
{
    public abstract class BaseFileListWindow : Window
    {
        public abstract void Refresh();
        public abstract void Refresh(IEnumerable<string> files);
        public abstract void Remove(IEnumerable<string> files);
    }
}
