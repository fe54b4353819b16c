/*
 * Runs the game from one Unity component: it shows a logo splash while fonts, game data and the
 * retained UI tree are built, then each frame forwards mouse and key input to that UI, advances
 * game, presentation and audio state, and redraws everything with immediate-mode GL after the
 * camera renders. OnPostRender walks the UI tree through DrawElement; map layers go to DrawLayer,
 * which batches presentators into atlas quads or single textured quads, and fog of war is a mesh
 * whose vertex alpha fades as tiles are discovered. The quad helpers share the scratch TexCoords
 * and Positions arrays, so each draw fills and emits them before the next.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using DarkQuestSilverlight;
using DarkQuestSilverlight.Controls;
using UnityEngine;
using XNAClient;
using Application = System.Windows.Application;
using App = System.Windows.App;
using UIElement = System.Windows.Controls.UIElement;
using Image = System.Windows.Controls.Image;
using Rectangle = System.Windows.Shapes.Rectangle;
using Panel = System.Windows.Controls.Panel;
using Border = System.Windows.Controls.Border;
using TextBlock = System.Windows.Controls.TextBlock;
using UserControl = System.Windows.Controls.UserControl;
using SolidColorBrush = System.Windows.Controls.SolidColorBrush;
using EngineFontType = System.Windows.Controls.EngineFontType;
using Vector2 = UnityEngine.Vector2;
using Vector3 = UnityEngine.Vector3;
using Vector4 = UnityEngine.Vector4;
using Color = UnityEngine.Color;

/// <summary>
/// Needs to sit on a camera, because Unity calls OnPostRender only on components of a camera, and
/// all of each frame's drawing happens there.
/// </summary>
public class GameScript : MonoBehaviour
{
    /// <summary>
    /// Material for the fog mesh. Its main texture is switched to Repeat wrap before drawing,
    /// because fog UVs advance 0.25 per half-tile vertex and run well past 1.
    /// </summary>
    public Material FogMaterial;
	/// <summary>
	/// Used for every UI quad, the splash and fade overlays, non-atlas map presentators, and the
	/// atlas layers that BeginAtlasRendering opens with useAlphaMaterial true. Its texture is
	/// replaced on each draw.
	/// </summary>
	public Material DefaultMaterial;
    /// <summary>
    /// Selected by BeginAtlasRendering when useAlphaMaterial is false, which DrawLayer does for the
    /// wall, floor-atlas and healthbar layers.
    /// </summary>
    public Material DefaultMaterialNoAlpha;
    /// <summary>
    /// Draws the enlarged outline quad behind highlighted images, borders and presentators. Its
    /// _Color is set to the highlight colour before each outline.
    /// </summary>
    public Material HighlightMaterial;
	/// <summary>
	/// Fallback for texture-cache misses, and the texture under solid fills, border edges and fade
	/// overlays, where only the vertex colour decides what is seen.
	/// </summary>
	public Texture2D WhiteTexture;
	public struct DrawBatch {
		public Material Material;
		public Texture  Texture;
		public TextureWrapMode  WrapMode;
		
		public int MeshIndex;
	}
	
	/// <summary>
	/// Assigned in Start, so other code can reach this component through it, for example to call
	/// ReportScore.
	/// </summary>
	public static GameScript Singleton;
	
	public Texture2D TestTexture;
	/// <summary>
	/// Start overwrites this with the low-res or normal logo, whatever the inspector held.
	/// </summary>
	public Texture2D CompanyLogo;
	
	/// <summary>
	/// Drives OnPostRender through DrawOnce, Loading, FirstUpdateAfterLoading, FadingOut,
	/// FadingInMenu and Game, in that order. It begins at the enum's default value. Update runs
	/// input and game logic only in the last three states.
	/// </summary>
	SplashStateId SplashState;
	/// <summary>
	/// Alpha of the black full-screen quad. It rises from 0 to 1 while the logo fades out, then
	/// falls back to 0 while the menu fades in.
	/// </summary>
	float FadeAlpha;
	
    /// <summary>
    /// Seconds the logo stays up after loading before the fade starts. It is counted down only in
    /// FirstUpdateAfterLoading.
    /// </summary>
    float SplashTimer = 2.0f;
    /// <summary>
    /// Map scroll in screen pixels, that is MapScrolling times ScaleFactor. It is refreshed at the
    /// start of each Game-state frame and added to every map quad and fog vertex.
    /// </summary>
    public float RenderMapScrollingTransformedX;
    public float RenderMapScrollingTransformedY;

    /// <summary>
    /// Created once in Start and reused by DrawFogofWar, which clears and refills it every frame.
    /// </summary>
    Mesh FogMesh;

    /// <summary>
    /// Unity mouse position from the previous Update. It is passed in with the current one so the
    /// UI can see the movement.
    /// </summary>
    Vector3 lastMousePosition;

    void Start()
    {
        // Set first, so anything that runs later in this method or afterwards can find this
        // instance.
        Singleton = this;

        // Devices reporting 300 MB or less of graphics memory switch to low-res resources. The
        // next test reads the flag itself, so a true value set before Start also selects the
        // low-res logo.
        if (SystemInfo.graphicsMemorySize <= 300)
        {
            AppConstants.UseLowResResources = true;
        }
        if (AppConstants.UseLowResResources)
        {
            CompanyLogo = (Texture2D)Resources.Load("Textures/companyLogoLowRes");
        }
        else
        {
            CompanyLogo = (Texture2D)Resources.Load("Textures/companyLogo");
        }
        // Handheld devices load everything here, before the first frame. Other platforms defer
        // loading to the Loading splash state, so the logo is already on screen while they load.
        if (SystemInfo.deviceType == DeviceType.Handheld)
        {
            LoadEverything();
        }
        FogMesh = new Mesh();
    }
    /// <summary>
    /// Builds all global state the game needs: device settings, fonts, game templates, the UI
    /// application and main page, screen scale, audio and the main menu. It runs once, either from
    /// Start on handhelds or from OnPostRender's Loading state elsewhere. Update and drawing in the
    /// game states depend on App.Singleton and Application.Current, which are created here.
    /// </summary>
    private void LoadEverything()
    {
        if (SystemInfo.deviceType == DeviceType.Handheld)
        {
            if (UnityEngine.Application.platform == RuntimePlatform.IPhonePlayer)
            {
                // An iPhone screen with either side at most 640 pixels gets the phone settings.
                // Larger iPhone screens keep whatever SettingsId already held.
                if (Screen.height <= 640 ||
                    Screen.width <= 640)
                {
                    AppData.SettingsId = HardwareSettings.IPhone;
                }
            }
            else if (UnityEngine.Application.platform == RuntimePlatform.Android)
            {
                // Two diagonal estimates: the helper's Inches value, and one from pixel size over
                // dpi. For example, 1920x1080 at 440 dpi gives sqrt(1920²+1080²) ≈ 2203 pixels,
                // and 2203 / 440 ≈ 5.0 inches. A dpi of 0 gives an infinite float, which counts as
                // a large screen.
                var displayMetrics = new DisplayMetricsAndroid();
                float inches = displayMetrics.Inches;

                var diagonalInches = (float)Math.Sqrt(Screen.width * Screen.width + Screen.height * Screen.height) / Screen.dpi;

                // Only when both estimates are under 6 inches does the device get the phone
                // settings. Either estimate at 6 or more leaves SettingsId unchanged.
                if (inches >= 6.0 ||
                    diagonalInches >= 6.0)
                {

                }
                else
                {
                    AppData.SettingsId = HardwareSettings.IPhone;
                }
            }
            else
            {

            }
        }

        // Each font is built from a pair of textures loaded by resource path. A missing resource
        // reaches the constructor as null through the as cast.
        CustomFont.Font = new CustomFont(Resources.Load("Textures/MyriadProBold30Texture") as Texture2D, Resources.Load("Textures/RenderMyriadProBold30Texture") as Texture2D);
        CustomFont.FontNoShadowItalic = new CustomFont(Resources.Load("Textures/MyriadProBold30ItalicNoShadow") as Texture2D, Resources.Load("Textures/RenderMyriadProBold30ItalicNoShadow") as Texture2D);
        CustomFont.FontNoShadow = new CustomFont(Resources.Load("Textures/MyriadProBold30NoShadow") as Texture2D, Resources.Load("Textures/RenderMyriadProBold30NoShadow") as Texture2D);
        CustomFont.FontItalic = new CustomFont(Resources.Load("Textures/MyriadProBold30Italic") as Texture2D, Resources.Load("Textures/RenderMyriadProBold30Italic") as Texture2D);
        CustomFont.FontUnderline = new CustomFont(Resources.Load("Textures/MyriadProBold30Underline") as Texture2D, Resources.Load("Textures/RenderMyriadProBold30Underline") as Texture2D);
        CustomFont.TextEffect = new CustomFont(Resources.Load("Textures/TextEffectFont") as Texture2D, Resources.Load("Textures/TextEffectFonRender") as Texture2D);

        // Per-font spacing and line-height tweaks applied after construction. FontNoShadow is the
        // only font left with its constructed values.
        CustomFont.FontNoShadowItalic.CharacterWidthFlatSpaceFactor = -1;
        CustomFont.FontUnderline.CharacterWidthFlatSpaceFactor = -7;
        CustomFont.Font.CharacterWidthFlatSpaceFactor = -7;
        CustomFont.FontItalic.CharacterWidthFlatSpaceFactor = -7.1f;
        CustomFont.TextEffect.CharacterWidthFlatSpaceFactor = -12.5f;
        CustomFont.FontItalic.LineHeightFactor = 0.8f;

        // One template container receives all four data files, in the order listed, and is then
        // published as AppData.Templates.
        TemplateMonster templateMonster = new TemplateMonster();

        string[] files =
            {
                "Content/Data"
                ,"Content/DataPowers"
                ,"Content/DataItems"
                ,"Content/DataScripts"
            };
		
		for(int i = 0; i < files.Length; i ++)
		{
			// A missing data asset makes the as cast return null, and reading bytes from it then
			// throws, which stops LoadEverything.
			TextAsset textAsset = Resources.Load(files[i]) as TextAsset;
			templateMonster.Load(new MemoryStream(textAsset.bytes));
		}
		// Pre-seeds the texture cache under the same relative path string that DrawElement and
		// DrawBackground use as the lookup key, so both find this texture.
		DarkQuestSilverlight.PresentatorHelpers.TextureCache.Add("../Content/Images/Tilesets/blueDungeon/wall_tile5.png", Resources.Load("Content/Images/Tilesets/blueDungeon/wall_tile5") as Texture2D);
		
        AppData.Templates = templateMonster;
		
        // The UI application and main page must exist before SetScreenDimensions runs, because it
        // reads App.Singleton.MainPage.
        Application.Current = new System.Windows.Application();
        App.Singleton = new App();
		Application.Current.RootVisual = App.Singleton.MainPage;
		
		
		SetScreenDimensions();

        // Audio is set up before LoadMainMenu runs.
        AppAudio.Initialize();

        AppFunctionsManager.LoadMainMenu();
    }
    /// <summary>
    /// Kept across calls, so each screenshot search continues from the last number used.
    /// </summary>
    int screenshotCount;
    /// <summary>
    /// Picks the first unused numbered name that also records the size. For example, if numbers 1
    /// and 2 already exist, it writes screenshot3 with _width_height appended, then asks Unity to
    /// capture the screen into it.
    /// </summary>
    private void GrabScreenshot(int width, int height)
    {
        string filename;
        do
        {
            screenshotCount++;
            filename = "E:/Screenshots/screenshot" + screenshotCount + "_" + width + "_" + height + ".png";
        }
        while(File.Exists(filename));
        UnityEngine.Application.CaptureScreenshot(filename);
    }
    /// <summary>
    /// Set when F6 requests a new resolution. The following Update reacts to it, after the new size
    /// has taken effect, rather than right after SetResolution.
    /// </summary>
    bool hasChangedResolution;
    /// <summary>
    /// Screen size and ScaleFactorReverse captured just before an F6 switch. They are used to
    /// compute the scroll shift applied after the switch.
    /// </summary>
    float previousWidth;
    float previousHeight;
    float previousScaleFactorReverse;
    /// <summary>
    /// Every frame this handles the F6 resolution cycle and the F5 screenshot. In the three
    /// post-loading splash states it also refreshes screen scale, forwards mouse and keys to the
    /// UI, and advances game, visuals, presentation and audio. Drawing happens later, in
    /// OnPostRender.
    /// </summary>
    void Update()
    {
        // Runs one frame after the F6 press, once the new size is in effect. It reapplies the
        // scale, refreshes the current map area, and rebuilds the fog grid.
        if (hasChangedResolution)
        {
            hasChangedResolution = false;
            
            SetScreenDimensions();

            App.Singleton.MainPage.GameControl.MapControl.OnMapAreaActivated(App.Singleton.MainPage.GameControl.MapControl.LastMapUpdated);
            
            App.Singleton.MainPage.GameControl.MapControl.FixResolutionAdjustment();

            // Fog vertex positions include ScaleFactor, so they must be rebuilt here. Recording
            // the map area stops DrawFogofWar from rebuilding again next frame. The rebuild resets
            // tiles to Covered, so discovered areas fade in again.
            CreateFogOfWarVertices();
            lastMapAreaVerticesCreated = App.Singleton.MainPage.GameControl.MapControl.LastMapUpdated;
            optTileIsFullyVisible = new bool[App.Singleton.MainPage.GameControl.MapControl.LastMapUpdated.TilesDiscovered.Length];

            // Scroll nudges chosen by the new size. Into 960x640 the shift is the width difference
            // times the old ScaleFactorReverse, 64 times it when coming from 1024. Into 1136x640
            // it is 176 times the old factor, halved. Into 1024x768 it is a fixed -160, and into
            // 1280x720 a fixed 1.
            if(Screen.width == 1024 && Screen.height == 768)
            {
                App.Singleton.MainPage.GameControl.MapControl.MapScrolling += new DarkQuestSilverlight.Vector2(-160, 0);
            }
            else if (Screen.width == 960 && Screen.height == 640)
            {
                App.Singleton.MainPage.GameControl.MapControl.MapScrolling += new DarkQuestSilverlight.Vector2(Math.Abs(previousWidth-Screen.width) * previousScaleFactorReverse, 0);
            }
            else if (Screen.width == 1136 && Screen.height == 640)
            {
                App.Singleton.MainPage.GameControl.MapControl.MapScrolling += new DarkQuestSilverlight.Vector2(Math.Abs(previousWidth - Screen.width) * previousScaleFactorReverse / 2.0f, 0);
            }
            else if (Screen.width == 1280 && Screen.height == 720)
            {
                App.Singleton.MainPage.GameControl.MapControl.MapScrolling += new DarkQuestSilverlight.Vector2(1f, 0);
            }
        }
        // F6 cycles 1024x768 → 960x640 → 1136x640 → 1280x720 → 1024x768 in a window. It remembers
        // the old size and scale for the nudge applied on the next frame.
        if (Input.GetKeyUp(KeyCode.F6))
        {
            previousWidth = Screen.width;
            previousHeight = Screen.height;
            previousScaleFactorReverse = Application.Current.ScaleFactorReverse;
            
            int newWidth = 1024;
            int newHeight = 768;
         
            if (Screen.width == 1024 && Screen.height == 768)
            {
                newWidth = 960;
                newHeight = 640;
            }
            else if (Screen.width == 960 && Screen.height == 640)
            {
                newWidth = 1136;
                newHeight = 640;
            }
            else if (Screen.width == 1136 && Screen.height == 640)
            {
                newWidth = 1280;
                newHeight = 720;
            }
            else if (Screen.width == 1280 && Screen.height == 720)
            {
                newWidth = 1024;
                newHeight = 768;
            }
            // Any other current size starts the cycle at 1024x768.
            hasChangedResolution = true;
            Screen.SetResolution(newWidth, newHeight, false);
        }
        if (Input.GetKeyUp(KeyCode.F5))
        {
            // Uses the current size both in the file name and as the captured size.
            GrabScreenshot(Screen.width, Screen.height);
        }
        // Reached only after loading. These states come after FirstUpdateAfterLoading, by which
        // point App.Singleton and Application.Current exist.
        if (SplashState == SplashStateId.Game ||
            SplashState == SplashStateId.FadingInMenu ||
            SplashState == SplashStateId.FadingOut)
        {
            // Runs every frame, so a window resize is picked up. The UI is re-transformed only
            // when the size actually changed.
            SetScreenDimensions();

            bool isMouseDown = Input.GetButtonDown("Fire1");
            bool isRightMouseDown = Input.GetButtonDown("Fire2");
            bool isMouseUp = Input.GetButtonUp("Fire1");
            bool isRightMouseUp = Input.GetButtonUp("Fire2");
            // Unity reports mouse y from the bottom edge. Subtracting it from the screen height
            // gives the top-down y the UI works in, for both the current and the previous
            // position.
            Application.Current.ProccessMouseInput(Input.mousePosition.x, Screen.height - Input.mousePosition.y, lastMousePosition.x, Screen.height - lastMousePosition.y, isMouseDown, isMouseUp, isRightMouseDown, isRightMouseUp);
            lastMousePosition = Input.mousePosition;

            // Only these five keys reach the main page, on the frame they go down.
            if (Input.GetKeyDown(KeyCode.F7))
            {
                App.Singleton.MainPage.OnKeyDown(System.Windows.Controls.Key.F7);
            }
            if (Input.GetKeyDown(KeyCode.F8))
            {
                App.Singleton.MainPage.OnKeyDown(System.Windows.Controls.Key.F8);
            }
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                App.Singleton.MainPage.OnKeyDown(System.Windows.Controls.Key.Escape);
            }
            if (Input.GetKeyDown(KeyCode.Space))
            {
                App.Singleton.MainPage.OnKeyDown(System.Windows.Controls.Key.Space);
            }
            if (Input.GetKeyDown(KeyCode.C))
            {
                App.Singleton.MainPage.OnKeyDown(System.Windows.Controls.Key.C);
            }
            //Update the GameScreen
            AppFunctionsManager.Update(Time.deltaTime, Time.time);
            ((DarkQuestSilverlight.MainPage)Application.Current.RootVisual).UpdateVisuals(Time.deltaTime, Time.time);
            // After game logic and visuals update, the presentation state is refreshed and
            // Application.Current.Transform runs with the current screen size. OnPostRender later
            // in the same frame draws the result.
            DarkQuestSilverlight.PresentatorFunctions.UpdatePresentationState(Time.deltaTime, Time.time);

            Application.Current.Transform(Screen.width, Screen.height);
            AppAudio.Update(Time.deltaTime, Time.time);
        }
    }

    /// <summary>
    /// Sizes the main page to the full screen, fixes its width and height, and sets ScaleFactor to
    /// screen height over 720 and ScaleFactorReverse to 720 over screen height. A 1080-high screen
    /// gives ScaleFactor 1.5. The UI is re-transformed and OnFinishedLoading called only when the
    /// page size differed from the screen, so repeated calls at an unchanged size skip that work.
    /// </summary>
    private void SetScreenDimensions()
    {
        var screenWidth = Screen.width;
        var screenHeight = Screen.height;
        var mainPage = App.Singleton.MainPage;

        // Compared before the page size is overwritten below. Afterwards the two always match.
        var hasChanged = false;
        if (mainPage.Width != screenWidth ||
            mainPage.Height != screenHeight)
        {
            hasChanged = true;
        }

        mainPage.ScreenCoordinates = new System.Windows.ScreenCoordinates(
            0, 0,
            screenWidth, screenHeight);
        
        

        mainPage.Width = mainPage.ScreenCoordinates.Width;
        mainPage.Height = mainPage.ScreenCoordinates.Height;
        mainPage.AutoHeight = false;
        mainPage.AutoWidth = false;
        mainPage.RestrictedWidth = mainPage.ScreenCoordinates.Width;
        mainPage.RestrictedHeight = mainPage.ScreenCoordinates.Height;

        Application.Current.ScreenWidth = mainPage.ScreenCoordinates.Width;
        Application.Current.ScreenHeight = mainPage.ScreenCoordinates.Height;
        Application.Current.ScaleFactor = 1;
        Application.Current.ScaleFactor = Application.Current.ScreenHeight / 720f;
        Application.Current.ScaleFactorReverse = 720 / Application.Current.ScreenHeight;

        if (hasChanged)
        {
            Application.Current.Transform(screenWidth, screenHeight);
            App.Singleton.MainPage.GameControl.OnFinishedLoading();
        }


        // Half a pixel in 0..1 screen units, for example 0.5 / 1280 ≈ 0.00039 on a 1280-wide
        // screen.
        HalfPixelW = 0.5f / Screen.width;
        HalfPixelH = 0.5f / Screen.height;
    }
    float HalfPixelW;
    float HalfPixelH;
    /// <summary>
    /// Centres a square logo sized at 90% of the screen height. At 1280x720 the logo is 648 pixels
    /// and sits at (316, 36).
    /// </summary>
    void DrawSplash()
    {
        
        var logoSize = Screen.height * 0.9f;
		
		float x = (Screen.width - logoSize) / 2;
        float y = (Screen.height - logoSize) / 2;

        DrawUserPrimitive(x, y, logoSize, logoSize, CompanyLogo, new UnityEngine.Color(1.0f, 1.0f, 1.0f, 1.0f), 0, UnityEngine.Vector2.zero, new UnityEngine.Vector4(0, 0, 1, 1), null, Screen.width, Screen.height, DefaultMaterial);
    }
	/// <summary>
	/// Runs after the camera renders each frame and draws everything for the current splash state
	/// on top of the camera image.
	/// </summary>
	void OnPostRender()
    {
        // Sets pixel coordinates with the origin at the bottom left. This is why every drawing
        // path flips y from the UI's top-down coordinates.
        GL.LoadPixelMatrix();

        switch (SplashState)
        {
            // The first frame only shows the logo, so loading in the next state happens with the
            // logo already on screen.
            case SplashStateId.DrawOnce:
                DrawSplash();
                SplashState = SplashStateId.Loading;
                break;

            case SplashStateId.Loading:
                // Non-handheld platforms load here, because handhelds already loaded in Start. The
                // logo is drawn again after loading in the same frame.
                if (SystemInfo.deviceType != DeviceType.Handheld)
                {
                    LoadEverything();
                    SplashState = SplashStateId.FirstUpdateAfterLoading;
                }
                else
                {
                    SplashState = SplashStateId.FirstUpdateAfterLoading;
                }
                DrawSplash();
                break;

            case SplashStateId.FirstUpdateAfterLoading:
                DrawSplash();

                // Counts down the two-second logo hold from the first frame after loading. Then
                // fading starts and platform sign-in is requested.
                SplashTimer -= Time.deltaTime;
                if (SplashTimer <= 0)
                {
                    SplashState = SplashStateId.FadingOut;
                    // Sign-in reports back later through the callback ProcessAuthentication.
                    Social.localUser.Authenticate(ProcessAuthentication);
                }
                break;

            case SplashStateId.FadingOut:
                DrawSplash();

                // Dividing by 1.4 makes the black overlay reach full opacity after 1.4 seconds;
                // after 0.7 s it is at 0.5. Clamping to 1 at the switch means the menu fade starts
                // from full black.
                FadeAlpha += Time.deltaTime / 1.4f;
                if (FadeAlpha >= 1)
                {
                    FadeAlpha = 1;
                    SplashState = SplashStateId.FadingInMenu;
                }

                DrawUserPrimitive(0, 0, Screen.width, Screen.height, WhiteTexture, new UnityEngine.Color(0, 0, 0, FadeAlpha), 0, UnityEngine.Vector2.zero, new UnityEngine.Vector4(0, 0, 1, 1), null, Screen.width, Screen.height, DefaultMaterial);
                break;
            case SplashStateId.FadingInMenu:
                // The menu is drawn under a black overlay whose alpha drops to 0 over 2 seconds.
                // At 0 the Game state takes over.
                DrawElement(Application.Current.RootVisual, 1.0f);

                FadeAlpha -= Time.deltaTime / 2.0f;
                if (FadeAlpha <= 0)
                {
                    FadeAlpha = 0;
                    SplashState = SplashStateId.Game;
                }

                DrawUserPrimitive(0, 0, Screen.width, Screen.height, WhiteTexture, new UnityEngine.Color(0, 0, 0, FadeAlpha), 0, UnityEngine.Vector2.zero, new UnityEngine.Vector4(0, 0, 1, 1), null, Screen.width, Screen.height, DefaultMaterial);
                break;
            case SplashStateId.Game:
                // Scroll in screen pixels is computed before any layer is drawn. DrawLayer,
                // DrawUserPrimitivePrecalculated and DrawFogofWar all add these values to every
                // map vertex.
                RenderMapScrollingTransformedX = App.Singleton.MainPage.GameControl.MapControl.MapScrolling.X * Application.Current.ScaleFactor;
                RenderMapScrollingTransformedY = App.Singleton.MainPage.GameControl.MapControl.MapScrolling.Y * Application.Current.ScaleFactor;
                DrawElement(Application.Current.RootVisual, 1.0f);
                break;
        }
    }

    /// <summary>
    /// Sends a score to the platform leaderboard with that identifier. No completion callback is
    /// given, so the outcome is not observed.
    /// </summary>
    public void ReportScore(int newScore)
    {
        Social.ReportScore(newScore, "grp.DarkQuestTotalBestScore", null);
    }
    /// <summary>
    /// Called by the social platform after sign-in. Only a successful sign-in goes on to load
    /// achievements.
    /// </summary>
    private void ProcessAuthentication(bool success)
    {
        if (success)
        {
            UnityEngine.Debug.Log("Authenticated, checking achievements");

            // Request loaded achievements, and register a callback for processing them
            Social.LoadAchievements(ProcessLoadedAchievements);
        }
        else
        {
            UnityEngine.Debug.Log("Failed to authenticate");
        }
    }

    // This function gets called when the LoadAchievement call completes
    void ProcessLoadedAchievements(UnityEngine.SocialPlatforms.IAchievement[] achievements)
    {
        // The count is only logged. The progress report below is sent whether or not any
        // achievements loaded, and marks that achievement as fully complete (100.0).
        if (achievements.Length == 0)
            UnityEngine.Debug.Log("Error: no achievements found");
        else
            UnityEngine.Debug.Log("Got " + achievements.Length + " achievements");

        Social.ReportProgress("Achievement01", 100.0, result =>
        {
            if (result)
                UnityEngine.Debug.Log("Successfully reported achievement progress");
            else
                UnityEngine.Debug.Log("Failed to report achievement");
        });
    }
    
	/// <summary>
	/// Draws one map layer for a quad-tree node, then recursively for each child node. Either
	/// presentationList or presentators must be non-null. When presentators is null the node's list
	/// for this layer is used, and children are always called with null, so each uses its own list.
	/// Atlas layers emit every visible presentator into one open GL quad batch on the layer's atlas
	/// texture. Other layers draw each presentator with its own texture and an optional highlight
	/// outline.
	/// </summary>
	public void DrawLayer(MapLayerId layerId, QuadTreePresentationList presentationList, List<MapobjectPresentator> presentators)
	{
        // A node hidden this frame is skipped with its whole subtree, because the child recursion
        // below is never reached.
        if (presentationList != null)
        {
            if (!presentationList.IsVisibleThisFrame)
            {
                return;
            }
        }
		

        var backBufferWidth = Screen.width;
        var backBufferHeight = Screen.height;
		
        // Needs a node here. Callers that pass presentators directly, the two overlay canvases,
        // pass a null node.
        if (presentators == null)
        {
            presentators = presentationList.DrawLayers[(int)layerId];
        }


        bool alreadyDrewAtlas = false;
        // LootGold gets a separate outline pass first, in its own batch on the same atlas, so the
        // outlines lie under the items drawn in the main pass.
        if (layerId == MapLayerId.LootGold)
        {
            HighlightMaterial.SetTexture("_MainTex", (Texture2D)QuadTreePresentationList.DrawLayerAtlas[(int)layerId]);
            HighlightMaterial.mainTexture.wrapMode = TextureWrapMode.Clamp;
            HighlightMaterial.SetColor("_Color", new UnityEngine.Color(1.0f, 0.501960814f, 0.0f, 0.8823529f));
            HighlightMaterial.SetPass(0);
            GL.Begin(GL.QUADS);
            MapobjectPresentator highlightedPresentator = null;
            for (int i = 0; i < presentators.Count; i++)
            {
                highlightedPresentator = presentators[i];

                if (!highlightedPresentator.Visible)
                {
                    continue;
                }
                if (highlightedPresentator.Culled)
                {
                    continue;
                }
                if (highlightedPresentator.Opacity <= 0)
                {
                    continue;
                }
                // Only highlighted items get an outline quad in this pass.
                if (!highlightedPresentator.IsHighlighted)
                {
                    continue;
                }

                UnityEngine.Vector4 texCoords = new UnityEngine.Vector4(highlightedPresentator.TexCoordX, highlightedPresentator.TexCoordY, highlightedPresentator.TexCoordZ, highlightedPresentator.TexCoordW);
                // Flipping replaces the coordinates with the full 0..1 range reversed: x=1 and z=0
                // mirror horizontally, y=1 and w=0 mirror vertically.
                if (highlightedPresentator.FlipX)
                {
                    texCoords.x = 1;
                    texCoords.z = 0;
                }
                if (highlightedPresentator.FlipY)
                {
                    texCoords.y = 1;
                    texCoords.w = 0;
                }

                // The outline grows by 2 scaled pixels per side. At ScaleFactor 1.5, an item 40
                // units wide becomes 60 pixels, and its outline is 66 pixels wide, starting 3
                // pixels further left.
                float HIGHLIGHT_SIZE_X = 2 * Application.Current.ScaleFactor;
                float HIGHLIGHT_SIZE_Y = 2 * Application.Current.ScaleFactor;

                // HighlightedColor channels are bytes. Opacity 0.5 with alpha 255 gives 127.5,
                // which becomes 0.5 after dividing by 255.
                var opacity = highlightedPresentator.Opacity * highlightedPresentator.HighlightedColor.A;
                var unityColor = new UnityEngine.Color(
                        highlightedPresentator.HighlightedColor.R / 255f,
                        highlightedPresentator.HighlightedColor.G / 255f,
                        highlightedPresentator.HighlightedColor.B / 255f,
                        opacity / 255f);
                HighlightMaterial.SetColor("_Color", unityColor);
                // DrawUserPrimitiveAtlas only emits vertices into the batch opened by GL.Begin
                // above; it does not start its own.
                DrawUserPrimitiveAtlas(
                    highlightedPresentator.X * Application.Current.ScaleFactor - HIGHLIGHT_SIZE_X + RenderMapScrollingTransformedX,
                    highlightedPresentator.Y * Application.Current.ScaleFactor - HIGHLIGHT_SIZE_X + RenderMapScrollingTransformedY,
                    highlightedPresentator.Width * Application.Current.ScaleFactor + HIGHLIGHT_SIZE_X * 2,
                    highlightedPresentator.Height * Application.Current.ScaleFactor + HIGHLIGHT_SIZE_Y * 2,
                    (Texture2D)highlightedPresentator.TextureRef,
                    unityColor,
                    highlightedPresentator.RotationAngle,
                    new UnityEngine.Vector2(highlightedPresentator.RotationCenterX, highlightedPresentator.RotationCenterY),
                    texCoords,
                    null,
                    backBufferWidth, backBufferHeight, HighlightMaterial);
            }
            GL.End();
        }
        // Each layer listed here is drawn from a single atlas texture in one GL batch. All other
        // layers take the per-presentator path.
        if (layerId == MapLayerId.Wall ||
            layerId == MapLayerId.FloorAtlas ||
            layerId == MapLayerId.MovementOverlayCanvas || //Spell and MOvementOverlays are specials...
            layerId == MapLayerId.SpellOverlayCanvas ||
            layerId == MapLayerId.GroundDebris ||
            layerId == MapLayerId.LootGold ||
            layerId == MapLayerId.Healthbars)
        {
            // An empty list opens no batch, so alreadyDrewAtlas stays false and EndAtlasRendering
            // is not called.
            if (presentators.Count > 0)
            {
                bool useAlphaMaterial = false;
                // These atlas layers use DefaultMaterial. Walls, floor atlas and healthbars use
                // DefaultMaterialNoAlpha.
                if (layerId == MapLayerId.MovementOverlayCanvas || //Spell and MOvementOverlays are specials...
                    layerId == MapLayerId.SpellOverlayCanvas ||
                    layerId == MapLayerId.GroundDebris ||
                    layerId == MapLayerId.LootGold)
                {
                    useAlphaMaterial = true;
                }
                BeginAtlasRendering((Texture2D)QuadTreePresentationList.DrawLayerAtlas[(int)layerId], useAlphaMaterial);
                alreadyDrewAtlas = true;
            }
        }

        MapobjectPresentator presentator = null;
		for(int i = 0; i < presentators.Count; i ++)
		{
            presentator = presentators[i];

            // Invisible, culled and fully transparent presentators produce no vertices, so the
            // atlas batch stays a whole number of quads.
            if (!presentator.Visible)
            {
                continue;
            }
            if (presentator.Culled)
            {
                continue;
            }
            if (presentator.Opacity <= 0)
            {
                continue;
            }

            UnityEngine.Vector4 texCoords = new UnityEngine.Vector4(presentator.TexCoordX, presentator.TexCoordY, presentator.TexCoordZ, presentator.TexCoordW);
            if (presentator.FlipX)
            {
                texCoords.x = 1;
                texCoords.z = 0;
            }
            if (presentator.FlipY)
            {
                texCoords.y = 1;
                texCoords.w = 0;
            }

            // Per-item outlines are drawn only outside an atlas batch, because DrawUserPrimitive
            // sets its own pass and opens its own batch. LootGold outlines came from the pre-pass
            // instead.
            if (presentator.IsHighlighted &&
                !alreadyDrewAtlas)
            {
                float HIGHLIGHT_SIZE_X = 2 * Application.Current.ScaleFactor;
                float HIGHLIGHT_SIZE_Y = 2 * Application.Current.ScaleFactor;

                var opacity = presentator.Opacity * presentator.HighlightedColor.A;
                var unityColor = new UnityEngine.Color(
                        presentator.HighlightedColor.R / 255f, 
                        presentator.HighlightedColor.G / 255f,
                        presentator.HighlightedColor.B / 255f,
                        opacity / 255f);
                HighlightMaterial.SetColor("_Color", unityColor);
				DrawUserPrimitive(presentator.X * Application.Current.ScaleFactor - HIGHLIGHT_SIZE_X + RenderMapScrollingTransformedX, 
                    presentator.Y * Application.Current.ScaleFactor - HIGHLIGHT_SIZE_X + RenderMapScrollingTransformedY, 
                    presentator.Width * Application.Current.ScaleFactor + HIGHLIGHT_SIZE_X * 2, 
                    presentator.Height * Application.Current.ScaleFactor + HIGHLIGHT_SIZE_Y * 2, 
                    (Texture2D)presentator.TextureRef, 
                    unityColor, 
                    presentator.RotationAngle, 
                    new UnityEngine.Vector2(presentator.RotationCenterX, presentator.RotationCenterY), 
                    texCoords, 
                    null, 
                    backBufferWidth, backBufferHeight, HighlightMaterial);
            }
			// Main quad: the presentator's colour bytes are scaled to 0..1, and Opacity is used
			// directly as alpha. In atlas mode this only emits vertices into the open batch.
			DrawUserPrimitivePrecalculated(presentator, (Texture2D)presentator.TextureRef, 
                new UnityEngine.Color(presentator.Color.R / 255f, presentator.Color.G / 255f, presentator.Color.B / 255f, presentator.Opacity), 
                presentator.RotationAngle, 
                new UnityEngine.Vector2(presentator.RotationCenterX, presentator.RotationCenterY), 
                texCoords, null, 
                backBufferWidth, backBufferHeight, alreadyDrewAtlas);
		}

        // Closes the atlas batch before recursing, so each child node opens and closes its own.
        if (alreadyDrewAtlas)
        {
            EndAtlasRendering();
        }

		if(presentationList != null &&
			presentationList.Children != null)
		{
			for(int j = 0; j < presentationList.Children.Length; j ++)
			{
				DrawLayer(layerId, presentationList.Children[j], null);
			}
		}

	}

	/// <summary>
	/// Scratch buffers shared by all quad helpers. Each call overwrites all four entries, and the
	/// three-argument DrawUserPrimitive emits whatever they hold, so they must be filled just
	/// before it. Corner order is bottom-left, top-left, top-right, bottom-right in the UI's
	/// top-down coordinates.
	/// </summary>
	public Vector2[] TexCoords = new Vector2[4];
	public Vector2[] Positions = new Vector2[4];
	
	/// <summary>
	/// Draws a presentator from its precomputed DrawVertexPositions, which hold screen positions
	/// without scroll; the scroll offset is added here. In atlas mode it flips y and emits four
	/// vertices into the batch opened by BeginAtlasRendering. Otherwise it draws the presentator's
	/// TextureRef with DefaultMaterial in a separate batch.
	/// </summary>
	public void DrawUserPrimitivePrecalculated(MapobjectPresentator presentator, Texture2D texture, UnityEngine.Color color, float rotation, UnityEngine.Vector2 rotationCenter, UnityEngine.Vector4 texCoords,
                    object technique,
                    int backBufferWidth,
                    int backBufferHeight,
                    bool isAtlas)
	{
		// The quad's bottom corners take v from texCoords.y and its top corners take v from
		// texCoords.w. With (0,0,1,1) the top gets v=1, the top row of a Unity texture, so images
		// appear upright after the y flip.
		TexCoords[0] = new Vector2(texCoords.x, texCoords.y);
        TexCoords[1] = new Vector2(texCoords.x, texCoords.w);
        TexCoords[2] = new Vector2(texCoords.z, texCoords.w);
        TexCoords[3] = new Vector2(texCoords.z, texCoords.y);
		
		Positions[0] = presentator.DrawVertexPositions[0];
		Positions[1] = presentator.DrawVertexPositions[1];
		Positions[2] = presentator.DrawVertexPositions[2];
		Positions[3] = presentator.DrawVertexPositions[3];
		
		Positions[0].x += RenderMapScrollingTransformedX;
		Positions[1].x += RenderMapScrollingTransformedX;
		Positions[2].x += RenderMapScrollingTransformedX;
		Positions[3].x += RenderMapScrollingTransformedX;
		Positions[0].y += RenderMapScrollingTransformedY;
		Positions[1].y += RenderMapScrollingTransformedY;
		Positions[2].y += RenderMapScrollingTransformedY;
		Positions[3].y += RenderMapScrollingTransformedY;
		
        // Atlas vertices flip with the plain screen height on every platform, without the extra
        // pixel the other helpers add on Windows.
        if (isAtlas)
        {
            for (int i = 0; i < Positions.Length; i++)
            {
                Positions[i].y = Screen.height - Positions[i].y;
            }
            GL.Color(color);
            GL.TexCoord2(TexCoords[0].x, TexCoords[0].y);
            GL.Vertex3(Positions[0].x, Positions[0].y, 0);

            GL.TexCoord2(TexCoords[1].x, TexCoords[1].y);
            GL.Vertex3(Positions[1].x, Positions[1].y, 0);

            GL.TexCoord2(TexCoords[2].x, TexCoords[2].y);
            GL.Vertex3(Positions[2].x, Positions[2].y, 0);

            GL.TexCoord2(TexCoords[3].x, TexCoords[3].y);
            GL.Vertex3(Positions[3].x, Positions[3].y, 0);
        }
        else
        {
            DrawUserPrimitive((Texture2D)presentator.TextureRef, color, DefaultMaterial);
        }
	}
    /// <summary>
    /// Recursively draws a UI element and its descendants, multiplying opacity down the tree: an
    /// element at 0.5 inside a parent drawn at 0.5 is drawn at 0.25. Map layer elements are matched
    /// by reference and sent to DrawLayer, and the fog layer ends the call. The type checks after
    /// it are independent ifs, so an element matching several runs each matching block. Collapsed
    /// or culled elements draw nothing, not even their children.
    /// </summary>
    public void DrawElement(UIElement element, float parentAlpha)
    {
        if (element.Visibility == System.Windows.Visibility.Collapsed ||
            element.Culled)
        {
            return;
        }

        var mapControl = App.Singleton.MainPage.GameControl.MapControl;
        var backBufferWidth = Screen.width;
        var backBufferHeight = Screen.height;
        if (element == mapControl.EditLayer)
        {
            DrawLayer(MapLayerId.Edit, mapControl.QuadTreePresentation, null);
        }
        if (element == mapControl.EffectsLayer)
        {
            DrawLayer(MapLayerId.Effects, mapControl.QuadTreePresentation, null);
        }
        if (element == mapControl.FloorAtlasLayer)
        {
            DrawLayer(MapLayerId.FloorAtlas, mapControl.QuadTreePresentation, null);
        }
        if (element == mapControl.FloorLayer)
        {
            DrawLayer(MapLayerId.Floor, mapControl.QuadTreePresentation, null);
        }
        // The overlay canvas draws two layers from static lists rather than from the quad tree, so
        // DrawLayer gets a null node for both.
        if (element == mapControl.MovementOverlayCanvas)
        {
            DrawLayer(MapLayerId.MovementOverlayCanvas, null, QuadTreePresentationList.MovementOverlayLayer);
            DrawLayer(MapLayerId.SpellOverlayCanvas, null, QuadTreePresentationList.SpellOverlayLayer);
        }
        if(element == mapControl.HealthbarLayer)
        {
            DrawLayer(MapLayerId.Healthbars, mapControl.QuadTreePresentation, null);
        }
        if (element == mapControl.WallLayer)
        {
            DrawLayer(MapLayerId.Wall, mapControl.QuadTreePresentation, null);
        }
        if (element == mapControl.GroundDebrisLayer)
        {
            DrawLayer(MapLayerId.GroundDebris, mapControl.QuadTreePresentation, null);
        }
        if (element == mapControl.SpecialLayer)
        {
            DrawLayer(MapLayerId.Special, mapControl.QuadTreePresentation, null);
        }
		if(element == mapControl.SpecialAfterUnits)
		{
			DrawLayer(MapLayerId.SpecialAfterUnits, mapControl.QuadTreePresentation, null);
		}
		if(element == mapControl.SpecialBeforeUnits)
		{
			DrawLayer(MapLayerId.SpecialBeforeUnits, mapControl.QuadTreePresentation, null);
		}
        if (element == mapControl.UnitsLayer)
        {
            DrawLayer(MapLayerId.Units, mapControl.QuadTreePresentation, null);
        }
        if (element == mapControl.LootLayer)
        {
            DrawLayer(MapLayerId.Loot, mapControl.QuadTreePresentation, null);
        }
        if (element == mapControl.LootGoldLayer)
        {
            DrawLayer(MapLayerId.LootGold, mapControl.QuadTreePresentation, null);
        }
        if (element == mapControl.WeaponsLayer)
        {
            DrawLayer(MapLayerId.Weapons, mapControl.QuadTreePresentation, null);
        }
        if (element == mapControl.ShieldsLayer)
        {
            DrawLayer(MapLayerId.Shields, mapControl.QuadTreePresentation, null);
        }

        // The fog element returns here, so any type-specific drawing or children it has are
        // skipped.
        if (element == mapControl.FogLayer)
        {
            DrawFogofWar(Screen.width, Screen.height);
            return;
        }
        if (element is Image)
        {
            var image = element as Image;

            Texture2D texture;
            // Falls back to the white texture when the image is not in the cache.
            if (!DarkQuestSilverlight.PresentatorHelpers.TextureCache.TryGetValue(image.Source.UriSource.OriginalString, out texture))
            {
                texture = WhiteTexture;
            }

            var unityColor = new UnityEngine.Color(1f, 1f, 1f, image.Opacity * parentAlpha);
            
            // The outline uses the same texture as the image, drawn 2 scaled pixels larger on each
            // side in the highlight colour, before the image itself.
            if (image.IsHighlighted)
            {
                float HIGHLIGHT_SIZE_X = 2 * Application.Current.ScaleFactor;
                float HIGHLIGHT_SIZE_Y = 2 * Application.Current.ScaleFactor;

                var opacity = image.Opacity * parentAlpha * (image.HighlightedColor.A / 255f);
                var unityHighlightColor = new UnityEngine.Color(
                        image.HighlightedColor.R / 255f,
                        image.HighlightedColor.G / 255f,
                        image.HighlightedColor.B / 255f, 
                        opacity);
                HighlightMaterial.SetColor("_Color", unityHighlightColor);
                DrawUserPrimitive(
                    image.ScreenCoordinates.X - HIGHLIGHT_SIZE_X,
                    image.ScreenCoordinates.Y - HIGHLIGHT_SIZE_X,
                    image.ScreenCoordinates.Width + HIGHLIGHT_SIZE_X * 2,
                    image.ScreenCoordinates.Height + HIGHLIGHT_SIZE_Y * 2,
                    texture,
                    unityHighlightColor,
                    image.RotationAngle,
                    new UnityEngine.Vector2(image.RotationCenterX, image.RotationCenterY),
                    new UnityEngine.Vector4(0, 0, 1, 1),
                    null,
                    backBufferWidth, backBufferHeight, HighlightMaterial);
            }

            DrawUserPrimitive(
                   image.ScreenCoordinates.X,
                   image.ScreenCoordinates.Y,
                   image.ScreenCoordinates.Width,
                   image.ScreenCoordinates.Height,
                   texture,
                   unityColor,
                   image.RotationAngle,
                   new UnityEngine.Vector2(image.RotationCenterX, image.RotationCenterY),
                   new UnityEngine.Vector4(0, 0, 1, 1),
                   null,
                   backBufferWidth, backBufferHeight,
				   DefaultMaterial);
        }
        // Rectangles draw only their fill, without rotation.
        if (element is Rectangle)
        {
            var rectangle = element as Rectangle;


            DrawBackground(rectangle.ScreenCoordinates, rectangle.Fill, rectangle.Opacity * parentAlpha, 0.0f, UnityEngine.Vector2.zero, null);
        }
        if (element is Panel)
        {
            var panel = element as Panel;
            // A panel without a background still draws its children. Collapsed children are
            // skipped before the call, which DrawElement would also do.
            if (panel.Background != null)
            {
                DrawBackground(panel.ScreenCoordinates, panel.Background, panel.Opacity * parentAlpha, 0.0f, UnityEngine.Vector2.zero, null);
            }

            for (var i = 0; i < panel.Children.Count; i++ )
            {
                if (panel.Children[i].Visibility == System.Windows.Visibility.Collapsed)
                {
                    continue;
                }
                DrawElement(panel.Children[i], panel.Opacity * parentAlpha);
            }
        }
        if(element is Border)
        {
            var border = element as Border;
            // Only solid-colour border brushes draw edges, as four rectangles along the inside of
            // the bounds. For a 100x50 border of thickness 2, the right edge starts at X+98, is 2
            // wide and full height. Corners are covered twice.
            if (border.BorderBrush != null &&
                border.BorderBrush is SolidColorBrush)
            {
                var borderBrush = border.BorderBrush as SolidColorBrush;

                DrawRectangle(border.ScreenCoordinates.X, border.ScreenCoordinates.Y, border.ScreenCoordinates.Width, border.BorderThickness.Top, borderBrush.Color, border.Opacity * parentAlpha);
                DrawRectangle(border.ScreenCoordinates.X, border.ScreenCoordinates.Y, border.BorderThickness.Left, border.ScreenCoordinates.Height, borderBrush.Color, border.Opacity * parentAlpha);
                DrawRectangle(border.ScreenCoordinates.X + border.ScreenCoordinates.Width - border.BorderThickness.Right, border.ScreenCoordinates.Y, border.BorderThickness.Right, border.ScreenCoordinates.Height, borderBrush.Color, border.Opacity * parentAlpha);
                DrawRectangle(border.ScreenCoordinates.X, border.ScreenCoordinates.Y + border.ScreenCoordinates.Height - border.BorderThickness.Bottom, border.ScreenCoordinates.Width, border.BorderThickness.Bottom, borderBrush.Color, border.Opacity * parentAlpha);
            }
            // Highlighting a border tints only red, green and blue. The outline's alpha comes from
            // the background colour and opacity inside DrawBackground.
            if (border.Background != null)
            {
                UnityEngine.Color highlightColor = UnityEngine.Color.white;
                if (border.IsHighlighted)
                {
                    highlightColor.r = border.HighlightedColor.R / 255f;
                    highlightColor.g = border.HighlightedColor.G / 255f;
                    highlightColor.b = border.HighlightedColor.B / 255f;
                }
                DrawBackground(border.ScreenCoordinates, 
                    border.Background, 
                    border.Opacity * parentAlpha, 
                    border.RotationAngle, 
                    new UnityEngine.Vector2(border.RotationCenterX, border.RotationCenterY), 
                    null,
                    backBufferWidth, backBufferHeight,
                    border.IsHighlighted, highlightColor);
            }
            if (border.Child != null)
            {
                DrawElement(border.Child, border.Opacity * parentAlpha);
            }
        }
        if(element is TextBlock)
        {

            var textBlock = element as TextBlock;
            // Text uses the block's precomputed formatted text and scale at its screen position,
            // without rotation.
            DrawText(textBlock.ScreenCoordinates.X, textBlock.ScreenCoordinates.Y, textBlock.FormatedText, textBlock.Foreground, textBlock.FormatedScale, textBlock.Opacity * parentAlpha, textBlock.FontType, textBlock.IsShadow, textBlock.IsItalic, textBlock.IsUnderline);
        }

        // A user control draws only its content, passing its own opacity down.
        if(element is UserControl)
        {
            var userControl = element as UserControl;
            if (userControl.Content != null)
                DrawElement(userControl.Content, userControl.Opacity * parentAlpha);
        }
    }

    /// <summary>
    /// Shorthand for backgrounds without a highlight, drawn at the current screen size.
    /// </summary>
    private void DrawBackground(System.Windows.ScreenCoordinates coordinates, System.Windows.Controls.Brush brush, float alpha, float rotation, UnityEngine.Vector2 rotationCenter, 
                    object technique)
    {
        DrawBackground(coordinates, brush, alpha, rotation, rotationCenter, technique,
            Screen.width,
            Screen.height, false, UnityEngine.Color.white);
    }
    /// <summary>
    /// Draws a brush-filled rectangle. A solid-colour brush tints WhiteTexture, an image brush uses
    /// its cached texture with tiled coordinates, and any other brush draws plain white. With
    /// isHighlight it first draws an outline 2 unscaled pixels larger per side in highlightColor,
    /// keeping the fill's alpha.
    /// </summary>
    private void DrawBackground(System.Windows.ScreenCoordinates coordinates, System.Windows.Controls.Brush brush, float alpha, float rotation, UnityEngine.Vector2 rotationCenter, 
                    object technique, 
                    int backBufferWidth,
                    int backBufferHeight, bool isHighlight, UnityEngine.Color highlightColor)
    {
        Texture2D texture = WhiteTexture;
        System.Windows.Controls.Color color = System.Windows.Controls.Color.FromArgb(255, 255, 255, 255);
        if (brush is System.Windows.Controls.SolidColorBrush)
        {
            var solidBrush = brush as System.Windows.Controls.SolidColorBrush;
            color = solidBrush.Color;
        }


        float cropLeft = 0;
        float cropTop = 0;
        float cropRight = 1;
        float cropBottom = 1;
        if (brush is System.Windows.Controls.ImageBrush)
        {
            var imageBrush = brush as System.Windows.Controls.ImageBrush;
            if (!DarkQuestSilverlight.PresentatorHelpers.TextureCache.TryGetValue(imageBrush.ImageSource.UriSource.OriginalString, out texture))
            {
                texture = WhiteTexture;
            }
            // Tiled coordinates count texture repeats across the area. u runs from TileOffsetX to
            // TileOffsetX + 1, each multiplied by the area width over the texture width, and v the
            // same way with heights. Fill stretch replaces this with the whole texture, 0 to 1.
            cropLeft = imageBrush.TileOffsetX * (coordinates.Width / texture.width);
            cropTop = imageBrush.TileOffsetY * (coordinates.Height / texture.height);
            cropRight = (imageBrush.TileOffsetX + 1) * (coordinates.Width / texture.width);
            cropBottom = (imageBrush.TileOffsetY + 1) * (coordinates.Height / texture.height);
            if (imageBrush.Stretch == System.Windows.Controls.Stretch.Fill)
            {
                cropLeft = 0;
                cropTop = 0;
                cropRight = 1;
                cropBottom = 1;
            }
        }

        // Brush alpha and element alpha multiply: a brush alpha of 128 with element alpha 0.5
        // gives about 0.25.
        UnityEngine.Color unityColor = new UnityEngine.Color(color.R / 255f, color.G / 255f, color.B / 255f, alpha * (color.A / 255f));
        if (isHighlight)
        {
            // Unlike the image and map outlines, this margin is not multiplied by ScaleFactor.
            float HIGHLIGHT_SIZE_X = 2;
            float HIGHLIGHT_SIZE_Y = 2;

            UnityEngine.Color unityHighlightColor = new UnityEngine.Color(
                highlightColor.r,
                highlightColor.g,
                highlightColor.b,
                unityColor.a);

            HighlightMaterial.SetColor("_Color", unityHighlightColor);
            DrawUserPrimitive(
               coordinates.X - HIGHLIGHT_SIZE_X,
               coordinates.Y - HIGHLIGHT_SIZE_X,
               coordinates.Width + HIGHLIGHT_SIZE_X * 2,
               coordinates.Height + HIGHLIGHT_SIZE_Y * 2,
               texture,
               unityHighlightColor,
               rotation,
               rotationCenter,
               new UnityEngine.Vector4(cropLeft, cropTop, cropRight, cropBottom),
               null, backBufferWidth, backBufferHeight, HighlightMaterial);
        }

        DrawUserPrimitive(
               coordinates.X,
               coordinates.Y,
               coordinates.Width,
               coordinates.Height,
               texture,
               unityColor,
               rotation,
               rotationCenter,
               new UnityEngine.Vector4(cropLeft, cropTop, cropRight, cropBottom),
               technique, backBufferWidth, backBufferHeight,
			   DefaultMaterial);
    }
	/// <summary>
	/// Solid-colour quad on WhiteTexture, used for border edges. Its alpha is the colour's alpha
	/// times the passed opacity.
	/// </summary>
	void DrawRectangle(float x, float y, float width, float height, System.Windows.Controls.Color color, float alpha)
	{
        UnityEngine.Color unityColor = new UnityEngine.Color(color.R / 255f, color.G / 255f, color.B / 255f, alpha * (color.A / 255f));
        DrawUserPrimitive(
            x,
            y,
            width,
            height,
            WhiteTexture,
            unityColor,
            0,
            UnityEngine.Vector2.zero,
            new UnityEngine.Vector4(0, 0, 1, 1),
            null, Screen.width, Screen.height, 
			DefaultMaterial);
	}
	
    /// <summary>
    /// The colour comes from a solid brush; any other brush gives white text. The alpha line
    /// multiplies the colour's alpha by the element alpha, since 255 * (alpha * (a / 255)) equals
    /// alpha * a. The font is chosen by type and by the shadow, italic and underline flags.
    /// </summary>
    private void DrawText(float x, float y, System.Text.StringBuilder text, System.Windows.Controls.Brush brush, float scale, float alpha,
        EngineFontType type, bool isShadow, bool isItalic, bool isUnderline)
    {
        UnityEngine.Color unityColor = new UnityEngine.Color(1f, 1f, 1f, 1f);
        if (brush is System.Windows.Controls.SolidColorBrush)
        {
            var solidBrush = brush as System.Windows.Controls.SolidColorBrush;
            unityColor = System.Windows.Controls.Color.ToUnityColor(solidBrush.Color);
        }
        unityColor = new UnityEngine.Color(unityColor.r, unityColor.g, unityColor.b, 255 * (alpha * (unityColor.a / 255)));

        var font = System.Windows.Application.GetFont(type, isShadow, isItalic, isUnderline);
        font.DrawString(
            text,
            x, y,
            unityColor, scale);
    }

    /// <summary>
    /// Same corner layout, rotation and y flip as the full DrawUserPrimitive, but it only emits the
    /// four vertices. The caller must already have set a pass and called GL.Begin; the texture and
    /// material arguments are not applied here.
    /// </summary>
    public void DrawUserPrimitiveAtlas(float x, float y, float width, float height, 
        Texture2D texture, 
        UnityEngine.Color color, 
        float rotation, 
        UnityEngine.Vector2 rotationCenter, 
        UnityEngine.Vector4 texCoords,
        object technique, 
        int backBufferWidth, 
        int backBufferHeight, 
		Material material)
    {
        TexCoords[0] = new Vector2(texCoords.x, texCoords.y);
        TexCoords[1] = new Vector2(texCoords.x, texCoords.w);
        TexCoords[2] = new Vector2(texCoords.z, texCoords.w);
        TexCoords[3] = new Vector2(texCoords.z, texCoords.y);
		

		Positions[0] = new Vector3(x, y + height, 0);
		Positions[1] = new Vector3(x, y, 0);
		Positions[2] = new Vector3(x + width, y, 0);
		Positions[3] = new Vector3(x + width, y + height, 0);


        //Rotation
        float radians = Mathf.Deg2Rad * rotation;
        // Rotates each corner about the point at the rotationCenter fractions of the quad, by an
        // angle given in degrees.
        for(int i = 0; i < Positions.Length; i ++)
        {
            float xt = (Positions[i].x - x) - (width * rotationCenter.x);
            float yt = (Positions[i].y - y) - (height * rotationCenter.y);
            float rotatedX = xt * (float)Math.Cos(radians) -
                    yt * (float)Math.Sin(radians);
            float rotatedY = xt * (float)Math.Sin(radians) +
                    yt * (float)Math.Cos(radians);

            Positions[i] = new Vector3(rotatedX + x + width * rotationCenter.x,
                rotatedY + y + height * rotationCenter.y, 0);
        }
        // On the Windows player and editor the flip uses height + 1, so y=0 maps to height + 1
        // instead of height, one pixel higher than on other platforms.
        if (UnityEngine.Application.platform == RuntimePlatform.WindowsPlayer ||
            UnityEngine.Application.platform == RuntimePlatform.WindowsEditor)
        {
            for (int i = 0; i < Positions.Length; i++)
            {
                Positions[i].y = Screen.height + 1 - Positions[i].y;
            }
        }
        else
        {
            Positions[0].y = Screen.height - Positions[0].y;
            Positions[1].y = Screen.height - Positions[1].y;
            Positions[2].y = Screen.height - Positions[2].y;
            Positions[3].y = Screen.height - Positions[3].y;
        }
        
        
        GL.Color(color);
        GL.TexCoord2(TexCoords[0].x, TexCoords[0].y);
        GL.Vertex3(Positions[0].x, Positions[0].y, 0);
        
        GL.TexCoord2(TexCoords[1].x, TexCoords[1].y);
        GL.Vertex3(Positions[1].x, Positions[1].y, 0);
        
        GL.TexCoord2(TexCoords[2].x, TexCoords[2].y);
        GL.Vertex3(Positions[2].x, Positions[2].y, 0);
        
        GL.TexCoord2(TexCoords[3].x, TexCoords[3].y);
        GL.Vertex3(Positions[3].x, Positions[3].y, 0);
    }
	/// <summary>
	/// Fills the scratch arrays with a rotated quad and draws it in its own GL batch, using the
	/// given material and texture.
	/// </summary>
	public void DrawUserPrimitive(float x, float y, float width, float height, 
					Texture2D texture, 
					UnityEngine.Color color, 
					float rotation, 
					UnityEngine.Vector2 rotationCenter, 
					UnityEngine.Vector4 texCoords,
                    object technique, 
                    int backBufferWidth, 
                    int backBufferHeight,
					Material material)
    {
        TexCoords[0] = new Vector2(texCoords.x, texCoords.y);
        TexCoords[1] = new Vector2(texCoords.x, texCoords.w);
        TexCoords[2] = new Vector2(texCoords.z, texCoords.w);
        TexCoords[3] = new Vector2(texCoords.z, texCoords.y);
		

		Positions[0] = new Vector3(x, y + height, 0f);
		Positions[1] = new Vector3(x, y, 0f);
		Positions[2] = new Vector3(x + width, y, 0f);
		Positions[3] = new Vector3(x + width, y + height, 0f);


        //Rotation
        float radians = Mathf.Deg2Rad * rotation;
        // Worked example: a 10x10 quad at the origin, rotated 90 degrees about (0.5, 0.5). For
        // corner (0,0), xt=-5 and yt=-5 give rotatedX=5 and rotatedY=-5. Adding the centre 5 back
        // moves that corner to (10,0).
        for(int i = 0; i < Positions.Length; i ++)
        {
			float xt = (Positions[i].x - x) - (width * rotationCenter.x);
            float yt = (Positions[i].y - y) - (height * rotationCenter.y);
            float rotatedX = xt * (float)Math.Cos(radians) -
                    yt * (float)Math.Sin(radians);
            float rotatedY = xt * (float)Math.Sin(radians) +
                    yt * (float)Math.Cos(radians);

            Positions[i] = new Vector3( rotatedX + x + width * rotationCenter.x,
				rotatedY + y + height * rotationCenter.y, 0f);
        }

        // The three-argument overload reads the scratch arrays filled above, so nothing may draw
        // in between.
        DrawUserPrimitive(texture, color, material);
    }

    /// <summary>
    /// Opens a quad batch on an atlas texture: picks the material, binds the texture with clamp
    /// wrap, sets the pass and calls GL.Begin. Each call must be matched by EndAtlasRendering after
    /// the quads are emitted, as DrawLayer does.
    /// </summary>
    public void BeginAtlasRendering(Texture2D texture, bool useAlphaMaterial)
    {
        if (!useAlphaMaterial)
        {
            DefaultMaterialNoAlpha.SetTexture("_MainTex", texture);
            DefaultMaterialNoAlpha.mainTexture.wrapMode = TextureWrapMode.Clamp;
            DefaultMaterialNoAlpha.SetPass(0);
        }
        else
        {
            DefaultMaterial.SetTexture("_MainTex", texture);
            DefaultMaterial.mainTexture.wrapMode = TextureWrapMode.Clamp;
            DefaultMaterial.SetPass(0);
        }
        GL.Begin(GL.QUADS);
    }
    public void EndAtlasRendering()
    {
        GL.End();
    }
    /// <summary>
    /// Binds the texture to the material, sets clamp wrap and the pass, flips the scratch Positions
    /// to bottom-up in place, and draws them as one quad. Because the flip changes the scratch
    /// array, it must be refilled before another call.
    /// </summary>
    public void DrawUserPrimitive(Texture2D texture,
                                  UnityEngine.Color color,
                                  Material material)
    {   
        material.SetTexture ("_MainTex", texture);
        material.mainTexture.wrapMode = TextureWrapMode.Clamp;
        material.SetPass (0);

        if (UnityEngine.Application.platform == RuntimePlatform.WindowsPlayer ||
            UnityEngine.Application.platform == RuntimePlatform.WindowsEditor)
        {
			for(int i = 0; i < Positions.Length; i ++)
			{
				Positions[i].y = Screen.height + 1 - Positions[i].y;
			}
        }
        else
        {
            Positions[0].y = Screen.height - Positions[0].y;
            Positions[1].y = Screen.height - Positions[1].y;
            Positions[2].y = Screen.height - Positions[2].y;
            Positions[3].y = Screen.height - Positions[3].y;
        }

        GL.Begin(GL.QUADS);
        
        GL.Color(color);
        GL.TexCoord2(TexCoords[0].x, TexCoords[0].y);
        GL.Vertex3(Positions[0].x, Positions[0].y, 0);
        
        GL.TexCoord2(TexCoords[1].x, TexCoords[1].y);
        GL.Vertex3(Positions[1].x, Positions[1].y, 0);
        
        GL.TexCoord2(TexCoords[2].x, TexCoords[2].y);
        GL.Vertex3(Positions[2].x, Positions[2].y, 0);
        
        GL.TexCoord2(TexCoords[3].x, TexCoords[3].y);
        GL.Vertex3(Positions[3].x, Positions[3].y, 0);
        
        GL.End();
    }
    /// <summary>
    /// Draws vertexCount vertices from the caller's arrays in one GL.QUADS batch, which groups them
    /// by four. The y flip is written back into the caller's positions array, so passing the same
    /// array twice flips it twice.
    /// </summary>
    public void DrawUserPrimitive(Texture2D texture,
                                UnityEngine.Color color,
                                Material material,
                                Vector2[] textureCoordinates,
                                Vector3[] positions,
                                int vertexCount)
    {
        material.SetTexture("_MainTex", texture);
        material.mainTexture.wrapMode = TextureWrapMode.Clamp;
        material.SetPass(0);

        if (UnityEngine.Application.platform == RuntimePlatform.WindowsPlayer ||
            UnityEngine.Application.platform == RuntimePlatform.WindowsEditor)
        {
			for(int i  = 0; i < vertexCount; i ++)
			{
				positions[i].y = Screen.height + 1 - positions[i].y;
			}
        }
        else
        {
			for(int i = 0; i < vertexCount; i ++)
			{
				positions[i].y = Screen.height - positions[i].y;
			}
        }

        GL.Begin(GL.QUADS);
		
		for(int i = 0; i < vertexCount; i ++)
		{
			GL.Color(color);
			GL.TexCoord2(textureCoordinates[i].x, textureCoordinates[i].y);
			GL.Vertex3(positions[i].x, positions[i].y, 0);
		}
        
        GL.End();
    }
    /// <summary>
    /// Per-tile fog state. Covered tiles draw as one quad. BlendingOut tiles draw as an
    /// eight-triangle fan, so per-vertex alpha can fade. Clear tiles draw nothing and are never
    /// revisited.
    /// </summary>
    private enum FogTileStateId
    {
        Covered,
        BlendingOut,
        Clear
    }
    /// <summary>
    /// Fog grid, shared as statics, over the map padded by 5 tiles on each side: 2 vertices per
    /// tile per axis, plus 1. FogVertices hold unscrolled screen positions; FogVerticesRenderCopy
    /// gets scroll and the y flip each frame. FogAlphas and FogVertexColors carry the fade.
    /// </summary>
    static Vector3[] FogVertices;
    static Vector2[] FogTextureCoordinates;
    static Vector3[] FogVerticesRenderCopy;
    static Color[] FogVertexColors;
    static float[] FogAlphas;
    static short[] FogIndices;
    /// <summary>
    /// Per-frame triangle indices with a fixed capacity. A Covered tile adds 6 and a BlendingOut
    /// tile 24, so 30000 entries hold 1250 blending tiles.
    /// </summary>
    static int[] FogRenderIndices = new int[30000];
    static int FogRenderIndexCount;

    /// <summary>
    /// The map area the fog grid was built for. A different LastMapUpdated reference triggers a
    /// rebuild in DrawFogofWar.
    /// </summary>
    static MapArea lastMapAreaVerticesCreated;
    static bool[] optTileIsFullyVisible;
    static FogTileStateId[] FogTileState;
    /// <summary>
    /// Builds a fresh fog grid for the current map area, resetting every tile to Covered and every
    /// vertex alpha to 1. A 20x10 map becomes a 30x20 padded area with 61x41 vertices.
    /// </summary>
    private void CreateFogOfWarVertices()
    {
        float tileScaleFactor = App.Singleton.MainPage.GameControl.MapControl.LayerContainer.Scale;

        int areaWidth = (App.Singleton.MainPage.GameControl.MapControl.LastMapUpdated.Width + 10);
        int areaHeight = (App.Singleton.MainPage.GameControl.MapControl.LastMapUpdated.Height + 10);
        FogTileState = new FogTileStateId[areaWidth * areaHeight];
        int vertexId = 0;
        FogVertices = new Vector3[(areaHeight * 2 + 1) * (areaWidth * 2 + 1)];
        FogVerticesRenderCopy = new Vector3[FogVertices.Length];
        FogAlphas = new float[FogVertices.Length];
        var FogIndicesAsList = new List<short>();
        int fowVerticesRowCount = (areaWidth * 2 + 1);


        FogTextureCoordinates = new Vector2[FogVertices.Length];
        FogVertexColors = new Color[FogVertices.Length];
        for (int y = 0; y < areaHeight * 2 + 1; y++)
        {
            for (int x = 0; x < areaWidth * 2 + 1; x++)
            {
                // Vertices sit every half tile, starting 5 tiles before the map origin, then are
                // scaled by the map's layer scale and the screen ScaleFactor. Scroll is added at
                // draw time.
                float actualX = (x * (AppConstants.GridWidth) / 2);
                float actualY = (y * (AppConstants.GridHeight) / 2);
                actualX += ((App.Singleton.MainPage.GameControl.MapControl.LastMapUpdated.X - 5) * AppConstants.GridWidth);
                actualY += ((App.Singleton.MainPage.GameControl.MapControl.LastMapUpdated.Y - 5) * AppConstants.GridHeight);
                
                actualX *= tileScaleFactor;
                actualY *= tileScaleFactor;

                actualX *= Application.Current.ScaleFactor;
                actualY *= Application.Current.ScaleFactor;

                FogVertexColors[vertexId] = Color.white;
                FogAlphas[vertexId] = 1;
                FogVertices[vertexId] = new UnityEngine.Vector3(actualX, actualY, 0);
                // UVs step 0.25 per vertex, so one texture repeat covers 4 half-tiles, that is two
                // tiles. The fog material uses repeat wrap.
                FogTextureCoordinates[vertexId] =  new UnityEngine.Vector2(x * 0.25f, y * 0.25f);
                vertexId++;
            }
        }
        // Eight triangles per tile fan around its centre vertex, the same pattern DrawFogofWar
        // uses for BlendingOut tiles. Indices are stored as short.
        for (int y = 0; y < areaHeight; y++)
        {
            for (int x = 0; x < areaWidth; x++)
            {
                // The tile's top-left vertex: tile row y starts at vertex row 2y, and tile column
                // x at vertex column 2x.
                var tempVertexId = y * fowVerticesRowCount * 2 + x * 2;
                FogIndicesAsList.Add((short)tempVertexId); FogIndicesAsList.Add((short)(tempVertexId + 1)); FogIndicesAsList.Add((short)(tempVertexId + fowVerticesRowCount + 1));
                FogIndicesAsList.Add((short)(tempVertexId + 1)); FogIndicesAsList.Add((short)(tempVertexId + 2)); FogIndicesAsList.Add((short)(tempVertexId + fowVerticesRowCount + 1));
                FogIndicesAsList.Add((short)(tempVertexId + 2)); FogIndicesAsList.Add((short)(tempVertexId + fowVerticesRowCount + 2)); FogIndicesAsList.Add((short)(tempVertexId + fowVerticesRowCount + 1));
                FogIndicesAsList.Add((short)(tempVertexId + fowVerticesRowCount + 2)); FogIndicesAsList.Add((short)(tempVertexId + fowVerticesRowCount + fowVerticesRowCount + 2)); FogIndicesAsList.Add((short)(tempVertexId + fowVerticesRowCount + 1));
                FogIndicesAsList.Add((short)(tempVertexId + fowVerticesRowCount + fowVerticesRowCount + 2)); FogIndicesAsList.Add((short)(tempVertexId + fowVerticesRowCount + fowVerticesRowCount + 1)); FogIndicesAsList.Add((short)(tempVertexId + fowVerticesRowCount + 1));
                FogIndicesAsList.Add((short)(tempVertexId + fowVerticesRowCount + 1)); FogIndicesAsList.Add((short)(tempVertexId + fowVerticesRowCount + fowVerticesRowCount + 1)); FogIndicesAsList.Add((short)(tempVertexId + fowVerticesRowCount + fowVerticesRowCount));
                FogIndicesAsList.Add((short)(tempVertexId + fowVerticesRowCount + 1)); FogIndicesAsList.Add((short)(tempVertexId + fowVerticesRowCount + fowVerticesRowCount)); FogIndicesAsList.Add((short)(tempVertexId + fowVerticesRowCount));
                FogIndicesAsList.Add((short)(tempVertexId + fowVerticesRowCount + 1)); FogIndicesAsList.Add((short)(tempVertexId + fowVerticesRowCount)); FogIndicesAsList.Add((short)tempVertexId);
            }
        }
        
        FogIndices = FogIndicesAsList.ToArray();
    }
    
    /// <summary>
    /// Advances the fade of discovered tiles, then builds triangles only for tiles in view and
    /// draws them as one mesh. Each discovered tile not yet Clear lowers, by the frame time, the
    /// alpha of its centre vertex and, where those neighbours are also discovered, its right and
    /// bottom edge midpoints and bottom-right corner. It stays BlendingOut while any of those
    /// alphas is above 0 or any of its 8 neighbours is undiscovered.
    /// </summary>
    private void DrawFogofWar(int backBufferWidth,
                                   int backBufferHeight)
    {
        // Reference comparison: a new map area object rebuilds the grid and restarts all fading.
        if (lastMapAreaVerticesCreated != App.Singleton.MainPage.GameControl.MapControl.LastMapUpdated)
        {
            CreateFogOfWarVertices();
            lastMapAreaVerticesCreated = App.Singleton.MainPage.GameControl.MapControl.LastMapUpdated;
            optTileIsFullyVisible = new bool[App.Singleton.MainPage.GameControl.MapControl.LastMapUpdated.TilesDiscovered.Length];
        }

        var mapWidth = App.Singleton.MainPage.GameControl.MapControl.LastMapUpdated.Width;
        var TilesDiscovered = App.Singleton.MainPage.GameControl.MapControl.LastMapUpdated.TilesDiscovered;
        var areaWidth = (App.Singleton.MainPage.GameControl.MapControl.LastMapUpdated.Width + 10);
        var areaHeight = (App.Singleton.MainPage.GameControl.MapControl.LastMapUpdated.Height + 10);
        var rowOffset = areaWidth * 2 + 1;

        // Only tiles inside the 5-tile padding correspond to map tiles. mapIndex converts back to
        // the unpadded map, so padded tile (5,5) is map tile 0.
        for (int y = 5; y < areaHeight - 5; y++)
        {
            for (int x = 5; x < areaWidth - 5; x++)
            {
                int mapIndex = (y - 5) * mapWidth + (x - 5);
                int tileIndex = y * areaWidth + x;
                if (TilesDiscovered[mapIndex] &&
                    FogTileState[tileIndex] != FogTileStateId.Clear)
                {
                    // Marked Clear first; any check below that still has fading left moves it back
                    // to BlendingOut.
                    FogTileState[tileIndex] = FogTileStateId.Clear;

                    int rightTileIndex = (y - 5) * mapWidth + (x - 5) + 1;
                    int bottomTileIndex = (y - 5 + 1) * mapWidth + (x - 5);
                    int bottomRightTileIndex = (y - 5 + 1) * mapWidth + (x - 5) + 1;
                    // The centre vertex of padded tile (x, y) is at vertex row 2y+1, column 2x+1.
                    int centerFogPosition = (y * 2 + 1) * rowOffset + (x * 2 + 1);

                    // Alpha starts at 1 and drops by the frame time, so a vertex clears after
                    // about one second of frames.
                    FogAlphas[centerFogPosition] -= Time.deltaTime;
                    if (FogAlphas[centerFogPosition] <= 0)
                    {
                        FogAlphas[centerFogPosition] = 0;
                    }
                    FogVertexColors[centerFogPosition].a = FogAlphas[centerFogPosition];
                    if (FogAlphas[centerFogPosition] > 0)
                    {
                        FogTileState[tileIndex] = FogTileStateId.BlendingOut;
                    }

                    // Vertices shared with a neighbour fade only when that neighbour is discovered
                    // too, so edges facing hidden tiles stay dark.
                    if (rightTileIndex < TilesDiscovered.Length &&
                        TilesDiscovered[rightTileIndex])
                    {
                        int rightCenterFogPosition = (y * 2 + 1) * rowOffset + (x * 2 + 2);

                        FogAlphas[rightCenterFogPosition] -= Time.deltaTime;
                        if (FogAlphas[rightCenterFogPosition] <= 0)
                        {
                            FogAlphas[rightCenterFogPosition] = 0;
                        }
                        FogVertexColors[rightCenterFogPosition].a = FogAlphas[rightCenterFogPosition];
                        if (FogAlphas[rightCenterFogPosition] > 0)
                        {
                            FogTileState[tileIndex] = FogTileStateId.BlendingOut;
                        }
                    }

                    if (bottomTileIndex < TilesDiscovered.Length &&
                        TilesDiscovered[bottomTileIndex])
                    {
                        int bottomCenterFogPosition = (y * 2 + 2) * rowOffset + (x * 2 + 1);

                        FogAlphas[bottomCenterFogPosition] -= Time.deltaTime;
                        if (FogAlphas[bottomCenterFogPosition] <= 0)
                        {
                            FogAlphas[bottomCenterFogPosition] = 0;
                        }
                        FogVertexColors[bottomCenterFogPosition].a = FogAlphas[bottomCenterFogPosition];
                        if (FogAlphas[bottomCenterFogPosition] > 0)
                        {
                            FogTileState[tileIndex] = FogTileStateId.BlendingOut;
                        }
                    }
                    if (rightTileIndex < TilesDiscovered.Length &&
                        bottomRightTileIndex < TilesDiscovered.Length &&
                        bottomTileIndex < TilesDiscovered.Length &&
                        TilesDiscovered[bottomRightTileIndex] &&
                        TilesDiscovered[bottomTileIndex] &&
                        TilesDiscovered[rightTileIndex])
                    {
                        int bottomRightCenterFogPosition = (y * 2 + 2) * rowOffset + (x * 2 + 2);

                        FogAlphas[bottomRightCenterFogPosition] -= Time.deltaTime;
                        if (FogAlphas[bottomRightCenterFogPosition] <= 0)
                        {
                            FogAlphas[bottomRightCenterFogPosition] = 0;
                        }
                        FogVertexColors[bottomRightCenterFogPosition].a = FogAlphas[bottomRightCenterFogPosition];
                        if (FogAlphas[bottomRightCenterFogPosition] > 0)
                        {
                            FogTileState[tileIndex] = FogTileStateId.BlendingOut;
                        }
                    }

                    // A fully faded tile stays BlendingOut if any tile in the 3x3 block around it
                    // is undiscovered or outside the map array. Its fan then keeps drawing the
                    // soft edge toward hidden tiles.
                    if (FogTileState[tileIndex] == FogTileStateId.Clear)
                    {
                        for (int innerY = -1; innerY <= 1; innerY++)
                        {
                            for (int innerX = -1; innerX <= 1; innerX++)
                            {
                                int neighbourTileIndex = (y - 5 + innerY) * mapWidth + (x - 5) + innerX;
                                if (neighbourTileIndex < 0 ||
                                    neighbourTileIndex >= TilesDiscovered.Length ||
                                    (TilesDiscovered[neighbourTileIndex] == false))
                                {
                                    FogTileState[tileIndex] = FogTileStateId.BlendingOut;
                                    break;
                                }
                            }
                        }
                    }
                }
            }
        }
        // Each frame starts from the unscrolled positions, so the scroll offset and y flip applied
        // below never accumulate.
        FogVertices.CopyTo(FogVerticesRenderCopy, 0);
        float renderMapScrollingTransformedX = RenderMapScrollingTransformedX;
        float renderMapScrollingTransformedY = RenderMapScrollingTransformedY;
        // Finds the first padded tile at the screen's left and top edges: (grid width × (X − 5) +
        // scroll converted back by ScaleFactorReverse) / −grid width. At ScaleFactor 1, with X at
        // 0 and the map scrolled left by 10 tile widths, (−5W − 10W) / −W = 15.
        float midTopLeftPointOfMapX = (AppConstants.GridWidth * (App.Singleton.MainPage.GameControl.MapControl.LastMapUpdated.X - 5));
        float midTopLeftPointOfMapY = (AppConstants.GridHeight * (App.Singleton.MainPage.GameControl.MapControl.LastMapUpdated.Y - 5));
        midTopLeftPointOfMapX += RenderMapScrollingTransformedX * Application.Current.ScaleFactorReverse;
        midTopLeftPointOfMapX /= -AppConstants.GridWidth;
        midTopLeftPointOfMapY += RenderMapScrollingTransformedY * Application.Current.ScaleFactorReverse;
        midTopLeftPointOfMapY /= -AppConstants.GridHeight;

        // The visible tile count plus one on each axis. The range gets one more tile and is
        // clamped to the padded area, and negative starts are clamped to 0.
        int biggestTileCountWidth = (int)(backBufferWidth / (AppConstants.GridWidth * Application.Current.ScaleFactor)) + 1;
        int biggestTileCountHeight = (int)(backBufferHeight / (AppConstants.GridHeight * Application.Current.ScaleFactor)) + 1;
        int firstPossibleXTile = (int)midTopLeftPointOfMapX;
        int firstPossibleYTile = (int)midTopLeftPointOfMapY;
        if (firstPossibleXTile < 0)
        {
            firstPossibleXTile = 0;
        }
        if (firstPossibleYTile < 0)
        {
            firstPossibleYTile = 0;
        }
        int lastPossibleXTile = firstPossibleXTile + biggestTileCountWidth + 1;
        int lastPossibleYTile = firstPossibleYTile + biggestTileCountHeight + 1;
        if (lastPossibleYTile > areaHeight)
        {
            lastPossibleYTile = areaHeight;
        }
        if (lastPossibleXTile > areaWidth)
        {
            lastPossibleXTile = areaWidth;
        }

        FogRenderIndexCount = 0;
        for (int y = firstPossibleYTile; y < lastPossibleYTile; y++)
        {
            for (int x = firstPossibleXTile; x < lastPossibleXTile; x++)
            {
                // The tile's four top-left vertices are moved into screen space. The last column
                // and last row also move their right and bottom edge vertices, so every vertex an
                // index refers to has been transformed.
                int vertex1 = y * 2 * rowOffset + x * 2;
                int vertex2 = y * 2 * rowOffset + x * 2 + 1;
                int vertex3 = (y * 2 + 1) * rowOffset + x * 2;
                int vertex4 = (y * 2 + 1) * rowOffset + x * 2 + 1;
                
                FogVerticesRenderCopy[vertex1].x = FogVerticesRenderCopy[vertex1].x + renderMapScrollingTransformedX;
                FogVerticesRenderCopy[vertex1].y = Screen.height - (FogVerticesRenderCopy[vertex1].y + renderMapScrollingTransformedY);
                FogVerticesRenderCopy[vertex2].x = FogVerticesRenderCopy[vertex2].x + renderMapScrollingTransformedX;
                FogVerticesRenderCopy[vertex2].y = Screen.height - (FogVerticesRenderCopy[vertex2].y + renderMapScrollingTransformedY);
                FogVerticesRenderCopy[vertex3].x = FogVerticesRenderCopy[vertex3].x + renderMapScrollingTransformedX;
                FogVerticesRenderCopy[vertex3].y = Screen.height - (FogVerticesRenderCopy[vertex3].y + renderMapScrollingTransformedY);
                FogVerticesRenderCopy[vertex4].x = FogVerticesRenderCopy[vertex4].x + renderMapScrollingTransformedX;
                FogVerticesRenderCopy[vertex4].y = Screen.height - (FogVerticesRenderCopy[vertex4].y + renderMapScrollingTransformedY);

                if (x == lastPossibleXTile - 1)
                {
                    int vertex5 = y * 2 * rowOffset + x * 2 + 2;
                    int vertex6 = (y * 2 + 1) * rowOffset + x * 2 + 2;
                    FogVerticesRenderCopy[vertex5].x = FogVerticesRenderCopy[vertex5].x + renderMapScrollingTransformedX;
                    FogVerticesRenderCopy[vertex5].y = Screen.height - (FogVerticesRenderCopy[vertex5].y + renderMapScrollingTransformedY);
                    FogVerticesRenderCopy[vertex6].x = FogVerticesRenderCopy[vertex6].x + renderMapScrollingTransformedX;
                    FogVerticesRenderCopy[vertex6].y = Screen.height - (FogVerticesRenderCopy[vertex6].y + renderMapScrollingTransformedY);
                }
                if (y == lastPossibleYTile - 1)
                {
                    int vertex5 = (y * 2 + 2) * rowOffset + x * 2;
                    int vertex6 = (y * 2 + 2) * rowOffset + x * 2 + 1;
                    FogVerticesRenderCopy[vertex5].x = FogVerticesRenderCopy[vertex5].x + renderMapScrollingTransformedX;
                    FogVerticesRenderCopy[vertex5].y = Screen.height - (FogVerticesRenderCopy[vertex5].y + renderMapScrollingTransformedY);
                    FogVerticesRenderCopy[vertex6].x = FogVerticesRenderCopy[vertex6].x + renderMapScrollingTransformedX;
                    FogVerticesRenderCopy[vertex6].y = Screen.height - (FogVerticesRenderCopy[vertex6].y + renderMapScrollingTransformedY);
                }
                if(y == lastPossibleYTile - 1 &&
                    x == lastPossibleXTile - 1)
                {
                    int vertex5 = (y * 2 + 2) * rowOffset + x * 2 + 2;
                    FogVerticesRenderCopy[vertex5].x = FogVerticesRenderCopy[vertex5].x + renderMapScrollingTransformedX;
                    FogVerticesRenderCopy[vertex5].y = Screen.height - (FogVerticesRenderCopy[vertex5].y + renderMapScrollingTransformedY);
                }

                // Clear tiles add no triangles. Covered tiles add two triangles over the tile's
                // outer corners. Other tiles add the eight-triangle fan through the centre vertex.
                if (FogTileState[y * areaWidth + x] == FogTileStateId.Clear)
                {
                    continue;
                }
                if (FogTileState[y * areaWidth + x] == FogTileStateId.Covered)
                {
                    FogRenderIndices[FogRenderIndexCount++] = (short)vertex1; FogRenderIndices[FogRenderIndexCount++] = (short)(vertex1 + 2); FogRenderIndices[FogRenderIndexCount++] = (short)(vertex1 + rowOffset + rowOffset + 2);
                    FogRenderIndices[FogRenderIndexCount++] = (short)vertex1; FogRenderIndices[FogRenderIndexCount++] = (short)(vertex1 + rowOffset + rowOffset + 2); FogRenderIndices[FogRenderIndexCount++] = (short)(vertex1 + rowOffset + rowOffset);
                }
                else
                {
                    FogRenderIndices[FogRenderIndexCount++] = vertex1; FogRenderIndices[FogRenderIndexCount++] = vertex1 + 1; FogRenderIndices[FogRenderIndexCount++] = vertex1 + rowOffset + 1;
                    FogRenderIndices[FogRenderIndexCount++] = vertex1 + 1; FogRenderIndices[FogRenderIndexCount++] = vertex1 + 2; FogRenderIndices[FogRenderIndexCount++] = vertex1 + rowOffset + 1;
                    FogRenderIndices[FogRenderIndexCount++] = vertex1 + 2; FogRenderIndices[FogRenderIndexCount++] = vertex1 + rowOffset + 2; FogRenderIndices[FogRenderIndexCount++] = vertex1 + rowOffset + 1;
                    FogRenderIndices[FogRenderIndexCount++] = vertex1 + rowOffset + 2; FogRenderIndices[FogRenderIndexCount++] = vertex1 + rowOffset + rowOffset + 2; FogRenderIndices[FogRenderIndexCount++] = vertex1 + rowOffset + 1;
                    FogRenderIndices[FogRenderIndexCount++] = vertex1 + rowOffset + rowOffset + 2; FogRenderIndices[FogRenderIndexCount++] = vertex1 + rowOffset + rowOffset + 1; FogRenderIndices[FogRenderIndexCount++] = vertex1 + rowOffset + 1;
                    FogRenderIndices[FogRenderIndexCount++] = vertex1 + rowOffset + 1; FogRenderIndices[FogRenderIndexCount++] = vertex1 + rowOffset + rowOffset + 1; FogRenderIndices[FogRenderIndexCount++] = vertex1 + rowOffset + rowOffset;
                    FogRenderIndices[FogRenderIndexCount++] = vertex1 + rowOffset + 1; FogRenderIndices[FogRenderIndexCount++] = vertex1 + rowOffset + rowOffset; FogRenderIndices[FogRenderIndexCount++] = vertex1 + rowOffset;
                    FogRenderIndices[FogRenderIndexCount++] = vertex1 + rowOffset + 1; FogRenderIndices[FogRenderIndexCount++] = vertex1 + rowOffset; FogRenderIndices[FogRenderIndexCount++] = vertex1;
                }

            }
        }
        // Nothing is drawn when every tile in view is Clear.
        if(FogRenderIndexCount > 0)
        {
            
            FogMaterial.mainTexture.wrapMode = TextureWrapMode.Repeat;
            FogMaterial.SetPass (0);
            FogMesh.Clear();
            FogMesh.vertices = FogVerticesRenderCopy;
            FogMesh.colors = FogVertexColors;
            FogMesh.uv = FogTextureCoordinates;
            // The mesh takes an exact-length array, so the used part of the index buffer is copied
            // out each frame.
            int[] triangleIndices = new int[FogRenderIndexCount];
            Array.Copy(FogRenderIndices, 0, triangleIndices, 0, FogRenderIndexCount);
            FogMesh.SetTriangles(triangleIndices, 0);
            // Drawn immediately with the camera's transform, into the pixel matrix set at the
            // start of OnPostRender.
            Graphics.DrawMeshNow(FogMesh, Camera.current.transform.position, Camera.current.transform.rotation, 0);
        }
    }
}
