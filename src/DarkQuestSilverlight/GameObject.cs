using System;
using System.Collections.Generic;

namespace DarkQuestSilverlight
{
    /// <summary>
    /// Base for all game entities. Components are keyed by their exact type, so at most one of each
    /// type per object.
    /// </summary>
    public class GameObject
    {
        // The InstanceId is a unique identifier of each game object.
        // This is needed to track a game object uniquely, especially in a multiplayer environment
        public uint InstanceId = InstanceIdCounter++;
        public string Id;
        public string Name;
        public string DisplayName;
        public TutorialEncyclopediaId EncyclopediaId;
        public string Description;
        public string Image;
        public string ImageGrayed;
        public static uint InstanceIdCounter = 1;// 1 is first unused index because 0 is used to specify null instance id.
        private Dictionary<Type, GameObjectComponent> Components = new Dictionary<Type, GameObjectComponent>();

        /// <summary>
        /// T must derive from GameObjectComponent, otherwise the cast yields null and setting Owner
        /// throws. Adding the same type twice throws from Dictionary.Add.
        /// </summary>
        public T AddComponent<T>()
        {
            T component = Activator.CreateInstance<T>();
            var objectComponent = component as GameObjectComponent;
            objectComponent.Owner = this;
            Components.Add(typeof(T), objectComponent);
            return component;
        }

        /// <summary>
        /// Same rules as the generic overload, for types only known at runtime.
        /// </summary>
        public object AddComponent(Type type)
        {
            object component = Activator.CreateInstance(type);
            var objectComponent = component as GameObjectComponent;
            objectComponent.Owner = this;
            Components.Add(type, objectComponent);
            return component;
        }

        /// <summary>
        /// Matches the exact registered type only; a subclass registered under its own type is not
        /// found by base type. Returns null when absent.
        /// </summary>
        public T GetComponent<T>() where T : GameObjectComponent
        {
            GameObjectComponent component = null;
            if (Components.TryGetValue(typeof(T), out component))
            {
                return (T)component;
            }
            return null;
        }
    }
}
