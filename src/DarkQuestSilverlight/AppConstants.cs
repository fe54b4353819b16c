/*
 * Game-wide tuning values: grid cell size in pixels, interface scale factors, low-resolution
 * switches, inventory and equipment limits, and dice side counts. GridWidth and GridHeight are
 * static fields rather than constants, so they can change at runtime. MapObject multiplies grid
 * positions by them to get pixel positions.
 */
namespace DarkQuestSilverlight
{
    public static class AppConstants
    {
        public static int GridWidth = 70;
        public static int GridHeight = 70;
        public static float InterfaceScaleFactor;
        public static float InverseInterfaceScaleFactor;
        public static bool UseLowResResources = false;
        public static bool UseVeryLowResResources = false;
        public const int MaxInventoryItems = 6;
        public const int MaxSkillsPerHero = 5;
        public const int AttackDiceSides = 5;
        public const int DefenceDiceSides = 5;
        public const int MagicResistanceDiceSides = 9;
        public const int CriticalStrikeDiceSides = 10;
        public const int SaveVsDeathDiceSides = 14;
        public const int SaveVsTrapDiceSides = 7;
        public const int MaxBeltItems = 6;
        public const int MaxEquipedItems = 5;
        public static float MovementUpdateFrequency = 0.33f;
        public const bool TouchScreenSettingsEnabled = true;
    }
}
