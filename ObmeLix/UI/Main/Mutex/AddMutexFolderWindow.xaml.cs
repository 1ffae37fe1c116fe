/*
 * Dialog for registering a new managed folder or editing an existing MutexRoot. A folder entry
 * combines a shared folder, a backup destination, a local working folder and optional FTP
 * settings. Load switches the dialog to edit mode, and it must be called before the dialog is
 * shown. On Add the form is checked in a fixed order and stops at the first failure. It then
 * updates or builds currentitem, checks it for path conflicts, saves it and reloads
 * MutexDirManager before closing with DialogResult true. In create mode an unlock password is
 * hashed with SHA-256, and that hash is both stored with the item and used as the key for the FTP
 * password.
 */
using System;
using System.Windows;

namespace ObmeLix.UI.Main.Mutex
{
    using Core.Manager;

    public partial class AddMutexFolderWindow : Window
    {
        /// <summary>
        /// Null in create mode until Add builds a new item. Load sets it for editing. After a failed
        /// conflict check or save it is reset to null in create mode; in edit mode it is kept and
        /// the registered folders are read back, so their list holds no unsaved change.
        /// </summary>
        private MutexRoot currentitem = null;

        public AddMutexFolderWindow(Window parent)
        {
            this.InitializeComponent();
            this.Owner = parent;
            this.DataContext = new AddMutexFolderViewModel();
        }

        /// <summary>
        /// True only when a machine-wide registry value is readable as a number and is nonzero; a
        /// missing value reads as the default 0. Any exception while reading gives false. When
        /// true, the shared and backup folders may be local paths instead of network paths.
        /// </summary>
        private bool IsEnableLocalDir
        {
            get
            {
                try
                {
                    long value = 0;
                    var regvalue = Microsoft.Win32.Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\ZALLEVEL\SearchManager2", "Local", 0);
                    return ObmeLix.Common.Utility.GetObjectValue(regvalue, out value) ? value != 0 : false;
                }
                catch
                {
                    return false;
                }
            }
        }

        public void Load(MutexRoot item)
        {
            // Editing keeps the item's reference, so Add changes this same object instead of
            // creating a new one.
            this.currentitem = item;

            var dc = this.DataContext as AddMutexFolderViewModel;
            if (dc != null)
            {
                dc.IsCreateMode = false;
                dc.ItemName = item.Name;
                dc.ServerPath = item.ServerPath;
                dc.BackupPath = item.BackupPath;
                dc.LocalPath = item.LocalPath;
                dc.Comment = item.Comment;
                // The unlock password is only asked for when a folder is created, so it is hidden
                // here.
                dc.UnlockVisibility = Visibility.Collapsed;
                // An item without an FTP path turns FTP off, overriding the view model's default
                // of true; the FTP fields and password are filled in only when one is present.
                if (string.IsNullOrEmpty(item.FTPPath))
                {
                    dc.IsUsedFTP = false;
                }
                else
                {
                    dc.IsUsedFTP = true;
                    dc.FTPPath = item.FTPPath;
                    dc.UserName = item.UserName;
                    this.password.Password = item.Password;
                }
            }
        }

        // 参照：共有フォルダー
        private void ButtonServerPath_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var dc = this.DataContext as AddMutexFolderViewModel;
                if (dc != null)
                {
                    string comment = "ファイル管理する共有フォルダーのパスを指定してください";
                    var fpath = string.Empty;
                    if (ObmeLix.Common.UtilityEx.ShowFolderBrowserDialog(this, comment, dc.ServerPath, out fpath))
                    {
                        dc.ServerPath = fpath;
                    }
                }
            }
            catch (Exception ex)
            {
                ObmeLix.Common.Message.ShowError(this, ex.Message);
            }
        }

        // 参照：作業フォルダー
        private void ButtonLocalPath_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var dc = this.DataContext as AddMutexFolderViewModel;
                if (dc != null)
                {
                    string comment = "ファイル管理で使用する作業フォルダーのパスを指定してください";
                    var fpath = string.Empty;
                    if (ObmeLix.Common.UtilityEx.ShowFolderBrowserDialog(this, comment, dc.LocalPath, out fpath))
                    {
                        dc.LocalPath = fpath;
                    }
                }
            }
            catch (Exception ex)
            {
                ObmeLix.Common.Message.ShowError(this, ex.Message);
            }
        }

        // 参照：バックアップフォルダー
        private void ButtonBackupPath_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var dc = this.DataContext as AddMutexFolderViewModel;
                if (dc != null)
                {
                    string comment = "ファイル管理で履歴保存するバックアップフォルダーのパスを指定してください";
                    var fpath = string.Empty;
                    if (ObmeLix.Common.UtilityEx.ShowFolderBrowserDialog(this, comment, dc.BackupPath, out fpath))
                    {
                        dc.BackupPath = fpath;
                    }
                }
            }
            catch (Exception ex)
            {
                ObmeLix.Common.Message.ShowError(this, ex.Message);
            }
        }

        // 追加ボタン
        private void ButtonAdd_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var dc = this.DataContext as AddMutexFolderViewModel;
                if (dc != null)
                {
                    // ロック解除パスワードバリデーション
                    if (dc.UnlockVisibility == Visibility.Visible &&
                        string.IsNullOrEmpty(this.unlock1.Password))
                    {
                        ObmeLix.Common.Message.ShowError(this, "ロック解除パスワードを入力してください");
                        return;
                    }
                    if (this.unlock1.Password != this.unlock2.Password)
                    {
                        ObmeLix.Common.Message.ShowError(this, "パスワードの再入力が一致していません");
                        return;
                    }
                    
                    // 名前バリデーション
                    if (string.IsNullOrEmpty(dc.ItemName))
                    {
                        ObmeLix.Common.Message.ShowError(this, "名前を入力してください。");
                        return;
                    }

                    // 共有フォルダーバリデーション
                    if (string.IsNullOrEmpty(dc.ServerPath))
                    {
                        ObmeLix.Common.Message.ShowError(this, "共有フォルダーパスを入力してください。");
                        return;
                    }
                    // Read once and used for both the shared-folder and backup-folder network
                    // checks.
                    bool enableLocaldir = this.IsEnableLocalDir;
                    if (!enableLocaldir)
                    {
                        // Without the registry override, the shared folder must be a mapped remote
                        // drive or a UNC path; for example, C:\Data\ is rejected.
                        if (!ObmeLix.Common.PathIO.IsRemoteDrive(dc.ServerPath) &&
                            !ObmeLix.Common.PathIO.IsUncPath(dc.ServerPath))
                        {
                            ObmeLix.Common.Message.ShowError(this, "共有フォルダーには、ネットワークパスを入力してください。");
                            return;
                        }
                    }
                    if (!ObmeLix.Common.PathIO.ExistsFolder(dc.ServerPath))
                    {
                        ObmeLix.Common.Message.ShowError(this, string.Format("共有フォルダー({0})が存在しません。", dc.ServerPath));
                        return;
                    }
                    // With FTP, the FTP path and the backup path must be two different FTP URLs.
                    // Both are checked for access with the same user name and password before
                    // anything is saved.
                    if (dc.IsUsedFTP)
                    {
                        // 履歴の保存先バリデーション
                        if (string.IsNullOrEmpty(dc.FTPPath))
                        {
                            ObmeLix.Common.Message.ShowError(this, "共有フォルダーのFTPサイトを入力してください。");
                            return;
                        }

                        if (string.IsNullOrEmpty(dc.BackupPath))
                        {
                            ObmeLix.Common.Message.ShowError(this, "履歴の保存先のFTPサイトを入力してください。");
                            return;
                        }
                        if (!ObmeLix.Common.FTPIO.IsFTPPath(dc.FTPPath))
                        {
                            ObmeLix.Common.Message.ShowError(this, string.Format("共有フォルダーのFTPサイトのURLを入力してください。\n{0}", dc.FTPPath));
                            return;
                        }
                        if (!ObmeLix.Common.FTPIO.IsFTPPath(dc.BackupPath))
                        {
                            ObmeLix.Common.Message.ShowError(this, string.Format("履歴の保存先のFTPサイトのURLを入力してください。\n{0}", dc.BackupPath));
                            return;
                        }
                        if (object.Equals(dc.FTPPath, dc.BackupPath))
                        {
                            ObmeLix.Common.Message.ShowError(this, "共有フォルダーのFTPサイトと履歴の保存先のFTPサイトに同じURLを入力しないでください。");
                            return;
                        }
                        if (!ObmeLix.Common.FTPIO.ExistsFolder(dc.FTPPath, dc.UserName, this.password.Password))
                        {
                            ObmeLix.Common.Message.ShowError(this, string.Format("共有フォルダーのFTPサイト({0})にアクセスできません。", dc.FTPPath));
                            return;
                        }
                        if (!ObmeLix.Common.FTPIO.ExistsFolder(dc.BackupPath, dc.UserName, this.password.Password))
                        {
                            ObmeLix.Common.Message.ShowError(this, string.Format("履歴の保存先のFTPサイト({0})にアクセスできません。", dc.BackupPath));
                            return;
                        }
                    }
                    else
                    {
                        // 履歴の保存先バリデーション
                        if (string.IsNullOrEmpty(dc.BackupPath))
                        {
                            ObmeLix.Common.Message.ShowError(this, "履歴の保存先のフォルダーパスを入力してください。");
                            return;
                        }
                        // ServerPath always ends with a separator because of its setter, but
                        // BackupPath does not, so a separator is added before comparing. For
                        // example, \\srv\share\ against \\srv\share compares equal and is
                        // rejected.
                        if (object.Equals(dc.ServerPath, ObmeLix.Common.PathIO.AddLastSeparator(dc.BackupPath)))
                        {
                            ObmeLix.Common.Message.ShowError(this, "共有フォルダーと履歴の保存先に同じフォルダーパスを入力しないでください。");
                            return;
                        }
                        if (!enableLocaldir)
                        {
                            if (!ObmeLix.Common.PathIO.IsRemoteDrive(dc.BackupPath) &&
                                !ObmeLix.Common.PathIO.IsUncPath(dc.BackupPath))
                            {
                                ObmeLix.Common.Message.ShowError(this, "履歴の保存先のフォルダーには、ネットワークパスを入力してください。");
                                return;
                            }
                        }
                        if (!ObmeLix.Common.PathIO.ExistsFolder(dc.BackupPath))
                        {
                            ObmeLix.Common.Message.ShowError(this, string.Format("履歴の保存先({0})が存在しません。", dc.BackupPath));
                            return;
                        }
                    }

                    // 作業フォルダーバリデーション
                    if (!ObmeLix.Common.PathIO.IsLocalDrive(dc.LocalPath))
                    {
                        ObmeLix.Common.Message.ShowError(this, "作業フォルダーには、ローカルフォルダーのパスを入力してください。");
                        return;
                    }
                    if (!ObmeLix.Common.PathIO.ExistsFolder(dc.LocalPath))
                    {
                        ObmeLix.Common.Message.ShowError(this, string.Format("作業フォルダー({0})が存在しません。", dc.LocalPath));
                        return;
                    }

                    // In edit mode only the name, working folder, comment and FTP credentials are
                    // copied. The shared, backup and FTP paths of an existing item stay as they
                    // were, whatever the form shows.
                    if (this.currentitem != null)
                    {
                        this.currentitem.Name = dc.ItemName;
                        this.currentitem.LocalPath = dc.LocalPath;
                        this.currentitem.Comment = dc.Comment;
                        if (dc.IsUsedFTP)
                        {
                            this.currentitem.UserName = dc.UserName;
                            this.currentitem.Password = this.password.Password;
                        }
                    }
                    else
                    {
                        // The SHA-256 hash of the unlock password is stored with the new item and
                        // is also the key for encrypting the FTP password.
                        byte[] unlockHash = ObmeLix.Common.Utility.CreateSHA256Hash(this.unlock1.Password);

                        if (dc.IsUsedFTP)
                        {
                            // The array is positional: an id of 0 first, then name, shared path,
                            // FTP path, backup path, user name, encrypted password, working path,
                            // comment and unlock hash.
                            this.currentitem = new MutexRoot(new object[] { 0, dc.ItemName,
                                dc.ServerPath, dc.FTPPath, dc.BackupPath,
                                dc.UserName, ObmeLix.Common.Utility.EncryptString(this.password.Password, unlockHash),
                                dc.LocalPath,
                                dc.Comment, unlockHash});
                        }
                        else
                        {
                            // Without FTP the item gets empty FTP fields and a null password. The
                            // form's FTP inputs are cleared as well, so a later click cannot pick
                            // up the old values.
                            this.currentitem = new MutexRoot(new object[] { 0, dc.ItemName,
                                dc.ServerPath, string.Empty, dc.BackupPath,
                                string.Empty, null,
                                dc.LocalPath,
                                dc.Comment, unlockHash});
                            dc.FTPPath = string.Empty;
                            dc.UserName = string.Empty;
                            this.password.Password = string.Empty;
                        }
                    }

                    // The message shown names ServerPath for the true argument and LocalPath for
                    // the false one, so the two calls check the shared folder and the working
                    // folder respectively.
                    if (!this.currentitem.CheckConflictPath(true))
                    {
                        ObmeLix.Common.Message.ShowError(this, string.Format("{0} は、既に登録されているか、登録済みフォルダーと競合するフォルダーです。", this.currentitem.ServerPath));
                        // Cleared so the next click rebuilds the item from the form; an edited item
                        // is kept.
                        if (dc.IsCreateMode) this.currentitem = null; else MutexDirManager.Load();
                        return;
                    }
                    if (!this.currentitem.CheckConflictPath(false))
                    {
                        ObmeLix.Common.Message.ShowError(this, string.Format("{0} は、既に登録されているか、登録済みフォルダーと競合するフォルダーです。", this.currentitem.LocalPath));
                        if (dc.IsCreateMode) this.currentitem = null; else MutexDirManager.Load();
                        return;
                    }
                    // The item is saved only after both conflict checks pass, and a failed save
                    // gets the same recovery as a conflict.
                    if (!this.currentitem.Save())
                    {
                        ObmeLix.Common.Error.Show(this, "登録に失敗しました。", null);
                        if (dc.IsCreateMode) this.currentitem = null; else MutexDirManager.Load();
                        return;
                    }

                    // A failed reload shows an error, but the item is already saved and the dialog
                    // still closes with true.
                    if (!MutexDirManager.Load())
                    {
                        ObmeLix.Common.Error.Show(null, null, null);
                    }

                    this.DialogResult = true;
                }
            }
            catch (Exception ex)
            {
                ObmeLix.Common.Message.ShowError(this, ex.Message);
            }
        }
    }

    public class AddMutexFolderViewModel : ViewModelBase
    {
        private string name = string.Empty;
        private string server = string.Empty;
        private bool usedftp = false;
        private string ftp = string.Empty;
        private string backup = string.Empty;
        private string username = string.Empty;
        private string local = string.Empty;
        private string comment = string.Empty;
        private bool isCreateMode = true;

        public AddMutexFolderViewModel()
        {
            // Both values are set before the view is bound, so a new dialog starts in create mode
            // with the unlock fields shown and FTP turned on. UnlockVisibility raises no change
            // notification, so only values present when the binding first reads it are shown.
            this.UnlockVisibility = System.Windows.Visibility.Visible;
            this.usedftp = true;
        }

        // 編集の場合は非表示にする
        public Visibility UnlockVisibility { get; set; }

        public bool IsCreateMode
        { 
            get
            {
                return this.isCreateMode;
            }
            set
            {
                this.isCreateMode = value;
                RaisePropertyChanged("IsCreateMode");
            }
        }

        public string ItemName
        {
            get
            {
                return this.name;
            }
            set
            {
                this.name = value;
                RaisePropertyChanged("ItemName");
            }
        }

        public bool IsUsedFTP
        {
            get
            {
                return this.usedftp;
            }
            set
            {
                // The watermark and both visibility properties are computed from this flag, so
                // they are notified together.
                this.usedftp = value;
                RaisePropertyChanged("IsUsedFTP");
                RaisePropertyChanged("BackupWatermark");
                RaisePropertyChanged("FTPItemVisibility");
                RaisePropertyChanged("RefBtnVisibility");
            }
        }

        // FTP設定項目の表示
        public Visibility FTPItemVisibility
        {
            get
            {
             return this.usedftp ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        // 参照ボタンの表示
        public Visibility RefBtnVisibility
        {
            get
            {
                // Hidden rather than Collapsed, so the browse buttons keep their layout space when
                // FTP is on.
                return this.usedftp ? Visibility.Hidden : Visibility.Visible;
            }
        }

        public string ServerPath
        {
            get
            {
                return this.server;
            }
            set
            {
                // A trailing separator is always appended, so the value read back ends with one;
                // the backup path comparison in Add relies on this.
                this.server = ObmeLix.Common.PathIO.AddLastSeparator(value);
                RaisePropertyChanged("ServerPath");
            }
        }

        public string FTPPath
        {
            get
            {
                return this.ftp;
            }
            set
            {
                this.ftp = value;
                RaisePropertyChanged("FTPPath");
            }
        }

        public string BackupWatermark
        {
            get
            {
                // The example text follows the FTP setting, showing an FTP URL when it is on and a
                // UNC path when it is off.
                return this.usedftp ? "例：ftp://StorageServer/Backup/" : @"例：\\StorageServer\Backup";
            }
        }

        public string BackupPath
        {
            get
            {
                return this.backup;
            }
            set
            {
                this.backup = value;
                RaisePropertyChanged("BackupPath");
            }
        }

        public string UserName
        {
            get
            {
                return this.username;
            }
            set
            {
                this.username = value;
                RaisePropertyChanged("UserName");
            }
        }

        public string LocalPath
        {
            get
            {
                return this.local;
            }
            set
            {
                // A trailing separator is appended here as well, so stored working folder paths
                // end with a separator.
                this.local = ObmeLix.Common.PathIO.AddLastSeparator(value);
                RaisePropertyChanged("LocalPath");
            }
        }

        public string Comment
        {
            get
            {
                return this.comment;
            }
            set
            {
                this.comment = value;
                RaisePropertyChanged("Comment");
            }
        }
    }
}
