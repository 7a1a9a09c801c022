// Stand-in for the engine's Input: the host has no mouse or touch screen, so no button is ever
// pressed.
namespace UnityEngine
{
    public enum KeyCode
    {
        Escape = 27
    }

    public static class Input
    {
        public static bool GetMouseButtonDown(int button) => false;

        public static bool GetKeyDown(KeyCode key) => false;
    }
}
