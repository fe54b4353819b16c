/*
 * Wires mouse handlers into panel children for color swaps, underlining and clicks, and runs a
 * polled state machine for screen fades. Color highlighting keeps the alternate brush in each
 * Border's Tag and exchanges it with Background on every enter and leave. UpdatePresentationState
 * reads PresentationData.State on each call. The waiting states act only once BlackScreen's
 * opacity has reached 1. Several of them then load content, call TurntoWhite and move to
 * FadeoutBlack, which returns to None once the opacity is back at 0.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace DarkQuestSilverlight
{
    public static class PresentatorFunctions
    {
        /// <summary>
        /// Gives every child a new brush: the highlight color for the child that is selectedObject,
        /// by reference, and the default for all others. Borders get it as Background and
        /// TextBlocks as Foreground. Other child types are skipped. A null or foreign
        /// selectedObject leaves every child at the default color.
        /// </summary>
        public static void HighlightFromPanel(Panel childrenOwner, Color defaultColor, Color highlightColor, UIElement selectedObject)
        {
            for (int i = 0; i < childrenOwner.Children.Count; i++)
            {
                Brush brush = null; 
                if (selectedObject == childrenOwner.Children[i])
                {
                    brush = new SolidColorBrush(highlightColor);
                }
                else
                {
                    brush = new SolidColorBrush(defaultColor);
                }

                Border border = childrenOwner.Children[i] as Border;
                if (border != null)
                {
                    border.Background = brush;
                }

                TextBlock tb = childrenOwner.Children[i] as TextBlock;
                if (tb != null)
                {
                    tb.Foreground = brush;
                }
            } // end for
        }

        /// <summary>
        /// Because each event swaps the brushes, unregistering leaves Background and Tag in
        /// whatever order the last event left them.
        /// </summary>
        public static void UnregisterForColorHighlight(UIElement element)
        {
            element.MouseEnter -= SwapColorHighlight;
            element.MouseLeave -= SwapColorHighlight;
        }

        /// <summary>
        /// SwapColorHighlight treats the sender as a Border and expects a SolidColorBrush in its
        /// Tag to show on enter.
        /// </summary>
        public static void RegisterForColorHighlight(UIElement element)
        {
            element.MouseEnter += SwapColorHighlight;
            element.MouseLeave += SwapColorHighlight;
        }

        /// <summary>
        /// Hooks only Borders whose Background is already a SolidColorBrush, and stores a new brush
        /// of the given color in each Tag. Calling it twice on the same panel adds both handlers
        /// twice. Each event then swaps twice and the color does not change.
        /// </summary>
        public static void RegisterForColorHighlight(Panel childrenOwner, Color color)
        {
            for (int i = 0; i < childrenOwner.Children.Count; i++)
            {
                Border border = childrenOwner.Children[i] as Border;
                if (border != null)
                {
                    var brush = border.Background as SolidColorBrush;
                    if (brush != null)
                    {
                        childrenOwner.Children[i].MouseEnter += SwapColorHighlight;
                        childrenOwner.Children[i].MouseLeave += SwapColorHighlight;

                        border.Tag = new SolidColorBrush(color);
                    }
                }
            }
        }

        // used as both mouse enter and leave event, to swap colors between the way it was in the menu at the start and the desired color (stored in the tag)
        private static void SwapColorHighlight(object sender, MouseEventArgs e)
        {
            // Exchanges Background and Tag on every call. Example: Background dark and Tag orange.
            // On enter, Background becomes orange and Tag dark; on leave they swap back. This only
            // stays correct while enter and leave arrive in pairs.
            Border border = sender as Border;
            SolidColorBrush backupColor = border.Background as SolidColorBrush;

            // swap colors
            border.Background = border.Tag as SolidColorBrush;
            border.Tag = backupColor;
        }

        /// <summary>
        /// Hooks only the children present now. Children added later are not hooked, and a repeated
        /// call makes the handler fire twice.
        /// </summary>
        public static void RegisterForMouseClick(Panel childrenOwner, MouseButtonEventHandler handler)
        {
            for (int i = 0; i < childrenOwner.Children.Count; i++)
            {
                childrenOwner.Children[i].MouseLeftButtonUp += handler;
            }
        }

        public static void RegisterForMouseClick(UIElement element, MouseButtonEventHandler handler)
        {
            element.MouseLeftButtonUp += handler;
        }

        /// <summary>
        /// Only direct TextBlock children are hooked. TextBlocks nested inside other children are
        /// not.
        /// </summary>
        public static void RegisterForUnderlineMouse(Panel childrenOwner)
        {
            for (int i = 0; i < childrenOwner.Children.Count; i++)
            {
                TextBlock tb = childrenOwner.Children[i] as TextBlock;
                if (tb != null)
                {
                    RegisterForUnderlineMouse(tb);
                }
            }
        }

        public static void UpdatePresentatorPosition(MapObject mapObject)
        {
            // Grid index to pixels. With RenderHotIndex.X 2 and a GridWidth of 32, posX is 64.
            float posX = mapObject.RenderHotIndex.X * AppConstants.GridWidth;
            float posY = mapObject.RenderHotIndex.Y * AppConstants.GridHeight;

            // Adds a fraction of the object's pixel size. With Size.X 2, GridWidth 32 and
            // DrawOffset.X 0.5, this adds 32.
            posX += mapObject.Size.X * AppConstants.GridWidth * mapObject.DrawOffset.X;
            posY += mapObject.Size.Y * AppConstants.GridHeight * mapObject.DrawOffset.Y;

            // Map position is the visual position minus that anchor, plus the fine pixel offset.
            float mapPosX = mapObject.VisualPosition.X - posX + mapObject.PixelOffset.X;
            float mapPosY = mapObject.VisualPosition.Y - posY + mapObject.PixelOffset.Y;
        }

        /// <summary>
        /// Enter sets an underline and leave clears it. The sender must be a TextBlock.
        /// </summary>
        public static void RegisterForUnderlineMouse(TextBlock textBlock)
        {
            textBlock.MouseEnter += UnderlineMouseEnterTextblock;
            textBlock.MouseLeave += NoUnderlineMouseLeaveTextblock;
        }

        public static void NoUnderlineMouseLeaveTextblock(object sender, MouseEventArgs e)
        {
            (sender as TextBlock).TextDecorations = null;
        }

        public static void UnderlineMouseEnterTextblock(object sender, MouseEventArgs e)
        {
            (sender as TextBlock).TextDecorations = TextDecorations.Underline;
        }


        /// <summary>
        /// Advances at most one state step per call, and most states only act once an opacity
        /// threshold is met, so it has to be called repeatedly while a fade is running.
        /// </summary>
        public static void UpdatePresentationState(float elapsedTime, float elapsedTimeStart)
        {
            switch (PresentationData.State)
            {
                case PresentationStateId.None:
                    {

                    }
                    break;
                // Starts the fade to black and moves straight on to LoadMissionBrief, which does
                // the waiting.
                case PresentationStateId.BeginFadeToLoadMissionBrief:
                    {
                        App.Singleton.MainPage.TurntoBlack(4);
                        PresentationData.State = PresentationStateId.LoadMissionBrief;
                    }
                    break;
                case PresentationStateId.LoadMissionBrief:
                    {
                        // The cutscene is loaded only once BlackScreen's opacity is at least 1.
                        // Then the fade back begins.
                        if (App.Singleton.MainPage.BlackScreen.Opacity >= 1.0f)
                        {
                            AppFunctionsManager.LoadCutscene(CutsceneId.MissionBriefing);
                            App.Singleton.MainPage.TurntoWhite(4);
                            PresentationData.State = PresentationStateId.FadeoutBlack;
                        }
                    }
                    break;
                case PresentationStateId.FadeoutBlack:
                    {
                        // Waits until the fade back has cleared the screen.
                        if (App.Singleton.MainPage.BlackScreen.Opacity <= 0.0f)
                        {
                            PresentationData.State = PresentationStateId.None;
                        }
                    }
                    break;
                // Unlike the other load states, this one goes straight to None without calling
                // TurntoWhite.
                case PresentationStateId.FadeoutLoadIntro:
                    {
                        if (App.Singleton.MainPage.BlackScreen.Opacity >= 1.0f)
                        {
                            AppFunctionsManager.LoadCutscene(CutsceneId.HeroIntro);
                            PresentationData.State = PresentationStateId.None;
                        }
                    }
                    break;
                // Both states share one body. The check below picks the single-player or
                // multiplayer loader. Map objects are cleared first, so the loaded game starts on
                // an empty map.
                case PresentationStateId.FadeoutLoadGame:
                case PresentationStateId.FadeoutLoadGameMultiplayer:
                    {
                        if (App.Singleton.MainPage.BlackScreen.Opacity >= 1.0f)
                        {
                            App.Singleton.MainPage.GameControl.MapControl.ClearMapObjects();

                            if (PresentationData.State == PresentationStateId.FadeoutLoadGame)
                            {
                                AppFunctionsManager.LoadGame(null, null, null, false, false);
                            }
                            else
                            {
                                AppFunctionsManager.LoadMultiplayerGame(null, null, null, true, false);
                            }
                            // Fades back with 0.6, where the mission brief uses 4.
                            App.Singleton.MainPage.TurntoWhite(0.6f);
                            PresentationData.State = PresentationStateId.FadeoutBlack;
                        }
                    }
                    break;
                case PresentationStateId.FadeoutLoadMenu:
                    {
                        if (App.Singleton.MainPage.BlackScreen.Opacity >= 1.0f)
                        {
                            // The menu's button fade styles are set before LoadMainMenu runs.
                            App.Singleton.MainPage.MainMenuControl.FadeMainButtons = DarkQuestSilverlight.Controls.MainMenu.ButtonFadeStyleId.None;
                            App.Singleton.MainPage.MainMenuControl.FadeContinueButtons = DarkQuestSilverlight.Controls.MainMenu.ButtonFadeStyleId.Hiding;
                            AppFunctionsManager.LoadMainMenu();
                            App.Singleton.MainPage.TurntoWhite(0.6f);
                            PresentationData.State = PresentationStateId.FadeoutBlack;
                        }
                    }
                    break;
                // State is left unchanged, so every later call quits again while the opacity stays
                // at 1.
                case PresentationStateId.FadeOutExit:
                    {
                        if (App.Singleton.MainPage.BlackScreen.Opacity >= 1.0f)
                        {
                            UnityEngine.Application.Quit();
                        }
                    }
                    break;
            }
        }


    }
}
