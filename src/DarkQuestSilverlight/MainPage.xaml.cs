/*
 * Hosts the game's root page. It holds the game, editor, cutscene and main menu pages and the
 * shared pause panel and black fade overlay. The constructor loads saved settings, hooks keyboard
 * and button events, and fills Pages. Each frame, UpdateVisuals shows the one page that matches
 * AppData.State, updates the visible MasterGrid children, and then drives the pause panel slide
 * from Animator.LerpValue and the fade from TurntoBlack or TurntoWhite. Mouse and key input is
 * passed to the visible children that implement IUpdateVisuals. Button clicks either toggle
 * settings, which are saved at once, or start a fade and set PresentationData.State so another
 * part of the program can act.
 */
using System.Windows;
using System.Windows.Controls;
using DarkQuestSilverlight.Controls;
using CyroRix;
using System;

namespace DarkQuestSilverlight
{

    public class MainPage : UserControl
    {
        internal Grid LayoutRoot;
        internal Grid MasterGrid;
        internal GameControl GameControl;
        internal EditorControl EditorControl;
        internal CutsceneControl CutsceneControl;
        internal MainMenu MainMenuControl;
        internal Grid wizardPauseGrid;
        internal Border MainMenuButton;
        internal Grid pauseGrid;
        internal Grid pauseGameBorder;
        internal Border soundOnButton_Copy1;
        internal Border soundOnButton;
        internal Border musicOnButton;
        internal Border autoFollowDisabled;
        internal Border lastCheckpointButton;
        internal Border skipLevelButton;
        internal Border quitToMenuButton;
        internal Border openEncyclopediaFromOptionsButton;
        internal Border resumeGameButton;
        internal Grid BlackScreen;
        internal Grid ScreenWipeEffect;
        /// <summary>
        /// Guards InitializeComponent so the XAML is loaded and the fields are looked up only once.
        /// </summary>
        private bool _contentLoaded;

        /// <summary>
        /// Holds the current down state per key, indexed by the numeric value of the Key enum; it
        /// is written in every app state, not only in Game.
        /// </summary>
        public bool[] KeysPressed = new bool[256];
        /// <summary>
        /// The four switchable pages in a fixed order; UpdatePrimaryScreen makes the one that
        /// matches the state visible and collapses the other three.
        /// </summary>
        public UserControl[] Pages = new UserControl[4];

        /// <summary>
        /// The state seen on the previous frame; UpdatePrimaryScreen compares against it so
        /// GameControl.Reset runs only when the app enters Game, not on every Game frame.
        /// </summary>
        private AppState LastStateUpdated;

        /// <summary>
        /// Sign of the fade: +1 raises BlackScreen opacity toward 1 and -1 lowers it toward 0.
        /// </summary>
        private float BlackScreenFadeDirection;
        public bool IsBlackScreenAnimating;
        /// <summary>
        /// Opacity change per unit of timeElapsed during a fade.
        /// </summary>
        private float mSpeed;

        /// <summary>
        /// Drives the pause panel: PlayToMax opens it, PlayToMin closes it, and UpdateVisuals reads
        /// LerpValue each frame to set its slide and tint.
        /// </summary>
        public SmoothSinusAnimatorMinusToPlus Animator = new SmoothSinusAnimatorMinusToPlus(180);
        

        public MainPage()
        {
            // Must run first, because every field used below is null until the XAML lookups in
            // InitializeComponent have run.
            InitializeComponent();

            // Settings are loaded before UpdateSoundMusicOnOff so the toggle images show the saved
            // values.
            AppData.Settings.LoadFromDisk();
            UpdateSoundMusicOnOff();

            KeyDown += MainPage_KeyDown;
            KeyUp += MainPage_KeyUp;

            // Add pages to the page list.
            Pages[0] = GameControl;
            // Filled after InitializeComponent, so the slots hold the named XAML controls rather
            // than null.
            Pages[1] = EditorControl;
            Pages[2] = CutsceneControl;
            Pages[3] = MainMenuControl;

            // Assign button event handlers.
            MainMenuButton.MouseLeftButtonUp += OnButtonClick;
            // All pause-menu buttons share OnButtonClick, which tells them apart by comparing
            // sender.
            autoFollowDisabled.MouseLeftButtonUp += OnButtonClick;
            musicOnButton.MouseLeftButtonUp += OnButtonClick;
            soundOnButton.MouseLeftButtonUp += OnButtonClick;
            lastCheckpointButton.MouseLeftButtonUp += OnButtonClick;
            quitToMenuButton.MouseLeftButtonUp += OnButtonClick;
            skipLevelButton.MouseLeftButtonUp += OnButtonClick;
            resumeGameButton.MouseLeftButtonUp += OnButtonClick;
            openEncyclopediaFromOptionsButton.MouseLeftButtonUp += OnButtonClick;

            // Runs once; calling it again on iPhone would scale MainMenuButton a second time.
            LoadSettings(AppData.SettingsId);                
        }

        [System.Diagnostics.DebuggerNonUserCode]
        public void InitializeComponent()
        {
            if (_contentLoaded)
            {
                return;
            }
            _contentLoaded = true;
            Application.LoadComponent(this, new Uri("/DarkQuestSilverlight;component/MainPage.xaml", UriKind.Relative));
            LayoutRoot = (Grid)FindName("LayoutRoot");
            MasterGrid = (Grid)FindName("MasterGrid");
            GameControl = (GameControl)FindName("GameControl");
            EditorControl = (EditorControl)FindName("EditorControl");
            CutsceneControl = (CutsceneControl)FindName("CutsceneControl");
            MainMenuControl = (MainMenu)FindName("MainMenuControl");
            wizardPauseGrid = (Grid)FindName("wizardPauseGrid");
            MainMenuButton = (Border)FindName("MainMenuButton");
            pauseGrid = (Grid)FindName("pauseGrid");
            pauseGameBorder = (Grid)FindName("pauseGameBorder");
            soundOnButton_Copy1 = (Border)FindName("soundOnButton_Copy1");
            soundOnButton = (Border)FindName("soundOnButton");
            musicOnButton = (Border)FindName("musicOnButton");
            autoFollowDisabled = (Border)FindName("autoFollowDisabled");
            lastCheckpointButton = (Border)FindName("lastCheckpointButton");
            skipLevelButton = (Border)FindName("skipLevelButton");
            quitToMenuButton = (Border)FindName("quitToMenuButton");
            openEncyclopediaFromOptionsButton = (Border)FindName("openEncyclopediaFromOptionsButton");
            resumeGameButton = (Border)FindName("resumeGameButton");
            BlackScreen = (Grid)FindName("BlackScreen");
            ScreenWipeEffect = (Grid)FindName("ScreenWipeEffect");
        }


        public void LoadSettings(HardwareSettings settings)
        {
            // Only the iPhone case changes the layout; iPad and PC keep the XAML sizes.
            switch (settings)
            {
                case HardwareSettings.IPad:
                    break;
                case HardwareSettings.IPhone:
                    // Multiplies the current size in place, so a button 40 wide with a factor of
                    // 1.5 becomes 60.
                    float scale = AppConstants.InterfaceScaleFactor;
                    MainMenuButton.Width *= scale;
                    MainMenuButton.Height *= scale;
                    break;
                case HardwareSettings.PC:
                    break;
            }
        }

        public void OnButtonClick(object sender, RoutedEventArgs e)
        {        
            // Ignores every click while the black overlay is shown at any opacity above 0, so a
            // click cannot start a second fade or state change during a fade or a black screen.
            if ((App.Singleton.MainPage.BlackScreen.Opacity > 0) && (App.Singleton.MainPage.BlackScreen.Visibility == System.Windows.Visibility.Visible))
            {
                return;
            }

            if (sender == musicOnButton)
            {
                AppAudio.PlaySfx(SoundId.InterfaceClickNormal);
                // Each toggle repaints the images and saves at once, so the saved file always
                // matches what is on screen.
                AppData.Settings.ToggleSetting(GameSettingsOptionId.MusicEnabled);
                UpdateSoundMusicOnOff();
                AppData.Settings.SaveToDisk();
                // Turning music off stops the current track here; turning it on starts nothing in
                // this method.
                if (!AppData.Settings.IsEnabled(GameSettingsOptionId.MusicEnabled))
                {
                    AppAudio.StopMusic();
                }
            }
            if (sender == autoFollowDisabled)
            {
                AppAudio.PlaySfx(SoundId.InterfaceClickNormal);
                AppData.Settings.ToggleSetting(GameSettingsOptionId.AutofollowEnabled);
                UpdateSoundMusicOnOff();
                AppData.Settings.SaveToDisk();
            }
            if (sender == soundOnButton)
            {
                AppAudio.PlaySfx(SoundId.InterfaceClickNormal);
                AppData.Settings.ToggleSetting(GameSettingsOptionId.SoundFxEnabled);
                UpdateSoundMusicOnOff();
                AppData.Settings.SaveToDisk();
            }
            if (sender == lastCheckpointButton)
            {
                AppAudio.PlaySfx(SoundId.InterfaceClickNormal);
                AppAudio.PlaySfx(SoundId.InterfaceClick);
                // Starts a fade to black at speed 4, so opacity goes from 0 to 1 after 0.25 units
                // of elapsed time, and closes the pause panel. The FadeoutLoadGame state tells
                // another part of the program what to load.
                App.Singleton.MainPage.TurntoBlack(4.0f);
                PresentationData.State = PresentationStateId.FadeoutLoadGame;
                this.Animator.PlayToMin();

                
            }
            if (sender == quitToMenuButton)
            {
                AppAudio.PlaySfx(SoundId.InterfaceClickNormal);
                // Same fade and close as the checkpoint button, but with a state that leads back
                // to the menu.
                PresentationData.State = PresentationStateId.FadeoutLoadMenu;
                App.Singleton.MainPage.TurntoBlack(4.0f);
                this.Animator.PlayToMin();
            }
            // Only acts during Game; it ends the session and switches it to the victory screen
            // instead of loading anything.
            if (sender == skipLevelButton && AppData.State == AppState.Game)
            {
                AppAudio.PlaySfx(SoundId.InterfaceClickNormal);
                AppData.Session.Data.GameEnded = true;
                AppData.Session.State = InGameStateId.VictoryScreen;
                this.Animator.PlayToMin();

               
            }
            // The if/else chain starts here; a sender that matches none of the branches does
            // nothing more.
            if (sender == resumeGameButton)
            {
                AppAudio.PlaySfx(SoundId.InterfaceClickNormal);
                this.Animator.PlayToMin();
            }
            else if (sender == this.MainMenuButton)
            {
                AppAudio.PlaySfx(SoundId.InterfaceClickNormal);
                // Toggles the pause panel. Opening makes it visible with a transparent background
                // and animates it in. Closing only animates it out, and UpdateVisuals collapses it
                // once LerpValue reaches 0.
                if (this.pauseGrid.Visibility == Visibility.Collapsed)
                {
                    this.pauseGrid.Visibility = Visibility.Visible;
                    (this.pauseGrid.Background as SolidColorBrush).Color.A = 0;
                    this.Animator.PlayToMax();
                }
                else
                {
                    this.Animator.PlayToMin();
                }
            }
            else if (sender == this.openEncyclopediaFromOptionsButton)
            {
                // Reuses the MainMenuButton branch to close the pause panel, then opens the
                // encyclopedia through GameControl's own click handler; the null event args are
                // not read by this branch.
                OnButtonClick(MainMenuButton, null);
                App.Singleton.MainPage.GameControl.OnButtonClick(App.Singleton.MainPage.GameControl.OpenEncyclopediaIcon, null);
            }
        }

        /// <summary>
        /// Each toggle draws its on or off image on the Background ImageBrush of its parent Border,
        /// not on the clicked Border itself.
        /// </summary>
        public void UpdateSoundMusicOnOff()
        {
            /* if sound, shows button 1
             * if not sound shows button 2*/
            if (AppData.Settings.IsEnabled(GameSettingsOptionId.MusicEnabled))
            {
                PresentatorHelpers.LoadImage((musicOnButton.Parent as Border).Background as ImageBrush, "..\\Content\\Images\\Interface\\button 1.png");
            }
            else
            {
                PresentatorHelpers.LoadImage((musicOnButton.Parent as Border).Background as ImageBrush, "..\\Content\\Images\\Interface\\button 2.png");
            }
            if (AppData.Settings.IsEnabled(GameSettingsOptionId.SoundFxEnabled))
            {
                PresentatorHelpers.LoadImage((soundOnButton.Parent as Border).Background as ImageBrush, "..\\Content\\Images\\Interface\\button 1.png");
            }
            else
            {
                PresentatorHelpers.LoadImage((soundOnButton.Parent as Border).Background as ImageBrush, "..\\Content\\Images\\Interface\\button 2.png");
            }
            // The auto-follow toggle uses the same image pair as sound and music.
            if (AppData.Settings.IsEnabled(GameSettingsOptionId.AutofollowEnabled))
            {
                PresentatorHelpers.LoadImage((autoFollowDisabled.Parent as Border).Background as ImageBrush, "..\\Content\\Images\\Interface\\button 1.png");
            }
            else
            {
                PresentatorHelpers.LoadImage((autoFollowDisabled.Parent as Border).Background as ImageBrush, "..\\Content\\Images\\Interface\\button 2.png");
            }
        }

        /// <summary>
        /// Sets the overlay at once and leaves IsBlackScreenAnimating unchanged.
        /// </summary>
        public void InstantBlack()
        {
            this.BlackScreen.Visibility = Visibility.Visible;
            this.BlackScreen.Opacity = 1;
        }

        /// <summary>
        /// Collapsing the overlay here also lifts the click block in OnButtonClick.
        /// </summary>
        public void InstantWhite()
        {
            this.BlackScreen.Visibility = Visibility.Collapsed;
            this.BlackScreen.Opacity = 0;
        }

        /// <summary>
        /// Starts from opacity 0 whatever the current opacity is. The overlay stays visible at full
        /// black when the fade ends, so clicks stay blocked until TurntoWhite or InstantWhite runs.
        /// </summary>
        public void TurntoBlack(float speed)
        {
            IsBlackScreenAnimating = true;
            BlackScreenFadeDirection = 1;
            this.BlackScreen.Visibility = Visibility.Visible;
            this.BlackScreen.Opacity = 0;
            mSpeed = speed;
        }

        /// <summary>
        /// Starts from full black and fades out; UpdateVisuals collapses the overlay once opacity
        /// reaches 0.
        /// </summary>
        public void TurntoWhite(float speed)
        {
            IsBlackScreenAnimating = true;
            BlackScreenFadeDirection = -1;
            this.BlackScreen.Visibility = Visibility.Visible;
            this.BlackScreen.Opacity = 1;
            mSpeed = speed;

        }

        private void MainPage_MouseEnter(object sender, MouseEventArgs e)
        {
        }

        /// <summary>
        /// Passes the click to each visible MasterGrid child that implements IUpdateVisuals, in
        /// child order. Collapsed pages and plain XAML elements get nothing. The handlers below
        /// follow the same pattern.
        /// </summary>
        public void OnLeftButtonDown(MouseButtonEventArgs e)
        {
            for (int i = 0; i < MasterGrid.Children.Count; i++)
            {
                // Filter out children which are currently inactive.
                if (MasterGrid.Children[i].Visibility == Visibility.Collapsed) { continue; }

                IUpdateVisuals item = MasterGrid.Children[i] as IUpdateVisuals;
                if (item != null)
                {
                    item.OnLeftButtonDown(e);
                }
            }
        }

        public void OnMouseMove(MouseButtonEventArgs e)
        {
            for (int i = 0; i < MasterGrid.Children.Count; i++)
            {
                // Filter out children which are currently inactive.
                if (MasterGrid.Children[i].Visibility == Visibility.Collapsed) { continue; }

                IUpdateVisuals item = MasterGrid.Children[i] as IUpdateVisuals;
                if (item != null)
                {
                    item.OnMouseMove(e);
                }
            }
        }

        public void OnLeftButtonUp(MouseButtonEventArgs e)
        {
            for (int i = 0; i < MasterGrid.Children.Count; i++)
            {
                // Filter out children which are currently inactive.
                if (MasterGrid.Children[i].Visibility == Visibility.Collapsed) { continue; }

                IUpdateVisuals item = MasterGrid.Children[i] as IUpdateVisuals;
                if (item != null)
                {
                    item.OnLeftButtonUp(e);
                }
            }
        }

        public void OnRightButtonDown(MouseButtonEventArgs e)
        {
            for (int i = 0; i < MasterGrid.Children.Count; i++)
            {
                // Filter out children which are currently inactive.
                if (MasterGrid.Children[i].Visibility == Visibility.Collapsed) { continue; }

                IUpdateVisuals item = MasterGrid.Children[i] as IUpdateVisuals;
                if (item != null)
                {
                    item.OnRightButtonDown(e);
                }
            }
        }

        public void OnRightButtonUp(MouseButtonEventArgs e)
        {
            for (int i = 0; i < MasterGrid.Children.Count; i++)
            {
                // Filter out children which are currently inactive.
                if (MasterGrid.Children[i].Visibility == Visibility.Collapsed) { continue; }

                IUpdateVisuals item = MasterGrid.Children[i] as IUpdateVisuals;
                if (item != null)
                {
                    item.OnRightButtonUp(e);
                }
            }
        }

        /// <summary>
        /// Reached only from MainPage_KeyDown while in Game, so other pages never get keys through
        /// this path.
        /// </summary>
        public void OnKeyDown(Key key)
        {
            for (int i = 0; i < MasterGrid.Children.Count; i++)
            {
                // Filter out children which are currently inactive.
                if (MasterGrid.Children[i].Visibility == Visibility.Collapsed) { continue; }

                IUpdateVisuals item = MasterGrid.Children[i] as IUpdateVisuals;
                if (item != null)
                {
                    item.OnAppKeyDown(key);
                }
            }
        }

        public void OnKeyUp(Key key)
        {
            for (int i = 0; i < MasterGrid.Children.Count; i++)
            {
                // Filter out children which are currently inactive.
                if (MasterGrid.Children[i].Visibility == Visibility.Collapsed) { continue; }

                IUpdateVisuals item = MasterGrid.Children[i] as IUpdateVisuals;
                if (item != null)
                {
                    item.OnAppKeyUp(key);
                }
            }
        }

        void MainPage_KeyUp(object sender, KeyEventArgs e)
        {
            // The cast assumes the Key value is below 256, the array length.
            KeysPressed[(int)e.Key] = false;

            // Key state is recorded in every state, but the event is forwarded only in Game.
            if (AppData.State == AppState.Game)
            {

                this.OnKeyUp(e.Key);
            }
        }

        void MainPage_KeyDown(object sender, KeyEventArgs e)
        {
            KeysPressed[(int)e.Key] = true;

            if (AppData.State == AppState.Game)
            {
                this.OnKeyDown(e.Key);

            }
        }

        /// <summary>
        /// The order matters. UpdatePrimaryScreen sets page visibility before UpdateChildren
        /// filters on it, and Animator updates before the pause panel reads LerpValue further down.
        /// </summary>
        public void UpdateVisuals(float timeElapsed, float timeElapsedStart)
        {
            // Update the primary screen.
            UpdatePrimaryScreen(timeElapsed, timeElapsedStart);

            // Update all children which are currently visible.
            UpdateChildren(timeElapsed, timeElapsedStart);

            // Update additional animators.
            Animator.Update(timeElapsed, timeElapsedStart);

            // Update the main menu button.
            if (AppData.State == AppState.MainMenu || (AppData.State == AppState.Cutscene && AppData.Cutscene == CutsceneId.GameCompleted))
            {
                // Hidden on the main menu and in the game-completed cutscene, so the pause menu
                // cannot be opened there.
                MainMenuButton.Visibility = Visibility.Collapsed;
            }
            else
            {
                MainMenuButton.Visibility = Visibility.Visible;
            }


            // The button fades toward full opacity while the mouse is over it and back to 0.6
            // otherwise, at 2 per time unit, so going from 0.6 to 1 takes 0.2 units.
            if (Application.IsMouseInside(MainMenuButton.ScreenCoordinates, Application.Current.MousePosition.X, Application.Current.MousePosition.Y))
            {
                MainMenuButton.Opacity += timeElapsed * 2;

                if (MainMenuButton.Opacity >= 1) { MainMenuButton.Opacity = 1; }
            }
            else
            {
                MainMenuButton.Opacity -= timeElapsed * 2;

                if (MainMenuButton.Opacity <= 0.6f) { MainMenuButton.Opacity = 0.6f; }
            }

            // The settings toggles and the resume button are always active, so they always get the
            // hover scale effect.
            MainMenu.CheckForMouseOverOrTouchScaleEffect(autoFollowDisabled.Parent);
            MainMenu.CheckForMouseOverOrTouchScaleEffect(soundOnButton.Parent);
            MainMenu.CheckForMouseOverOrTouchScaleEffect(musicOnButton.Parent);

            // Update the last checkpoint button.
            if (lastCheckpointButton.Parent.Opacity == 1)
            {
                MainMenu.CheckForMouseOverOrTouchScaleEffect(lastCheckpointButton.Parent);
            }
            else
            {
                lastCheckpointButton.Scale = 1;
            }

            // Update the open encyclopedia from option button.
            if (openEncyclopediaFromOptionsButton.Parent.Opacity == 1)
            {
                MainMenu.CheckForMouseOverOrTouchScaleEffect(openEncyclopediaFromOptionsButton.Parent);
            }
            else
            {
                openEncyclopediaFromOptionsButton.Scale = 1;
            }


            // Update the quit to menu button.
            if (quitToMenuButton.Parent.Opacity == 1)
            {
                MainMenu.CheckForMouseOverOrTouchScaleEffect(quitToMenuButton.Parent);
            }
            else
            {
                quitToMenuButton.Scale = 1;
            }

            MainMenu.CheckForMouseOverOrTouchScaleEffect(resumeGameButton.Parent);

            if (IsBlackScreenAnimating)
            {
                // Linear fade. With direction +1, speed 4 and timeElapsed 0.05, opacity rises 0.2
                // a frame and reaches 1 after 5 frames.
                BlackScreen.Opacity += timeElapsed * BlackScreenFadeDirection * mSpeed;
                // Only a fade toward white collapses the overlay; a finished fade to black stays
                // visible.
                if (BlackScreenFadeDirection < 0 && BlackScreen.Opacity <= 0)
                {
                    IsBlackScreenAnimating = false;
                    BlackScreen.Visibility = Visibility.Collapsed;
                }
                else if (BlackScreenFadeDirection > 0 && BlackScreen.Opacity >= 1)
                {
                    IsBlackScreenAnimating = false;
                }
            }

            // The tint alpha is LerpValue times 128, and the right margin pushes the border out by
            // Width times (1 - LerpValue). With a width of 300 and LerpValue 0.5 that gives alpha
            // 64 and margin -150, and at LerpValue 1 the margin is 0.
            if (pauseGrid.Visibility == Visibility.Visible)
            {
                ((pauseGrid.Background as SolidColorBrush).Color.A) = Animator.LerpValue * 128;
                pauseGameBorder.Margin = new Thickness(0, 0, -(pauseGameBorder.Width) * (1 - Animator.LerpValue), 0);
                // The panel is collapsed only after the close animation reaches 0, so PlayToMin
                // always plays out on screen.
                if(this.Animator.LerpValue <= 0)
                {
                    pauseGrid.Visibility = Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Maps AppData.State to a page and sets which pause buttons are usable. A state with no
        /// case leaves page null and collapses all four pages. Editor leaves the button states as
        /// the previous state set them.
        /// </summary>
        private void UpdatePrimaryScreen(float timeElapsed, float timeElapsedStart)
        {
            // Retrieve the desired page to display.
            Control page = null;
            switch (AppData.State)
            {
                case AppState.Game:
                    page = GameControl;

                    // In Game all three buttons are fully opaque and clickable; UpdateVisuals uses
                    // this opacity of 1 as its signal to apply the hover effect.
                    lastCheckpointButton.Parent.Opacity = 1;
                    quitToMenuButton.Parent.Opacity = 1;
                    openEncyclopediaFromOptionsButton.Parent.Opacity = 1;

                    lastCheckpointButton.IsHitTestVisible = true;
                    quitToMenuButton.IsHitTestVisible = true;
                    openEncyclopediaFromOptionsButton.IsHitTestVisible = true;

                    // Resets the game page only on the first Game frame after another state, for
                    // example after returning from the menu.
                    if (LastStateUpdated != AppState.Game)
                    {
                        GameControl.Reset();
                    }
                    break;

                case AppState.Editor:
                    page = EditorControl;
                    break;

                case AppState.MainMenu:

                    // In the main menu all three are dimmed to 0.5 and stop taking clicks.
                    lastCheckpointButton.Parent.Opacity = 0.5f;
                    quitToMenuButton.Parent.Opacity = 0.5f;
                    openEncyclopediaFromOptionsButton.Parent.Opacity = 0.5f;

                    lastCheckpointButton.IsHitTestVisible = false;
                    quitToMenuButton.IsHitTestVisible = false;
                    openEncyclopediaFromOptionsButton.IsHitTestVisible = false;

                    page = MainMenuControl;
                    break;

                case AppState.Cutscene:

                    lastCheckpointButton.Parent.Opacity = 0.5f;
                    // In a cutscene only quit to menu stays usable.
                    quitToMenuButton.Parent.Opacity = 1;
                    openEncyclopediaFromOptionsButton.Parent.Opacity = 0.5f;

                    lastCheckpointButton.IsHitTestVisible = false;
                    quitToMenuButton.IsHitTestVisible = true;
                    openEncyclopediaFromOptionsButton.IsHitTestVisible = false;

                    page = CutsceneControl;
                    break;
            }

            // Determine which page to display.
            for (int i = 0; i < Pages.Length; i++)
            {
                // Compares references, so exactly one page is visible when page is one of the
                // four.
                if (Pages[i] == page)
                {
                    Pages[i].Visibility = Visibility.Visible;
                }
                else
                {
                    Pages[i].Visibility = Visibility.Collapsed;
                }
            }

            // Flag the last state as updated.
            LastStateUpdated = AppData.State;
        }

        /// <summary>
        /// Gives each visible IUpdateVisuals child in MasterGrid its per-frame update. This runs
        /// after UpdatePrimaryScreen, so a page that was just hidden is skipped on the same frame.
        /// </summary>
        private void UpdateChildren(float timeElapsed, float timeElapsedStart)
        {
            for (int i = 0; i < MasterGrid.Children.Count; i++)
            {
                // Filter out children which are currently inactive.
                if (MasterGrid.Children[i].Visibility == Visibility.Collapsed) { continue; }

                IUpdateVisuals item = MasterGrid.Children[i] as IUpdateVisuals;
                if (item != null)
                {
                    item.UpdateVisuals(timeElapsed, timeElapsedStart);
                }
            }
        }
    }
}
