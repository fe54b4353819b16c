namespace System.Windows.Controls
{
    /// <summary>
    /// Keyboard keys the game reacts to; values index MainPage.KeysPressed[256].
    /// </summary>
    public enum Key
    {
        None,
        Enter,
        Escape,
        Space,
        C,
        S,
        F1,
        F7,
        F8
    }
}
