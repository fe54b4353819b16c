/*
 * Plain data holders for parts of a game object, each deriving from GameObjectComponent so it can
 * point back to its Owner. SpecialPowerComponent carries targeting, cost and charge settings for a
 * power or spell, VisualComponent carries image names and grid placement, and ItemComponent
 * carries item stats and can embed a SpecialPowerComponent as its Skill. No behaviour lives here,
 * and the initializers give a new instance its defaults.
 */
using UnityEngine;

namespace DarkQuestSilverlight {
    public class GameObjectComponent {

        // Gameobject that owns this
        public GameObject Owner;

    }

    public class SpecialPowerComponent : GameObjectComponent {

        public bool IsSpellSession;

        public SpellCastMethod Cast;

        public int MinTargets;

        public int MaxTargets;

        public TargetAlignmentId[] Alignment;

        public TargetGroupId[] Targets;

        public int MinRange;

        public int MaxRange;

        public bool IsStackable;

        public int ActionPoints;

        public bool IsRacial;

        public int Gold;

        public bool MustBeInRange;

        /// <summary>
        /// Starts true, so line-of-sight applies unless a power turns it off; CanTargetAdjacent
        /// likewise starts true and Charges starts at 1.
        /// </summary>
        public bool LineofSight = true;

        public SpecialPowerTypeId TypeId;

        public string LearnHero;

        public int Charges = 1;

        public bool IsConsumable;

        public bool CanTargetDiagonally;

        public bool CanTargetAdjacent = true;
    }

    public class VisualComponent : GameObjectComponent {

        public string[] ImageVariations;

        public string ImageBroken;

        public string ImageOpen;

        public string ImageHurt;

        public string ImageAttacking;

        public string ImageCastSpell;

        public string ImageDead;

        public string ImageUsed;

        public string ImageHappy;

        public string ImageTriggered;

        public GridCell Position;

        public GridCell LastPosition;

        /// <summary>
        /// Defaults to a single cell, with RenderCenter below at the middle of that cell.
        /// </summary>
        public GridCell Size = new GridCell(1, 1);

        public GridCell RenderHotIndex = new GridCell(0, 0);

        public Vector2 RenderCenter = new Vector2(0.5f, 0.5f);

        public Vector2 DrawOffset = new Vector2(0, 0);

    }

    public class ItemComponent : GameObjectComponent {

        public ItemSlot Slot;

        public string Id;

        public string Name;

        public DamageType Weapons;

        /// <summary>
        /// Sized by AttributeId.Count, so each attribute id below Count indexes its own modifier
        /// slot.
        /// </summary>
        public ValueModifier[] Attributes = new ValueModifier[(int)AttributeId.Count];

        public string Description;

        public int Gold;

        public int CreditsCost;

        public int Durability;

        public int DurabilityRemaining;

        public bool DiagonalAttack;

        public bool DiagonalMovement;

        public int Range;

        public string SkillId;

        public SpecialPowerComponent Skill;

        public int Charges;

        public ItemType Type;

    }

}
