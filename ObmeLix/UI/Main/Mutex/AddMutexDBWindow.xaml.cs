/*
 * Lets the user choose the database used for file management, either an SQLite file or an SQL
 * Server catalog, with the form prefilled from the saved TLSetting.System values. The view model
 * holds every input except the password, which lives only in the PasswordBox. On Add the window
 * checks the inputs for the selected type, opens a Core.Database.Mutex connection and calls
 * CreateTable. Only if that succeeds does it write the settings back, with the password encrypted
 * and hex-encoded, and close with DialogResult true. Visibility properties on the view model
 * switch between the SQLite and SQL Server sections.
 */
using System;
using System.Windows;

namespace ObmeLix.UI.Main.Mutex
{
    public partial class AddMutexDBWindow : Window
    {
        // ウィンドウ新規作成
        public AddMutexDBWindow(Window parent)
        {
            this.InitializeComponent();
            // Setting Owner before the window is shown keeps the dialog on top of the parent and
            // centred against it when the XAML asks for owner-relative placement.
            this.Owner = parent;

            // The type is assigned in the initializer so the visibility properties already show
            // the right section when the switch below fills in the fields.
            var vm = new AddMutexDBViewModel()
            {
                SelectedDatabaseType = ObmeLix.Setting.TLSetting.System.MutexDBType,
            };
            // Only the two listed types prefill fields; any other stored type leaves the view
            // model's defaults in place.
            switch (ObmeLix.Setting.TLSetting.System.MutexDBType)
            {
                case ObmeLix.Common.DatabaseType.eSQLite:
                    vm.DBFilePath = ObmeLix.Setting.TLSetting.System.MutexDataSource;
                    break;

                case ObmeLix.Common.DatabaseType.eSQLServer:
                    vm.DBServerName = ObmeLix.Setting.TLSetting.System.MutexDataSource;
                    vm.IntegratedSecurity = ObmeLix.Setting.TLSetting.System.MutexIntegratedSecurity;
                    vm.InitialCatalog = ObmeLix.Setting.TLSetting.System.MutexInitialCatalog;
                    vm.UserID = ObmeLix.Setting.TLSetting.System.MutexUserID;
                    // PasswordBox.Password cannot be data-bound, so the password is written to the
                    // control directly. The stored value is hex text that is decrypted with the
                    // UTF-8 bytes of the saved initial catalog as key. It therefore reads back
                    // only while the catalog matches the one used when it was saved, and an empty
                    // stored value gives an empty box without decryption.
                    this.password.Password = string.IsNullOrEmpty(ObmeLix.Setting.TLSetting.System.MutexPassword) ? string.Empty :
                        ObmeLix.Common.Utility.DecryptString(ObmeLix.Common.Utility.HexToByte(ObmeLix.Setting.TLSetting.System.MutexPassword), System.Text.Encoding.UTF8.GetBytes(ObmeLix.Setting.TLSetting.System.MutexInitialCatalog));
                    break;
            }
            this.DataContext = vm;
        }

        // SQLiteデータベースファイルのパスを選択する
        private void OpenButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var dc = this.DataContext as AddMutexDBViewModel;
                if (dc != null)
                {
                    // The dialog starts in the folder of the current path, so a second browse
                    // opens where the last file was chosen.
                    string initpath = ObmeLix.Common.PathIO.GetParentPath(dc.DBFilePath);
                    string comment = "ファイル管理に使用するデータベースの読込元ファイルパスを指定してください";
                    var fpath = string.Empty;
                    if (ObmeLix.Common.UtilityEx.ShowFileOpenDialog(this, comment, initpath, "db", out fpath))
                    {
                        dc.DBFilePath = fpath;
                    }
                }
            }
            catch (Exception ex)
            {
                ObmeLix.Common.Message.ShowError(Window.GetWindow(this), ex.Message);
            }
        }

        // SQLiteデータベースファイルの保存先を選択する
        private void CreateButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var dc = this.DataContext as AddMutexDBViewModel;
                if (dc != null)
                {
                    string initpath = ObmeLix.Common.PathIO.GetParentPath(dc.DBFilePath);
                    string comment = "ファイル管理に使用するデータベースの保存先ファイルパスを指定してください";
                    var fpath = string.Empty;
                    if (ObmeLix.Common.UtilityEx.ShowFileSaveDialog(this, comment, initpath, "db", out fpath))
                    {
                        dc.DBFilePath = fpath;
                        // Any existing file at the chosen save path is deleted right away, so
                        // CreateTable on Add starts from a new database file at that path.
                        ObmeLix.Common.PathIO.DeleteFile(dc.DBFilePath, false);
                    }
                }
            }
            catch (Exception ex)
            {
                ObmeLix.Common.Message.ShowError(Window.GetWindow(this), ex.Message);
            }
        }

        // 追加ボタン
        private void ButtonAdd_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The wait cursor is reset in the finally block, so every early return and every
                // exception also restores it.
                ObmeLix.Common.Utility.SetCursor(this, System.Windows.Input.Cursors.Wait);

                var dc = this.DataContext as AddMutexDBViewModel;
                if (dc == null)
                {
                    return;
                }

                // SelectedDatabaseType is an enum and could hold an undefined value, which is
                // rejected before any branch relies on it.
                if (!Enum.IsDefined(typeof(ObmeLix.Common.DatabaseType), dc.SelectedDatabaseType))
                {
                    ObmeLix.Common.Message.ShowError(this, "データベースの種類を選択してください。");
                    return;
                }

                var dataSource = string.Empty;
                var initialCatalog = string.Empty;
                var userID = string.Empty;
                var password = string.Empty;

                // Only eSQLite takes the file branch; every other defined type is validated and
                // connected as SQL Server.
                if (dc.SelectedDatabaseType == ObmeLix.Common.DatabaseType.eSQLite)
                {
                    if (string.IsNullOrEmpty(dc.DBFilePath))
                    {
                        ObmeLix.Common.Message.ShowError(this, "データベースのファイルパスを指定してください。");
                        return;
                    }
                    dataSource = dc.DBFilePath;
                }
                else
                {
                    if (string.IsNullOrEmpty(dc.DBServerName))
                    {
                        ObmeLix.Common.Message.ShowError(this, "データベースのサーバー名を指定してください。");
                        return;
                    }
                    if (string.IsNullOrEmpty(dc.InitialCatalog))
                    {
                        ObmeLix.Common.Message.ShowError(this, "データベースの名前を指定してください。");
                        return;
                    }
                    dataSource = dc.DBServerName;
                    initialCatalog = dc.InitialCatalog;
                    // With integrated security the user name and password are cleared, so no stale
                    // credentials are saved alongside a Windows-authenticated connection.
                    if (dc.IntegratedSecurity)
                    {
                        userID = password = string.Empty;
                    }
                    else
                    {
                        // A user name is required, but an empty password is accepted and later
                        // saved as an empty string, not as encrypted text.
                        if (string.IsNullOrEmpty(dc.UserID))
                        {
                            ObmeLix.Common.Message.ShowError(this, "データベースのユーザー名を指定してください。");
                            return;
                        }
                        userID = dc.UserID;
                        password = this.password.Password;
                    }
                }

                // The connection is disposed before the settings change, and a CreateTable failure
                // returns without touching any saved value, so the settings never point at a
                // database whose tables could not be created.
                using (var db = new Core.Database.Mutex(dc.SelectedDatabaseType, dataSource, initialCatalog, dc.IntegratedSecurity, userID, password))
                {
                    if (!db.CreateTable())
                    {
                        ObmeLix.Common.Error.Show(this, "登録に失敗しました。", null);
                        return;
                    }
                }
                ObmeLix.Setting.TLSetting.System.MutexDBType = dc.SelectedDatabaseType;
                ObmeLix.Setting.TLSetting.System.MutexDataSource = dataSource;
                ObmeLix.Setting.TLSetting.System.MutexInitialCatalog = initialCatalog;
                ObmeLix.Setting.TLSetting.System.MutexIntegratedSecurity = dc.IntegratedSecurity;
                ObmeLix.Setting.TLSetting.System.MutexUserID = userID;
                // The password is encrypted with the UTF-8 bytes of the initial catalog as key and
                // stored as hex, which the constructor reverses. For SQLite the catalog and
                // password are both empty, so this stores an empty string.
                ObmeLix.Setting.TLSetting.System.MutexPassword = string.IsNullOrEmpty(password) ? string.Empty : ObmeLix.Common.Utility.ByteToHex(ObmeLix.Common.Utility.EncryptString(password, System.Text.Encoding.UTF8.GetBytes(initialCatalog)));
                ObmeLix.Setting.TLSetting.System.ClearSQLServerPassword();
                // Setting DialogResult closes the dialog and makes ShowDialog return true to the
                // caller.
                this.DialogResult = true;
            }
            catch (Exception ex)
            {
                ObmeLix.Common.Message.ShowError(this, ex.Message);
            }
            finally
            {
                ObmeLix.Common.Utility.SetCursor(this, null);
            }
        }
    }

    public class AddMutexDBViewModel : ViewModelBase
    {
        /// <summary>
        /// The default type is eSQLite, so a fresh view model shows the SQLite section.
        /// </summary>
        private ObmeLix.Common.DatabaseType databaseType = ObmeLix.Common.DatabaseType.eSQLite;
        private string dbfilepath = string.Empty;
        private string dbservername = string.Empty;
        private bool integratedSecurity = false;
        private string initialCatalog = string.Empty;
        private string userID = string.Empty;

        public AddMutexDBViewModel()
        {
        }

        // 設定情報

        /// <summary>
        /// データベースの種類
        /// </summary>
        public ObmeLix.Common.DatabaseType SelectedDatabaseType
        {
            get
            {
                return this.databaseType;
            }
            set
            {
                // The three visibility properties are computed from this field, so their change
                // notifications are raised here as well for the bindings to refresh.
                this.databaseType = value;
                RaisePropertyChanged("SelectedDatabaseType");
                RaisePropertyChanged("SQLiteVisibility");
                RaisePropertyChanged("SQLSrvVisibility");
                RaisePropertyChanged("SQLSrvUserPassVisibility");
            }
        }

        /// <summary>
        /// SQLite設定部分の表示/非表示
        /// </summary>
        public Visibility SQLiteVisibility
        {
            get
            {
                return this.databaseType == ObmeLix.Common.DatabaseType.eSQLite ?
                    Visibility.Visible : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// SQLSever設定部分の表示/非表示
        /// </summary>
        public Visibility SQLSrvVisibility
        {
            get
            {
                return this.databaseType == ObmeLix.Common.DatabaseType.eSQLServer ?
                    Visibility.Visible: Visibility.Collapsed;
            }
        }

        /// <summary>
        /// ユーザ名/パスワード入力欄の表示/非表示
        /// </summary>
        public Visibility SQLSrvUserPassVisibility
        {
            get
            {
                // The user name and password fields are visible only for SQL Server without
                // integrated security. For example, with eSQLServer selected and
                // IntegratedSecurity false the result is Visible, and turning IntegratedSecurity
                // on makes it Collapsed.
                return (this.SQLSrvVisibility == Visibility.Collapsed || this.IntegratedSecurity) ? Visibility.Collapsed : Visibility.Visible;
            }
        }

        // SQLite
        
        /// <summary>
        /// SQliteファイルのパス
        /// </summary>
        public string DBFilePath
        {
            get
            {
                return this.dbfilepath;
            }
            set
            {
                this.dbfilepath = value;
                RaisePropertyChanged("DBFilePath");
            }
        }

        // SQLSrv

        /// <summary>
        /// サーバー
        /// </summary>
        public string DBServerName
        {
            get
            {
                return this.dbservername;
            }
            set
            {
                this.dbservername = value;
                RaisePropertyChanged("DBServerName");
            }
        }

        /// <summary>
        /// IntegratedSecurityを使用するかどうか
        /// </summary>
        public bool IntegratedSecurity
        {
            get
            {
                return this.integratedSecurity;
            }
            set
            {
                this.integratedSecurity = value;
                RaisePropertyChanged("IntegratedSecurity");
                // SQLSrvUserPassVisibility also depends on this flag, so it is notified here too.
                RaisePropertyChanged("SQLSrvUserPassVisibility");
            }
        }
        
        /// <summary>
        /// データベース名
        /// </summary>
        public string InitialCatalog
        {
            get
            {
                return this.initialCatalog;
            }
            set
            {
                this.initialCatalog = value;
                RaisePropertyChanged("InitialCatalog");
            }
        }

        /// <summary>
        /// ユーザー名
        /// </summary>
        public string UserID
        {
            get
            {
                return this.userID;
            }
            set
            {
                this.userID = value;
                RaisePropertyChanged("UserID");
            }
        }
    }
}
