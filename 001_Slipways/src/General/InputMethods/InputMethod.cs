/*
 * Defines the two input methods as rich-enum instances, each recording whether the mouse cursor
 * should show: mouse and keyboard shows it, gamepad hides it.
 */
namespace Slipways.General.InputMethods
{
    using Meve.Enums;
    using Meve.Extensions;

    public class InputMethod : RichEnum
    {
        public static readonly InputMethod MouseKeyboard = new InputMethod("MouseKeyboard", true);
        public static readonly InputMethod Gamepad = new InputMethod("Gamepad", false);

        public bool IsMouseCursorVisible { get; set; }
        
        private InputMethod(string enumName, bool isMouseCursorVisible) : base(enumName)
        {
            IsMouseCursorVisible = isMouseCursorVisible;
        }
    }
}
