/*
 * An empty base type; TextBlock tests whether UIElement.Effect holds one.
 */
namespace System.Windows.Media.Effects {
    public abstract class Effect {

    }
}
