/*
 * Holds three icon sizes, defaulting to 256, 96 and 48 unless given to the constructor; setters
 * raise change notifications for binding. OK copies them into TLSetting.User and closes with true
 * only when saving succeeds; Cancel closes with false and leaves the settings alone. _view must be
 * set first, which the CustomDisplaySetting constructor does.
 */
using System.Windows;
using System.Windows.Input;
using System.ServiceProcess;
using ObmeLix.Setting;

namespace ObmeLix.UI.Mutex
{
    public class CustomDisplaySettingViewModel : ViewModelBase
    {
        public ICustomDisplaySetting _view = null;

        int extralargeSize = 256;
        int largeSize = 96;
        int mediumSize = 48;

        public CustomDisplaySettingViewModel()
        {
        }
        public CustomDisplaySettingViewModel(int exlargeSize,int largeSize,int mediumSize) 
        {
            this.extralargeSize = exlargeSize;
            this.largeSize = largeSize;
            this.mediumSize = mediumSize;
        }
        public int ExtralargeSize
        {
            get { return extralargeSize; }
            set { extralargeSize = value; RaisePropertyChanged("ExtralargeSize"); }
        }
        public int LargeSize
        {
            get { return largeSize; }
            set { largeSize = value; RaisePropertyChanged("LargeSize"); }
        }
        public int MediumSize
        {
            get { return mediumSize; }
            set { mediumSize = value; RaisePropertyChanged("MediumSize"); }
        }
        public ICommand OKCommand
        {
            // Each get builds a new command that can always execute; the sizes are not
            // range-checked. On a failed save the values stay in TLSetting.User and the dialog
            // stays open.
            get { return CreateCommand(i => {
                    TLSetting.User.ExtraLargeIconSize = extralargeSize;
                    TLSetting.User.LargeIconSize = largeSize;
                    TLSetting.User.MediumIconSize = mediumSize;
                    if (_view.SaveSetting())
                    {
                        _view.WindowClose(true);
                    }
                }, i => true); }
        }
        public ICommand CancelCommand
        {
            get { return CreateCommand(i => { _view.WindowClose(false); }, i => true); }
        }
    }
}
