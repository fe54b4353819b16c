/*
 * Runs every full-screen cutscene and the village hub of the game from one Silverlight user
 * control. Each frame UpdateVisuals calls UpdateCutscene, which collapses the screen grids and
 * then shows and fills the one chosen by AppData.Cutscene from session or checkpoint data. In the
 * village, OnLeftButtonUp hit-tests the NPC canvases and calls BeginConversation, which records
 * ConversationId and sets up the talk bubble and three dialog buttons; every button and shop row
 * is routed to OnTextButtonClick, which acts on the sender and the current ConversationId. Shop
 * rows are filled and faded in each frame by UpdateShopItemsForHero, buying and selling pass
 * through PrepareToBuySelectedShopItem or PrepareToSellSelectedShopItem before the confirm button,
 * and the bubble text comes from the shared TextTyper, which Start restarts and UpdateCutscene
 * advances once per frame.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Diagnostics;

using System.Collections;
using DarkQuestSilverlight;
using CyroRix;
using XmlData = System.Windows.XmlData;



namespace DarkQuestSilverlight.Controls
{
    /// <summary>
    /// Of the input callbacks declared here only OnLeftButtonUp has a body, so key presses, mouse
    /// moves, right-button events and left-button presses have no effect.
    /// </summary>
    public class CutsceneControl : UserControl, IUpdateVisuals
    {
        /// <summary>
        /// Element references are resolved by name in InitializeComponent and stay null until it
        /// has run; the constructor uses them straight after calling it. Several methods index into
        /// the Children of these grids and cast the results, so the child order in the XAML is part
        /// of what this code relies on.
        /// </summary>
        internal Grid LayoutRoot;
        internal Grid MissionBriefingScreen;
        internal TextBlock MissionBriefTitle;
        internal TextBlock AdventureText;
        internal TextBlock AdventureText_Copy;
        internal TextBlock SkirmishAcceptMissionText;
        internal TextBlock MissionAcceptCancelButton;
        internal Grid DeathScreenGrid;
        internal TextBlock ReturnMenuFromDeathButton;
        internal TextBlock PlayMapAgainAtDeathButton;
        internal TextBlock AzkalorSpeechText1;
        internal TextBlock AzkalorSpeechText1_Copy2;
        internal Grid ScoreScreen;
        internal TextBlock CharacterName3;
        internal TextBlock MonstersKilledText;
        internal TextBlock TrapsDisarmedText;
        internal TextBlock SecretDoorsFoundText;
        internal TextBlock DoorsOpenedText;
        internal TextBlock SearchablesText;
        internal TextBlock GoldText;
        internal TextBlock PickupItemsText;
        internal TextBlock ObjectsDestroyedText;
        internal TextBlock TurnTookText;
        internal TextBlock CharacterName3_Copy5;
        internal TextBlock MapCompletedText;
        internal TextBlock MonstersKilledText1;
        internal TextBlock TrapsDisarmedText1;
        internal TextBlock SecretDoorsFoundText1;
        internal TextBlock DoorsOpenedText1;
        internal TextBlock HiddenTreasuresText1;
        internal TextBlock HiddenTreasuresText1_Copy;
        internal TextBlock HiddenTreasuresText1_Copy1;
        internal TextBlock HiddenTreasuresText1_Copy2;
        internal TextBlock TurnTookText1;
        internal TextBlock CharacterName3_Copy6;
        internal TextBlock TotalScoreText;
        internal Grid HeroIntroScreen;
        internal Image PaperBackgroundImage;
        internal Border HeroIntroAccepText;
        internal Grid GameIntroScreen;
        internal TextBlock CharacterName3_Copy7;
        internal TextBlock GameIntroAcceptText;
        internal Grid HeroIntroScreen_Copy;
        internal TextBlock CharacterName3_Copy8;
        internal TextBlock ReturnVillageText3;
        internal TextBlock CharacterName3_Copy9;
        internal TextBlock ReturnVillageText3_Copy;
        internal Grid ChooseHeroScreen;
        internal TextBlock CharacterName3_Copy;
        internal TextBlock CharacterName3_Copy2;
        internal StackPanel RegistarHeroList;
        internal TextBlock RegistarCharacter0;
        internal TextBlock RegistarCharacter1;
        internal TextBlock RegistarCharacter2;
        internal TextBlock RegistarCharacter3;
        internal TextBlock RegistarCharacter4;
        internal TextBlock RegistarCharacter5;
        internal Grid StartTutorialScreen;
        internal TextBlock CharacterName3_Copy1;
        internal Grid AfterTutorialScreen;
        internal TextBlock CharacterName3_Copy3;
        internal TextBlock EnterVillageText;
        internal Grid GameCompletedScreen;
        internal TextBlock CharacterName3_Copy4;
        internal Grid DemoFinishedScreen;
        internal Image eldBackground;
        internal Image ExitWindowsDemo;
        internal TextBlock ExitWindowsDemo_Copy2;
        internal Grid VillageScreen;
        internal Image villageBackground;
        internal Image villageBackgroundOutline;
        internal Border VillageShopCanvas;
        internal Border InventoryIconHolder5;
        internal Border InventoryIcon5;
        internal Border InventoryIconHolder7;
        internal Border InventoryIcon7;
        internal Border InventoryIconHolder0;
        internal Border InventoryIcon0;
        internal Border InventoryIconHolder1;
        internal Border InventoryIcon1;
        internal Border InventoryIconHolder2;
        internal Border InventoryIcon2;
        internal Border InventoryIconHolder3;
        internal Border InventoryIcon3;
        internal Border InventoryIconHolder4;
        internal Border InventoryIcon4;
        internal Border InventoryIconHolder6;
        internal Border InventoryIcon6;
        internal Border InventoryIconHolder8;
        internal Border InventoryIcon8;
        internal Border InventoryIconDragDrop;
        internal Border InventoryIconHolder9;
        internal Border InventoryIcon9;
        internal Border InventoryIconHolder10;
        internal Border InventoryIcon10;
        internal Border InventoryIconHolder11;
        internal Border InventoryIcon11;
        internal Border InventoryIconHolder12;
        internal Border InventoryIcon12;
        internal Border InventoryIconHolder13;
        internal Border InventoryIcon13;
        internal Border InventoryIconHolder14;
        internal Border InventoryIcon14;
        internal Border InventoryIconHolder15;
        internal Border InventoryIcon15;
        internal Border InventoryIconHolder16;
        internal Border InventoryIcon16;
        internal Border InventoryIconHolder16_Copy;
        internal Border InventoryIcon27;
        internal Border InventoryIconHolder16_Copy1;
        internal Border InventoryIcon29;
        internal Border InventoryIconHolder16_Copy2;
        internal Border InventoryIcon30;
        internal Border InventoryIconHolder16_Copy3;
        internal Border InventoryIcon31;
        internal Border InventoryIconHolder17;
        internal Border InventoryIcon17;
        internal Border InventoryIconHolder18;
        internal Border InventoryIcon18;
        internal Border InventoryIconHolder19;
        internal Border InventoryIcon19;
        internal Border InventoryIconHolder20;
        internal Border InventoryIcon20;
        internal Border InventoryIconHolder21;
        internal Border InventoryIcon21;
        internal Border InventoryIconHolder22;
        internal Border InventoryIcon22;
        internal Border InventoryIconHolder23;
        internal Border InventoryIcon23;
        internal Border InventoryIconHolder24;
        internal Border InventoryIcon24;
        internal Border InventoryIconHolder24_Copy;
        internal Border InventoryIcon32;
        internal Border InventoryIconHolder24_Copy1;
        internal Border InventoryIcon34;
        internal Border InventoryIconHolder24_Copy2;
        internal Border InventoryIcon35;
        internal Border InventoryIconHolder24_Copy3;
        internal Border InventoryIcon50;
        internal TextBlock VillageShopInterfaceCloseButton;
        internal Border InventoryIcon51_Copy;
        internal Border InventoryIcon51_Copy1;
        internal Border InventoryIcon51_Copy2;
        internal Border InventoryIcon51_Copy3;
        internal Border InventoryIcon51_Copy4;
        internal Border InventoryIcon51_Copy5;
        internal Border InventoryIcon51_Copy6;
        internal Border InventoryIcon51_Copy7;
        internal Border InventoryIcon51_Copy8;
        internal Border InventoryIcon51_Copy9;
        internal TextBlock CharacterName;
        internal TextBlock CharacterDescription;
        internal Canvas VillageSelectStoryNPCCanvas;
        internal Canvas VillageSelectTavernNPCCanvas;
        internal Canvas VillageSelectBlacksmithNPCCanvas;
        internal Canvas VillageSelectSpellsNPCCanvas;
        internal Canvas VillageSelectAlchemistNPCCanvas;
        internal Grid acceptMissionButton;
        internal Grid adviceButton;
        internal Grid cancelMissionButton;
        internal Grid shopingBackgroundFade;
        internal Grid ShopCanvas;
        internal Border SelectedShopCharacterBg;
        internal Border FirstHeroSelectCanvas;
        internal Image shopHero0;
        internal Border SecondHeroSelectCanvas;
        internal Image shopHero1;
        internal Border ThirdHeroSelectCanvas;
        internal Image shopHero2;
        internal StackPanel ShopPanelList;
        internal Border closeShopTextButton;
        internal Border SelectedShopCharacterArrow;
        internal Grid ConfirmPurchaseCanvas;
        internal Grid buySellItemButton;
        internal Grid canceBuySellButton;
        internal Border talkTrianglePointer;
        internal Grid VillageTalkGrid;
        internal TextBlock VillageTalkText;
        internal TextBlock AdventureText_Copy1;
        internal Grid HeroItemsCanvas;
        internal StackPanel HeroItemsStackPanel;
        internal Grid BottomInterfacePanel;
        internal Image mainMenuInterfaceBigBar;
        internal Image mainMenuInterfaceBigBar_Copy;
        internal Border StandGroundButton;
        internal Grid BeltIconsPanel;
        internal Image mainMenuInterfaceSkeleton;
        internal TextBlock gameGoldText;
        internal Image ArrowHelper;
        internal Grid LongDayScreen;
        internal Border LongDayClick;
        internal TextBlock LongDayText;
        /// <summary>
        /// Makes InitializeComponent load the XAML and resolve the fields only once per instance.
        /// </summary>
        private bool _contentLoaded;

        /// <summary>
        /// Word-by-word typing buffers for the ending speech in UpdateCutscene. CurrentWord
        /// collects characters until a separator follows, then it is moved onto CurrentLine, and
        /// TextTyped joins all three buffers.
        /// </summary>
        private string TextTypedSoFar;
        private string CurrentLine;
        private string CurrentWord;
        
        /// <summary>
        /// State of the same ending-speech typing. TextToType holds the full text and
        /// CharacterIndex the next character. IsCompleted is set once the last character is
        /// consumed, and TimeFinished then takes timeElapsedStart. Speed and Scale are reset
        /// whenever a new speech starts.
        /// </summary>
        public string TextToType;
        public float LastTimeTyped;
        public int CharacterIndex;
        public bool IsCompleted;
        public int Speed;
        public float Scale;
        public float TimeFinished;
        public CutscenePhaseId Phase;
        public CutsceneCompletedNextStepId CutsceneCompletedNextStep;
        public string HeroChosenId;
        VillageNpcConversationId ConversationId;
        /// <summary>
        /// Index into AppData.Session.HeroRefs of the hero being shopped for. Clicks on the
        /// portraits set it to 0, 1 or 2, and the shop rows, the buy and sell actions, the belt
        /// icons and the selected-portrait marker all read it.
        /// </summary>
        public int HeroIndexShoping;
        /// <summary>
        /// Set when a tavern rest is paid for. The village branch of UpdateCutscene clears it once
        /// the black screen is fully opaque, then shows the thank-you line and fades back to white.
        /// </summary>
        public bool IsPlayingNightDayEffect;
        /// <summary>
        /// Element the tutorial arrow points at in the current frame; it is set back to None at the
        /// start of every village frame and chosen again.
        /// </summary>
        VillageTutorialPointer TutorialPointer;
        /// <summary>
        /// Opacity of the village outline, pulsing between 0 and 0.8; the speed changes sign at
        /// each end.
        /// </summary>
        float OutlineAlphaAnimation;
        float OutlineAlphaAnimationSpeed;
        /// <summary>
        /// Extra scale for the hero-intro accept button, moving back and forth between 0 and 0.07.
        /// </summary>
        float ButtonScaleAnimationValue;
        float ButtonScaleAnimationSpeed;
        /// <summary>
        /// Shared typewriter for the village talk bubble and the long-day text. Start restarts it
        /// and the end of UpdateCutscene advances it once per frame.
        /// </summary>
        public TextTyper TextTyper = new TextTyper();

        /// <summary>
        /// Shop catalogues, filled once in the constructor from templates. Row i of ShopPanelList
        /// shows entry i of the catalogue for the NPC currently talking.
        /// </summary>
        List<GameObject> BlacksmithShopList = new List<GameObject>();
        List<GameObject> MagicianShopList = new List<GameObject>();
        List<GameObject> AlchemistShopList = new List<GameObject>();
        /// <summary>
        /// Cooldown timer. While it is positive, UpdateVisuals counts it down and holds every shop
        /// row at 0.5 opacity; at exactly 0 it returns to -1, the idle value.
        /// </summary>
        float ShopCooldown = -1.0f;
        
        /// <summary>
        /// Vertical bob of the tutorial arrow, kept between -5 and 5 by reversing the speed at each
        /// bound.
        /// </summary>
        float AnimationArrowY = -5.0f;
        float AnimationArrowSpeed = 40.0f;

        /// <summary>
        /// Normal and hover colours for the dialog button labels, passed to the hover checks in the
        /// village frame.
        /// </summary>
        SolidColorBrush WhiteText = new SolidColorBrush(Color.FromArgb(255, 255, 255, 255));
        SolidColorBrush HighlightText = new SolidColorBrush(Color.FromArgb(255, 255, 200, 0)); 


        
        /// <summary>
        /// Sent to its max end when the bottom interface is hidden and to its min end when a shop
        /// opens; UpdateVisuals advances it every frame.
        /// </summary>
        public SmoothLerpAnimatorMinusToPlus Animator = new SmoothLerpAnimatorMinusToPlus(360);

        /// <summary>
        /// Loads the XAML, then wires every clickable element to OnTextButtonClick (belt icons go
        /// to the sell handler instead), loads the three shop catalogues and applies the device
        /// layout last. The handlers and the scaling use the fields that InitializeComponent sets,
        /// so that call has to come first.
        /// </summary>
        public CutsceneControl()
        {
            this.InitializeComponent();
            // Starts the animator already at its max end, the same state that BeginConversation
            // and the close-shop button request, so it does not animate there at startup.
            Animator.PlayToMax();
            Animator.LerpValue = 1.0f;

            //shop item purchase
            buySellItemButton.Children[0].MouseLeftButtonUp += OnTextButtonClick;
            canceBuySellButton.Children[0].MouseLeftButtonUp += OnTextButtonClick;
            GameIntroAcceptText.MouseLeftButtonUp += OnTextButtonClick;
            HeroIntroAccepText.MouseLeftButtonUp += OnTextButtonClick;
            VillageShopInterfaceCloseButton.MouseLeftButtonUp += OnTextButtonClick;

            // These calls only add the hover underline; MapCompletedText gets no click handler in
            // this constructor, and RegistarHeroList is registered as a whole panel.
            PresentatorFunctions.RegisterForUnderlineMouse(GameIntroAcceptText);
            PresentatorFunctions.RegisterForUnderlineMouse(MapCompletedText);
            PresentatorFunctions.RegisterForUnderlineMouse(RegistarHeroList);
            PresentatorFunctions.RegisterForUnderlineMouse(EnterVillageText);
            PresentatorFunctions.RegisterForUnderlineMouse(SkirmishAcceptMissionText);
            PresentatorFunctions.RegisterForMouseClick(SkirmishAcceptMissionText, OnTextButtonClick);

            // Every hero row on the choose-hero screen gets the shared click handler and the same
            // Tag value.
            for (int i = 0; i < RegistarHeroList.Children.Count; i++)
            {
                RegistarHeroList.Children[i].MouseLeftButtonUp += OnTextButtonClick;
                ((TextBlock)RegistarHeroList.Children[i]).Tag = "Barbarian";
            }
            EnterVillageText.MouseLeftButtonUp += OnTextButtonClick;
            StartTutorialScreen.MouseLeftButtonUp += OnTextButtonClick;
            GameCompletedScreen.MouseLeftButtonUp += OnTextButtonClick;
            // Belt icons are the entry point for selling: a click passes the ItemHolder that
            // UpdateSkillButtons stored in the icon's Tag to PrepareToSellSelectedShopItem.
            for (int i = 0; i < BeltIconsPanel.Children.Count; i++)
            {
                Border border = (Border)BeltIconsPanel.Children[i];
                border.MouseLeftButtonUp += new MouseButtonEventHandler(border_MouseLeftButtonUp);
            }            

            // For the dialog buttons, the first child is registered as the click area, while
            // Children[1] is the label TextBlock that BeginConversation rewrites and the hover
            // checks recolour.
            PresentatorFunctions.RegisterForMouseClick(ExitWindowsDemo, OnTextButtonClick);
            PresentatorFunctions.RegisterForMouseClick(ReturnMenuFromDeathButton, OnTextButtonClick);
            PresentatorFunctions.RegisterForUnderlineMouse(ReturnMenuFromDeathButton);
            PresentatorFunctions.RegisterForMouseClick(PlayMapAgainAtDeathButton, OnTextButtonClick);
            PresentatorFunctions.RegisterForMouseClick(MissionAcceptCancelButton, OnTextButtonClick);
            PresentatorFunctions.RegisterForMouseClick(acceptMissionButton.Children[0], OnTextButtonClick);
            PresentatorFunctions.RegisterForMouseClick(cancelMissionButton.Children[0], OnTextButtonClick);
            PresentatorFunctions.RegisterForMouseClick(adviceButton.Children[0], OnTextButtonClick);
            PresentatorFunctions.RegisterForMouseClick(closeShopTextButton, OnTextButtonClick);
            PresentatorFunctions.RegisterForMouseClick(shopHero0, OnTextButtonClick);
            PresentatorFunctions.RegisterForMouseClick(shopHero1, OnTextButtonClick);
            PresentatorFunctions.RegisterForMouseClick(shopHero2, OnTextButtonClick);
            PresentatorFunctions.RegisterForMouseClick(LongDayClick, OnTextButtonClick);

            // Each shop row Grid is its own click target; the last branch of OnTextButtonClick
            // finds the row that was hit by comparing sender with each row.
            for (int i = 0; i < ShopPanelList.Children.Count; i++)
            {
                Grid grid = ShopPanelList.Children[i] as Grid;
                grid.MouseLeftButtonUp += OnTextButtonClick;
            }
            // In the hero items list the click target is the icon Border, whose Tag
            // FillHeroItemListFromHero sets to an ItemHolder.
            for (int i = 0; i < HeroItemsStackPanel.Children.Count; i++)
            {
                Grid grid = HeroItemsStackPanel.Children[i] as Grid;
                Border border = grid.Children[0] as Border;
                border.MouseLeftButtonUp += OnTextButtonClick;
            }            
            // The catalogues load before LoadSettings, and the order of ids in each template
            // decides the row order in its shop.
            LoadShopList("BlacksmithEquipmentList", BlacksmithShopList);
            LoadShopList("AlchemistShopList", AlchemistShopList);
            LoadShopList("MagicianPowersList", MagicianShopList);
            // Layout scaling multiplies sizes in place, so it runs once here; a second call would
            // scale everything again.
            LoadSettings(AppData.SettingsId);
        }

        /// <summary>
        /// Loads the control's XAML and binds each named element to its field; the _contentLoaded
        /// flag makes a second call return at once. Each cast throws InvalidCastException if the
        /// element in the XAML has another type, and FindName gives null for a name the XAML lacks.
        /// </summary>
        [DebuggerNonUserCode]
        public void InitializeComponent()
        {
            if (_contentLoaded)
            {
                return;
            }
            _contentLoaded = true;
            Application.LoadComponent(this, new Uri("/DarkQuestSilverlight;component/Controls/CutsceneControl.xaml", UriKind.Relative));
            LayoutRoot = (Grid)FindName("LayoutRoot");
            MissionBriefingScreen = (Grid)FindName("MissionBriefingScreen");
            MissionBriefTitle = (TextBlock)FindName("MissionBriefTitle");
            AdventureText = (TextBlock)FindName("AdventureText");
            AdventureText_Copy = (TextBlock)FindName("AdventureText_Copy");
            SkirmishAcceptMissionText = (TextBlock)FindName("SkirmishAcceptMissionText");
            MissionAcceptCancelButton = (TextBlock)FindName("MissionAcceptCancelButton");
            DeathScreenGrid = (Grid)FindName("DeathScreenGrid");
            ReturnMenuFromDeathButton = (TextBlock)FindName("ReturnMenuFromDeathButton");
            PlayMapAgainAtDeathButton = (TextBlock)FindName("PlayMapAgainAtDeathButton");
            AzkalorSpeechText1 = (TextBlock)FindName("AzkalorSpeechText1");
            AzkalorSpeechText1_Copy2 = (TextBlock)FindName("AzkalorSpeechText1_Copy2");
            ScoreScreen = (Grid)FindName("ScoreScreen");
            CharacterName3 = (TextBlock)FindName("CharacterName3");
            MonstersKilledText = (TextBlock)FindName("MonstersKilledText");
            TrapsDisarmedText = (TextBlock)FindName("TrapsDisarmedText");
            SecretDoorsFoundText = (TextBlock)FindName("SecretDoorsFoundText");
            DoorsOpenedText = (TextBlock)FindName("DoorsOpenedText");
            SearchablesText = (TextBlock)FindName("SearchablesText");
            GoldText = (TextBlock)FindName("GoldText");
            PickupItemsText = (TextBlock)FindName("PickupItemsText");
            ObjectsDestroyedText = (TextBlock)FindName("ObjectsDestroyedText");
            TurnTookText = (TextBlock)FindName("TurnTookText");
            CharacterName3_Copy5 = (TextBlock)FindName("CharacterName3_Copy5");
            MapCompletedText = (TextBlock)FindName("MapCompletedText");
            MonstersKilledText1 = (TextBlock)FindName("MonstersKilledText1");
            TrapsDisarmedText1 = (TextBlock)FindName("TrapsDisarmedText1");
            SecretDoorsFoundText1 = (TextBlock)FindName("SecretDoorsFoundText1");
            DoorsOpenedText1 = (TextBlock)FindName("DoorsOpenedText1");
            HiddenTreasuresText1 = (TextBlock)FindName("HiddenTreasuresText1");
            HiddenTreasuresText1_Copy = (TextBlock)FindName("HiddenTreasuresText1_Copy");
            HiddenTreasuresText1_Copy1 = (TextBlock)FindName("HiddenTreasuresText1_Copy1");
            HiddenTreasuresText1_Copy2 = (TextBlock)FindName("HiddenTreasuresText1_Copy2");
            TurnTookText1 = (TextBlock)FindName("TurnTookText1");
            CharacterName3_Copy6 = (TextBlock)FindName("CharacterName3_Copy6");
            TotalScoreText = (TextBlock)FindName("TotalScoreText");
            HeroIntroScreen = (Grid)FindName("HeroIntroScreen");
            PaperBackgroundImage = (Image)FindName("PaperBackgroundImage");
            HeroIntroAccepText = (Border)FindName("HeroIntroAccepText");
            GameIntroScreen = (Grid)FindName("GameIntroScreen");
            CharacterName3_Copy7 = (TextBlock)FindName("CharacterName3_Copy7");
            GameIntroAcceptText = (TextBlock)FindName("GameIntroAcceptText");
            HeroIntroScreen_Copy = (Grid)FindName("HeroIntroScreen_Copy");
            CharacterName3_Copy8 = (TextBlock)FindName("CharacterName3_Copy8");
            ReturnVillageText3 = (TextBlock)FindName("ReturnVillageText3");
            CharacterName3_Copy9 = (TextBlock)FindName("CharacterName3_Copy9");
            ReturnVillageText3_Copy = (TextBlock)FindName("ReturnVillageText3_Copy");
            ChooseHeroScreen = (Grid)FindName("ChooseHeroScreen");
            CharacterName3_Copy = (TextBlock)FindName("CharacterName3_Copy");
            CharacterName3_Copy2 = (TextBlock)FindName("CharacterName3_Copy2");
            RegistarHeroList = (StackPanel)FindName("RegistarHeroList");
            RegistarCharacter0 = (TextBlock)FindName("RegistarCharacter0");
            RegistarCharacter1 = (TextBlock)FindName("RegistarCharacter1");
            RegistarCharacter2 = (TextBlock)FindName("RegistarCharacter2");
            RegistarCharacter3 = (TextBlock)FindName("RegistarCharacter3");
            RegistarCharacter4 = (TextBlock)FindName("RegistarCharacter4");
            RegistarCharacter5 = (TextBlock)FindName("RegistarCharacter5");
            StartTutorialScreen = (Grid)FindName("StartTutorialScreen");
            CharacterName3_Copy1 = (TextBlock)FindName("CharacterName3_Copy1");
            AfterTutorialScreen = (Grid)FindName("AfterTutorialScreen");
            CharacterName3_Copy3 = (TextBlock)FindName("CharacterName3_Copy3");
            EnterVillageText = (TextBlock)FindName("EnterVillageText");
            GameCompletedScreen = (Grid)FindName("GameCompletedScreen");
            CharacterName3_Copy4 = (TextBlock)FindName("CharacterName3_Copy4");
            DemoFinishedScreen = (Grid)FindName("DemoFinishedScreen");
            eldBackground = (Image)FindName("eldBackground");
            ExitWindowsDemo = (Image)FindName("ExitWindowsDemo");
            ExitWindowsDemo_Copy2 = (TextBlock)FindName("ExitWindowsDemo_Copy2");
            VillageScreen = (Grid)FindName("VillageScreen");
            villageBackground = (Image)FindName("villageBackground");
            villageBackgroundOutline = (Image)FindName("villageBackgroundOutline");
            VillageShopCanvas = (Border)FindName("VillageShopCanvas");
            InventoryIconHolder5 = (Border)FindName("InventoryIconHolder5");
            InventoryIcon5 = (Border)FindName("InventoryIcon5");
            InventoryIconHolder7 = (Border)FindName("InventoryIconHolder7");
            InventoryIcon7 = (Border)FindName("InventoryIcon7");
            InventoryIconHolder0 = (Border)FindName("InventoryIconHolder0");
            InventoryIcon0 = (Border)FindName("InventoryIcon0");
            InventoryIconHolder1 = (Border)FindName("InventoryIconHolder1");
            InventoryIcon1 = (Border)FindName("InventoryIcon1");
            InventoryIconHolder2 = (Border)FindName("InventoryIconHolder2");
            InventoryIcon2 = (Border)FindName("InventoryIcon2");
            InventoryIconHolder3 = (Border)FindName("InventoryIconHolder3");
            InventoryIcon3 = (Border)FindName("InventoryIcon3");
            InventoryIconHolder4 = (Border)FindName("InventoryIconHolder4");
            InventoryIcon4 = (Border)FindName("InventoryIcon4");
            InventoryIconHolder6 = (Border)FindName("InventoryIconHolder6");
            InventoryIcon6 = (Border)FindName("InventoryIcon6");
            InventoryIconHolder8 = (Border)FindName("InventoryIconHolder8");
            InventoryIcon8 = (Border)FindName("InventoryIcon8");
            InventoryIconDragDrop = (Border)FindName("InventoryIconDragDrop");
            InventoryIconHolder9 = (Border)FindName("InventoryIconHolder9");
            InventoryIcon9 = (Border)FindName("InventoryIcon9");
            InventoryIconHolder10 = (Border)FindName("InventoryIconHolder10");
            InventoryIcon10 = (Border)FindName("InventoryIcon10");
            InventoryIconHolder11 = (Border)FindName("InventoryIconHolder11");
            InventoryIcon11 = (Border)FindName("InventoryIcon11");
            InventoryIconHolder12 = (Border)FindName("InventoryIconHolder12");
            InventoryIcon12 = (Border)FindName("InventoryIcon12");
            InventoryIconHolder13 = (Border)FindName("InventoryIconHolder13");
            InventoryIcon13 = (Border)FindName("InventoryIcon13");
            InventoryIconHolder14 = (Border)FindName("InventoryIconHolder14");
            InventoryIcon14 = (Border)FindName("InventoryIcon14");
            InventoryIconHolder15 = (Border)FindName("InventoryIconHolder15");
            InventoryIcon15 = (Border)FindName("InventoryIcon15");
            InventoryIconHolder16 = (Border)FindName("InventoryIconHolder16");
            InventoryIcon16 = (Border)FindName("InventoryIcon16");
            InventoryIconHolder16_Copy = (Border)FindName("InventoryIconHolder16_Copy");
            InventoryIcon27 = (Border)FindName("InventoryIcon27");
            InventoryIconHolder16_Copy1 = (Border)FindName("InventoryIconHolder16_Copy1");
            InventoryIcon29 = (Border)FindName("InventoryIcon29");
            InventoryIconHolder16_Copy2 = (Border)FindName("InventoryIconHolder16_Copy2");
            InventoryIcon30 = (Border)FindName("InventoryIcon30");
            InventoryIconHolder16_Copy3 = (Border)FindName("InventoryIconHolder16_Copy3");
            InventoryIcon31 = (Border)FindName("InventoryIcon31");
            InventoryIconHolder17 = (Border)FindName("InventoryIconHolder17");
            InventoryIcon17 = (Border)FindName("InventoryIcon17");
            InventoryIconHolder18 = (Border)FindName("InventoryIconHolder18");
            InventoryIcon18 = (Border)FindName("InventoryIcon18");
            InventoryIconHolder19 = (Border)FindName("InventoryIconHolder19");
            InventoryIcon19 = (Border)FindName("InventoryIcon19");
            InventoryIconHolder20 = (Border)FindName("InventoryIconHolder20");
            InventoryIcon20 = (Border)FindName("InventoryIcon20");
            InventoryIconHolder21 = (Border)FindName("InventoryIconHolder21");
            InventoryIcon21 = (Border)FindName("InventoryIcon21");
            InventoryIconHolder22 = (Border)FindName("InventoryIconHolder22");
            InventoryIcon22 = (Border)FindName("InventoryIcon22");
            InventoryIconHolder23 = (Border)FindName("InventoryIconHolder23");
            InventoryIcon23 = (Border)FindName("InventoryIcon23");
            InventoryIconHolder24 = (Border)FindName("InventoryIconHolder24");
            InventoryIcon24 = (Border)FindName("InventoryIcon24");
            InventoryIconHolder24_Copy = (Border)FindName("InventoryIconHolder24_Copy");
            InventoryIcon32 = (Border)FindName("InventoryIcon32");
            InventoryIconHolder24_Copy1 = (Border)FindName("InventoryIconHolder24_Copy1");
            InventoryIcon34 = (Border)FindName("InventoryIcon34");
            InventoryIconHolder24_Copy2 = (Border)FindName("InventoryIconHolder24_Copy2");
            InventoryIcon35 = (Border)FindName("InventoryIcon35");
            InventoryIconHolder24_Copy3 = (Border)FindName("InventoryIconHolder24_Copy3");
            InventoryIcon50 = (Border)FindName("InventoryIcon50");
            VillageShopInterfaceCloseButton = (TextBlock)FindName("VillageShopInterfaceCloseButton");
            InventoryIcon51_Copy = (Border)FindName("InventoryIcon51_Copy");
            InventoryIcon51_Copy1 = (Border)FindName("InventoryIcon51_Copy1");
            InventoryIcon51_Copy2 = (Border)FindName("InventoryIcon51_Copy2");
            InventoryIcon51_Copy3 = (Border)FindName("InventoryIcon51_Copy3");
            InventoryIcon51_Copy4 = (Border)FindName("InventoryIcon51_Copy4");
            InventoryIcon51_Copy5 = (Border)FindName("InventoryIcon51_Copy5");
            InventoryIcon51_Copy6 = (Border)FindName("InventoryIcon51_Copy6");
            InventoryIcon51_Copy7 = (Border)FindName("InventoryIcon51_Copy7");
            InventoryIcon51_Copy8 = (Border)FindName("InventoryIcon51_Copy8");
            InventoryIcon51_Copy9 = (Border)FindName("InventoryIcon51_Copy9");
            CharacterName = (TextBlock)FindName("CharacterName");
            CharacterDescription = (TextBlock)FindName("CharacterDescription");
            VillageSelectStoryNPCCanvas = (Canvas)FindName("VillageSelectStoryNPCCanvas");
            VillageSelectTavernNPCCanvas = (Canvas)FindName("VillageSelectTavernNPCCanvas");
            VillageSelectBlacksmithNPCCanvas = (Canvas)FindName("VillageSelectBlacksmithNPCCanvas");
            VillageSelectSpellsNPCCanvas = (Canvas)FindName("VillageSelectSpellsNPCCanvas");
            VillageSelectAlchemistNPCCanvas = (Canvas)FindName("VillageSelectAlchemistNPCCanvas");
            acceptMissionButton = (Grid)FindName("acceptMissionButton");
            adviceButton = (Grid)FindName("adviceButton");
            cancelMissionButton = (Grid)FindName("cancelMissionButton");
            shopingBackgroundFade = (Grid)FindName("shopingBackgroundFade");
            ShopCanvas = (Grid)FindName("ShopCanvas");
            SelectedShopCharacterBg = (Border)FindName("SelectedShopCharacterBg");
            FirstHeroSelectCanvas = (Border)FindName("FirstHeroSelectCanvas");
            shopHero0 = (Image)FindName("shopHero0");
            SecondHeroSelectCanvas = (Border)FindName("SecondHeroSelectCanvas");
            shopHero1 = (Image)FindName("shopHero1");
            ThirdHeroSelectCanvas = (Border)FindName("ThirdHeroSelectCanvas");
            shopHero2 = (Image)FindName("shopHero2");
            ShopPanelList = (StackPanel)FindName("ShopPanelList");
            closeShopTextButton = (Border)FindName("closeShopTextButton");
            SelectedShopCharacterArrow = (Border)FindName("SelectedShopCharacterArrow");
            ConfirmPurchaseCanvas = (Grid)FindName("ConfirmPurchaseCanvas");
            buySellItemButton = (Grid)FindName("buySellItemButton");
            canceBuySellButton = (Grid)FindName("canceBuySellButton");
            talkTrianglePointer = (Border)FindName("talkTrianglePointer");
            VillageTalkGrid = (Grid)FindName("VillageTalkGrid");
            VillageTalkText = (TextBlock)FindName("VillageTalkText");
            AdventureText_Copy1 = (TextBlock)FindName("AdventureText_Copy1");
            HeroItemsCanvas = (Grid)FindName("HeroItemsCanvas");
            HeroItemsStackPanel = (StackPanel)FindName("HeroItemsStackPanel");
            BottomInterfacePanel = (Grid)FindName("BottomInterfacePanel");
            mainMenuInterfaceBigBar = (Image)FindName("mainMenuInterfaceBigBar");
            mainMenuInterfaceBigBar_Copy = (Image)FindName("mainMenuInterfaceBigBar_Copy");
            StandGroundButton = (Border)FindName("StandGroundButton");
            BeltIconsPanel = (Grid)FindName("BeltIconsPanel");
            mainMenuInterfaceSkeleton = (Image)FindName("mainMenuInterfaceSkeleton");
            gameGoldText = (TextBlock)FindName("gameGoldText");
            ArrowHelper = (Image)FindName("ArrowHelper");
            LongDayScreen = (Grid)FindName("LongDayScreen");
            LongDayClick = (Border)FindName("LongDayClick");
            LongDayText = (TextBlock)FindName("LongDayText");
        }


        /// <summary>
        /// Concatenation of the three typing buffers, that is the part of the ending speech typed
        /// so far.
        /// </summary>
        public string TextTyped
        {
            get { return TextTypedSoFar + CurrentLine + CurrentWord; }
        }   
        /// <summary>
        /// Belt icon click. The Tag must already hold an ItemHolder, which UpdateSkillButtons sets
        /// for every occupied belt slot.
        /// </summary>
        void border_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {

            PrepareToSellSelectedShopItem((ItemHolder)((Border)sender).Tag);
        }

        /// <summary>
        /// Rescales the village interface for the IPhone setting and leaves every other setting
        /// untouched. Each size, margin and font is multiplied in place, so the result depends on
        /// the XAML values: with InterfaceScaleFactor 2 a 12-point label becomes 24 and a 40-wide
        /// button 80, while the bottom bar elements use 0.9 of the factor, 1.8, so a 100-wide bar
        /// becomes 180.
        /// </summary>
        void LoadSettings(HardwareSettings id)
        {
            switch (id)
            {
                case HardwareSettings.IPhone:
                    {
                        // extrascale has the same value as scaler; it is the factor applied to the
                        // font sizes of the talk text, the gold text, the dialog labels and the
                        // belt stack counts.
                        float scaler = AppConstants.InterfaceScaleFactor;
                        float extrascale = scaler;

                        VillageTalkText.FontSize *= extrascale;
                        VillageTalkText.Margin *= scaler;

                        gameGoldText.FontSize *= extrascale * 0.9f;
                        gameGoldText.Margin *= scaler * 0.9f;

                        ((TextBlock)acceptMissionButton.Children[1]).FontSize *= extrascale;
                        ((TextBlock)acceptMissionButton.Children[1]).Margin *= scaler;

                        ((TextBlock)adviceButton.Children[1]).FontSize *= extrascale;
                        ((TextBlock)adviceButton.Children[1]).Margin *= scaler;

                        ((TextBlock)cancelMissionButton.Children[1]).FontSize *= extrascale;
                        ((TextBlock)cancelMissionButton.Children[1]).Margin *= scaler;

                        acceptMissionButton.Margin *= scaler;
                        adviceButton.Margin *= scaler;
                        cancelMissionButton.Margin *= scaler;

                        acceptMissionButton.Height *= scaler;
                        adviceButton.Height *= scaler;
                        cancelMissionButton.Height *= scaler;

                        acceptMissionButton.Width *= scaler;
                        adviceButton.Width *= scaler;
                        cancelMissionButton.Width *= scaler;

                        ArrowHelper.Width *= scaler;
                        ArrowHelper.Height *= scaler;

                        ShopCanvas.Margin *= scaler;
                        ShopCanvas.Width *= scaler;
                        ShopCanvas.Height *= scaler;

                        // The casts require ConfirmPurchaseCanvas's first child to be a Grid whose
                        // children are, in order, the icon Border, the name TextBlock, the cost
                        // TextBlock and the gold Border. Both Prepare methods read the same
                        // layout.
                        Grid confirmPurchaseCanvas = (Grid)ConfirmPurchaseCanvas.Children[0];
                        confirmPurchaseCanvas.Width *= scaler;
                        confirmPurchaseCanvas.Height *= scaler;

                        Border purchaseIcon = (Border)confirmPurchaseCanvas.Children[0];
                        TextBlock purchaseName = (TextBlock)confirmPurchaseCanvas.Children[1];
                        TextBlock purchaseCost = (TextBlock)confirmPurchaseCanvas.Children[2];
                        Border purchaseGold = (Border)confirmPurchaseCanvas.Children[3];

                        purchaseName.FontSize *= scaler;
                        purchaseCost.FontSize *= scaler;

                        purchaseIcon.Width *= scaler;
                        purchaseIcon.Height *= scaler;
                        purchaseGold.Width *= scaler;
                        purchaseGold.Height *= scaler;


                        purchaseIcon.Margin *= scaler;
                        purchaseName.Margin *= scaler;
                        purchaseCost.Margin *= scaler;
                        purchaseGold.Margin *= scaler;

                        ConfirmPurchaseCanvas.Margin *= scaler;
                        ConfirmPurchaseCanvas.Width *= scaler;
                        ConfirmPurchaseCanvas.Height *= scaler;


                        buySellItemButton.Margin *= scaler;
                        buySellItemButton.Width *= scaler;
                        buySellItemButton.Height *= scaler;

                        canceBuySellButton.Margin *= scaler;
                        canceBuySellButton.Width *= scaler;
                        canceBuySellButton.Height *= scaler;

                        ((TextBlock)buySellItemButton.Children[1]).FontSize *= scaler;
                        ((TextBlock)canceBuySellButton.Children[1]).FontSize *= scaler;

                        // Every shop row must have the same four-child layout as the confirm
                        // dialog, and each row is scaled the same way that dialog is.
                        for (int i = 0; i < ShopPanelList.Children.Count; i++)
                        {
                            Grid grid = ShopPanelList.Children[i] as Grid;

                            grid.Width *= scaler;
                            grid.Height *= scaler;
                            Border icon = (Border)grid.Children[0];
                            TextBlock name = (TextBlock)grid.Children[1];
                            TextBlock cost = (TextBlock)grid.Children[2];
                            Border gold = (Border)grid.Children[3];

                            name.FontSize *= scaler;
                            cost.FontSize *= scaler;

                            icon.Width *= scaler;
                            icon.Height *= scaler;
                            gold.Width *= scaler;
                            gold.Height *= scaler;


                            icon.Margin *= scaler;
                            name.Margin *= scaler;
                            cost.Margin *= scaler;
                            gold.Margin *= scaler;
                        }

                        // Only Border and StackPanel children of ShopCanvas are scaled; other
                        // child types keep their XAML size, and a StackPanel only has its margin
                        // scaled.
                        for (int i = 0; i < ShopCanvas.Children.Count; i++)
                        {
                            Border border = ShopCanvas.Children[i] as Border;
                            if (border != null)
                            {
                                border.Margin *= scaler;
                                border.Width *= scaler;
                                border.Height *= scaler;
                            }
                            StackPanel list = ShopCanvas.Children[i] as StackPanel;
                            if (list != null)
                            {
                                list.Margin *= scaler;
                            }

                        }
                        // The bottom bar, its skeleton, the belt icons and the stand-ground button
                        // all use 0.9 times the factor.
                        mainMenuInterfaceBigBar.Width *= scaler * 0.9f;
                        mainMenuInterfaceBigBar.Height *= scaler * 0.9f;
                        mainMenuInterfaceBigBar_Copy.Width *= scaler * 0.9f;
                        mainMenuInterfaceBigBar_Copy.Height *= scaler * 0.9f;
                        mainMenuInterfaceSkeleton.Width *= scaler * 0.9f;
                        mainMenuInterfaceSkeleton.Height *= scaler * 0.9f;
                        BeltIconsPanel.Margin *= scaler * 0.9f;
                        // Each belt icon must be a Border that wraps a Border that wraps the
                        // stack-count TextBlock; the text gets both a Scale change and a FontSize
                        // change.
                        for (int i = 0; i < BeltIconsPanel.Children.Count; i++)
                        {
                            Border border = (Border)BeltIconsPanel.Children[i];
                            Border border2 = (Border)border.Child;
                            TextBlock text = (TextBlock)border2.Child;
                            border.Margin *= scaler * 0.9f;
                            border2.Margin *= scaler * 0.9f;
                            text.Scale *= scaler * 0.9f;
                            border.Width *= scaler * 0.9f;
                            border.Height *= scaler * 0.9f;
                            border2.Height *= scaler * 0.9f;
                            border2.Width *= scaler * 0.9f;

                            text.FontSize *= extrascale * 0.9f;

                        }
                        StandGroundButton.Margin *= scaler * 0.9f;
                        StandGroundButton.Width *= scaler * 0.9f;
                        StandGroundButton.Height *= scaler * 0.9f;
                        break;
                    }
                default:
                    {
                        break;
                    }
            }
        }

        /// <summary>
        /// Reads the Group template named listName, splits its Items value on commas and spaces
        /// with empty pieces dropped, and appends one new GameObject per id, in order. An Items
        /// value of "a, b,,c" yields the ids a, b and c. A repeated id yields two entries, and the
        /// new entries are added after anything the list already holds.
        /// </summary>
        void LoadShopList(string listName, List<GameObject> listCollection)
        {
            XmlData listData = AppData.Templates.FindTemplate("Group", listName);
            string values = listData.GetValue("Items");
            string[] itemIds = values.Split(new char[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < itemIds.Length; i++)
            {
                GameObject gameObject = AppData.Templates.CreateGameObject(itemIds[i]);
                listCollection.Add(gameObject);
            }
        }

        /// <summary>
        /// Collapses every row, then fills rows from the top with the items of
        /// AppData.Session.HeroRefs[0] that have an ItemComponent, storing each ItemHolder in its
        /// icon's Tag. The panel must have at least as many rows as such items, or the row indexing
        /// throws.
        /// </summary>
        void FillHeroItemListFromHero(MapObject hero)
        {
            for (int i = 0; i < HeroItemsStackPanel.Children.Count; i++)
            {
                HeroItemsStackPanel.Children[i].Visibility = Visibility.Collapsed;
            }

            // currentItem advances only for items that are shown, so skipped entries leave no
            // gaps: with three items where only the middle one lacks an ItemComponent, rows 0 and
            // 1 show the first and third items.
            int currentItem = 0;
            for (int i = 0; i < AppData.Session.HeroRefs[0].Items.Count; i++)
            {
                ItemComponent itemComponent = AppData.Session.HeroRefs[0].Items[i].Object.GetComponent<ItemComponent>();
                if (itemComponent == null) continue;
                HeroItemsStackPanel.Children[currentItem].Visibility = Visibility.Visible;
                Grid grid = HeroItemsStackPanel.Children[currentItem] as Grid;
                Border iconBorder = grid.Children[0] as Border;
                TextBlock iconText = (TextBlock)iconBorder.Child;
                iconText.Text = AppData.Session.HeroRefs[0].Items[i].Object.DisplayName;
                iconBorder.Tag = AppData.Session.HeroRefs[0].Items[i];
                PresentatorHelpers.LoadImage((ImageBrush)iconBorder.Background, AppData.Session.HeroRefs[0].Items[i].Object.Image);
                currentItem++;
            }
        }
        /// <summary>
        /// Setting every row to opacity 0 restarts the staggered fade-in that
        /// UpdateShopItemsForHero runs on its next call.
        /// </summary>
        void ResetShopItemsAnimation()
        {
            for (int i = 0; i < ShopPanelList.Children.Count; i++)
            {
                Grid grid = ShopPanelList.Children[i] as Grid;
                grid.Opacity = 0.0f;
            }
        }


        /// <summary>
        /// Called every village frame. It picks the catalogue for the current shop NPC only while
        /// both ShopCanvas and ShopPanelList are visible; otherwise it zeroes all rows and returns.
        /// Rows then fade in one after another, and each is filled with the item's name, cost, icon
        /// and cost colour, and is capped at a lower opacity when the selected hero cannot buy it.
        /// </summary>
        void UpdateShopItemsForHero(VillageNpcConversationId npc, float elapsedTime)
        {
            List<GameObject> gameObjectList = null;
            if (npc == VillageNpcConversationId.Blacksmith && ShopCanvas.Visibility == Visibility.Visible && ShopPanelList.Visibility == Visibility.Visible)
            {
                gameObjectList = BlacksmithShopList;
            }
            else if (npc == VillageNpcConversationId.Magician && ShopCanvas.Visibility == Visibility.Visible && ShopPanelList.Visibility == Visibility.Visible)
            {
                gameObjectList = MagicianShopList;
            }
            else if (npc == VillageNpcConversationId.Alchemist && ShopCanvas.Visibility == Visibility.Visible && ShopPanelList.Visibility == Visibility.Visible)
            {
                gameObjectList = AlchemistShopList;
            }
            else
            {
                ResetShopItemsAnimation();
                return;
            }
            // Row i shows catalogue entry i, so ShopPanelList needs at least as many rows as the
            // largest catalogue has entries.
            for (int i = 0; i < gameObjectList.Count; i++)
            {
                Grid grid = ShopPanelList.Children[i] as Grid;

                //if confirm canvas
                if (ConfirmPurchaseCanvas.Visibility == Visibility.Visible)
                {
                    if (grid.Visibility == Visibility.Collapsed)
                    {
                        continue;
                    }
                }

                // Staggered fade: each call adds twice the elapsed time to a row's opacity, and
                // the next row starts only once this one has reached 0.4. With an elapsed time of
                // 0.1, row 0 reaches 0.2 and then 0.4, and row 1 starts on that second call. The
                // loop breaks at the first row still waiting, so later rows are left as they are.
                if (i == 0 || (i > 0 && ShopPanelList.Children[i - 1].Opacity >= 0.4f))
                {
                    grid.Opacity += elapsedTime * 2.0f;
                }
                else break;
                // Rows collapsed when a shop opens become visible again here, as the fade reaches
                // them.
                grid.Visibility = Visibility.Visible;

                Border icon = (Border)grid.Children[0];
                TextBlock name = (TextBlock)grid.Children[1];
                TextBlock cost = (TextBlock)grid.Children[2];

                name.Text = gameObjectList[i].DisplayName;
                icon.Tag = gameObjectList[i];
                // The cost comes from the item's SpecialPowerComponent. It is shown red when it
                // exceeds the party gold, for example 150 against 140 gold, and white otherwise.
                cost.Text = gameObjectList[i].GetComponent<SpecialPowerComponent>().Gold.ToString();
                if (gameObjectList[i].GetComponent<SpecialPowerComponent>().Gold > AppData.Session.PartyGold)
                {
                    cost.Foreground = App.Singleton.MainPage.GameControl.RedBrush;
                }
                else
                {
                    cost.Foreground = App.Singleton.MainPage.GameControl.WhiteBrush;
                }
                PresentatorHelpers.LoadImage((ImageBrush)((Border)icon.Child).Background, gameObjectList[i].Image);
                // hasPower becomes true when the selected hero already holds any item with the
                // same Id.
                bool hasPower = false;
                for (int j = 0; j < AppData.Session.HeroRefs[HeroIndexShoping].Items.Count; j++)
                {
                    if (AppData.Session.HeroRefs[HeroIndexShoping].Items[j].Object.Id == gameObjectList[i].Id)
                    {
                        hasPower = true;
                    }
                }
                // Items already owned, or limited by LearnHero to a different hero, are capped at
                // 0.4 opacity; the others can reach full opacity. The click handler treats any row
                // below 1.0 as not purchasable, so this cap is what blocks such a purchase.
                float alphaCap;
                string learnHeroId = gameObjectList[i].GetComponent<SpecialPowerComponent>().LearnHero;
                if (hasPower == true || (learnHeroId != null &&
                    learnHeroId != AppData.Session.HeroRefs[HeroIndexShoping].Id))
                    alphaCap = 0.4f;
                else alphaCap = 1.0f;

                if (grid.Opacity >= alphaCap)
                {
                    grid.Opacity = alphaCap;
                }
            }
        }

        /// <summary>
        /// Single click handler for every button of the control. It chooses the action by comparing
        /// sender with known elements in a fixed order, and its last branch looks the sender up
        /// among the shop rows. Clicks are dropped while the main page's black overlay is visible
        /// with an opacity above zero.
        /// </summary>
        void OnTextButtonClick(object sender, MouseButtonEventArgs e)
        {
            if (App.Singleton.MainPage.BlackScreen.Opacity > 0.0f && App.Singleton.MainPage.BlackScreen.Visibility == Visibility.Visible)
            {
                return;
            }
            // Leaving the long-day screen loads the village cutscene directly.
            if (sender == LongDayClick)
            {
                AppFunctionsManager.LoadCutscene(CutsceneId.Village);
            }
            else if (sender == SkirmishAcceptMissionText)
            {
                // Accepting a skirmish mission fades to black, switches to FadeoutLoadGame and
                // raises the checkpoint's ProgressMeter by one.
                AppAudio.PlaySfx(SoundId.InterfaceClick);
                App.Singleton.MainPage.TurntoBlack(4.0f);
                PresentationData.State = PresentationStateId.FadeoutLoadGame;
                AppData.Checkpoint.ProgressMeter++;
            }
            else if (sender == closeShopTextButton)
            {
                // Closing a shop reverses what the accept button did: the animator goes to its max
                // end, the bottom panel is hidden, and EndConversation collapses the shop and the
                // dialog.
                Animator.PlayToMax();
                BottomInterfacePanel.Visibility = Visibility.Collapsed;

                AppAudio.PlaySfx(SoundId.InterfaceClick);
                EndConversation();
            }
            else if (sender == shopHero0)
            {
                // Choosing a portrait selects which HeroRefs entry the shop serves and drops any
                // pending confirmation, so the list shows again.
                HeroIndexShoping = 0;
                AppAudio.PlaySfx(SoundId.InterfaceClick);
                ConfirmPurchaseCanvas.Visibility = Visibility.Collapsed;
                ShopPanelList.Visibility = Visibility.Visible;
            }
            else if (sender == shopHero1)
            {
                HeroIndexShoping = 1;
                AppAudio.PlaySfx(SoundId.InterfaceClick);
                ConfirmPurchaseCanvas.Visibility = Visibility.Collapsed;
                ShopPanelList.Visibility = Visibility.Visible;
            }
            else if (sender == shopHero2)
            {
                HeroIndexShoping = 2;
                AppAudio.PlaySfx(SoundId.InterfaceClick);
                ConfirmPurchaseCanvas.Visibility = Visibility.Collapsed;
                ShopPanelList.Visibility = Visibility.Visible;
            }
            else if (sender == acceptMissionButton.Children[0])
            {
                // Accept button. What it does depends on ConversationId, which the last
                // BeginConversation set.
                AppAudio.PlaySfx(SoundId.InterfaceClick);
                ConfirmPurchaseCanvas.Visibility = Visibility.Collapsed;
                switch (ConversationId)
                {
                    case VillageNpcConversationId.Alchemist:
                        {
                            // Opening a shop hides the dialog buttons, shows the close button and
                            // the list, and collapses every row so UpdateShopItemsForHero fades
                            // them in from the top. The animator moves to its min end while the
                            // bottom panel is shown.
                            acceptMissionButton.Visibility = Visibility.Collapsed;
                            cancelMissionButton.Visibility = Visibility.Collapsed;
                            adviceButton.Visibility = Visibility.Collapsed;
                            closeShopTextButton.Parent.Visibility = Visibility.Visible;
                            ShopCanvas.Visibility = Visibility.Visible;
                            ShopPanelList.Visibility = Visibility.Visible;
                            ConfirmPurchaseCanvas.Visibility = Visibility.Collapsed;
                            //erase purchases
                            for (int i = 0; i < ShopPanelList.Children.Count; i++)
                            {
                                ShopPanelList.Children[i].Visibility = Visibility.Collapsed;
                            }
                            Animator.PlayToMin();
                            BottomInterfacePanel.Visibility = Visibility.Visible;

                            break;
                        }
                    case VillageNpcConversationId.Blacksmith:
                        {
                            acceptMissionButton.Visibility = Visibility.Collapsed;
                            cancelMissionButton.Visibility = Visibility.Collapsed;
                            adviceButton.Visibility = Visibility.Collapsed;
                            closeShopTextButton.Parent.Visibility = Visibility.Visible;
                            ShopPanelList.Visibility = Visibility.Visible;
                            ConfirmPurchaseCanvas.Visibility = Visibility.Collapsed;

                            ShopCanvas.Visibility = Visibility.Visible;
                            //erase purchases
                            for (int i = 0; i < ShopPanelList.Children.Count; i++)
                            {
                                ShopPanelList.Children[i].Visibility = Visibility.Collapsed;
                            }
                            Animator.PlayToMin();
                            BottomInterfacePanel.Visibility = Visibility.Visible;
                            break;
                        }
                    case VillageNpcConversationId.Magician:
                        {
                            acceptMissionButton.Visibility = Visibility.Collapsed;
                            cancelMissionButton.Visibility = Visibility.Collapsed;
                            adviceButton.Visibility = Visibility.Collapsed;
                            closeShopTextButton.Parent.Visibility = Visibility.Visible;
                            ShopPanelList.Visibility = Visibility.Visible;
                            ConfirmPurchaseCanvas.Visibility = Visibility.Collapsed;

                            ShopCanvas.Visibility = Visibility.Visible;
                            //erase purchases
                            for (int i = 0; i < ShopPanelList.Children.Count; i++)
                            {
                                ShopPanelList.Children[i].Visibility = Visibility.Collapsed;
                            }
                            Animator.PlayToMin();
                            BottomInterfacePanel.Visibility = Visibility.Visible;
                            break;
                        }
                    case VillageNpcConversationId.Oldman:
                        {
                            // Accepting the old man's greeting opens a second conversation,
                            // OldmanNextMission, and its accept button starts the mission.
                            BeginConversation(VillageNpcConversationId.OldmanNextMission, "Enter the dungeons and vanquish all our enemies that threaten the safety of our village.", true);
                            break;
                        }
                    case VillageNpcConversationId.OldmanNextMission:
                        {
                            {
                                // Starting the mission writes the checkpoint flags and progress
                                // and saves them before the fade, so the saved state already marks
                                // the party as out of the village.
                                AppData.Checkpoint.TutorialVillageAcceptedMission = true;
                                AppData.Checkpoint.ProgressMeter++;
                                AppData.Checkpoint.IsInVillage = false;
                                AppData.Checkpoint.SaveToDisk();
                                AppAudio.PlaySfx(SoundId.InterfaceClick);
                                App.Singleton.MainPage.TurntoBlack(4.0f);
                                PresentationData.State = PresentationStateId.FadeoutLoadGame;
                            }
                            break;
                        }
                    case VillageNpcConversationId.Tavern:
                        {
                            // A rest costs 140 gold. With less gold the conversation stays open
                            // with a message and nothing is charged.
                            if (AppData.Session.PartyGold < 140)
                            {
                                TextTyper.Start("\"You don't have enough gold!\"");
                                break;
                            }
                            // Each hero's Health becomes one more than its Life attribute value,
                            // whatever its current health; for example Life 8 gives Health 9.
                            for (int i = 0; i < AppData.Session.HeroRefs.Count; i++)
                            {
                                AppData.Session.HeroRefs[i].Health =
                                    1 + AppSupportFunctions.GetAttributeValueFromMapObject(AttributeId.Life, AppData.Session.HeroRefs[i]);
                            }
                            AppData.Session.PartyGold -= 140;
                            // The flag and the fade to black over 2 hand over to UpdateCutscene,
                            // which completes the rest once the screen is fully black.
                            IsPlayingNightDayEffect = true;
                            EndConversation();
                            App.Singleton.MainPage.TurntoBlack(2.0f);
                            break;
                        }
                }
            }
            else if (sender == adviceButton.Children[0])
            {
                // Advice button: a random phrase for the current NPC is shown through
                // BeginConversation, which keeps the same ConversationId and shows the buttons
                // again.
                AppAudio.PlaySfx(SoundId.InterfaceClick);
                switch (ConversationId)
                {
                    case VillageNpcConversationId.Alchemist:
                        {
                            // Next(0, 4) returns a value from 0 to 3, one value for each phrase
                            // below.
                            int randPhrase = AppHelpers.Random.Next(0, 4);
                            if (randPhrase == 0)
                            {
                                BeginConversation(VillageNpcConversationId.Alchemist, "I am not into that kind of bussness!", true);

                            }
                            else if (randPhrase == 1)
                            {
                                BeginConversation(VillageNpcConversationId.Alchemist, "I am here to sell potions.. ONLY!", true);

                            }
                            else if (randPhrase == 2)
                            {
                                BeginConversation(VillageNpcConversationId.Alchemist, "Men are all the same...", true);

                            }
                            else if (randPhrase == 3)
                            {
                                BeginConversation(VillageNpcConversationId.Alchemist, "PIG!", true);

                            }
                            break;
                        }
                    case VillageNpcConversationId.Blacksmith:
                        {
                            // Next(0, 1) always returns 0, so this single phrase is always chosen.
                            int randPhrase = AppHelpers.Random.Next(0, 1);
                            if (randPhrase == 0)
                            {
                                BeginConversation(VillageNpcConversationId.Blacksmith, "I have nothing to say to you, other than good luck!", true);
                            }
                            break;
                        }
                    case VillageNpcConversationId.Magician:
                        {
                            int randPhrase = AppHelpers.Random.Next(0, 1);
                            if (randPhrase == 0)
                            {
                                BeginConversation(VillageNpcConversationId.Magician, "I have nothing to say to you, other than good luck!", true);
                            }
                            break;
                        }
                    case VillageNpcConversationId.Oldman:
                        {
                            // Asking for advice marks the advice tutorial step as done on the
                            // checkpoint in memory; no SaveToDisk call is made here.
                            AppData.Checkpoint.TutorialVillageAcceptedAdvice = true;
                            // Next(0, 11) returns a value from 0 to 10, matching the eleven
                            // phrases.
                            int randPhrase = AppHelpers.Random.Next(0, 11);
                            if (randPhrase == 0)
                            {
                                BeginConversation(VillageNpcConversationId.Oldman, "I could give you some advice but you would't know what to do with it...", true);

                            }
                            else if (randPhrase == 1)
                            {
                                BeginConversation(VillageNpcConversationId.Oldman, "Make sure you stock up on potions before heading down to the dungeons, otherwise you might not make it back!", true);

                            }
                            else if (randPhrase == 2)
                            {
                                BeginConversation(VillageNpcConversationId.Oldman, "Use your spells wisely to get out of difficult situations!", true);

                            }
                            else if (randPhrase == 3)
                            {
                                BeginConversation(VillageNpcConversationId.Oldman, "Ideally you would want to purchase all equipment and spells, before going to the dungeons!", true);

                            }
                            else if (randPhrase == 4)
                            {
                                BeginConversation(VillageNpcConversationId.Oldman, "End your movement by standing next to a closed door, only open at the beggining of the next turn. This will catch monster on sleep and will let you have first attack!", true);

                            }
                            else if (randPhrase == 5)
                            {
                                BeginConversation(VillageNpcConversationId.Oldman, "Always maximize your movement points every turn and move as far as the green-dots show you!", true);

                            }
                            else if (randPhrase == 6)
                            {
                                BeginConversation(VillageNpcConversationId.Oldman, "Rest at the tavern before you go out there, you will start your next mission with +1 health bonus!", true);

                            }
                            else if (randPhrase == 7)
                            {
                                BeginConversation(VillageNpcConversationId.Oldman, "The dwarf is excellent at defending, in difficult battles or when exploring a room, send him in first!", true);

                            }
                            else if (randPhrase == 8)
                            {
                                BeginConversation(VillageNpcConversationId.Oldman, "The barbarian is very strong at attacking but is very weak at magic!", true);

                            }
                            else if (randPhrase == 9)
                            {
                                BeginConversation(VillageNpcConversationId.Oldman, "The wizard is weak and must never come face to face with an enemy, use his ranged attack and powerfull spells to your advantage!", true);

                            }
                            else if (randPhrase == 10)
                            {
                                BeginConversation(VillageNpcConversationId.Oldman, "Some maps are very difficult to finish without using the door strategy or the dwarf first in strategy!", true);
                            }
                            break;
                        }
                    case VillageNpcConversationId.Tavern:
                        {
                            int randPhrase = AppHelpers.Random.Next(0, 1);
                            if (randPhrase == 0)
                            {
                                BeginConversation(VillageNpcConversationId.Tavern, "Perhaps you should focus on saving us from the evil wizard and his minions..", true);
                            }
                            break;
                        }
                }
            }
            else if (sender == ReturnMenuFromDeathButton || sender == ExitWindowsDemo)
            {
                // Both the return button on the death screen and the demo exit switch to
                // FadeoutLoadMenu and fade to black.
                AppAudio.PlaySfx(SoundId.InterfaceClick);
                PresentationData.State = PresentationStateId.FadeoutLoadMenu;
                App.Singleton.MainPage.TurntoBlack(4.0f);
            }
            else if (sender == StartTutorialScreen)
            {
                string randomSuffix = HeroChosenId + DateTime.Now.ToString();
                randomSuffix = randomSuffix.Replace('/', '_');
                randomSuffix = randomSuffix.Replace(':', '_');
                randomSuffix = randomSuffix.Replace(' ', '_');
            }
            else if (sender == PlayMapAgainAtDeathButton)
            {
                // Playing the map again after death reuses FadeoutLoadGame without changing the
                // checkpoint.
                App.Singleton.MainPage.TurntoBlack(4.0f);
                PresentationData.State = PresentationStateId.FadeoutLoadGame;
            }
            else if (sender == EnterVillageText)
            {
                AppAudio.PlaySfx(SoundId.InterfaceClick);
            }
            else if (sender == MissionAcceptCancelButton || sender == cancelMissionButton.Children[0])
            {
                // Cancel ends the conversation, whichever NPC was talking.
                AppAudio.PlaySfx(SoundId.InterfaceClick);
                EndConversation();
            }
            else if (sender == HeroIntroAccepText)
            {
                // AppData.Checkpoint is cleared before FadeoutLoadGame is set, so the load that
                // follows runs with no checkpoint.
                AppAudio.PlaySfx(SoundId.InterfaceClick);
                AppData.Checkpoint = null;
                App.Singleton.MainPage.TurntoBlack(4.0f);
                PresentationData.State = PresentationStateId.FadeoutLoadGame;
            }
            else if (sender == GameIntroAcceptText)
            {
                // Accepting the game intro moves on to the choose-hero cutscene.
                AppAudio.PlaySfx(SoundId.InterfaceClick);
                AppFunctionsManager.LoadCutscene(CutsceneId.ChooseWhoToBe);
            }
            else if (sender == VillageShopInterfaceCloseButton)
            {
            }
            else if (sender == canceBuySellButton.Children[0])
            {
                // Cancelling a buy or a sell hides the confirm dialog and sets the rows back to
                // opacity 0, so the list fades in again.
                ConfirmPurchaseCanvas.Visibility = Visibility.Collapsed;
                TextTyper.Start("\"Is there anything else i can do for you?\"");
                AppAudio.PlaySfx(SoundId.InterfaceClickNormal);
                ResetShopItemsAnimation();
                ShopPanelList.Visibility = Visibility.Visible;
            }
            else if (sender == buySellItemButton.Children[0])
            {
                // The action is chosen by the button label that the Prepare methods set, and the
                // Tag holds the matching object: an ItemHolder for "Sell Item" and a GameObject
                // otherwise.
                AppAudio.PlaySfx(SoundId.InterfaceClickNormal);
                if (((TextBlock)buySellItemButton.Children[1]).Text == "Sell Item")
                {
                    ItemHolder itemHolder = buySellItemButton.Tag as ItemHolder;
                    TextTyper.Start("\"Thank you for doing business, is there anything else you would like?!\"");
                    // The sale applies to the hero selected in the shop,
                    // HeroRefs[HeroIndexShoping].
                    AppFunctionsManager.SellItem(AppData.Session.HeroRefs[HeroIndexShoping], itemHolder);
                    ResetShopItemsAnimation();
                    ConfirmPurchaseCanvas.Visibility = Visibility.Collapsed;
                    ShopPanelList.Visibility = Visibility.Visible;
                }

                else
                {
                    GameObject gameObject = buySellItemButton.Tag as GameObject;
                    // The checks run in order: enough gold, not already owned (any charges on the
                    // hero), and fewer than 6 items carried. PurchaseItem is called only when all
                    // three pass; a hero who carries 6 items and has enough gold gets the carry
                    // message.
                    if (AppData.Session.PartyGold < gameObject.GetComponent<SpecialPowerComponent>().Gold)
                    {
                        TextTyper.Start("\"You don't have enough gold!\"");
                    }
                    else if (AppSupportFunctions.GetChargesForItemOnHero(gameObject.Id, AppData.Session.HeroRefs[HeroIndexShoping]) >= 1)
                    {
                        TextTyper.Start("\"You already have this!\"");
                    }
                    else if (AppData.Session.HeroRefs[HeroIndexShoping].Items.Count >= 6)
                    {
                        TextTyper.Start("\"You can't carry any more powers or items!\"");
                    }
                    else
                    {
                        TextTyper.Start("\"Thank you for doing business, is there anything else you would like?!\"");
                        AppFunctionsManager.PurchaseItem(AppData.Session.HeroRefs[HeroIndexShoping], gameObject);
                        ResetShopItemsAnimation();
                    }
                    // Whatever the outcome, the confirm dialog closes and the list comes back.
                    ConfirmPurchaseCanvas.Visibility = Visibility.Collapsed;
                    ShopPanelList.Visibility = Visibility.Visible;
                }

            }
            else if (ConfirmPurchaseCanvas.Visibility == Visibility.Collapsed)
            {
                // Shop row click, handled only while no confirmation is pending. A row below full
                // opacity, whether capped or still fading in, only shows a message; a fully
                // visible row shows the item's description and opens the buy confirmation with the
                // GameObject from its icon's Tag.
                for (int i = 0; i < ShopPanelList.Children.Count; i++)
                {
                    Grid grid = ShopPanelList.Children[i] as Grid;
                    Border border = (Border)grid.Children[0];
                    if (sender == grid)
                    {
                        AppAudio.PlaySfx(SoundId.InterfaceClickNormal);
                        if (grid.Opacity < 1.0f)
                        {
                            TextTyper.Start("\"You can't purchase this item!\"");
                        }
                        else
                        {
                            GameObject gameObject = border.Tag as GameObject;
                            TextTyper.Start("\"" + gameObject.Description + "\n" + "Would you like to purchase this?\"");
                            PrepareToBuySelectedShopItem(gameObject);
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Hides the shop list and asks through the typer whether to sell for the gold value of the
        /// item's SpecialPowerComponent. It fills the confirm dialog with the item's image, name
        /// and that same price, then labels the confirm button "Sell Item" with the ItemHolder as
        /// its Tag for OnTextButtonClick.
        /// </summary>
        void PrepareToSellSelectedShopItem(ItemHolder itemHolder)
        {
            ShopPanelList.Visibility = Visibility.Collapsed;
            TextTyper.Start("\"" + "Would you like to sell this item for " + itemHolder.Object.GetComponent<SpecialPowerComponent>().Gold + " gold?" + "\"");
            Grid confirmCanvas = (Grid)ConfirmPurchaseCanvas.Children[0];
            PresentatorHelpers.LoadImage((ImageBrush)((Border)((Border)confirmCanvas.Children[0]).Child).Background,
                itemHolder.Object.Image);
            ((TextBlock)confirmCanvas.Children[1]).Text = itemHolder.Object.DisplayName;
            ((TextBlock)confirmCanvas.Children[2]).Text = itemHolder.Object.GetComponent<SpecialPowerComponent>().Gold.ToString();

            ConfirmPurchaseCanvas.Visibility = Visibility.Visible;
            ((TextBlock)buySellItemButton.Children[1]).Text = "Sell Item";
            // Label and Tag are set together; the confirm branch relies on both matching.
            buySellItemButton.Tag = itemHolder;
        }

        /// <summary>
        /// Same dialog setup as the sell path, but labelled "Buy Item" with the GameObject as Tag;
        /// the prompt text comes from the caller, which starts the typer before calling this.
        /// </summary>
        void PrepareToBuySelectedShopItem(GameObject gameObject)
        {
            ShopPanelList.Visibility = Visibility.Collapsed;
            Grid confirmCanvas = (Grid)ConfirmPurchaseCanvas.Children[0];
            PresentatorHelpers.LoadImage((ImageBrush)((Border)((Border)confirmCanvas.Children[0]).Child).Background,
                gameObject.Image);
            ((TextBlock)confirmCanvas.Children[1]).Text = gameObject.DisplayName;
            ((TextBlock)confirmCanvas.Children[2]).Text = gameObject.GetComponent<SpecialPowerComponent>().Gold.ToString();

            ConfirmPurchaseCanvas.Visibility = Visibility.Visible;
            ((TextBlock)buySellItemButton.Children[1]).Text = "Buy Item";
            buySellItemButton.Tag = gameObject;
        }

        /// <summary>
        /// Per-frame entry point. UpdateCutscene runs first, so the village background size set
        /// after it replaces the one set inside the village branch. After that the outline pulse,
        /// the animator and the shop cooldown advance.
        /// </summary>
        public void UpdateVisuals(float timeElapsed, float timeElapsedStart)
        {
            UpdateCutscene(timeElapsed, timeElapsedStart);
       
            // The background fills the height at a 16:9 width and is centred: with ActualHeight
            // 720, ActualWidth 1366 and ScaleFactorReverse 1 it is 1280 wide with a left of 43.
            villageBackground.Height = ActualHeight * Application.Current.ScaleFactorReverse;
            villageBackground.Width = 1.7777778f * villageBackground.Height;
            Canvas.SetLeft(villageBackground, ((ActualWidth * Application.Current.ScaleFactorReverse) - villageBackground.Width) / 2.0f);
            Canvas.SetLeft(villageBackgroundOutline, ((ActualWidth * Application.Current.ScaleFactorReverse) - villageBackground.Width) / 2.0f);

            // Triangle wave for the outline opacity: at speed 1 it takes 0.8 time units to rise
            // from 0 to 0.8 and the same to fall back.
            OutlineAlphaAnimation += OutlineAlphaAnimationSpeed * timeElapsed;
            if (OutlineAlphaAnimation >= 0.8f)
            {
                OutlineAlphaAnimation = 0.8f;
                OutlineAlphaAnimationSpeed = -1.0f;
            }
            else if (OutlineAlphaAnimation <= 0.0f)
            {
                OutlineAlphaAnimation = 0.0f;
                OutlineAlphaAnimationSpeed = 1.0f;
            }
            villageBackgroundOutline.Opacity = OutlineAlphaAnimation;

            Animator.Update(timeElapsed, timeElapsedStart);

            // The cooldown counts down to 0 while holding the rows at 0.5. A negative result is
            // clamped to 0, and the next frame sees exactly 0 and sets -1.
            if (ShopCooldown > 0.0f)
            {
                ShopCooldown -= timeElapsed;
                if (ShopCooldown < 0.0f) ShopCooldown = 0.0f;
                for (int i = 0; i < ShopPanelList.Children.Count; i++)
                {
                    Grid grid = ShopPanelList.Children[i] as Grid;
                    grid.Opacity = 0.5f;
                }
            }
            else if (ShopCooldown == 0.0f)
            {
                ShopCooldown = -1.0f;
            }

        }

        /// <summary>
        /// Key presses have no effect on this control.
        /// </summary>
        public void OnAppKeyDown(Key key)
        {

        }

        public void OnAppKeyUp(Key key)
        {

        }
        /// <summary>
        /// Left-button presses are ignored; actions react to the release instead, through
        /// OnLeftButtonUp and the MouseLeftButtonUp handlers.
        /// </summary>
        public void OnLeftButtonDown(MouseButtonEventArgs e)
        {

        }

        /// <summary>
        /// Returns the village overlay to its idle state, with dialog, buttons, pointer, shop and
        /// hero items collapsed. ShopPanelList is left visible, so the next shop opens with its
        /// list shown.
        /// </summary>
        public void HideAllCommonVillageControls()
        {
            closeShopTextButton.Parent.Visibility = Visibility.Collapsed;
            VillageTalkGrid.Visibility = Visibility.Collapsed;
            acceptMissionButton.Visibility = Visibility.Collapsed;
            cancelMissionButton.Visibility = Visibility.Collapsed;
            talkTrianglePointer.Visibility = Visibility.Collapsed;
            adviceButton.Visibility = Visibility.Collapsed;
            ShopCanvas.Visibility = Visibility.Collapsed;
            ShopPanelList.Visibility = Visibility.Visible;
            HeroItemsCanvas.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Setting ConversationId to None is how the tutorial pointer and the shop updater learn
        /// that no NPC is talking.
        /// </summary>
        public void EndConversation()
        {
            HideAllCommonVillageControls();
            ConversationId = VillageNpcConversationId.None;
            ConfirmPurchaseCanvas.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Opens the talk bubble for an NPC: stores the id, resets the overlay, starts typing the
        /// text in quotes and shows accept and cancel. The switch places the bubble and relabels
        /// the buttons per NPC; only Oldman and Tavern make the advice button visible. The pointer
        /// is placed below the bubble, all buttons hide when showButtons is false, and the bottom
        /// interface is hidden with the animator at its max end.
        /// </summary>
        public void BeginConversation(VillageNpcConversationId id, string text, bool showButtons)
        {
            // Horizontal shift of the pointer from the bubble; it stays 0 for Blacksmith,
            // Magician, Tavern and None.
            float triangleMarginOffset = 0.0f;
            ConversationId = id;
            HideAllCommonVillageControls();
            TextTyper.Start("\"" + text + "\"");
            VillageTalkGrid.Visibility = Visibility.Visible;
            acceptMissionButton.Visibility = Visibility.Visible;
            adviceButton.Visibility = Visibility.Collapsed;
            cancelMissionButton.Visibility = Visibility.Visible;
            switch (id)
            {
                case VillageNpcConversationId.Alchemist:
                    {
                        VillageTalkGrid.Margin = new Thickness(593.0f, 0.0f, 0.0f, 224.0f);
                        ((TextBlock)acceptMissionButton.Children[1]).Text = "Browse Potions";
                        ((TextBlock)adviceButton.Children[1]).Text = "Do you offer any 'other' services?";
                        ((TextBlock)cancelMissionButton.Children[1]).Text = "See you later";
                        triangleMarginOffset = 110.0f;

                        break;
                    }
                case VillageNpcConversationId.Blacksmith:
                    {
                        VillageTalkGrid.Margin = new Thickness(81.0f, 0.0f, 0.0f, 299.0f);
                        ((TextBlock)acceptMissionButton.Children[1]).Text = "Show me your equipment";
                        ((TextBlock)adviceButton.Children[1]).Text = "I am not sure what to buy";
                        ((TextBlock)cancelMissionButton.Children[1]).Text = "Perhaps later";

                        break;
                    }
                case VillageNpcConversationId.Magician:
                    {
                        VillageTalkGrid.Margin = new Thickness(432.0f, 0.0f, 0.0f, 256.0f);
                        ((TextBlock)acceptMissionButton.Children[1]).Text = "Teach me";
                        ((TextBlock)adviceButton.Children[1]).Text = "Are you really a magician?";
                        ((TextBlock)cancelMissionButton.Children[1]).Text = "I will come again";

                        break;
                    }
                // None keeps whatever bubble margin and labels were set before.
                case VillageNpcConversationId.None:
                    break;
                case VillageNpcConversationId.Oldman:
                    {
                        VillageTalkGrid.Margin = new Thickness(-545.0f, 0.0f, 0.0f, 213.0f);
                        adviceButton.Visibility = Visibility.Visible;
                        triangleMarginOffset = -50.0f;
                        ((TextBlock)acceptMissionButton.Children[1]).Text = "Tell me about my next mission";
                        ((TextBlock)cancelMissionButton.Children[1]).Text = "I will be back later";
                        ((TextBlock)adviceButton.Children[1]).Text = "Give me some advice";
                        break;
                    }
                case VillageNpcConversationId.OldmanNextMission:
                    {
                        VillageTalkGrid.Margin = new Thickness(-545.0f, 0.0f, 0.0f, 213.0f);
                        triangleMarginOffset = -50.0f;
                        ((TextBlock)acceptMissionButton.Children[1]).Text = "I understand the evil i will face";
                        ((TextBlock)cancelMissionButton.Children[1]).Text = "I am not ready yet";
                        break;
                    }
                case VillageNpcConversationId.Tavern:
                    {
                        adviceButton.Visibility = Visibility.Visible;
                        VillageTalkGrid.Margin = new Thickness(-432.0f, 0.0f, 0.0f, 426.0f);
                        ((TextBlock)acceptMissionButton.Children[1]).Text = "I can use a good nights rest";
                        ((TextBlock)adviceButton.Children[1]).Text = "Lets get drunk!";
                        ((TextBlock)cancelMissionButton.Children[1]).Text = "I don't need it";
                        break;
                    }
            }
            talkTrianglePointer.Visibility = Visibility.Visible;
            // The pointer takes the bubble's margins, shifted horizontally by the offset, with its
            // bottom margin reduced by the pointer's height divided by 1.9. For the old man the
            // left is -545 - 50 = -595, and a pointer 38 high gets a bottom of 213 - 20 = 193.
            talkTrianglePointer.Margin = new Thickness(VillageTalkGrid.Margin.Left + triangleMarginOffset, VillageTalkGrid.Margin.Top,
                VillageTalkGrid.Margin.Right, VillageTalkGrid.Margin.Bottom - (talkTrianglePointer.Height / 1.9f));

            // Without buttons only the text shows, as for the tavern thank-you line.
            if (showButtons == false)
            {
                acceptMissionButton.Visibility = Visibility.Collapsed;
                adviceButton.Visibility = Visibility.Collapsed;
                cancelMissionButton.Visibility = Visibility.Collapsed;
            }
            //bottom interface hide
            Animator.PlayToMax();
            BottomInterfacePanel.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Shows text at the old man's bubble position without changing ConversationId, so the
        /// accept and cancel buttons, if shown, act on the conversation that was last begun. Unlike
        /// BeginConversation, it does not wrap the text in quotes, keeps the advice button hidden
        /// and leaves the animator and bottom panel alone.
        /// </summary>
        public void TalkOldMan(string text, bool useMissionButtons)
        {
            HideAllCommonVillageControls();
            TextTyper.Start(text);
            VillageTalkGrid.Visibility = Visibility.Visible;
            VillageTalkGrid.Margin = new Thickness(-545.0f, 0.0f, 0.0f, 213.0f);
            float triangleMarginOffset = -50.0f;
            if (useMissionButtons == true)
            {
                acceptMissionButton.Visibility = Visibility.Visible;
                cancelMissionButton.Visibility = Visibility.Visible;

            }
            talkTrianglePointer.Visibility = Visibility.Visible;
            talkTrianglePointer.Margin = new Thickness(VillageTalkGrid.Margin.Left + triangleMarginOffset, VillageTalkGrid.Margin.Top,
                VillageTalkGrid.Margin.Right, VillageTalkGrid.Margin.Bottom - (talkTrianglePointer.Height / 1.9f));

        }

        /// <summary>
        /// Shows the selected hero's belt items, one icon per belt slot index. A slot with an item
        /// gets its image and its ItemHolder as Tag, and a stack counter only when the stack is
        /// above 1. Empty slots, items without an image and a null hero collapse the icon.
        /// </summary>
        void UpdateSkillButtons(float timeElapsed, float timeElapsedStart)
        {
            MapObject mapObject = AppData.Session.HeroRefs[HeroIndexShoping];
            for (int i = 0; i < BeltIconsPanel.Children.Count; i++)
            {
                Border border = (Border)BeltIconsPanel.Children[i];
                if (mapObject == null)
                {
                    border.Visibility = Visibility.Collapsed;
                }
                else
                {
                    border.Visibility = Visibility.Visible;
                    ItemHolder itemHolder = AppSupportFunctions.FindItem(mapObject.Items,
                        EquipedSlot.Belt, i);
                    if (itemHolder != null)
                    {
                        border.Tag = itemHolder;
                        string imageString = itemHolder.Object.Image;
                        if (imageString != null)
                        {
                            border.Visibility = Visibility.Visible;
                            PresentatorHelpers.LoadImage((ImageBrush)border.Background, imageString);
                        }
                        else border.Visibility = Visibility.Collapsed;
                        // The counter's inner Border holds the TextBlock: a stack of 3 shows "3",
                        // and a stack of 1 hides the counter.
                        if (itemHolder.Stack <= 1) border.Child.Visibility = Visibility.Collapsed;
                        else
                        {
                            border.Child.Visibility = Visibility.Visible;
                            TextBlock stackText = (TextBlock)((Border)border.Child).Child;
                            stackText.Text = itemHolder.Stack.ToString();
                        }
                    }
                    else
                    {
                        border.Visibility = Visibility.Collapsed;
                    }
                }

            }
        }

        /// <summary>
        /// Village hit-testing on release. It does nothing while the pause grid shows and works
        /// only when the village screen is visible. The click point is tested against each NPC
        /// canvas's screen rectangle, edges included; the tests are separate ifs, so a point inside
        /// two rectangles would begin both conversations in turn and leave the last one.
        /// </summary>
        public void OnLeftButtonUp(MouseButtonEventArgs e)
        {
            if (App.Singleton.MainPage.pauseGrid.Visibility == Visibility.Visible)
            {
                return;
            }


            if (VillageScreen.Visibility == Visibility.Visible)
            {
                if (e.X >= VillageSelectStoryNPCCanvas.ScreenCoordinates.X &&
                    e.X <= VillageSelectStoryNPCCanvas.ScreenCoordinates.X + VillageSelectStoryNPCCanvas.ScreenCoordinates.Width
                    && e.Y >= VillageSelectStoryNPCCanvas.ScreenCoordinates.Y &&
                    e.Y <= VillageSelectStoryNPCCanvas.ScreenCoordinates.Y + VillageSelectStoryNPCCanvas.ScreenCoordinates.Height)
                {
                    // The old man cannot be started while the shop canvas is visible and the
                    // current conversation is one of the shop NPCs; the return also skips every
                    // NPC test after this one.
                    if (ShopCanvas.Visibility == Visibility.Visible)
                    {
                        if (ConversationId == VillageNpcConversationId.Alchemist ||
                            ConversationId == VillageNpcConversationId.Magician ||
                            ConversationId == VillageNpcConversationId.Blacksmith)
                            return;
                    }
                    AppAudio.PlaySfx(SoundId.InterfaceClick);
                    BeginConversation(VillageNpcConversationId.Oldman, "Greetings my old friend. Are you ready for your next adventure?", true);
                }
                // The blacksmith test has no shop guard, so clicking him begins his conversation
                // even while another shop is open.
                if (e.X >= VillageSelectBlacksmithNPCCanvas.ScreenCoordinates.X &&
                   e.X <= VillageSelectBlacksmithNPCCanvas.ScreenCoordinates.X + VillageSelectBlacksmithNPCCanvas.ScreenCoordinates.Width
                   && e.Y >= VillageSelectBlacksmithNPCCanvas.ScreenCoordinates.Y &&
                   e.Y <= VillageSelectBlacksmithNPCCanvas.ScreenCoordinates.Y + VillageSelectBlacksmithNPCCanvas.ScreenCoordinates.Height)
                {
                    AppAudio.PlaySfx(SoundId.InterfaceClick);
                    BeginConversation(VillageNpcConversationId.Blacksmith, "I am Dargo the Blacksmith, i have fine weapons armor that you can aid you in your quest",
                        true);

                }
                if (e.X >= VillageSelectTavernNPCCanvas.ScreenCoordinates.X &&
                    e.X <= VillageSelectTavernNPCCanvas.ScreenCoordinates.X + VillageSelectTavernNPCCanvas.ScreenCoordinates.Width
                    && e.Y >= VillageSelectTavernNPCCanvas.ScreenCoordinates.Y &&
                    e.Y <= VillageSelectTavernNPCCanvas.ScreenCoordinates.Y + VillageSelectTavernNPCCanvas.ScreenCoordinates.Height)
                {
                    // Same shop guard as the old man, applied to the tavern keeper.
                    if (ShopCanvas.Visibility == Visibility.Visible)
                    {
                        if (ConversationId == VillageNpcConversationId.Alchemist ||
                            ConversationId == VillageNpcConversationId.Magician ||
                            ConversationId == VillageNpcConversationId.Blacksmith)
                            return;
                    }
                    AppAudio.PlaySfx(SoundId.InterfaceClick);
                    BeginConversation(VillageNpcConversationId.Tavern,
                        "One nights rest at the tavern and you will start your next mission with an extra health point my friend, only for the bargain price of 140 gold pieces.\n" +
                        "What do you say?", true);
                }

                if (e.X >= VillageSelectSpellsNPCCanvas.ScreenCoordinates.X &&
                    e.X <= VillageSelectSpellsNPCCanvas.ScreenCoordinates.X + VillageSelectSpellsNPCCanvas.ScreenCoordinates.Width
                    && e.Y >= VillageSelectSpellsNPCCanvas.ScreenCoordinates.Y &&
                    e.Y <= VillageSelectSpellsNPCCanvas.ScreenCoordinates.Y + VillageSelectSpellsNPCCanvas.ScreenCoordinates.Height)
                {
                    // The magician and alchemist tests also have no shop guard.
                    AppAudio.PlaySfx(SoundId.InterfaceClick);
                    BeginConversation(VillageNpcConversationId.Magician, "My arcane knowledge can teach you great things, come and learn from me and you will remember this day as the day you learned from Uril the greatest magician", true);
                }
                if (e.X >= VillageSelectAlchemistNPCCanvas.ScreenCoordinates.X &&
                    e.X <= VillageSelectAlchemistNPCCanvas.ScreenCoordinates.X + VillageSelectAlchemistNPCCanvas.ScreenCoordinates.Width
                    && e.Y >= VillageSelectAlchemistNPCCanvas.ScreenCoordinates.Y &&
                    e.Y <= VillageSelectAlchemistNPCCanvas.ScreenCoordinates.Y + VillageSelectAlchemistNPCCanvas.ScreenCoordinates.Height)
                {
                    AppAudio.PlaySfx(SoundId.InterfaceClick);
                    BeginConversation(VillageNpcConversationId.Alchemist, "Welcome to our village stranger, my potions are full of exotic powers. Would you like to buy some?"
                        , true);

                }
            }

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
        /// Collapses the screen grids, then shows and fills the one named by AppData.Cutscene; each
        /// screen is refreshed from data every frame. After the switch it refills the hero item
        /// list when that is shown, advances the shared TextTyper and copies its text into the
        /// village bubble.
        /// </summary>
        public void UpdateCutscene(float timeElapsed, float timeElapsedStart)
        {

            GameIntroScreen.Visibility = Visibility.Collapsed;
            HeroIntroScreen.Visibility = Visibility.Collapsed;
            ScoreScreen.Visibility = Visibility.Collapsed;
            DeathScreenGrid.Visibility = Visibility.Collapsed;
            DeathScreenGrid.Visibility = Visibility.Collapsed;
            ChooseHeroScreen.Visibility = Visibility.Collapsed;
            AfterTutorialScreen.Visibility = Visibility.Collapsed;
            StartTutorialScreen.Visibility = Visibility.Collapsed;
            GameCompletedScreen.Visibility = Visibility.Collapsed;
            MissionBriefingScreen.Visibility = Visibility.Collapsed;
            DemoFinishedScreen.Visibility = Visibility.Collapsed;
            VillageScreen.Visibility = Visibility.Collapsed;
            LongDayScreen.Visibility = Visibility.Collapsed;

            switch (AppData.Cutscene)
            {
                case CutsceneId.MissionBriefing:
                    {
                        // The briefing is read from the checkpoint's adventure XML values Name,
                        // Description and Goals.
                        MissionBriefTitle.Text = AppData.Checkpoint.AdventureXml.GetValue("Name");
                        AdventureText.Text = AppData.Checkpoint.AdventureXml.GetValue("Description");
                        AdventureText_Copy.Text = AppData.Checkpoint.AdventureXml.GetValue("Goals");
                        MissionBriefingScreen.Visibility = Visibility.Visible;

                        break;
                    }
                case CutsceneId.GameIntro:
                    {
                        GameIntroScreen.Visibility = Visibility.Visible;
                        break;
                    }
                case CutsceneId.AfterLongDayInDungeons:
                    {
                        LongDayScreen.Visibility = Visibility.Visible;
                        // The long-day text mirrors the shared typer, which is started outside
                        // this method.
                        LongDayText.Text = TextTyper.TextTyped;

                        break;
                    }

                case CutsceneId.Village:
                    {
                        // Village frame: belt icons, hover effects, the tutorial arrow, the shop
                        // backdrop, the background, the portraits, the tavern night effect, the
                        // gold counter and the shop rows are updated here in that order.
                        UpdateSkillButtons(timeElapsed, timeElapsedStart);
                        for (int i = 0; i < BeltIconsPanel.Children.Count; i++)
                        {
                            Border border = (Border)BeltIconsPanel.Children[i];
                            MainMenu.CheckForMouseOverOrTouch(border, Color.FromArgb(255, 255, 200, 0));
                        }

                        MainMenu.CheckForMouseOverOrTouchScaleEffect(closeShopTextButton);
                        MainMenu.CheckForMouseOverOrTouchTextColorChange(
                           acceptMissionButton.Children[0],
                           (TextBlock)acceptMissionButton.Children[1], WhiteText, HighlightText);
                        MainMenu.CheckForMouseOverOrTouchTextColorChange(
                           adviceButton.Children[0],
                           (TextBlock)adviceButton.Children[1], WhiteText, HighlightText);
                        MainMenu.CheckForMouseOverOrTouchTextColorChange(
                           cancelMissionButton.Children[0],
                           (TextBlock)cancelMissionButton.Children[1], WhiteText, HighlightText);

                        MainMenu.CheckForMouseOverOrTouchTextColorChange(
                           buySellItemButton.Children[0],
                           (TextBlock)buySellItemButton.Children[1], WhiteText, HighlightText);
                        MainMenu.CheckForMouseOverOrTouchTextColorChange(
                           canceBuySellButton.Children[0],
                           (TextBlock)canceBuySellButton.Children[1], WhiteText, HighlightText);



                        //tutorial help
                        AnimationArrowY += AnimationArrowSpeed * timeElapsed;
                        // Arrow bob: at speed 40 it takes 0.25 time units to cross the range from
                        // -5 to 5.
                        if (AnimationArrowY >= 5.0f)
                        {
                            AnimationArrowY = 5.0f;
                            AnimationArrowSpeed = -40.0f;
                        }
                        else if (AnimationArrowY <= -5.0f)
                        {
                            AnimationArrowY = -5.0f;
                            AnimationArrowSpeed = 40.0f;
                        }
                        // The pointer is chosen again from scratch in each frame.
                        TutorialPointer = VillageTutorialPointer.None;


                        //pointer
                        if (AppData.Checkpoint.TutorialVillageBuyDisarmTraps == false && 420 <= AppData.Session.PartyGold)
                        {
                            // Disarm-traps tutorial, active while it is not done and the party has
                            // at least 420 gold. It points at the magician until his conversation
                            // is open, then at the accept button until the shop opens, then at the
                            // third portrait until the hero with Id DwarfHero is selected, and
                            // finally at the first shop row or, during confirmation, at the buy
                            // button.
                            if (ConversationId == VillageNpcConversationId.None || ConversationId != VillageNpcConversationId.Magician)
                            {
                                TutorialPointer = VillageTutorialPointer.Magician;
                            }
                            else if (ConversationId == VillageNpcConversationId.Magician && ShopCanvas.Visibility == Visibility.Collapsed)
                            {
                                TutorialPointer = VillageTutorialPointer.ActionButton;
                            }
                            else if (ConversationId == VillageNpcConversationId.Magician && AppData.Session.HeroRefs[HeroIndexShoping].Id != "DwarfHero" && ShopCanvas.Visibility == Visibility.Visible)
                            {
                                TutorialPointer = VillageTutorialPointer.HeroDwarf;
                            }
                            else if (ConversationId == VillageNpcConversationId.Magician && ShopCanvas.Visibility == Visibility.Visible)
                            {
                                if (ConfirmPurchaseCanvas.Visibility == Visibility.Visible)
                                {
                                    TutorialPointer = VillageTutorialPointer.BuyItem;
                                }
                                else
                                {
                                    TutorialPointer = VillageTutorialPointer.SpellDisarmTraps;
                                }
                            }
                        }
                        else
                        {
                            // Otherwise, until the mission is accepted, it points at the old man
                            // when nobody is talking and at the accept button during either
                            // old-man conversation.
                            if (AppData.Checkpoint.TutorialVillageAcceptedMission == false)
                            {
                                if (ConversationId == VillageNpcConversationId.None)
                                {
                                    TutorialPointer = VillageTutorialPointer.Oldman;
                                }
                                else if (ConversationId == VillageNpcConversationId.Oldman || ConversationId == VillageNpcConversationId.OldmanNextMission)
                                {
                                    TutorialPointer = VillageTutorialPointer.ActionButton;
                                }
                            }
                        }
                        // Targets that are screen elements are used only once the element has a
                        // non-zero width on screen; otherwise the arrow is collapsed for this
                        // frame.
                        if (TutorialPointer == VillageTutorialPointer.None)
                        {
                            ArrowHelper.Visibility = Visibility.Collapsed;

                        }
                        else
                        {
                            ArrowHelper.Visibility = Visibility.Visible;

                            if (TutorialPointer == VillageTutorialPointer.Oldman)
                            {
                                ArrowHelper.Margin = new Thickness(-598.0f, 261.0f, 0.0f, 0.0f);
                            }
                            else if (TutorialPointer == VillageTutorialPointer.SpellDisarmTraps && ShopPanelList.Children[0].ScreenCoordinates.Width != 0)
                            {
                                // Margin from the screen centre to the target: horizontally to its
                                // centre, vertically to half its height above its top, scaled back
                                // and doubled. With an 800-wide screen, a target X of 100 and a
                                // width of 200 at scale 1, diffX is 400 - 100 - 100 = 200 and the
                                // left margin -400.
                                float diffX = ((Application.Current.ScreenWidth / 2.0f) - ShopPanelList.Children[0].ScreenCoordinates.X - ShopPanelList.Children[0].ScreenCoordinates.Width / 2.0f) * Application.Current.ScaleFactorReverse;
                                float diffY = ((Application.Current.ScreenHeight / 2.0f) - ShopPanelList.Children[0].ScreenCoordinates.Y + ShopPanelList.Children[0].ScreenCoordinates.Height / 2.0f) * Application.Current.ScaleFactorReverse;
                                ArrowHelper.Margin = new Thickness(-diffX * 2.0f, -diffY * 2.0f, 0.0f, 0.0f);
                            }
                            else if (TutorialPointer == VillageTutorialPointer.Magician)
                            {
                                ArrowHelper.Margin = new Thickness(434.0f, 148.0f, 0.0f, 0.0f);
                            }
                            else if (TutorialPointer == VillageTutorialPointer.HeroDwarf && ThirdHeroSelectCanvas.ScreenCoordinates.Width != 0)
                            {
                                float diffX = ((Application.Current.ScreenWidth / 2.0f) - ThirdHeroSelectCanvas.ScreenCoordinates.X - ThirdHeroSelectCanvas.ScreenCoordinates.Width / 2.0f) * Application.Current.ScaleFactorReverse;
                                float diffY = ((Application.Current.ScreenHeight / 2.0f) - ThirdHeroSelectCanvas.ScreenCoordinates.Y + ThirdHeroSelectCanvas.ScreenCoordinates.Height / 2.0f) * Application.Current.ScaleFactorReverse;
                                ArrowHelper.Margin = new Thickness(-diffX * 2.0f, -diffY * 2.0f, 0.0f, 0.0f);
                            }
                            else if (TutorialPointer == VillageTutorialPointer.BuyItem && buySellItemButton.ScreenCoordinates.Width != 0)
                            {
                                float diffX = ((Application.Current.ScreenWidth / 2.0f) - buySellItemButton.ScreenCoordinates.X - buySellItemButton.ScreenCoordinates.Width / 2.0f) * Application.Current.ScaleFactorReverse;
                                float diffY = ((Application.Current.ScreenHeight / 2.0f) - buySellItemButton.ScreenCoordinates.Y + buySellItemButton.ScreenCoordinates.Height / 2.0f) * Application.Current.ScaleFactorReverse;
                                ArrowHelper.Margin = new Thickness(-diffX * 2.0f, -diffY * 2.0f, 0.0f, 0.0f);
                            }
                            else if (TutorialPointer == VillageTutorialPointer.ActionButton && acceptMissionButton.ScreenCoordinates.Width != 0)
                            {
                                float diffX = ((Application.Current.ScreenWidth / 2.0f) - acceptMissionButton.ScreenCoordinates.X - acceptMissionButton.ScreenCoordinates.Width / 2.0f) * Application.Current.ScaleFactorReverse;
                                float diffY = ((Application.Current.ScreenHeight / 2.0f) - acceptMissionButton.ScreenCoordinates.Y + acceptMissionButton.ScreenCoordinates.Height / 2.0f) * Application.Current.ScaleFactorReverse;
                                ArrowHelper.Margin = new Thickness(-diffX * 2.0f, -diffY * 2.0f, 0.0f, 0.0f);
                            }
                            else if (TutorialPointer == VillageTutorialPointer.AdviceButton && adviceButton.ScreenCoordinates.Width != 0)
                            {
                                float diffX = ((Application.Current.ScreenWidth / 2.0f) - adviceButton.ScreenCoordinates.X - adviceButton.ScreenCoordinates.Width / 2.0f) * Application.Current.ScaleFactorReverse;
                                float diffY = ((Application.Current.ScreenHeight / 2.0f) - adviceButton.ScreenCoordinates.Y + adviceButton.ScreenCoordinates.Height / 2.0f) * Application.Current.ScaleFactorReverse;
                                ArrowHelper.Margin = new Thickness(-diffX * 2.0f, -diffY * 2.0f, 0.0f, 0.0f);
                            }
                            else ArrowHelper.Visibility = Visibility.Collapsed;
                        }
                        // Adds a fixed 10 to the left and the bob offset to the top of whichever
                        // margin was set.
                        ArrowHelper.Margin = new Thickness(ArrowHelper.Margin.Left + 10.0f, ArrowHelper.Margin.Top + AnimationArrowY, 0.0f, 0.0f);

                        // The shop backdrop fades in at 6 and out at 8 per time unit, and it is
                        // collapsed only once it reaches 0.
                        if (ShopCanvas.Visibility == Visibility.Visible)
                        {
                            shopingBackgroundFade.Visibility = Visibility.Visible;
                            shopingBackgroundFade.Opacity += timeElapsed * 6.0f;
                            if (shopingBackgroundFade.Opacity >= 1.0f)
                            {
                                shopingBackgroundFade.Opacity = 1.0f;
                            }
                        }
                        else
                        {
                            shopingBackgroundFade.Opacity -= timeElapsed * 8.0f;
                            if (shopingBackgroundFade.Opacity <= 0.0f)
                            {
                                shopingBackgroundFade.Opacity = 0.0f;
                                shopingBackgroundFade.Visibility = Visibility.Collapsed;
                            }
                        }
                        float topOffset = 0.0f;
                        villageBackground.Height = (ActualHeight - topOffset) * Application.Current.ScaleFactorReverse;
                        villageBackground.Width = 1.7775f * villageBackground.Height;
                        Canvas.SetLeft(villageBackground, ((ActualWidth * Application.Current.ScaleFactorReverse) - villageBackground.Width) / 2.0f);
                        Canvas.SetTop(villageBackground, topOffset);
                        // Portraits: all three collapse, then one is shown per session hero, so
                        // HeroRefs may hold at most three heroes and each hero's image path needs
                        // at least three characters.
                        Image[] shopCharacters = new Image[] { shopHero0, shopHero1, shopHero2 };
                        for (int i = 0; i < shopCharacters.Length; i++)
                        {
                            shopCharacters[i].Visibility = Visibility.Collapsed;
                        }

                        for (int i = 0; i < AppData.Session.HeroRefs.Count; i++)
                        {
                            shopCharacters[i].Visibility = Visibility.Visible;
                            // Backslashes become forward slashes, then the third character is
                            // replaced by a backslash: "ab/cd" becomes "ab\cd".
                            string imagePath = AppData.Session.HeroRefs[i].Image.Replace('\\', '/');
                            imagePath = imagePath.Remove(2, 1);
                            imagePath = imagePath.Insert(2, "\\");
                            // The portrait's image source is replaced with the rebuilt path every
                            // frame.
                            shopCharacters[i].Source.UriSource = new Uri(imagePath, UriKind.RelativeOrAbsolute);
                        }


                        // Only the selected hero's portrait is highlighted, in green. The
                        // selection background and arrow move to fixed left offsets 85/108,
                        // 154/177 and 225/248 for heroes 0, 1 and 2, multiplied by
                        // InterfaceScaleFactor on IPhone; hero 1 at a factor of 1.5 gets 231 and
                        // 265.5.
                        shopHero0.IsHighlighted = false;
                        shopHero1.IsHighlighted = false;
                        shopHero2.IsHighlighted = false;

                        if (HeroIndexShoping == 0)
                        {
                            shopHero0.IsHighlighted = true;
                            shopHero0.HighlightedColor = Color.FromArgb(255, 0, 255, 0);
                            if (AppData.SettingsId == HardwareSettings.IPhone)
                            {
                                SelectedShopCharacterBg.Margin = new Thickness(85.0f * AppConstants.InterfaceScaleFactor, SelectedShopCharacterBg.Margin.Top, SelectedShopCharacterBg.Margin.Right, SelectedShopCharacterBg.Margin.Bottom);
                                SelectedShopCharacterArrow.Margin = new Thickness(108.0f * AppConstants.InterfaceScaleFactor, SelectedShopCharacterArrow.Margin.Top, SelectedShopCharacterArrow.Margin.Right, SelectedShopCharacterArrow.Margin.Bottom);
                            }
                            else
                            {
                                SelectedShopCharacterBg.Margin = new Thickness(85.0f, SelectedShopCharacterBg.Margin.Top, SelectedShopCharacterBg.Margin.Right, SelectedShopCharacterBg.Margin.Bottom);
                                SelectedShopCharacterArrow.Margin = new Thickness(108.0f, SelectedShopCharacterArrow.Margin.Top, SelectedShopCharacterArrow.Margin.Right, SelectedShopCharacterArrow.Margin.Bottom);
                            }
                        }
                        else if (HeroIndexShoping == 1)
                        {
                            shopHero1.IsHighlighted = true;
                            shopHero1.HighlightedColor = Color.FromArgb(255, 0, 255, 0);
                            if (AppData.SettingsId == HardwareSettings.IPhone)
                            {
                                SelectedShopCharacterBg.Margin = new Thickness(154.0f * AppConstants.InterfaceScaleFactor, SelectedShopCharacterBg.Margin.Top, SelectedShopCharacterBg.Margin.Right, SelectedShopCharacterBg.Margin.Bottom);
                                SelectedShopCharacterArrow.Margin = new Thickness(177.0f * AppConstants.InterfaceScaleFactor, SelectedShopCharacterArrow.Margin.Top, SelectedShopCharacterArrow.Margin.Right, SelectedShopCharacterArrow.Margin.Bottom);
                            }
                            else
                            {
                                SelectedShopCharacterBg.Margin = new Thickness(154.0f, SelectedShopCharacterBg.Margin.Top, SelectedShopCharacterBg.Margin.Right, SelectedShopCharacterBg.Margin.Bottom);
                                SelectedShopCharacterArrow.Margin = new Thickness(177.0f, SelectedShopCharacterArrow.Margin.Top, SelectedShopCharacterArrow.Margin.Right, SelectedShopCharacterArrow.Margin.Bottom);
                            }
                        }
                        else if (HeroIndexShoping == 2)
                        {
                            shopHero2.IsHighlighted = true;
                            shopHero2.HighlightedColor = Color.FromArgb(255, 0, 255, 0);
                            if (AppData.SettingsId == HardwareSettings.IPhone)
                            {
                                SelectedShopCharacterBg.Margin = new Thickness(225.0f * AppConstants.InterfaceScaleFactor, SelectedShopCharacterBg.Margin.Top, SelectedShopCharacterBg.Margin.Right, SelectedShopCharacterBg.Margin.Bottom);
                                SelectedShopCharacterArrow.Margin = new Thickness(248.0f * AppConstants.InterfaceScaleFactor, SelectedShopCharacterArrow.Margin.Top, SelectedShopCharacterArrow.Margin.Right, SelectedShopCharacterArrow.Margin.Bottom);
                            }
                            else
                            {
                                SelectedShopCharacterBg.Margin = new Thickness(225.0f, SelectedShopCharacterBg.Margin.Top, SelectedShopCharacterBg.Margin.Right, SelectedShopCharacterBg.Margin.Bottom);
                                SelectedShopCharacterArrow.Margin = new Thickness(248.0f, SelectedShopCharacterArrow.Margin.Top, SelectedShopCharacterArrow.Margin.Right, SelectedShopCharacterArrow.Margin.Bottom);
                            }
                        }

                        for (int i = 0; i < ShopPanelList.Children.Count; i++)
                        {

                            MainMenu.CheckForMouseOverOrTouch(ShopPanelList.Children[i], Color.FromArgb(255, 255, 200, 0));
                        }
                        // The village grid itself becomes visible after its contents have been
                        // updated.
                        VillageScreen.Visibility = Visibility.Visible;
                        // Second half of the tavern rest: once the black screen is fully opaque,
                        // the flag is cleared, the thank-you line shows without buttons, and the
                        // screen fades back to white over 2.
                        if (App.Singleton.MainPage.BlackScreen.Opacity >= 1.0f && IsPlayingNightDayEffect == true)
                        {
                            IsPlayingNightDayEffect = false;
                            BeginConversation(VillageNpcConversationId.Tavern, "Thank you for staying and good luck to you!", false);
                            App.Singleton.MainPage.TurntoWhite(2.0f);
                        }
                        gameGoldText.Text = AppData.Session.PartyGold.ToString();
                        // Runs every village frame; it resets the rows itself whenever no shop
                        // list is open.
                        UpdateShopItemsForHero(ConversationId, timeElapsed);

                        // While an NPC is talking and the bottom panel is hidden, the skeleton and
                        // the gold counter are hidden too.
                        if (ConversationId != VillageNpcConversationId.None && BottomInterfacePanel.Visibility == Visibility.Collapsed)
                        {
                            mainMenuInterfaceSkeleton.Visibility = Visibility.Collapsed;
                            gameGoldText.Visibility = Visibility.Collapsed;
                        }
                        else
                        {
                            mainMenuInterfaceSkeleton.Visibility = Visibility.Visible;
                            gameGoldText.Visibility = Visibility.Visible;
                        }

                        break;
                    }
                case CutsceneId.GameCompleted:
                    {
                        // The ending background fills the height at width 1.7775 times that
                        // height, centred like the village background.
                        eldBackground.Height = ActualHeight * Application.Current.ScaleFactorReverse;
                        eldBackground.Width = 1.7775f * eldBackground.Height;
                        Canvas.SetLeft(eldBackground, ((ActualWidth * Application.Current.ScaleFactorReverse) - eldBackground.Width) / 2.0f);

                        // The final screen shows the session's TotalScore plus the current Score;
                        // 1200 and 240 show 1440.
                        ExitWindowsDemo_Copy2.Text = (AppData.Session.TotalScore + AppData.Session.Score).ToString();
                        DemoFinishedScreen.Visibility = Visibility.Visible;
                        break;
                    }
                case CutsceneId.AfterTutorial:
                    {
                        AfterTutorialScreen.Visibility = Visibility.Visible;
                        break;
                    }

                case CutsceneId.StartTutorial:
                    {
                        StartTutorialScreen.Visibility = Visibility.Visible;
                        break;
                    }
                case CutsceneId.HeroIntro:
                    {
                        //background seting
                        PaperBackgroundImage.Height = ActualHeight * Application.Current.ScaleFactorReverse;
                        PaperBackgroundImage.Width = 1.7775f * PaperBackgroundImage.Height;
                        Canvas.SetLeft(PaperBackgroundImage, ((ActualWidth * Application.Current.ScaleFactorReverse) - PaperBackgroundImage.Width) / 2.0f);
                        HeroIntroScreen.Visibility = Visibility.Visible;
                        // Accept button pulse: the scale goes from 1.0 to 1.07 and back at 0.2 per
                        // time unit, 0.35 units each way.
                        ButtonScaleAnimationValue += ButtonScaleAnimationSpeed * timeElapsed;
                        if (ButtonScaleAnimationValue >= 0.07f)
                        {
                            ButtonScaleAnimationValue = 0.07f;
                            ButtonScaleAnimationSpeed = -0.2f;
                        }
                        else if (ButtonScaleAnimationValue <= 0.0f)
                        {
                            ButtonScaleAnimationValue = 0.0f;
                            ButtonScaleAnimationSpeed = 0.2f;
                        }
                        HeroIntroAccepText.Scale = 1.0f + ButtonScaleAnimationValue;
                        break;
                    }
                case CutsceneId.ChooseWhoToBe:
                    {
                        ChooseHeroScreen.Visibility = Visibility.Visible;
                        break;
                    }
                case CutsceneId.ScoreScreen:
                    {
                        ScoreScreen.Visibility = Visibility.Visible;
                        // Score tally: it walks every object of every map area and counts each
                        // kind along with how many were done; gold is summed over hero characters
                        // only.
                        int totalDoors = 0;
                        int totalDoorsOpened = 0;
                        int totalMonsters = 0;
                        int totalMonstersKilled = 0;
                        int totalTraps = 0;
                        int totalTrapsDisarmed = 0;
                        int totalGold = 0;
                        int totalSearchables = 0;
                        int totalSearchablesFound = 0;
                        int totalTeleport = 0;
                        int totalTeleportFound = 0;
                        int totalItems = 0;
                        int totalItemsFound = 0;
                        int score = 0;
                        int totalBreakables = 0;
                        int totalBreakablesBroken = 0;

                        for (int j = 0; j < AppData.Session.Map.Areas.Count; j++)
                        {
                            MapArea area = AppData.Session.Map.Areas[j];
                            for (int i = 0; i < area.MapObjects.Count; i++)
                            {
                                MapObject mapObject = area.MapObjects[i];
                                if (mapObject.Type == MapObjectType.Door)
                                {
                                    totalDoors++;
                                    if (mapObject.IsOpen)
                                    {
                                        totalDoorsOpened++;
                                    }
                                }
                                if (mapObject.Type == MapObjectType.Character)
                                {
                                    if (mapObject.CharacterType == CharacterTypeId.Monster)
                                    {
                                        totalMonsters++;
                                        if (mapObject.IsDead)
                                            totalMonstersKilled++;
                                    }
                                }
                                if (mapObject.Type == MapObjectType.Character)
                                {
                                    if (mapObject.CharacterType == CharacterTypeId.Hero)
                                    {
                                        totalGold += mapObject.Gold;
                                    }
                                }

                                if (mapObject.Type == MapObjectType.Trap)
                                {
                                    totalTraps++;
                                    if (mapObject.IsDisarmed)
                                        totalTrapsDisarmed++;
                                }
                                if (mapObject.Type == MapObjectType.Pickup)
                                {
                                    totalItems++;
                                    if (mapObject.IsHidden)
                                        totalItemsFound++;
                                }
                                if (mapObject.Type == MapObjectType.Searchable)
                                {
                                    totalSearchables++;
                                    if (mapObject.HasSearched)
                                        totalSearchablesFound++;
                                }
                                if (mapObject.Type == MapObjectType.Teleporter)
                                {
                                    totalTeleport++;
                                    if (mapObject.IsHidden == false)
                                        totalTeleportFound++;
                                }
                                if (mapObject.Type == MapObjectType.BreakableTreasure)
                                {
                                    totalBreakables++;
                                    if (mapObject.IsBroken)
                                        totalBreakablesBroken++;
                                }
                            }
                        }
                        TrapsDisarmedText.Text = totalTrapsDisarmed + "/" + totalTraps;
                        DoorsOpenedText.Text = totalDoorsOpened + "/" + totalDoors;
                        MonstersKilledText.Text = totalMonstersKilled + "/" + totalMonsters;
                        // Turns remaining is MaxTurns − Turn, and each remaining turn is worth 35
                        // points in the score below. For example, with 20 maximum turns and turn 15 this
                        // shows 5 turns remaining and adds 175 points.
                        TurnTookText.Text = (AppData.Session.MaxTurns - AppData.Session.Turn) + " turns remaining";
                        SearchablesText.Text = totalSearchablesFound + "/" + totalSearchables;
                        SecretDoorsFoundText.Text = totalTeleportFound + "/" + totalTeleport;
                        PickupItemsText.Text = totalItemsFound + "/" + totalItems;
                        GoldText.Text = totalGold + " pieces";
                        ObjectsDestroyedText.Text = totalBreakablesBroken + "/" + totalBreakables;
                        // Each counted success is worth 10 points and each gold piece 1: 3 traps,
                        // 5 doors and 4 monsters with 120 gold and nothing else give 30 + 50 + 40
                        // + 120 = 240, before the turn bonus.
                        score += totalTrapsDisarmed * 10;
                        score += totalDoorsOpened * 10;
                        score += totalMonstersKilled * 10;
                        score += totalSearchablesFound * 10;
                        score += totalTeleportFound * 10;
                        score += totalItemsFound * 10;
                        score += totalGold * 1;
                        score += totalBreakablesBroken * 10;
                        score += (AppData.Session.MaxTurns - AppData.Session.Turn) * 35;
                        TotalScoreText.Text = score.ToString();
                        break;
                    }
                case CutsceneId.DeathScreen:
                    {
                        DeathScreenGrid.Visibility = Visibility.Visible;
                        break;
                    }
                case CutsceneId.AzkallorDead:
                    {
                        // The ending speech template is looked up and applied to a new TextHeader
                        // every frame; only a change in its text restarts the typing.
                        XmlData data = AppData.Templates.FindTemplate("Text", "EndingSpeech");
                        TextHeader endingSpeech = new TextHeader();
                        AppData.Templates.SetTemplateValuesOnObject(endingSpeech, data);

                        // The typing starts over only when the speech is not yet being typed.
                        if (TextToType != endingSpeech.Text)
                        {
                            TextTypedSoFar = "";
                            CurrentLine = "";
                            CurrentWord = "";

                            TextToType = endingSpeech.Text;
                            CharacterIndex = 0;
                            IsCompleted = false;
                            LastTimeTyped = 0.0f;
                            Speed = 60;
                            Scale = 1.0f;
                        }
                        if (!IsCompleted && TextToType != null)
                        {
                            float timeSinceLastTyped = (timeElapsed / 1000.0f) - LastTimeTyped;
                            if (timeSinceLastTyped >= Speed)
                            {
                                // Characters collect in CurrentWord. When the next character is a
                                // space or a newline, the word moves to CurrentLine and that
                                // separator is added to the line at once; on the next step a lone
                                // space word is dropped. For "ab c" the line is "ab " after b, and
                                // "ab c" when c, the last character, completes the text.
                                CurrentWord += TextToType[CharacterIndex];
                                if (CurrentWord == " ") CurrentWord = "";
                                CharacterIndex++;

                                bool moveWordToLine = false;
                                if (CharacterIndex < TextToType.Length)
                                {
                                    //checks for space
                                    if (TextToType[CharacterIndex] == ' ' || TextToType[CharacterIndex] == '\n')
                                    {
                                        //word completed, move to line but don't abandon current word
                                        moveWordToLine = true;
                                    }
                                }
                                else
                                {
                                    //completed
                                    moveWordToLine = true;
                                    // Completion flushes the last word and records
                                    // timeElapsedStart as the finish time.
                                    IsCompleted = true;
                                    TimeFinished = timeElapsedStart;
                                }
                                if (moveWordToLine)
                                {
                                    //only moves word, does not abandon character at current position
                                    CurrentLine += CurrentWord;
                                    CurrentWord = "";
                                    //move the rest of chars
                                    if (CharacterIndex < TextToType.Length)
                                    {
                                        CurrentLine += TextToType[CharacterIndex];
                                    }
                                }
                                LastTimeTyped = (timeElapsed / 1000.0f);
                            }

                        }
                        break;
                    }

            }//end of switch
            // The hero item list is refilled every frame while its canvas is visible.
            if (HeroItemsCanvas.Visibility == Visibility.Visible)
            {
                FillHeroItemListFromHero(AppData.Session.HeroRefs[0]);
            }
            // The typer advances after the switch, and the village bubble copies its text only
            // while the bubble is shown.
            TextTyper.Update(timeElapsed, timeElapsedStart);
            if (VillageTalkGrid.Visibility == Visibility.Visible)
            {
                VillageTalkText.Text = TextTyper.TextTyped;
            }
        }
        /// <summary>
        /// No per-phase update is done in this control.
        /// </summary>
        public void UpdatePhase(float timeElapsed, float timeElapsedStart)
        {
        }
    }
}
