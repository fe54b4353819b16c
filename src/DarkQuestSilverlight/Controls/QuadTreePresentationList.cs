/*
 * Keeps the map's presentators in a quadtree of grid regions, each node holding 19 draw lists
 * indexed by map layer. Build splits the map recursively into quarter regions until both sides are
 * 8 cells or fewer. Add pushes each non-character map object down to the deepest node whose region
 * fully contains it, storing its weapon, shield, spell icon and health bar presentators beside it,
 * and Remove searches those same lists. Each frame Cull must run before Update: Cull marks nodes
 * whose cell range lies off screen, and Update walks only visible nodes, positioning each map
 * object's presentators, choosing its texture and visibility, and laying out health bars, status
 * icons and the unit interface canvas.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using CyroRix;

namespace DarkQuestSilverlight.Controls
{
	public class QuadTreePresentationList
	{
		/// <summary>
		/// Static, so one pair of overlay lists is shared by every node of every tree rather than
		/// held per node.
		/// </summary>
		public static List<MapobjectPresentator> MovementOverlayLayer = new List<MapobjectPresentator>();
		public static List<MapobjectPresentator> SpellOverlayLayer = new List<MapobjectPresentator>();
		/// <summary>
		/// One list per layer, indexed by casting a MapLayerId to int, so every layer id used by
		/// Add, Remove and Update must be below 19. The lists are created by Build, so a node must
		/// be built before anything is added to it.
		/// </summary>
		public List<MapobjectPresentator>[] DrawLayers;
		
		/// <summary>
		/// Region in grid cells: X and Y give the top-left cell, Width and Height the cell counts;
		/// Add's containment test treats X + Width as an exclusive end.
		/// </summary>
		public int X;
		public int Y;
		public int Width;
		public int Height;
		public float AdjustedX;
		public float AdjustedY;
		public float AdjustedWidth;
		public float AdjustedHeight;
		/// <summary>
		/// Four sub-regions after Build when the region is wider or taller than 8 cells, otherwise
		/// null; null marks a leaf for Add, Remove, Cull and Update.
		/// </summary>
		public QuadTreePresentationList[] Children;
		/// <summary>
		/// Set by Build on each child; left null on the node Build was first called on.
		/// </summary>
		public QuadTreePresentationList Parent;
		/// <summary>
		/// Written by Cull and read by Update; a new node starts false, so Update does nothing for
		/// it until Cull has run.
		/// </summary>
		public bool IsVisibleThisFrame;
		
		public static object[] DrawLayerAtlas = new object[19];

		/// <summary>
		/// Brush forms of the same six ARGB values that are declared as plain colors below.
		/// </summary>
		public static SolidColorBrush RedColorBrush = new SolidColorBrush(Color.FromArgb(255, 225, 20, 20));
		public static SolidColorBrush RedInjuredColorBrush = new SolidColorBrush(Color.FromArgb(255, 80, 20, 20));
		public static SolidColorBrush GreenColorBrush = new SolidColorBrush(Color.FromArgb(255, 20, 225, 20));
		public static SolidColorBrush GreenInjuredColorBrush = new SolidColorBrush(Color.FromArgb(255, 20, 80, 20));
		public static SolidColorBrush GrayInjuredColorBrush = new SolidColorBrush(Color.FromArgb(255, 96, 96, 96));
		public static SolidColorBrush GrayColorBrush = new SolidColorBrush(Color.FromArgb(255, 164, 164, 164));

        /// <summary>
        /// Update colors health bar cells with these: the bright values for points the object still
        /// has, the darker Injured values for the rest of its maximum; gray for blinded objects,
        /// green for heroes and charmed objects, red otherwise.
        /// </summary>
        public static Color RedColorOnly = Color.FromArgb(255, 225, 20, 20);
        public static Color RedInjuredColorOnly = Color.FromArgb(255, 80, 20, 20);
        public static Color GreenColorOnly = Color.FromArgb(255, 20, 225, 20);
        public static Color GreenInjuredColorOnly = Color.FromArgb(255, 20, 80, 20);
        public static Color GrayInjuredColorOnly = Color.FromArgb(255, 96, 96, 96);
        public static Color GrayColorOnly = Color.FromArgb(255, 164, 164, 164);

		static int VisibleTrees;
		static int CulledTrees;

		/// <summary>
		/// Recursively builds the region (x, y, width, height), giving every node, inner or leaf,
		/// its own 19 layer lists with initial room for 100 entries each.
		/// </summary>
		public void Build(int x, int y, int width, int height)
		{
			this.X = x;
			this.Y = y;
			this.Width = width;
			this.Height = height;

			this.DrawLayers = new List<MapobjectPresentator>[19];

			for (int i = 0; i < this.DrawLayers.Length; i++)
			{
				this.DrawLayers[i] = new List<MapobjectPresentator>(100);
			}

			// Recursive case
			if (width > 8 || height > 8)
			{
				// Splits when either side exceeds 8, even if the other side is already small; a 20
				// by 20 map gives four 10 by 10 nodes and then sixteen 5 by 5 leaves.
				this.Children = new QuadTreePresentationList[4];
				for (int i = 0; i < this.Children.Length; i++)
				{
					this.Children[i] = new QuadTreePresentationList();
					this.Children[i].Parent = this;
				}

				// extraX and extraY are the odd remainder of each side (width % 2), given to the
				// right and lower halves so the four children tile the region exactly: width 13 at
				// x 0 gives a 6-cell half at x 0 and a 7-cell half at x 6.
				int extraX = width - (width / 2 + width / 2);
				int extraY = height - (height / 2 + height / 2);
				// Child order: 0 at the region's origin corner, 1 offset in Y, 2 offset in X, 3
				// offset in both.
				this.Children[0].Build(this.X, this.Y, width / 2, height / 2);
				this.Children[1].Build(this.X, this.Y + height / 2, width / 2, height / 2 + extraY);
				this.Children[2].Build(this.X + width / 2, this.Y, width / 2 + extraX, height / 2);
				this.Children[3].Build(this.X + width / 2, this.Y + height / 2, width / 2 + extraX, height / 2 + extraY);
			}
		}

		// Culls parts of the tree that are off screen, and don't need updating.
		public void Cull(float scrollX, float scrollY, float screenWidth, float screenHeight)
		{
			// Converts the node's first cell to screen pixels: grid position plus map scroll,
			// multiplied by the scale factor.
			float adjustedX = (scrollX + (X * AppConstants.GridWidth)) * Application.Current.ScaleFactor;
			float adjustedY = (scrollY + (Y * AppConstants.GridHeight)) * Application.Current.ScaleFactor;

			// The far edge uses X + 1 + Width, one cell past the node's last column, so the tested
			// span is a cell wider than the region. With a grid width of 32, scale 1, X 8, Width 8
			// and scrollX -600, the start is -344 and the end -56, so the node is culled on the
			// left.
			float adjustedEndX = (scrollX + ((X + 1 + Width) * AppConstants.GridWidth)) * Application.Current.ScaleFactor;
			float adjustedEndY = (scrollY + ((Y + 1 + Height) * AppConstants.GridHeight)) * Application.Current.ScaleFactor;

			// A node is hidden only when both of its edges lie past the same side of the screen;
			// any overlap, or a node larger than the screen, stays visible.
			this.IsVisibleThisFrame = true;

			if (adjustedX < 0 && adjustedEndX < 0)
			{
				this.IsVisibleThisFrame = false;
				return;
			}
			if (adjustedX > screenWidth && adjustedEndX > screenWidth)
			{
				this.IsVisibleThisFrame = false;
				return;
			}
			if (adjustedY < 0 && adjustedEndY < 0)
			{
				this.IsVisibleThisFrame = false;
				return;
			}
			if (adjustedY > screenHeight && adjustedEndY > screenHeight)
			{
				this.IsVisibleThisFrame = false;
				return;
			}

			// Children of a hidden node are not visited and keep last frame's flag, which does no
			// harm because Update stops at the hidden parent and never reaches them.
			if (this.Children != null && this.IsVisibleThisFrame)
			{
				for (int i = 0; i < this.Children.Length; i++)
				{
					this.Children[i].Cull(scrollX, scrollY, screenWidth, screenHeight);	
				}
			}
		}

		/// <summary>
		/// Per-frame refresh of the map object presentators stored in this node, then of each
		/// child, so parents are processed before their children. elapsedTime drives timers and
		/// fades; elapsedTimeStart is only passed on to the children.
		/// </summary>
		public void Update(float elapsedTime, float elapsedTimeStart)
		{
			// If this tree node is culled, forget about all its children and skip it.
			if (!this.IsVisibleThisFrame)
			{
				return;
			}

			// Read once per node and reused for every presentator; gameMapX and gameMapY are the
			// scroll offset in screen pixels, as IsInsideScreen expects.
			Vector2 mapScrolling = App.Singleton.MainPage.GameControl.MapControl.MapScrolling;
			float scaleFactorReverse = Application.Current.ScaleFactorReverse;
			float scaleFactor = Application.Current.ScaleFactor;
			float screenWidth = UnityEngine.Screen.width;
			float screenHeight = UnityEngine.Screen.height;

			float gameMapX = mapScrolling.X * scaleFactor;
			float gameMapY = mapScrolling.Y * scaleFactor;

			for (int i = 0; i < this.DrawLayers.Length; i++)
			{
				for (int x = 0; x < this.DrawLayers[i].Count; x++)
				{
					MapobjectPresentator presentator = this.DrawLayers[i][x];
					MapObject mapObject = presentator.Tag as MapObject;

					// Skip projectiles here - they're not map objects.
					if (mapObject == null)
					{
						continue;
					}
	
					// Draw position is the object's visual position minus its hot-cell offset and
					// a DrawOffset fraction of its size, plus a pixel nudge. With a grid of 32,
					// RenderHotIndex.Y 1, Size.Y 2, DrawOffset.Y 0.5 and VisualPosition.Y 320,
					// startY is 32 + 32 = 64 and drawY is 256 plus PixelOffset.Y.
					float startX = mapObject.RenderHotIndex.X * AppConstants.GridWidth;
					float startY = mapObject.RenderHotIndex.Y * AppConstants.GridHeight;


					startX += mapObject.Size.X * AppConstants.GridWidth * mapObject.DrawOffset.X;
					startY += mapObject.Size.Y * AppConstants.GridHeight * mapObject.DrawOffset.Y;

					float drawX = ((mapObject.VisualPosition.X - startX) + mapObject.PixelOffset.X);
					float drawY = ((mapObject.VisualPosition.Y - startY) + mapObject.PixelOffset.Y);

					presentator.X = drawX;
					presentator.Y = drawY;
					presentator.RotationAngle = mapObject.RenderAngle;
					presentator.RotationCenterX = mapObject.RenderCenter.X;
					presentator.RotationCenterY = mapObject.RenderCenter.Y;

					// Objects with Id "Barbarian" get their weapon flagged on every frame, so its
					// final draw coordinates are recomputed below whenever the object is on
					// screen, not only after a change.
					if (mapObject.Id == "Barbarian")
					{
						mapObject.PrimaryWeaponPresentator.RenderingHasChanged = true;
					}
					
					// Final coordinates are recomputed only when a presentator reports a change,
					// which keeps unmoved sprites cheap.
					if (presentator.RenderingHasChanged)
					{
						presentator.CalculateFinalDrawCoordinates(scaleFactor, screenWidth, screenHeight);
					}

					// Cull anything that's off screen.
					if (!presentator.IsInsideScreen(screenWidth, screenHeight, gameMapX, gameMapY))
					{
						// An off-screen object takes its weapon, shield, attack sprite, spell
						// icons and health bars down with it, including those not currently
						// Visible.
						presentator.Culled = true;
						if (mapObject.PrimaryWeaponPresentator != null)
						{
							mapObject.PrimaryWeaponPresentator.Culled = true;
						}
						if (mapObject.PrimaryShieldPresentator != null)
						{
							mapObject.PrimaryShieldPresentator.Culled = true;
						}
						if (mapObject.PrimaryWeaponAttackPresentator != null)
						{
							mapObject.PrimaryWeaponAttackPresentator.Culled = true;
						}
						if (mapObject.SpellIconPresentators != null)
						{
							for (int j = 0; j < mapObject.SpellIconPresentators.Length; j++)
							{
								mapObject.SpellIconPresentators[j].Culled = true;
							}
						}
						if (mapObject.HealthBarPresentators != null)
						{
							for (int j = 0; j < mapObject.HealthBarPresentators.Length; j++)
							{
								mapObject.HealthBarPresentators[j].Culled = true;
							}
						}
					}
					else
					{
						presentator.Culled = false;

						if (mapObject.PrimaryWeaponPresentator != null)
						{
							// The weapon sits up and to the left of the sprite by half the
							// object's pixel size: mapObjectSizeX is twice that size and is
							// divided by 4. For Size 1 and a grid width of 32 it is 64, so the
							// weapon goes 16 pixels left.
							mapObject.PrimaryWeaponPresentator.Culled = false;

							float mapObjectSizeX = mapObject.Size.X * AppConstants.GridWidth * 2;
							float mapObjectSizeY = mapObject.Size.Y * AppConstants.GridHeight * 2;
							mapObject.PrimaryWeaponPresentator.X = presentator.X - mapObjectSizeX / 4;
							mapObject.PrimaryWeaponPresentator.Y = presentator.Y - mapObjectSizeY / 4;

							if (mapObject.PrimaryWeaponPresentator.RenderingHasChanged)
							{
								mapObject.PrimaryWeaponPresentator.CalculateFinalDrawCoordinates(scaleFactor, screenWidth, screenHeight);
							}
						}
						if (mapObject.PrimaryShieldPresentator != null)
						{
							mapObject.PrimaryShieldPresentator.Culled = false;

							// The shield is shifted up and left by half of Size times the grid
							// width on both axes.
							mapObject.PrimaryShieldPresentator.X = presentator.X - mapObject.Size.X * AppConstants.GridWidth / 2;
							mapObject.PrimaryShieldPresentator.Y = presentator.Y - mapObject.Size.Y * AppConstants.GridWidth / 2;
							if (mapObject.PrimaryShieldPresentator.RenderingHasChanged)
							{
								mapObject.PrimaryShieldPresentator.CalculateFinalDrawCoordinates(scaleFactor, screenWidth, screenHeight);
							}
						}
						if (mapObject.PrimaryWeaponAttackPresentator != null)
						{
							mapObject.PrimaryWeaponAttackPresentator.Culled = false;
							if (mapObject.PrimaryWeaponAttackPresentator.RenderingHasChanged)
							{
								mapObject.PrimaryWeaponAttackPresentator.CalculateFinalDrawCoordinates(scaleFactor, screenWidth, screenHeight);
							}
						}
						if (mapObject.SpellIconPresentators != null)
						{
							// This uses the Visible flags left by the previous frame, because this
							// frame's icon choice happens further down; an icon switched on later
							// in this pass is placed and un-culled from the next frame.
							for (int j = 0; j < mapObject.SpellIconPresentators.Length; j++)
							{
								// Skip spell icons beyond possible ones - less are enabled this round.
								if (!mapObject.SpellIconPresentators[j].Visible)
								{
									continue;
								}

								mapObject.SpellIconPresentators[j].Culled = false;
								// Icons form a row along the object's lower edge, 0.21 grid widths
								// apart and 0.27 grid heights above the bottom; icon 2 starts 0.42
								// grid widths right of the sprite.
								mapObject.SpellIconPresentators[j].X = presentator.X + (AppConstants.GridWidth * 0.21f * j);
								mapObject.SpellIconPresentators[j].Y = presentator.Y + (AppConstants.GridHeight * mapObject.Size.Y) - (AppConstants.GridHeight * 0.27f);

								if (mapObject.SpellIconPresentators[j].RenderingHasChanged)
								{
									mapObject.SpellIconPresentators[j].CalculateFinalDrawCoordinates(scaleFactor, screenWidth, screenHeight);
								}
							}
						}
						if (mapObject.HealthBarPresentators != null)
						{
							// Like the icons, this relies on last frame's Visible flags; bars
							// enabled below are un-culled on the next frame.
							for (int j = 0; j < mapObject.HealthBarPresentators.Length; j++)
							{
								// Skip health icons beyond possible ones - less are enabled this round.
								if (!mapObject.HealthBarPresentators[j].Visible)
								{
									continue;
								}

								mapObject.HealthBarPresentators[j].Culled = false;
							}
						}
					}

					// Don't try to update animation and stuff on culled objects.
					if (mapObject.Presentator.Culled)
					{
						// Everything below (health bars, icons, the unit interface, texture
						// choice, visibility and opacity) runs only for on-screen objects.
						continue;
					}
			
					// This means the art is static - no animation - and the animation code takes WAY too long, so skip it.
					if (mapObject.Layer == MapLayerId.Floor)
					{
						// Floor objects also skip all of that, so this method never sets their
						// texture, Visible flag or opacity.
						continue;
					}

					if (mapObject.HealthBarPresentators != null)
					{
						// All bars are hidden first and re-enabled only for the cells this frame
						// needs, so a drop in maximum health leaves no stale cells showing.
						for (int j = 0; j < mapObject.HealthBarPresentators.Length; j++)
						{
							mapObject.HealthBarPresentators[j].Visible = false;
						}

						// Bars show only for an object that is alive, not hidden, still in the
						// dungeon and standing on a tile currently marked in TilesVisible.
						int singleIndex = AppHelpers.GetSingleMapRelativeIndex(mapObject);

						// Do not even bother if this object is hidden. (Like an item in a chest.)
						if (!mapObject.IsDead && !mapObject.IsHidden && !mapObject.IsExitedDungeon && mapObject.MapAreaRef.TilesVisible[singleIndex])
						{
							// Hero units have square health bar icons.
							// Enemy units have diamond-shaped health bar icons (in their pixel art).
							int maxHealth = Math.Max(mapObject.Health, AppSupportFunctions.GetAttributeValueFromMapObject(AttributeId.Life, mapObject));
							// maxHealth is the larger of current Health and the Life attribute.
							// The outer bar is maxHealth cells of 10 pixels plus 2 for the border,
							// centred over the sprite and 5 pixels above it: maxHealth 3 gives
							// width 32, and a 48-pixel sprite puts the bar 8 pixels right of the
							// sprite's X. The array must hold at least maxHealth + 1 entries.
							mapObject.HealthBarPresentators[0].Width = maxHealth * 10 + 2;
							mapObject.HealthBarPresentators[0].Visible = true;
							mapObject.HealthBarPresentators[0].X = presentator.X + ((presentator.Width - mapObject.HealthBarPresentators[0].Width) / 2);
							mapObject.HealthBarPresentators[0].Y = presentator.Y - 5;
							if (mapObject.HealthBarPresentators[0].RenderingHasChanged)
							{
								mapObject.HealthBarPresentators[0].CalculateFinalDrawCoordinates(scaleFactor, screenWidth, screenHeight);
							}

							// Displays an inner black square around each "health point" (heart)
							for (int j = 0; j < maxHealth; j++)
							{
								// Cell j sits 2 + 10j pixels into the bar and starts in the dark
								// color for its side; blindness overrides the hero or charmed
								// green, which overrides enemy red.
								mapObject.HealthBarPresentators[j + 1].Visible = true;
								mapObject.HealthBarPresentators[j + 1].X = 2 + mapObject.HealthBarPresentators[0].X + (j * 10);
								mapObject.HealthBarPresentators[j + 1].Y = (mapObject.HealthBarPresentators[0].Y + 2);
								if (mapObject.IsBlindedThisTurn)
								{
									mapObject.HealthBarPresentators[j + 1].Color = GrayInjuredColorOnly;
								}
								else if (mapObject.CharacterType == CharacterTypeId.Hero || mapObject.IsCharmedThisTurn)
								{
									mapObject.HealthBarPresentators[j + 1].Color = GreenInjuredColorOnly;
								}
								else
								{
									mapObject.HealthBarPresentators[j + 1].Color = RedInjuredColorOnly;
								}

								if (mapObject.HealthBarPresentators[j + 1].RenderingHasChanged)
								{
									mapObject.HealthBarPresentators[j + 1].CalculateFinalDrawCoordinates(scaleFactor, screenWidth, screenHeight);
								}
							}

							// Inner parts of the health bar get colored and represent the actual units health.
							// This is split into two layers in case the max health is greater than the health 
							// counter, so the whole bar uses the red or green color.
							for (int j = 0; j < mapObject.Health; j++)
							{
								// Recolors the first Health cells bright: Health 2 with a maximum
								// of 3 gives two bright cells and one dark cell.
								if (mapObject.IsBlindedThisTurn)
								{
									mapObject.HealthBarPresentators[j + 1].Color = GrayColorOnly;
								}
								else if (mapObject.CharacterType == CharacterTypeId.Hero || mapObject.IsCharmedThisTurn)
								{
									mapObject.HealthBarPresentators[j + 1].Color = GreenColorOnly;
								}
								else
								{
									mapObject.HealthBarPresentators[j + 1].Color = RedColorOnly;
								}
							}
						}
					}

					if (mapObject.SpellIconPresentators != null)
					{
						for (int j = 0; j < mapObject.SpellIconPresentators.Length; j++)
						{
							// Icons are reassigned from scratch every frame and packed from index
							// 0 in a fixed order until the array runs out.
							mapObject.SpellIconPresentators[j].Visible = false;
						}

						// Do not even bother if this object is hidden. (Like an item in a chest.)
						if (!mapObject.IsDead && !mapObject.IsHidden && !mapObject.IsExitedDungeon)
						{
							// iconIndex is the next free slot and is shared by all the icon groups
							// below.
							int iconIndex = 0;

							// Draw first action icons
							if (mapObject.ActionsRemaining > 1)
							{						
								// One icon per action beyond the first, so ActionsRemaining 3
								// gives 2 icons. With 4 slots and 2 block charges, these fill
								// every slot and the blind, charm and power-up icons are dropped.
								for (int j = 0; j < mapObject.ActionsRemaining - 1; j++)
								{
									if (iconIndex >= mapObject.SpellIconPresentators.Length)
									{
										break;
									}

									// The texture is looked up by path through LoadTexture on
									// every frame the icon is shown.
									mapObject.SpellIconPresentators[iconIndex].TextureRef = PresentatorHelpers.LoadTexture("../Content/Icons/heroism potio.png");
									mapObject.SpellIconPresentators[iconIndex].Visible = true;
									iconIndex++;
								}
							}

							// Draw block magic icons
							if (mapObject.BlockMagicCharges > 0)
							{
								for (int j = 0; j < mapObject.BlockMagicCharges; j++)
								{
									if (iconIndex >= mapObject.SpellIconPresentators.Length)
									{
										break;
									}

									mapObject.SpellIconPresentators[iconIndex].TextureRef = PresentatorHelpers.LoadTexture("../Content/Icons/PotionInvulnerable.png");
									mapObject.SpellIconPresentators[iconIndex].Visible = true;
									iconIndex++;
								}
							}

							// Skip spell icons beyond possible ones - less are enabled this round.
							if (mapObject.IsBlindedThisTurn && iconIndex < mapObject.SpellIconPresentators.Length)
							{
								// Blind, charm and power-up each add at most one icon, in that
								// order, and only while a slot is free.
								mapObject.SpellIconPresentators[iconIndex].TextureRef = PresentatorHelpers.LoadTexture("../Content/Icons/blind.png");
								mapObject.SpellIconPresentators[iconIndex].Visible = true;
								iconIndex++;
							}
							if (mapObject.IsCharmedThisTurn && iconIndex < mapObject.SpellIconPresentators.Length)
							{
								mapObject.SpellIconPresentators[iconIndex].TextureRef = PresentatorHelpers.LoadTexture("../Content/Icons/charm.png");
								mapObject.SpellIconPresentators[iconIndex].Visible = true;
								iconIndex++;
							}
							if (mapObject.IsPowerUp && iconIndex < mapObject.SpellIconPresentators.Length)
							{
								mapObject.SpellIconPresentators[iconIndex].TextureRef = PresentatorHelpers.LoadTexture("../Content/Icons/Azkallors Gratitude.png");
								mapObject.SpellIconPresentators[iconIndex].Visible = true;
								iconIndex++;
							}
						}
					}

					// Get the unitInterface
					if (App.Singleton.MainPage.GameControl.MapControl.ShouldUnitInterfaceBeVisible(mapObject))
					{
						// An object keeps the canvas recorded for it in UnitInterfaceActivePool;
						// otherwise the first collapsed child of UnitInterfaces is claimed. When
						// no child is collapsed, the object gets no interface this frame and the
						// search runs again next frame.
						Canvas interfaceCanvas = null;
						App.Singleton.MainPage.GameControl.MapControl.UnitInterfaceActivePool.TryGetValue(mapObject, out interfaceCanvas);
						if (interfaceCanvas == null)
						{
							for (int j = 0; j < App.Singleton.MainPage.GameControl.MapControl.UnitInterfaces.Children.Count; j++)
							{
								if (App.Singleton.MainPage.GameControl.MapControl.UnitInterfaces.Children[j].Visibility == Visibility.Collapsed)
								{
									interfaceCanvas = App.Singleton.MainPage.GameControl.MapControl.UnitInterfaces.Children[j] as Canvas;
									break;
								}
							}

							// Reserve this unit interface for use with this object.
							if (interfaceCanvas != null)
							{
								// Tag, pool entry and Visible together mark the canvas as taken,
								// so the collapsed search skips it for other objects.
								interfaceCanvas.Tag = mapObject;
								App.Singleton.MainPage.GameControl.MapControl.UnitInterfaceActivePool.Add(mapObject, interfaceCanvas);
								interfaceCanvas.Visibility = Visibility.Visible;
								Canvas.SetLeft(interfaceCanvas, 0);
								Canvas.SetTop(interfaceCanvas, 0);
							}
						}

						if (interfaceCanvas != null)
						{
							// The canvas is centred horizontally on the object, and its bottom
							// edge rests on the object's top edge, in map pixels.
							float objectCentreX = mapObject.VisualPosition.X + (mapObject.Size.X * AppConstants.GridWidth / 2);
							float objectTopY = mapObject.VisualPosition.Y;
							Canvas.SetLeft(interfaceCanvas, objectCentreX - interfaceCanvas.Width / 2);
							Canvas.SetTop(interfaceCanvas, objectTopY - interfaceCanvas.Height);

							// Expects the canvas children in this order: dialogue Border, health
							// bar Border, health bar Image; any other types make these casts
							// throw.
							Border smallDialogRoot = ((Border)interfaceCanvas.Children[0]);
							Border healthBarOutsideBorder = ((Border)interfaceCanvas.Children[1]);
							Image healthBarImage = ((Image)interfaceCanvas.Children[2]);

							// The canvas's own health bar parts are collapsed on every pass.
							healthBarOutsideBorder.Visibility = Visibility.Collapsed;
							healthBarImage.Visibility = Visibility.Collapsed;

							// Update dialogue
							if (mapObject.DialogueText != null)
							{
								// A dialogue box that was collapsed restarts at opacity 0 and then
								// fades in at 4 per unit of elapsedTime, reaching 1 after 0.25
								// units, where it is clamped.
								if (smallDialogRoot.Visibility == Visibility.Collapsed)
								{
									smallDialogRoot.Opacity = 0;
									smallDialogRoot.Visibility = Visibility.Visible;
								}
								smallDialogRoot.Opacity += (elapsedTime * 4.0f);
								if (smallDialogRoot.Opacity >= 1.0f)
								{
									smallDialogRoot.Opacity = 1.0f;
								}
								(smallDialogRoot.Child as TextBlock).Text = "\"" + mapObject.DialogueText + "\"";
								// ActualWidth and ActualHeight are scaled by scaleFactorReverse
								// into canvas units, which centres the box horizontally and puts
								// its bottom 6 units above the canvas bottom.
								Canvas.SetLeft(smallDialogRoot, (interfaceCanvas.Width - (smallDialogRoot.ActualWidth * scaleFactorReverse)) / 2.0f);
								Canvas.SetTop(smallDialogRoot, interfaceCanvas.Height - (smallDialogRoot.ActualHeight * scaleFactorReverse) - 6);
							}
							else
							{
								// Without dialogue text the box is collapsed at once with no
								// fade-out, so the next text fades in again from 0.
								smallDialogRoot.Visibility = Visibility.Collapsed;
							}
						}
					}


					// Whenever textures are loaded or unloaded, all references to the old texture must be updated.
					if (AppData.Session != null && mapObject.ImageHurt != null && mapObject.HurtTimer > 0.0f)
					{
						// Texture choice is a priority chain: hurt, attacking, broken, used, open,
						// happy, surprised, unhappy, disabled, triggered, atlas tile, and finally
						// the plain image or tileset tile. Each timer counts down only while its
						// branch wins, so a running hurt timer pauses the attacking, happy,
						// surprised and unhappy timers.
						presentator.TextureRef = PresentatorHelpers.LoadTexture(mapObject.ImageHurt);
						mapObject.HurtTimer -= elapsedTime;
					}
					else if (AppData.Session != null && mapObject.ImageAttacking != null && ((AppData.Session.State == InGameStateId.BattleAttack && AppData.Session.Data.Attacker == mapObject) || (AppData.Session.State == InGameStateId.Projectiles && AppData.Session.Data.Attacker == mapObject) || (mapObject.AttackingTimer > 0.0f)))
					{
						// Chosen while this object is the session's attacker in the BattleAttack
						// or Projectiles state, or while AttackingTimer is positive.
						presentator.TextureRef = PresentatorHelpers.LoadTexture(mapObject.ImageAttacking);
						mapObject.AttackingTimer -= elapsedTime;
					}
					else if (mapObject.IsBroken  && mapObject.ImageBroken != null)
					{
						presentator.TextureRef = PresentatorHelpers.LoadTexture(mapObject.ImageBroken);
					}
					else if (mapObject.IsUsed && mapObject.ImageUsed != null)
					{
						presentator.TextureRef = PresentatorHelpers.LoadTexture(mapObject.ImageUsed);
					}
					else if (mapObject.IsOpen && mapObject.ImageOpen != null)
					{
						presentator.TextureRef = PresentatorHelpers.LoadTexture(mapObject.ImageOpen);
					}
					else if (mapObject.HappyTimer > 0.0f && mapObject.ImageHappy != null)
					{
						presentator.TextureRef = PresentatorHelpers.LoadTexture(mapObject.ImageHappy);
						mapObject.HappyTimer -= elapsedTime;
					}
					else if (mapObject.SuprisedTimer > 0.0f && mapObject.ImageSuprised != null)
					{
						presentator.TextureRef = PresentatorHelpers.LoadTexture(mapObject.ImageSuprised);
						mapObject.SuprisedTimer -= elapsedTime;
					}
					else if (mapObject.UnhappyTimer > 0.0f && mapObject.ImageUnhappy != null)
					{
						presentator.TextureRef = PresentatorHelpers.LoadTexture(mapObject.ImageUnhappy);
						mapObject.UnhappyTimer -= elapsedTime;
					}
					else if ((mapObject.ImageDisabled != null && mapObject.MovesRemaining <= 0) || mapObject.IsExitedDungeon)
					{
						// Chosen when the object has no moves left and has a disabled image, or
						// whenever it has exited the dungeon.
						presentator.TextureRef = PresentatorHelpers.LoadTexture(mapObject.ImageDisabled);
					}
					else if (mapObject.HasTriggered && mapObject.ImageTriggered != null)
					{
						presentator.TextureRef = PresentatorHelpers.LoadTexture(mapObject.ImageTriggered);
					}
					else if (mapObject.AtlasImage != null)
					{
						// Atlas tiles share one texture and select a sub-rectangle in 0 to 1
						// coordinates. The texture size cancels out: TexCoordX is TileIndex.X /
						// AtlasWidth and TexCoordZ adds 1 / AtlasWidth. V counts from the top, so
						// TexCoordW is 1 - TileIndex.Y / AtlasHeight and TexCoordY is one tile
						// lower. A 4 by 4 atlas with TileIndex (1, 2) gives X 0.25, Z 0.5, W 0.5,
						// Y 0.25.
						presentator.TextureRef = PresentatorHelpers.LoadTexture(mapObject.AtlasImage);

						float texWidth = (presentator.TextureRef as UnityEngine.Texture2D).width;
						float texHeight = (presentator.TextureRef as UnityEngine.Texture2D).height;

						presentator.TexCoordX = (mapObject.TileIndex.X * (texWidth / mapObject.AtlasWidth)) / texWidth;
						presentator.TexCoordW = 1 - ((mapObject.TileIndex.Y * (texHeight / mapObject.AtlasHeight)) / texHeight);

						presentator.TexCoordZ = presentator.TexCoordX + ((texWidth / mapObject.AtlasWidth) / texWidth);
						presentator.TexCoordY = presentator.TexCoordW - ((texHeight / mapObject.AtlasHeight) / texHeight);
						presentator.IsAtlas = true;					
					}
					else
					{
						// Change images if they are tilesets.
						string src = mapObject.Image;
						if (mapObject.Tileset != null)
						{
							// Tileset tiles are separate files: the 1-based column and row numbers
							// are written side by side before the last four characters of the
							// path, taken as the extension. "Walls.png" with TileIndex (0, 2)
							// becomes "Walls13.png".
							src = mapObject.Tileset;
							string tileSuffix = (mapObject.TileIndex.X + 1).ToString() + (mapObject.TileIndex.Y + 1);
							src = src.Insert(src.Length - 4, tileSuffix);
						}
						presentator.TextureRef = PresentatorHelpers.LoadTexture(src);
					}

					// While DeathCheatTimer is below 1, the single shared DeathCheatPresentator is
					// laid over this sprite at the star animator's scale minus 0.2, and the timer
					// advances. When several objects qualify, the last one processed in the frame
					// decides the overlay's position.
					if (mapObject.DeathCheatTimer < 1.0f)
					{
						App.Singleton.MainPage.GameControl.MapControl.DeathCheatPresentator.Visible = true;
						App.Singleton.MainPage.GameControl.MapControl.DeathCheatPresentator.X = presentator.X;
						App.Singleton.MainPage.GameControl.MapControl.DeathCheatPresentator.Y = presentator.Y;
						App.Singleton.MainPage.GameControl.MapControl.DeathCheatPresentator.Width = presentator.Width;
						App.Singleton.MainPage.GameControl.MapControl.DeathCheatPresentator.Height = presentator.Height;
						App.Singleton.MainPage.GameControl.MapControl.DeathCheatPresentator.RenderingHasChanged = true;
						App.Singleton.MainPage.GameControl.MapControl.DeathCheatPresentator.CalculateFinalDrawCoordinates(scaleFactor, screenWidth, screenHeight);
						App.Singleton.MainPage.GameControl.MapControl.DeathCheatPresentator.Scale = App.Singleton.MainPage.GameControl.StarScaleAnimator.Scale - 0.2f;
						mapObject.DeathCheatTimer += elapsedTime;
					}

					// Same overlay treatment, using the shared MagicResistPresentator and its own
					// timer.
					if (mapObject.MagicResistCheatTimer < 1.0f)
					{
						App.Singleton.MainPage.GameControl.MapControl.MagicResistPresentator.Visible = true;
						App.Singleton.MainPage.GameControl.MapControl.MagicResistPresentator.X = presentator.X;
						App.Singleton.MainPage.GameControl.MapControl.MagicResistPresentator.Y = presentator.Y;
						App.Singleton.MainPage.GameControl.MapControl.MagicResistPresentator.Width = presentator.Width;
						App.Singleton.MainPage.GameControl.MapControl.MagicResistPresentator.Height = presentator.Height;
						App.Singleton.MainPage.GameControl.MapControl.MagicResistPresentator.RenderingHasChanged = true;
						App.Singleton.MainPage.GameControl.MapControl.MagicResistPresentator.CalculateFinalDrawCoordinates(scaleFactor, screenWidth, screenHeight);
						App.Singleton.MainPage.GameControl.MapControl.MagicResistPresentator.Scale = App.Singleton.MainPage.GameControl.StarScaleAnimator.Scale - 0.2f;
						mapObject.MagicResistCheatTimer += elapsedTime;
					}
					
					// Hidden objects are still shown in the editor.
					if (mapObject.IsHidden && AppData.State != AppState.Editor)
					{
						presentator.Visible = false;
					}
					else
					{
						presentator.Visible = true;
					}

					// Check discovered flag
					if (mapObject.MapAreaRef.TilesDiscovered != null)
					{
						// A multi-cell object stays visible if any one of its cells is discovered,
						// so a 2 by 1 object with only its right cell discovered is drawn. When
						// TilesDiscovered is null, the check is skipped.
						bool isVisible = false;
						for (int j = 0; j < mapObject.Size.Y; j++)
						{
							for (int k = 0; k < mapObject.Size.X; k++)
							{
								int cellIndex = AppHelpers.GetSingleMapRelativeIndex(mapObject.Position + new GridCell(k, j), mapObject.MapAreaRef);
								if (mapObject.MapAreaRef.TilesDiscovered[cellIndex])
								{
									isVisible = true;
								}
							}
						}
						if (!isVisible)
						{
							presentator.Visible = false;
						}
					}

					// Need to override opacity after checking to see if the presentator is visible.
					if (AppData.State == AppState.Game && presentator.Visible)
					{
						// Opacity is set only in the Game state: disarmed objects draw at 0.4,
						// otherwise at an opacity animation's value, otherwise fully opaque.
						if (mapObject.IsDisarmed)
						{
							presentator.Opacity = 0.4f;
						} 
						else if (mapObject.OpacityAnimation != null)
						{
							presentator.Opacity = mapObject.OpacityAnimation.Value;
						}
						else 
						{
							presentator.Opacity = 1.0f;
						}
					}

					if (mapObject.PrimaryWeaponPresentator != null)
					{
						// When the sprite is hidden, its weapon, attack and shield sprites are
						// hidden too; this branch expects all three to exist once the weapon does.
						if (!presentator.Visible)
						{
							mapObject.PrimaryWeaponPresentator.Visible = false;
							mapObject.PrimaryWeaponAttackPresentator.Visible = false;
							mapObject.PrimaryShieldPresentator.Visible = false;
						}
						else
						{
							// In the BattleAttack, BattleResult and BattleShowHurt states, the
							// current weapon, attack and shield visibility is left as it is; in
							// any other state the plain weapon is shown.
							if (AppData.Session != null && (AppData.Session.State == InGameStateId.BattleAttack || AppData.Session.State == InGameStateId.BattleResult || AppData.Session.State == InGameStateId.BattleShowHurt))
							{
								
							}
							else
							{
								mapObject.PrimaryWeaponPresentator.Visible = true;
								mapObject.PrimaryWeaponAttackPresentator.Visible = false;
								mapObject.PrimaryShieldPresentator.Visible = false;
							}

							// Blocking swaps the weapon for the shield, whatever the state.
							if (mapObject.IsBlockingAttacksThisTurn && mapObject.PrimaryShieldPresentator != null)
							{
								mapObject.PrimaryShieldPresentator.Visible = true;
								mapObject.PrimaryWeaponPresentator.Visible = false;
							}
						}
					}
				}
			}

			// Children are updated after this node's own lists; a hidden child returns at its
			// first check.
			if (this.Children != null)
			{
				for (int i = 0; i < this.Children.Length; i++)
				{
					this.Children[i].Update(elapsedTime, elapsedTimeStart);
				}
			}
		}

		/// <summary>
		/// Must mirror Add: the same layer indices and the same rule for atlased floor tiles.
		/// Because Add may have placed the object in any node, nodes with children search their
		/// own layers and then pass removal on to every child.
		/// </summary>
		public void Remove(MapobjectPresentator presentator)
		{
			// List.Remove does nothing when the item is absent, so searching nodes that never held
			// the object does no harm. Projectiles (no MapObject tag) are removed only from this
			// node's Effects list and not passed on, matching Add, which keeps them in the node it
			// is called on.
			MapObject mapObject = presentator.Tag as MapObject;
			if (mapObject == null)
			{
				this.DrawLayers[(int)MapLayerId.Effects].Remove(presentator);
			}
			else
			{
				// Draw Atlas is where all the tileset images go (atlasing improves performance slightly)
				if (mapObject.Layer == MapLayerId.Floor && mapObject.AtlasImage != null)
				{

					this.DrawLayers[(int)MapLayerId.FloorAtlas].Remove(presentator);
				}
				else
				{
					this.DrawLayers[(int)mapObject.Layer].Remove(presentator);
				}

				// Also remove weapon/shields from their special layers.
				if (mapObject.PrimaryShieldPresentator != null)
				{
					// Weapon and attack sprites are removed only when a shield presentator exists,
					// the same condition Add uses when adding all three.
					this.DrawLayers[(int)MapLayerId.Shields].Remove(mapObject.PrimaryShieldPresentator);
					this.DrawLayers[(int)MapLayerId.Weapons].Remove(mapObject.PrimaryWeaponPresentator);
					this.DrawLayers[(int)MapLayerId.Weapons].Remove(mapObject.PrimaryWeaponAttackPresentator);
				}

				// Also remove spell icons
				if (mapObject.SpellIconPresentators != null)
				{
					for (int i = 0; i < mapObject.SpellIconPresentators.Length; i++)
					{
						this.DrawLayers[(int)MapLayerId.Effects].Remove(mapObject.SpellIconPresentators[i]);
					}
				}
				// Also remove health bars
				if (mapObject.HealthBarPresentators != null)
				{
					for (int i = 0; i < mapObject.HealthBarPresentators.Length; i++)
					{
						this.DrawLayers[(int)MapLayerId.Healthbars].Remove(mapObject.HealthBarPresentators[i]);
					}
				}
			}
			// Map objects are searched for in every child, so a removal visits the whole subtree
			// below this node.
			if (mapObject != null && this.Children != null)
			{
				for (int i = 0; i < this.Children.Length; i++)
				{
					this.Children[i].Remove(presentator);	
				}
			}
		}

		/// <summary>
		/// Places a presentator into the deepest node whose region fully contains its map object,
		/// or into this node when no child does, together with the object's weapon, shield, spell
		/// icon and health bar presentators.
		/// </summary>
		public void Add(MapobjectPresentator presentator)
		{
			bool cantBeDividedAnyFurther = false;

			MapObject mapObject = presentator.Tag as MapObject;

			// Handle projectiles as a special case.
			if (mapObject == null)
			{
				// DrawLayerRef records the list the presentator was put in.
				this.DrawLayers[(int)MapLayerId.Effects].Add(presentator);
				presentator.DrawLayerRef = this.DrawLayers[(int)MapLayerId.Effects];
				return;
			}

			// Characters never descend, so they stay in the node Add was called on; leaves also
			// stop here.
			if (this.Children == null || mapObject.Type == MapObjectType.Character)
			{
				cantBeDividedAnyFurther = true;
			}
			else
			{
				// On each axis the extent uses RenderSize where it is positive and Size otherwise,
				// so an object drawn larger than its footprint is placed by its drawn area.
				int mapObjectWidth = mapObject.Size.X;
				int mapObjectHeight = mapObject.Size.Y;
				if (mapObject.RenderSize.X > 0)
				{
					mapObjectWidth = mapObject.RenderSize.X;
				}
				if (mapObject.RenderSize.Y > 0)
				{
					mapObjectHeight = mapObject.RenderSize.Y;
				}
				int mapObjectPositionX = mapObject.Position.X;
				int mapObjectPositionY = mapObject.Position.Y;
				int mapObjectEndPositionX = mapObject.Position.X + mapObjectWidth;
				int mapObjectEndPositionY = mapObject.Position.Y + mapObjectHeight;

				bool fallsIntoChild = false;
				for (int i = 0; i < this.Children.Length; i++)
				{
					// The end is treated as exclusive. In a child at X 0 with Width 4, an object
					// at X 3 with width 1 ends at 4 and fits, while width 2 ends at 5 and stays in
					// this node. Objects that straddle a child boundary therefore stay in the
					// parent.
					if (mapObjectPositionX >= this.Children[i].X && mapObjectPositionY >= this.Children[i].Y &&
						mapObjectEndPositionX <= this.Children[i].X + this.Children[i].Width && mapObjectEndPositionY <= this.Children[i].Y + this.Children[i].Height)
					{
						fallsIntoChild = true;
						this.Children[i].Add(presentator);
						break;
					}
				}

				// Unless the node is 2x2 at minimum, it won't be able to divide between smaller chunks,
				// so just flag this as the last time.

				if (!fallsIntoChild)
				{
					cantBeDividedAnyFurther = true;
				}
			}
			if (cantBeDividedAnyFurther)
			{
				// Draw Atlas is where tilesets are put (which improves performance)
				if (mapObject.Layer == MapLayerId.Floor && mapObject.AtlasImage != null)
				{
					// Atlased floor tiles go in FloorAtlas, the same rule Remove applies.
					presentator.DrawLayerRef = this.DrawLayers[(int)MapLayerId.FloorAtlas];
				
				}
				else
				{
					presentator.DrawLayerRef = this.DrawLayers[(int)mapObject.Layer];
				}
				
				presentator.DrawLayerRef.Add(presentator);

				// Also add weapon/shields in their special layers.
				if (mapObject.PrimaryShieldPresentator != null)
				{
					// Attachments go into the same node as their owner, in the Shields, Weapons,
					// Effects and Healthbars lists.
					this.DrawLayers[(int)MapLayerId.Shields].Add(mapObject.PrimaryShieldPresentator);
					this.DrawLayers[(int)MapLayerId.Weapons].Add(mapObject.PrimaryWeaponPresentator);
					this.DrawLayers[(int)MapLayerId.Weapons].Add(mapObject.PrimaryWeaponAttackPresentator);
					mapObject.PrimaryShieldPresentator.DrawLayerRef = this.DrawLayers[(int)MapLayerId.Shields];
					mapObject.PrimaryWeaponPresentator.DrawLayerRef = this.DrawLayers[(int)MapLayerId.Weapons];
					mapObject.PrimaryWeaponAttackPresentator.DrawLayerRef = this.DrawLayers[(int)MapLayerId.Weapons];
				}

				// Also add spell icons at this stage if visible
				if (mapObject.SpellIconPresentators != null)
				{
					for (int i = 0; i < mapObject.SpellIconPresentators.Length; i++)
					{
						this.DrawLayers[(int)MapLayerId.Effects].Add(mapObject.SpellIconPresentators[i]);
						mapObject.SpellIconPresentators[i].DrawLayerRef = this.DrawLayers[(int)MapLayerId.Effects];
					}
				}
				// Also add health bars at this stage
				if (mapObject.HealthBarPresentators != null)
				{
					for (int i = 0; i < mapObject.HealthBarPresentators.Length; i++)
					{
						this.DrawLayers[(int)MapLayerId.Healthbars].Add(mapObject.HealthBarPresentators[i]);
						// DrawLayerRef points at the Effects layer while the bar itself was added to
						// Healthbars. Code that removes items through DrawLayerRef would miss these bars.
						mapObject.HealthBarPresentators[i].DrawLayerRef = this.DrawLayers[(int)MapLayerId.Effects];
					}
				}
			}
		}

	}
}
