/*
 * Holds every per-object field the map uses, covering characters, traps, chests, shops, triggers
 * and interactable scenery, on top of GameObject's ids, names and components. The grid Position is
 * the cell location, and VisualPosition is the pixel location used for drawing. The two
 * SetVisualPositionFromGridPosition overloads derive the pixel location from cell coordinates
 * using the AppConstants cell size, and they mark all six presentator fields for redraw.
 * UseTemporaryAttribute spends temporary stat effects each time an attribute is used. Each new
 * instance takes a fresh InstanceId from GameObject's counter and a separate UniqueNetworkUid from
 * GameSession's counter.
 */
using System;
using System.Collections.Generic;

namespace DarkQuestSilverlight
{
    public class MapObject : GameObject
        , IMovesRemaining
    {
        /// <summary>
        /// This declares a new field with the same name as GameObject.EncyclopediaId, which hides
        /// the base field. Code that reads through a GameObject reference sees the base field, not
        /// this one.
        /// </summary>
        public TutorialEncyclopediaId EncyclopediaId;
        public MapobjectPresentator Presentator;
        public bool Initialized;
        public string[] WatchList;
        public string[] InteractObjectsId;
        public int ItemsUsedThisTurn;
        public List<ScriptComponent> Subscribers = new List<ScriptComponent>();
        public bool HasSearched;
        /// <summary>
        /// UseTemporaryAttribute spends the entries in this list, and an entry is removed once its
        /// uses reach zero.
        /// </summary>
        public List<TemporaryStatEffectData> TemporaryStatEffects = new List<TemporaryStatEffectData>();
        public MapObjectType Type;
        public string Information;
        public bool EditorOnly;
        public string Text;
        public bool IsTrigger;
        public string ScriptId;
        public bool HasTriggered;
        public bool IsExitedDungeon;
        public DamageType DamageType;
        /// <summary>
        /// Footprint in grid cells, one cell by one cell by default.
        /// </summary>
        public GridCell Size = new GridCell(1, 1);
        public GridCell RenderSize;
        public int RenderAngle;
        public Vector2 DrawOffset = new Vector2(0, 0);
        public Vector2 PixelOffset = new Vector2(0, 0);
        public string LinkToObject;
        public MapLayerId Layer;
        public bool IsSightBlocker;
        public bool IsPathBlocker;
        public MultiTreasure TreasureId;
        public string Team;
        public CharacterTypeId CharacterType;
        public int DeathPenaltyCounter;
        
        public TrapTypeId TrapType;
        public int AttackPower;
        public int DefensePower;
       
        public string DropId;
        public string[] SellList;
        public string[] SellListB;
        public string[] SellListC;
        public string[] RacialAbilities;
        public string MapLink;
        public string DialogueText;
        public bool DialogueCompleted;
        public bool IsNameBarVisible;
        /// <summary>
        /// Health bars are shown unless turned off, while the name bar starts hidden.
        /// </summary>
        public bool IsHealthBarVisible = true;
        public GridCell RenderHotIndex = new GridCell(0, 0);
        public Vector2 RenderCenter = new Vector2(0.5f, 0.5f);

        // Interact visual
        public bool IsInteract;
        public GridCell InteractFrom;
        public List<string> InteractInteractOptions = new List<string>();
        public string InteractInfo;
        public List<string> InteractItems = new List<string>();
        public string PrimaryPowerId;
        public string SecondaryPowerId;
        public ScriptComponent PrimaryPower;
        public ScriptComponent SecondaryPower;
        public string ImageTalk1;
        public string ImageTalk2;
        public bool SwapImageTalk;

        // start in-game visuals
        // NOTE: Primary Weapon being a default option is Monster only (ie monsters are hardcoded with default images)
        public string PrimaryWeapon = "../Content/Images/weaponBarbarianDefault.png";
        public DefaultWeaponDirection PrimaryWeaponDirection;
        public string PrimaryWeaponAttack = "../Content/Images/weaponBarbarianAttackDefault.png";
        public string PrimaryShield = "../Content/Images/weaponMonsterShield.png";
        public MapobjectPresentator PrimaryWeaponPresentator;
        public MapobjectPresentator PrimaryWeaponAttackPresentator;
        public MapobjectPresentator PrimaryShieldPresentator;
        public MapobjectPresentator[] SpellIconPresentators;
        public MapobjectPresentator[] HealthBarPresentators;
        // end

        public string InteractId;
        public int Charges;
        public string Tileset;
        public GridCell TileIndex;
        public string AtlasImage;
        public int AtlasWidth;
        public int AtlasHeight;
        /// <summary>
        /// Death sound used by any object that does not set its own. HurtSound starts as an empty
        /// string.
        /// </summary>
        public string DeathSound = "ORC-DEATH2";
        public string HurtSound = string.Empty;
        public string AttackSound;
        public String Race;
        public String Class;
        public String[] ImageVariations;
        public string ImageBroken;
        public string ImageOpen;
        public string ImageHurt;
        public String ImageSuprised;
        public string ImageAttacking;
        public String ImageCastSpell;
        public string ImageDead;
        public string ImageUsed;
        public string ImageHappy;
        public string ImageUnhappy;
        public String ImageTriggered;
        public int ExperienceReward;
        public bool IsRollEvent;
        public bool IsHidden;
        public bool IsOpen;
        public bool IsBroken;
        public bool IsUsed;
        // These do not follow the same convention as above
        public int Level = 1;
        public int Experience;
        public int LevelRange;
        public string Tip;

        /// <summary>
        /// Cell coordinates. VisualPosition is derived from these only when one of the
        /// SetVisualPositionFromGridPosition overloads runs, so changing Position alone does not
        /// move the drawn object.
        /// </summary>
        public GridCell Position;


        public GridCell LastPosition;
        public MapArea MapAreaRef;
        
        // attributes
        public AttackType AttackType;
        public int AttackMinRange;
        public int AttackMaxRange;
        public int Attack;
        public int AttackMin;
        public int AttackMax;// unimplemented used by monsters that you get to roll dice (just like per weapon)
        public int Defense;
        public String ImageDisabled;
        public int Life;
        public int Movement;
        public int SaveVsDeath;
        public int Regeneration;
        public int Dodge;
        public int CriticalStrike;
        public int ToHit;
        public int SaveVsMagic;
        public int SaveVsTraps;
        public int SkillPoints;
        public int Mind;

        public string InnateAbilityId;
        public String[] SkillIds;

        private int mMovesRemaining;
        /// <summary>
        /// Reads and writes mMovesRemaining directly, with no checks; it is a property so that
        /// MapObject meets IMovesRemaining.
        /// </summary>
        public int MovesRemaining
        {
            get { return mMovesRemaining; }
            set
            {
                mMovesRemaining = value;
            }
        }

        public bool IsBlockingAttacksThisTurn;
        public int BlockMagicCharges;
        public bool IsCharmedThisTurn;
        public bool IsBlindedThisTurn;
        public bool IsPowerUp;

        /// <summary>
        /// Compares each racial ability id exactly, with case counting. A null list means the
        /// object has no racial abilities, so this returns false.
        /// </summary>
        public bool IsRacial(string id)
        {
            if (RacialAbilities == null)
                return false;
            for (int i = 0; i < RacialAbilities.Length; i++)
            {
                if (RacialAbilities[i] == id)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Converts the cell to pixels by multiplying by the grid cell size. For example, cell
        /// (3,2) with 70-pixel cells becomes (210,140). It then flags every presentator to redraw.
        /// </summary>
        public void SetVisualPositionFromGridPosition()
        {
            VisualPosition = new Vector2(
                (float)(Position.X * AppConstants.GridWidth),
                (float)(Position.Y * AppConstants.GridHeight));

            // Each single presentator may be missing and is skipped when null.
            if (Presentator != null)
                Presentator.RenderingHasChanged = true;
            if (PrimaryWeaponPresentator != null)
                PrimaryWeaponPresentator.RenderingHasChanged = true;
            if (PrimaryShieldPresentator != null)
                PrimaryShieldPresentator.RenderingHasChanged = true;
            if (PrimaryWeaponAttackPresentator != null)
                PrimaryWeaponAttackPresentator.RenderingHasChanged = true;
            // Either array may be null, but when an array is present every element in it must be
            // non-null.
            if (SpellIconPresentators != null)
            {
                for (int i = 0; i < SpellIconPresentators.Length; i++)
                    SpellIconPresentators[i].RenderingHasChanged = true;
            }

            if (HealthBarPresentators != null)
            {
                for (int i = 0; i < HealthBarPresentators.Length; i++)
                    HealthBarPresentators[i].RenderingHasChanged = true;
            }
        }

        /// <summary>
        /// Takes fractional cell coordinates, so the object can be drawn between cells. For
        /// example, x of 2.5 gives 175 pixels with 70-pixel cells.
        /// </summary>
        public void SetVisualPositionFromGridPosition(float x, float y)
        {
            VisualPosition = new Vector2(
                x * AppConstants.GridWidth,
                y * AppConstants.GridHeight);

            if (Presentator != null)
                Presentator.RenderingHasChanged = true;
            if (PrimaryWeaponPresentator != null)
                PrimaryWeaponPresentator.RenderingHasChanged = true;
            if (PrimaryShieldPresentator != null)
                PrimaryShieldPresentator.RenderingHasChanged = true;
            if (PrimaryWeaponAttackPresentator != null)
                PrimaryWeaponAttackPresentator.RenderingHasChanged = true;
            if (SpellIconPresentators != null)
            {
                for (int i = 0; i < SpellIconPresentators.Length; i++)
                    SpellIconPresentators[i].RenderingHasChanged = true;
            }
            if (HealthBarPresentators != null)
            {
                for (int i = 0; i < HealthBarPresentators.Length; i++)
                    HealthBarPresentators[i].RenderingHasChanged = true;
            }
        }

        /// <summary>
        /// Spends one use from each effect on this attribute that is used up by attribute use.
        /// Effects with any other usage kind are left unchanged.
        /// </summary>
        public void UseTemporaryAttribute(AttributeId id, TemporaryStatEffectUsageId usageType)
        {
            // Remove Affected Attribute
            List<TemporaryStatEffectData> removedAttributeEffects = new List<TemporaryStatEffectData>();
            for (int u = 0; u < this.TemporaryStatEffects.Count; u++)
            {
                // An effect with UsesRemaining of 1 drops to 0 and is queued for removal. An
                // effect with 3 drops to 2 and stays.
                if (TemporaryStatEffects[u].AttributeId == id && TemporaryStatEffects[u].UsageId == TemporaryStatEffectUsageId.OnAttributeUsage)
                {
                    TemporaryStatEffects[u].UsesRemaining--;
                    if (TemporaryStatEffects[u].UsesRemaining <= 0)
                    {
                        removedAttributeEffects.Add(TemporaryStatEffects[u]);
                    }
                }
            }
            // Removal happens in a second pass because removing entries inside the indexed loop
            // above would shift later entries and skip one.
            for (int u = 0; u < removedAttributeEffects.Count; u++)
            {
                this.TemporaryStatEffects.Remove(removedAttributeEffects[u]);
            }
        }

        /// <summary>
        /// Returns DamageType as stored; no modifiers are applied here.
        /// </summary>
        public DamageType DamageTypeFinal
        {
            get
            {
                return this.DamageType;
            }
        }

        public bool IsMonsterAwake;

        public float UnhappyTimer;
        public float HappyTimer;
        public float SuprisedTimer;
        public float HurtTimer;
        public float TalkTimer;
        public float AttackingTimer;

        public int ActionsRemaining;

        public int Gold;

        public bool IsDead;
        // When player Grabs a trap object they are disarmed and can ignore it until it has a disarmed sprite
        public bool IsDisarmed;

        public float DeathCheatTimer = float.MaxValue;
        public float MagicResistCheatTimer = float.MaxValue;

        // the attacker attributes is paired up with the 
        // DefenseAbility
        // MagicResistance
        public int[] GeneralModifiers = new int[2]; // See AttributeTestId
        /// <summary>
        /// These arrays have fixed lengths of 2, 6 and 2, so indexing with an id outside that range
        /// throws.
        /// </summary>
        public int[] SelfRestrictions = new int[6]; // See AttributeId
        public int[] OthersRestrictions = new int[2]; //AttributeId.AttackMinRange, AttributeId.AttackMaxRange,

        /// <summary>
        /// Fear, Balance and Luck start at 1, not 0.
        /// </summary>
        public int Fear = 1;
        public int Balance = 1;
        public int Luck = 1;

        public int Health;
        public List<Spell> SpellsWithEvents = new List<Spell>();

        public int Mana;
        // used for ChestUnlock
        // rest is assumed by Type
        public string DataTable;

        // This is used for interaction scripts
        public MapObject InteractableObject;
        public ItemComponent[] QuickItemRefs;
        public List<ItemHolder> Items = new List<ItemHolder>();

        public MapObject LastAttacker;
        public MapObject LastCastedSpellOnMe;

        public NpcInteractionId NpcInteractionMode;

        public string[] ScriptRefs;


        /// <summary>
        /// Pixel position used for drawing; only the SetVisualPositionFromGridPosition overloads
        /// set it.
        /// </summary>
        public Vector2 VisualPosition;

        public float? OpacityAnimation; // must be null when not in use

        /// <summary>
        /// A second id, separate from InstanceId. It is taken from GameSession's static counter,
        /// which goes up by one for each MapObject created.
        /// </summary>
        public uint UniqueNetworkUid = GameSession.UniqueMultiplayerUidCounter++;
    }
}
