/*
 * Holds a map object together with its own newly created SmoothSinusAnimator and an integer Cycle
 * count.
 */
using System.Windows;
using System.Windows.Controls;
using CyroRix;

namespace DarkQuestSilverlight.Controls
{
	public class AlphaSignalData
	{
		public MapObject MapObject;
		public SmoothSinusAnimator Animator = new SmoothSinusAnimator();
		public int Cycle;
	}
}
