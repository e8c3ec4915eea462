/*
 * Declares one operation, HideKeyboard, for platform code to implement.
 */
namespace ralrovio.Interfaces
{
    public interface IKeyboardHelper
    {
        void HideKeyboard();
    }
}
