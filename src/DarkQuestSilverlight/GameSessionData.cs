using System.Collections.Generic;

namespace DarkQuestSilverlight 
{
    // This is part of GameSession, which at one time was just Session
    // Session is no conflicting with a namespace and some other stuff
    // so Session became GameSession

    // The GameSessionData is used mostly is used for non-saveable
    // temporary state if the game exits, this data should not affect
    // correctness of game state on exit, but should (?) affect it on load.
    public class GameSessionData
    {
        /// <summary>
        /// Per-session working state for turns, combat, movement and dialogue.
        /// </summary>
        public string NextMap;
        public string NextArea;
        public string NextAdventure;
        public ScriptComponent Script;
        // This is set by fireball spell to know this is the case
        public bool IsSpellSession;
        public AttributeTestId AttributeTest;
        // It's the attacker is only used for MindReckoning to check if the
        // Activator is the same as the attacker (attributes used in test
        // are NOT the same in this case)
        public MapObject Attacker;

        public DamageType AttackDamageType;
        /// <summary>
        /// Rollers and RollNumbers appear to be parallel lists, as do Defenders and DefenseShields,
        /// so they should be kept the same length.
        /// </summary>
        public List<MapObject> Rollers = new List<MapObject>();
        public List<int> RollNumbers = new List<int>();
        public List<MapObject> Defenders = new List<MapObject>();
        public List<int> DefenseShields = new List<int>();
        public InGameStateId StateOnAdvanceTurn;

        /// <summary>
        /// Ordered List of HotSpots representing a movement in the Combat Grid
        /// correponding to a path between 2 map objects.
        /// This movement is stored here so it can be drawn.
        /// Set after computing DijkstraMap
        /// Used by UiGameGrid to show the path when a map object is moving or when
        /// shortest path between an enemy met and the character.
        /// </summary>
        public List<GridCell> ActiveMapObjectMovementPath = new List<GridCell>();
        
        public bool IsDefaultAttack;
        public int AttackSkulls;
        public List<Projectile> Projectiles = new List<Projectile>();
        public float HourglassRotation;
        public MapObject ActiveMapObject;
        public bool GameEnded;

        public MapObject NextCharacterTurn;

        /// <summary>
        /// Index into the current movement path for the animation step.
        /// </summary>
        public int MovementWaypointIndex;
        public bool IsHeroAIControlled;

        public float TimeMovementOccured;

        public float OpacityAnimation;
        public float OpacityAnimationSpeed;
        public int OpacityAnimationRounds;
        public MapObject OpacityAnimationMapObject;
        /// <summary>
        /// One typer shared by all dialogue in the session.
        /// </summary>
        public TextTyper TextTyper = new TextTyper();
        public int DialogueSpeechIndex;
        public List<SpeechTextData> DialogueSpeeches = new List<SpeechTextData>();
        // Used for freeform speeches, can continue on indefinately
        public bool IsWaitingUserInputForNextDialogue;

        /// <summary>
        /// Set when a text is going to be typed, used to hood into 
        /// when the text starts actually, it's set to false when
        /// text typing actually occurs.
        /// </summary>
        public bool SpeechStarted;
        public MapObject LastSpeaker;
        /// <summary>
        /// Last path used by hero movement, currently the computer tries to guess the correct path based on heroes positions but this makes computations differ between Computer player and network players.
        /// If this is not shared it can cause de-synchorization between players
        /// </summary>
        public List<GridCell> LastPathHeroMoved = new List<GridCell>();

        public GridCell MovementAnimationEndPoint;
        public GridCell MovementAnimationStartPoint;
        public float MovementAnimationBlend;
        public bool MovementAnimationIsEndAction;
        public bool SkipDialogue;

        public MapObject SwapCharacter;
        public GridCell SwapPosition;

        public SpecialPowerComponent SpellToCast;
        public ItemHolder SpellHolderToCast;
        /// <summary>
        /// Note: Spell uses GridCells instead of MapObjects because we don't want to track dying objects
        /// Spell can result into spawning more object to collision tests needs to take this into account.
        /// </summary>
        public GridCell[] SpellTargets;
        public bool DialogueIsApproved;
        /// <summary>
        /// One entry per hero moving this turn, each with its own path and animation progress.
        /// </summary>
        public List<HeroMovementData> HeroesMovingThisTurn = new List<HeroMovementData>();
        public MapObject HeroToBeAttackedByMonster;
        
        public int RollPickupNumber;
        public MapObject RollPickupObject;
        public MapObject RollPickupCharacter;
        public int PartyMovesMadeThisTurn;
    }

    /// <summary>
    /// Movement animation state for one hero, mirroring the single-mover fields in GameSessionData.
    /// </summary>
    public class HeroMovementData
    {
        public MapObject Hero;
        public int WaypointIndex;
        public GridCell MovementAnimationEndPoint;
        public GridCell MovementAnimationStartPoint;
        public float MovementAnimationBlend;
        public bool MovementAnimationIsEndAction;
        public List<GridCell> Path = new List<GridCell>();
    }

    /// <summary>
    /// One line of dialogue with its speaker's name.
    /// </summary>
    public class SpeechTextData
    {
        public string MapObjectName;
        public string Text;
    }
}
