/*
 * Backs a settings page whose properties read and write fields of the shared system settings
 * directly and raise change notifications. The user-defined property list is copied into an
 * observable collection. That collection's change handler writes the whole list back as an array,
 * so adds and deletes update the settings at once. All four commands are always executable. The
 * three that take the view first ask it whether the add-in is usable, while delete takes the
 * selected pair. Three button subclasses only redirect their default style.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media.Effects;
using ObmeLix.Common;
using ObmeLix.Setting;

namespace ObmeLix.UI.Main.Setting
{
    #region SolidWorksAddinViewModel

    public class SolidWorksAddinViewModel : ViewModelBase
    {
        #region Member

        /// <summary>
        /// Backing field for UserDefPropName. It starts empty, so AddCommand warns until a name is
        /// entered.
        /// </summary>
        string userDefPropName = String.Empty;

        #endregion

        #region Constructor

        public SolidWorksAddinViewModel()
            : base()
        {
            // Load runs here so Collection is set before the view binds to it.
            Load();
        }

        #endregion

        #region Method

        void Load()
        {
            // Each call creates a new collection with its own handler and raises PropertyChanged
            // so bindings switch to it.
            Collection = new ObservableCollection<StringPair>(TLSetting.System.UserDefineProperties);
            Collection.CollectionChanged += (o, ea) =>
            {
                // Any add, remove or replace writes the full list back, keeping the settings array
                // in step with what the view shows.
                TLSetting.System.UserDefineProperties = Collection.ToArray();
            };
            RaisePropertyChanged(nameof(Collection));
        }

        #endregion

        #region Property

        public ObservableCollection<StringPair> Collection { get; set; }
        public bool IsLaunchAlone { get { return MainWindow.IsLaunchAlone; } }

        public bool IsEnable
        {
            get { return TLSetting.System.SolidWorksEnable; }
            set
            {
                TLSetting.System.SolidWorksEnable = value;
                RaisePropertyChanged(nameof(IsEnable));
                // Turning the setting on while own search is off reloads the search-directory
                // settings. The error state is initialised first and shown only if that load
                // returns false. Turning it off does nothing further.
                if (value && !TLSetting.System.OwnSearchEnable)
                {
                    Error.Init();
                    if (!TLSetting.SearchDir.Load())
                    {
                        Error.Show();
                    }
                }
            }
        }
        public bool IsCheckedSWReference
        {
            get { return TLSetting.System.SolidWorksWithRef; }
            set
            {
                TLSetting.System.SolidWorksWithRef = value;
                RaisePropertyChanged(nameof(IsCheckedSWReference));
            }
        }
        public bool IsCheckedSWUsed
        {
            get { return TLSetting.System.SolidWorksCheckUsed; }
            set
            {
                TLSetting.System.SolidWorksCheckUsed = value;
                RaisePropertyChanged(nameof(IsCheckedSWUsed));
            }
        }
        public bool IsCheckedSWRefLinked
        {
            get { return TLSetting.System.SolidWorksWithRefLinked; }
            set
            {
                TLSetting.System.SolidWorksWithRefLinked = value;
                RaisePropertyChanged(nameof(IsCheckedSWRefLinked));
            }
        }
        public bool IsShowMoveFile
        {
            get { return TLSetting.System.SolidWorksExpMoveFile; }
            set
            {
                TLSetting.System.SolidWorksExpMoveFile = value;
                RaisePropertyChanged(nameof(IsShowMoveFile));
            }
        }

        public string SolidWorksPropDescPath
        {
            get { return TLSetting.System.SolidWorksPropDescPath; }
            set
            {
                // The path is stored even when no file exists there. Only an existing file is read
                // into the user-defined property list, after which Load rebuilds the collection
                // from it.
                TLSetting.System.SolidWorksPropDescPath = value;
                // 設定ファイルからの登録
                if (PathIO.ExistsFile(TLSetting.System.SolidWorksPropDescPath))
                {
                    Wrapper.Utility.LoadSWPropDesc(TLSetting.System.SolidWorksPropDescPath, ref TLSetting.System.UserDefineProperties);
                    // 反映
                    Load();
                }
                RaisePropertyChanged(nameof(SolidWorksPropDescPath));
            }
        }

        public ICommand RefFileCommand
        {
            get
            {
                return CreateCommand(o =>
                {
                    // The command parameter must be the view; any other value makes the command do
                    // nothing.
                    SolidWorksAddinView view = o as SolidWorksAddinView;
                    if (view == null)
                        return;
                    try
                    {
                        // Each view-based command stops here when the view reports that the add-in
                        // cannot be used.
                        if(!view.CheckEnableSolidWorks())
                            return;
                        // The dialog starts in the folder of the current path and filters on the
                        // propdesc extension. Assigning the result goes through the setter above,
                        // which loads the file.
                        string filepath = PathIO.GetParentPath(SolidWorksPropDescPath);
                        string title = "ユーザー定義プロパティの設定ファイルパスを入力してください";
                        String path = String.Empty;
                        if (UtilityEx.ShowFileOpenDialog(view, title, filepath, "propdesc", out path))
                        {
                            SolidWorksPropDescPath = path;
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.WriteLine(ex);
                        Message.ShowError(view, ex.Message);
                    }
                }
                , o =>
                {
                    // CanExecute is always true, so whether anything happens is decided inside the
                    // action.
                    return true;
                });
            }
        }

        public ICommand RefreshCommand
        {
            get
            {
                return CreateCommand(o =>
                {
                    SolidWorksAddinView view = o as SolidWorksAddinView;
                    if (view == null)
                        return;
                    try
                    {
                        if(!view.CheckEnableSolidWorks())
                            return;

                        // Registration runs only after the user confirms. The note tells them the
                        // shell has to restart to pick up the change.
                        if (Message.ShowShieldQuestion(view, "ユーザー定義プロパティの登録", "ユーザー定義プロパティをレジストリ登録します。\nよろしいですか？", "エクスプローラーに反映させるには、エクスプローラーを再起動する必要があります。", yestext: "登録する", notext: "キャンセル"))
                        {
                            // A false result from the registration call shows the error state over
                            // the view.
                            if (!Utility.StartSWShellEx(register : true))
                            {
                                Error.Show(view);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.WriteLine(ex);
                        Message.ShowError(view, ex.Message);
                    }
                }
                , o =>
                {
                    return true;
                });
            }
        }

        public String UserDefPropName
        {
            get { return userDefPropName; }
            set
            {
                // Input is trimmed, so padding is dropped and a whitespace-only entry becomes
                // empty, which AddCommand then rejects.
                userDefPropName = value.Trim();
                RaisePropertyChanged(nameof(UserDefPropName));
            }
        }

        public ICommand AddCommand
        {
            get
            {
                return CreateCommand(o =>
                {
                    SolidWorksAddinView view = o as SolidWorksAddinView;
                    if (view == null)
                        return;
                    try
                    {
                        if(!view.CheckEnableSolidWorks())
                            return;

                        if (String.IsNullOrEmpty(UserDefPropName))
                        {
                            Message.ShowWarning(view, "空文字は登録できません。");
                            return;
                        }

                        // Names are compared case-insensitively, so an entry differing only in
                        // case counts as a duplicate.
                        if (TLSetting.System.UserDefineProperties.Any(pair => String.Compare(pair.Value, UserDefPropName, true) == 0))
                        {
                            Message.ShowWarning(view, String.Format("{0} は既に登録されています。", UserDefPropName));
                            return;
                        }

                        // 末尾を検索して番号を取得(末尾は数値にすることが前提じゃないと次が使われる可能性が無くなるので...)
                        ulong number = TLSetting.System.UserDefineProperties.Length > 0 ?
                            TLSetting.System.UserDefineProperties.Max(pair => pair.Key.Replace("Zallevel.SearchManager.SolidWorks", String.Empty).ToUInt64()) : 0;
                        // The suffix after the fixed key prefix is read as a number and the
                        // largest is taken, or 0 for an empty list. It is raised to at least 100
                        // and then incremented. Example: suffixes 3 and 150 give 150, so the new
                        // key ends in 151. An empty list, or suffixes all below 100, give 101.
                        number = Math.Max(number, 100);
                        String canonicalname = "Zallevel.SearchManager.SolidWorks" + (++number).ToString();
                        // A key clash is still checked, case-insensitively, before adding.
                        if (TLSetting.System.UserDefineProperties.Any(pair => String.Compare(pair.Key, canonicalname, true) == 0))
                        {
                            Message.ShowWarning(view, String.Format("{0} は既に登録されています。", canonicalname));
                            return;
                        }
                        // Adding fires the collection handler, which writes the new pair into the
                        // settings array before the name field is cleared for the next entry.
                        Collection.Add(new StringPair(canonicalname, UserDefPropName));
                        RaisePropertyChanged(nameof(Collection));
                        UserDefPropName = String.Empty;
                    }
                    catch (Exception ex)
                    {
                        Log.WriteLine(ex);
                        Message.ShowError(view, ex.Message);
                    }
                }
                , o =>
                {
                    return true;
                });
            }
        }

        public ICommand DeleteCommand
        {
            get
            {
                return CreateCommand(o =>
                {
                    // Delete takes the selected pair rather than the view. The confirmation
                    // therefore has no owner window, and the view's availability check is not
                    // made.
                    StringPair pair = o as StringPair;
                    if (pair == null)
                        return;

                    if (Message.ShowQuestion(String.Format("ユーザー定義プロパティ {0} を削除します。よろしいですか？", pair.Value), false))
                    {
                        // Removal fires the collection handler, so the settings array loses the
                        // pair too.
                        Collection.Remove(pair);
                    }
                }
                , o =>
                {
                    return true;
                });
            }
        }
        #endregion
    }

    #endregion

    /// <summary>
    /// Each of the three button types overrides its default style key in a static constructor. The
    /// theme then looks up a style keyed by its own type instead of Button's.
    /// </summary>
    public class DeleteButton : Button
    {
        #region Constructor

        static DeleteButton()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(DeleteButton), new FrameworkPropertyMetadata(typeof(DeleteButton)));
        }
        #endregion
    }
    public class AddButton : Button
    {
        #region Constructor

        static AddButton()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(AddButton), new FrameworkPropertyMetadata(typeof(AddButton)));
        }
        #endregion
    }
    public class EditButton : Button
    {
        #region Constructor

        static EditButton()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(EditButton), new FrameworkPropertyMetadata(typeof(EditButton)));
        }
        #endregion
    }
}
