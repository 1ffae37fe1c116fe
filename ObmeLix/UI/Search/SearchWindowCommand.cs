/*
 * Input dialog contract for errors, overwrite confirmation and closing; eCommandType separates
 * saving from renaming.
 */
namespace ObmeLix.UI.Search
{
    public interface IInputTextWindow
    {
        void ShowErrorMessage(string message);
        bool ShowOverrideMessage(string inputText);
        void CloseWindow(bool dialogResult);
    }

    public enum eCommandType
    {
        eSaveName,
        eChangeName
    }
}
