/*
 * Runs the game's title menu. The constructor loads the markup, wires every clickable element to
 * one click handler and hides the save-slot and online screens. UpdateVisuals, given the elapsed
 * time on each call, then animates the menu. OnMainMenuButtonClick dispatches on the sender: it
 * switches panel visibility, deletes or loads checkpoint files for three save slots, starts fades
 * to black with a PresentationData state, or opens social links. The click handler and
 * UpdateVisuals share state through FadeMainButtons and FadeContinueButtons: a click sets one to
 * FadingOut, and the per-frame switch finishes the fade, collapses that group and sets the other
 * to Visible so it fades in. Hover highlights, the pulse on unvisited links, the credits slide
 * driven by Animator and the background size are recomputed on every call.
 */
using CyroRix;
using System;
using System.Windows;
using System.Windows.Controls;
using UnityEngine;
using Social = UnityEngine.Social;
using Application = System.Windows.Application;
using Color = System.Windows.Controls.Color;
using Canvas = System.Windows.Controls.Canvas;
using Grid = System.Windows.Controls.Grid;
using Image = System.Windows.Controls.Image;
using System.IO;

namespace DarkQuestSilverlight.Controls
{
    /// <summary>
    /// Implements IUpdateVisuals and has no timer of its own, so fades, pulses and highlights
    /// advance only when UpdateVisuals is called.
    /// </summary>
    public class MainMenu : UserControl, IUpdateVisuals
    {
        /// <summary>
        /// Element references that InitializeComponent fills from the markup; each field's name
        /// matches the name string it is looked up by.
        /// </summary>
        internal Grid LayoutRoot;
        internal Grid SelectAdventure;
        internal StackPanel AdventuresPanelHolder;
        internal StackPanel AdventuresPanel;
        internal TextBlock PartyHeroGoldText3;
        internal TextBlock PartyHeroGoldText1_Copy6;
        internal TextBlock PartyHeroGoldText1_Copy7;
        internal TextBlock PartyHeroGoldText1_Copy8;
        internal TextBlock PartyHeroGoldText1_Copy9;
        internal TextBlock PartyHeroGoldText1_Copy10;
        internal TextBlock PartyHeroGoldText1_Copy11;
        internal TextBlock AdventureTitle;
        internal TextBlock AdventureDescription;
        internal TextBlock PartyHeroGoldText2_Copy4;
        internal TextBlock PartyHeroGoldText2_Copy6;
        internal TextBlock PartyHeroGoldText2_Copy5;
        internal TextBlock PartyHeroGoldText2_Copy1;
        internal TextBlock PartyHeroGoldText2_Copy2;
        internal TextBlock PartyHeroGoldText2_Copy7;
        internal TextBlock PlayButton;
        internal Grid TitleScreen;
        internal Image BackgroundCG;
        internal Grid MenuPanel;
        internal StackPanel DemoPanel;
        internal TextBlock LocalMultiplayerText_Copy;
        internal TextBlock OnlineText_Copy;
        internal TextBlock OptionsText_Copy;
        internal TextBlock CreditsText_Copy;
        internal TextBlock DemoExitText;
        internal StackPanel DemoCreditsPAnel;
        internal TextBlock DemoOptionsText1;
        internal TextBlock PlayDemoText1;
        internal TextBlock DemoCreditsText1_Copy;
        internal TextBlock DemoCreditsText1_Copy1;
        internal TextBlock DemoCreditsExitText;
        internal StackPanel OnlineMenuPanel;
        internal TextBlock OnlineNews;
        internal TextBlock OnlineChat;
        internal TextBlock OnlineGames;
        internal TextBlock LeaderboardsText;
        internal TextBlock AchievementsText;
        internal TextBlock OnlineLogout;
        internal StackPanel OptionsMenuPanel;
        internal TextBlock FullscreenModeOptions;
        internal TextBlock FullscreenModeOptions_Copy;
        internal TextBlock FullscreenModeOptions_Copy1;
        internal TextBlock FullscreenModeOptions_Copy2;
        internal TextBlock BackFromOptions;
        internal StackPanel MainMenuPanel;
        internal TextBlock CampaignText;
        internal TextBlock LocalMultiplayerText;
        internal TextBlock OnlineText;
        internal TextBlock LaunchEditorText;
        internal TextBlock OptionsText;
        internal TextBlock CreditsText;
        internal TextBlock ExitApp;
        internal StackPanel CampgainMenu;
        internal TextBlock ContinueCampgain;
        internal TextBlock StartNewCampgain;
        internal TextBlock BackFromCampgainMenu;
        internal StackPanel CreditsMenuPanel;
        internal TextBlock CreditsTitle0_Copy3;
        internal TextBlock CreditsName0_Copy3;
        internal TextBlock CreditsTitle0_Copy4;
        internal TextBlock CreditsName0_Copy4;
        internal TextBlock CreditsTitle0_Copy5;
        internal TextBlock CreditsName0_Copy5;
        internal TextBlock CreditsTitle0_Copy6;
        internal TextBlock CreditsName0_Copy6;
        internal TextBlock BackFromCreditsTextButton;
        internal StackPanel ContinueCampgainPanel;
        internal TextBlock GameSaveName0;
        internal TextBlock GameSaveName1;
        internal TextBlock GameSaveName2;
        internal TextBlock GameSaveName3;
        internal TextBlock BackToCampgainMenu;
        internal TextBlock CompanyPanel;
        internal TextBlock CompanyPanel_Copy;
        internal TextBlock CompanyPanel_Copy1;
        internal TextBlock AdventureTitle2_Copy1;
        /// <summary>
        /// Save-slot screen; its visibility and opacity are driven by the FadeContinueButtons state
        /// in UpdateVisuals.
        /// </summary>
        internal Grid GridContinueSlotsScreen;
        internal Grid ContinueStart2;
        internal Image ContinueGameText2;
        internal Image StartNewGameText2;
        internal Image DeleteSaveSlot3;
        internal Image ProgressBarSlot3;
        internal Grid ContinueStart1;
        internal Image ContinueGameText1;
        internal Image StartNewGameText1;
        internal Image DeleteSaveSlot2;
        internal Image ProgressBarSlot2;
        internal Grid ContinueStart0;
        internal Image ContinueGameText0;
        internal Image StartNewGameText0;
        internal Image DeleteSaveSlot1;
        internal Image ProgressBarSlot1;
        internal Image ___No_Name_;
        internal Border goBackFromSaveSlots;
        internal TextBlock DemoEditor;
        internal Image creditsButton;
        internal TextBlock ContinueGameText;
        internal TextBlock SoundFxOnButtonText;
        internal TextBlock MusicButtonText;
        /// <summary>
        /// The parent containers of these five Border buttons are faded together by
        /// FadeMainButtons. Click branches test the parent's opacity, not the Border's own.
        /// </summary>
        internal Border PlayDemoText;
        internal Border leaderboardsButton;
        internal Border optionsButtonText;
        internal Border CreditsButtonText;
        internal Border exitGameButton;
        /// <summary>
        /// Credits backdrop and sliding holder, positioned on each UpdateVisuals call from
        /// Animator.LerpValue.
        /// </summary>
        internal Grid CreditsPanel;
        internal Grid CreditsPanelHolder;
        internal Border CreditsButtonText_Copy;
        internal StackPanel CreditsStackPanel;
        internal TextBlock CreditsTitle0;
        internal TextBlock CreditsName0;
        internal TextBlock CreditsTitle0_Copy;
        internal TextBlock CreditsName0_Copy;
        internal TextBlock CreditsTitle0_Copy1;
        internal TextBlock CreditsName0_Copy1;
        internal TextBlock CreditsTitle0_Copy2;
        internal TextBlock CreditsName0_Copy8;
        internal TextBlock CreditsName0_Copy11;
        internal TextBlock CreditsName0_Copy12;
        internal TextBlock CreditsName0_Copy2;
        internal TextBlock CreditsName0_Copy13;
        internal TextBlock CreditsName0_Copy14;
        internal TextBlock CreditsName0_Copy15;
        internal TextBlock CreditsName0_Copy9;
        internal TextBlock CreditsName0_Copy17;
        internal TextBlock CreditsName0_Copy7;
        internal TextBlock CreditsName0_Copy16;
        internal TextBlock CreditsName0_Copy18;
        internal TextBlock CreditsName0_Copy19;
        internal Image CloseOptionsbutton;
        /// <summary>
        /// Link images that pulse in UpdateVisuals while their Visited setting is off.
        /// </summary>
        internal Image syriVioLogo;
        internal Image facebookButton;
        internal Image twitterButton;
        internal Grid LoginScreen;
        internal TextBlock AdventureTitle5;
        internal TextBlock AdventureTitle1_Copy7;
        internal TextBlock AdventureTitle5_Copy;
        internal TextBlock AdventureTitle5_Copy1;
        internal TextBlock AdventureTitle5_Copy2;
        internal TextBlock AdventureTitle5_Copy3;
        internal Border OnlineScreen;
        internal Grid OnlineLoggedInScreen;
        internal Grid OnlineChatScreen;
        internal StackPanel ChatMessagesPanel;
        internal TextBlock AdventureTitle6;
        internal TextBlock AdventureTitle6_Copy;
        internal TextBlock AdventureTitle2;
        internal TextBlock AdventureTitle6_Copy1;
        internal TextBlock AdventureTitle7;
        internal TextBlock AdventureTitle6_Copy2;
        internal TextBlock AdventureTitle8;
        internal TextBlock AdventureTitle6_Copy3;
        internal TextBlock AdventureTitle9;
        internal TextBlock AdventureTitle6_Copy4;
        internal TextBlock AdventureTitle10;
        internal TextBlock AdventureTitle6_Copy5;
        internal TextBlock AdventureTitle11;
        internal TextBlock AdventureTitle6_Copy6;
        internal TextBlock AdventureTitle12;
        internal TextBlock AdventureTitle6_Copy7;
        internal TextBlock AdventureTitle13;
        internal TextBlock AdventureTitle6_Copy8;
        internal TextBlock AdventureTitle14;
        internal TextBlock AdventureTitle6_Copy9;
        internal TextBlock AdventureTitle15;
        internal TextBlock AdventureTitle6_Copy10;
        internal TextBlock AdventureTitle16;
        internal TextBlock AdventureTitle6_Copy11;
        internal TextBlock AdventureTitle17;
        internal TextBlock AdventureTitle6_Copy12;
        internal TextBlock AdventureTitle18;
        internal TextBlock AdventureTitle6_Copy13;
        internal TextBlock AdventureTitle19;
        internal TextBlock AdventureTitle6_Copy14;
        internal TextBlock AdventureTitle20;
        internal TextBlock AdventureTitle6_Copy15;
        internal TextBlock AdventureTitle21;
        internal TextBlock AdventureTitle6_Copy16;
        internal TextBlock AdventureTitle22;
        internal TextBlock AdventureTitle6_Copy17;
        internal TextBlock AdventureTitle23;
        internal TextBlock AdventureTitle6_Copy18;
        internal TextBlock AdventureTitle24;
        internal TextBlock AdventureTitle6_Copy19;
        internal TextBlock AdventureTitle25;
        internal TextBlock AdventureTitle6_Copy20;
        internal TextBlock AdventureTitle26;
        internal TextBlock AdventureTitle6_Copy21;
        internal TextBlock AdventureTitle27;
        internal TextBlock AdventureTitle6_Copy22;
        internal TextBlock AdventureTitle28;
        internal TextBlock AdventureTitle6_Copy23;
        internal TextBox ChannelChatTextbox;
        internal Border ChatUsersPanel;
        internal TextBlock ChatListUsersText;
        internal TextBlock ChatUsersCountText;
        internal Grid OnlineNewsScreen;
        internal Grid OnlineGamesScreen;
        internal StackPanel MultiplayerMapsPanel;
        internal TextBlock FindGameStatusUpdateText;
        internal StackPanel FindGameOtionsPanel;
        internal TextBlock FindGameButton;
        internal TextBlock CancelFindGameButton;
        internal TextBlock MapDescriptionText;
        internal Border PlayerCountBorder;
        internal StackPanel PlayerCountPanel;
        internal StackPanel CharacterSelectPanel;
        internal Grid OnlineLoginForm;
        internal TextBlock AdventureTitle1;
        internal TextBox OnlineNameTextBox;
        internal TextBlock OnlineLoginButton;
        internal TextBlock OnlineCancelButton;
        internal TextBlock AdventureTitle1_Copy;
        internal TextBox OnlinePasswordTextbox;
        internal TextBlock OnlineConnectinText;
        internal Grid SplashScreen;
        internal Grid OldTitle;
        /// <summary>
        /// Set by the first InitializeComponent call so the markup is loaded and searched only once
        /// per instance.
        /// </summary>
        private bool _contentLoaded;

        /// <summary>
        /// Player count chosen in PlayerCountPanel, 1-based: clicking the first child gives 1.
        /// </summary>
        int SelectedPlayerCount = 1;
        /// <summary>
        /// Fully opaque highlight used for hovered buttons, save slots and panel selection. The
        /// link pulse in UpdateVisuals uses the same red, green and blue with a varying alpha.
        /// </summary>
        Color HighlightColor = Color.FromArgb(255, 255, 128, 0);
        /// <summary>
        /// Colour given to the children that are not selected when HighlightFromPanel re-highlights
        /// a panel.
        /// </summary>
        Color DefaultTextColor = Color.FromArgb(255, 255, 255, 255);
        Color DefaultGameBackgroundColor = Color.FromArgb(255, 0, 0, 0);
        /// <summary>
        /// Online-flow state; the click handler sets it to WaitingNetworkConnection when the login
        /// button is pressed.
        /// </summary>
        MainMenuStatusId Status;


        enum MainMenuStatusId
        {
            None,
            WaitingNetworkConnection,
            FadeoutLoginFormEnterLobby,
            FadeinLobby,
            WaitingLoginReply,
            SearchingGame,
            FetchingGamesList
        }

        /// <summary>
        /// Fade state for a button group. Visible is not a resting state: UpdateVisuals shows the
        /// group at opacity 0 and moves it to FadingIn, which ends at None. FadingOut ends at
        /// Hiding, which collapses the group, sets None and sets the other group to Visible. None
        /// is the idle state and also the default value of an unset field.
        /// </summary>
        public enum ButtonFadeStyleId
        {
            None,
            Hiding,
            Visible,
            FadingOut,
            FadingIn,
        }

        /// <summary>
        /// Order matters here. InitializeComponent must run first because every later line reads
        /// the fields it fills. The loops attach handlers only to the panel children that exist at
        /// this point, so children added later get no click or hover handler.
        /// </summary>
        public MainMenu()
        {
            InitializeComponent();


            PresentatorFunctions.RegisterForColorHighlight(MultiplayerMapsPanel, HighlightColor);


            // Panels, single elements and the child loops below all route to
            // OnMainMenuButtonClick, which tells them apart by comparing the sender with each
            // element.
            PresentatorFunctions.RegisterForMouseClick(PlayerCountPanel, OnMainMenuButtonClick);
            PresentatorFunctions.RegisterForMouseClick(CharacterSelectPanel, OnMainMenuButtonClick);
            PresentatorFunctions.RegisterForMouseClick(FindGameOtionsPanel, OnMainMenuButtonClick);
            PresentatorFunctions.RegisterForMouseClick(DemoPanel, OnMainMenuButtonClick);

            PresentatorFunctions.RegisterForMouseClick(this.DemoCreditsExitText, OnMainMenuButtonClick);
            PresentatorFunctions.RegisterForMouseClick(this.goBackFromSaveSlots, OnMainMenuButtonClick);
            PresentatorFunctions.RegisterForMouseClick(this.CreditsButtonText, OnMainMenuButtonClick);

            PresentatorFunctions.RegisterForMouseClick(this.facebookButton, OnMainMenuButtonClick);
            PresentatorFunctions.RegisterForMouseClick(this.twitterButton, OnMainMenuButtonClick);
            PresentatorFunctions.RegisterForMouseClick(this.syriVioLogo, OnMainMenuButtonClick);

            PresentatorFunctions.RegisterForMouseClick(this.PlayDemoText, OnMainMenuButtonClick);
            PresentatorFunctions.RegisterForMouseClick(this.LaunchEditorText, OnMainMenuButtonClick);
            PresentatorFunctions.RegisterForMouseClick(this.DemoEditor, OnMainMenuButtonClick);

            PresentatorFunctions.RegisterForMouseClick(this.ContinueGameText0, OnMainMenuButtonClick);
            PresentatorFunctions.RegisterForMouseClick(this.ContinueGameText1, OnMainMenuButtonClick);
            PresentatorFunctions.RegisterForMouseClick(this.ContinueGameText2, OnMainMenuButtonClick);

            PresentatorFunctions.RegisterForMouseClick(this.DeleteSaveSlot1, OnMainMenuButtonClick);
            PresentatorFunctions.RegisterForMouseClick(this.DeleteSaveSlot2, OnMainMenuButtonClick);
            PresentatorFunctions.RegisterForMouseClick(this.DeleteSaveSlot3, OnMainMenuButtonClick);

            PresentatorFunctions.RegisterForMouseClick(this.CloseOptionsbutton, OnMainMenuButtonClick);
            PresentatorFunctions.RegisterForMouseClick(this.SoundFxOnButtonText, OnMainMenuButtonClick);
            PresentatorFunctions.RegisterForMouseClick(this.MusicButtonText, OnMainMenuButtonClick);
            OnlineLoginButton.MouseLeftButtonUp += OnMainMenuButtonClick;
            this.OnlineCancelButton.MouseLeftButtonUp += OnMainMenuButtonClick;

            // Each child of these panels gets the shared click handler. All except the
            // MultiplayerMapsPanel children also get the hover handler.
            for (int i = 0; i < OptionsMenuPanel.Children.Count; i++)
            {
                OptionsMenuPanel.Children[i].MouseLeftButtonUp += OnMainMenuButtonClick;
                OptionsMenuPanel.Children[i].MouseEnter += MainMenu_MouseEnter;
            }
            for (int i = 0; i < MultiplayerMapsPanel.Children.Count; i++)
            {
                MultiplayerMapsPanel.Children[i].MouseLeftButtonUp += OnMainMenuButtonClick;
            }

            for (int i = 0; i < MainMenuPanel.Children.Count; i++)
            {
                MainMenuPanel.Children[i].MouseLeftButtonUp += OnMainMenuButtonClick;
                MainMenuPanel.Children[i].MouseEnter += MainMenu_MouseEnter;
            }
            for (int i = 0; i < CampgainMenu.Children.Count; i++)
            {
                CampgainMenu.Children[i].MouseLeftButtonUp += OnMainMenuButtonClick;
                CampgainMenu.Children[i].MouseEnter += MainMenu_MouseEnter;
            }

            for (int i = 0; i < ContinueCampgainPanel.Children.Count; i++)
            {
                ContinueCampgainPanel.Children[i].MouseLeftButtonUp += OnMainMenuButtonClick;
                ContinueCampgainPanel.Children[i].MouseEnter += MainMenu_MouseEnter;
            }
            for (int i = 0; i < CreditsMenuPanel.Children.Count; i++)
            {
                CreditsMenuPanel.Children[i].MouseLeftButtonUp += OnMainMenuButtonClick;
                CreditsMenuPanel.Children[i].MouseEnter += MainMenu_MouseEnter;
            }
            for (int i = 0; i < OnlineMenuPanel.Children.Count; i++)
            {
                OnlineMenuPanel.Children[i].MouseLeftButtonUp += OnMainMenuButtonClick;
                OnlineMenuPanel.Children[i].MouseEnter += MainMenu_MouseEnter;
            }


            this.exitGameButton.MouseLeftButtonUp += OnMainMenuButtonClick;
            this.optionsButtonText.MouseLeftButtonUp += OnMainMenuButtonClick;
            this.leaderboardsButton.MouseLeftButtonUp += OnMainMenuButtonClick;
            this.ContinueGameText.MouseLeftButtonUp += OnMainMenuButtonClick;
            this.ChannelChatTextbox.KeyDown += new KeyEventHandler(ChannelChatTextbox_KeyDown);


            // Start with the save-slot screen, the online overlay, each logged-in online screen
            // and the editor entry hidden. FadeMainButtons starts at Visible, so the main buttons
            // fade in on the first UpdateVisuals call.
            this.GridContinueSlotsScreen.Visibility = Visibility.Collapsed;
            this.OnlineScreen.Visibility = Visibility.Collapsed;
            this.HideAllOnlineLoggedinScreens();
            this.DemoEditor.Visibility = Visibility.Collapsed;

            LoadSettings(AppData.SettingsId);
        }

        /// <summary>
        /// Loads this control's markup and binds each named element to its field, and the early
        /// return makes repeat calls do nothing. Each FindName result is cast to the field's
        /// declared type, so an element whose type changes in the markup makes its cast throw here.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCode]
        public void InitializeComponent()
        {
            if (_contentLoaded)
            {
                return;
            }
            _contentLoaded = true;
            Application.LoadComponent(this, new System.Uri("/DarkQuestSilverlight;component/Controls/MainMenu.xaml", System.UriKind.Relative));
            LayoutRoot = (Grid)FindName("LayoutRoot");
            SelectAdventure = (Grid)FindName("SelectAdventure");
            AdventuresPanelHolder = (StackPanel)FindName("AdventuresPanelHolder");
            AdventuresPanel = (StackPanel)FindName("AdventuresPanel");
            PartyHeroGoldText3 = (TextBlock)FindName("PartyHeroGoldText3");
            PartyHeroGoldText1_Copy6 = (TextBlock)FindName("PartyHeroGoldText1_Copy6");
            PartyHeroGoldText1_Copy7 = (TextBlock)FindName("PartyHeroGoldText1_Copy7");
            PartyHeroGoldText1_Copy8 = (TextBlock)FindName("PartyHeroGoldText1_Copy8");
            PartyHeroGoldText1_Copy9 = (TextBlock)FindName("PartyHeroGoldText1_Copy9");
            PartyHeroGoldText1_Copy10 = (TextBlock)FindName("PartyHeroGoldText1_Copy10");
            PartyHeroGoldText1_Copy11 = (TextBlock)FindName("PartyHeroGoldText1_Copy11");
            AdventureTitle = (TextBlock)FindName("AdventureTitle");
            AdventureDescription = (TextBlock)FindName("AdventureDescription");
            PartyHeroGoldText2_Copy4 = (TextBlock)FindName("PartyHeroGoldText2_Copy4");
            PartyHeroGoldText2_Copy6 = (TextBlock)FindName("PartyHeroGoldText2_Copy6");
            PartyHeroGoldText2_Copy5 = (TextBlock)FindName("PartyHeroGoldText2_Copy5");
            PartyHeroGoldText2_Copy1 = (TextBlock)FindName("PartyHeroGoldText2_Copy1");
            PartyHeroGoldText2_Copy2 = (TextBlock)FindName("PartyHeroGoldText2_Copy2");
            PartyHeroGoldText2_Copy7 = (TextBlock)FindName("PartyHeroGoldText2_Copy7");
            PlayButton = (TextBlock)FindName("PlayButton");
            TitleScreen = (Grid)FindName("TitleScreen");
            BackgroundCG = (Image)FindName("BackgroundCG");
            MenuPanel = (Grid)FindName("MenuPanel");
            DemoPanel = (StackPanel)FindName("DemoPanel");
            LocalMultiplayerText_Copy = (TextBlock)FindName("LocalMultiplayerText_Copy");
            OnlineText_Copy = (TextBlock)FindName("OnlineText_Copy");
            OptionsText_Copy = (TextBlock)FindName("OptionsText_Copy");
            CreditsText_Copy = (TextBlock)FindName("CreditsText_Copy");
            DemoExitText = (TextBlock)FindName("DemoExitText");
            DemoCreditsPAnel = (StackPanel)FindName("DemoCreditsPAnel");
            DemoOptionsText1 = (TextBlock)FindName("DemoOptionsText1");
            PlayDemoText1 = (TextBlock)FindName("PlayDemoText1");
            DemoCreditsText1_Copy = (TextBlock)FindName("DemoCreditsText1_Copy");
            DemoCreditsText1_Copy1 = (TextBlock)FindName("DemoCreditsText1_Copy1");
            DemoCreditsExitText = (TextBlock)FindName("DemoCreditsExitText");
            OnlineMenuPanel = (StackPanel)FindName("OnlineMenuPanel");
            OnlineNews = (TextBlock)FindName("OnlineNews");
            OnlineChat = (TextBlock)FindName("OnlineChat");
            OnlineGames = (TextBlock)FindName("OnlineGames");
            LeaderboardsText = (TextBlock)FindName("LeaderboardsText");
            AchievementsText = (TextBlock)FindName("AchievementsText");
            OnlineLogout = (TextBlock)FindName("OnlineLogout");
            OptionsMenuPanel = (StackPanel)FindName("OptionsMenuPanel");
            FullscreenModeOptions = (TextBlock)FindName("FullscreenModeOptions");
            FullscreenModeOptions_Copy = (TextBlock)FindName("FullscreenModeOptions_Copy");
            FullscreenModeOptions_Copy1 = (TextBlock)FindName("FullscreenModeOptions_Copy1");
            FullscreenModeOptions_Copy2 = (TextBlock)FindName("FullscreenModeOptions_Copy2");
            BackFromOptions = (TextBlock)FindName("BackFromOptions");
            MainMenuPanel = (StackPanel)FindName("MainMenuPanel");
            CampaignText = (TextBlock)FindName("CampaignText");
            LocalMultiplayerText = (TextBlock)FindName("LocalMultiplayerText");
            OnlineText = (TextBlock)FindName("OnlineText");
            LaunchEditorText = (TextBlock)FindName("LaunchEditorText");
            OptionsText = (TextBlock)FindName("OptionsText");
            CreditsText = (TextBlock)FindName("CreditsText");
            ExitApp = (TextBlock)FindName("ExitApp");
            CampgainMenu = (StackPanel)FindName("CampgainMenu");
            ContinueCampgain = (TextBlock)FindName("ContinueCampgain");
            StartNewCampgain = (TextBlock)FindName("StartNewCampgain");
            BackFromCampgainMenu = (TextBlock)FindName("BackFromCampgainMenu");
            CreditsMenuPanel = (StackPanel)FindName("CreditsMenuPanel");
            CreditsTitle0_Copy3 = (TextBlock)FindName("CreditsTitle0_Copy3");
            CreditsName0_Copy3 = (TextBlock)FindName("CreditsName0_Copy3");
            CreditsTitle0_Copy4 = (TextBlock)FindName("CreditsTitle0_Copy4");
            CreditsName0_Copy4 = (TextBlock)FindName("CreditsName0_Copy4");
            CreditsTitle0_Copy5 = (TextBlock)FindName("CreditsTitle0_Copy5");
            CreditsName0_Copy5 = (TextBlock)FindName("CreditsName0_Copy5");
            CreditsTitle0_Copy6 = (TextBlock)FindName("CreditsTitle0_Copy6");
            CreditsName0_Copy6 = (TextBlock)FindName("CreditsName0_Copy6");
            BackFromCreditsTextButton = (TextBlock)FindName("BackFromCreditsTextButton");
            ContinueCampgainPanel = (StackPanel)FindName("ContinueCampgainPanel");
            GameSaveName0 = (TextBlock)FindName("GameSaveName0");
            GameSaveName1 = (TextBlock)FindName("GameSaveName1");
            GameSaveName2 = (TextBlock)FindName("GameSaveName2");
            GameSaveName3 = (TextBlock)FindName("GameSaveName3");
            BackToCampgainMenu = (TextBlock)FindName("BackToCampgainMenu");
            CompanyPanel = (TextBlock)FindName("CompanyPanel");
            CompanyPanel_Copy = (TextBlock)FindName("CompanyPanel_Copy");
            CompanyPanel_Copy1 = (TextBlock)FindName("CompanyPanel_Copy1");
            AdventureTitle2_Copy1 = (TextBlock)FindName("AdventureTitle2_Copy1");
            GridContinueSlotsScreen = (Grid)FindName("GridContinueSlotsScreen");
            ContinueStart2 = (Grid)FindName("ContinueStart2");
            ContinueGameText2 = (Image)FindName("ContinueGameText2");
            StartNewGameText2 = (Image)FindName("StartNewGameText2");
            DeleteSaveSlot3 = (Image)FindName("DeleteSaveSlot3");
            ProgressBarSlot3 = (Image)FindName("ProgressBarSlot3");
            ContinueStart1 = (Grid)FindName("ContinueStart1");
            ContinueGameText1 = (Image)FindName("ContinueGameText1");
            StartNewGameText1 = (Image)FindName("StartNewGameText1");
            DeleteSaveSlot2 = (Image)FindName("DeleteSaveSlot2");
            ProgressBarSlot2 = (Image)FindName("ProgressBarSlot2");
            ContinueStart0 = (Grid)FindName("ContinueStart0");
            ContinueGameText0 = (Image)FindName("ContinueGameText0");
            StartNewGameText0 = (Image)FindName("StartNewGameText0");
            DeleteSaveSlot1 = (Image)FindName("DeleteSaveSlot1");
            ProgressBarSlot1 = (Image)FindName("ProgressBarSlot1");
            ___No_Name_ = (Image)FindName("___No_Name_");
            goBackFromSaveSlots = (Border)FindName("goBackFromSaveSlots");
            DemoEditor = (TextBlock)FindName("DemoEditor");
            creditsButton = (Image)FindName("creditsButton");
            ContinueGameText = (TextBlock)FindName("ContinueGameText");
            SoundFxOnButtonText = (TextBlock)FindName("SoundFxOnButtonText");
            MusicButtonText = (TextBlock)FindName("MusicButtonText");
            PlayDemoText = (Border)FindName("PlayDemoText");
            leaderboardsButton = (Border)FindName("leaderboardsButton");
            optionsButtonText = (Border)FindName("optionsButtonText");
            CreditsButtonText = (Border)FindName("CreditsButtonText");
            exitGameButton = (Border)FindName("exitGameButton");
            CreditsPanel = (Grid)FindName("CreditsPanel");
            CreditsPanelHolder = (Grid)FindName("CreditsPanelHolder");
            CreditsButtonText_Copy = (Border)FindName("CreditsButtonText_Copy");
            CreditsStackPanel = (StackPanel)FindName("CreditsStackPanel");
            CreditsTitle0 = (TextBlock)FindName("CreditsTitle0");
            CreditsName0 = (TextBlock)FindName("CreditsName0");
            CreditsTitle0_Copy = (TextBlock)FindName("CreditsTitle0_Copy");
            CreditsName0_Copy = (TextBlock)FindName("CreditsName0_Copy");
            CreditsTitle0_Copy1 = (TextBlock)FindName("CreditsTitle0_Copy1");
            CreditsName0_Copy1 = (TextBlock)FindName("CreditsName0_Copy1");
            CreditsTitle0_Copy2 = (TextBlock)FindName("CreditsTitle0_Copy2");
            CreditsName0_Copy8 = (TextBlock)FindName("CreditsName0_Copy8");
            CreditsName0_Copy11 = (TextBlock)FindName("CreditsName0_Copy11");
            CreditsName0_Copy12 = (TextBlock)FindName("CreditsName0_Copy12");
            CreditsName0_Copy2 = (TextBlock)FindName("CreditsName0_Copy2");
            CreditsName0_Copy13 = (TextBlock)FindName("CreditsName0_Copy13");
            CreditsName0_Copy14 = (TextBlock)FindName("CreditsName0_Copy14");
            CreditsName0_Copy15 = (TextBlock)FindName("CreditsName0_Copy15");
            CreditsName0_Copy9 = (TextBlock)FindName("CreditsName0_Copy9");
            CreditsName0_Copy17 = (TextBlock)FindName("CreditsName0_Copy17");
            CreditsName0_Copy7 = (TextBlock)FindName("CreditsName0_Copy7");
            CreditsName0_Copy16 = (TextBlock)FindName("CreditsName0_Copy16");
            CreditsName0_Copy18 = (TextBlock)FindName("CreditsName0_Copy18");
            CreditsName0_Copy19 = (TextBlock)FindName("CreditsName0_Copy19");
            CloseOptionsbutton = (Image)FindName("CloseOptionsbutton");
            syriVioLogo = (Image)FindName("syriVioLogo");
            facebookButton = (Image)FindName("facebookButton");
            twitterButton = (Image)FindName("twitterButton");
            LoginScreen = (Grid)FindName("LoginScreen");
            AdventureTitle5 = (TextBlock)FindName("AdventureTitle5");
            AdventureTitle1_Copy7 = (TextBlock)FindName("AdventureTitle1_Copy7");
            AdventureTitle5_Copy = (TextBlock)FindName("AdventureTitle5_Copy");
            AdventureTitle5_Copy1 = (TextBlock)FindName("AdventureTitle5_Copy1");
            AdventureTitle5_Copy2 = (TextBlock)FindName("AdventureTitle5_Copy2");
            AdventureTitle5_Copy3 = (TextBlock)FindName("AdventureTitle5_Copy3");
            OnlineScreen = (Border)FindName("OnlineScreen");
            OnlineLoggedInScreen = (Grid)FindName("OnlineLoggedInScreen");
            OnlineChatScreen = (Grid)FindName("OnlineChatScreen");
            ChatMessagesPanel = (StackPanel)FindName("ChatMessagesPanel");
            AdventureTitle6 = (TextBlock)FindName("AdventureTitle6");
            AdventureTitle6_Copy = (TextBlock)FindName("AdventureTitle6_Copy");
            AdventureTitle2 = (TextBlock)FindName("AdventureTitle2");
            AdventureTitle6_Copy1 = (TextBlock)FindName("AdventureTitle6_Copy1");
            AdventureTitle7 = (TextBlock)FindName("AdventureTitle7");
            AdventureTitle6_Copy2 = (TextBlock)FindName("AdventureTitle6_Copy2");
            AdventureTitle8 = (TextBlock)FindName("AdventureTitle8");
            AdventureTitle6_Copy3 = (TextBlock)FindName("AdventureTitle6_Copy3");
            AdventureTitle9 = (TextBlock)FindName("AdventureTitle9");
            AdventureTitle6_Copy4 = (TextBlock)FindName("AdventureTitle6_Copy4");
            AdventureTitle10 = (TextBlock)FindName("AdventureTitle10");
            AdventureTitle6_Copy5 = (TextBlock)FindName("AdventureTitle6_Copy5");
            AdventureTitle11 = (TextBlock)FindName("AdventureTitle11");
            AdventureTitle6_Copy6 = (TextBlock)FindName("AdventureTitle6_Copy6");
            AdventureTitle12 = (TextBlock)FindName("AdventureTitle12");
            AdventureTitle6_Copy7 = (TextBlock)FindName("AdventureTitle6_Copy7");
            AdventureTitle13 = (TextBlock)FindName("AdventureTitle13");
            AdventureTitle6_Copy8 = (TextBlock)FindName("AdventureTitle6_Copy8");
            AdventureTitle14 = (TextBlock)FindName("AdventureTitle14");
            AdventureTitle6_Copy9 = (TextBlock)FindName("AdventureTitle6_Copy9");
            AdventureTitle15 = (TextBlock)FindName("AdventureTitle15");
            AdventureTitle6_Copy10 = (TextBlock)FindName("AdventureTitle6_Copy10");
            AdventureTitle16 = (TextBlock)FindName("AdventureTitle16");
            AdventureTitle6_Copy11 = (TextBlock)FindName("AdventureTitle6_Copy11");
            AdventureTitle17 = (TextBlock)FindName("AdventureTitle17");
            AdventureTitle6_Copy12 = (TextBlock)FindName("AdventureTitle6_Copy12");
            AdventureTitle18 = (TextBlock)FindName("AdventureTitle18");
            AdventureTitle6_Copy13 = (TextBlock)FindName("AdventureTitle6_Copy13");
            AdventureTitle19 = (TextBlock)FindName("AdventureTitle19");
            AdventureTitle6_Copy14 = (TextBlock)FindName("AdventureTitle6_Copy14");
            AdventureTitle20 = (TextBlock)FindName("AdventureTitle20");
            AdventureTitle6_Copy15 = (TextBlock)FindName("AdventureTitle6_Copy15");
            AdventureTitle21 = (TextBlock)FindName("AdventureTitle21");
            AdventureTitle6_Copy16 = (TextBlock)FindName("AdventureTitle6_Copy16");
            AdventureTitle22 = (TextBlock)FindName("AdventureTitle22");
            AdventureTitle6_Copy17 = (TextBlock)FindName("AdventureTitle6_Copy17");
            AdventureTitle23 = (TextBlock)FindName("AdventureTitle23");
            AdventureTitle6_Copy18 = (TextBlock)FindName("AdventureTitle6_Copy18");
            AdventureTitle24 = (TextBlock)FindName("AdventureTitle24");
            AdventureTitle6_Copy19 = (TextBlock)FindName("AdventureTitle6_Copy19");
            AdventureTitle25 = (TextBlock)FindName("AdventureTitle25");
            AdventureTitle6_Copy20 = (TextBlock)FindName("AdventureTitle6_Copy20");
            AdventureTitle26 = (TextBlock)FindName("AdventureTitle26");
            AdventureTitle6_Copy21 = (TextBlock)FindName("AdventureTitle6_Copy21");
            AdventureTitle27 = (TextBlock)FindName("AdventureTitle27");
            AdventureTitle6_Copy22 = (TextBlock)FindName("AdventureTitle6_Copy22");
            AdventureTitle28 = (TextBlock)FindName("AdventureTitle28");
            AdventureTitle6_Copy23 = (TextBlock)FindName("AdventureTitle6_Copy23");
            ChannelChatTextbox = (TextBox)FindName("ChannelChatTextbox");
            ChatUsersPanel = (Border)FindName("ChatUsersPanel");
            ChatListUsersText = (TextBlock)FindName("ChatListUsersText");
            ChatUsersCountText = (TextBlock)FindName("ChatUsersCountText");
            OnlineNewsScreen = (Grid)FindName("OnlineNewsScreen");
            OnlineGamesScreen = (Grid)FindName("OnlineGamesScreen");
            MultiplayerMapsPanel = (StackPanel)FindName("MultiplayerMapsPanel");
            FindGameStatusUpdateText = (TextBlock)FindName("FindGameStatusUpdateText");
            FindGameOtionsPanel = (StackPanel)FindName("FindGameOtionsPanel");
            FindGameButton = (TextBlock)FindName("FindGameButton");
            CancelFindGameButton = (TextBlock)FindName("CancelFindGameButton");
            MapDescriptionText = (TextBlock)FindName("MapDescriptionText");
            PlayerCountBorder = (Border)FindName("PlayerCountBorder");
            PlayerCountPanel = (StackPanel)FindName("PlayerCountPanel");
            CharacterSelectPanel = (StackPanel)FindName("CharacterSelectPanel");
            OnlineLoginForm = (Grid)FindName("OnlineLoginForm");
            AdventureTitle1 = (TextBlock)FindName("AdventureTitle1");
            OnlineNameTextBox = (TextBox)FindName("OnlineNameTextBox");
            OnlineLoginButton = (TextBlock)FindName("OnlineLoginButton");
            OnlineCancelButton = (TextBlock)FindName("OnlineCancelButton");
            AdventureTitle1_Copy = (TextBlock)FindName("AdventureTitle1_Copy");
            OnlinePasswordTextbox = (TextBox)FindName("OnlinePasswordTextbox");
            OnlineConnectinText = (TextBlock)FindName("OnlineConnectinText");
            SplashScreen = (Grid)FindName("SplashScreen");
            OldTitle = (Grid)FindName("OldTitle");
        }

        /// <summary>
        /// Enter clears the chat box. No other key is handled, and this method passes the typed
        /// text nowhere.
        /// </summary>
        private void ChannelChatTextbox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                ChannelChatTextbox.Text = string.Empty;
            }
        }

        public void LoadSettings(HardwareSettings settings)
        {
            switch (settings)
            {
                case HardwareSettings.IPad:
                    break;
                case HardwareSettings.IPhone:
                    break;
                case HardwareSettings.PC:
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// LerpValue drives the credits backdrop alpha and the holder's slide. The credits button
        /// toggles its direction, and the close-options image sends it to its minimum.
        /// </summary>
        public CyroRix.SmoothSinusAnimatorMinusToPlus Animator = new CyroRix.SmoothSinusAnimatorMinusToPlus(180.0f);

        void MainMenu_MouseEnter(object sender, MouseEventArgs e)
        {
        }

        #region IUserInteractionAndVisuals Members

        public void OnLeftButtonDown(MouseButtonEventArgs e)
        {
        }

        public void OnLeftButtonUp(MouseButtonEventArgs e)
        {
        }

        public void OnRightButtonDown(MouseButtonEventArgs e)
        {
        }

        public void OnRightButtonUp(MouseButtonEventArgs e)
        {
        }

        public void OnMouseMove(MouseButtonEventArgs e)
        {
        }

        #endregion

        /// <summary>
        /// Collapses the chat, news and games screens so that the caller can then show exactly one
        /// of them.
        /// </summary>
        void HideAllOnlineLoggedinScreens()
        {
            OnlineChatScreen.Visibility = System.Windows.Visibility.Collapsed;
            OnlineNewsScreen.Visibility = System.Windows.Visibility.Collapsed;
            OnlineGamesScreen.Visibility = System.Windows.Visibility.Collapsed;
            
        }

        

        /// <summary>
        /// Builds the path for a 1-based slot index under persistentDataPath; index 2 gives
        /// persistentDataPath + "/checkpoint2.bin". The menu uses indexes 1 to 3, while the slot
        /// grids and continue images are numbered 0 to 2.
        /// </summary>
        private string GetSaveFilePathForIndex(int index)
        {
            string saveFileName = "checkpoint" + index.ToString() + ".bin";
            saveFileName = UnityEngine.Application.persistentDataPath + "/" + saveFileName;

            return saveFileName;
        }

        /// <summary>
        /// Refreshes the three slot grids from disk: ContinueStart0 reads file index 1,
        /// ContinueStart1 index 2 and ContinueStart2 index 3. For a slot whose file exists, it
        /// hides child 1, shows child 2, loads the checkpoint and sizes the slot's progress bar.
        /// Otherwise it shows child 1 and hides child 2. Which element each child index means
        /// depends on the order of children in each grid's markup.
        /// </summary>
        public void UpdateSlotMenu()
        {

            // ProgressMeter is read as a count out of 12 steps, and a full bar is 190 wide.
            // Example: ProgressMeter 3 gives 3 / 12 = 0.25 and a width of 47.5.
            float totalStepsInGame = 12.0f;

            if (File.Exists(GetSaveFilePathForIndex(1)) == true)
            {
                this.ContinueStart0.Children[1].Visibility = System.Windows.Visibility.Collapsed;
                this.ContinueStart0.Children[2].Visibility = System.Windows.Visibility.Visible;

                CheckpointData checkpoint = new CheckpointData();
                checkpoint.SaveFileName = GetSaveFilePathForIndex(1);
                // LoadFromDisk reads from SaveFileName, so the name has to be set on the line
                // before.
                checkpoint.LoadFromDisk();

                float progressFill = checkpoint.ProgressMeter / totalStepsInGame;

                this.ProgressBarSlot1.Width = 190 * progressFill;

            }
            else
            {
                this.ContinueStart0.Children[1].Visibility = System.Windows.Visibility.Visible;
                this.ContinueStart0.Children[2].Visibility = System.Windows.Visibility.Collapsed;
            }

            // Same steps for file 2, grid ContinueStart1 and ProgressBarSlot2.
            if (File.Exists(GetSaveFilePathForIndex(2)) == true)
            {
                this.ContinueStart1.Children[1].Visibility = System.Windows.Visibility.Collapsed;
                this.ContinueStart1.Children[2].Visibility = System.Windows.Visibility.Visible;

                CheckpointData checkpoint = new CheckpointData();
                checkpoint.SaveFileName = GetSaveFilePathForIndex(2);
                checkpoint.LoadFromDisk();

                float progressFill = checkpoint.ProgressMeter / totalStepsInGame;

                this.ProgressBarSlot2.Width = 190 * progressFill;

            }
            else
            {
                this.ContinueStart1.Children[1].Visibility = System.Windows.Visibility.Visible;
                this.ContinueStart1.Children[2].Visibility = System.Windows.Visibility.Collapsed;
            }
            // Same steps for file 3, grid ContinueStart2 and ProgressBarSlot3.
            if (File.Exists(GetSaveFilePathForIndex(3)) == true)
            {
                this.ContinueStart2.Children[1].Visibility = System.Windows.Visibility.Collapsed;
                this.ContinueStart2.Children[2].Visibility = System.Windows.Visibility.Visible;

                CheckpointData checkpoint = new CheckpointData();
                checkpoint.SaveFileName = GetSaveFilePathForIndex(3);
                checkpoint.LoadFromDisk();

                float progressFill = checkpoint.ProgressMeter / totalStepsInGame;

                this.ProgressBarSlot3.Width = 190 * progressFill;

            }
            else
            {
                this.ContinueStart2.Children[1].Visibility = System.Windows.Visibility.Visible;
                this.ContinueStart2.Children[2].Visibility = System.Windows.Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Single click handler for the whole menu. Player-count and character clicks are handled
        /// first by the two loops. After that, one if/else-if chain compares the sender by
        /// reference with each named element, and only the first matching branch runs.
        /// </summary>
        public void OnMainMenuButtonClick(object sender, MouseButtonEventArgs e)
        {
            // Clicks are dropped whenever MainPage.BlackScreen is visible with any opacity above
            // zero. Both conditions are needed, so an overlay that is visible but fully
            // transparent does not block the menu.
            if (App.Singleton.MainPage.BlackScreen.Opacity > 0f && App.Singleton.MainPage.BlackScreen.Visibility == Visibility.Visible)
            {
                return;
            }

            // A click on the i-th child of PlayerCountPanel sets a 1-based count (i = 2 gives 3).
            // It highlights that child with HighlightColor while the others get DefaultTextColor,
            // and break stops at the first match.
            for (int i = 0; i < PlayerCountPanel.Children.Count; i++)
            {
                if (sender == PlayerCountPanel.Children[i])
                {
                    SelectedPlayerCount = i + 1;
                     
                    PresentatorFunctions.HighlightFromPanel(PlayerCountPanel,
                        DefaultTextColor,
                        HighlightColor,
                        PlayerCountPanel.Children[i]);
                    break;
                }
            }

            // Character selection keeps the 0-based child index, unlike the player count: the
            // third child gives SelectedCharacterId 2.
            for (int i = 0; i < CharacterSelectPanel.Children.Count; i++)
            {
                if (sender == CharacterSelectPanel.Children[i])
                {
                    SelectedCharacterId = i;

                    PresentatorFunctions.HighlightFromPanel(CharacterSelectPanel,
                        DefaultTextColor,
                        HighlightColor,
                        CharacterSelectPanel.Children[i]);
                    break;
                }
            }
            




            // Leaderboards open only once the button's container is fully faded in. This branch
            // uses >= and the others == 1; both hold after a finished fade-in, because the fade-in
            // clamps opacity to exactly 1.
            if (sender == this.leaderboardsButton)
            {
                if (leaderboardsButton.Parent.Opacity >= 1.0f)
                {
                    Social.ShowLeaderboardUI();
                }
            }
            else if (sender == this.optionsButtonText)
            {
                if (optionsButtonText.Parent.Opacity == 1.0f)
                {
             
                    // Options are handled by passing MainPage's MainMenuButton to
                    // MainPage.OnButtonClick with null event args, as if that button had been
                    // clicked.
                    App.Singleton.MainPage.OnButtonClick(
                        App.Singleton.MainPage.MainMenuButton, null);

                }
            }
           
            else if (sender == this.CloseOptionsbutton)
            {
                // Sends Animator towards its minimum; as LerpValue falls to 0, UpdateVisuals
                // shifts CreditsPanelHolder left by its full width.
                this.Animator.PlayToMin();

                AppAudio.PlaySfx(SoundId.InterfaceClick);

            }
            else if (sender == this.goBackFromSaveSlots)
            {
                if (goBackFromSaveSlots.Parent.Opacity == 1.0f)
                {
                    // Starts the hand-over back to the main buttons. UpdateVisuals fades the slot
                    // screen out, and its Hiding step then collapses the screen and sets
                    // FadeMainButtons to Visible.
                    this.FadeContinueButtons = ButtonFadeStyleId.FadingOut;

                    AppAudio.PlaySfx(SoundId.InterfaceClick);
                }
            }
            else if (sender == this.DeleteSaveSlot1 || sender == DeleteSaveSlot2 || sender == DeleteSaveSlot3)
            {

                // Slot 1 is the default path; DeleteSaveSlot2 and DeleteSaveSlot3 replace it with
                // files 2 and 3. The file is deleted only if it exists, and the grids are
                // refreshed either way so the slot shows its empty state.
                string savePath = GetSaveFilePathForIndex(1);
                if (sender == DeleteSaveSlot2)
                {
                    savePath = GetSaveFilePathForIndex(2);
                }
                else if (sender == DeleteSaveSlot3)
                {
                    savePath = GetSaveFilePathForIndex(3);
                }
                if (File.Exists(savePath) == true)
                {
                    File.Delete(savePath);
                }

                this.UpdateSlotMenu();

                AppAudio.PlaySfx(SoundId.InterfaceClick);
            }
            else if (sender == this.ContinueGameText0 || sender == ContinueGameText1 || sender == ContinueGameText2)
            {

                // Same sender-to-file mapping as delete, but these images are numbered from 0:
                // ContinueGameText0 maps to file 1.
                string savePath = GetSaveFilePathForIndex(1);
                if (sender == ContinueGameText1)
                {
                    savePath = GetSaveFilePathForIndex(2);
                }
                else if (sender == ContinueGameText2)
                {
                    savePath = GetSaveFilePathForIndex(3);
                }
                
                // An existing file is loaded into AppData.Checkpoint with state FadeoutLoadGame. A
                // missing file clears AppData.Checkpoint and stores the path in CheckpointNewSave
                // with state FadeoutLoadIntro. Both start TurntoBlack(4.0f), and this branch only
                // sets the state without switching screens itself.
                if (File.Exists(savePath) == true)
                {

                    AppData.Checkpoint = new CheckpointData();
                    AppData.Checkpoint.SaveFileName = savePath;
                    AppData.Checkpoint.LoadFromDisk();

                    App.Singleton.MainPage.TurntoBlack(4.0f);
                    PresentationData.State = PresentationStateId.FadeoutLoadGame;
                }
                else
                {
                        AppData.Checkpoint = null;
                    
						AppData.CheckpointNewSave = savePath;
					
                    App.Singleton.MainPage.TurntoBlack(4.0f);
                    PresentationData.State = PresentationStateId.FadeoutLoadIntro;
                }
                
                AppAudio.PlaySfx(SoundId.InterfaceClick);
            }

            else if (sender == this.CreditsButtonText)
            {
                if (CreditsButtonText.Parent.Opacity == 1.0f)
                {
                    // Toggles the credits panel: if Animator is not heading to its maximum it
                    // plays to max, otherwise to min. A click during a slide therefore reverses
                    // its direction.
                    if (this.Animator.IsTowardsMax == false)
                    {
                        this.Animator.PlayToMax();
                    }
                    else
                    {
                        this.Animator.PlayToMin();
                    }
                    
                    AppAudio.PlaySfx(SoundId.InterfaceClick);
                }
            }
            else if (sender == this.PlayDemoText)
            {

                if (PlayDemoText.Parent.Opacity == 1.0f)
                {
                    // Starts the hand-over to the save-slot screen. UpdateVisuals fades the main
                    // buttons out, collapses them in Hiding and then sets FadeContinueButtons to
                    // Visible.
                    this.FadeMainButtons = ButtonFadeStyleId.FadingOut;
                    AppAudio.PlaySfx(SoundId.InterfaceClick);
                }


            }

            else if (sender == this.DemoCreditsExitText)
            {
                this.DemoPanel.Visibility = System.Windows.Visibility.Visible;
                this.DemoCreditsPAnel.Visibility = System.Windows.Visibility.Collapsed;
            }

            else if (sender == this.CampaignText)
            {
                // The panel-navigation branches from here swap which StackPanel is visible. Unlike
                // the fading buttons, they have no opacity guard.
                this.MainMenuPanel.Visibility = System.Windows.Visibility.Collapsed;
                this.CampgainMenu.Visibility = System.Windows.Visibility.Visible;
            }
            
            else if (sender == this.OnlineCancelButton)
            {
                this.OnlineScreen.Visibility = System.Windows.Visibility.Collapsed;
            }
            else if (sender == this.FullscreenModeOptions)
            {
            }
            else if (sender == this.BackFromOptions)
            {
                this.DemoPanel.Visibility = System.Windows.Visibility.Visible;
                this.OptionsMenuPanel.Visibility = System.Windows.Visibility.Collapsed;
            }
            else if (sender == this.OptionsText || sender == this.OptionsText_Copy)
            {
                this.DemoPanel.Visibility = System.Windows.Visibility.Collapsed;
                this.OptionsMenuPanel.Visibility = System.Windows.Visibility.Visible;
            }

            else if (sender == this.OnlineNews)
            {
                this.HideAllOnlineLoggedinScreens();
                this.OnlineNewsScreen.Visibility = System.Windows.Visibility.Visible;
            }
            else if (sender == this.OnlineGames)
            {
                this.HideAllOnlineLoggedinScreens();
                this.OnlineGamesScreen.Visibility = System.Windows.Visibility.Visible;
            }
            else if (sender == this.OnlineLogout)
            {
                // Logout collapses every online layer, including the login form and the online
                // menu, and returns to MainMenuPanel.
                this.OnlineScreen.Visibility = System.Windows.Visibility.Collapsed;
                this.OnlineLoginForm.Visibility = System.Windows.Visibility.Collapsed;
                this.OnlineLoggedInScreen.Visibility = System.Windows.Visibility.Collapsed;
                this.OnlineMenuPanel.Visibility = System.Windows.Visibility.Collapsed;
                this.MainMenuPanel.Visibility = System.Windows.Visibility.Visible;
            }
            else if (sender == this.OnlineLoginButton)
            {
                this.Status = MainMenuStatusId.WaitingNetworkConnection;
                this.OnlineConnectinText.Visibility = System.Windows.Visibility.Visible;
            }

            else if (sender == this.LocalMultiplayerText)
            {
            }

            else if (sender == this.ContinueCampgain)
            {
                this.CampgainMenu.Visibility = System.Windows.Visibility.Collapsed;
                this.ContinueCampgainPanel.Visibility = System.Windows.Visibility.Visible;
            }
            else if (sender == this.GameSaveName0 || sender == this.GameSaveName1 || sender == this.GameSaveName2 || sender == this.GameSaveName3)
            {

                this.CampgainMenu.Visibility = System.Windows.Visibility.Collapsed;
                this.ContinueCampgainPanel.Visibility = System.Windows.Visibility.Visible;
            }

            else if (sender == this.LaunchEditorText || sender == this.DemoEditor)
            {
            }
            else if (sender == StartNewCampgain)
            {

                // A new campaign goes straight to the MissionBriefing cutscene through
                // AppFunctionsManager, with no fade and no opacity guard.
                AppFunctionsManager.LoadCutscene(CutsceneId.MissionBriefing);

                

            }

            else if (sender == ExitApp || sender == DemoExitText || sender == this.exitGameButton)
            {
                // For any of the three exit senders, the action waits until exitGameButton's
                // container is fully opaque. It then starts TurntoBlack(2.0f) and sets
                // FadeOutExit.
                if (this.exitGameButton.Parent.Opacity == 1.0f)
                {
                    App.Singleton.MainPage.TurntoBlack(2.0f);
                    PresentationData.State = PresentationStateId.FadeOutExit;
                    AppAudio.PlaySfx(SoundId.InterfaceClick);
                }
            }

            else if (sender == this.BackFromCampgainMenu)
            {
                this.MainMenuPanel.Visibility = System.Windows.Visibility.Visible;
                this.CampgainMenu.Visibility = System.Windows.Visibility.Collapsed;
            }

            else if (sender == this.OnlineText)
            {
                // Opening the online screen resets the login form to full opacity and hides the
                // connecting text. A form left at lower opacity or showing that text from an
                // earlier attempt therefore starts clean.
                this.OnlineScreen.Visibility = System.Windows.Visibility.Visible;
                this.OnlineLoggedInScreen.Visibility = System.Windows.Visibility.Collapsed;
                this.OnlineLoginForm.Visibility = System.Windows.Visibility.Visible;
                this.OnlineLoginForm.Opacity = 1.0f;
                this.OnlineConnectinText.Visibility = System.Windows.Visibility.Collapsed;
            }
            else if (sender == this.CreditsText_Copy)
            {
                this.CreditsMenuPanel.Visibility = System.Windows.Visibility.Visible;
                this.DemoPanel.Visibility = System.Windows.Visibility.Collapsed;
            }
            else if (sender == this.BackFromCreditsTextButton)
            {
                this.CreditsMenuPanel.Visibility = System.Windows.Visibility.Collapsed;
                this.DemoPanel.Visibility = System.Windows.Visibility.Visible;
            }
            else if (sender == this.BackToCampgainMenu)
            {
                this.CampgainMenu.Visibility = System.Windows.Visibility.Visible;
                this.ContinueCampgainPanel.Visibility = System.Windows.Visibility.Collapsed;
                
            }
            else
                if (sender == this.facebookButton)
                {
                    UnityEngine.Application.OpenURL("http://www.facebook.com/examplestudio");
                    AppData.Settings.Enable(GameSettingsOptionId.VisitedFacebook);
                    AppData.Settings.SaveToDisk();

                    AppAudio.PlaySfx(SoundId.InterfaceClick);
                }
                else if (sender == this.twitterButton)
                {
                    UnityEngine.Application.OpenURL("http://twitter.com/examplestudio");
                    AppData.Settings.Enable(GameSettingsOptionId.VisitedTwitter);
                    AppData.Settings.SaveToDisk();

                    AppAudio.PlaySfx(SoundId.InterfaceClick);
                }
                else if (sender == this.syriVioLogo)
                {
                    UnityEngine.Application.OpenURL("http://www.studio.example");
                    AppData.Settings.Enable(GameSettingsOptionId.VisitedSyrivio);
                    AppData.Settings.SaveToDisk();

                    AppAudio.PlaySfx(SoundId.InterfaceClick);
                }
        }

        #region IUserInteractionAndVisuals Members

        public void OnAppKeyDown(Key key)
        {
        }

        public void OnAppKeyUp(Key key)
        {
        }

        #endregion
        int ScrollingIndexForMultiplayerMaps;
        string SelectedMultiplayerMapId;

        int SelectedCharacterId;

        /// <summary>
        /// Starts at Visible, so the first UpdateVisuals shows the main buttons at opacity 0 and
        /// fades them in. FadeContinueButtons starts at None, which leaves the slot screen
        /// collapsed.
        /// </summary>
        public ButtonFadeStyleId FadeMainButtons = ButtonFadeStyleId.Visible;
        public ButtonFadeStyleId FadeContinueButtons;

        /// <summary>
        /// Pulse alpha for unvisited links, from 0 to 1, and its rate per second; both start at 0.
        /// </summary>
        float LinkPulseAlpha;
        float LinkPulseAlphaSpeed;

        #region IUpdateVisuals Members

        /// <summary>
        /// Per-frame update in which timeElapsed scales every rate. The order is: link pulse and
        /// highlights, background size, Animator, hover highlights, credits slide, the two fade
        /// state machines, then platform rules. The platform rules run last so they override
        /// visibility set by the fade switch in the same frame.
        /// </summary>
        public void UpdateVisuals(float timeElapsed, float timeElapsedStart)
        {
            #region General
            // Bounces between 0 and 1 at 2.5 per second, 0.4 s per leg. On the first call the
            // speed is 0, so alpha stays 0, takes the <= 0 branch and gets speed 2.5. With steps
            // of 0.1 it then goes 0.25, 0.5, 0.75, 1.0, where it clamps and turns to -2.5.
            LinkPulseAlpha += LinkPulseAlphaSpeed * timeElapsed;
            if (LinkPulseAlpha >= 1.0f)
            {
                LinkPulseAlpha = 1.0f;
                LinkPulseAlphaSpeed = -2.5f;
            }
            else if (LinkPulseAlpha <= 0.0f)
            {
                LinkPulseAlpha = 0f;
                LinkPulseAlphaSpeed = 2.5f;
            }

                // A link is highlighted only while its Visited setting is off, so each unvisited
                // link keeps pulsing until it is clicked.
                if (AppData.Settings.IsEnabled(GameSettingsOptionId.VisitedSyrivio) == true)
                {
                    this.syriVioLogo.IsHighlighted = false;
                }
                else
                {
                    this.syriVioLogo.IsHighlighted = true;
                }
                if (AppData.Settings.IsEnabled(GameSettingsOptionId.VisitedFacebook) == true)
                {
                    this.facebookButton.IsHighlighted = false;
                }
                else
                {
                    this.facebookButton.IsHighlighted = true;
                }
                if (AppData.Settings.IsEnabled(GameSettingsOptionId.VisitedTwitter) == true)
                {
                    this.twitterButton.IsHighlighted = false;
                }
                else
                {
                    this.twitterButton.IsHighlighted = true;
                }

                // Pulse colour: HighlightColor's red, green and blue with alpha LinkPulseAlpha *
                // 255 truncated to a byte, so alpha 0.5 gives 127. All three links share this
                // colour and pulse in step.
                this.twitterButton.HighlightedColor = Color.FromArgb((byte)(LinkPulseAlpha * 255), 255, 128, 0);
                this.facebookButton.HighlightedColor = this.twitterButton.HighlightedColor;
                this.syriVioLogo.HighlightedColor = this.twitterButton.HighlightedColor;

            float verticalPlacementCorrection = 0.0f;
            if (Application.Current.ScreenWidth / Application.Current.ScreenHeight >= 1.24f && Application.Current.ScreenWidth / Application.Current.ScreenHeight <= 1.4f)
            {
            }

                // The background fills the height, keeps its width at 1.7775 times the height, and
                // is centred horizontally. Example with correction 0, scale factor 1 and 1024 ×
                // 768: height 768, width 1365.12, left (1024 - 1365.12) / 2 = -170.56, so the
                // image overhangs both sides equally.
                BackgroundCG.Height = (ActualHeight - verticalPlacementCorrection) * Application.Current.ScaleFactorReverse;
                BackgroundCG.Width = 1.7775f * BackgroundCG.Height;
            Canvas.SetLeft(BackgroundCG, (ActualWidth * Application.Current.ScaleFactorReverse - BackgroundCG.Width) / 2.0f);
            Canvas.SetTop(BackgroundCG, verticalPlacementCorrection);
            #endregion

            // Animator must advance before the credits lines below read LerpValue, so they use
            // this frame's value.
            this.Animator.Update(timeElapsed, timeElapsedStart);

            DealwithHighlights();

                ((SolidColorBrush)CreditsPanel.Background).Color.A = this.Animator.LerpValue * 128;
                // Slides the credits holder in from the left, with the margin at -(Width * (1 -
                // LerpValue)). With Width 400, LerpValue 0 gives -400 (hidden), 0.25 gives -300
                // and 1 gives 0 (fully in place).
                this.CreditsPanelHolder.Margin = new Thickness(-(this.CreditsPanelHolder.Width * (1.0f - this.Animator.LerpValue)), 0f, 0f, 0f);


            // Fade of the main buttons. All five containers move together, but only PlayDemoText's
            // container is tested against the limits before all five are clamped. Fade-in at 3 per
            // second takes about a third of a second: with steps of 0.1, opacity goes 0.3, 0.6,
            // 0.9, then 1.2, which is clamped to 1.
            switch (this.FadeMainButtons)
            {
                    case ButtonFadeStyleId.Hiding:

                        // After the fade-out, the containers are collapsed and the save-slot
                        // screen is started by setting FadeContinueButtons to Visible.
                        // FadeMainButtons goes to None so that this step runs once.
                        PlayDemoText.Parent.Visibility = System.Windows.Visibility.Collapsed;
                        CreditsButtonText.Parent.Visibility = System.Windows.Visibility.Collapsed;
                        optionsButtonText.Parent.Visibility = System.Windows.Visibility.Collapsed;
                        exitGameButton.Parent.Visibility = System.Windows.Visibility.Collapsed;
                        leaderboardsButton.Parent.Visibility = System.Windows.Visibility.Collapsed;

                        FadeMainButtons = ButtonFadeStyleId.None;
                        this.FadeContinueButtons = ButtonFadeStyleId.Visible;

                        break;

                    case ButtonFadeStyleId.Visible:

                        this.PlayDemoText.Parent.Visibility = System.Windows.Visibility.Visible;
                        this.CreditsButtonText.Parent.Visibility = System.Windows.Visibility.Visible;
                        this.optionsButtonText.Parent.Visibility = System.Windows.Visibility.Visible;
                        this.exitGameButton.Parent.Visibility = System.Windows.Visibility.Visible;
                        this.leaderboardsButton.Parent.Visibility = System.Windows.Visibility.Visible;

                        this.PlayDemoText.Parent.Opacity = 0.0f;
                        this.CreditsButtonText.Parent.Opacity = 0.0f;
                        this.optionsButtonText.Parent.Opacity = 0.0f;
                        this.exitGameButton.Parent.Opacity = 0.0f;
                        this.leaderboardsButton.Parent.Opacity = 0.0f;

                        FadeMainButtons = ButtonFadeStyleId.FadingIn;

                        break;

                    case ButtonFadeStyleId.FadingIn:
                        this.PlayDemoText.Parent.Opacity += timeElapsed * 3.0f;
                        this.CreditsButtonText.Parent.Opacity += timeElapsed * 3.0f;
                        this.optionsButtonText.Parent.Opacity += timeElapsed * 3.0f;
                        this.exitGameButton.Parent.Opacity += timeElapsed * 3.0f;
                        this.leaderboardsButton.Parent.Opacity += timeElapsed * 3.0f;

                        if (this.PlayDemoText.Parent.Opacity >= 1.0f)
                        {
                            this.PlayDemoText.Parent.Opacity = 1.0f;
                            this.CreditsButtonText.Parent.Opacity = 1.0f;
                            this.optionsButtonText.Parent.Opacity = 1.0f;
                            this.exitGameButton.Parent.Opacity = 1.0f;
                            this.leaderboardsButton.Parent.Opacity = 1.0f;

                            FadeMainButtons = ButtonFadeStyleId.None;
                        }

                        break;

                    case ButtonFadeStyleId.FadingOut:
                        // Fade-out at 4 per second, a quarter of a second. The opacity == 1 guards
                        // in the click handler ignore further presses from the first step of this
                        // fade.
                        this.PlayDemoText.Parent.Opacity -= timeElapsed * 4.0f;
                        this.CreditsButtonText.Parent.Opacity -= timeElapsed * 4.0f;
                        this.optionsButtonText.Parent.Opacity -= timeElapsed * 4.0f;
                        this.exitGameButton.Parent.Opacity -= timeElapsed * 4.0f;
                        this.leaderboardsButton.Parent.Opacity -= timeElapsed * 4.0f;

                        if (this.PlayDemoText.Parent.Opacity <= 0.0f)
                        {
                            this.PlayDemoText.Parent.Opacity = 0.0f;
                            this.CreditsButtonText.Parent.Opacity = 0.0f;
                            this.optionsButtonText.Parent.Opacity = 0.0f;
                            this.exitGameButton.Parent.Opacity = 0.0f;
                            this.leaderboardsButton.Parent.Opacity = 0.0f;

                            FadeMainButtons = ButtonFadeStyleId.Hiding;
                        }

                        break;
            }

            // Fade of the save-slot screen, mirroring the main buttons at the same rates. Its
            // Hiding step hands control back by setting FadeMainButtons to Visible.
            switch (this.FadeContinueButtons)
            {
                case ButtonFadeStyleId.Hiding:

                    GridContinueSlotsScreen.Visibility = System.Windows.Visibility.Collapsed;

                    FadeContinueButtons = ButtonFadeStyleId.None;
                    this.FadeMainButtons = ButtonFadeStyleId.Visible;

                    break;

                case ButtonFadeStyleId.Visible:

                    GridContinueSlotsScreen.Visibility = System.Windows.Visibility.Visible;
                    GridContinueSlotsScreen.Opacity = 0.0f;

                        FadeContinueButtons = ButtonFadeStyleId.FadingIn;

                    break;

                case ButtonFadeStyleId.FadingIn:
                        GridContinueSlotsScreen.Opacity += timeElapsed * 3.0f;

                        if (GridContinueSlotsScreen.Opacity >= 1f)
                    {
                            GridContinueSlotsScreen.Opacity = 1f;
                            FadeContinueButtons = ButtonFadeStyleId.None;
                        }

                    break;

                case ButtonFadeStyleId.FadingOut:
                        GridContinueSlotsScreen.Opacity -= timeElapsed * 4.0f;

                        if (GridContinueSlotsScreen.Opacity <= 0.0f)
                    {
                            GridContinueSlotsScreen.Opacity = 0.0f;

                        FadeContinueButtons = ButtonFadeStyleId.Hiding;
                    }

                    break;
                }
                
                // These platform rules run after the fade switch on every call. On any player
                // other than IPhonePlayer, the leaderboards container is collapsed again even
                // though the Visible step just showed it; on IPhonePlayer, the exit container is
                // collapsed.
                if (UnityEngine.Application.platform != RuntimePlatform.IPhonePlayer)
                {
                    leaderboardsButton.Parent.Visibility = System.Windows.Visibility.Collapsed;
                }
                if (UnityEngine.Application.platform == RuntimePlatform.WindowsPlayer || UnityEngine.Application.platform == RuntimePlatform.OSXPlayer || UnityEngine.Application.platform == RuntimePlatform.WindowsEditor)
                {
                }
                else if (UnityEngine.Application.platform == RuntimePlatform.IPhonePlayer)
                {
                    exitGameButton.Parent.Visibility = System.Windows.Visibility.Collapsed;
                }
                else
                {
                }
        }

        /// <summary>
        /// Scales the element to 1.08 while both the IsTouchedAt and IsMouseInsideAndFullyOpaque
        /// tests pass for its screen coordinates and the current mouse position, and back to 1
        /// otherwise. The scale is reset on each call, so the check has to run every frame.
        /// </summary>
        public static void CheckForMouseOverOrTouchScaleEffect(UIElement element)
        {
            if ((Application.IsTouchedAt(element.ScreenCoordinates) == true && (Application.IsMouseInsideAndFullyOpaque(
                    element,
                    element.ScreenCoordinates,
                    Application.Current.MousePosition.X,
                    Application.Current.MousePosition.Y) == true)))
            {
                element.Scale = 1.08f;
            }
            else
            {
                element.Scale = 1f;
            }

        }


        /// <summary>
        /// Same hit test on collisionElement, but it recolours a separate TextBlock, so a larger
        /// area can drive a label's colour.
        /// </summary>
        public static void CheckForMouseOverOrTouchTextColorChange(UIElement collisionElement, TextBlock element, SolidColorBrush normalColor, SolidColorBrush highlightColor)
        {
            if ((Application.IsTouchedAt(collisionElement.ScreenCoordinates) == true && (Application.IsMouseInsideAndFullyOpaque(
                    collisionElement,
                    collisionElement.ScreenCoordinates,
                    Application.Current.MousePosition.X,
                    Application.Current.MousePosition.Y) == true)))
            {
                element.Foreground = highlightColor;
            }
            else
            {
                element.Foreground = normalColor;
            }

        }

        /// <summary>
        /// Same hit test. On a hit it turns highlighting on with the given colour; otherwise it
        /// turns it off and leaves HighlightedColor unchanged.
        /// </summary>
        public static void CheckForMouseOverOrTouch(UIElement element, Color highlightColor)
        {
            if ((Application.IsTouchedAt(element.ScreenCoordinates) == true && (Application.IsMouseInsideAndFullyOpaque(
                    element,
                    element.ScreenCoordinates,
                    Application.Current.MousePosition.X,
                    Application.Current.MousePosition.Y) == true)))
            {
                element.IsHighlighted = true;
                element.HighlightedColor = highlightColor;
            }
            else
            {
                element.IsHighlighted = false;
            }
        }

        /// <summary>
        /// Recomputes hover state on each call. For each save slot the continue image is cleared
        /// first. If the delete icon is hit, only the delete icon highlights; the continue image is
        /// tested only when it is not, so the delete icon wins where the two overlap.
        /// </summary>
        void DealwithHighlights()
        {
            CheckForMouseOverOrTouchScaleEffect(CloseOptionsbutton.Parent);
            CheckForMouseOverOrTouch(PlayDemoText, HighlightColor);
            CheckForMouseOverOrTouch(optionsButtonText, HighlightColor);
            CheckForMouseOverOrTouch(CreditsButtonText, HighlightColor);
            CheckForMouseOverOrTouch(exitGameButton, HighlightColor);
            CheckForMouseOverOrTouch(leaderboardsButton, HighlightColor);


            this.ContinueGameText0.IsHighlighted = false;
            if ((Application.IsTouchedAt(DeleteSaveSlot1.ScreenCoordinates) == true && (Application.IsMouseInsideAndFullyOpaque(
                    DeleteSaveSlot1,
                    DeleteSaveSlot1.ScreenCoordinates,
                    Application.Current.MousePosition.X,
                    Application.Current.MousePosition.Y) == true))) 
            {
                DeleteSaveSlot1.IsHighlighted = true;
            }
            else
            {
                DeleteSaveSlot1.IsHighlighted = false;

                if ((Application.IsTouchedAt(ContinueGameText0.ScreenCoordinates) == true && (Application.IsMouseInsideAndFullyOpaque(
                        ContinueGameText0,
                        ContinueGameText0.ScreenCoordinates,
                        Application.Current.MousePosition.X,
                        Application.Current.MousePosition.Y) == true)))
                {
                    ContinueGameText0.IsHighlighted = true;
                }

                ContinueGameText0.HighlightedColor = HighlightColor;
            }
            
            DeleteSaveSlot1.HighlightedColor = HighlightColor;

            this.ContinueGameText1.IsHighlighted = false;
            if ((Application.IsTouchedAt(DeleteSaveSlot2.ScreenCoordinates) == true && (Application.IsMouseInsideAndFullyOpaque(
                    DeleteSaveSlot2,
                    DeleteSaveSlot2.ScreenCoordinates,
                    Application.Current.MousePosition.X,
                    Application.Current.MousePosition.Y) == true)))
            {
                DeleteSaveSlot2.IsHighlighted = true;
            }
            else
            {
                DeleteSaveSlot2.IsHighlighted = false;

                if ((Application.IsTouchedAt(ContinueGameText1.ScreenCoordinates) == true && (Application.IsMouseInsideAndFullyOpaque(
                        ContinueGameText1,
                        ContinueGameText1.ScreenCoordinates,
                        Application.Current.MousePosition.X,
                        Application.Current.MousePosition.Y) == true)))
                {
                    ContinueGameText1.IsHighlighted = true;
                }

                ContinueGameText1.HighlightedColor = HighlightColor;
            }

            DeleteSaveSlot2.HighlightedColor = HighlightColor;

            this.ContinueGameText2.IsHighlighted = false;
            if ((Application.IsTouchedAt(DeleteSaveSlot3.ScreenCoordinates) == true && (Application.IsMouseInsideAndFullyOpaque(
                    DeleteSaveSlot3,
                    DeleteSaveSlot3.ScreenCoordinates,
                    Application.Current.MousePosition.X,
                    Application.Current.MousePosition.Y) == true)))
            {
                DeleteSaveSlot3.IsHighlighted = true;
            }
            else
            {
                DeleteSaveSlot3.IsHighlighted = false;

                if ((Application.IsTouchedAt(ContinueGameText2.ScreenCoordinates) == true && (Application.IsMouseInsideAndFullyOpaque(
                        ContinueGameText2,
                        ContinueGameText2.ScreenCoordinates,
                        Application.Current.MousePosition.X,
                        Application.Current.MousePosition.Y) == true)))
                {
                    ContinueGameText2.IsHighlighted = true;
                }

                ContinueGameText2.HighlightedColor = HighlightColor;
            }

            DeleteSaveSlot3.HighlightedColor = HighlightColor;

            // The back button is hit-tested with IsMouseInside, without the opacity test used for
            // the other elements.
            if ((Application.IsTouchedAt(goBackFromSaveSlots.ScreenCoordinates) == true && (Application.IsMouseInside(goBackFromSaveSlots.ScreenCoordinates, Application.Current.MousePosition.X, Application.Current.MousePosition.Y) == true)))
            {
                goBackFromSaveSlots.IsHighlighted = true;
            }
            else
            {
                goBackFromSaveSlots.IsHighlighted = false;
            }
            goBackFromSaveSlots.HighlightedColor = HighlightColor;





            

        }
        #endregion
    }
}
