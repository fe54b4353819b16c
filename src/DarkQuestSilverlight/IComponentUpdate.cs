namespace DarkQuestSilverlight
{
    /// <summary>
    /// Something AppFunctionsManager.Update runs every frame while it is registered.
    /// </summary>
    public interface IComponentUpdate
    {
        void Update(float elapsedTime, float elapsedTimeStart);
    }
}
