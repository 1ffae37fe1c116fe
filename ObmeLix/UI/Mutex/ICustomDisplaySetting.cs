/*
 * Settings view contract: close with a dialog result, or save and report success.
 */
namespace ObmeLix.UI.Mutex
{
    public interface ICustomDisplaySetting
    {
        void WindowClose(bool dialogResult);
        bool SaveSetting();
    }
}
