/*
 * Drives the in-game interface of a turn-based dungeon game: it routes mouse and key input on
 * interface elements to game actions and, every frame, redraws panels and map feedback from the
 * shared AppData session and checkpoint. UpdateVisuals is the frame entry and calls the Update
 * helpers in a fixed order. The encyclopedia is a pool of template panels that the click handlers
 * swap for expanded info panels, stacked and culled by a clamped scroll value. Spell targeting is
 * a mode held in IsSelectingSpellTarget and SpellLookingForTarget. Most fades are opacities
 * stepped by elapsed time and clamped.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Animation;
using UnityEngine;
using CyroRix;
using System.Windows.Media.Effects;
using System.Linq;
using Application = System.Windows.Application;
using Color = System.Windows.Controls.Color;
using XmlData = System.Windows.XmlData;

namespace DarkQuestSilverlight.Controls
{
    public partial class GameControl : UserControl, IUpdateVisuals
    {
        bool IsDragingAndDroping = false;
        private int LastTurnDetected = 0;
        /// <summary>
        /// Together with SpellLookingForTarget this marks targeting mode. It is set when a belt
        /// power with the AcquireTarget cast method is used, and cleared when the spell is cast,
        /// cancelled or Escape is pressed. While it is true, map clicks collect targets instead of
        /// performing tile actions, and UpdateCursor draws the spell range instead of the movement
        /// outline.
        /// </summary>
        public bool IsSelectingSpellTarget = false;
        public ItemHolder SpellLookingForTarget = null;
        /// <summary>
        /// Refreshed from the application pointer at the start of each UpdateVisuals.
        /// </summary>
        private Point MousePosition = new Point();
        private string SelectedAdventure;
        /// <summary>
        /// StarScaleAnimator's Scale drives the three full star icons and the encyclopedia icon
        /// pulse. StarRewardScaleAnimator's Scale drives only the lucky star reward grids that have
        /// been earned.
        /// </summary>
        public ScaleAnimator StarScaleAnimator = new ScaleAnimator();
        public ScaleAnimator StarRewardScaleAnimator = new ScaleAnimator(8);
        /// <summary>
        /// AnimatorLoop's LerpValue bobs the skull-roll spheres up and down. Reset starts it at 1,
        /// playing toward its maximum.
        /// </summary>
        public SmoothSinusAnimatorMinusToPlus AnimatorLoop = new SmoothSinusAnimatorMinusToPlus(33, true, 0);
        public SmoothSinusAnimatorMinusToPlus Animator = new SmoothSinusAnimatorMinusToPlus(180);
        public SmoothSinusAnimatorMinusToPlus VictoryDefeatAnimator = new SmoothSinusAnimatorMinusToPlus(180);
        public SmoothSinusAnimatorMinusToPlus VictoryDefeatMovementAnimator = new SmoothSinusAnimatorMinusToPlus(180);
        /// <summary>
        /// EncyclopediaAnimator's LerpValue runs from 0 when closed to 1 when open. It slides the
        /// encyclopedia panel in and sets its backdrop alpha in UpdateInterfaceBar.
        /// </summary>
        public SmoothSinusAnimatorMinusToPlus EncyclopediaAnimator = new SmoothSinusAnimatorMinusToPlus(180);
        private Border DragAndDropPickupBorder = null;
        private string InterfaceInteractGroup = null;
        private string InterfaceInteractGroupPrevious = null;
        /// <summary>
        /// Read by FilltooltipFromControl together with the belt icons to match a hovered element
        /// to an item.
        /// </summary>
        private Border[] InventoryIcons = new Border[25];
        private Button[] SkillIncreaseButtons = new Button[9];
        private Border[] QuickItemButtons = new Border[3];
        private TextBlock[] SkillDescriptionText = new TextBlock[9];
        private MapArea LastArea = null;
        private TextBlock[] ShopOptions = new TextBlock[4];
        /// <summary>
        /// Cells already chosen for the spell being targeted. Duplicates are refused, and the spell
        /// casts as soon as the count reaches the power's MaxTargets.
        /// </summary>
        private List<GridCell> TargetGroupSelections = new List<GridCell>();
        private TextBlock[] QuestTexts = new TextBlock[8];
        private Border[] BlacksmithCraftSlots = new Border[14];
        private TextBlock[] ShopGoodsItems = new TextBlock[14];
        private Border[] StorageIcons = new Border[21];
        public GridCell? LastPathStart = null;
        public GridCell? LastPathEnd = null;
        private NumberCounter GoldCounter = new NumberCounter();
        private NumberCounter TotalScoreCounter = new NumberCounter();
        private NumberCounter ScoreCounter = new NumberCounter();
        public List<PathFinderNode> Pathfinding = new List<PathFinderNode>();
        /// <summary>
        /// A single drop shadow shared by every highlighted map object. UpdateCursor rewrites its
        /// Color for each object.
        /// </summary>
        public DropShadowEffect HighlightEffect = new DropShadowEffect();
        /// <summary>
        /// Objects highlighted in the previous frame. UpdateCursor keeps them so it can remove
        /// their effect and name bar before building the new set.
        /// </summary>
        public List<HighlightObjectData> LastHighlightedMapObjects = new List<HighlightObjectData>();
        public List<HighlightObjectData> NewHighlightedMapObjects = new List<HighlightObjectData>();
        /// <summary>
        /// Keys are the reachable cells found by the A* searches in UpdateCursor. The value is only
        /// the insertion count and is not read back here. The dictionary is emptied after the
        /// movement outline is drawn.
        /// </summary>
        public Dictionary<GridCell, int> WalkableTilesForCharacter = new Dictionary<GridCell, int>();
        /// <summary>
        /// Cells in spell range for the targeting overlay, with the insertion count as value. It is
        /// rebuilt from scratch each frame while targeting.
        /// </summary>
        public Dictionary<GridCell, int> SpellRangeTilesForCharacter = new Dictionary<GridCell, int>();
        public bool IsEncyclopediaAnimating = false;
        public float EnemyTurnBorderLerp = 0;
        public SolidColorBrush RedBrush = new SolidColorBrush(Color.FromArgb(255, 255, 0, 0));
        public SolidColorBrush YellowBrush = new SolidColorBrush(Color.FromArgb(255, 255, 255, 0));
        public SolidColorBrush WhiteBrush = new SolidColorBrush(Color.FromArgb(255, 255, 255, 255));
        /// <summary>
        /// Id of the entry currently expanded in the encyclopedia, or None. While one is set, the
        /// other visible entries are dimmed to 0.6 opacity.
        /// </summary>
        public TutorialEncyclopediaId SelectedExpanedItem = TutorialEncyclopediaId.None;
        /// <summary>
        /// Entry to open automatically once the encyclopedia becomes visible.
        /// UpdatePositionOfEncylcopediaItems consumes it and resets it to None.
        /// </summary>
        public TutorialEncyclopediaId NextSelectedExpanedItem = TutorialEncyclopediaId.None;
        /// <summary>
        /// Vertical scroll of the encyclopedia list in unscaled units. CapEncyclopediaScrollHeight
        /// keeps it at most 30 and at least the negative of the content overflow.
        /// </summary>
        private float EncyclopediaScrollValue = 30;
        private bool IsEncyclopediaScrolling = false;
        /// <summary>
        /// Pointer Y from the last press, release or applied scroll step. Drag deltas are measured
        /// against it.
        /// </summary>
        private float LastScrollValueHeight = 0;
        /// <summary>
        /// Total height of the visible encyclopedia entries with gaps. It starts at 10 and adds
        /// each entry's ActualHeight plus 10.
        /// </summary>
        private float MaxScrollHeight = 0;
        private bool IsEncylcopediaButtonDown = false;
        /// <summary>
        /// Set once a drag has moved the list after the press, so the following release ends a
        /// scroll instead of selecting an entry.
        /// </summary>
        private bool HasScrolledSinceButtonWentDown = false;
        /// <summary>
        /// Element and item recorded when a belt icon or a bottom bar button is pressed.
        /// OnLeftButtonUp clears both.
        /// </summary>
        private UIElement SelectedTooltipElement = null;
        private ItemHolder SelectedTooltipItem = null;

        /// <summary>
        /// Pool of template grids taken from the encyclopedia canvas at construction. Grids are
        /// popped from its end as descriptions are assigned.
        /// </summary>
        public List<Grid> EncyclopediaAvailableGeneralItems = new List<Grid>();
        /// <summary>
        /// Indexed by the numeric value of TutorialEncyclopediaId. Slots without a template stay
        /// null and never get a panel.
        /// </summary>
        public XmlData[] DescriptionPerEncylopediaItem = new XmlData[52];
        /// <summary>
        /// Panels that received a description, each tagged with its id. The visible encyclopedia
        /// list is rebuilt from these.
        /// </summary>
        public List<FrameworkElement> UsedEncyclopediaPanels = new List<FrameworkElement>();
        private List<UIElement> TooltipElementList = new List<UIElement>();

        /// <summary>
        /// While IsQuestingVisible holds, QuestTimerVisible counts up and the quest border fades
        /// in. After 5 seconds the flag turns false and the border fades out.
        /// </summary>
        private bool IsQuestingVisible = false;
        private float QuestTimerVisible = 0;
        /// <summary>
        /// Bounce offset for the helper arrows. It sweeps between -5 and 5 at 40 units per second,
        /// reversing at each end, so each sweep takes 0.25 seconds.
        /// </summary>
        private float AnimationArrowY = -5;
        private float AnimationArrowSpeed = 40;

        /// <summary>
        /// Reset to 0 whenever a belt icon or bar button is pressed.
        /// </summary>
        private float TooltipDelayShowCounter = 0;
        private bool ElixirTooltipShown;
        private bool EquipmentTooltipShown;
        private bool CharacterSheetTooltipShown;
        private bool DisarmTrapShown;
        private bool DetectTrapsShown;
        private bool HasTriggerredClickHourglass;
        /// <summary>
        /// Cells still waiting for an A* check in the incremental reachability pass of
        /// UpdateCursor. Up to five are popped per frame.
        /// </summary>
        private List<GridCell> ListOfCellsToTestForWalkablePath = new List<GridCell>();
        private float LerpFactorForScrollingTutorial = 0;
        private float LerpFactorCooldownForScrollingTutorial = 0;
        /// <summary>
        /// Character and cell for which the walkable caches were last built. A mismatch makes
        /// UpdateCursor clear the caches and queue the cells again.
        /// </summary>
        private MapObject LastMapObjectCheckForWalking = null;
        private GridCell? LastGridCellCheckedForWalking = null;
        private MapObject LastSignaledActiveObject = null;
        private int SignalOscilations = 0;
        private bool IsSignalingActive = false;
        /// <summary>
        /// Each animation and speed pair is a ping-pong value: the update adds speed times elapsed
        /// time and flips the speed's sign at the bounds. The speeds start at 0, so the first
        /// update only clamps the value onto its lower bound and sets a positive speed.
        /// </summary>
        private float ActiveUnitAlphaAnimation = 0;
        private float ActiveUnitAlphaAnimationSpeed = 0;
        private float SkullAlphaAnimation = 0;
        private float SkullAlphaAnimationSpeed = 0;
        private float MonsterTurnAlphaAnimation = 0;
        private float MonsterTurnAlphaAnimationSpeed = 0;
        private float HourglassAlphaAnimation = 0;
        private float HourglassAlphaAnimationSpeed = 0;
        /// <summary>
        /// The dice roller cycles through DiceRollTexts every half second. The index current at the
        /// moment of the click is passed to AppFunctionsManager.DiceRoll.
        /// </summary>
        private float LastDiceRollTextUpdate = 0;
        private int DiceRollStringIndex = 0;
        private string[] DiceRollTexts = { "Disarm", "Skull", "Nothing" };

        /// <summary>
        /// Builds the encyclopedia panels, attaches the input handlers and brings the interface to
        /// its reset state. It relies on the named XAML elements, and on the canvas holding at
        /// least as many StackedEncyStackItem grids as there are templates found below.
        /// </summary>
        public GameControl()
        {
            this.InitializeComponent();
            // Default colour of the shared highlight; UpdateCursor overwrites it for each
            // highlighted object.
            this.HighlightEffect.Color = Color.FromArgb(255, 0xFF, 192, 0);
            this.HighlightEffect.ShadowDepth = 1.0;
            this.HighlightEffect.BlurRadius = 10;

            // Only children whose name starts with StackedEncyStackItem join the pool. The canvas
            // is then emptied, so the list shows nothing until it is opened.
            for (int c = 0; c < this.StackedEncylcopediaCanvas.Children.Count; c++)
            {
                if (this.StackedEncylcopediaCanvas.Children[c].Name.StartsWith("StackedEncyStackItem"))
                {
                    this.EncyclopediaAvailableGeneralItems.Add((Grid)this.StackedEncylcopediaCanvas.Children[c]);
                }
            }
            this.StackedEncylcopediaCanvas.Children.Clear();
            for (int c = 0; c < this.EncyclopediaAvailableGeneralItems.Count; c++)
            {
                this.EncyclopediaAvailableGeneralItems[c].Visibility = Visibility.Collapsed;
            }

            // Maps each encyclopedia id to its template description. Ids not listed here keep a
            // null slot and get no panel, and so does a template lookup that finds nothing.
            this.DescriptionPerEncylopediaItem[(int)TutorialEncyclopediaId.TreasuresAzkallorsGratitude] = AppData.Templates.FindTemplate("MapObject", "AzkallorGratitudePickup");
            this.DescriptionPerEncylopediaItem[(int)TutorialEncyclopediaId.TreasuresFoolsGold] = AppData.Templates.FindTemplate("MapObject", "FoolGold");
            this.DescriptionPerEncylopediaItem[(int)TutorialEncyclopediaId.TreasuresFortuneTeller] = AppData.Templates.FindTemplate("MapObject", "FortuneTeller");
            this.DescriptionPerEncylopediaItem[(int)TutorialEncyclopediaId.TreasuresGargoyleEyes] = AppData.Templates.FindTemplate("MapObject", "gargoyleEyesPickup");
            this.DescriptionPerEncylopediaItem[(int)TutorialEncyclopediaId.TreasuresGolemGold] = AppData.Templates.FindTemplate("MapObject", "GolumnGold");
            this.DescriptionPerEncylopediaItem[(int)TutorialEncyclopediaId.PowersElixirLife] = AppData.Templates.FindTemplate("MapObject", "ElixirOfLife");
            this.DescriptionPerEncylopediaItem[(int)TutorialEncyclopediaId.PowersHeroismPotion] = AppData.Templates.FindTemplate("MapObject", "spellHeroismPotion");
            this.DescriptionPerEncylopediaItem[(int)TutorialEncyclopediaId.PowersResistancePotion] = AppData.Templates.FindTemplate("MapObject", "spellPotionResistance");
            this.DescriptionPerEncylopediaItem[(int)TutorialEncyclopediaId.PowersPotionOfLifeDeath] = AppData.Templates.FindTemplate("MapObject", "PotionLifeDeath");
            this.DescriptionPerEncylopediaItem[(int)TutorialEncyclopediaId.PowersStarReward] = AppData.Templates.FindTemplate("MapObject", "StarReward");
            this.DescriptionPerEncylopediaItem[(int)TutorialEncyclopediaId.PowersSpear] = AppData.Templates.FindTemplate("MapObject", "Spear");
            this.DescriptionPerEncylopediaItem[(int)TutorialEncyclopediaId.SpellsBlind] = AppData.Templates.FindTemplate("GameObject", "spellBlind");
            this.DescriptionPerEncylopediaItem[(int)TutorialEncyclopediaId.SpellsCharm] = AppData.Templates.FindTemplate("GameObject", "spellCharm");
            this.DescriptionPerEncylopediaItem[(int)TutorialEncyclopediaId.SpellsFireWall] = AppData.Templates.FindTemplate("GameObject", "spellFirewall");
            this.DescriptionPerEncylopediaItem[(int)TutorialEncyclopediaId.SpellsLightingBolt] = AppData.Templates.FindTemplate("GameObject", "spellLightingBolt");
            this.DescriptionPerEncylopediaItem[(int)TutorialEncyclopediaId.SpellsDetectTrap] = AppData.Templates.FindTemplate("GameObject", "spellDetectTraps");
            this.DescriptionPerEncylopediaItem[(int)TutorialEncyclopediaId.SpellsDisarmTrap] = AppData.Templates.FindTemplate("GameObject", "spellDisarmTrap");
            this.DescriptionPerEncylopediaItem[(int)TutorialEncyclopediaId.SpellsFortifyPosition] = AppData.Templates.FindTemplate("GameObject", "spellFortifyPosition");
            this.DescriptionPerEncylopediaItem[(int)TutorialEncyclopediaId.SpellsSecretSteel] = AppData.Templates.FindTemplate("GameObject", "spellSecretSteel");
            this.DescriptionPerEncylopediaItem[(int)TutorialEncyclopediaId.CharactersBarbarian] = AppData.Templates.FindTemplate("MapObject", "Barbarian");
            this.DescriptionPerEncylopediaItem[(int)TutorialEncyclopediaId.CharactersWizard] = AppData.Templates.FindTemplate("MapObject", "Wizard");
            this.DescriptionPerEncylopediaItem[(int)TutorialEncyclopediaId.CharactersDwarf] = AppData.Templates.FindTemplate("MapObject", "DwarfHero");
            this.DescriptionPerEncylopediaItem[(int)TutorialEncyclopediaId.CharactersGoblinElite] = AppData.Templates.FindTemplate("MapObject", "GoblinElite");
            this.DescriptionPerEncylopediaItem[(int)TutorialEncyclopediaId.CharactersOrcElite] = AppData.Templates.FindTemplate("MapObject", "OrcElite");
            this.DescriptionPerEncylopediaItem[(int)TutorialEncyclopediaId.CharactersAzkallorHimself] = AppData.Templates.FindTemplate("MapObject", "AzkallorHimself");
            this.DescriptionPerEncylopediaItem[(int)TutorialEncyclopediaId.CharactersGoblin] = AppData.Templates.FindTemplate("MapObject", "Goblin");
            this.DescriptionPerEncylopediaItem[(int)TutorialEncyclopediaId.CharactersLitch] = AppData.Templates.FindTemplate("MapObject", "Licha");
            this.DescriptionPerEncylopediaItem[(int)TutorialEncyclopediaId.CharactersMummy] = AppData.Templates.FindTemplate("MapObject", "Mummy");
            this.DescriptionPerEncylopediaItem[(int)TutorialEncyclopediaId.CharactersOrcWarlord] = AppData.Templates.FindTemplate("MapObject", "OrcWarlord");
            this.DescriptionPerEncylopediaItem[(int)TutorialEncyclopediaId.CharactersOrcMage] = AppData.Templates.FindTemplate("MapObject", "OrcMage");
            this.DescriptionPerEncylopediaItem[(int)TutorialEncyclopediaId.CharactersOrc] = AppData.Templates.FindTemplate("MapObject", "Orc");
            this.DescriptionPerEncylopediaItem[(int)TutorialEncyclopediaId.CharactersSkeleton] = AppData.Templates.FindTemplate("MapObject", "Skeleton");
            this.DescriptionPerEncylopediaItem[(int)TutorialEncyclopediaId.CharactersSkeletonKing] = AppData.Templates.FindTemplate("MapObject", "SkeletonBoss");
            this.DescriptionPerEncylopediaItem[(int)TutorialEncyclopediaId.CharactersWarlock] = AppData.Templates.FindTemplate("MapObject", "Warlock");
            this.DescriptionPerEncylopediaItem[(int)TutorialEncyclopediaId.CharactersZombie] = AppData.Templates.FindTemplate("MapObject", "Zombie");
            this.DescriptionPerEncylopediaItem[(int)TutorialEncyclopediaId.AdviceLeadership] = AppData.Templates.FindTemplate("Advice", "Leadership");
            this.DescriptionPerEncylopediaItem[(int)TutorialEncyclopediaId.AdviceControlHeroes] = AppData.Templates.FindTemplate("Advice", "ControlHeros");
            this.DescriptionPerEncylopediaItem[(int)TutorialEncyclopediaId.AdviceSkipTurn] = AppData.Templates.FindTemplate("Advice", "SkipTurn");
            this.DescriptionPerEncylopediaItem[(int)TutorialEncyclopediaId.AdviceStrategicMove] = AppData.Templates.FindTemplate("Advice", "Strategy");
            this.DescriptionPerEncylopediaItem[(int)TutorialEncyclopediaId.AdviceTime] = AppData.Templates.FindTemplate("Advice", "Time");

            // Walks the ids in ascending order and pops a grid from the end of the pool for each
            // described id, so the last pooled grid gets the lowest described id. Each grid's
            // first child must be the title TextBlock and its second the image Border. The Tag
            // holds the id for later lookups.
            for (int i = 0; i < this.DescriptionPerEncylopediaItem.Length; i++)
            {
                if (this.DescriptionPerEncylopediaItem[i] != null)
                {
                    Grid item = this.EncyclopediaAvailableGeneralItems[this.EncyclopediaAvailableGeneralItems.Count - 1];
                    this.EncyclopediaAvailableGeneralItems.RemoveAt(this.EncyclopediaAvailableGeneralItems.Count - 1);
                    item.Visibility = Visibility.Visible;
                    item.Tag = (TutorialEncyclopediaId)i;

                    TextBlock itemHeader = item.Children[0] as TextBlock;
                    Border itemImage = item.Children[1] as Border;
                    itemHeader.Text = this.DescriptionPerEncylopediaItem[i].GetValue("DisplayName");
                    PresentatorHelpers.LoadImage((ImageBrush)itemImage.Background, this.DescriptionPerEncylopediaItem[i].GetValue("Image"));
                    this.UsedEncyclopediaPanels.Add(item);
                }
            }

            // Press, move and release on the encyclopedia together implement drag scrolling and
            // tap selection.
            this.EncyclopediaGrid.MouseLeftButtonDown += new MouseButtonEventHandler(EncyclopediaGrid_MouseLeftButtonDown);
            this.EncyclopediaGrid.MouseLeftButtonUp += new MouseButtonEventHandler(EncyclopediaGrid_MouseLeftButtonUp);
            this.EncyclopediaGrid.MouseMove += new MouseEventHandler(EncyclopediaGrid_MouseMove);

            // The map's press and release pair lets the release handler tell a click from a drag.
            this.MapControl.LayoutRoot.MouseLeftButtonDown += new MouseButtonEventHandler(MapControl_MouseLeftButtonDown);
            this.MapControl.LayoutRoot.MouseLeftButtonUp += new MouseButtonEventHandler(LayoutRoot_MouseLeftButtonUp);

            this.DiceRollerBackdrop.MouseLeftButtonUp += new MouseButtonEventHandler(this.DiceRollerBackdrop_MouseLeftButtonUp);

            PresentatorFunctions.RegisterForMouseClick(this.CloseHowToPlayTextButton, new MouseButtonEventHandler(this.OnButtonClick));

            // Every belt child except the last gets press and release handlers. The release either
            // uses the belt power or forwards to OnButtonClick.
            for (int i = 0; i < this.BeltIconsPanel.Children.Count - 1; i++)
            {
                Border b = this.BeltIconsPanel.Children[i] as Border;
                b.MouseLeftButtonDown += new MouseButtonEventHandler(border_MouseLeftButtonDown);
                b.MouseLeftButtonUp += new MouseButtonEventHandler(border_MouseLeftButtonUp);
            }
            this.StandGroundButton.MouseLeftButtonDown += new MouseButtonEventHandler(border_MouseLeftButtonDown);
            this.StandGroundButton.MouseLeftButtonUp += new MouseButtonEventHandler(border_MouseLeftButtonUp);
            this.CharacterSheetButton.MouseLeftButtonDown += new MouseButtonEventHandler(border_MouseLeftButtonDown);
            this.CharacterSheetButton.MouseLeftButtonUp += new MouseButtonEventHandler(border_MouseLeftButtonUp);
            this.stoneHourglass.MouseLeftButtonUp += new MouseButtonEventHandler(OnButtonClick);
            this.CancelActionButton.MouseLeftButtonUp += new MouseButtonEventHandler(OnButtonClick);
            this.CancelTooltipButton.MouseLeftButtonUp += new MouseButtonEventHandler(OnButtonClick);
            this.OpenEncyclopediaIcon.MouseLeftButtonUp += new MouseButtonEventHandler(OnButtonClick);
            this.CloseEncyclopediaButton.MouseLeftButtonUp += new MouseButtonEventHandler(OnButtonClick);

            // Looks up SkillDescription0 through SkillDescription8 by name.
            for (int i = 0; i < this.SkillDescriptionText.Length; i++)
            {
                this.SkillDescriptionText[i] = (TextBlock)this.FindName("SkillDescription" + i);
            }

            this.SkullRollHighlight2.MouseLeftButtonUp += new MouseButtonEventHandler(this.SkullRollClosed_MouseLeftButtonUp);
            this.TravelVillageTextButton.MouseLeftButtonUp += new MouseButtonEventHandler(OnButtonClick);
            this.PlayAgainButton.MouseLeftButtonUp += new MouseButtonEventHandler(OnButtonClick);
            this.ReplayLevelButton.MouseLeftButtonUp += new MouseButtonEventHandler(OnButtonClick);
            this.QuitToMenuButton.MouseLeftButtonUp += new MouseButtonEventHandler(OnButtonClick);
            this.CloseTooltipText.MouseLeftButtonUp += new MouseButtonEventHandler(OnButtonClick);
            this.UseSpellTooltipText.MouseLeftButtonUp += new MouseButtonEventHandler(OnButtonClick);

            // The tooltip, its cancel button and the crystal ball scene start hidden. Reset then
            // clears the remaining per-game state, and the hardware layout scaling is applied
            // last.
            this.TooltipBackdrop.Visibility = Visibility.Collapsed;
            this.CancelTooltipButton.Visibility = Visibility.Collapsed;
            this.CrystalBallScene.Visibility = Visibility.Collapsed;

            this.Reset();
            this.LoadSettings(AppData.SettingsId);
        }

        /// <summary>
        /// Fixes the encyclopedia canvas heights to the main page's restricted height. It then has
        /// the application compute sizes and positions for every encyclopedia panel, and the
        /// ActualHeight values this produces feed the stacking and the MaxScrollHeight sums.
        /// </summary>
        public void OnFinishedLoading()
        {
            this.StackedEncylcopediaCanvas.RestrictedHeight = this.StackedEncylcopediaCanvas.Height = this.StackedEncylcopediaCanvas.ActualHeight = App.Singleton.MainPage.RestrictedHeight;

            for (int c = 0; c < this.UsedEncyclopediaPanels.Count; c++)
            {
                Application.Current.CalculateAllSizes(this.UsedEncyclopediaPanels[c]);
                Application.Current.CalculatePosition(this.UsedEncyclopediaPanels[c], (FrameworkElement)this.UsedEncyclopediaPanels[c].Parent);
            }
        }

        /// <summary>
        /// Clamps the scroll to at most 30 and at least -(MaxScrollHeight - 0.8 * Screen.height).
        /// With MaxScrollHeight 1000 and a 600 pixel screen, the range is -520 to 30. The lower
        /// clamp runs second, so it wins when the content is shorter than 80 percent of the screen:
        /// with MaxScrollHeight 300, the value becomes 180.
        /// </summary>
        public void CapEncyclopediaScrollHeight()
        {
            if (this.EncyclopediaScrollValue > 30)
            {
                this.EncyclopediaScrollValue = 30;
            }
            float height = UnityEngine.Screen.height * 0.8f;
            if (this.EncyclopediaScrollValue < -(this.MaxScrollHeight - height))
            {
                this.EncyclopediaScrollValue = -(this.MaxScrollHeight - height);
            }
        }

        /// <summary>
        /// Scrolls only while the button is held and the pointer has moved more than 1 unit from
        /// LastScrollValueHeight. Smaller moves leave LastScrollValueHeight alone, so they add up.
        /// Pressed at Y 100, a move to 100.5 does nothing, while a move to 101.5 scrolls by 1.5 and
        /// rebases to 101.5.
        /// </summary>
        private void EncyclopediaGrid_MouseMove(object sender, MouseEventArgs e)
        {
            if (this.IsEncylcopediaButtonDown)
            {
                if (Math.Abs(e.Y - this.LastScrollValueHeight) > 1)
                {
                    this.IsEncyclopediaScrolling = true;
                    // Once a drag has scrolled, the release that ends it will not select an entry.
                    this.HasScrolledSinceButtonWentDown = true;
                }
                else
                {
                    this.IsEncyclopediaScrolling = false;
                }
            }
            else
            {
                this.IsEncyclopediaScrolling = false;
            }

            if (this.IsEncyclopediaScrolling)
            {
                this.EncyclopediaScrollValue += e.Y - this.LastScrollValueHeight;
                this.LastScrollValueHeight = e.Y;
                this.CapEncyclopediaScrollHeight();
            }
        }

        /// <summary>
        /// Opens the entry with the given id by faking a release at that panel's screen position,
        /// then scrolls to the end of the list. The fake click selects only when
        /// HasScrolledSinceButtonWentDown is false and the panel is not culled, because the release
        /// handler checks both.
        /// </summary>
        public void TrickSelectedExpandedItem(TutorialEncyclopediaId id)
        {
            for (int i = 0; i < this.StackedEncylcopediaCanvas.Children.Count; i++)
            {
                TutorialEncyclopediaId itemId = (TutorialEncyclopediaId)((FrameworkElement)this.StackedEncylcopediaCanvas.Children[i]).Tag;

                if (itemId == id)
                {
                    MouseButtonEventArgs args = new MouseButtonEventArgs();
                    args.X = this.StackedEncylcopediaCanvas.Children[i].ScreenCoordinates.X;
                    args.Y = this.StackedEncylcopediaCanvas.Children[i].ScreenCoordinates.Y;
                    this.EncyclopediaGrid_MouseLeftButtonUp(null, args);
                    // float.MinValue is clamped to the lower bound, the furthest the list can
                    // scroll.
                    this.EncyclopediaScrollValue = float.MinValue;
                    this.CapEncyclopediaScrollHeight();
                }
            }
        }

        /// <summary>
        /// Handles a tap on the encyclopedia. A tap on an expanded info panel collapses it back
        /// into its list entry. A tap on a list entry marks it read, collapses any other expanded
        /// panel, and replaces the tapped entry with the character or general info panel filled
        /// from its description. Afterwards MaxScrollHeight is recomputed and the scroll is clamped
        /// again.
        /// </summary>
        private void EncyclopediaGrid_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            this.IsEncyclopediaScrolling = false;
            this.LastScrollValueHeight = e.Y;
            this.IsEncylcopediaButtonDown = false;
            // A release that ends a drag only clears the drag flag.
            if (this.HasScrolledSinceButtonWentDown)
            {
                this.HasScrolledSinceButtonWentDown = false;
                return;
            }

            float x = e.X;
            float y = e.Y;

            if (!this.IsEncyclopediaScrolling)
            {
                for (int i = 0; i < this.StackedEncylcopediaCanvas.Children.Count; i++)
                {
                    // Culled panels are off screen and are skipped in the hit test. The first
                    // panel whose screen rectangle contains the point wins, and the loop stops
                    // after handling it.
                    if (this.StackedEncylcopediaCanvas.Children[i].Culled)
                    {
                        continue;
                    }
                    if (x >= this.StackedEncylcopediaCanvas.Children[i].ScreenCoordinates.X &&
                        y >= this.StackedEncylcopediaCanvas.Children[i].ScreenCoordinates.Y &&
                        x <= this.StackedEncylcopediaCanvas.Children[i].ScreenCoordinates.X + this.StackedEncylcopediaCanvas.Children[i].ScreenCoordinates.Width &&
                        y <= this.StackedEncylcopediaCanvas.Children[i].ScreenCoordinates.Y + this.StackedEncylcopediaCanvas.Children[i].ScreenCoordinates.Height)
                    {
                        this.SelectedExpanedItem = (TutorialEncyclopediaId)((FrameworkElement)this.StackedEncylcopediaCanvas.Children[i]).Tag;

                        // Tapping an expanded panel removes it and puts the list entry with the
                        // same Tag back at the same index, with its plain title in white. Nothing
                        // stays selected afterwards.
                        if (this.StackedEncylcopediaCanvas.Children[i] == this.StackedEncyCharacterInfo ||
                            this.StackedEncylcopediaCanvas.Children[i] == this.StackedEncyGeneralInfo)
                        {
                            this.StackedEncylcopediaCanvas.Children.RemoveAt(i);

                            //Find the item and place it back on the index.
                            for (int j = 0; j < this.UsedEncyclopediaPanels.Count; j++)
                            {
                                if (this.SelectedExpanedItem == (TutorialEncyclopediaId)this.UsedEncyclopediaPanels[j].Tag)
                                {
                                    TextBlock itemHeader = ((Grid)this.UsedEncyclopediaPanels[j]).Children[0] as TextBlock;
                                    itemHeader.Text = this.DescriptionPerEncylopediaItem[(int)this.SelectedExpanedItem].GetValue("DisplayName");
                                    itemHeader.Foreground = new SolidColorBrush(Color.FromArgb(255, 255, 255, 255));
                                    this.SelectedExpanedItem = TutorialEncyclopediaId.None;
                                    this.StackedEncylcopediaCanvas.Children.Insert(i, this.UsedEncyclopediaPanels[j]);
                                    break;
                                }
                            }
                        }
                        else
                        {
                            // Reading an entry records it in the checkpoint, so the list no longer
                            // marks it NEW.
                            if (!AppData.Checkpoint.EncyclopediaRead.Contains(this.SelectedExpanedItem))
                            {
                                AppData.Checkpoint.EncyclopediaRead.Add(this.SelectedExpanedItem);
                            }
                            //Find the item and close it.
                            for (int j = 0; j < this.StackedEncylcopediaCanvas.Children.Count; j++)
                            {
                                if (this.StackedEncylcopediaCanvas.Children[j] == this.StackedEncyCharacterInfo ||
                                this.StackedEncylcopediaCanvas.Children[j] == this.StackedEncyGeneralInfo)
                                {
                                    UIElement backItem = this.StackedEncylcopediaCanvas.Children[j];
                                    this.StackedEncylcopediaCanvas.Children.RemoveAt(j);
                                    for (int k = 0; k < this.UsedEncyclopediaPanels.Count; k++)
                                    {
                                        if ((TutorialEncyclopediaId)((FrameworkElement)backItem).Tag == (TutorialEncyclopediaId)this.UsedEncyclopediaPanels[k].Tag)
                                        {
                                            TextBlock itemHeader = ((Grid)this.UsedEncyclopediaPanels[k]).Children[0] as TextBlock;
                                            itemHeader.Text = this.DescriptionPerEncylopediaItem[(int)(TutorialEncyclopediaId)((FrameworkElement)backItem).Tag].GetValue("DisplayName");
                                            itemHeader.Foreground = new SolidColorBrush(Color.FromArgb(255, 255, 255, 255));
                                            this.StackedEncylcopediaCanvas.Children.Insert(j, this.UsedEncyclopediaPanels[k]);
                                            break;
                                        }
                                    }
                                }
                            }

                            // The tapped entry is taken out and an info panel is inserted in its
                            // place. The entry itself stays in UsedEncyclopediaPanels for the
                            // later collapse.
                            UIElement itemClicked = this.StackedEncylcopediaCanvas.Children[i];
                            this.StackedEncylcopediaCanvas.Children.RemoveAt(i);

                            XmlData descriptionData = this.DescriptionPerEncylopediaItem[(int)this.SelectedExpanedItem];
                            // Ids above 1 and below 19 use the character panel with stats. Ids
                            // above 22 and below 51 use the general panel, which has only a title,
                            // image and description.
                            if ((int)this.SelectedExpanedItem > 1 && (int)this.SelectedExpanedItem < 19)
                            {
                                this.StackedEncylcopediaCanvas.Children.Insert(i, this.StackedEncyCharacterInfo);
                                this.StackedEncyCharacterInfo.Tag = this.SelectedExpanedItem;

                                // The code relies on this child layout: child 0 is a header grid
                                // of title and image, child 1 is the stats canvas, and child 2 is
                                // the description.
                                Grid itemHeader = (Grid)this.StackedEncyCharacterInfo.Children[0];
                                TextBlock itemHeaderText = (TextBlock)itemHeader.Children[0];
                                Border itemHeaderImage = (Border)itemHeader.Children[1];

                                Canvas itemStatsPanel = (Canvas)this.StackedEncyCharacterInfo.Children[1];
                                TextBlock itemDescriptionText = (TextBlock)this.StackedEncyCharacterInfo.Children[2];

                                itemHeaderText.Text = descriptionData.GetValue("DisplayName");
                                PresentatorHelpers.LoadImage((ImageBrush)itemHeaderImage.Background, descriptionData.GetValue("Image"));
                                itemDescriptionText.Text = descriptionData.GetValue("Description");
                                // DamageType is parsed case-insensitively from the description.
                                // This parse and the integer parses below throw if a value is
                                // missing or malformed.
                                DamageType damageType = (DamageType)Enum.Parse(typeof(DamageType), descriptionData.GetValue("DamageType"), true);

                                // The seven stats are parsed as integers and written to stats
                                // canvas children 7 to 13, in this order: attack with damage type,
                                // attack power word, mind word, defense, defense power word,
                                // movement and life.
                                int attack = int.Parse(descriptionData.GetValue("Attack"));
                                int defense = int.Parse(descriptionData.GetValue("Defense"));
                                int life = int.Parse(descriptionData.GetValue("Life"));
                                int movement = int.Parse(descriptionData.GetValue("Movement"));
                                int mind = int.Parse(descriptionData.GetValue("Mind"));
                                int attackPower = int.Parse(descriptionData.GetValue("AttackPower"));
                                int defensePower = int.Parse(descriptionData.GetValue("DefensePower"));

                                ((TextBlock)itemStatsPanel.Children[7]).Text = attack.ToString() + " (" + damageType.ToString() + ")";

                                // Lower attack power reads as more frequent: 0 gives Always, 1
                                // Often, 2 Sometimes, 3 Rarely, and 4 or more Never. A negative
                                // value leaves the previous text.
                                if (attackPower >= 4)
                                {
                                    ((TextBlock)itemStatsPanel.Children[8]).Text = "Never";
                                }
                                else if (attackPower >= 3)
                                {
                                    ((TextBlock)itemStatsPanel.Children[8]).Text = "Rarely";
                                }
                                else if (attackPower >= 2)
                                {
                                    ((TextBlock)itemStatsPanel.Children[8]).Text = "Sometimes";
                                }
                                else if (attackPower >= 1)
                                {
                                    ((TextBlock)itemStatsPanel.Children[8]).Text = "Often";
                                }
                                else if (attackPower >= 0)
                                {
                                    ((TextBlock)itemStatsPanel.Children[8]).Text = "Always";
                                }

                                // Mind maps upward: 8 and over gives Always, 6 to 7 Often, 3 to 5
                                // Sometimes, 1 to 2 Rarely, and 0 Never. A negative value leaves
                                // the previous text.
                                if (mind >= 8)
                                {
                                    ((TextBlock)itemStatsPanel.Children[9]).Text = "Always";
                                }
                                else if (mind >= 6)
                                {
                                    ((TextBlock)itemStatsPanel.Children[9]).Text = "Often";
                                }
                                else if (mind >= 3)
                                {
                                    ((TextBlock)itemStatsPanel.Children[9]).Text = "Sometimes";
                                }
                                else if (mind >= 1)
                                {
                                    ((TextBlock)itemStatsPanel.Children[9]).Text = "Rarely";
                                }
                                else if (mind == 0)
                                {
                                    ((TextBlock)itemStatsPanel.Children[9]).Text = "Never";
                                }

                                ((TextBlock)itemStatsPanel.Children[10]).Text = defense.ToString();

                                // A defense of 0 reads Never whatever the defense power. Otherwise
                                // a defense power of 4 or more reads Always, stepping down to
                                // Never at 0. A negative power leaves the previous text.
                                if (defense == 0)
                                {
                                    ((TextBlock)itemStatsPanel.Children[11]).Text = "Never";
                                }
                                else if (defensePower >= 4)
                                {
                                    ((TextBlock)itemStatsPanel.Children[11]).Text = "Always";
                                }
                                else if (defensePower >= 3)
                                {
                                    ((TextBlock)itemStatsPanel.Children[11]).Text = "Often";
                                }
                                else if (defensePower >= 2)
                                {
                                    ((TextBlock)itemStatsPanel.Children[11]).Text = "Sometimes";
                                }
                                else if (defensePower >= 1)
                                {
                                    ((TextBlock)itemStatsPanel.Children[11]).Text = "Rarely";
                                }
                                else if (defensePower >= 0)
                                {
                                    ((TextBlock)itemStatsPanel.Children[11]).Text = "Never";
                                }

                                ((TextBlock)itemStatsPanel.Children[12]).Text = movement.ToString() + " squares";
                                ((TextBlock)itemStatsPanel.Children[13]).Text = life.ToString() + " points";

                                // Layout is recomputed right away so that ActualHeight is current
                                // for the height sum below.
                                Application.Current.CalculateAllSizes(this.StackedEncyCharacterInfo);
                                Application.Current.CalculatePosition(this.StackedEncyCharacterInfo, (FrameworkElement)this.StackedEncyCharacterInfo.Parent);
                                this.MaxScrollHeight += this.StackedEncyCharacterInfo.ActualHeight + 10;
                            }
                            else if ((int)this.SelectedExpanedItem > 22 && (int)this.SelectedExpanedItem < 51)
                            {
                                this.StackedEncylcopediaCanvas.Children.Insert(i, this.StackedEncyGeneralInfo);
                                this.StackedEncyGeneralInfo.Tag = this.SelectedExpanedItem;

                                Grid itemHeader = (Grid)this.StackedEncyGeneralInfo.Children[0];
                                TextBlock itemDescriptionText = (TextBlock)this.StackedEncyGeneralInfo.Children[1];
                                TextBlock itemHeaderText = (TextBlock)itemHeader.Children[0];
                                Border itemHeaderImage = (Border)itemHeader.Children[1];
                                itemHeaderText.Text = descriptionData.GetValue("DisplayName");
                                PresentatorHelpers.LoadImage((ImageBrush)itemHeaderImage.Background, descriptionData.GetValue("Image"));
                                itemDescriptionText.Text = descriptionData.GetValue("Description");
                                Application.Current.CalculateAllSizes(this.StackedEncyGeneralInfo);
                                Application.Current.CalculatePosition(this.StackedEncyGeneralInfo, (FrameworkElement)this.StackedEncyGeneralInfo.Parent);
                            }
                        }

                        // Sums the visible panels with a 10 unit gap: heights 50, 50 and 200 give
                        // 10 + 60 + 60 + 210 = 340.
                        this.MaxScrollHeight = 10;
                        for (int j = 0; j < this.StackedEncylcopediaCanvas.Children.Count; j++)
                        {
                            if (this.StackedEncylcopediaCanvas.Children[j].Visibility == Visibility.Collapsed)
                            {
                                continue;
                            }
                            this.MaxScrollHeight += ((FrameworkElement)this.StackedEncylcopediaCanvas.Children[j]).ActualHeight + 10;
                        }
                        this.CapEncyclopediaScrollHeight();
                        break;
                    }
                }
            }

            this.IsEncyclopediaScrolling = false;
            this.LastScrollValueHeight = e.Y;
            this.IsEncylcopediaButtonDown = false;
        }

        /// <summary>
        /// Starts a possible drag by clearing the scrolled flag and anchoring the drag at the press
        /// Y.
        /// </summary>
        private void EncyclopediaGrid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.HasScrolledSinceButtonWentDown = false;
            this.IsEncylcopediaButtonDown = true;
            this.LastScrollValueHeight = e.Y;
        }

        /// <summary>
        /// Rescales interface elements for the given hardware setting. Only IPhone changes
        /// anything, multiplying sizes, margins, fonts and offsets by
        /// AppConstants.InterfaceScaleFactor. Each call multiplies again, so it has to run once per
        /// control; the constructor calls it after Reset.
        /// </summary>
        public void LoadSettings(HardwareSettings settings)
        {
            switch (settings)
            {
                case HardwareSettings.IPhone:
                    {
                        float factor = AppConstants.InterfaceScaleFactor;

                        this.GameHourglassTimeText.FontSize *= factor;
                        this.GameHourglassTimeText.Margin *= factor;
                        this.gameGoldText.FontSize *= factor;
                        this.gameGoldText.Margin *= factor;
                        this.ArrowHelper.Width *= factor;
                        this.ArrowHelper.Height *= factor;
                        this.NewEntryEncyText.FontSize *= factor;

                        this.CancelActionButton.Width *= factor;
                        this.CancelActionButton.Height *= factor;
                        this.CancelActionButton.Margin *= factor;

                        // Scales every list entry panel. The two info panels are scaled separately
                        // below.
                        for (int c = 0; c < this.UsedEncyclopediaPanels.Count; c++)
                        {
                            Grid containerGrid = ((Grid)this.UsedEncyclopediaPanels[c]);
                            containerGrid.Height *= factor;

                            TextBlock itemHeader = containerGrid.Children[0] as TextBlock;
                            itemHeader.FontSize *= factor;

                            Border itemImage = containerGrid.Children[1] as Border;
                            itemImage.Width *= factor;
                            itemImage.Height *= factor;
                        }

                        this.EncyGeneralItem1_Copy1.Height *= factor;
                        this.EncyGeneralItem1_Copy.Height *= factor;

                        ((TextBlock)this.StackedEncyGeneralInfo.Children[1]).FontSize *= factor;
                        ((TextBlock)((Grid)this.StackedEncyGeneralInfo.Children[0]).Children[0]).FontSize *= factor;

                        ((TextBlock)this.StackedEncyCharacterInfo.Children[2]).Margin *= factor;
                        ((TextBlock)this.StackedEncyCharacterInfo.Children[2]).FontSize *= factor;
                        ((TextBlock)((Grid)this.StackedEncyCharacterInfo.Children[0]).Children[0]).FontSize *= factor;

                        Border itemHeaderImage = (Border)((Grid)this.StackedEncyCharacterInfo.Children[0]).Children[1];
                        itemHeaderImage.Width *= factor;
                        itemHeaderImage.Height *= factor;

                        Border itemHeaderImage2 = (Border)((Grid)this.StackedEncyGeneralInfo.Children[0]).Children[1];
                        itemHeaderImage2.Width *= factor;
                        itemHeaderImage2.Height *= factor;

                        Canvas itemStatsPanel = (Canvas)this.StackedEncyCharacterInfo.Children[1];
                        itemStatsPanel.Margin *= factor;
                        itemStatsPanel.Height *= factor;
                        for (int c = 0; c < itemStatsPanel.Children.Count; c++)
                        {
                            ((TextBlock)itemStatsPanel.Children[c]).FontSize *= factor;
                            ((TextBlock)itemStatsPanel.Children[c]).Left *= factor;
                            ((TextBlock)itemStatsPanel.Children[c]).Top *= factor;
                        }
                        
                        this.OpenEncyclopediaIcon.Width *= factor;
                        this.OpenEncyclopediaIcon.Height *= factor;
                        // The encyclopedia icon and its NEW text shift right by 10, and their top
                        // margin gains 30 before it is scaled.
                        this.OpenEncyclopediaIcon.Margin = new Thickness(this.OpenEncyclopediaIcon.Margin.Left + 10, (this.OpenEncyclopediaIcon.Margin.Top + 30) * AppConstants.InterfaceScaleFactor,
                            this.OpenEncyclopediaIcon.Margin.Right, this.OpenEncyclopediaIcon.Margin.Bottom);

                        this.NewEntryEncyText.Margin = new Thickness(this.NewEntryEncyText.Margin.Left + 10, (this.NewEntryEncyText.Margin.Top + 30) 
                            * AppConstants.InterfaceScaleFactor, this.NewEntryEncyText.Margin.Right, this.NewEntryEncyText.Margin.Bottom);

                        // Records how far scaling moves the first star grid, then shifts grid 1 by
                        // twice that distance and grids 2 and 3 by once. With factor 0.5 and a
                        // left of 100, scaling gives 50, the offset is 50 and the new left is 150;
                        // a second grid at 200 becomes 250. All three margins are multiplied by
                        // the factor again further down, turning these into 75 and 125.
                        float stars1Xoffset = this.StarRewardGrid1.Margin.Left;
                        float stars1Yoffset = this.StarRewardGrid1.Margin.Top;
                        this.StarRewardGrid1.Margin *= AppConstants.InterfaceScaleFactor;
                        stars1Xoffset -= this.StarRewardGrid1.Margin.Left;
                        stars1Yoffset -= this.StarRewardGrid1.Margin.Top;
                        this.StarRewardGrid1.Margin = new Thickness(this.StarRewardGrid1.Margin.Left + stars1Xoffset*2, 
                            this.StarRewardGrid1.Margin.Top + stars1Yoffset*2, 0, 0);
                        this.StarRewardGrid2.Margin = new Thickness(this.StarRewardGrid2.Margin.Left + stars1Xoffset,
                            this.StarRewardGrid2.Margin.Top + stars1Yoffset, 0, 0);
                        this.StarRewardGrid3.Margin = new Thickness(this.StarRewardGrid3.Margin.Left + stars1Xoffset,
                            this.StarRewardGrid3.Margin.Top + stars1Yoffset, 0, 0);

                        this.mainMenuInterfaceBigBar.Width *= factor;
                        this.mainMenuInterfaceBigBar.Height *= factor;
                        this.mainMenuInterfaceBigBar_Copy.Width *= factor;
                        this.mainMenuInterfaceBigBar_Copy.Height *= factor;
                        this.mainMenuInterfaceSkeleton.Width *= factor;
                        this.mainMenuInterfaceSkeleton.Height *= factor;

                        this.stoneHourglass.Margin *= factor;
                        this.stoneHourglass.Width *= factor;
                        this.stoneHourglass.Height *= factor;
                        this.stoneHourglassBG.Width *= factor;
                        this.stoneHourglassBG.Height *= factor;
                        this.stoneHourglassTablet.Margin *= factor;
                        this.stoneHourglassTablet.Width *= factor;
                        this.stoneHourglassTablet.Height *= factor;

                        this.AzkalorSpeechText.FontSize *= factor;
                        this.AzkalorSpeechTextSummon.FontSize *= factor;
                        this.SkullRollNumber.FontSize *= factor;

                        this.AzkalorSpeechBorder.Margin *= factor;
                        this.AzkalorSpeechBorderSummon.Margin *= factor;
                        this.AzkallorPortait.Margin *= factor;
                        this.AzkallorPortait.Width *= factor;
                        this.AzkallorPortait.Height *= factor;
                        this.EnemyTurnBorder.Margin *= factor;
                        this.EnemyTurnBorder.Width *= factor;
                        this.EnemyTurnBorder.Height *= factor;

                        this.BeltIconsPanel.Margin *= factor;

                        // Covers the same belt range as the handlers, every child except the last.
                        // Each belt slot is an outer border holding an icon border, which holds
                        // the stack count text.
                        for (int c = 0; c < this.BeltIconsPanel.Children.Count - 1; c++)
                        {
                            Border b = this.BeltIconsPanel.Children[c] as Border;
                            Border icon = b.Child as Border;
                            TextBlock stack = icon.Child as TextBlock;
                            b.Margin *= factor;
                            icon.Margin *= factor;
                            stack.Scale *= factor;
                            b.Width *= factor;
                            b.Height *= factor;
                            icon.Height *= factor;
                            icon.Width *= factor;
                            stack.FontSize *= factor;
                        }

                        this.InventoryIcon45.Margin *= factor;

                        this.StarRewardGrid1.Width *= factor;
                        this.StarRewardGrid1.Height *= factor;

                        this.StarRewardGrid2.Width *= factor;
                        this.StarRewardGrid2.Height *= factor;

                        this.StarRewardGrid3.Width *= factor;
                        this.StarRewardGrid3.Height *= factor;

                        this.StarRewardGrid1.Margin *= factor;
                        this.StarRewardGrid2.Margin *= factor;
                        this.StarRewardGrid3.Margin *= factor;

                        this.TotalHighscoreTextHeader.Margin *= factor;
                        this.TotalhighscoreText.Margin *= factor;
                        this.ScoreTextHeader.Margin *= factor;
                        this.HighscoreText.Margin *= factor;

                        this.TotalHighscoreTextHeader.FontSize *= factor;
                        this.TotalhighscoreText.FontSize *= factor;
                        this.ScoreTextHeader.FontSize *= factor;
                        this.HighscoreText.FontSize *= factor;

                        this.StandGroundButton.Margin *= factor;
                        this.StandGroundButton.Width *= factor;
                        this.StandGroundButton.Height *= factor;

                        this.TooltipBackdrop.Width *= factor;

                        ((Image)this.TooltipBackdrop.Children[0]).Margin *= factor;

                        Grid tooltipContent = (Grid)this.TooltipBackdrop.Children[1];
                        StackPanel tooltipText = (StackPanel)tooltipContent.Children[0];
                        tooltipText.Margin *= factor;

                        // Only TextBlock children of the tooltip text panel are scaled; other
                        // children are skipped.
                        for (int c = 0; c < tooltipText.Children.Count; c++)
                        {
                            TextBlock tb = tooltipText.Children[c] as TextBlock;
                            if (tb == null)
                            {
                                continue;
                            }
                            tb.FontSize *= factor;
                            tb.Margin *= factor;
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Belt and bottom bar releases are ignored while the tooltip is showing. The two bar
        /// buttons go to OnButtonClick. A belt slot uses every item of the turn's hero that sits in
        /// the belt at that slot's index, which requires HeroTurnRef to be set.
        /// </summary>
        private void border_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (this.TooltipBackdrop.Visibility != Visibility.Collapsed)
            {
                return;
            }

            MapObject hero = AppData.Session.HeroTurnRef;
            if (sender == this.StandGroundButton || sender == this.CharacterSheetButton)
            {
                this.OnButtonClick(sender, e);
            }
            else
            {
                for (int i = 0; i < this.BeltIconsPanel.Children.Count - 1; i++)
                {
                    if (sender == this.BeltIconsPanel.Children[i])
                    {
                        for (int j = 0; j < hero.Items.Count; j++)
                        {
                            if (hero.Items[j].Slot == EquipedSlot.Belt && hero.Items[j].Index == i)
                            {
                                this.UsePowerFromElement(hero.Items[j], this.BeltIconsPanel.Children[i]);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Records what was pressed, for the tooltip: a bar button with no item, or a belt slot
        /// with the hero's belt item of the same index. It also restarts the tooltip delay.
        /// </summary>
        private void border_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            MapObject hero = AppData.Session.HeroTurnRef;
            if (sender == this.StandGroundButton || sender == this.CharacterSheetButton)
            {
                this.SelectedTooltipItem = null;
                this.SelectedTooltipElement = sender as UIElement;
                this.TooltipDelayShowCounter = 0;
            }
            else
            {
                for (int i = 0; i < this.BeltIconsPanel.Children.Count - 1; i++)
                {
                    if (sender == this.BeltIconsPanel.Children[i])
                    {
                        for (int j = 0; j < hero.Items.Count; j++)
                        {
                            if (hero.Items[j].Slot == EquipedSlot.Belt && hero.Items[j].Index == i)
                            {
                                this.SelectedTooltipItem = hero.Items[j];
                                this.SelectedTooltipElement = this.BeltIconsPanel.Children[i];
                                this.TooltipDelayShowCounter = 0;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Clicking the closed skull rolls it through AppFunctionsManager in single player only.
        /// </summary>
        private void SkullRollClosed_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (AppData.Session.IsMultiplayer)
            {
            }
            else
            {
                AppFunctionsManager.RollSkull();
            }
        }

        /// <summary>
        /// Handles a map click, and the order of checks matters. A release that ends a drag only
        /// clears the drag flag, and a visible pause grid blocks the click. Then dialogue advances,
        /// or, in single player with no active hero, the click picks a hero on the tile. Otherwise,
        /// in the Main game state, the click either adds a spell target or performs the hero's
        /// action on the tile.
        /// </summary>
        private void LayoutRoot_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            //Mouse left button clicked
            this.MapControl.IsLeftButtonDown = false;

            if (this.MapControl.HasMouseMovedWhileLeftButtonDown)
            {
                this.MapControl.HasMouseMovedWhileLeftButtonDown = false;
                return;
            }

            this.MapControl.HasMouseMovedWhileLeftButtonDown = false;

            if (App.Singleton.MainPage.pauseGrid.Visibility == Visibility.Visible)
            {
                return;
            }

            MapObject hero = AppData.Session.HeroTurnRef;
            if (AppData.Session.State == InGameStateId.Dialogue)
            {
                AppFunctionsManager.ContinueDialogue();
            }
            else if (AppData.Session.HeroTurnRef == null && !AppData.Session.IsMultiplayer)
            {
                // Tiles are looked up in the first hero's map area. The first hero found on the
                // clicked cell becomes both the turn hero and the active map object.
                List<MapObject> elements = AppSupportFunctions.TilesAt(this.MapControl.MouseGridPosition, AppData.Session.HeroRefs[0].MapAreaRef);
                for (int i = 0; elements != null && i < elements.Count; i++)
                {
                    if (elements[i].CharacterType == CharacterTypeId.Hero)
                    {
                        AppData.Session.HeroTurnRef = elements[i];
                        AppData.Session.Data.ActiveMapObject = elements[i];
                        break;
                    }
                }
            }
            else
            {
                if (AppData.State == AppState.Game && AppData.Session.State == InGameStateId.Main)
                {
                    if (this.IsSelectingSpellTarget)
                    {
                        SpecialPowerComponent pc = this.SpellLookingForTarget.Object.GetComponent<SpecialPowerComponent>();
                        GridCell grid = this.MapControl.MouseGridPosition;
                        if (pc.Cast == SpellCastMethod.AcquireTarget)
                        {
                            SpecialPowerComponent targetPC = this.SpellLookingForTarget.Object.GetComponent<SpecialPowerComponent>();
                            MapObject target;
                            // The target must match the power's alignment and target kinds. An
                            // invalid tile only makes the hero speak.
                            if (AppSupportFunctions.GetValidTargetFromTile(hero, grid, hero.MapAreaRef, targetPC.Alignment, targetPC.Targets, out target))
                            {
                                AppAudio.PlaySfx(SoundId.InterfaceClick);
                                if (this.TargetGroupSelections.Contains(grid))
                                {
                                    ScriptComponent.CharacterTalk(hero, "This target has already been selected.");
                                }
                                else
                                {
                                    this.TargetGroupSelections.Add(this.MapControl.MouseGridPosition);

                                    // The spell fires once enough distinct cells are collected.
                                    // With MaxTargets 2, the first valid cell answers Target
                                    // Acquired and the second casts with both cells; targeting
                                    // mode then ends and the cancel button hides.
                                    if (this.TargetGroupSelections.Count >= pc.MaxTargets)
                                    {
                                        AppFunctionsManager.CastSpell(hero, pc, this.SpellLookingForTarget, this.TargetGroupSelections.ToArray());
                                        this.IsSelectingSpellTarget = false;
                                        this.SpellLookingForTarget = null;
                                        this.CancelActionButton.Visibility = Visibility.Collapsed;
                                    }
                                    else
                                    {
                                        ScriptComponent.CharacterTalk(hero, "Target Acquired.");
                                    }
                                }
                            }
                            else
                            {
                                ScriptComponent.CharacterTalk(hero, "This target is not valid!");
                            }
                        }
                    }
                    else
                    {
                        if (AppData.Session.IsMultiplayer)
                        {
                            AppFunctionsManager.PerformActionOnTile(hero, this.MapControl.MouseGridPosition);
                        }
                        else
                        {
                            AppFunctionsManager.PerformActionOnTile(hero, this.MapControl.MouseGridPosition);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Uses a belt item for the turn's hero in the Main state. With no actions left, the hero
        /// says one of three lines picked by Random.Next(0, 3); with no charges left, it says so.
        /// Otherwise an AcquireTarget power enters targeting mode and an OnSelf power casts at
        /// once, provided AppSupportFunctions.IsAbleToCastSpells allows it. Outside the Main state
        /// a floating text appears at the hero.
        /// </summary>
        private void UsePowerFromElement(ItemHolder itemHolder, UIElement iconClicked)
        {
            MapObject hero = AppData.Session.HeroTurnRef;
            ItemComponent ic = itemHolder.Object.GetComponent<ItemComponent>();
            SpecialPowerComponent spc = itemHolder.Object.GetComponent<SpecialPowerComponent>();
            if (AppData.Session.State == InGameStateId.Main && hero != null)
            {
                AppAudio.PlaySfx(SoundId.InterfaceClickNormal);
                if (hero.ActionsRemaining <= 0)
                {
                    int talk = AppHelpers.Random.Next(0, 3);
                    if (talk == 0)
                    {
                        ScriptComponent.CharacterTalk(hero, "I am done for this turn!");
                    }
                    else if (talk == 1)
                    {
                        ScriptComponent.CharacterTalk(hero, "I can do only 1 action per turn!");
                    }
                    else if (talk == 2)
                    {
                        ScriptComponent.CharacterTalk(hero, "I used my action for this turn!");
                    }
                    return;
                }
                if (spc.Charges <= 0)
                {
                    ScriptComponent.CharacterTalk(hero, "I already used this power once!");
                }
                else if (spc != null && AppSupportFunctions.IsAbleToCastSpells(hero) && hero.ActionsRemaining > 0)
                {
                    if (spc.Cast == SpellCastMethod.AcquireTarget)
                    {
                        this.IsSelectingSpellTarget = true;
                        this.SpellLookingForTarget = itemHolder;
                        this.TargetGroupSelections.Clear();
                        this.CancelActionButton.Visibility = Visibility.Visible;
                        // Places the cancel button at the clicked icon's left margin minus 13
                        // scaled units, with a bottom margin of -20 scaled units.
                        this.CancelActionButton.Margin = new Thickness(((Border)iconClicked).Margin.Left - 13 * AppConstants.InterfaceScaleFactor, 0, 0, (-20) * AppConstants.InterfaceScaleFactor);
                        ScriptComponent.CharacterTalk(hero, "Select a target!");
                    }
                    else if (spc.Cast == SpellCastMethod.OnSelf)
                    {
                        AppFunctionsManager.CastSpell(hero, spc, itemHolder);
                    }
                }

                // Any use attempt that got past the action check hides the tooltip.
                this.TooltipBackdrop.Visibility = Visibility.Collapsed;
            }
            else
            {
                this.MapControl.PlayNewTextEffect("Not right now!", hero.Position);
            }
        }

        /// <summary>
        /// Showing restarts the quest timer with the border at opacity 0; UpdateInterfaceBar then
        /// fades it in at 2 per second and hides it again after 5 seconds. Hiding only clears the
        /// flag and lets the same update fade the border out.
        /// </summary>
        public void ShowHideQuest(bool show)
        {
            this.IsQuestingVisible = show;
            this.QuestTimerVisible = 0;
            if (show)
            {
                App.Singleton.MainPage.GameControl.QuestBorder.Opacity = 0;
                App.Singleton.MainPage.GameControl.QuestBorder.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Shared click handler for interface buttons, chosen by sender. Clicks are ignored while
        /// the black screen is visible with opacity above 0. The checks are separate ifs, so every
        /// one that matches the sender runs.
        /// </summary>
        public void OnButtonClick(object sender, RoutedEventArgs e)
        {
            if (App.Singleton.MainPage.BlackScreen.Opacity > 0 && App.Singleton.MainPage.BlackScreen.Visibility == Visibility.Visible)
            {
                return;
            }

            MapObject hero = AppData.Session.HeroTurnRef;
            // The hourglass and the stand ground button end the turn in the Main state. They also
            // record the tutorial hourglass click, which ends the hourglass hint in
            // UpdateTutorial.
            if (sender == this.StandGroundButton || sender == this.stoneHourglass)
            {
                if (AppData.Session.State == InGameStateId.Main)
                {
                    if (AppData.Session.IsMultiplayer)
                    {
                    }
                    else
                    {
                        AppFunctionsManager.EndofTurn();
                    }
                    if (AppData.Checkpoint != null)
                    {
                        AppData.Checkpoint.TutorialHasClickedHourglass = true;
                    }
                }
            }
            // Opening the encyclopedia needs a checkpoint. It rebuilds the list in discovery order
            // from the used panels, titling unread entries with NEW in orange and read ones in
            // white. It then recomputes the content height, jumps to the end of the list and
            // starts the open animation.
            if (sender == this.OpenEncyclopediaIcon)
            {
                if (AppData.Checkpoint != null)
                {
                    this.IsEncyclopediaAnimating = false;
                    App.Singleton.MainPage.GameControl.EncyclopediaArrow.Visibility = Visibility.Collapsed;

                    this.StackedEncylcopediaCanvas.Children.Clear();
                    for (int i = 0; i < AppData.Checkpoint.EncyclopediaDiscovered.Count; i++)
                    {
                        TutorialEncyclopediaId id = AppData.Checkpoint.EncyclopediaDiscovered[i];
                        for (int j = 0; j < this.UsedEncyclopediaPanels.Count; j++)
                        {
                            if (id == (TutorialEncyclopediaId)this.UsedEncyclopediaPanels[j].Tag)
                            {
                                TextBlock itemHeader = ((Grid)this.UsedEncyclopediaPanels[j]).Children[0] as TextBlock;
                                if (AppData.Checkpoint.EncyclopediaRead.Contains(id))
                                {
                                    itemHeader.Text = this.DescriptionPerEncylopediaItem[(int)id].GetValue("DisplayName");
                                    itemHeader.Foreground = new SolidColorBrush(Color.FromArgb(255, 255, 255, 255));
                                }
                                else
                                {
                                    itemHeader.Text = this.DescriptionPerEncylopediaItem[(int)id].GetValue("DisplayName") + " (NEW!)";
                                    itemHeader.Foreground = new SolidColorBrush(Color.FromArgb(255, 255, 200, 000));
                                }
                                this.StackedEncylcopediaCanvas.Children.Add(this.UsedEncyclopediaPanels[j]);
                                break;
                            }
                        }
                    }

                    this.MaxScrollHeight = 10;
                    for (int j = 0; j < this.StackedEncylcopediaCanvas.Children.Count; j++)
                    {
                        if (this.StackedEncylcopediaCanvas.Children[j].Visibility == Visibility.Collapsed)
                        {
                            continue;
                        }
                        this.MaxScrollHeight += ((FrameworkElement)this.StackedEncylcopediaCanvas.Children[j]).ActualHeight + 10;
                    }
                    // float.MinValue is clamped to the lower bound, the furthest scroll position.
                    this.EncyclopediaScrollValue = float.MinValue;
                    this.CapEncyclopediaScrollHeight();

                    this.EncyclopediaAnimator.PlayToMax();
                    AppAudio.PlaySfx(SoundId.InterfaceClickNormal);
                }
            }
            if (sender == this.CloseEncyclopediaButton)
            {
                this.IsEncyclopediaScrolling = false;
                this.EncyclopediaAnimator.PlayToMin();
                AppAudio.PlaySfx(SoundId.InterfaceClickNormal);
            }
            if (sender == this.CloseTooltipText)
            {
                this.TooltipBackdrop.Visibility = Visibility.Collapsed;
            }
            // Cancelling targeting clears the mode, the collected cells and the cancel button.
            if (sender == this.CancelActionButton)
            {
                this.IsSelectingSpellTarget = false;
                this.SpellLookingForTarget = null;
                this.TargetGroupSelections.Clear();
                this.CancelActionButton.Visibility = Visibility.Collapsed;
                AppAudio.PlaySfx(SoundId.InterfaceClickNormal);
            }

            // Leaving for the menu and replaying both fade to black. PresentationData.State
            // selects whether the menu or the game is loaded.
            if (sender == this.QuitToMenuButton)
            {
                PresentationData.State = PresentationStateId.FadeoutLoadMenu;
                App.Singleton.MainPage.TurntoBlack(4);
                AppAudio.PlaySfx(SoundId.InterfaceClick);
            }
            else if (sender == this.PlayAgainButton || sender == this.ReplayLevelButton)
            {
                AppAudio.PlaySfx(SoundId.InterfaceClick);
                App.Singleton.MainPage.TurntoBlack(4);
                PresentationData.State = PresentationStateId.FadeoutLoadGame;
            }
            // Moves the checkpoint to the adventure named by NextAdventure. It loads that
            // adventure's XML, advances ProgressMeter, sets the adventure, starting map and a
            // blank area id, and resets the turn count to 0 with MaxTurns taken from the file.
            // Without a next adventure, it plays the game completed cutscene instead.
            if (sender == this.TravelVillageTextButton)
            {
                AppAudio.PlaySfx(SoundId.InterfaceClick);
                string next = AppData.Checkpoint.AdventureXml.GetValue("NextAdventure");
                if (next != null)
                {
                    XmlData adventure = AppHelpers.LoadXmlFromPackagedContents("Content/Adventures/" + next + ".xml");

                    AppData.Checkpoint.ProgressMeter++;
                    AppData.Checkpoint.AdventureId = next + ".xml";
                    AppData.Checkpoint.MapId = adventure.GetValue("StartingMap");
                    AppData.Checkpoint.MapAreaId = string.Empty;
                    AppData.Session.Turn = 0;
                    AppData.Session.MaxTurns = int.Parse(adventure.GetValue("MaxTurns"));

                    XmlData charactersToAdd = adventure.GetFirstChildType("Characters");
                    // Ids are split on commas and spaces with empty entries dropped, so
                    // "Barbarian, Wizard" gives two ids.
                    string[] ids = charactersToAdd.GetValue("Ids").Split(new char[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries);
                    List<MapObject> heroes = new List<MapObject>();

                    // Every current hero is healed to its Life attribute, unhidden and revived.
                    // Only heroes whose id is in the list are kept, in their existing order.
                    for (int j = 0; j < AppData.Session.HeroRefs.Count; j++)
                    {
                        AppData.Session.HeroRefs[j].Health = AppSupportFunctions.GetAttributeValueFromMapObject(AttributeId.Life, AppData.Session.HeroRefs[j]);
                        AppData.Session.HeroRefs[j].IsHidden = false;
                        AppData.Session.HeroRefs[j].IsDead = false;
                        for (int k = 0; k < ids.Length; k++)
                        {
                            if (AppData.Session.HeroRefs[j].Id == ids[k])
                            {
                                heroes.Add(AppData.Session.HeroRefs[j]);
                                break;
                            }
                        }
                    }
                    AppData.Session.HeroRefs = heroes;
                    AppData.Checkpoint.IsInVillage = true;
                    // VisitVillage set to false skips the village and loads the next game
                    // directly; any other value plays the village cutscene. The checkpoint is
                    // saved in both cases.
                    if (AppData.Checkpoint.AdventureXml.GetValue("VisitVillage") == "false")
                    {
                        AppData.Checkpoint.IsInVillage = false;
                        App.Singleton.MainPage.TurntoBlack(4);
                        PresentationData.State = PresentationStateId.FadeoutLoadGame;
                    }
                    else
                    {
                        AppFunctionsManager.LoadCutscene(CutsceneId.Village);
                    }

                    AppData.Checkpoint.SaveToDisk();
                }
                else
                {
                    AppFunctionsManager.LoadCutscene(CutsceneId.GameCompleted);
                }
            }
            if (sender == this.CloseHowToPlayTextButton)
            {
                this.HowToPlayGrid.Visibility = Visibility.Collapsed;
            }
            // The character sheet button promotes the turn's hero to party leader.
            if (sender == this.CharacterSheetButton)
            {
                AppSupportFunctions.PromoteToLeader(AppData.Session.HeroTurnRef);
            }
        }

        private void ToggleActiveInterface(GameInterfaceId id)
        {
            switch (id)
            {
                case GameInterfaceId.CharacterSheet:
                    break;
            }
        }

        private void ReturnToVillage_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            AppData.IsViewingMap = false;
        }

        private void SetupPartyReadyText_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            AppFunctionsManager.LeaveTavernAndStartAdventure();
        }

        private void CloseShopButton_Click(object sender, RoutedEventArgs e)
        {
            AppFunctionsManager.StopInteracting(AppData.Session.HeroTurnRef);
        }

        /// <summary>
        /// Returns the control to its start-of-game state. It hides the quest, enemy turn, victory
        /// and help panels, leaves targeting mode, and clears the encyclopedia list and selection.
        /// It also resets the scroll to 30, starts AnimatorLoop at 1, and closes the encyclopedia
        /// at LerpValue 0.
        /// </summary>
        public void Reset()
        {
            this.IsQuestingVisible = false;
            this.QuestBorder.Visibility = Visibility.Collapsed;

            this.HasTriggerredClickHourglass = false;
            this.IsSelectingSpellTarget = false;
            this.LastTurnDetected = 0;
            this.CancelActionButton.Visibility = Visibility.Collapsed;
            this.EnemyTurnBorder.Visibility = Visibility.Collapsed;
            this.EnemyTurnBackground.Visibility = Visibility.Collapsed;
            this.HowToPlayGrid.Visibility = Visibility.Collapsed;
            // Forgetting the last character checked for walking forces UpdateCursor to rebuild the
            // movement outline.
            this.LastMapObjectCheckForWalking = null;
            this.VictoryScreen.Visibility = Visibility.Collapsed;

            this.LerpFactorCooldownForScrollingTutorial = 0;
            this.EncyclopediaScrollValue = 30;
            this.LastScrollValueHeight = 30;
            this.IsEncyclopediaScrolling = false;
            this.CapEncyclopediaScrollHeight();
            this.EncyclopediaArrow.Visibility = Visibility.Collapsed;
            this.LerpFactorForScrollingTutorial = 0;
            this.StackedEncylcopediaCanvas.Children.Clear();
            this.SelectedExpanedItem = TutorialEncyclopediaId.None;
            this.NextSelectedExpanedItem = TutorialEncyclopediaId.None;
            this.ShowHideQuest(false);

            this.AnimatorLoop.LerpValue = 1;
            this.AnimatorLoop.PlayToMax();

            this.EncyclopediaAnimator.LerpValue = 0;
            this.EncyclopediaAnimator.PlayToMin();
        }

        private void EditorButton_Click(object sender, MouseButtonEventArgs e)
        {
            AppFunctionsManager.LoadEditor();
        }

        /// <summary>
        /// The outcome index is whichever text the roller shows at the moment of the click.
        /// </summary>
        private void DiceRollerBackdrop_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            AppFunctionsManager.DiceRoll(this.DiceRollStringIndex);
        }

        /// <summary>
        /// Focuses the map and records the press and its position. LayoutRoot_MouseLeftButtonUp
        /// clears the press and reads HasMouseMovedWhileLeftButtonDown to tell a drag from a click.
        /// </summary>
        private void MapControl_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.MapControl.Focus();
            this.MapControl.IsLeftButtonDown = true;
            this.MapControl.LeftButtonDownPosition = e.GetPosition(this.MapControl);
        }

        public void OnLeftButtonDown(MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// Any left release routed here closes the tooltip and forgets the pressed element and
        /// item.
        /// </summary>
        public void OnLeftButtonUp(MouseButtonEventArgs e)
        {
            this.TooltipBackdrop.Visibility = Visibility.Collapsed;
            this.SelectedTooltipElement = null;
            this.SelectedTooltipItem = null;
        }

        public void OnMouseMove(MouseButtonEventArgs e)
        {
        }

        public void OnRightButtonDown(MouseButtonEventArgs e)
        {
        }

        public void OnRightButtonUp(MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// F1 onward map to belt children by index, F1 to child 0 and F2 to child 1. This loop
        /// covers every belt child and stops at the first match.
        /// </summary>
        public void OnAppKeyDown(Key key)
        {
            for (int i = 0; i < this.BeltIconsPanel.Children.Count; i++)
            {
                if (key == Key.F1 + i)
                {
                    this.OnButtonClick(this.BeltIconsPanel.Children[i], null);
                    break;
                }
            }
            // C goes to ToggleActiveInterface and Space recentres the map on the turn's hero. F8
            // ends the game into the victory screen, and F7 marks every hero dead. Escape leaves
            // targeting and advances dialogue, and S ends the turn in the Main state.
            if (key == Key.C)
            {
                this.ToggleActiveInterface(GameInterfaceId.CharacterSheet);
            }
            else if (key == Key.Space)
            {
                this.MapControl.CenterToObject(AppData.Session.HeroTurnRef, CenterAnimationId.Default);
            }
            else if (key == Key.F8)
            {
                AppData.Session.Data.GameEnded = true;
                AppData.Session.State = InGameStateId.VictoryScreen;
            }
            else if (key == Key.F7)
            {
                for (int i = 0; i < AppData.Session.HeroRefs.Count; i++)
                {
                    AppData.Session.HeroRefs[i].IsDead = true;
                }
            }
            else if (key == Key.Escape)
            {
                this.IsSelectingSpellTarget = false;
                this.SpellLookingForTarget = null;
                this.TargetGroupSelections.Clear();
                if (AppData.Session.State == InGameStateId.Dialogue)
                {
                    AppFunctionsManager.ContinueDialogue();
                }
            }
            else if (key == Key.S)
            {
                if (AppData.Session.State == InGameStateId.Main)
                {
                    AppFunctionsManager.EndofTurn();
                }
            }
        }

        public void OnAppKeyUp(Key key)
        {
        }

        /// <summary>
        /// Per-frame entry point. It sizes the crystal photo and speech border to the window and
        /// picks the map area of the turn's hero, falling back to the first hero's. It then runs
        /// the Update helpers in a fixed order and updates the map control. Last, it sets hover
        /// highlights, the map overlay size, the hourglass rotation and the hourglass text pulse.
        /// HeroRefs must hold at least one hero.
        /// </summary>
        public void UpdateVisuals(float timeElapsed, float timeElapsedStart)
        {
            MapArea mapRef = null;
            this.MousePosition = Application.Current.MousePosition;
            MainMenu.CheckForMouseOverOrTouchScaleEffect(this.CloseEncyclopediaButton.Parent);

            // The photo fills the control height in unscaled units at a 1.7775 width ratio and is
            // centred horizontally: at height 720 it is 1279.8 wide.
            this.crystalWizardCGPhoto.Height = this.ActualHeight * Application.Current.ScaleFactorReverse;
            this.crystalWizardCGPhoto.Width = 1.7775f * this.crystalWizardCGPhoto.Height;
            Canvas.SetLeft(this.crystalWizardCGPhoto, (this.ActualWidth * Application.Current.ScaleFactorReverse - this.crystalWizardCGPhoto.Width) / 2f);
            Canvas.SetTop(this.crystalWizardCGPhoto, 0);

            // Narrower windows pull in the right margin of the summon speech border. The margin is
            // 455 times one minus the shortfall from 16:9: at 4:3 the shortfall is about 0.444,
            // giving about 252.8, while at 16:9 it is 455.
            float aspectRatio = 1.777777777f;
            float currentAspectRatio = ActualWidth / ActualHeight;
            float restrictedPercentage = aspectRatio - currentAspectRatio;
            float percentageAvailable = 1 - restrictedPercentage;
            this.AzkalorSpeechBorderSummon.Margin = new Thickness(0, this.AzkalorSpeechBorderSummon.Margin.Top, 455f * percentageAvailable, 0);

            mapRef = AppData.Session.HeroRefs[0].MapAreaRef;
            if (AppData.Session.HeroTurnRef != null)
            {
                mapRef = AppData.Session.HeroTurnRef.MapAreaRef;
            }

            // UpdateSkillButtons runs before UpdateTutorial, so the belt icon Tags the tutorial
            // reads are current this frame.
            this.UpdateChildren(timeElapsed, timeElapsedStart);
            this.UpdateSkillButtons(timeElapsed, timeElapsedStart);
            this.UpdateInterfaceBar(timeElapsed, timeElapsedStart);
            this.UpdateMap(timeElapsed, timeElapsedStart);
            this.UpdateCursor(timeElapsed, timeElapsedStart);
            this.UpdateDiceRoller(timeElapsed, timeElapsedStart);
            this.UpdateShop(timeElapsed, timeElapsedStart);
            this.UpdateTooltip(timeElapsed, timeElapsedStart);
            this.UpdateInput(timeElapsed, timeElapsedStart);
            this.UpdateAzkallor(timeElapsed, timeElapsedStart);
            this.UpdateTutorial(timeElapsed, timeElapsedStart);
            this.UpdateSkullRoll(timeElapsed, timeElapsedStart);

            this.MapControl.UpdateVisuals(timeElapsed, timeElapsedStart);

            if (AppData.Session.IsPlayingCutscene)
            {
                this.GameInterfaceScreen.Visibility = Visibility.Collapsed;
            }
            else
            {
                this.GameInterfaceScreen.Visibility = Visibility.Visible;

            }

            // The hourglass and each visible belt icon are highlighted only when there is both a
            // touch at the element and the mouse is inside its screen rectangle.
            if (Application.IsTouchedAt(this.stoneHourglass.ScreenCoordinates) && Application.IsMouseInside(this.stoneHourglass.ScreenCoordinates, Application.Current.MousePosition.X, Application.Current.MousePosition.Y))
            {
                this.stoneHourglass.IsHighlighted = true;
                this.stoneHourglass.HighlightedColor = Color.FromArgb(255, 0xFF, 128, 0);
            }
            else
            {
                this.stoneHourglass.IsHighlighted = false;
            }

            for (int i = 0; i < this.BeltIconsPanel.Children.Count - 1; i++)
            {
                if (this.BeltIconsPanel.Children[i].Visibility == Visibility.Collapsed)
                {
                    continue;
                }
                if (Application.IsTouchedAt(this.BeltIconsPanel.Children[i].ScreenCoordinates) && Application.IsMouseInside(this.BeltIconsPanel.Children[i].ScreenCoordinates, Application.Current.MousePosition.X, Application.Current.MousePosition.Y))
                {
                    this.BeltIconsPanel.Children[i].IsHighlighted = true;
                    this.BeltIconsPanel.Children[i].HighlightedColor = Color.FromArgb(255, 255, 128, 0);
                }
                else
                {
                    this.BeltIconsPanel.Children[i].IsHighlighted = false;
                }
            }

            // The overlay canvas covers the whole map area in pixels and follows the map scroll.
            this.MapInterfaceCanvas.Width = mapRef.Width * AppConstants.GridWidth;
            this.MapInterfaceCanvas.Height = mapRef.Height * AppConstants.GridHeight;
            this.MapInterfaceCanvas.Margin = new Thickness(this.MapControl.MapScrolling.X, this.MapControl.MapScrolling.Y, 0, 0);

            this.stoneHourglass.RotationAngle = AppData.Session.Data.HourglassRotation;
            this.stoneHourglass.RotationCenterX = 0.5f;
            this.stoneHourglass.RotationCenterY = 0.5f;

            this.stoneHourglassTablet.RotationAngle = AppData.Session.Data.HourglassRotation;
            this.stoneHourglassTablet.RotationCenterX = 0.5f;
            this.stoneHourglassTablet.RotationCenterY = 0.5f;

            // Pulses the hourglass text opacity between a minimum and 1. With more than 40 turns
            // left, both bounds are 1 and the text stays solid. At 40 or fewer it swings between
            // 0.5 and 1 at 1.5 per second, and at 15 or fewer at 2 per second, taking 0.25 seconds
            // per sweep. The same thresholds colour the text in UpdateInterfaceBar.
            float minHourglassFinal = 1;
            float maxHourglassFinal = 1;
            float speedup = 1;

            if ((AppData.Session.MaxTurns - AppData.Session.Turn) <= 15)
            {
                speedup = 2.0f;
                minHourglassFinal = 0.5f;
            }
            else if ((AppData.Session.MaxTurns - AppData.Session.Turn) <= 40)
            {
                speedup = 1.5f;
                minHourglassFinal = 0.5f;
            }

            this.HourglassAlphaAnimation += this.HourglassAlphaAnimationSpeed * timeElapsed * speedup;
            if (this.HourglassAlphaAnimation >= maxHourglassFinal)
            {
                this.HourglassAlphaAnimation = maxHourglassFinal;
                this.HourglassAlphaAnimationSpeed = -1;
            }
            else if (this.HourglassAlphaAnimation <= minHourglassFinal)
            {
                this.HourglassAlphaAnimation = minHourglassFinal;
                this.HourglassAlphaAnimationSpeed = 1;
            }
            this.GameHourglassTimeText.Opacity = this.HourglassAlphaAnimation;
            MainMenu.CheckForMouseOverOrTouchScaleEffect(this.TravelVillageTextButton);
            MainMenu.CheckForMouseOverOrTouchScaleEffect(this.PlayAgainButton);
            MainMenu.CheckForMouseOverOrTouchScaleEffect(this.ReplayLevelButton);
            MainMenu.CheckForMouseOverOrTouchScaleEffect(this.QuitToMenuButton);
        }

        /// <summary>
        /// Only direct children of LayoutRoot that implement IUpdateVisuals are updated; nested
        /// elements are not reached.
        /// </summary>
        private void UpdateChildren(float timeElapsed, float timeElapsedStart)
        {
            for (int i = 0; i < this.LayoutRoot.Children.Count; i++)
            {
                IUpdateVisuals update = this.LayoutRoot.Children[i] as IUpdateVisuals;
                if (update != null)
                {
                    update.UpdateVisuals(timeElapsed, timeElapsedStart);
                }
            }
        }

        /// <summary>
        /// Updates the crystal ball scene for Azkallor's intervention. The sphere for the first
        /// intervention hero fades in at 1 per second while the others are hidden at 0. The closed
        /// skull shows while the roll is pending, and the open skull and result text show while
        /// results are processed. The closed skull pulses only while the roll is awaited in single
        /// player.
        /// </summary>
        private void UpdateSkullRoll(float timeElapsed, float timeElapsedStart)
        {
            if (AppData.Session != null)
            {
                if (AppData.Session.Azkallor.InterventionHeroes.Count > 0)
                {
                    if (AppData.Session.Azkallor.InterventionHeroes[0].Id == "Barbarian")
                    {
                        this.sphereDwarf.Visibility = Visibility.Collapsed;
                        this.sphereWizard.Visibility = Visibility.Collapsed;
                        this.sphereDwarf.Opacity = 0;
                        this.sphereWizard.Opacity = 0;
                        this.sphereBarbarian.Visibility = Visibility.Visible;
                        this.sphereBarbarian.Opacity += timeElapsed;
                        if (this.sphereBarbarian.Opacity >= 1)
                        {
                            this.sphereBarbarian.Opacity = 1;
                        }
                    }
                    else if (AppData.Session.Azkallor.InterventionHeroes[0].Id == "Wizard")
                    {
                        this.sphereBarbarian.Visibility = Visibility.Collapsed;
                        this.sphereDwarf.Visibility = Visibility.Collapsed;
                        this.sphereBarbarian.Opacity = 0;
                        this.sphereDwarf.Opacity = 0;
                        this.sphereWizard.Visibility = Visibility.Visible;
                        this.sphereWizard.Opacity += timeElapsed;
                        if (this.sphereWizard.Opacity >= 1)
                        {
                            this.sphereWizard.Opacity = 1;
                        }
                    }
                    else if (AppData.Session.Azkallor.InterventionHeroes[0].Id == "DwarfHero")
                    {
                        this.sphereBarbarian.Visibility = Visibility.Collapsed;
                        this.sphereWizard.Visibility = Visibility.Collapsed;
                        this.sphereBarbarian.Opacity = 0;
                        this.sphereWizard.Opacity = 0;
                        this.sphereDwarf.Visibility = Visibility.Visible;
                        this.sphereDwarf.Opacity += timeElapsed;
                        if (this.sphereDwarf.Opacity >= 1)
                        {
                            this.sphereDwarf.Opacity = 1;
                        }
                    }
                    else
                    {
                        this.sphereBarbarian.Visibility = Visibility.Collapsed;
                        this.sphereDwarf.Visibility = Visibility.Collapsed;
                        this.sphereWizard.Visibility = Visibility.Collapsed;
                        this.sphereBarbarian.Opacity = -1;
                        this.sphereDwarf.Opacity = -1;
                        this.sphereWizard.Opacity = -1;
                    }
                    // All spheres share one vertical bob: 75 plus Lerp(-11, 2) at AnimatorLoop's
                    // value.
                    this.sphereBarbarian.Margin = new Thickness(this.sphereBarbarian.Margin.Left, 75 + AppHelpers.Lerp(-11, 2, this.AnimatorLoop.LerpValue), 0, 0);
                    this.sphereDwarf.Margin = new Thickness(this.sphereDwarf.Margin.Left, 75 + AppHelpers.Lerp(-11, 2, this.AnimatorLoop.LerpValue), 0, 0);
                    this.sphereWizard.Margin = new Thickness(this.sphereWizard.Margin.Left, 75 + AppHelpers.Lerp(-11, 2, this.AnimatorLoop.LerpValue), 0, 0);
                }
                else
                {
                    this.sphereBarbarian.Visibility = Visibility.Collapsed;
                    this.sphereDwarf.Visibility = Visibility.Collapsed;
                    this.sphereWizard.Visibility = Visibility.Collapsed;
                    this.sphereBarbarian.Opacity = 0;
                    this.sphereDwarf.Opacity = 0;
                    this.sphereWizard.Opacity = 0;
                }
                if (AppData.Session.State == InGameStateId.AzkallorIntervention || AppData.Session.State == InGameStateId.AzkallorInterventionRollSkull)
                {
                    this.SkullRollClosed.Visibility = Visibility.Visible;
                }
                else
                {
                    this.SkullRollClosed.Visibility = Visibility.Collapsed;
                }

                if (AppData.Session.State == InGameStateId.AzkallorInterventionRollSkullProccessingResults)
                {
                    this.SkullRollOpen.Visibility = Visibility.Visible;
                    this.SkullRollNumber.Parent.Visibility = Visibility.Visible;
                }
                else
                {
                    this.SkullRollNumber.Parent.Visibility = Visibility.Collapsed;
                    this.SkullRollOpen.Visibility = Visibility.Collapsed;
                }

                bool showHighlight = false;
                if (AppData.Session.IsMultiplayer)
                {
                }
                else if (AppData.Session.State == InGameStateId.AzkallorInterventionRollSkull)
                {
                    showHighlight = true;
                }

                if (showHighlight)
                {
                    this.SkullRollHighlight2.Visibility = Visibility.Visible;
                    // Pulses between 0 and 1 at 2 per second, 0.5 seconds each way.
                    this.SkullAlphaAnimation += this.SkullAlphaAnimationSpeed * timeElapsed;
                    if (this.SkullAlphaAnimation >= 1)
                    {
                        this.SkullAlphaAnimation = 1;
                        this.SkullAlphaAnimationSpeed = -2;
                    }
                    else if (this.SkullAlphaAnimation <= 0)
                    {
                        this.SkullAlphaAnimation = 0;
                        this.SkullAlphaAnimationSpeed = 2;
                    }
                    this.SkullRollHighlight2.Opacity = this.SkullAlphaAnimation;
                }
                else
                {
                    this.SkullAlphaAnimation = 0;
                    this.SkullRollHighlight2.Visibility = Visibility.Collapsed;
                }

                // Picks the result text for each intervention. NothingHappens leaves the previous
                // text, and an unknown value shows its enum name.
                switch (AppData.Session.Azkallor.InterventionId)
                {
                    case AzkallorInterventionId.Gain1HealthPoint:
                        {
                            this.SkullRollNumber.Text = "Gain 1 health point!";
                        }
                        break;
                    case AzkallorInterventionId.Lose1Health:
                        {
                            this.SkullRollNumber.Text = "Lose 1 health!";
                        }
                        break;
                    case AzkallorInterventionId.Lose2Health:
                        {
                            this.SkullRollNumber.Text = "Lose 2 health!";
                        }
                        break;
                    case AzkallorInterventionId.LoseGold:
                        {
                            // GoldChange is inserted as is, so 25 reads "Lose 25 gold!".
                            this.SkullRollNumber.Text = string.Format("Lose {0} gold!", AppData.Session.Azkallor.GoldChange);
                        }
                        break;
                    case AzkallorInterventionId.LoseTurn:
                        {
                            this.SkullRollNumber.Text = "Lose your next turn!";
                        }
                        break;
                    case AzkallorInterventionId.NothingHappens:
                        break;
                    case AzkallorInterventionId.Custom:
                        {
                            this.SkullRollNumber.Text = AppData.Session.Azkallor.CustomSkullRollText;
                        }
                        break;
                    default:
                        {
                            this.SkullRollNumber.Text = AppData.Session.Azkallor.InterventionId.ToString();
                        }
                        break;
                }
            }
        }

        private void UpdateInput(float timeElapsed, float timeElapsedStart)
        {
        }

        /// <summary>
        /// Outside the Village map, shows Azkallor's speech in quotes in both text blocks when
        /// there is any. During the three intervention states, the crystal ball scene is shown and
        /// the map's pressed flag is cleared every frame. The map layer's visibility then follows
        /// the scene visibility decided just before it.
        /// </summary>
        private void UpdateAzkallor(float timeElapsed, float timeElapsedStart)
        {
            if (AppData.State == AppState.Game && AppData.Session.Map.Id != "Village")
            {
                if (AppData.Session.Azkallor.Text == null || AppData.Session.Azkallor.Text == string.Empty)
                {
                    this.AzkalorSpeechBorder.Visibility = Visibility.Collapsed;
                    this.AzkalorSpeechText.Text = string.Empty;
                    this.AzkalorSpeechTextSummon.Text = string.Empty;
                }
                else
                {
                    this.AzkalorSpeechBorder.Visibility = Visibility.Visible;
                    this.AzkalorSpeechText.Text = "\"" + AppData.Session.Azkallor.Text + "\"";
                    this.AzkalorSpeechTextSummon.Text = "\"" + AppData.Session.Azkallor.Text + "\"";
                }
            }
            else
            {
                this.AzkalorSpeechBorder.Visibility = Visibility.Collapsed;
            }

            if (AppData.Session.State == InGameStateId.AzkallorIntervention || AppData.Session.State == InGameStateId.AzkallorInterventionRollSkull || AppData.Session.State == InGameStateId.AzkallorInterventionRollSkullProccessingResults)
            {
                this.CrystalBallScene.Visibility = Visibility.Visible;
                this.MapControl.IsLeftButtonDown = false;
            }
            else
            {
                this.CrystalBallScene.Visibility = Visibility.Collapsed;
            }

            if (this.CrystalBallScene.Visibility == Visibility.Collapsed)
            {
                this.MapControl.LayerContainer.Visibility = Visibility.Visible;
            }
            else
            {
                this.MapControl.LayerContainer.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// The map canvas visibility follows AppData.IsViewingMap.
        /// </summary>
        private void UpdateMap(float timeElapsed, float timeElapsedStart)
        {
            if (AppData.IsViewingMap)
            {
                this.MapCanvas.Visibility = Visibility.Visible;
            }
            else
            {
                this.MapCanvas.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Chooses the map object the tutorial arrow points at for the turn's hero, or null. Until
        /// the first move, it returns the first object two cells to the right of the hero, if the
        /// hero can still move. Otherwise, while any tutorial step is unfinished, it scans explored
        /// cells at offsets -10 to 9 on both axes, row by row from the top. It returns the first
        /// object that matches an unfinished step.
        /// </summary>
        private MapObject FindBestTutorialMapObject()
        {
            if (AppData.Session.HeroTurnRef == null)
            {
                return null;
            }

            if (!AppData.Checkpoint.TutorialHasUsedMoveFirsTime)
            {
                if (AppData.Session.HeroTurnRef != null && AppData.Session.HeroTurnRef.MovesRemaining > 0)
                {
                    List<MapObject> elements = AppSupportFunctions.TilesAt(AppData.Session.HeroTurnRef.Position + new GridCell(2, 0), AppData.Session.HeroTurnRef.MapAreaRef);
                    if (elements != null && elements.Count > 0)
                    {
                        return elements[0];
                    }
                }
            }

            bool continueSearch =
                !AppData.Checkpoint.TutorialHasUsedTrigger ||
                !AppData.Checkpoint.TutorialHasBreakedTreasure ||
                !AppData.Checkpoint.TutorialHasUsedOpenDoor ||
                !AppData.Checkpoint.TutorialHasUsedAttack ||
                !AppData.Checkpoint.TutorialHasSearch ||
                !AppData.Checkpoint.TutorialHasOpenedChest ||
                !AppData.Checkpoint.TutorialHasUsedSecretPassage;

            if (continueSearch)
            {
                for (int y = -10; y < 10; y++)
                {
                    for (int x = -10; x < 10; x++)
                    {
                        GridCell cell = new GridCell(x, y) + AppData.Session.HeroTurnRef.Position;

                        if (!AppSupportFunctions.IsTileExplored(AppData.Session.HeroTurnRef.MapAreaRef, cell))
                        {
                            continue;
                        }

                        List<MapObject> elements = AppSupportFunctions.TilesAt(new GridCell(x, y) + AppData.Session.HeroTurnRef.Position, AppData.Session.HeroTurnRef.MapAreaRef);
                        if (elements != null)
                        {
                            for (int i = 0; i < elements.Count; i++)
                            {
                                // Within a cell the checks run in this fixed order, so a cell
                                // holding both an untriggered trigger and a closed door returns
                                // the trigger.
                                if (elements[i].Type == MapObjectType.Trigger && !elements[i].HasTriggered && !AppData.Checkpoint.TutorialHasUsedTrigger)
                                {
                                    return elements[i];
                                }
                                if (elements[i].Type == MapObjectType.BreakableTreasure && !elements[i].IsBroken && !AppData.Checkpoint.TutorialHasBreakedTreasure)
                                {
                                    return elements[i];
                                }
                                if (elements[i].Type == MapObjectType.Door && !elements[i].IsOpen && !AppData.Checkpoint.TutorialHasUsedOpenDoor)
                                {
                                    return elements[i];
                                }
                                if (elements[i].Type == MapObjectType.Character && elements[i].CharacterType == CharacterTypeId.Monster && !AppData.Checkpoint.TutorialHasUsedAttack)
                                {
                                    return elements[i];
                                }
                                if (elements[i].Type == MapObjectType.Searchable && !elements[i].HasSearched && !AppData.Checkpoint.TutorialHasSearch)
                                {
                                    return elements[i];
                                }
                                if (elements[i].Type == MapObjectType.Teleporter && !elements[i].IsHidden && !AppData.Checkpoint.TutorialHasUsedSecretPassage)
                                {
                                    return elements[i];
                                }
                                if (elements[i].Type == MapObjectType.Chest && !elements[i].IsOpen && !AppData.Checkpoint.TutorialHasOpenedChest)
                                {
                                    return elements[i];
                                }
                            }
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Places the screen helper arrow over an interface element and the map arrow over a map
        /// object for the current tutorial hint. The arrow bounce and encyclopedia icon fade run
        /// every frame, but hints are skipped in dialogue, when time is up, and in multiplayer.
        /// Later hints override earlier ones in this order: dwarf trap disarming, barbarian elixir,
        /// hourglass, then the scroll and wrong-hero hints. It also discovers two advice entries
        /// when the hero stands on certain cells.
        /// </summary>
        private void UpdateTutorial(float timeElapsed, float timeElapsedStart)
        {
            // Both arrows start hidden each frame and are shown only if a hint below places them.
            this.ArrowHelper.Visibility = Visibility.Collapsed;
            this.MapControl.ArrowHelper1.Visibility = Visibility.Collapsed;
            this.AnimationArrowY += this.AnimationArrowSpeed * timeElapsed;
            if (this.AnimationArrowY >= 5)
            {
                this.AnimationArrowY = 5;
                this.AnimationArrowSpeed = -40;
            }
            else if (this.AnimationArrowY <= -5)
            {
                this.AnimationArrowY = -5;
                this.AnimationArrowSpeed = 40;
            }

            if (this.IsEncyclopediaAnimating && AppData.Session.State != InGameStateId.Dialogue && AppData.Session.State != InGameStateId.TimeIsUp)
            {
                this.EncyclopediaArrow.Visibility = Visibility.Visible;

                // While a new entry is announced, the icon fades up to full at 4 per second;
                // otherwise it fades down to 0.6 and stays there.
                this.OpenEncyclopediaIcon.Opacity += timeElapsed * 4;
                if (this.OpenEncyclopediaIcon.Opacity >= 1)
                {
                    this.OpenEncyclopediaIcon.Opacity = 1;
                }
            }
            else
            {
                this.EncyclopediaArrow.Visibility = Visibility.Collapsed;

                this.OpenEncyclopediaIcon.Opacity -= timeElapsed * 4;
                if (this.OpenEncyclopediaIcon.Opacity <= 0.6f)
                {
                    this.OpenEncyclopediaIcon.Opacity = 0.6f;
                }
            }

            if (AppData.Session.State == InGameStateId.Dialogue || AppData.Session.State == InGameStateId.TimeIsUp)
            {
                return;
            }

            if (AppData.Session.IsMultiplayer)
            {
                return;
            }

            ItemHolder tooltipItem = null;
            FrameworkElement tooltipFrameworkElement = null;

            MapObject tutorialMapObject = this.FindBestTutorialMapObject();
            if (AppData.Session.HeroTurnRef != null)
            {
                if (AppData.Session.State == InGameStateId.Main)
                {
                    //Find the dwarf hero...
                    MapObject dwarf = null;
                    for (int j = 0; j < AppData.Session.HeroRefs.Count; j++)
                    {
                        if (AppData.Session.HeroRefs[j].Id == "DwarfHero")
                        {
                            dwarf = AppData.Session.HeroRefs[j];
                            break;
                        }
                    }

                    // Disarm hint. It applies only when no other target was found, the dwarf is in
                    // the party, the disarm step is unfinished, and the dwarf carries
                    // spellDisarmTrap. For a visible armed trap in the window, with the dwarf
                    // still holding moves and actions, the arrow's target depends on the turn. If
                    // another hero is active, it points at the dwarf. If the dwarf is active and
                    // not targeting, it points at the disarm belt icon. If the dwarf is already
                    // targeting, it points at the trap.
                    if (tutorialMapObject == null && !AppData.Checkpoint.TutorialHasDisarmedTrap && dwarf != null)
                    {
                        bool hasDisarmTrap = false;
                        for (int k = 0; k < dwarf.Items.Count; k++)
                        {
                            if (dwarf.Items[k].Object.Id == "spellDisarmTrap")
                            {
                                hasDisarmTrap = true;
                                break;
                            }
                        }
                        if (hasDisarmTrap)
                        {
                            for (int y = -10; y < 10; y++)
                            {
                                for (int x = -10; x < 10; x++)
                                {
                                    if (!AppSupportFunctions.IsTileExplored(AppData.Session.HeroTurnRef.MapAreaRef, new GridCell(x, y) + AppData.Session.HeroTurnRef.Position))
                                    {
                                        continue;
                                    }

                                    List<MapObject> elements = AppSupportFunctions.TilesAt(new GridCell(x, y) + AppData.Session.HeroTurnRef.Position, AppData.Session.HeroTurnRef.MapAreaRef);
                                    if (elements != null)
                                    {
                                        for (int k = 0; k < elements.Count; k++)
                                        {
                                            if (elements[k].Type == MapObjectType.Trap && !elements[k].IsDisarmed && !elements[k].IsHidden)
                                            {
                                                if (dwarf.MovesRemaining <= 0 || dwarf.ActionsRemaining <= 0)
                                                {
                                                    break;
                                                }
                                                if (AppData.Session.HeroTurnRef != dwarf)
                                                {
                                                    tutorialMapObject = dwarf;
                                                }
                                                else if (!this.IsSelectingSpellTarget)
                                                {
                                                    for (int i = 0; i < this.BeltIconsPanel.Children.Count - 1; i++)
                                                    {
                                                        // Belt icon Tags set by UpdateSkillButtons are
                                                        // object arrays of slot, index and item holder; the
                                                        // holder at index 2 identifies the spell.
                                                        if (((Border)this.BeltIconsPanel.Children[i]).Background != null)
                                                        {
                                                            object[] itemInfo = (object[])((Border)this.BeltIconsPanel.Children[i]).Tag;
                                                            if (itemInfo == null)
                                                            {
                                                                continue;
                                                            }
                                                            if (((ItemHolder)itemInfo[2]).Object.Id != "spellDisarmTrap")
                                                            {
                                                                continue;
                                                            }
                                                            ItemHolder spellHolder = itemInfo[2] as ItemHolder;
                                                            tooltipFrameworkElement = this.BeltIconsPanel.Children[i] as Border;
                                                            tooltipItem = spellHolder;
                                                        }
                                                    }
                                                }
                                                else
                                                {
                                                    tutorialMapObject = elements[k];
                                                }
                                                // This break leaves only the current cell's object
                                                // list. The scan of later cells carries on, and a
                                                // later trap can replace the choice.
                                                break;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // Elixir hint: when the barbarian has 4 or less health and moves left, the
                    // arrow goes over the belt icon holding spellElixirLife.
                    if (tutorialMapObject == null && !AppData.Checkpoint.TutorialHasUsedElixir && AppData.Session.HeroTurnRef.Id == "Barbarian" && AppData.Session.HeroTurnRef.Health <= 4 && AppData.Session.HeroTurnRef.MovesRemaining > 0)
                    {
                        for (int i = 0; i < this.BeltIconsPanel.Children.Count - 1; i++)
                        {
                            if (((Border)this.BeltIconsPanel.Children[i]).Background != null)
                            {
                                object[] itemInfo = (object[])((Border)this.BeltIconsPanel.Children[i]).Tag;
                                if (itemInfo == null)
                                {
                                    continue;
                                }
                                ItemHolder spellHolder = itemInfo[2] as ItemHolder;
                                tooltipItem = spellHolder;
                                if (spellHolder.Object.Id == "spellElixirLife")
                                {
                                    tooltipFrameworkElement = this.BeltIconsPanel.Children[i] as Border;
                                    tooltipItem = spellHolder;
                                    break;
                                }
                            }
                        }
                    }

                    // Once the skip-turn advice has been triggered, the hourglass takes over every
                    // other hint until it is clicked.
                    if (this.HasTriggerredClickHourglass && !AppData.Checkpoint.TutorialHasClickedHourglass)
                    {
                        tooltipItem = null;
                        tooltipFrameworkElement = this.stoneHourglass;
                        tutorialMapObject = null;
                    }
                }
            }

            // After the first door is opened and before the map has been scrolled, all other hints
            // are cleared in favour of the scroll gesture arrow set below.
            if (AppData.Checkpoint.TutorialHasUsedOpenDoor && !AppData.Checkpoint.TutorialScrolled)
            {
                tooltipItem = null;
                tooltipFrameworkElement = null;
                tutorialMapObject = null;
            }

            float factor = Application.Current.ScaleFactorReverse;
            // A zero width means the element has no screen rectangle yet, so no arrow is placed.
            // The arrow's left edge is the element's X plus half its height, minus 45 percent of
            // the arrow width, all converted by the reverse scale factor. Its top sits one arrow
            // height above the element, plus the bounce.
            if (tooltipFrameworkElement != null && tooltipFrameworkElement.ScreenCoordinates.Width != 0)
            {
                this.ArrowHelper.Visibility = Visibility.Visible;
                float xOffset = this.ArrowHelper.ScreenCoordinates.Width * factor * 0.45f;
                this.ArrowHelper.Margin = new Thickness(((tooltipFrameworkElement.ScreenCoordinates.X + tooltipFrameworkElement.ScreenCoordinates.Height / 2) * factor) - xOffset,
                    ((tooltipFrameworkElement.ScreenCoordinates.Y - this.ArrowHelper.ScreenCoordinates.Height) * factor) + AnimationArrowY, 0, 0);
            }

            if (AppData.Session.IsMultiplayer)
            {
            }
            else if (AppData.Settings.IsEnabled(GameSettingsOptionId.AutofollowEnabled))
            {
                // After three tries to act with the wrong hero, the map arrow points at the leader
                // when autofollow is on, or at the first hero that can still act when it is off.
                if (AppData.Session.WrongHeroTryToActCounter >= 3 && AppData.Session.LeaderHeroRef != null)
                {
                    tutorialMapObject = AppData.Session.LeaderHeroRef;
                }
            }
            else
            {
                if (AppData.Session.WrongHeroTryToActCounter >= 3)
                {
                    for (int i = 0; i < AppData.Session.HeroRefs.Count; i++)
                    {
                        if (!AppSupportFunctions.IsAbleToPerformAnyActionAtAll(AppData.Session.HeroRefs[i]))
                        {
                            continue;
                        }
                        tutorialMapObject = AppData.Session.HeroRefs[i];
                        break;
                    }
                }
            }

            if (tutorialMapObject != null)
            {
                this.MapControl.ArrowHelper1.Visibility = Visibility.Visible;
                // The map arrow stands one grid cell above the object's visual position, moved by
                // the bounce.
                this.MapControl.ArrowHelper1.Left = tutorialMapObject.VisualPosition.X;
                this.MapControl.ArrowHelper1.Top = tutorialMapObject.VisualPosition.Y - AppConstants.GridHeight + this.AnimationArrowY;
            }

            // On the treasuresOfKing map, reaching cell (11, 0) or (12, 0) discovers the skip-turn
            // advice, announces it and arms the hourglass hint. Reaching (-2, 11) on any map
            // discovers the time advice. Each id is added only once, because every check requires
            // it to be undiscovered.
            if (!AppData.Checkpoint.EncyclopediaDiscovered.Contains(TutorialEncyclopediaId.AdviceSkipTurn) && AppData.Session.Map.Id == "treasuresOfKing" && AppData.Session.HeroTurnRef != null)
            {
                if (AppData.Session.HeroTurnRef.Position == new GridCell(11, 0) || AppData.Session.HeroTurnRef.Position == new GridCell(12, 0))
                {
                    AppData.Checkpoint.EncyclopediaDiscovered.Add(TutorialEncyclopediaId.AdviceSkipTurn);
                    App.Singleton.MainPage.GameControl.IsEncyclopediaAnimating = true;
                    App.Singleton.MainPage.GameControl.NextSelectedExpanedItem = TutorialEncyclopediaId.AdviceSkipTurn;
                    this.IsEncyclopediaAnimating = true;
                    this.HasTriggerredClickHourglass = true;
                }
            }
            if (!AppData.Checkpoint.EncyclopediaDiscovered.Contains(TutorialEncyclopediaId.AdviceTime) && AppData.Session.HeroTurnRef != null && AppData.Session.HeroTurnRef.Position == new GridCell(-2, 11))
            {
                AppData.Checkpoint.EncyclopediaDiscovered.Add(TutorialEncyclopediaId.AdviceTime);
                App.Singleton.MainPage.GameControl.IsEncyclopediaAnimating = true;
                App.Singleton.MainPage.GameControl.NextSelectedExpanedItem = TutorialEncyclopediaId.AdviceTime;
                this.IsEncyclopediaAnimating = true;
            }


            // Scroll gesture arrow. The lerp factor rises at 0.8 per second and reaches 1 after
            // 1.25 seconds. A 0.6 second cooldown then runs, after which the factor restarts from
            // 0 in the same frame. The arrow, turned 180 degrees, moves from 80 percent to 30
            // percent of the screen on both axes; on a 1280 by 720 screen that is from 1024, 576
            // to 384, 216, before the reverse scale factor.
            if (AppData.Checkpoint.TutorialHasUsedOpenDoor && !AppData.Checkpoint.TutorialScrolled)
            {
                if (this.LerpFactorCooldownForScrollingTutorial > 0)
                {
                    this.LerpFactorCooldownForScrollingTutorial -= timeElapsed;
                    if (this.LerpFactorCooldownForScrollingTutorial <= 0)
                    {
                        this.LerpFactorCooldownForScrollingTutorial = 0;
                        if (this.LerpFactorForScrollingTutorial >= 1)
                        {
                            this.LerpFactorForScrollingTutorial = 0;
                        }
                    }
                }
                if (this.LerpFactorCooldownForScrollingTutorial == 0)
                {
                    this.LerpFactorForScrollingTutorial += timeElapsed * 0.8f;
                    if (this.LerpFactorForScrollingTutorial >= 1)
                    {
                        this.LerpFactorCooldownForScrollingTutorial = 0.6f;
                    }
                }

                Vector2 start = new Vector2(Screen.width * 0.8f * Application.Current.ScaleFactorReverse, Screen.height * 0.8f * Application.Current.ScaleFactorReverse);
                Vector2 finalPos = new Vector2(Screen.width * 0.3f * Application.Current.ScaleFactorReverse, Screen.height * 0.3f * Application.Current.ScaleFactorReverse);
                this.ArrowHelper.RotationAngle = 180;
                this.ArrowHelper.Visibility = Visibility.Visible;
                this.ArrowHelper.Margin = new Thickness(AppHelpers.Lerp(start.X, finalPos.X, this.LerpFactorForScrollingTutorial), AppHelpers.Lerp(start.Y, finalPos.Y, this.LerpFactorForScrollingTutorial), 0, 0);
            }
            else
            {
                // Outside the scroll tutorial the arrow is drawn unrotated.
                this.ArrowHelper.RotationAngle = 0;
            }
        }

        /// <summary>
        /// Draws per-frame map feedback for the active unit. It removes last frame's highlights;
        /// then, if there is a turn hero, it draws the spell-range rim while targeting, the glow
        /// under the active object, highlights on nearby interactable objects, and the outline of
        /// reachable cells. Reachability is spread over frames: when the character or its cell
        /// changes, candidate cells are queued and five A* searches run per frame, and the outline
        /// is drawn once the queue empties.
        /// </summary>
        private void UpdateCursor(float timeElapsed, float timeElapsedStart)
        {
            this.ActiveUnitAlphaAnimation += this.ActiveUnitAlphaAnimationSpeed * timeElapsed;
            if (this.ActiveUnitAlphaAnimation >= 1)
            {
                this.ActiveUnitAlphaAnimation = 1;
                this.ActiveUnitAlphaAnimationSpeed = -2;
            }
            else if (this.ActiveUnitAlphaAnimation <= 0)
            {
                this.ActiveUnitAlphaAnimation = 0;
                this.ActiveUnitAlphaAnimationSpeed = 2;
            }

            float zoom = Application.Current.ScaleFactorReverse * (1 - this.MapControl.LayerContainer.Scale + 1);
            float scaleFactor = Application.Current.ScaleFactor;
            float screenWidth = Screen.width;
            float screenHeight = Screen.height;


            this.MapControl.GridHighlight.Visibility = Visibility.Collapsed;
            this.NewHighlightedMapObjects.Clear();

            // Undoes last frame's highlights before any early return, so nothing stays highlighted
            // when there is no turn hero.
            for (int i = 0; i < this.LastHighlightedMapObjects.Count; i++)
            {
                this.LastHighlightedMapObjects[i].MapObject.IsNameBarVisible = false;
                MapobjectPresentator mop = this.LastHighlightedMapObjects[i].MapObject.Presentator;
                mop.Effect = null;
                mop.IsHighlighted = false;
            }
            this.LastHighlightedMapObjects.Clear();
            this.Pathfinding.Clear();
            this.MapControl.UnitTurnGlowImage.Visibility = Visibility.Collapsed;

            MapObject hero = AppData.Session.HeroTurnRef;
            if (hero == null)
            {
                return;
            }

            byte pathColorAlpha = 255;
            if (AppData.Session.State == InGameStateId.Main)
            {
            }
            else
            {
                pathColorAlpha = 64;
            }

            bool showingPath = false;
            string error = null;
            string elementName = string.Empty;
            this.SpellRangeTilesForCharacter.Clear();
            QuadTreePresentationList.SpellOverlayLayer.Clear();
            // Spell range covers every explored cell with walkable floor inside a square reaching
            // MaxRange plus the hero's remaining moves along each axis. MaxRange 2 with 1 move
            // gives offsets -3 to 3, a 7 by 7 block of 49 candidate cells.
            if (this.IsSelectingSpellTarget)
            {
                SpecialPowerComponent spell = this.SpellLookingForTarget.Object.GetComponent<SpecialPowerComponent>();
                int minOffset = -spell.MaxRange - AppData.Session.HeroTurnRef.MovesRemaining;
                // maxOffset holds the upper bound and y walks the rows from -bound to +bound inclusive.
                for (int maxOffset = spell.MaxRange + AppData.Session.HeroTurnRef.MovesRemaining, y = minOffset; y <= maxOffset; y++)
                {
                    for (int x = minOffset; x <= maxOffset; x++)
                    {
                        GridCell cell = new GridCell(AppData.Session.HeroTurnRef.Position.X + x, AppData.Session.HeroTurnRef.Position.Y + y);
                        if (!AppSupportFunctions.HasWalkableFloor(cell, hero.MapAreaRef))
                        {
                            continue;
                        }

                        if (!AppSupportFunctions.IsTileExplored(hero.MapAreaRef, cell))
                        {
                            continue;
                        }

                        this.SpellRangeTilesForCharacter.Add(cell, this.SpellRangeTilesForCharacter.Count);
                    }
                }

                // Draws an edge piece on each side of a range cell whose neighbour is outside the
                // range or is a wall or closed door. The all-four-in-range check comes first, so a
                // blocked neighbour only adds an edge on cells already on the rim. Texture
                // coordinate entries 0 to 3 are the left, right, up and down pieces. Drawing stops
                // when the SpellOverlays pool is used up.
                int overlayCount = 0;
                for (int i = 0; i < this.SpellRangeTilesForCharacter.Keys.Count; i++)
                {
                    GridCell cell = this.SpellRangeTilesForCharacter.Keys.ElementAt(i);
                    GridCell left = new GridCell(cell.X - 1, cell.Y);
                    GridCell right = new GridCell(cell.X + 1, cell.Y);
                    GridCell up = new GridCell(cell.X, cell.Y - 1);
                    GridCell down = new GridCell(cell.X, cell.Y + 1);

                    bool leftValid = this.SpellRangeTilesForCharacter.ContainsKey(left);
                    bool rightValid = this.SpellRangeTilesForCharacter.ContainsKey(right);
                    bool upValid = this.SpellRangeTilesForCharacter.ContainsKey(up);
                    bool downValid = this.SpellRangeTilesForCharacter.ContainsKey(down);

                    if (leftValid && rightValid && upValid && downValid)
                    {
                        continue;
                    }

                    if (!leftValid || AppSupportFunctions.IsTileWallOrClosedDoorBlocker(left, hero.MapAreaRef))
                    {
                        this.MapControl.SpellOverlays[overlayCount].TextureRef = this.MapControl.SpellOverlayTextures;
                        this.MapControl.SpellOverlays[overlayCount].TexCoordX = this.MapControl.MovementOverlayTextureCoordinates[0].X;
                        this.MapControl.SpellOverlays[overlayCount].TexCoordY = this.MapControl.MovementOverlayTextureCoordinates[0].Y;
                        this.MapControl.SpellOverlays[overlayCount].TexCoordZ = this.MapControl.MovementOverlayTextureCoordinates[0].EndX;
                        this.MapControl.SpellOverlays[overlayCount].TexCoordW = this.MapControl.MovementOverlayTextureCoordinates[0].EndY;
                        this.MapControl.SpellOverlays[overlayCount].Visible = true;
                        this.MapControl.SpellOverlays[overlayCount].Opacity = 0.5f;
                        this.MapControl.SpellOverlays[overlayCount].X = cell.X * AppConstants.GridWidth;
                        this.MapControl.SpellOverlays[overlayCount].Y = cell.Y * AppConstants.GridHeight;
                        QuadTreePresentationList.SpellOverlayLayer.Add(this.MapControl.SpellOverlays[overlayCount]);
                        overlayCount += 1;
                    }
                    if (overlayCount >= this.MapControl.SpellOverlays.Length)
                    {
                        break;
                    }

                    if (!rightValid || AppSupportFunctions.IsTileWallOrClosedDoorBlocker(right, hero.MapAreaRef))
                    {
                        this.MapControl.SpellOverlays[overlayCount].TextureRef = this.MapControl.SpellOverlayTextures;
                        this.MapControl.SpellOverlays[overlayCount].TexCoordX = this.MapControl.MovementOverlayTextureCoordinates[1].X;
                        this.MapControl.SpellOverlays[overlayCount].TexCoordY = this.MapControl.MovementOverlayTextureCoordinates[1].Y;
                        this.MapControl.SpellOverlays[overlayCount].TexCoordZ = this.MapControl.MovementOverlayTextureCoordinates[1].EndX;
                        this.MapControl.SpellOverlays[overlayCount].TexCoordW = this.MapControl.MovementOverlayTextureCoordinates[1].EndY;
                        this.MapControl.SpellOverlays[overlayCount].Visible = true;
                        this.MapControl.SpellOverlays[overlayCount].Opacity = 0.5f;
                        this.MapControl.SpellOverlays[overlayCount].X = cell.X * AppConstants.GridWidth;
                        this.MapControl.SpellOverlays[overlayCount].Y = cell.Y * AppConstants.GridHeight;
                        QuadTreePresentationList.SpellOverlayLayer.Add(this.MapControl.SpellOverlays[overlayCount]);
                        overlayCount += 1;
                    }
                    if (overlayCount >= this.MapControl.SpellOverlays.Length)
                    {
                        break;
                    }

                    if (!upValid || AppSupportFunctions.IsTileWallOrClosedDoorBlocker(up, hero.MapAreaRef))
                    {
                        this.MapControl.SpellOverlays[overlayCount].TextureRef = this.MapControl.SpellOverlayTextures;
                        this.MapControl.SpellOverlays[overlayCount].TexCoordX = this.MapControl.MovementOverlayTextureCoordinates[2].X;
                        this.MapControl.SpellOverlays[overlayCount].TexCoordY = this.MapControl.MovementOverlayTextureCoordinates[2].Y;
                        this.MapControl.SpellOverlays[overlayCount].TexCoordZ = this.MapControl.MovementOverlayTextureCoordinates[2].EndX;
                        this.MapControl.SpellOverlays[overlayCount].TexCoordW = this.MapControl.MovementOverlayTextureCoordinates[2].EndY;
                        this.MapControl.SpellOverlays[overlayCount].Visible = true;
                        this.MapControl.SpellOverlays[overlayCount].Opacity = 0.5f;
                        this.MapControl.SpellOverlays[overlayCount].X = cell.X * AppConstants.GridWidth;
                        this.MapControl.SpellOverlays[overlayCount].Y = cell.Y * AppConstants.GridHeight;
                        QuadTreePresentationList.SpellOverlayLayer.Add(this.MapControl.SpellOverlays[overlayCount]);
                        overlayCount += 1;
                    }
                    if (overlayCount >= this.MapControl.SpellOverlays.Length)
                    {
                        break;
                    }

                    if (!downValid || AppSupportFunctions.IsTileWallOrClosedDoorBlocker(down, hero.MapAreaRef))
                    {
                        this.MapControl.SpellOverlays[overlayCount].TextureRef = this.MapControl.SpellOverlayTextures;
                        this.MapControl.SpellOverlays[overlayCount].TexCoordX = this.MapControl.MovementOverlayTextureCoordinates[3].X;
                        this.MapControl.SpellOverlays[overlayCount].TexCoordY = this.MapControl.MovementOverlayTextureCoordinates[3].Y;
                        this.MapControl.SpellOverlays[overlayCount].TexCoordZ = this.MapControl.MovementOverlayTextureCoordinates[3].EndX;
                        this.MapControl.SpellOverlays[overlayCount].TexCoordW = this.MapControl.MovementOverlayTextureCoordinates[3].EndY;
                        this.MapControl.SpellOverlays[overlayCount].Visible = true;
                        this.MapControl.SpellOverlays[overlayCount].Opacity = 0.5f;
                        this.MapControl.SpellOverlays[overlayCount].X = cell.X * AppConstants.GridWidth;
                        this.MapControl.SpellOverlays[overlayCount].Y = cell.Y * AppConstants.GridHeight;
                        QuadTreePresentationList.SpellOverlayLayer.Add(this.MapControl.SpellOverlays[overlayCount]);
                        overlayCount += 1;
                    }
                    if (overlayCount >= this.MapControl.SpellOverlays.Length)
                    {
                        break;
                    }
                }

                // Range overlays pulse between 0.2 and 1.0 opacity with the active unit animation.
                for (int i = 0; i < QuadTreePresentationList.SpellOverlayLayer.Count; i++)
                {
                    MapobjectPresentator presenter = QuadTreePresentationList.SpellOverlayLayer[i];
                    presenter.CalculateFinalDrawCoordinates(scaleFactor, screenWidth, screenHeight);
                    presenter.Opacity = (this.ActiveUnitAlphaAnimation * 0.8f + 0.2f);
                }
            }

            // The turn glow covers the active object's footprint in cells. It is shown only while
            // the object is alive and on an explored tile.
            if (AppData.Session.Data.ActiveMapObject != null && !AppData.Session.Data.ActiveMapObject.IsDead)
            {
                if (AppSupportFunctions.IsTileExplored(AppData.Session.Data.ActiveMapObject.MapAreaRef, AppData.Session.Data.ActiveMapObject.Position))
                {
                    bool enableGlow = false;
                    if (!enableGlow)
                    {
                        this.MapControl.UnitTurnGlowImage.Opacity = 0.9f;
                        this.MapControl.UnitTurnGlowImage.Width = AppData.Session.Data.ActiveMapObject.Size.X * AppConstants.GridWidth;
                        this.MapControl.UnitTurnGlowImage.Height = AppData.Session.Data.ActiveMapObject.Size.Y * AppConstants.GridHeight;
                        this.MapControl.UnitTurnGlowImage.Visibility = Visibility.Visible;
                        Canvas.SetLeft(this.MapControl.UnitTurnGlowImage, AppData.Session.Data.ActiveMapObject.VisualPosition.X);
                        Canvas.SetTop(this.MapControl.UnitTurnGlowImage, AppData.Session.Data.ActiveMapObject.VisualPosition.Y);
                    }
                }
            }

            List<PathFinderNode> foundPath = new List<PathFinderNode>();

            MapObject character = AppData.Session.Data.ActiveMapObject;
            // Movement feedback runs only for a hero in the Main state outside targeting.
            if (!this.IsSelectingSpellTarget && character != null && character.CharacterType == CharacterTypeId.Hero && AppData.Session.State == InGameStateId.Main)
            {
                //Add tiles to the map

                int movesRemaining = character.MovesRemaining;
                MapArea map = character.MapAreaRef;
                // The caches are dropped only when the character or its cell changes. Otherwise
                // the queue left from earlier frames keeps being processed.
                if (this.LastMapObjectCheckForWalking != character || this.LastGridCellCheckedForWalking != character.Position)
                {
                    QuadTreePresentationList.MovementOverlayLayer.Clear();
                    this.ListOfCellsToTestForWalkablePath.Clear();
                    this.WalkableTilesForCharacter.Clear();
                }

                int overlayCount = 0;
                // Scans the square of radius movesRemaining around the character every frame for
                // highlights; with 3 moves that is 7 by 7, or 49 cells.
                for (int y = -movesRemaining; y <= movesRemaining; y++)
                {
                    for (int x = -movesRemaining; x <= movesRemaining; x++)
                    {
                        GridCell cell = character.Position + new GridCell(x, y);
                        if (!AppSupportFunctions.IsTileExplored(map, cell))
                        {
                            continue;
                        }

                        int index = AppHelpers.GetSingleMapRelativeIndex(cell, map);
                        if (AppHelpers.IsMapIndexWithinBounds(index, map))
                        {
                            List<MapObject> elements = map.Tiles[index];
                            for (int i = 0; i < elements.Count; i++)
                            {
                                if (elements[i].IsHidden)
                                {
                                    continue;
                                }
                                if (elements[i].Type == MapObjectType.Character)
                                {
                                    if (!elements[i].IsDead)
                                    {
                                        // Enemies glow red, or green when charmed this turn, or
                                        // grey when blinded this turn, and they show their name
                                        // bars.
                                        if (AppSupportFunctions.AreEnemies(elements[i], character))
                                        {
                                            Color glowColor = Color.FromArgb(225, 0xFF, 0, 0);
                                            if (elements[i].IsCharmedThisTurn)
                                            {
                                                glowColor = Color.FromArgb(225, 0, 0xFF, 0);
                                            }
                                            else if (elements[i].IsBlindedThisTurn)
                                            {
                                                glowColor = Color.FromArgb(225, 128, 128, 128);
                                            }
                                            this.NewHighlightedMapObjects.Add(new HighlightObjectData()
                                            {
                                                MapObject = elements[i],
                                                Color = glowColor,
                                                ShowName = true
                                            });
                                        }
                                    }
                                }
                                if (elements[i].Type == MapObjectType.ActivatePickup)
                                {
                                    this.NewHighlightedMapObjects.Add(new HighlightObjectData()
                                    {
                                        MapObject = elements[i],
                                        Color = Color.FromArgb(225, 0xFF, 128, 0),
                                        ShowName = true
                                    });
                                }
                                if (elements[i].Type == MapObjectType.Pickup)
                                {
                                    this.NewHighlightedMapObjects.Add(new HighlightObjectData()
                                    {
                                        MapObject = elements[i],
                                        Color = Color.FromArgb(225, 0xFF, 128, 0)
                                    });
                                }
                                if (elements[i].Type == MapObjectType.Stairs || elements[i].Type == MapObjectType.StairsVillage)
                                {
                                    this.NewHighlightedMapObjects.Add(new HighlightObjectData()
                                    {
                                        MapObject = elements[i],
                                        Color = Color.FromArgb(225, 0xFF, 128, 0)
                                    });
                                }
                                if (elements[i].Type == MapObjectType.Teleporter)
                                {
                                    this.NewHighlightedMapObjects.Add(new HighlightObjectData()
                                    {
                                        MapObject = elements[i],
                                        Color = Color.FromArgb(225, 0xFF, 128, 0)
                                    });
                                }
                                if (elements[i].Type == MapObjectType.Door || elements[i].Type == MapObjectType.Chest)
                                {
                                    if (!elements[i].IsOpen)
                                    {
                                        this.NewHighlightedMapObjects.Add(new HighlightObjectData()
                                        {
                                            MapObject = elements[i],
                                            Color = Color.FromArgb(225, 0xFF, 128, 0)
                                        });
                                    }
                                }
                                if (elements[i].Type == MapObjectType.Searchable && !elements[i].HasSearched)
                                {
                                    this.NewHighlightedMapObjects.Add(new HighlightObjectData()
                                    {
                                        MapObject = elements[i],
                                        Color = Color.FromArgb(225, 0xFF, 128, 0)
                                    });
                                }
                                // Interactables whose InteractFrom equals the turn hero's cell are
                                // highlighted.
                                if (elements[i].IsInteract && elements[i].InteractFrom == hero.Position)
                                {
                                    this.NewHighlightedMapObjects.Add(new HighlightObjectData()
                                    {
                                        MapObject = elements[i],
                                        Color = Color.FromArgb(225, 0xFF, 128, 0)
                                    });
                                }
                                if (elements[i].Type == MapObjectType.BreakableTreasure && !elements[i].IsBroken)
                                {
                                    this.NewHighlightedMapObjects.Add(new HighlightObjectData()
                                    {
                                        MapObject = elements[i],
                                        Color = Color.FromArgb(200, 0xFF, 128, 0)
                                    });
                                }
                                if (elements[i].Type == MapObjectType.Trigger && !elements[i].HasTriggered)
                                {
                                    this.NewHighlightedMapObjects.Add(new HighlightObjectData()
                                    {
                                        MapObject = elements[i],
                                        Color = Color.FromArgb(200, 0xFF, 128, 0)
                                    });
                                }
                                if (elements[i].Type == MapObjectType.ItemTrigger && !elements[i].HasTriggered)
                                {
                                    this.NewHighlightedMapObjects.Add(new HighlightObjectData()
                                    {
                                        MapObject = elements[i],
                                        Color = Color.FromArgb(200, 0xFF, 128, 0)
                                    });
                                }
                                if (elements[i].Type == MapObjectType.Trap && !elements[i].IsDisarmed)
                                {
                                    this.NewHighlightedMapObjects.Add(new HighlightObjectData()
                                    {
                                        MapObject = elements[i],
                                        Color = Color.FromArgb(200, 0xFF, 0, 0)
                                    });
                                }
                            }
                        }

                        // On a rebuild frame, each unblocked cell in the square that is not yet
                        // known to be walkable is queued for an A* check.
                        if (this.LastMapObjectCheckForWalking != character || this.LastGridCellCheckedForWalking != character.Position)
                        {
                            if (!this.WalkableTilesForCharacter.ContainsKey(cell))
                            {
                                if (!AppSupportFunctions.IsTilePathBlocked(AppData.Session.Data.ActiveMapObject.MapAreaRef, cell, true))
                                {
                                    this.ListOfCellsToTestForWalkablePath.Add(cell);
                                }
                            }
                        }
                    }
                }

                //Evaluate the next 5 tiles

                for (int i = 0; i < 5; i++)
                {
                    if (this.ListOfCellsToTestForWalkablePath.Count == 0)
                    {
                        break;
                    }
                    // Cells are popped from the end of the queue, five per frame, so 48 queued
                    // cells take 10 frames.
                    GridCell cell = this.ListOfCellsToTestForWalkablePath[this.ListOfCellsToTestForWalkablePath.Count - 1];
                    this.ListOfCellsToTestForWalkablePath.RemoveAt(this.ListOfCellsToTestForWalkablePath.Count - 1);

                    if (AppSupportFunctions.FindAStarPathBetweenTiles(AppData.Session.Data.ActiveMapObject.MapAreaRef, AppData.Session.Data.ActiveMapObject,
                        AppData.Session.Data.ActiveMapObject.Position, cell, false, AppData.Session.Data.ActiveMapObject.MovesRemaining, false, ref foundPath) == FunctionResultId.Succesfull)
                    {
                        overlayCount += 1;
                        // A path counts only if its steps, the node count minus one, fit in the
                        // remaining moves; every node on it then becomes walkable. Nodes are
                        // relative to the map area, so the area's X and Y are added.
                        if (foundPath.Count - 1 <= AppData.Session.Data.ActiveMapObject.MovesRemaining)
                        {
                            for (int j = 0; j < foundPath.Count; j++)
                            {
                                GridCell gridCell = new GridCell(map.X + foundPath[j].X, map.Y + foundPath[j].Y);
                                if (!this.WalkableTilesForCharacter.ContainsKey(gridCell))
                                {
                                    this.WalkableTilesForCharacter.Add(gridCell, this.WalkableTilesForCharacter.Count);
                                }
                            }
                        }
                    }
                }

                // Recording the character and cell here keeps the next frame from rebuilding.
                this.LastMapObjectCheckForWalking = character;
                this.LastGridCellCheckedForWalking = character.Position;

                // When the queue is empty, the outline is drawn. The character's own cell is added
                // if any cell is walkable, and each walkable cell gets an edge piece on every side
                // whose neighbour is not walkable. The dictionary is then emptied. The drawn
                // pieces stay in MovementOverlayLayer, which is cleared only when the character or
                // cell changes, so later frames add nothing new.
                if (this.ListOfCellsToTestForWalkablePath.Count == 0)
                {
                    if (WalkableTilesForCharacter.ContainsKey(character.Position) == false)
                    {
                        if (WalkableTilesForCharacter.Count > 0)
                        {
                            WalkableTilesForCharacter.Add(character.Position, WalkableTilesForCharacter.Count);
                        }
                    }

                    int overlayCountIndex = 0;
                    for (int i = 0; i < this.WalkableTilesForCharacter.Keys.Count; i++)
                    {
                        GridCell walkableCell = this.WalkableTilesForCharacter.Keys.ElementAt(i);
                        GridCell left = new GridCell(walkableCell.X - 1, walkableCell.Y);
                        GridCell right = new GridCell(walkableCell.X + 1, walkableCell.Y);
                        GridCell up = new GridCell(walkableCell.X, walkableCell.Y - 1);
                        GridCell down = new GridCell(walkableCell.X, walkableCell.Y + 1);

                        bool leftValid = this.WalkableTilesForCharacter.ContainsKey(left);
                        bool rightValid = this.WalkableTilesForCharacter.ContainsKey(right);
                        bool upValid = this.WalkableTilesForCharacter.ContainsKey(up);
                        bool downValid = this.WalkableTilesForCharacter.ContainsKey(down);

                        if (leftValid && rightValid && upValid && downValid)
                        {
                            continue;
                        }

                        if (!leftValid)
                        {
                            this.MapControl.MovementOverlays[overlayCountIndex].TextureRef = this.MapControl.MovementOverlayTextures;
                            this.MapControl.MovementOverlays[overlayCountIndex].TexCoordX = this.MapControl.MovementOverlayTextureCoordinates[0].X;
                            this.MapControl.MovementOverlays[overlayCountIndex].TexCoordY = this.MapControl.MovementOverlayTextureCoordinates[0].Y;
                            this.MapControl.MovementOverlays[overlayCountIndex].TexCoordZ = this.MapControl.MovementOverlayTextureCoordinates[0].EndX;
                            this.MapControl.MovementOverlays[overlayCountIndex].TexCoordW = this.MapControl.MovementOverlayTextureCoordinates[0].EndY;
                            this.MapControl.MovementOverlays[overlayCountIndex].Visible = true;
                            this.MapControl.MovementOverlays[overlayCountIndex].Opacity = 0.5f;
                            this.MapControl.MovementOverlays[overlayCountIndex].X = walkableCell.X * AppConstants.GridWidth;
                            this.MapControl.MovementOverlays[overlayCountIndex].Y = walkableCell.Y * AppConstants.GridHeight;
                            QuadTreePresentationList.MovementOverlayLayer.Add(this.MapControl.MovementOverlays[overlayCountIndex]);
                            overlayCountIndex += 1;
                        }
                        if (!rightValid)
                        {
                            this.MapControl.MovementOverlays[overlayCountIndex].TextureRef = this.MapControl.MovementOverlayTextures;
                            this.MapControl.MovementOverlays[overlayCountIndex].TexCoordX = this.MapControl.MovementOverlayTextureCoordinates[1].X;
                            this.MapControl.MovementOverlays[overlayCountIndex].TexCoordY = this.MapControl.MovementOverlayTextureCoordinates[1].Y;
                            this.MapControl.MovementOverlays[overlayCountIndex].TexCoordZ = this.MapControl.MovementOverlayTextureCoordinates[1].EndX;
                            this.MapControl.MovementOverlays[overlayCountIndex].TexCoordW = this.MapControl.MovementOverlayTextureCoordinates[1].EndY;
                            this.MapControl.MovementOverlays[overlayCountIndex].Visible = true;
                            this.MapControl.MovementOverlays[overlayCountIndex].Opacity = 0.5f;
                            this.MapControl.MovementOverlays[overlayCountIndex].X = walkableCell.X * AppConstants.GridWidth;
                            this.MapControl.MovementOverlays[overlayCountIndex].Y = walkableCell.Y * AppConstants.GridHeight;
                            QuadTreePresentationList.MovementOverlayLayer.Add(this.MapControl.MovementOverlays[overlayCountIndex]);
                            overlayCountIndex += 1;
                        }
                        if (!upValid)
                        {
                            this.MapControl.MovementOverlays[overlayCountIndex].TextureRef = this.MapControl.MovementOverlayTextures;
                            this.MapControl.MovementOverlays[overlayCountIndex].TexCoordX = this.MapControl.MovementOverlayTextureCoordinates[2].X;
                            this.MapControl.MovementOverlays[overlayCountIndex].TexCoordY = this.MapControl.MovementOverlayTextureCoordinates[2].Y;
                            this.MapControl.MovementOverlays[overlayCountIndex].TexCoordZ = this.MapControl.MovementOverlayTextureCoordinates[2].EndX;
                            this.MapControl.MovementOverlays[overlayCountIndex].TexCoordW = this.MapControl.MovementOverlayTextureCoordinates[2].EndY;
                            this.MapControl.MovementOverlays[overlayCountIndex].Visible = true;
                            this.MapControl.MovementOverlays[overlayCountIndex].Opacity = 0.5f;
                            this.MapControl.MovementOverlays[overlayCountIndex].X = walkableCell.X * AppConstants.GridWidth;
                            this.MapControl.MovementOverlays[overlayCountIndex].Y = walkableCell.Y * AppConstants.GridHeight;
                            QuadTreePresentationList.MovementOverlayLayer.Add(this.MapControl.MovementOverlays[overlayCountIndex]);
                            overlayCountIndex += 1;
                        }
                        if (!downValid)
                        {
                            this.MapControl.MovementOverlays[overlayCountIndex].TextureRef = this.MapControl.MovementOverlayTextures;
                            this.MapControl.MovementOverlays[overlayCountIndex].TexCoordX = this.MapControl.MovementOverlayTextureCoordinates[3].X;
                            this.MapControl.MovementOverlays[overlayCountIndex].TexCoordY = this.MapControl.MovementOverlayTextureCoordinates[3].Y;
                            this.MapControl.MovementOverlays[overlayCountIndex].TexCoordZ = this.MapControl.MovementOverlayTextureCoordinates[3].EndX;
                            this.MapControl.MovementOverlays[overlayCountIndex].TexCoordW = this.MapControl.MovementOverlayTextureCoordinates[3].EndY;
                            this.MapControl.MovementOverlays[overlayCountIndex].Visible = true;
                            this.MapControl.MovementOverlays[overlayCountIndex].Opacity = 0.5f;
                            this.MapControl.MovementOverlays[overlayCountIndex].X = walkableCell.X * AppConstants.GridWidth;
                            this.MapControl.MovementOverlays[overlayCountIndex].Y = walkableCell.Y * AppConstants.GridHeight;
                            QuadTreePresentationList.MovementOverlayLayer.Add(this.MapControl.MovementOverlays[overlayCountIndex]);
                            overlayCountIndex += 1;
                        }
                    }
                    this.WalkableTilesForCharacter.Clear();
                }
            }
            else
            {
                // Without movement feedback, the outline is removed and the cached character is
                // forgotten, so the next eligible frame rebuilds from scratch.
                QuadTreePresentationList.MovementOverlayLayer.Clear();
                this.LastMapObjectCheckForWalking = null;
            }

            Vector2 scrollPosition = App.Singleton.MainPage.GameControl.MapControl.MapScrolling;
            // Draw coordinates of the outline pieces are recomputed every frame from the current
            // scale and screen size.
            for (int i = 0; i < QuadTreePresentationList.MovementOverlayLayer.Count; i++)
            {
                MapobjectPresentator presenter = QuadTreePresentationList.MovementOverlayLayer[i];
                presenter.CalculateFinalDrawCoordinates(scaleFactor, screenWidth, screenHeight);
            }

            // The active object pulses green, or red for a monster, with its alpha following the
            // pulse.
            if (AppData.Session.Data.ActiveMapObject != null)
            {
                Color highlightColor = Color.FromArgb((byte)(this.ActiveUnitAlphaAnimation * 255), 0, 0xFF, 0);
                if (AppData.Session.Data.ActiveMapObject.CharacterType == CharacterTypeId.Monster)
                {
                    highlightColor = Color.FromArgb((byte)(this.ActiveUnitAlphaAnimation * 255), 0xFF, 0, 0);
                }

                this.NewHighlightedMapObjects.Add(
                    new HighlightObjectData()
                    {
                        MapObject = AppData.Session.Data.ActiveMapObject,
                        Color = highlightColor,
                        ShowName = true
                    }
                );
            }

            // Every highlighted presenter gets the same effect instance, whose Color ends as the
            // last entry's. Each presenter's own colour is kept in HighlightedColor. The list is
            // then remembered so it can be removed next frame.
            for (int i = 0; i < this.NewHighlightedMapObjects.Count; i++)
            {
                MapobjectPresentator p = this.NewHighlightedMapObjects[i].MapObject.Presentator;
                this.HighlightEffect.Color = this.NewHighlightedMapObjects[i].Color;
                p.Effect = this.HighlightEffect;
                p.IsHighlighted = true;
                p.HighlightedColor = this.NewHighlightedMapObjects[i].Color;
                this.NewHighlightedMapObjects[i].MapObject.IsNameBarVisible = this.NewHighlightedMapObjects[i].ShowName;
            }
            if (this.NewHighlightedMapObjects.Count > 0)
            {
                this.LastHighlightedMapObjects.AddRange(this.NewHighlightedMapObjects);
            }
        }

        /// <summary>
        /// Recursive flood fill from location over the four side neighbours: up, left, right and
        /// down. Each cell is tested once across the whole fill through cellsTested; blocked cells
        /// are recorded but neither added nor expanded. Neighbours are added even at 0 moves and
        /// recursion stops below 0, so a start with 1 move adds cells up to two steps away. The
        /// stored value is the tested count at the time of adding.
        /// </summary>
        private void TraverseFindWalkableMap(MapArea map, GridCell location, int movesRemaining, List<GridCell> cellsTested)
        {
            if (movesRemaining < 0)
            {
                return;
            }

            GridCell[] cells = new GridCell[] { new GridCell(0, -1), new GridCell(-1, 0), new GridCell(1, 0), new GridCell(0, 1) };

            for (int i = 0; i < cells.Length; i++)
            {
                GridCell newCell = new GridCell(location.X + cells[i].X, location.Y + cells[i].Y);
                if (cellsTested.Contains(newCell))
                {
                    continue;
                }
                cellsTested.Add(newCell);
                if (AppSupportFunctions.IsTilePathBlocked(map, newCell))
                {
                    continue;
                }
                this.WalkableTilesForCharacter.Add(newCell, cellsTested.Count);
                this.TraverseFindWalkableMap(map, newCell, movesRemaining - 1, cellsTested);
            }
        }

        public void ShowTip(string tipMessage)
        {
        }

        /// <summary>
        /// Stacks the visible encyclopedia panels starting at 10 plus the scroll value, each 10
        /// units below the previous panel's bottom. A panel whose top in screen pixels is at or
        /// below the screen height, or whose bottom is above 0, is culled and ignored by the hit
        /// test. While an entry is expanded, the others drop to 0.6 opacity. A pending
        /// NextSelectedExpanedItem is opened once the encyclopedia is visible, and then cleared.
        /// </summary>
        private void UpdatePositionOfEncylcopediaItems()
        {
            float screenHeight = Screen.height;

            int itemsVisible = 0;
            int itemsCulled = 0;
            float offset = 10 + this.EncyclopediaScrollValue;
            for (int i = 0; i < this.StackedEncylcopediaCanvas.Children.Count; i++)
            {
                if (this.StackedEncylcopediaCanvas.Children[i].Visibility == Visibility.Collapsed)
                {
                    continue;
                }
                Canvas.SetTop(this.StackedEncylcopediaCanvas.Children[i], offset * Application.Current.ScaleFactorReverse);
                float top = this.StackedEncylcopediaCanvas.Children[i].Top * Application.Current.ScaleFactor;
                float height = ((FrameworkElement)this.StackedEncylcopediaCanvas.Children[i]).ActualHeight;

                if (top >= screenHeight || top + height < 0)
                {
                    this.StackedEncylcopediaCanvas.Children[i].Culled = true;
                    itemsCulled += 1;
                }
                else
                {
                    this.StackedEncylcopediaCanvas.Children[i].Culled = false;
                    itemsVisible += 1;
                }

                if (this.SelectedExpanedItem == TutorialEncyclopediaId.None)
                {
                    this.StackedEncylcopediaCanvas.Children[i].Opacity = 1;
                }
                else
                {
                    if (this.SelectedExpanedItem == (TutorialEncyclopediaId)((FrameworkElement)this.StackedEncylcopediaCanvas.Children[i]).Tag)
                    {
                        this.StackedEncylcopediaCanvas.Children[i].Opacity = 1;
                    }
                    else
                    {
                        this.StackedEncylcopediaCanvas.Children[i].Opacity = 0.6f;
                    }
                }

                offset += ((FrameworkElement)this.StackedEncylcopediaCanvas.Children[i]).ActualHeight + 10;
            }
            if (this.NextSelectedExpanedItem != TutorialEncyclopediaId.None && ((Grid)this.EncyclopediaGrid.Parent).Visibility == Visibility.Visible)
            {
                this.TrickSelectedExpandedItem(this.NextSelectedExpanedItem);
                this.NextSelectedExpanedItem = TutorialEncyclopediaId.None;
            }
        }

        /// <summary>
        /// Runs the per-frame fades and texts for the panels around the map. Dialogue, time up and
        /// final boss defeat count as a cutscene. Most elements fade at 4 per second toward 0 or 1.
        /// This method also drives the quest border timer, the encyclopedia slide, the cutscene
        /// bars, star rewards, score, gold and the hourglass number.
        /// </summary>
        private void UpdateInterfaceBar(float timeElapsed, float timeElapsedStart)
        {
            bool showCutscene = false;
            if (AppData.Session.State == InGameStateId.Dialogue || AppData.Session.State == InGameStateId.TimeIsUp)
            {
                showCutscene = true;
            }

            if (AppData.Session.State == InGameStateId.FinalBossDefeated)
            {
                showCutscene = true;
            }

            if (AppData.Session.State == InGameStateId.VictoryScreen || AppData.Session.State == InGameStateId.DeathGameOver ||
                AppData.Session.State == InGameStateId.TimeIsUp || AppData.Session.State == InGameStateId.BeginDeathGameOver)
            {
                // The top left info fades out at game end, defeat or time up, taking a quarter
                // second from full.
                this.TopLeftInterfaceInfoGrid.Opacity -= (timeElapsed * 4);
                if (this.TopLeftInterfaceInfoGrid.Opacity <= 0)
                {
                    this.TopLeftInterfaceInfoGrid.Opacity = 0;
                }
            }
            else
            {
                this.TopLeftInterfaceInfoGrid.Opacity += (timeElapsed * 4);
                if (this.TopLeftInterfaceInfoGrid.Opacity >= 1)
                {
                    this.TopLeftInterfaceInfoGrid.Opacity = 1;
                }
            }

            if (AppData.Session.State == InGameStateId.Dialogue || AppData.Session.State == InGameStateId.TimeIsUp)
            {
                this.NewEntryEncyText.Visibility = Visibility.Collapsed;
            }
            else
            {
                // The encyclopedia arrow itself is kept at opacity 0. Only the NEW entry text
                // shows, copying the arrow's visibility, and both follow the bounce horizontally.
                this.EncyclopediaArrow.Margin = new Thickness(-10 + this.AnimationArrowY, this.EncyclopediaArrow.Margin.Top, 0, 0);
                this.EncyclopediaArrow.RotationAngle = 90;
                this.NewEntryEncyText.Margin = new Thickness(-50 + this.AnimationArrowY, this.NewEntryEncyText.Margin.Top, 0, 0);
                this.NewEntryEncyText.Visibility = this.EncyclopediaArrow.Visibility;
                this.EncyclopediaArrow.Opacity = 0;
            }

            if (this.IsQuestingVisible)
            {
                // Counts the quest display time and fades the border in at 2 per second, reaching
                // full after half a second.
                this.QuestTimerVisible += timeElapsed;
                App.Singleton.MainPage.GameControl.QuestBorder.Opacity += (timeElapsed * 2);
                if (App.Singleton.MainPage.GameControl.QuestBorder.Opacity >= 1)
                {
                    App.Singleton.MainPage.GameControl.QuestBorder.Opacity = 1;
                }
                if (this.QuestTimerVisible >= 5)
                {
                    this.IsQuestingVisible = false;
                }
            }
            else
            {
                App.Singleton.MainPage.GameControl.QuestBorder.Opacity -= (timeElapsed * 2);
                if (App.Singleton.MainPage.GameControl.QuestBorder.Opacity <= 0)
                {
                    App.Singleton.MainPage.GameControl.QuestBorder.Opacity = 0;
                    App.Singleton.MainPage.GameControl.QuestBorder.Visibility = Visibility.Collapsed;
                }
            }

            if (AppData.Session.State == InGameStateId.Dialogue || AppData.Session.State == InGameStateId.TimeIsUp || AppData.Session.State == InGameStateId.VictoryScreen ||
                AppData.Session.State == InGameStateId.DeathGameOver || AppData.Session.State == InGameStateId.BeginDeathGameOver)
            {
                App.Singleton.MainPage.GameControl.QuestBorder.Visibility = Visibility.Collapsed;
            }

            this.UpdatePositionOfEncylcopediaItems();
            this.StarRewardScaleAnimator.Update(timeElapsed, timeElapsedStart);

            // After the open animation advances, its value sets the slide and the backdrop alpha.
            // At LerpValue 0.5 on a 400 wide panel, the margin is -200 and the alpha 64; at 0 the
            // whole encyclopedia is collapsed.
            this.EncyclopediaAnimator.Update(timeElapsed, timeElapsedStart);
            ((SolidColorBrush)((Grid)this.EncyclopediaGrid.Parent).Background).Color.A = this.EncyclopediaAnimator.LerpValue * 128;
            this.EncyclopediaGrid.Margin = new Thickness(-this.EncyclopediaGrid.Width * (1 - this.EncyclopediaAnimator.LerpValue), 0, 0, 0);
            if (this.EncyclopediaAnimator.LerpValue <= 0)
            {
                ((Grid)this.EncyclopediaGrid.Parent).Visibility = Visibility.Collapsed;
            }
            else
            {
                ((Grid)this.EncyclopediaGrid.Parent).Visibility = Visibility.Visible;
            }
            if (this.IsEncyclopediaAnimating && AppData.Session.State != InGameStateId.Dialogue && AppData.Session.State != InGameStateId.TimeIsUp)
            {
                this.OpenEncyclopediaIcon.Scale = this.StarScaleAnimator.Scale;
            }

            // Cutscene bars slide at 370 units per second between -50, hidden, and 0, taking about
            // 0.14 seconds, and are collapsed once fully out.
            if (showCutscene)
            {
                this.cutsceneBorder1.Visibility = Visibility.Visible;
                this.cutsceneBorder2.Visibility = Visibility.Visible;

                float offsetTop = this.cutsceneBorder1.Margin.Top + (timeElapsed * 370);
                if (offsetTop >= 0)
                {
                    offsetTop = 0;
                }
                this.cutsceneBorder1.Margin = new Thickness(this.cutsceneBorder1.Margin.Left, offsetTop, this.cutsceneBorder1.Margin.Right, this.cutsceneBorder1.Margin.Bottom);

                float offsetBottom = this.cutsceneBorder2.Margin.Bottom + (timeElapsed * 370);
                if (offsetBottom >= 0)
                {
                    offsetBottom = 0;
                }
                this.cutsceneBorder2.Margin = new Thickness(this.cutsceneBorder2.Margin.Left, this.cutsceneBorder2.Margin.Top, this.cutsceneBorder2.Margin.Right, offsetBottom);

                // Tap to continue shows after the speech has finished typing, pulsing between 0.2
                // and 1 with the active unit animation.
                if (AppData.Session.Data.SpeechStarted && AppData.Session.Data.TextTyper.IsCompleted)
                {
                    this.TapToContinueText.Visibility = Visibility.Visible;
                    this.TapToContinueText.Opacity = AppHelpers.Lerp(0.2f, 1.0f, this.ActiveUnitAlphaAnimation);
                }
                else
                {
                    this.TapToContinueText.Visibility = Visibility.Collapsed;
                }
            }
            else
            {
                float offsetTop = this.cutsceneBorder1.Margin.Top - (timeElapsed * 370);
                if (offsetTop <= -50)
                {
                    offsetTop = -50;
                    this.cutsceneBorder1.Visibility = Visibility.Collapsed;
                }
                this.cutsceneBorder1.Margin = new Thickness(this.cutsceneBorder1.Margin.Left, offsetTop, this.cutsceneBorder1.Margin.Right, this.cutsceneBorder1.Margin.Bottom);

                float offsetBottom = this.cutsceneBorder2.Margin.Bottom - (timeElapsed * 370);
                if (offsetBottom <= -50)
                {
                    offsetBottom = -50;
                    this.cutsceneBorder2.Visibility = Visibility.Collapsed;
                }
                this.cutsceneBorder2.Margin = new Thickness(this.cutsceneBorder2.Margin.Left, this.cutsceneBorder2.Margin.Top, this.cutsceneBorder2.Margin.Right, offsetBottom);
            }

            // The crystal ball scene hides the main interface canvas, the star grids and the
            // scores.
            if (this.CrystalBallScene.Visibility == Visibility.Visible)
            {
                this.NewInterfaceCanvas.Visibility = Visibility.Collapsed;
                this.StarRewardGrid1.Visibility = Visibility.Collapsed;
                this.StarRewardGrid2.Visibility = Visibility.Collapsed;
                this.StarRewardGrid3.Visibility = Visibility.Collapsed;
                this.ScoreTextHeader.Visibility = Visibility.Collapsed;
                this.HighscoreText.Visibility = Visibility.Collapsed;
                this.TotalHighscoreTextHeader.Visibility = Visibility.Collapsed;
                this.TotalhighscoreText.Visibility = Visibility.Collapsed;
            }
            else
            {
                this.NewInterfaceCanvas.Visibility = Visibility.Visible;
                this.StarRewardGrid1.Visibility = Visibility.Visible;
                this.StarRewardGrid2.Visibility = Visibility.Visible;
                this.StarRewardGrid3.Visibility = Visibility.Visible;
                this.ScoreTextHeader.Visibility = Visibility.Visible;
                this.HighscoreText.Visibility = Visibility.Visible;
                this.TotalHighscoreTextHeader.Visibility = Visibility.Visible;
                this.TotalhighscoreText.Visibility = Visibility.Visible;
            }
            
            // One reward star shows per lucky star found, up to three, and only earned stars pulse
            // with the reward animator.
            if (AppData.Session.LuckyStarsFound > 0)
            {
                this.StarRewardGrid1.Children[1].Visibility = Visibility.Visible;
                this.StarRewardGrid1.Scale = this.StarRewardScaleAnimator.Scale;
            }
            else
            {
                this.StarRewardGrid1.Children[1].Visibility = Visibility.Collapsed;
            }
            if (AppData.Session.LuckyStarsFound > 1)
            {
                this.StarRewardGrid2.Children[1].Visibility = Visibility.Visible;
                this.StarRewardGrid2.Scale = this.StarRewardScaleAnimator.Scale;
            }
            else
            {
                this.StarRewardGrid2.Children[1].Visibility = Visibility.Collapsed;
            }
            if (AppData.Session.LuckyStarsFound > 2)
            {
                this.StarRewardGrid3.Children[1].Visibility = Visibility.Visible;
                this.StarRewardGrid3.Scale = this.StarRewardScaleAnimator.Scale;
            }
            else
            {
                this.StarRewardGrid3.Children[1].Visibility = Visibility.Collapsed;
            }

            // The bottom bar fades out during cutscenes, the enemy turn, pause and the end
            // screens.
            if (showCutscene || this.EnemyTurnBorder.Visibility == Visibility.Visible || App.Singleton.MainPage.pauseGrid.Visibility == Visibility.Visible ||
                AppData.Session.State == InGameStateId.VictoryScreen || AppData.Session.State == InGameStateId.DeathGameOver ||
                AppData.Session.State == InGameStateId.BeginDeathGameOver)
            {
                this.BottomInterfacePanel.Opacity -= (timeElapsed * 4);
                if (this.BottomInterfacePanel.Opacity <= 0)
                {
                    this.BottomInterfacePanel.Opacity = 0;
                }
            }
            else
            {
                this.BottomInterfacePanel.Opacity += (timeElapsed * 4);
                if (this.BottomInterfacePanel.Opacity >= 1)
                {
                    this.BottomInterfacePanel.Opacity = 1;
                }
            }
            bool showDialogueImage = false;

            if (this.EnemyTurnBorder.Visibility == Visibility.Visible)
            {
                showDialogueImage = true;
                this.alphaEdgeMonstersTurn.Opacity += (timeElapsed * 4);
                if (this.alphaEdgeMonstersTurn.Opacity >= 1)
                {
                    this.alphaEdgeMonstersTurn.Opacity = 1;
                }
                // While the enemy turn border is visible, the monster turn value swings between
                // 0.4 and 0.6 at 1 per second.
                this.MonsterTurnAlphaAnimation += this.MonsterTurnAlphaAnimationSpeed * timeElapsed;
                if (this.MonsterTurnAlphaAnimation >= 0.6f)
                {
                    this.MonsterTurnAlphaAnimation = 0.6f;
                    this.MonsterTurnAlphaAnimationSpeed = -1;
                }
                else if (this.MonsterTurnAlphaAnimation <= 0.4f)
                {
                    this.MonsterTurnAlphaAnimation = 0.4f;
                    this.MonsterTurnAlphaAnimationSpeed = 1;
                }
            }
            else
            {
                this.alphaEdgeMonstersTurn.Opacity -= (timeElapsed * 2);
                if (this.alphaEdgeMonstersTurn.Opacity <= 0)
                {
                    this.alphaEdgeMonstersTurn.Opacity = 0;
                }
            }

            this.HighscoreText.Text = AppData.Session.Score.ToString();
            // The total shown already includes the current level's score.
            this.TotalhighscoreText.Text = (AppData.Session.TotalScore + AppData.Session.Score).ToString();

            if (showCutscene)
            {
                showDialogueImage = true;
                this.alphaDialogueScreen.Visibility = Visibility.Visible;
                this.alphaDialogueScreen.Opacity += (timeElapsed * 4);
                if (this.alphaDialogueScreen.Opacity >= 1)
                {
                    this.alphaDialogueScreen.Opacity = 1;
                }
            }
            else
            {
                this.alphaDialogueScreen.Opacity -= (timeElapsed * 2);
                if (this.alphaDialogueScreen.Opacity <= 0)
                {
                    this.alphaDialogueScreen.Opacity = 0;
                    this.alphaDialogueScreen.Visibility = Visibility.Collapsed;
                }
            }

            if (showDialogueImage)
            {
                this.AzkallorPortait.Visibility = Visibility.Visible;
                this.AzkallorPortait.Opacity += (timeElapsed * 4);
                if (this.AzkallorPortait.Opacity >= 0.75f)
                {
                    this.AzkallorPortait.Opacity = 0.75f;
                }
            }
            else
            {
                this.AzkallorPortait.Opacity -= (timeElapsed * 4);
                if (this.AzkallorPortait.Opacity <= 0)
                {
                    this.AzkallorPortait.Opacity = 0;
                    this.AzkallorPortait.Visibility = Visibility.Collapsed;
                }
            }

            // The gold text counts toward PartyGold through the counter and shows its integer
            // part.
            this.GoldCounter.NumberNext = AppData.Session.PartyGold;
            this.GoldCounter.Update(timeElapsed, timeElapsedStart);
            this.gameGoldText.Text = ((int)this.GoldCounter.Number).ToString();

            this.AnimatorLoop.Update(timeElapsed, timeElapsedStart);
            this.StarScaleAnimator.Update(timeElapsed, timeElapsedStart);
            this.Star1Full.Scale = this.StarScaleAnimator.Scale;
            this.Star2Full.Scale = this.StarScaleAnimator.Scale;
            this.Star3Full.Scale = this.StarScaleAnimator.Scale;

            int hourglassTime = AppData.Session.MaxTurns - AppData.Session.Turn;

            // The hourglass number stays frozen during cutscenes and the enemy turn, and whenever
            // MaxTurns is 0.
            if (AppData.Session.MaxTurns != 0 && !showCutscene && this.EnemyTurnBorder.Visibility == Visibility.Collapsed)
            {
                this.GameHourglassTimeText.Text = hourglassTime.ToString();
            }

            this.Animator.Update(timeElapsed, timeElapsedStart);

            this.VictoryDefeatAnimator.Update(timeElapsed, timeElapsedStart);
            this.VictoryDefeatMovementAnimator.Update(timeElapsed, timeElapsedStart);

            if (App.Singleton.MainPage.pauseGrid.Visibility == Visibility.Visible)
            {
                this.cutsceneBorder1.Visibility = Visibility.Collapsed;
                this.cutsceneBorder2.Visibility = Visibility.Collapsed;
            }

            // Turn colour: 15 or fewer turns left is red, 16 to 40 is yellow, and more is white. A
            // negative count is red too.
            if (hourglassTime <= 15)
            {
                this.GameHourglassTimeText.Foreground = this.RedBrush;
            }
            else if (hourglassTime <= 40)
            {
                this.GameHourglassTimeText.Foreground = this.YellowBrush;
            }
            else
            {
                this.GameHourglassTimeText.Foreground = this.WhiteBrush;
            }
        }

        /// <summary>
        /// Stores the holder in the border's Tag and shows the holder's image in the child border,
        /// hiding the child when the holder is null. The bitmap is reloaded only when its source
        /// differs from the item image, so repeated calls with the same item do not reload.
        /// </summary>
        private void UpdateBorderFromItemHolder(Border border, ItemHolder itemHolder)
        {
            MapObject hero = AppData.Session.HeroTurnRef;

            border.Tag = itemHolder;
            if (itemHolder == null)
            {
                border.Child.Visibility = Visibility.Collapsed;
            }
            else
            {
                string image = itemHolder.Object.Image;
                border.Child.Visibility = Visibility.Visible;
                ImageBrush iconBrush = (ImageBrush)((Border)border.Child).Background;

                BitmapImage bi = iconBrush.ImageSource;
                if (bi.UriSource == null || bi.UriSource.OriginalString != image)
                {
                    iconBrush.ImageSource = PresentatorHelpers.LoadBitmap(image);
                }
            }
        }

        /// <summary>
        /// While the roller is active, the text advances every half second of total time and wraps
        /// after Nothing: Disarm, Skull, Nothing, Disarm. The index advances before display, so
        /// starting from 0 the first text shown is Skull.
        /// </summary>
        private void UpdateDiceRoller(float timeElapsed, float timeElapsedStart)
        {
            if (AppData.DiceRoller.IsRolling)
            {
                this.DiceRollerBackdrop.Visibility = Visibility.Visible;
                if (timeElapsedStart - this.LastDiceRollTextUpdate > 0.5f)
                {
                    this.LastDiceRollTextUpdate = timeElapsedStart;
                    this.DiceRollStringIndex += 1;
                    if (this.DiceRollStringIndex >= this.DiceRollTexts.Length)
                    {
                        this.DiceRollStringIndex = 0;
                    }
                    this.DiceRollerText.Text = this.DiceRollTexts[this.DiceRollStringIndex];
                }
            }
            else
            {
                this.DiceRollerBackdrop.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Fills the tooltip from the given elements and returns the last one that matched, or null
        /// when there is no turn hero or no match. Inventory and belt icons match through their Tag
        /// of slot, index and holder, and the item is looked up again in the hero's items. The
        /// stand ground and promote leader buttons use fixed texts. When anything matched, the
        /// backdrop is shown with the click hints and button panel collapsed.
        /// </summary>
        private UIElement FilltooltipFromControl(IEnumerable<UIElement> elements)
        {
            UIElement selectedElement = null;
            bool showTooltip = false;

            MapObject hero = AppData.Session.HeroTurnRef;
            if (hero == null)
            {
                return selectedElement;
            }

            List<Border> icons = new List<Border>(this.InventoryIcons);
            //Add the quickbar icons...
            for (int i = 0; i < this.BeltIconsPanel.Children.Count - 1; i++)
            {
                icons.Add(this.BeltIconsPanel.Children[i] as Border);
            }
            this.TooltipChargesText.Visibility = Visibility.Collapsed;
            this.TooltipLeftClick.Visibility = Visibility.Collapsed;
            this.TooltipRightClick.Visibility = Visibility.Collapsed;
            foreach (UIElement element in elements)
            {
                for (int i = 0; i < icons.Count; i++)
                {
                    if (element == icons[i])
                    {
                        if (icons[i].Tag == null)
                        {
                            continue;
                        }
                        this.TooltipTypeText.Visibility = Visibility.Visible;

                        //We know we clicked in an icon, highlight the icon
                        object[] itemInfo = (object[])icons[i].Tag;
                        EquipedSlot slot = (EquipedSlot)itemInfo[0];
                        int slotIndex = (int)itemInfo[1];

                        ItemHolder itemHolder = AppSupportFunctions.FindItem(hero.Items, slot, slotIndex);
                        if (itemHolder == null)
                        {
                            continue;
                        }
                        //We have actually clicked on an element in the inventory that has something.
                        showTooltip = true;
                        this.TooltipHeader.Text = itemHolder.Object.DisplayName;
                        this.TooltipText.Text = itemHolder.Object.Description;
                        ItemComponent equipment = itemHolder.Object.GetComponent<ItemComponent>();
                        SpecialPowerComponent power = itemHolder.Object.GetComponent<SpecialPowerComponent>();
                        if (equipment != null)
                        {
                            this.TooltipTypeText.Text = "Equipment";
                            this.TooltipLeftClick.Text = "Left click to equip";
                            this.TooltipRightClick.Text = "Right click to drop on floor";
                            this.TooltipLeftClick.Visibility = Visibility.Visible;
                            this.TooltipRightClick.Visibility = Visibility.Visible;
                        }
                        else if (power != null)
                        {
                            // Racial powers are labelled as such and get no click hints.
                            if (hero.IsRacial(itemHolder.Object.Id))
                            {
                                this.TooltipTypeText.Text = "Racial Ability";
                            }
                            else
                            {
                                this.TooltipTypeText.Text = "Power";
                                this.TooltipLeftClick.Text = "Left click to use it";
                                this.TooltipRightClick.Text = "Right click to drop on floor";
                                this.TooltipLeftClick.Visibility = Visibility.Visible;
                                this.TooltipRightClick.Visibility = Visibility.Visible;
                            }
                        }
                        selectedElement = element;
                    }
                }
                if (element == this.StandGroundButton)
                {
                    this.TooltipHeader.Text = "Stand Ground";
                    this.TooltipTypeText.Visibility = Visibility.Collapsed;
                    this.TooltipText.Text = "Immediately ends all your current actions for this turn";
                    showTooltip = true;
                    selectedElement = element;
                }
                if (element == this.CharacterSheetButton)
                {
                    this.TooltipHeader.Text = "Promote Leader";
                    this.TooltipTypeText.Visibility = Visibility.Collapsed;
                    this.TooltipText.Text = "Makes the current active hero the new leader of the group.";
                    showTooltip = true;
                    selectedElement = element;
                }
            }
            if (showTooltip)
            {
                this.TooltipBackdrop.Visibility = Visibility.Visible;
                this.TooltipLeftClick.Visibility = Visibility.Collapsed;
                this.TooltipRightClick.Visibility = Visibility.Collapsed;
                this.TooltipButtonPanel.Visibility = Visibility.Collapsed;
            }
            return selectedElement;
        }

        /// <summary>
        /// Runs every frame and collapses the tooltip backdrop.
        /// </summary>
        private void UpdateTooltip(float timeElapsed, float timeElapsedStart)
        {
            this.TooltipBackdrop.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Refreshes each belt slot except the last from the turn hero's belt item with the same
        /// index. A slot is hidden when there is no hero, no item or no image. It shows the grayed
        /// image when the power has no charges and a grayed image exists, and the stack badge
        /// appears only for stacks above 1. The Tag array of slot, index and holder is what the
        /// tooltip and tutorial code read.
        /// </summary>
        private void UpdateSkillButtons(float timeElapsed, float timeElapsedStart)
        {
            MapObject hero = AppData.Session.HeroTurnRef;

            for (int i = 0; i < this.BeltIconsPanel.Children.Count - 1; i++)
            {
                Border icon = this.BeltIconsPanel.Children[i] as Border;
                icon.Visibility = Visibility.Visible;

                if (hero == null)
                {
                    icon.Visibility = Visibility.Collapsed;
                    continue;
                }
                else
                {
                    icon.Visibility = Visibility.Visible;
                    ItemHolder spellHolder = AppSupportFunctions.FindItem(hero.Items, EquipedSlot.Belt, i);
                    if (spellHolder != null)
                    {
                        SpecialPowerComponent pc = spellHolder.Object.GetComponent<SpecialPowerComponent>();

                        string image = spellHolder.Object.Image;
                        icon.Tag = new object[] { spellHolder.Slot, spellHolder.Index, spellHolder };
                        if (image != null)
                        {
                            icon.Visibility = Visibility.Visible;
                            if (pc.Charges <= 0 && spellHolder.Object.ImageGrayed != null)
                            {
                                PresentatorHelpers.LoadImage((ImageBrush)icon.Background, spellHolder.Object.ImageGrayed);
                            }
                            else
                            {
                                PresentatorHelpers.LoadImage((ImageBrush)icon.Background, image);
                            }
                        }
                        else
                        {
                            icon.Visibility = Visibility.Collapsed;
                        }

                        if (spellHolder.Stack <= 1)
                        {
                            icon.Child.Visibility = Visibility.Collapsed;
                        }
                        else
                        {
                            icon.Child.Visibility = Visibility.Visible;
                            TextBlock tb = ((Border)icon.Child).Child as TextBlock;
                            tb.Text = spellHolder.Stack.ToString();
                        }
                    }
                    else
                    {
                        icon.Visibility = Visibility.Collapsed;
                    }
                }
            }
        }

        /// <summary>
        /// Formats an attribute for display. Attack and Defense append their minimum bonus when it
        /// is above 0, so Attack 3 with MinimumAttack 1 reads "3 +1". A value of 0 returns "0"
        /// without the bonus.
        /// </summary>
        private string GetAttributeText(AttributeId id, MapObject hero)
        {
            int result = AppSupportFunctions.GetAttributeValueFromMapObject(id, hero);
            if (result == 0)
            {
                return "0";
            }
            string response = result.ToString();
            if (id == AttributeId.Attack)
            {
                int min = AppSupportFunctions.GetAttributeValueFromMapObject(AttributeId.MinimumAttack, hero);
                if (min > 0)
                {
                    response += " +" + min.ToString();
                }
            }
            else if (id == AttributeId.Defense)
            {
                int min = AppSupportFunctions.GetAttributeValueFromMapObject(AttributeId.MinimumDefense, hero);
                if (min > 0)
                {
                    response += " +" + min.ToString();
                }
            }
            return response;
        }

        private void UpdateShop(float timeElapsed, float timeElapsedStart)
        {
        }

        private void FindwalkableTilesForCharacter(MapObject character)
        {
            this.WalkableTilesForCharacter.Clear();
        }
    }
}
