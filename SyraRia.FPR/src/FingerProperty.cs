using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace SyraRia.FPR
{
    /// <summary>
    /// Values of the attached FingerProperty.EnrollStatus.
    /// </summary>
    public static class FingerEnrollStatusType
    {
        public const int noFingerDetected = 0;
        public const int security = 1;
        public const int reenroll = 2;
    }

    /// <summary>
    /// Values of the attached FingerProperty.ShowStyle.
    /// </summary>
    public static class FingerShowStyle
    {
        public const int normal = 0;
        public const int focused = 1;
    }

    /// <summary>
    /// Attached properties of a finger's button on the hand: its enroll status (the fill) and
    /// its show style (the focus frame).
    /// </summary>
    public static class FingerProperty
    {
        public static readonly DependencyProperty EnrollStatusProperty = DependencyProperty.RegisterAttached(
            "EnrollStatus", typeof(int), typeof(FingerProperty),
            new FrameworkPropertyMetadata(FingerEnrollStatusType.noFingerDetected, OnEnrollStatusChanged));

        public static readonly DependencyProperty ShowStyleProperty = DependencyProperty.RegisterAttached(
            "ShowStyle", typeof(int), typeof(FingerProperty),
            new FrameworkPropertyMetadata(FingerShowStyle.normal, OnShowStyleChanged));

        public static void SetEnrollStatus(DependencyObject element, int value)
        {
            element.SetValue(EnrollStatusProperty, value);
        }

        public static int GetShowStyle(DependencyObject element)
        {
            return (int)element.GetValue(ShowStyleProperty);
        }

        public static void SetShowStyle(DependencyObject element, int value)
        {
            element.SetValue(ShowStyleProperty, value);
        }

        /// <summary>
        /// An enrolled finger is green, one offered for re-enrollment or deletion orange, any
        /// other keeps its default look.
        /// </summary>
        private static void OnEnrollStatusChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Control control = d as Control;
            if (control == null)
            {
                return;
            }
            switch ((int)e.NewValue)
            {
                case FingerEnrollStatusType.security:
                    control.Background = Brushes.LightGreen;
                    break;
                case FingerEnrollStatusType.reenroll:
                    control.Background = Brushes.Orange;
                    break;
                default:
                    control.ClearValue(Control.BackgroundProperty);
                    break;
            }
        }

        private static void OnShowStyleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Control control = d as Control;
            if (control != null)
            {
                control.BorderThickness = new Thickness((int)e.NewValue == FingerShowStyle.focused ? 3 : 1);
            }
        }
    }
}
