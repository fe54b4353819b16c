/*
 * Declares a script class whose OnTrigger method has an empty body.
 */
namespace UserScripting
{
    public class TestScript
    {
        public void OnTrigger()
        {
        }
    }
}
