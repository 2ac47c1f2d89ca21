// Stand-in for InputSimulator (WindowsInput): a key press is sent to the focused window of this process,
// as a key typed on the keyboard would be.
using System.Windows.Forms;
using WindowsInput.Native;

namespace WindowsInput
{
    public class InputSimulator
    {
        public IKeyboardSimulator Keyboard { get; } = new KeyboardSimulator();
    }

    public interface IKeyboardSimulator
    {
        IKeyboardSimulator KeyPress(VirtualKeyCode keyCode);
    }

    internal class KeyboardSimulator : IKeyboardSimulator
    {
        public IKeyboardSimulator KeyPress(VirtualKeyCode keyCode)
        {
            SendKeys.SendWait("{" + keyCode.ToString().Replace("ESCAPE", "ESC") + "}");
            return this;
        }
    }
}

namespace WindowsInput.Native
{
    public enum VirtualKeyCode
    {
        ESCAPE = 0x1B
    }
}
