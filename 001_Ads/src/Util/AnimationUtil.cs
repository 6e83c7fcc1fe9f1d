/*
 * Animates one property of an element to a value over msec milliseconds with a Storyboard, then
 * calls callback. translateY animates the element's TranslateTransform, localOffsetY and RotationY
 * its PlaneProjection; the view gives the element these.
 */
using System;
using System.Windows;
using System.Windows.Media.Animation;

namespace Ads.Util
{
    public class AnimationUtil
    {
        public static void opacity(UIElement item, double to, double msec, Action<object, EventArgs> callback = null)
        {
            Begin(item, "Opacity", to, msec, callback);
        }

        public static void height(FrameworkElement item, double to, double msec, Action<object, EventArgs> callback = null)
        {
            Begin(item, "Height", to, msec, callback);
        }

        public static void translateY(UIElement item, double to, double msec, Action<object, EventArgs> callback = null)
        {
            // The path "Y" is resolved on the element's RenderTransform, so that transform must
            // have a Y property, such as a TranslateTransform.
            Begin(item.RenderTransform, "Y", to, msec, callback);
        }

        public static void localOffsetY(UIElement item, double to, double msec, Action<object, EventArgs> callback = null)
        {
            // Targets the element's Projection rather than the element, so it needs a
            // PlaneProjection, which has LocalOffsetY; RotationY below works the same way.
            Begin(item.Projection, "LocalOffsetY", to, msec, callback);
        }

        public static void RotationY(UIElement item, double to, double msec, Action<object, EventArgs> callback = null)
        {
            Begin(item.Projection, "RotationY", to, msec, callback);
        }

        static void Begin(DependencyObject target, string property, double to, double msec, Action<object, EventArgs> callback)
        {
            // Only To is set, so the animation runs from the property's current value, and a later
            // call starts from wherever the last one left off.
            DoubleAnimation animation = new DoubleAnimation();
            animation.To = to;
            animation.Duration = new Duration(TimeSpan.FromMilliseconds(msec));
            Storyboard.SetTarget(animation, target);
            Storyboard.SetTargetProperty(animation, new PropertyPath(property));
            Storyboard story = new Storyboard();
            story.Children.Add(animation);
            // The callback gets the Storyboard as sender; without a callback, nothing is told when
            // the animation ends.
            if (callback != null)
            {
                story.Completed += (s, e) => callback(s, e);
            }
            // Begin returns at once, and the property reaches its value after msec, for example
            // 300 for a 0.3 second fade.
            story.Begin();
        }
    }
}
