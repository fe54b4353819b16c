/*
 * Holds a static App reference, an elapsed-seconds field and the MainPage it creates.
 */
using DarkQuestSilverlight;

namespace System.Windows
{
    public class App
    {
        public static App Singleton;
        public float mTotalSecondsElapsed;

        public MainPage MainPage = new MainPage();

        public App()
        {
        }
    }
}
