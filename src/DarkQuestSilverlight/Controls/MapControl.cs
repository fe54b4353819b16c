namespace DarkQuestSilverlight.Controls
{
    using System.Linq;
    using System.Windows.Controls;

    /// <summary>
    /// The map control is a Silverlight control.  That means, behaviors and appearance can be defined
    /// in XAML code.  Additional game code can be applied to the control because it is a C# class
    /// that is the codebehind file for the control.  Game code is used to perform all logical
    /// operations.  XAML code defines the visual appearance for the control.
    /// 
    /// Every Silverlight control is created of several containers.  The highest container is a 'canvas'.  This
    /// container can take on various child containers, such as rectangles, ellipses, button, images, and
    /// many other controls.  Only Canvas, StackPanel, and Grid controls can contain children.  Any other
    /// Silverlight control, such as rectangles, can be inserted as a child.  All controls follow the 
    /// rules of x, y and z ordering.  This means, the x,y determines location of the control.  The
    /// z-order determines how control children or siblings overlap each other.
    /// </summary>
    public class MapControl : UserControl
    {
        #region Constants

        /// <summary>
        /// Radius of the fog containers around the map.
        /// </summary>
        private const int FogBorderRadius = 5;

        #endregion

        #region Layout Elements

        internal Canvas LayoutRoot;
        internal Canvas LayerContainer;
        internal Canvas FloorLayer;
        internal Canvas FloorAtlasLayer;
        internal Canvas MovementOverlayCanvas;
        internal Canvas GroundDebrisLayer;
        internal Canvas WallLayer;
        internal Canvas SpecialLayer;
        internal Canvas SpecialBeforeUnits;
        internal Canvas LootGoldLayer;
        internal Canvas LootLayer;
        internal Image UnitTurnGlowImage;
        internal Canvas UnitsLayer;
        internal Canvas ShieldsLayer;
        internal Canvas WeaponsLayer;
        internal Canvas SpecialAfterUnits;
        internal Canvas EditLayer;
        internal Border SelectionHighlight;
        internal Border GridHighlight;
        internal Border PathEngineVisual0;
        internal Border PathEngineVisual1;
        internal Border PathEngineVisual2;
        internal Border PathEngineVisual3;
        internal Border PathEngineVisual4;
        internal Border PathEngineVisual5;
        internal Border PathEngineVisual6;
        internal Border PathEngineVisual7;
        internal Border PathEngineVisual8;
        internal Border PathEngineVisual9;
        internal Border PathEngineVisual10;
        internal Border PathEngineVisual11;
        internal Border PathEngineVisual12;
        internal Border PathEngineVisual13;
        internal Border PathEngineVisual14;
        internal Border PathEngineVisual15;
        internal Border GridhightTextBorder;
        internal TextBlock GridHighlightText;
        internal Canvas EffectsLayer;
        internal Canvas FogLayer;
        internal Canvas InterfacesLayer;
        internal Canvas UnitInterfaces;
        internal TextBlock textBlock15;
        internal TextBlock textBlock1;
        internal TextBlock textBlock2;
        internal TextBlock textBlock3;
        internal TextBlock textBlock4;
        internal TextBlock textBlock5;
        internal TextBlock textBlock6;
        internal TextBlock textBlock7;
        internal TextBlock textBlock8;
        internal TextBlock textBlock9;
        internal TextBlock textBlock10;
        internal TextBlock textBlock11;
        internal TextBlock textBlock12;
        internal TextBlock textBlock13;
        internal TextBlock textBlock14;
        internal TextBlock textBlock16;
        internal TextBlock textBlock17;
        internal TextBlock textBlock18;
        internal TextBlock textBlock19;
        internal TextBlock textBlock20;
        internal TextBlock textBlock21;
        internal TextBlock textBlock22;
        internal TextBlock textBlock23;
        internal TextBlock textBlock24;
        internal TextBlock textBlock25;
        internal TextBlock textBlock26;
        internal TextBlock textBlock27;
        internal TextBlock textBlock28;
        internal TextBlock textBlock29;
        internal TextBlock textBlock30;
        internal TextBlock textBlock31;
        internal TextBlock textBlock32;
        internal TextBlock textBlock33;
        internal TextBlock textBlock34;
        internal TextBlock textBlock35;
        internal TextBlock textBlock36;
        internal TextBlock textBlock37;
        internal TextBlock textBlock38;
        internal Canvas TextEffectsInterface;
        internal Image ArrowHelper1;
        internal Canvas HealthbarLayer;
        internal TextBlock DebugText;

        private bool _contentLoaded;

        #endregion

        #region Variables

        /// <summary>
        /// Quad tree data structure holding the presentators of the active map area.
        /// </summary>
        public QuadTreePresentationList QuadTreePresentation = new QuadTreePresentationList();

        /// <summary>
        /// For speed purpose, all layer canvases are cached in an indexable array.  This will optimize searching for
        /// a specific layer the control needs.
        /// </summary>
        public Canvas[] CanvasLayers = new Canvas[19];

        /// <summary>
        /// Running scale signal animations.
        /// </summary>
        public System.Collections.Generic.List<ScaleSignalData> ScaleSignalAnimators = new System.Collections.Generic.List<ScaleSignalData>();

        /// <summary>
        /// Running alpha signal animations.
        /// </summary>
        public System.Collections.Generic.List<AlphaSignalData> AlphaSignalAnimators = new System.Collections.Generic.List<AlphaSignalData>();

        /// <summary>
        /// Name/Value pair list of map objects and their active unit interfaces.
        /// </summary>
        public System.Collections.Generic.Dictionary<MapObject, Canvas> UnitInterfaceActivePool = new System.Collections.Generic.Dictionary<MapObject, Canvas>(1000);

        /// <summary>
        /// The game is split into X,Y path maps.  This is a list of "path" maps to determine possible movement
        /// for a specific unit.
        /// </summary>
        public System.Collections.Generic.List<Border> PathEngineVisuals = new System.Collections.Generic.List<Border>();

        /// <summary>
        /// Movement overlay are the Diablo-ish type movement dots showing how much movement a particular unit has
        /// and how much they have used during their turn.
        /// </summary>
        public MapobjectPresentator[] MovementOverlays = new MapobjectPresentator[100];

        /// <summary>
        /// Spell overlay are the highlighted texture squares representing possible areas for casting the spell
        /// type for a selected character.
        /// </summary>
        public MapobjectPresentator[] SpellOverlays = new MapobjectPresentator[150];

        /// <summary>
        /// This is a constant array of movement texture coordinates.  Even though it is constant, it is a performance issue
        /// to regenerate the array on each iteration.  So, it is resolved as a variable.
        /// </summary>
        public TextureCoordinate[] MovementOverlayTextureCoordinates = new TextureCoordinate[4];

        /// <summary>
        /// A right button down state indicator.  This helps to determine if the map should be scrolled
        /// by the user's interaction with the right mouse button.
        /// </summary>
        private bool IsRightButtonDown = false;

        /// <summary>
        /// A left button down state indicator.
        /// </summary>
        public bool IsLeftButtonDown;

        /// <summary>
        /// The position where the left button was pressed.
        /// </summary>
        public Point LeftButtonDownPosition;

        /// <summary>
        /// The current scrolling offset of the map.
        /// </summary>
        public Vector2 MapScrolling;

        /// <summary>
        /// The last pointer position, used to measure how far the map should scroll.
        /// </summary>
        private Vector2 ScrollingMeasure;

        /// <summary>
        /// A list of currently playing animated text effects.
        /// </summary>
        private System.Collections.Generic.List<TextBlock> AnimatedTextEffectsPlaying = new System.Collections.Generic.List<TextBlock>();

        /// <summary>
        /// A pool of animated text.  (Optimization)
        /// </summary>
        private System.Collections.Generic.List<TextBlock> AnimatedTextEffectsPool = new System.Collections.Generic.List<TextBlock>();

        /// <summary>
        /// The current x,y coordinate the mouse is pointing on.  
        /// </summary>
        public GridCell MouseGridPosition;

        /// <summary>
        /// The width of the map the fog containers were last built for.
        /// </summary>
        private int LastFogMapWidth = 0;

        /// <summary>
        /// The height of the map the fog containers were last built for.
        /// </summary>
        private int LastFogMapHeight = 0;

        /// <summary>
        /// An indicator if the user is pressing the space bar to show all unit attributes.  This is useful for
        /// debugging purposes.
        /// </summary>
        public bool IsShowingAllUnitInfo = false;

        /// <summary>
        /// The map starting location as Vector2.
        /// </summary>
        private Vector2 MapLocation;

        /// <summary>
        /// The map dimensions (width and height) as Vector2.
        /// </summary>
        private Vector2 MapDimensions;

        /// <summary>
        /// A given map is split up into areas so that the game can only process what is visible and won't crash
        /// minimum hardware configurations - like the iPhone.  This is the last loaded area (or active area) describing
        /// where on the map it is located.
        /// </summary>
        public MapArea LastMapUpdated = null;

        /// <summary>
        /// The last UI element highlighted under the mouse pointer.  This is stored to have the game
        /// remember the last highlighted state.
        /// </summary>
        public UIElement HighlightedElement = null;

        /// <summary>
        /// Indicates if the mouse when the left button is down, moves.  This is an indicator that the map should be
        /// scrolling and not to render a range movement selection.
        /// </summary>
        public bool HasMouseMovedWhileLeftButtonDown = false;

        /// <summary>
        /// A reaper head presentator for the death cheat mechanism.
        /// </summary>
        public MapobjectPresentator DeathCheatPresentator = null;

        /// <summary>
        /// A decagon shield presentator for the decagon cheat mechanism.
        /// </summary>
        public MapobjectPresentator MagicResistPresentator = null;

        /// <summary>
        /// Movement overlay texture atlas containing the dots.
        /// </summary>
        public object MovementOverlayTextures = null;

        /// <summary>
        /// Spell overlay texture atlas containing the highlighted squares.
        /// </summary>
        public object SpellOverlayTextures = null;

        public bool IsMultipleTouch = false;

        #region Camera Panning

        private Vector2 CameraStartBlendPoint;

        private Vector2 CameraEndBlendPoint;

        public CyroRix.SmoothSinusAnimator CameraSinusAnimator = new CyroRix.SmoothSinusAnimator();

        private bool CameraIsBlending = false;

        private float CameraBlendSpeed = 0f;

        private float CameraBlendDistance = 0f;

        private float CameraDistanceTraveled = 0f;

        #endregion

        #endregion

        #region Methods

        #region Constructors

        public MapControl()
        {
            this.InitializeComponent();

            // Cache all draw layers into an array index table
            this.CanvasLayers[(int)DrawLayerId.FloorTiles] = this.FloorLayer;
            this.CanvasLayers[(int)DrawLayerId.Debris] = this.GroundDebrisLayer;
            this.CanvasLayers[(int)DrawLayerId.FloorAtlas] = this.FloorAtlasLayer;
            this.CanvasLayers[(int)DrawLayerId.SpecialEnvironment] = this.SpecialLayer;
            this.CanvasLayers[(int)DrawLayerId.Units] = this.UnitsLayer;
            this.CanvasLayers[(int)DrawLayerId.DropItemSignal] = this.LootLayer;
            this.CanvasLayers[(int)DrawLayerId.GoldPile] = this.LootGoldLayer;
            this.CanvasLayers[(int)DrawLayerId.EditSelection] = this.EditLayer;
            this.CanvasLayers[(int)DrawLayerId.Fog] = this.FogLayer;
            this.CanvasLayers[(int)DrawLayerId.Effects] = this.EffectsLayer;
            this.CanvasLayers[(int)DrawLayerId.Walls] = this.WallLayer;
            this.CanvasLayers[(int)DrawLayerId.SpecialAfterUnits] = this.SpecialAfterUnits;
            this.CanvasLayers[(int)DrawLayerId.SpecialBeforeUnits] = this.SpecialBeforeUnits;

            // Atlas init
            this.MovementOverlayTextures = PresentatorHelpers.LoadTexture(@"..\Content\Images\pathDotsShared.png");
            this.SpellOverlayTextures = PresentatorHelpers.LoadTexture(@"..\Content\Images\spellDotsShared.png");
            QuadTreePresentationList.DrawLayerAtlas[(int)DrawLayerId.MovementOverlay] = this.MovementOverlayTextures;
            QuadTreePresentationList.DrawLayerAtlas[(int)DrawLayerId.SpellOverlay] = this.SpellOverlayTextures;
            QuadTreePresentationList.DrawLayerAtlas[(int)DrawLayerId.FloorAtlas] = PresentatorHelpers.LoadTexture(@"..\Content\Images\Tilesets\blueGrayDungeonTilesetFloor.png");
            QuadTreePresentationList.DrawLayerAtlas[(int)DrawLayerId.Debris] = PresentatorHelpers.LoadTexture(@"..\Content\Images\Enviroment\debrisShared.png");
            QuadTreePresentationList.DrawLayerAtlas[(int)DrawLayerId.Walls] = PresentatorHelpers.LoadTexture(@"..\Content\Images\Tilesets\blueGrayDungeonTilesetWalls.png");
            QuadTreePresentationList.DrawLayerAtlas[(int)DrawLayerId.GoldPile] = PresentatorHelpers.LoadTexture(@"..\Content\Images\goldCoins.png");
            QuadTreePresentationList.DrawLayerAtlas[(int)DrawLayerId.Editor] = GameScript.Singleton.WhiteTexture;

            // The four coordinates select the quadrants of the shared dots atlas. Entry 3 has its
            // u range reversed from 1 to 0.
            this.MovementOverlayTextureCoordinates[0] = new TextureCoordinate(0, 0, .5f, .5f);
            this.MovementOverlayTextureCoordinates[1] = new TextureCoordinate(.5f, .5f, 1, 1);
            this.MovementOverlayTextureCoordinates[2] = new TextureCoordinate(0, .5f, .5f, 1);
            this.MovementOverlayTextureCoordinates[3] = new TextureCoordinate(.5f, 1, 0, .5f);

            // Create death cheat head
            this.DeathCheatPresentator = new MapobjectPresentator();
            this.DeathCheatPresentator.TextureRef = PresentatorHelpers.LoadTexture(@"..\Content\Images\Special\reaper head.png");
            this.MagicResistPresentator = new MapobjectPresentator();
            this.MagicResistPresentator.TextureRef = PresentatorHelpers.LoadTexture(@"..\Content\Images\Special\sheld.png");

            for (int i = 0; i < this.MovementOverlays.Length; i++)
            {
                this.MovementOverlays[i] = new MapobjectPresentator();
                this.MovementOverlays[i].Width = AppConstants.GridWidth;
                this.MovementOverlays[i].Height = AppConstants.GridHeight;
                this.MovementOverlays[i].Visible = true;
            }

            for (int i = 0; i < this.SpellOverlays.Length; i++)
            {
                this.SpellOverlays[i] = new MapobjectPresentator();
                this.SpellOverlays[i].Width = AppConstants.GridWidth;
                this.SpellOverlays[i].Height = AppConstants.GridHeight;
                this.SpellOverlays[i].Visible = true;
            }

            // Unit interfaces start hidden. They are shown only while listed in
            // UnitInterfaceActivePool.
            for (int i = 0; i < this.UnitInterfaces.Children.Count; i++)
            {
                this.UnitInterfaces.Children[i].Visibility = System.Windows.Visibility.Collapsed;
            }

            this.LayoutRoot.MouseMove += new MouseEventHandler(MapControl_MouseMove);
            this.LayoutRoot.MouseRightButtonDown += new MouseButtonEventHandler(this.FloorLayer_MouseRightButtonDown);
            this.LayoutRoot.MouseRightButtonUp += new MouseButtonEventHandler(this.FloorLayer_MouseRightButtonUp);

            // Path engine visuals
            for (int i = 0; i < 16; i++)
            {
                // This relies on XAML names PathEngineVisual0 to PathEngineVisual15. A missing
                // name leaves null here, and the next line then fails.
                this.PathEngineVisuals.Add((Border)this.FindName("PathEngineVisual" + i));
                this.PathEngineVisuals[i].Visibility = System.Windows.Visibility.Collapsed;
            }

            // Twenty text blocks are pooled up front, which caps the number of floating texts that
            // can play at once.
            for (int i = 0; i < 20; i++)
            {
                TextBlock newTextBlock = new TextBlock();
                newTextBlock.Foreground = new SolidColorBrush(Color.FromArgb(255, 255, 200, 10));
                newTextBlock.FontWeight = FontWeights.Bold;
                newTextBlock.Text = "Test";
                newTextBlock.Effect = new System.Windows.Media.Effects.DropShadowEffect();
                newTextBlock.TextAlignment = TextAlignment.Center;

                Canvas.SetLeft(newTextBlock, AppConstants.GridWidth * 3);
                Canvas.SetTop(newTextBlock, AppConstants.GridHeight * 3);

                this.AnimatedTextEffectsPool.Add(newTextBlock);

                newTextBlock.FontType = EngineFontType.TextEffect;
            }

            // This must run after the overlay arrays and UnitInterfaces exist, because it resizes
            // them.
            this.LoadSettings(AppData.SettingsId);
        }

        /// <summary>
        /// Loads the layout of the control and looks up all named elements.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCode]
        public void InitializeComponent()
        {
            if (this._contentLoaded)
            {
                return;
            }

            this._contentLoaded = true;
            System.Windows.Application.LoadComponent(this, new System.Uri("/DarkQuestSilverlight;component/Controls/MapControl.xaml", System.UriKind.Relative));
            this.LayoutRoot = (Canvas)this.FindName("LayoutRoot");
            this.LayerContainer = (Canvas)this.FindName("LayerContainer");
            this.FloorLayer = (Canvas)this.FindName("FloorLayer");
            this.FloorAtlasLayer = (Canvas)this.FindName("FloorAtlasLayer");
            this.MovementOverlayCanvas = (Canvas)this.FindName("MovementOverlayCanvas");
            this.GroundDebrisLayer = (Canvas)this.FindName("GroundDebrisLayer");
            this.WallLayer = (Canvas)this.FindName("WallLayer");
            this.SpecialLayer = (Canvas)this.FindName("SpecialLayer");
            this.SpecialBeforeUnits = (Canvas)this.FindName("SpecialBeforeUnits");
            this.LootGoldLayer = (Canvas)this.FindName("LootGoldLayer");
            this.LootLayer = (Canvas)this.FindName("LootLayer");
            this.UnitTurnGlowImage = (Image)this.FindName("UnitTurnGlowImage");
            this.UnitsLayer = (Canvas)this.FindName("UnitsLayer");
            this.ShieldsLayer = (Canvas)this.FindName("ShieldsLayer");
            this.WeaponsLayer = (Canvas)this.FindName("WeaponsLayer");
            this.SpecialAfterUnits = (Canvas)this.FindName("SpecialAfterUnits");
            this.EditLayer = (Canvas)this.FindName("EditLayer");
            this.SelectionHighlight = (Border)this.FindName("SelectionHighlight");
            this.GridHighlight = (Border)this.FindName("GridHighlight");
            this.PathEngineVisual0 = (Border)this.FindName("PathEngineVisual0");
            this.PathEngineVisual1 = (Border)this.FindName("PathEngineVisual1");
            this.PathEngineVisual2 = (Border)this.FindName("PathEngineVisual2");
            this.PathEngineVisual3 = (Border)this.FindName("PathEngineVisual3");
            this.PathEngineVisual4 = (Border)this.FindName("PathEngineVisual4");
            this.PathEngineVisual5 = (Border)this.FindName("PathEngineVisual5");
            this.PathEngineVisual6 = (Border)this.FindName("PathEngineVisual6");
            this.PathEngineVisual7 = (Border)this.FindName("PathEngineVisual7");
            this.PathEngineVisual8 = (Border)this.FindName("PathEngineVisual8");
            this.PathEngineVisual9 = (Border)this.FindName("PathEngineVisual9");
            this.PathEngineVisual10 = (Border)this.FindName("PathEngineVisual10");
            this.PathEngineVisual11 = (Border)this.FindName("PathEngineVisual11");
            this.PathEngineVisual12 = (Border)this.FindName("PathEngineVisual12");
            this.PathEngineVisual13 = (Border)this.FindName("PathEngineVisual13");
            this.PathEngineVisual14 = (Border)this.FindName("PathEngineVisual14");
            this.PathEngineVisual15 = (Border)this.FindName("PathEngineVisual15");
            this.GridhightTextBorder = (Border)this.FindName("GridhightTextBorder");
            this.GridHighlightText = (TextBlock)this.FindName("GridHighlightText");
            this.EffectsLayer = (Canvas)this.FindName("EffectsLayer");
            this.FogLayer = (Canvas)this.FindName("FogLayer");
            this.InterfacesLayer = (Canvas)this.FindName("InterfacesLayer");
            this.UnitInterfaces = (Canvas)this.FindName("UnitInterfaces");
            this.textBlock15 = (TextBlock)this.FindName("textBlock15");
            this.textBlock1 = (TextBlock)this.FindName("textBlock1");
            this.textBlock2 = (TextBlock)this.FindName("textBlock2");
            this.textBlock3 = (TextBlock)this.FindName("textBlock3");
            this.textBlock4 = (TextBlock)this.FindName("textBlock4");
            this.textBlock5 = (TextBlock)this.FindName("textBlock5");
            this.textBlock6 = (TextBlock)this.FindName("textBlock6");
            this.textBlock7 = (TextBlock)this.FindName("textBlock7");
            this.textBlock8 = (TextBlock)this.FindName("textBlock8");
            this.textBlock9 = (TextBlock)this.FindName("textBlock9");
            this.textBlock10 = (TextBlock)this.FindName("textBlock10");
            this.textBlock11 = (TextBlock)this.FindName("textBlock11");
            this.textBlock12 = (TextBlock)this.FindName("textBlock12");
            this.textBlock13 = (TextBlock)this.FindName("textBlock13");
            this.textBlock14 = (TextBlock)this.FindName("textBlock14");
            this.textBlock16 = (TextBlock)this.FindName("textBlock16");
            this.textBlock17 = (TextBlock)this.FindName("textBlock17");
            this.textBlock18 = (TextBlock)this.FindName("textBlock18");
            this.textBlock19 = (TextBlock)this.FindName("textBlock19");
            this.textBlock20 = (TextBlock)this.FindName("textBlock20");
            this.textBlock21 = (TextBlock)this.FindName("textBlock21");
            this.textBlock22 = (TextBlock)this.FindName("textBlock22");
            this.textBlock23 = (TextBlock)this.FindName("textBlock23");
            this.textBlock24 = (TextBlock)this.FindName("textBlock24");
            this.textBlock25 = (TextBlock)this.FindName("textBlock25");
            this.textBlock26 = (TextBlock)this.FindName("textBlock26");
            this.textBlock27 = (TextBlock)this.FindName("textBlock27");
            this.textBlock28 = (TextBlock)this.FindName("textBlock28");
            this.textBlock29 = (TextBlock)this.FindName("textBlock29");
            this.textBlock30 = (TextBlock)this.FindName("textBlock30");
            this.textBlock31 = (TextBlock)this.FindName("textBlock31");
            this.textBlock32 = (TextBlock)this.FindName("textBlock32");
            this.textBlock33 = (TextBlock)this.FindName("textBlock33");
            this.textBlock34 = (TextBlock)this.FindName("textBlock34");
            this.textBlock35 = (TextBlock)this.FindName("textBlock35");
            this.textBlock36 = (TextBlock)this.FindName("textBlock36");
            this.textBlock37 = (TextBlock)this.FindName("textBlock37");
            this.textBlock38 = (TextBlock)this.FindName("textBlock38");
            this.TextEffectsInterface = (Canvas)this.FindName("TextEffectsInterface");
            this.ArrowHelper1 = (Image)this.FindName("ArrowHelper1");
            this.HealthbarLayer = (Canvas)this.FindName("HealthbarLayer");
            this.DebugText = (TextBlock)this.FindName("DebugText");
        }

        #endregion

        /// <summary>
        /// Set the resource sizes and presentator scales for PC, iPad, or iPhone style resolutions.
        /// </summary>
        /// <param name="settings">Compatibility hardware selection.</param>
        public void LoadSettings(HardwareSettings settings)
        {
            switch (settings)
            {
                case HardwareSettings.IPad:

                    AppConstants.GridWidth = 72;
                    AppConstants.GridHeight = 72;

                    // iPad uses 72-pixel cells, which gives an interface scale of exactly 1. PC
                    // below uses 70, which gives 70 / 72 ≈ 0.972.
                    AppConstants.InterfaceScaleFactor = AppConstants.GridWidth / 72f;
                    AppConstants.InverseInterfaceScaleFactor = 72f / AppConstants.GridWidth;
                    break;

                case HardwareSettings.IPhone:

                    AppConstants.GridWidth = 92;
                    AppConstants.GridHeight = 92;

                    // iPhone uses a fixed factor of 1.1666666 rather than 92 / 72 ≈ 1.278, so its
                    // interface grows less than its cells do.
                    AppConstants.InterfaceScaleFactor = 1.1666666f;
                    AppConstants.InverseInterfaceScaleFactor = 1f / 1.1666666f;

                    // The arrow is multiplied, not set, so every further iPhone call enlarges it
                    // again.
                    this.ArrowHelper1.Width *= AppConstants.InterfaceScaleFactor;
                    this.ArrowHelper1.Height *= AppConstants.InterfaceScaleFactor;

                    break;

                case HardwareSettings.PC:

                    AppConstants.GridWidth = 70;
                    AppConstants.GridHeight = 70;

                    AppConstants.InterfaceScaleFactor = AppConstants.GridWidth / 72f;
                    AppConstants.InverseInterfaceScaleFactor = 72f / AppConstants.GridWidth;

                    break;
            }

            float scaleFactor = AppConstants.InterfaceScaleFactor;
            for (int i = 0; i < this.MovementOverlays.Length; i++)
            {
                this.MovementOverlays[i].Width = AppConstants.GridWidth;
                this.MovementOverlays[i].Height = AppConstants.GridHeight;
            }

            for (int i = 0; i < this.SpellOverlays.Length; i++)
            {
                this.SpellOverlays[i].Width = AppConstants.GridWidth;
                this.SpellOverlays[i].Height = AppConstants.GridHeight;
            }

            for (int i = 0; i < this.UnitInterfaces.Children.Count; i++)
            {
                Canvas unitInterface = this.UnitInterfaces.Children[i] as Canvas;

                // Each unit interface is expected to hold a level badge, a name tag and an action
                // bar, in that child order, with TextBlocks inside the first two.
                Border levelBadge = unitInterface.Children[0] as Border;
                Border nameTag = unitInterface.Children[1] as Border;
                Border actionBarTag = unitInterface.Children[2] as Border;

                ((TextBlock)levelBadge.Child).FontSize *= scaleFactor;
                ((TextBlock)nameTag.Child).FontSize *= scaleFactor;

                levelBadge.MaxWidth *= scaleFactor;
                nameTag.MaxWidth *= scaleFactor;
            }

            this.GridHighlight.Width = AppConstants.GridWidth;
            this.GridHighlight.Height = AppConstants.GridHeight;
        }

        public void FixResolutionAdjustment()
        {

            if (this.QuadTreePresentation != null &&
                this.QuadTreePresentation.DrawLayers != null)
            {
                for (int i = 0; i < this.QuadTreePresentation.DrawLayers.Length; i++)
                {
                    for (int j = 0; j < this.QuadTreePresentation.DrawLayers[i].Count; j++)
                    {
                        MapobjectPresentator presentator = this.QuadTreePresentation.DrawLayers[i][j];
                        presentator.RenderingHasChanged = true;
                    }
                }
            }
        }

        public void PlayNewTextEffect(string text, GridCell cell, int size)
        {
            float scale = AppConstants.InterfaceScaleFactor;

            // Get the last available TextBlock. While all pooled texts play, no new one starts.
            if (this.AnimatedTextEffectsPool.Count == 0)
            {
                return;
            }
            TextBlock textBlock = this.AnimatedTextEffectsPool[this.AnimatedTextEffectsPool.Count - 1];
            this.AnimatedTextEffectsPool.RemoveAt(this.AnimatedTextEffectsPool.Count - 1);
            textBlock.Text = text;

            // Relocate the text to that location
            float randomDirection = (((float)AppHelpers.Random.NextDouble() * 2f) - 1f) * 70f;
            float offsetY = (float)AppHelpers.Random.NextDouble() * 30;
            Canvas.SetLeft(textBlock, (cell.X * AppConstants.GridWidth) + randomDirection);
            Canvas.SetTop(textBlock, (cell.Y * AppConstants.GridHeight) + offsetY);

            // Set it to full visible
            textBlock.Opacity = 1f;
            textBlock.FontSize = size * scale;

            // Reset parent
            textBlock.Parent = TextEffectsInterface;

            // Add to the redered list
            this.AnimatedTextEffectsPlaying.Add(textBlock);
            this.TextEffectsInterface.Children.Add(textBlock);
        }

        public void PlayNewTextEffect(string text, GridCell cell)
        {
            this.PlayNewTextEffect(text, cell, 20);
        }

        /// <summary>
        /// Rebuilds the presentation quad tree for a newly activated map area.
        /// </summary>
        /// <param name="mapArea">The activated map area containing the map objects to present.</param>
        public void OnMapAreaActivated(MapArea mapArea)
        {
            // Each activation replaces the whole quad tree. The two cheat presentators are
            // re-added to the Effects layer of the new tree.
            this.LastMapUpdated = mapArea;
            this.QuadTreePresentation = new QuadTreePresentationList();
            this.QuadTreePresentation.Build(mapArea.X, mapArea.Y, mapArea.Width, mapArea.Height);
            this.QuadTreePresentation.DrawLayers[(int)DrawLayerId.Effects].Add(this.DeathCheatPresentator);
            this.QuadTreePresentation.DrawLayers[(int)DrawLayerId.Effects].Add(this.MagicResistPresentator);

            for (int i = 0; i < mapArea.MapObjects.Count; i++)
            {
                this.OnCreateMapObject(mapArea.MapObjects[i]);
            }
        }

        /// <summary>
        /// Called when a map object is created and added.
        /// </summary>
        /// <param name="mapObject">The newly created map object to present.</param>
        public void OnCreateMapObject(MapObject mapObject)
        {
            // Editor-only objects get no presentator outside the editor, and their Initialized
            // flag is left untouched.
            if (mapObject.EditorOnly == true && AppData.State != AppState.Editor)
            {
                return;
            }

            MapobjectPresentator presentator = new MapobjectPresentator();
            mapObject.Presentator = presentator;
            presentator.Tag = mapObject;

            float sizeWidth = mapObject.Size.X;
            float sizeHeight = mapObject.Size.Y;

            // A positive RenderSize overrides the logical Size for drawing only, and each axis is
            // checked separately.
            if (mapObject.RenderSize.X > 0)
            {
                sizeWidth = mapObject.RenderSize.X;
            }

            if (mapObject.RenderSize.Y > 0)
            {
                sizeHeight = mapObject.RenderSize.Y;
            }

            presentator.Width = AppConstants.GridWidth * sizeWidth;
            presentator.Height = AppConstants.GridHeight * sizeHeight;

            // The presentator starts fully transparent, so an object is invisible until other code
            // sets its opacity.
            presentator.Opacity = 0f; // Just in case we accidentally create a map object and it wasn't placed on the death players map - or on the session maps

            mapObject.Initialized = true;

            // Register an encyclopedia entry for objects on explored tiles
            if (AppSupportFunctions.IsTileExplored(mapObject.MapAreaRef, mapObject.Position) == true)
            {
                AppSupportFunctions.CheckForEncyclopediaItem(mapObject.EncyclopediaId);
            }

            #region Presentator Hero Data
            // Fix resolution stuff
            float res = System.Windows.Application.Current.ScaleFactor;
            int screenWidth = UnityEngine.Screen.width;
            int screenHeight = UnityEngine.Screen.height;

            // Set up effect lists so we can animate them (only for characters - lower memory footprint)
            if (mapObject.Type == MapObjectType.Character)
            {
                mapObject.SpellIconPresentators = new MapobjectPresentator[4];
                for (int i = 0; i < mapObject.SpellIconPresentators.Length; i++)
                {
                    mapObject.SpellIconPresentators[i] = new MapobjectPresentator();
                    mapObject.SpellIconPresentators[i].TextureRef = PresentatorHelpers.LoadTexture("../Content/Icons/PotionInvulnerable.png");
                    mapObject.SpellIconPresentators[i].Width = AppConstants.GridWidth * .3f;
                    mapObject.SpellIconPresentators[i].Height = AppConstants.GridHeight * .3f;
                    mapObject.SpellIconPresentators[i].Visible = true;
                    mapObject.SpellIconPresentators[i].CalculateFinalDrawCoordinates(res, screenWidth, screenHeight);
                    mapObject.SpellIconPresentators[i].RenderingHasChanged = true;
                }

                // The health bar gets Life + 2 segments. Segment 0 is then resized to 50 by 12 and
                // coloured black.
                int healthMax = AppSupportFunctions.GetAttributeValueFromMapObject(AttributeId.Life, mapObject) + 2;
                mapObject.HealthBarPresentators = new MapobjectPresentator[healthMax];
                for (int i = 0; i < mapObject.HealthBarPresentators.Length; i++)
                {
                    mapObject.HealthBarPresentators[i] = new MapobjectPresentator();
                    mapObject.HealthBarPresentators[i].TextureRef = GameScript.Singleton.WhiteTexture;
                    mapObject.HealthBarPresentators[i].Width = 8f;
                    mapObject.HealthBarPresentators[i].Height = 8f;
                    mapObject.HealthBarPresentators[i].Visible = true;
                    mapObject.HealthBarPresentators[i].CalculateFinalDrawCoordinates(res, screenWidth, screenHeight);
                    mapObject.HealthBarPresentators[i].RenderingHasChanged = true;
                }

                mapObject.HealthBarPresentators[0].Width = 50f;
                mapObject.HealthBarPresentators[0].Height = 12f;
                mapObject.HealthBarPresentators[0].Color = Color.FromArgb(255, 0, 0, 0);
            }

            // Weapons and shields
            if (mapObject.Type == MapObjectType.Character &&
                mapObject.PrimaryWeaponPresentator == null)
            {
                mapObject.PrimaryWeaponPresentator = new MapobjectPresentator();
                mapObject.PrimaryWeaponPresentator.TextureRef = PresentatorHelpers.LoadTexture(mapObject.PrimaryWeapon);
                mapObject.PrimaryWeaponPresentator.Width = AppConstants.GridWidth * 2 * mapObject.Size.X;
                mapObject.PrimaryWeaponPresentator.Height = AppConstants.GridHeight * 2 * mapObject.Size.Y;
                mapObject.PrimaryWeaponPresentator.Visible = true;
                mapObject.PrimaryWeaponPresentator.RotationCenterX = .5f;
                mapObject.PrimaryWeaponPresentator.RotationCenterY = .5f;
                mapObject.PrimaryWeaponPresentator.CalculateFinalDrawCoordinates(res, screenWidth, screenHeight);
                mapObject.PrimaryWeaponPresentator.RenderingHasChanged = true;

                mapObject.PrimaryWeaponAttackPresentator = new MapobjectPresentator();
                mapObject.PrimaryWeaponAttackPresentator.TextureRef = PresentatorHelpers.LoadTexture(mapObject.PrimaryWeaponAttack);
                mapObject.PrimaryWeaponAttackPresentator.Width = AppConstants.GridWidth * 2 * mapObject.Size.X;
                mapObject.PrimaryWeaponAttackPresentator.Height = AppConstants.GridHeight * 2 * mapObject.Size.Y;
                mapObject.PrimaryWeaponAttackPresentator.Visible = false;
                mapObject.PrimaryWeaponAttackPresentator.RotationCenterX = .5f;
                mapObject.PrimaryWeaponAttackPresentator.RotationCenterY = .5f;
                mapObject.PrimaryWeaponAttackPresentator.CalculateFinalDrawCoordinates(res, screenWidth, screenHeight);
                mapObject.PrimaryWeaponAttackPresentator.RenderingHasChanged = true;

                mapObject.PrimaryShieldPresentator = new MapobjectPresentator();
                mapObject.PrimaryShieldPresentator.TextureRef = PresentatorHelpers.LoadTexture(mapObject.PrimaryShield);
                mapObject.PrimaryShieldPresentator.Width = AppConstants.GridWidth * 2 * mapObject.Size.X;
                mapObject.PrimaryShieldPresentator.Height = AppConstants.GridHeight * 2 * mapObject.Size.Y;
                mapObject.PrimaryShieldPresentator.Visible = false;
                mapObject.PrimaryShieldPresentator.RotationCenterX = .5f;
                mapObject.PrimaryShieldPresentator.RotationCenterY = .5f;
                mapObject.PrimaryShieldPresentator.CalculateFinalDrawCoordinates(res, screenWidth, screenHeight);
                mapObject.PrimaryShieldPresentator.RenderingHasChanged = true;
            }

            #endregion

            #region Standard Flow
            presentator.CalculateFinalDrawCoordinates(res, screenWidth, screenHeight);
            presentator.RenderingHasChanged = true;
            this.QuadTreePresentation.Add(presentator);
            #endregion
        }

        /// <summary>
        /// Event handler method used for right button up events.
        /// </summary>
        /// <param name="sender">Object that triggered the event.</param>
        /// <param name="e">Event arguments.</param>
        private void FloorLayer_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;

            this.IsRightButtonDown = false;
        }

        /// <summary>
        /// Event handler method used for right button down events.
        /// </summary>
        /// <param name="sender">Object that triggered the event.</param>
        /// <param name="e">Event arguments.</param>
        private void FloorLayer_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // While GameControl is visible, right clicks are ignored. They are not marked handled,
            // and the scroll state is reset.
            if (System.Windows.App.Singleton.MainPage.GameControl.Visibility == System.Windows.Visibility.Visible)
            {
                this.IsRightButtonDown = false;
                return;
            }

            e.Handled = true;

            // Each right press toggles scrolling. A second press, or the button-up handler, turns
            // it off.
            if (this.IsRightButtonDown == true)
            {
                this.IsRightButtonDown = false;
            }
            else
            {
                this.IsRightButtonDown = true;
            }
        }

        #region Out of bounds fixings

        /// <summary>
        /// Measure if the game's internals are scrolling off the map, this method will correct it
        /// so that the view stays within the map and its fog border.
        /// </summary>
        public void EnsureOutofBounds()
        {
            // Validate we aren't projecting out beyond the map limits
            if (AppData.State != AppState.Editor &&
                AppData.Session != null &&
                this.LastMapUpdated != null)
            {
                float scale = this.LayerContainer.Scale;

                // These are the scroll limits: the map area widened by FogBorderRadius cells on
                // each side, in scaled pixels. Example: X = 0, GridWidth 70, scale 1 gives
                // borderMinLeft = -350, so MapScrolling.X can be at most 350.
                float borderMinLeft = (this.LastMapUpdated.X - FogBorderRadius) * AppConstants.GridWidth * scale;
                float borderMinTop = (this.LastMapUpdated.Y - FogBorderRadius) * AppConstants.GridHeight * scale;

                // Right limit example: Width 20, X 0, GridWidth 70, scale 1 gives 25 * 70 = 1750.
                // With a view 800 wide (after ScaleFactorReverse), borderMaxRight = 950, so
                // MapScrolling.X can go no lower than -950.
                float borderMaxRight = scale * ((this.LastMapUpdated.Width + this.LastMapUpdated.X + FogBorderRadius) * AppConstants.GridWidth) - (this.ActualWidth * System.Windows.Application.Current.ScaleFactorReverse);
                float borderMaxBottom = scale * ((this.LastMapUpdated.Height + this.LastMapUpdated.Y + FogBorderRadius) * AppConstants.GridHeight) -
                    (this.ActualHeight * System.Windows.Application.Current.ScaleFactorReverse);

                // Remove the decimal point, for iPhone resolution's the decimal point actually causes glitches in the fog rendering
                // as actual visibility of the map when the map is completely scrolled off.
                this.MapScrolling.X = (float)System.Math.Round(this.MapScrolling.X, 1);
                this.MapScrolling.Y = (float)System.Math.Round(this.MapScrolling.Y, 1);

                if (this.MapScrolling.X > -borderMinLeft)
                {
                    this.MapScrolling.X = -borderMinLeft;
                }

                if (this.MapScrolling.Y > -borderMinTop)
                {
                    this.MapScrolling.Y = -borderMinTop;
                }

                // The right and bottom checks come after the left and top ones. If the view is
                // larger than the map plus its fog border, these later checks win.
                if (this.MapScrolling.X < -borderMaxRight)
                {
                    this.MapScrolling.X = -borderMaxRight;
                }

                if (this.MapScrolling.Y < -borderMaxBottom)
                {
                    this.MapScrolling.Y = -borderMaxBottom;
                }

                Canvas.SetLeft(this.LayerContainer, this.MapScrolling.X);
                Canvas.SetTop(this.LayerContainer, this.MapScrolling.Y);
            }
        }

        #endregion

        /// <summary>
        /// Mouse movement event.
        /// </summary>
        /// <param name="sender">Object that triggered the event.</param>
        /// <param name="e">Event arguments.</param>
        private void MapControl_MouseMove(object sender, MouseEventArgs e)
        {
            Point point = e.GetPosition(this.LayoutRoot);
            float boundaryCheck = 5;

            if (!(UnityEngine.Application.platform == UnityEngine.RuntimePlatform.OSXPlayer ||
                    UnityEngine.Application.platform == UnityEngine.RuntimePlatform.WindowsPlayer ||
                    UnityEngine.Application.platform == UnityEngine.RuntimePlatform.WindowsEditor))
            {
                boundaryCheck = 15f;
            }

            if (this.IsLeftButtonDown == true)
            {
                // Movement past this threshold on either axis turns a left press into a
                // drag-scroll. The threshold is 5 layout pixels on desktop players and 15
                // everywhere else, to allow for touch jitter.
                if (System.Math.Abs(this.LeftButtonDownPosition.X - point.X) > boundaryCheck ||
                    System.Math.Abs(this.LeftButtonDownPosition.Y - point.Y) > boundaryCheck)
                {
                    this.HasMouseMovedWhileLeftButtonDown = true;
                }
            }

            float res = System.Windows.Application.Current.ScaleFactorReverse;
            float layerScaleX = this.LayerContainer.Scale;
            float layerScaleY = this.LayerContainer.Scale;
            // The pointer is converted with ScaleFactorReverse so that the scroll deltas and the
            // grid lookup use the same units as MapScrolling.
            Vector2 pointAsVector2 = new Vector2(point.X, point.Y) * res;

            // Scrolling measurement
            this.MouseGridPosition =
                AppHelpers.FindMapGridpointFromMouse(pointAsVector2, this.MapScrolling, new Vector2(layerScaleX, layerScaleY));

            bool isDialogue = false;
            if (AppData.Session != null && AppData.Session.State == InGameStateId.Dialogue)
            {
                isDialogue = true;
            }

            // These early returns come after MouseGridPosition has been updated. Paused,
            // enemy-turn and end-of-game screens therefore still track the grid cell, but do not
            // scroll, clamp or move the highlight.
            if (System.Windows.App.Singleton.MainPage.pauseGrid.Visibility == System.Windows.Visibility.Visible)
            {
                return;
            }

            if (System.Windows.App.Singleton.MainPage.GameControl.EnemyTurnBorder.Visibility == System.Windows.Visibility.Visible)
            {
                return;
            }

            if (AppData.Session != null &&
                (AppData.Session.State == InGameStateId.VictoryScreen ||
                    AppData.Session.State == InGameStateId.DeathGameOver ||
                    AppData.Session.State == InGameStateId.BeginDeathGameOver ||
                    AppData.Session.State == InGameStateId.TimeIsUp))
            {
                return;
            }

            // Movement measurement
            if (this.IsRightButtonDown == true || this.HasMouseMovedWhileLeftButtonDown == true)
            {
                // Scrolling is blocked during dialogue and multi-touch, but ScrollingMeasure below
                // is still updated. This keeps the next delta from including movement made while
                // blocked.
                if (isDialogue == false && this.IsMultipleTouch == false)
                {
                    // Disable completely when dialogue is up so we cannot move without pressing the close dialogue button.
                    this.MapScrolling.X += (float)System.Math.Round(pointAsVector2.X - this.ScrollingMeasure.X, 2);
                    this.MapScrolling.Y += (float)System.Math.Round(pointAsVector2.Y - this.ScrollingMeasure.Y, 2);

                    if (AppData.Checkpoint != null)
                    {
                        AppData.Checkpoint.TutorialScrolled = true;
                    }
                }
            }

            this.EnsureOutofBounds();

            // This must be stored after the delta is applied. Storing it earlier would make every
            // delta zero.
            this.ScrollingMeasure = pointAsVector2;

            // Apply to the CanvasLayer
            Canvas.SetLeft(this.GridHighlight, this.MouseGridPosition.X * AppConstants.GridWidth);
            Canvas.SetTop(this.GridHighlight, this.MouseGridPosition.Y * AppConstants.GridHeight);

            // Apply to grid highlight text
            Canvas.SetLeft(this.GridhightTextBorder, (this.MouseGridPosition.X * AppConstants.GridWidth) - (this.GridhightTextBorder.ActualWidth - AppConstants.GridWidth) / 2f);
            Canvas.SetTop(this.GridhightTextBorder, this.MouseGridPosition.Y * AppConstants.GridHeight - this.GridhightTextBorder.ActualHeight);

            // Apply to the main canvas overlay
            Canvas.SetLeft(this.LayerContainer, this.MapScrolling.X);
            Canvas.SetTop(this.LayerContainer, this.MapScrolling.Y);

            this.DebugText.Text = this.MouseGridPosition.ToString();
        }

        /// <summary>
        /// Called when a key is pressed.
        /// </summary>
        /// <param name="key">The key previously pressed.</param>
        public void OnAppKeyDown(Key key)
        {
        }

        /// <summary>
        /// Called when a key is released.
        /// </summary>
        /// <param name="key">The key listed to the released.</param>
        public void OnAppKeyUp(Key key)
        {
        }

        #region Sent animation signals

        /// <summary>
        /// Create a scale signal animator on first found thing to animate at a tile.  The
        /// GameScript will then iterate all updates until scale is reset.
        /// </summary>
        /// <param name="tileLocation">The tile to pop the scale animator.</param>
        /// <param name="heroPerformedClick">The hero that clicked on the tile for error checking.</param>
        public void CreateScaleSignalOnTiles(GridCell tileLocation, MapObject heroPerformedClick)
        {
            // Find all available objects on possible thing to animate.
            MapObject mapObjectToAnimate = null;
            System.Collections.Generic.List<MapObject> mapObjectsOnTile =
                AppSupportFunctions.TilesAt(tileLocation, heroPerformedClick.MapAreaRef);

            // If no tile list comes back, there is nothing to pulse and no animator is created.
            if (mapObjectsOnTile == null)
            {
                return;
            }

            // Priority 1. Characters
            if (mapObjectToAnimate == null)
            {
                for (int i = 0; i < mapObjectsOnTile.Count; i++)
                {
                    if (mapObjectsOnTile[i].IsHidden == true)
                    {
                        continue;
                    }

                    if (mapObjectsOnTile[i].Type == MapObjectType.Character &&
                        mapObjectsOnTile[i].CharacterType == CharacterTypeId.Monster &&
                        mapObjectsOnTile[i].IsDead == false)
                    {
                        mapObjectToAnimate = mapObjectsOnTile[i];
                        break;
                    }
                }
            }

            // Priority 2. Pickups
            if (mapObjectToAnimate == null)
            {
                for (int i = 0; i < mapObjectsOnTile.Count; i++)
                {
                    if (mapObjectsOnTile[i].IsHidden == true)
                    {
                        continue;
                    }

                    if (mapObjectsOnTile[i].Type == MapObjectType.Pickup)
                    {
                        mapObjectToAnimate = mapObjectsOnTile[i];
                        break;
                    }
                }
            }

            // Priority 3. Activate Pickup
            if (mapObjectToAnimate == null)
            {
                for (int i = 0; i < mapObjectsOnTile.Count; i++)
                {
                    if (mapObjectsOnTile[i].IsHidden == true)
                    {
                        continue;
                    }

                    if (mapObjectsOnTile[i].Type == MapObjectType.ActivatePickup)
                    {
                        mapObjectToAnimate = mapObjectsOnTile[i];
                        break;
                    }
                }
            }

            // Priority 4. Teleporters
            if (mapObjectToAnimate == null)
            {
                for (int i = 0; i < mapObjectsOnTile.Count; i++)
                {
                    if (mapObjectsOnTile[i].IsHidden == true)
                    {
                        continue;
                    }

                    if (mapObjectsOnTile[i].Type == MapObjectType.Teleporter)
                    {
                        mapObjectToAnimate = mapObjectsOnTile[i];
                        break;
                    }
                }
            }

            // Priority 5. Search ables
            if (mapObjectToAnimate == null)
            {
                for (int i = 0; i < mapObjectsOnTile.Count; i++)
                {
                    if (mapObjectsOnTile[i].IsHidden == true)
                    {
                        continue;
                    }

                    if (mapObjectsOnTile[i].Type == MapObjectType.Searchable &&
                        mapObjectsOnTile[i].HasSearched == false)
                    {
                        mapObjectToAnimate = mapObjectsOnTile[i];
                        break;
                    }
                }
            }

            // Priority 6. Doors and Chests
            if (mapObjectToAnimate == null)
            {
                for (int i = 0; i < mapObjectsOnTile.Count; i++)
                {
                    if (mapObjectsOnTile[i].IsHidden == true)
                    {
                        continue;
                    }

                    if (mapObjectsOnTile[i].Type == MapObjectType.Door ||
                        mapObjectsOnTile[i].Type == MapObjectType.Chest)
                    {
                        if (mapObjectsOnTile[i].IsOpen == false)
                        {
                            mapObjectToAnimate = mapObjectsOnTile[i];
                            break;
                        }
                    }
                }
            }

            // Priority 7. Breakable treasure
            if (mapObjectToAnimate == null)
            {
                for (int i = 0; i < mapObjectsOnTile.Count; i++)
                {
                    if (mapObjectsOnTile[i].IsHidden == true)
                    {
                        continue;
                    }

                    if (mapObjectsOnTile[i].Type == MapObjectType.BreakableTreasure &&
                        mapObjectsOnTile[i].IsBroken == false)
                    {
                        mapObjectToAnimate = mapObjectsOnTile[i];
                        break;
                    }
                }
            }

            // Priority 8. Triggers and Traps
            if (mapObjectToAnimate == null)
            {
                for (int i = 0; i < mapObjectsOnTile.Count; i++)
                {
                    if (mapObjectsOnTile[i].IsHidden == true)
                    {
                        continue;
                    }

                    if (mapObjectsOnTile[i].Type == MapObjectType.Trigger &&
                        mapObjectsOnTile[i].HasTriggered == false)
                    {
                        mapObjectToAnimate = mapObjectsOnTile[i];
                        break;
                    }
                }
            }

            // This is still part of priority 8. Disarmed traps rank below untriggered triggers.
            if (mapObjectToAnimate == null)
            {
                for (int i = 0; i < mapObjectsOnTile.Count; i++)
                {
                    if (mapObjectsOnTile[i].IsHidden == true)
                    {
                        continue;
                    }

                    if (mapObjectsOnTile[i].Type == MapObjectType.Trap &&
                        mapObjectsOnTile[i].IsDisarmed == true)
                    {
                        mapObjectToAnimate = mapObjectsOnTile[i];
                        break;
                    }
                }
            }

            // Priority 9. Stairs
            if (mapObjectToAnimate == null)
            {
                for (int i = 0; i < mapObjectsOnTile.Count; i++)
                {
                    if (mapObjectsOnTile[i].IsHidden == true)
                    {
                        continue;
                    }

                    if (mapObjectsOnTile[i].Type == MapObjectType.Stairs)
                    {
                        mapObjectToAnimate = mapObjectsOnTile[i];
                        break;
                    }
                }
            }

            // Priority 10. Non selected hero.
            if (mapObjectToAnimate == null)
            {
                for (int i = 0; i < mapObjectsOnTile.Count; i++)
                {
                    if (mapObjectsOnTile[i].IsHidden == true)
                    {
                        continue;
                    }

                    if (mapObjectsOnTile[i].Type == MapObjectType.Character &&
                        mapObjectsOnTile[i].CharacterType == CharacterTypeId.Hero &&
                        mapObjectsOnTile[i].IsDead == false &&
                        mapObjectsOnTile[i].IsExitedDungeon == false)
                    {
                        mapObjectToAnimate = mapObjectsOnTile[i];
                        break;
                    }
                }
            }

            // Priority 11. Trigger drops
            if (mapObjectToAnimate == null)
            {
                for (int i = 0; i < mapObjectsOnTile.Count; i++)
                {
                    if (mapObjectsOnTile[i].IsHidden == true)
                    {
                        continue;
                    }

                    if (mapObjectsOnTile[i].Type == MapObjectType.ItemTrigger)
                    {
                        mapObjectToAnimate = mapObjectsOnTile[i];
                        break;
                    }
                }
            }

            // Priority 12. Walls
            if (mapObjectToAnimate == null)
            {
                for (int i = 0; i < mapObjectsOnTile.Count; i++)
                {
                    if (mapObjectsOnTile[i].IsHidden == true)
                    {
                        continue;
                    }

                    if (mapObjectsOnTile[i].Type == MapObjectType.Wall)
                    {
                        mapObjectToAnimate = mapObjectsOnTile[i];
                        break;
                    }
                }
            }

            // Priority 13. Decor
            if (mapObjectToAnimate == null)
            {
                for (int i = 0; i < mapObjectsOnTile.Count; i++)
                {
                    if (mapObjectsOnTile[i].IsHidden == true)
                    {
                        continue;
                    }

                    // The dungeon entrance decor is excluded and never pulses.
                    if (mapObjectsOnTile[i].Type == MapObjectType.Decor &&
                        mapObjectsOnTile[i].Id != "DungeonStairsEntrance")
                    {
                        mapObjectToAnimate = mapObjectsOnTile[i];
                        break;
                    }
                }
            }

            // Create animator on that object
            if (mapObjectToAnimate != null)
            {
                // Removing and re-adding the presentator moves it to the end of its own draw layer
                // list before the pulse starts. The layer stays the same; only its position in the
                // list changes.
                mapObjectToAnimate.Presentator.DrawLayerRef.Remove(mapObjectToAnimate.Presentator);
                mapObjectToAnimate.Presentator.DrawLayerRef.Add(mapObjectToAnimate.Presentator);
                // This goes through the MapControl held by the main page, not through 'this'. The
                // animator only runs when that instance calls UpdateVisuals.
                System.Windows.App.Singleton.MainPage.GameControl.MapControl.ScaleSignalAnimators.Add(new ScaleSignalData()
                {
                    MapObject = mapObjectToAnimate
                });
            }
        }

        #endregion

        /// <summary>
        /// Primary game loop.  This iterates all game logic and renders graphics to presentators.  The game control will
        /// handle the displaying of all graphical presentators.
        /// </summary>
        /// <param name="timeElapsed">Time elapsed from the last update fire.</param>
        /// <param name="timeElapsedStart">Actual time elapsed from game start.</param>
        public void UpdateVisuals(float timeElapsed, float timeElapsedStart)
        {
            // Camera blending animation
            if (this.CameraIsBlending == true)
            {
                this.CameraSinusAnimator.Update(timeElapsed, timeElapsedStart);
                // The animator's progress is scaled by CameraBlendSpeed. CenterToObject always
                // sets this to 1, so progress reaches 1 at the animator's own pace.
                this.CameraSinusAnimator.LerpValue *= this.CameraBlendSpeed;

                this.MapScrolling.X = AppHelpers.Lerp(this.CameraStartBlendPoint.X, this.CameraEndBlendPoint.X, CameraSinusAnimator.LerpValue);
                this.MapScrolling.Y = AppHelpers.Lerp(this.CameraStartBlendPoint.Y, this.CameraEndBlendPoint.Y, CameraSinusAnimator.LerpValue);

                Canvas.SetLeft(this.LayerContainer, this.MapScrolling.X);
                Canvas.SetTop(this.LayerContainer, this.MapScrolling.Y);

                // Blending stops once progress reaches 1. The clamp below still runs on that last
                // frame, so the final position stays inside the map.
                if (this.CameraSinusAnimator.LerpValue >= 1f)
                {
                    this.CameraIsBlending = false;
                }

                // The lerp can aim outside the allowed range, so the camera is clamped every blend
                // frame and not only at the end.
                this.EnsureOutofBounds();
            }

            // Animate scaling signals
            System.Collections.Generic.List<ScaleSignalData> finishedScaleSignals = new System.Collections.Generic.List<ScaleSignalData>();

            for (int i = 0; i < this.ScaleSignalAnimators.Count; i++)
            {
                // The pulse grows at 2 per second up to 1.13, then shrinks at the same rate back
                // to exactly 1, then ends. From a scale of 1 the pulse lasts about 0.13 seconds.
                float animationScaleEnd = 1.13f;

                if (this.ScaleSignalAnimators[i].IsScalingUp == true)
                {
                    this.ScaleSignalAnimators[i].Scale += (timeElapsed * 2);

                    if (this.ScaleSignalAnimators[i].Scale >= animationScaleEnd)
                    {
                        this.ScaleSignalAnimators[i].Scale = animationScaleEnd;
                        this.ScaleSignalAnimators[i].IsScalingUp = false;
                    }
                }
                else
                {
                    this.ScaleSignalAnimators[i].Scale -= (timeElapsed * 2);

                    if (this.ScaleSignalAnimators[i].Scale <= 1)
                    {
                        this.ScaleSignalAnimators[i].Scale = 1;
                        finishedScaleSignals.Add(this.ScaleSignalAnimators[i]);
                    }
                }

                // The scale is written every frame, including the frame that restores 1, so the
                // object is left at normal size.
                this.ScaleSignalAnimators[i].MapObject.Presentator.Scale = this.ScaleSignalAnimators[i].Scale;
                this.ScaleSignalAnimators[i].MapObject.Presentator.RenderingHasChanged = true;
            }

            for (int i = 0; i < finishedScaleSignals.Count; i++)
            {
                this.ScaleSignalAnimators.Remove(finishedScaleSignals[i]);
            }

            // Animate the alpha signals
            System.Collections.Generic.List<AlphaSignalData> finishedAlphaSignals = new System.Collections.Generic.List<AlphaSignalData>();
            for (int i = 0; i < this.AlphaSignalAnimators.Count; i++)
            {
                this.AlphaSignalAnimators[i].Animator.Update(timeElapsed, timeElapsedStart);
                float opacity = 1f;

                // Even cycles fade opacity from 1 to 0.7 and odd cycles bring it back. Cycle 6
                // matches neither, so it holds at 1 for one more pass.
                if (this.AlphaSignalAnimators[i].Cycle == 0 ||
                    this.AlphaSignalAnimators[i].Cycle == 2 ||
                    this.AlphaSignalAnimators[i].Cycle == 4)
                {
                    opacity = AppHelpers.Lerp(1f, 0.7f, this.AlphaSignalAnimators[i].Animator.LerpValue);
                }
                else
                    if (this.AlphaSignalAnimators[i].Cycle == 1 ||
                        this.AlphaSignalAnimators[i].Cycle == 3 ||
                        this.AlphaSignalAnimators[i].Cycle == 5)
                    {
                        opacity = AppHelpers.Lerp(0.7f, 1f, this.AlphaSignalAnimators[i].Animator.LerpValue);
                    }

                this.AlphaSignalAnimators[i].MapObject.OpacityAnimation = opacity;

                // Finished this alpha set, begin new one, if there are more to do
                if (this.AlphaSignalAnimators[i].Animator.LerpValue >= 1f)
                {
                    this.AlphaSignalAnimators[i].Cycle++;

                    // After seven passes started with Begin(0.13f, 1), the signal ends. Clearing
                    // OpacityAnimation to null hands opacity back to the object's normal value.
                    if (this.AlphaSignalAnimators[i].Cycle >= 7)
                    {
                        finishedAlphaSignals.Add(this.AlphaSignalAnimators[i]);
                        this.AlphaSignalAnimators[i].MapObject.OpacityAnimation = null;
                    }
                    else
                    {
                        this.AlphaSignalAnimators[i].Animator.Begin(0.13f, 1);
                    }
                }
            }

            for (int i = 0; i < finishedAlphaSignals.Count; i++)
            {
                this.AlphaSignalAnimators.Remove(finishedAlphaSignals[i]);
            }

            if (AppData.State == AppState.Editor)
            {
                this.DebugText.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                this.DebugText.Visibility = System.Windows.Visibility.Collapsed;
            }

            // LastMapUpdated must be set before UpdateVisuals runs, because it is read here
            // without a null check.
            this.MapLocation = new Vector2(this.LastMapUpdated.X, this.LastMapUpdated.Y);
            this.MapDimensions = new Vector2(this.LastMapUpdated.Width, this.LastMapUpdated.Height);

            // The layer container is resized to the active area on every frame, so it follows the
            // current GridWidth.
            this.LayerContainer.Width = this.LastMapUpdated.Width * AppConstants.GridWidth;
            this.LayerContainer.Height = this.LastMapUpdated.Height * AppConstants.GridHeight;

            this.UpdateNewAndExistingObjects(this.LastMapUpdated, timeElapsed, timeElapsedStart);
            this.UpdateInterfaces(this.LastMapUpdated, timeElapsed, timeElapsedStart);
            this.UpdateProjectiles(this.LastMapUpdated, timeElapsed, timeElapsedStart);
            this.UpdateMapRegions(this.LastMapUpdated, timeElapsed, timeElapsedStart);
            this.UpdateTextEffects(timeElapsed, timeElapsedStart);
        }

        /// <summary>
        /// Hide all active unit interfaces and clear the pool.
        /// </summary>
        public void ClearMapObjects()
        {
            Canvas[] hideThese = this.UnitInterfaceActivePool.Values.ToArray();
            for (int i = 0; i < hideThese.Length; i++)
            {
                hideThese[i].Visibility = System.Windows.Visibility.Collapsed;
            }

            // Clear the pool list
            this.UnitInterfaceActivePool.Clear();
        }

        /// <summary>
        /// Update hook for dead objects.
        /// </summary>
        /// <param name="map">The map object containing all actual objects.</param>
        /// <param name="timeElapsed">Time elapsed from the last game frame.</param>
        /// <param name="timeElapsedStart">Time elapsed from the start of the game.</param>
        public void UpdateDeadObjects(MapArea map, float timeElapsed, float timeElapsedStart)
        {
        }

        /// <summary>
        /// Measure if a specific map object is anywhere inside the viewable area.
        /// </summary>
        /// <param name="mapObject">The map object to measure.</param>
        /// <returns>True if it is visible, false otherwise.</returns>
        public bool IsInsideViewableArea(MapObject mapObject)
        {
            // Measure the scale that the map is displayed as (zoom)
            float guideScale = this.LayerContainer.Scale;

            return PresentatorHelpers.IsMapObjectOnScreen(mapObject, this.MapScrolling, this.ActualWidth, this.ActualHeight, guideScale);
        }

        /// <summary>
        /// Create an alpha signal.  This makes presentators become more translucent and then back again.
        /// </summary>
        /// <param name="mapObject">The map object to apply this signal to.</param>
        public void SignalAlpha(MapObject mapObject)
        {
            AlphaSignalData data = new AlphaSignalData();
            data.MapObject = mapObject;
            data.Animator.Begin(0.13f, 1);
            this.AlphaSignalAnimators.Add(data);
        }

        /// <summary>
        /// Centers and sets the control scrolling to a specific map object.
        /// </summary>
        /// <param name="mapObject">The map object to center on.</param>
        /// <param name="animationType">How the camera moves to the object.</param>
        public void CenterToObject(MapObject mapObject, CenterAnimationId animationType)
        {
            this.CenterToObject(mapObject.Position, animationType);
        }

        /// <summary>
        /// Centers and sets the control scrolling to a specific map object.
        /// </summary>
        /// <param name="cell">The map cell coordinates to center on.</param>
        /// <param name="animationType">How the camera moves to the cell.</param>
        public void CenterToObject(GridCell cell, CenterAnimationId animationType)
        {
            float res = System.Windows.Application.Current.ScaleFactorReverse;

            // Backup already since this could get called from various game events or task assignment
            if (this.ActualWidth == 0 && this.ActualHeight == 0)
            {
                this.ActualWidth = System.Windows.Application.Current.RootVisual.RestrictedWidth;
                this.ActualHeight = System.Windows.Application.Current.RootVisual.RestrictedHeight;
            }

            // Measure the scale that the map is displayed as (zoom)
            float guideScale = this.LayerContainer.Scale;

            // This centres the cell one cell past its index in screen space. Example: cell.X = 4,
            // GridWidth 70, scale 1, ActualWidth 800, res 1 gives -((5 * 70) - 400) = 50.
            float targetX = -(((cell.X + 1) * (AppConstants.GridWidth * guideScale)) - ((this.ActualWidth * res) / 2));
            float targetY = -(((cell.Y + 1) * (AppConstants.GridHeight * guideScale)) - ((this.ActualHeight * res) / 2));

            this.CameraIsBlending = true;
            if (animationType == CenterAnimationId.Instant)
            {
                this.CameraIsBlending = false;
            }

            if (this.CameraIsBlending == true)
            {
                // Get start and end points
                this.CameraStartBlendPoint = new Vector2(this.MapScrolling.X, this.MapScrolling.Y);
                this.CameraEndBlendPoint = new Vector2(targetX, targetY);

                this.CameraBlendSpeed = 1; // Default speed on normal blend operation
                this.CameraBlendDistance = Vector2.Distance(this.CameraStartBlendPoint, this.CameraEndBlendPoint);
                this.CameraDistanceTraveled = 0;

                float distance = Vector2.Distance(this.CameraStartBlendPoint, this.CameraEndBlendPoint);

                // Short pans are timed as if they covered at least two cells. With GridWidth 70,
                // any distance under 140 counts as 140.
                if (distance <= AppConstants.GridWidth * 2)
                {
                    distance = AppConstants.GridWidth * 2;
                }

                // Set up the animation sequence
                float startTime = 0.8165408f;
                float endTime = 285.78928f;
                // The duration grows linearly with the pan distance, using the fixed ratio
                // startTime / endTime. Doubling the distance doubles finalDuration.
                float distanceScalar = distance / endTime;
                float finalDuration = startTime * distanceScalar;

                // Slow makes the pan 1.9 times as long and Fast makes it 0.6 times as long. Any
                // other non-instant id keeps the base duration.
                if (animationType == CenterAnimationId.Slow)
                {
                    finalDuration *= 1.9f;
                }
                else if (animationType == CenterAnimationId.Fast)
                {
                    finalDuration *= .6f;
                }

                this.CameraSinusAnimator.Begin(finalDuration, 1);
            }
            else
            {
                // An instant jump truncates toward zero to whole pixels. Blended pans keep
                // fractions.
                this.MapScrolling.X = (int)targetX;
                this.MapScrolling.Y = (int)targetY;

                Canvas.SetLeft(this.LayerContainer, this.MapScrolling.X);
                Canvas.SetTop(this.LayerContainer, this.MapScrolling.Y);
            }

            // Clamping always runs after centring, so objects near the map edge end up off-centre
            // instead of showing space past the fog.
            this.EnsureOutofBounds();
        }

        /// <summary>
        /// Measure if a particular map object should have a unit interface or not.
        /// </summary>
        /// <param name="mapObject">Map object to evaluate.</param>
        /// <returns>True if an interface unit is allowed to be added to a map object, false otherwise.</returns>
        public bool ShouldUnitInterfaceBeVisible(MapObject mapObject)
        {
            if (mapObject.Presentator.Culled == true)
            {
                return false;
            }

            if (mapObject.IsHidden == true)
            {
                return false;
            }

            // No unit interfaces are shown in the editor.
            if (AppData.State == AppState.Editor)
            {
                return false;
            }

            if (mapObject.Type == MapObjectType.BreakableTreasure &&
                mapObject.IsBroken == true)
            {
                return false;
            }

            if (mapObject.Type == MapObjectType.Door &&
                mapObject.IsOpen == true)
            {
                return false;
            }

            if (mapObject.Type == MapObjectType.Searchable &&
                mapObject.HasSearched == true)
            {
                return false;
            }

            if (mapObject.Type == MapObjectType.Character)
            {
                if (mapObject.IsDead == true ||
                    mapObject.IsExitedDungeon == true)
                {
                    return false;
                }
            }

            if (mapObject.InteractInfo == null &&
                mapObject.Information == null &&
                mapObject.Type != MapObjectType.BreakableTreasure &&
                mapObject.Type != MapObjectType.Character &&
                mapObject.Type != MapObjectType.Trap &&
                mapObject.Type != MapObjectType.Pickup &&
                mapObject.Type != MapObjectType.Door &&
                mapObject.Type != MapObjectType.Searchable &&
                mapObject.Type != MapObjectType.Chest &&
                mapObject.Type != MapObjectType.Teleporter &&
                mapObject.Type != MapObjectType.Trigger &&
                mapObject.Type != MapObjectType.ActivatePickup)
            {
                return false;
            }

            // If its not in the current map, it shouldn't have a visible unit interface.
            int index = AppHelpers.GetSingleMapRelativeIndex(mapObject);

            // Objects on tiles not currently visible get no interface, unless the map has fog of
            // war disabled.
            if (mapObject.MapAreaRef.TilesVisible[index] == false &&
                mapObject.MapAreaRef.MapRef.FogofWarDisabled == false)
            {
                return false;
            }

            // Measure the scale that the map is displayed as (zoom)
            // This on-screen test multiplies the layer scale by the application ScaleFactor, while
            // IsInsideViewableArea uses the layer scale alone.
            float guideScale = this.LayerContainer.Scale * System.Windows.Application.Current.ScaleFactor;

            if (PresentatorHelpers.IsMapObjectOnScreen(mapObject, this.MapScrolling, this.ActualWidth, this.ActualHeight, guideScale) == false)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Create, update, or destroy unit interfaces.
        /// </summary>
        /// <param name="map">The map object containing all actual objects.</param>
        /// <param name="timeElapsed">Time elapsed from the last game frame.</param>
        /// <param name="timeElapsedStart">Time elapsed from the start of the game.</param>
        private void UpdateInterfaces(MapArea map, float timeElapsed, float timeElapsedStart)
        {
            // Turn off all map objects that are no longer visible
            if (this.UnitInterfaceActivePool.Count > 0)
            {
                // Iterating a copy of the values lets entries be removed from the dictionary
                // inside the loop.
                Canvas[] values = this.UnitInterfaceActivePool.Values.ToArray();
                for (int i = 0; i < values.Length; i++)
                {
                    MapObject ownerMapObject = (MapObject)values[i].Tag;

                    if (this.ShouldUnitInterfaceBeVisible(ownerMapObject) == false)
                    {
                        // The Tag is cleared and the pool entry removed together, which frees the
                        // canvas for reuse.
                        values[i].Tag = null;
                        this.UnitInterfaceActivePool.Remove(ownerMapObject);

                        values[i].Visibility = System.Windows.Visibility.Collapsed;
                    }
                }
            }
        }

        public void CreateProjectile(Projectile projectile)
        {
            projectile.Presentator = new MapobjectPresentator();

            MapobjectPresentator presentator = projectile.Presentator;
            presentator.Tag = projectile;
            presentator.TextureRef = PresentatorHelpers.LoadTexture(@"../Content/Effects/spellBolt.png");

            presentator.Width = AppConstants.GridWidth;
            presentator.Height = AppConstants.GridHeight;

            presentator.Visible = true;

            this.QuadTreePresentation.Add(presentator);

            // The start position is set after the presentator is added to the tree.
            // UpdateProjectiles moves it from then on.
            presentator.X = projectile.StartPosition.X * AppConstants.GridWidth;
            presentator.Y = projectile.StartPosition.Y * AppConstants.GridHeight;
        }

        public void DestroyProjectile(Projectile projectile)
        {
            this.QuadTreePresentation.Remove(projectile.Presentator);
        }

        private void UpdateProjectiles(MapArea map, float timeElapsed, float timeElapsedStart)
        {
            // Get the scale value which will help adjust healthbars, spell icons, etc.
            float res = System.Windows.Application.Current.ScaleFactor;
            int screenWidth = UnityEngine.Screen.width;
            int screenHeight = UnityEngine.Screen.height;

            if (AppData.Session != null)
            {
                for (int i = 0; i < AppData.Session.Data.Projectiles.Count; i++)
                {
                    Projectile projectile = AppData.Session.Data.Projectiles[i];
                    MapobjectPresentator presentator = projectile.Presentator;

                    if (presentator != null)
                    {
                        // Progress is clamped to the range 0 to 1. Before its start time a
                        // projectile sits at StartPosition, and after TimeLength it stays at
                        // EndPosition.
                        double lerpValue = (timeElapsedStart - projectile.TimeCreated) / projectile.TimeLength;

                        AppHelpers.Clamp(ref lerpValue, 0, 1);

                        float startX = projectile.StartPosition.X * AppConstants.GridWidth;
                        float startY = projectile.StartPosition.Y * AppConstants.GridHeight;
                        float endX = projectile.EndPosition.X * AppConstants.GridWidth;
                        float endY = projectile.EndPosition.Y * AppConstants.GridHeight;

                        presentator.X = AppHelpers.Lerp(startX, endX, (float)lerpValue);
                        presentator.Y = AppHelpers.Lerp(startY, endY, (float)lerpValue);

                        presentator.CalculateFinalDrawCoordinates(res, screenWidth, screenHeight);
                    }
                }
            }
        }

        private void UpdateTextEffects(float timeElapsed, float timeElapsedStart)
        {
            System.Collections.Generic.List<TextBlock> cleanup = new System.Collections.Generic.List<TextBlock>();
            for (int i = 0; i < this.AnimatedTextEffectsPlaying.Count; i++)
            {
                // Animate the text upward
                float top = Canvas.GetTop(this.AnimatedTextEffectsPlaying[i]);
                // Text rises 20 pixels per second and loses 1 opacity per second. A text starting
                // at opacity 1 lasts about one second.
                top -= timeElapsed * 20f;

                Canvas.SetTop(this.AnimatedTextEffectsPlaying[i], top);

                // Make it vanish
                this.AnimatedTextEffectsPlaying[i].Opacity -= timeElapsed;

                if (this.AnimatedTextEffectsPlaying[i].Opacity <= 0f)
                {
                    cleanup.Add(this.AnimatedTextEffectsPlaying[i]);
                }
            }

            // Removals are deferred until after the loop so the playing list is not changed while
            // it is indexed. Finished blocks return to the pool for PlayNewTextEffect.
            for (int i = 0; i < cleanup.Count; i++)
            {
                this.AnimatedTextEffectsPlaying.Remove(cleanup[i]);
                this.AnimatedTextEffectsPool.Add(cleanup[i]);
                this.TextEffectsInterface.Children.Remove(cleanup[i]);
            }

            cleanup.Clear();
        }

        /// <summary>
        /// Update any timed map regions.
        /// </summary>
        /// <param name="map">Map object to pull timed map regions from.</param>
        private void UpdateMapRegions(MapArea map, float timeElapsed, float timeElapsedStart)
        {
        }

        /// <summary>
        /// Update for all new, old, and opacity changes on map objects.
        /// </summary>
        /// <param name="map">The map object containing all actual objects.</param>
        /// <param name="timeElapsed">Time elapsed from the last game frame.</param>
        /// <param name="timeElapsedStart">Time elapsed from the start of the game.</param>
        private void UpdateNewAndExistingObjects(MapArea map, float timeElapsed, float timeElapsedStart)
        {
            int screenWidth = UnityEngine.Screen.width;
            int screenHeight = UnityEngine.Screen.height;

            // The cheat presentators are hidden at the start of every frame, so they show only on
            // frames where other code makes them visible again.
            this.DeathCheatPresentator.Visible = false;
            this.MagicResistPresentator.Visible = false;

            // Culling runs on the current scroll offset and the screen size before the update, so
            // the update works on the visible set for this frame.
            this.QuadTreePresentation.Cull(this.MapScrolling.X, this.MapScrolling.Y, screenWidth, screenHeight);
            this.QuadTreePresentation.Update(timeElapsed, timeElapsedStart);
        }

        #endregion
    }
}
