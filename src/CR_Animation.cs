/*
 * Starts WPF property animations with an exponential ease-out as the default easing and an
 * optional callback when they finish. RunDoubleAnimation, the shown public entry point, forwards
 * its arguments to the private Animation method. Animation picks a branch by the runtime type of a
 * template object. It builds a DoubleAnimation or ColorAnimation lasting the given number of
 * seconds, requests 60 frames per second, and starts it on the target element.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace Launcher
{
    public class CR_Animation
    {
        /// <summary>
        /// Starts fast and slows toward the end; used whenever a caller passes no easing function.
        /// </summary>
        public IEasingFunction GetDefaultEasingFunction()
        {
            return new ExponentialEase() { EasingMode = EasingMode.EaseOut };
        }

        /// <summary>
        /// AnimType is only checked for its type and its own settings are ignored; any type other
        /// than DoubleAnimation or ColorAnimation does nothing. In the double branch, from and to
        /// are unboxed with (double), so a boxed int would throw InvalidCastException.
        /// </summary>
        private void Animation(Object AnimType, Object Element, Object from, Object to, DependencyProperty prop, double time, IEasingFunction easingFunction = null, Func func = null)
        {
            if (easingFunction == null)
                easingFunction = GetDefaultEasingFunction();

            if (AnimType is DoubleAnimation)
            {
                DoubleAnimation anim = new DoubleAnimation
                {
                    From = (double)from,
                    To = (double)to,
                    Duration = TimeSpan.FromSeconds(time),
                    EasingFunction = easingFunction
                };
                Timeline.SetDesiredFrameRate(anim, 60);
                // Completed is wired before BeginAnimation so the callback fires once the
                // animation finishes.
                anim.Completed += new EventHandler(delegate (object o, EventArgs a)
                {
                    if (func != null) func();
                });
                if (Element is UIElement)
                {
                    ((UIElement)Element).BeginAnimation(prop, anim);
                }
                else
                {
                    // Targets that are not UIElements, such as brushes, are cast to Animatable; a
                    // failed cast is reported in a message box rather than thrown.
                    try
                    {
                        ((Animatable)Element).BeginAnimation(prop, anim);
                    }
                    catch(Exception e)
                    {
                        MessageBox.Show($"Unknown object type.\n\n{e}", "Animation", System.Windows.MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
            }
            else if (AnimType is ColorAnimation)
            {
                // A color endpoint may be a string parsed by ColorConverter, such as "#FF0000" or
                // "Red", or a Color; anything else falls back to a default Color.
                Color _from = new Color();
                if (from is string)
                    _from = (Color)(ColorConverter.ConvertFromString((string)from));
                else if (from is Color)
                    _from = (Color)from;
                else
                    _from = new Color();

                Color _to = new Color();
                if (to is string)
                    _to = (Color)(ColorConverter.ConvertFromString((string)to));
                else if (to is Color)
                    _to = (Color)to;
                else
                    _to = new Color();

                ColorAnimation anim = new ColorAnimation
                {
                    From = _from,
                    To = _to,
                    Duration = TimeSpan.FromSeconds(time),
                    EasingFunction = easingFunction
                };
                Timeline.SetDesiredFrameRate(anim, 60);
                anim.Completed += new EventHandler(delegate (object o, EventArgs a)
                {
                    if (func != null) func();
                });
                if (Element is UIElement)
                {
                    ((UIElement)Element).BeginAnimation(prop, anim);
                }
                else
                {
                    try
                    {
                        ((Animatable)Element).BeginAnimation(prop, anim);
                    }
                    catch(Exception e)
                    {
                        MessageBox.Show($"Unknown object type.\n\n{e}", "Animation", System.Windows.MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
            }
        }

        /// <summary>
        /// time is in seconds, so 0.5 gives a 500 ms animation.
        /// </summary>
        public void RunDoubleAnimation(UIElement Element, double from, double to, DependencyProperty prop, double time, IEasingFunction easingFunction = null, Func func = null)
        {
            Animation(new DoubleAnimation(), Element, from, to, prop, time, easingFunction, func);
        }

        /// <summary>
        /// Parameterless callback type for the completion hook.
        /// </summary>
        public delegate void Func();
    }
}
