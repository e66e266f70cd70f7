/*
 * A numeric spin control whose Value, Maximum and Minimum are dependency properties. The text box
 * m_Number shows Value, and the up and down buttons step it by one within the bounds. Every change
 * to Value runs OnValueStatusChanged, which writes the number into the text box and raises the
 * bubbling ValueChanged event. Typed text comes back through m_Number_TextChanged, which parses
 * and clamps it before storing it, so typing and clicking end in the same property-change path. On
 * Loaded the text is drawn once so that the starting Value appears.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using SyraRia.TBAUtilities;

namespace SyraRia.FPR
{
    /// <summary>
    /// Interaction logic for SpinButton.xaml
    /// </summary>
    public partial class SpinButton : UserControl
    {

        /// <summary>
        /// This is registered as attached under the name "Value" but is read through the instance
        /// wrapper below. Because no default is given, it starts at 0.
        /// </summary>
        public static readonly DependencyProperty ValueStatus = DependencyProperty.RegisterAttached("Value",
        typeof(int),
        typeof(SpinButton),
        new FrameworkPropertyMetadata(OnValueStatusChanged));

        public int Value
        {
            get
            {
                return (int)GetValue(ValueStatus);
            }
            set
            {
                SetValue(ValueStatus, value);
            }
        }

        public static void OnValueStatusChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            ((SpinButton)obj).OnValueChanged((int)args.NewValue);
            
            // The text box is updated before the event is raised, so ValueChanged handlers already
            // see the new text. For example, a change from 4 to 5 raises OldValue 4 and NewValue
            // 5.
            RoutedPropertyChangedEventArgs<int> e = new RoutedPropertyChangedEventArgs<int>((int)args.OldValue,
                                                                                            (int)args.NewValue,
                                                                                            SpinButton.ValueChangedEvent);
            ((SpinButton)obj).OnValueChanged(e);
        }

        /// <summary>
        /// With no default given, Maximum and Minimum both start at 0. Until they are set, the text
        /// handler clamps any typed number to 0.
        /// </summary>
        public static readonly DependencyProperty MaximumNum = DependencyProperty.RegisterAttached("Maximum",
            typeof(int),
            typeof(SpinButton),
            new FrameworkPropertyMetadata(OnMaximumNumChanged));

        public int Maximum
        {
            get
            {
                return (int)GetValue(MaximumNum);
            }
            set
            {
                SetValue(MaximumNum, value);
            }
        }

        /// <summary>
        /// This writes the current Value into the text box, or the new Maximum when Value is above
        /// it; the text handler then stores it, so only a Value above the new Maximum moves to it.
        /// </summary>
        public static void OnMaximumNumChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            ((SpinButton)obj).OnValueChanged(Math.Min(((SpinButton)obj).Value, (int)args.NewValue));
        }

        public static readonly DependencyProperty MinimumNum = DependencyProperty.RegisterAttached("Minimum",
    typeof(int),
    typeof(SpinButton),
    new FrameworkPropertyMetadata(OnMinimumNumChanged));

        public int Minimum
        {
            get
            {
                return (int)GetValue(MinimumNum);
            }
            set
            {
                SetValue(MinimumNum, value);
            }
        }

        /// <summary>
        /// Unlike a Maximum change, a Minimum change leaves both the text and Value as they are.
        /// </summary>
        public static void OnMinimumNumChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
        }

        /// <summary>
        /// Because the event bubbles, a parent element can handle ValueChanged from any SpinButton
        /// inside it.
        /// </summary>
        public static readonly RoutedEvent ValueChangedEvent = EventManager.RegisterRoutedEvent("ValueChanged",
            RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<int>), typeof(SpinButton));

        public event RoutedPropertyChangedEventHandler<int> ValueChanged
        { add { AddHandler(ValueChangedEvent, value); } remove { RemoveHandler(ValueChangedEvent, value); } }


        public SpinButton()
        {
            InitializeComponent();

            this.Loaded += (e, i) => SpinButton_Loaded();
        }

        private void SpinButton_Loaded()
        {
            // An exception from the first redraw is swallowed, so loading goes on and the text box
            // is left as it was.
            try
            {
                this.OnValueChanged(Value);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// This only writes the text. TextChanged then parses it back and stores it, and an
        /// unchanged Value raises no further property change, so the loop stops there. The caret is
        /// moved to the end so that typing continues after the digits.
        /// </summary>
        protected virtual void OnValueChanged(int value)
        {
            m_Number.Text = value.ToString();
            m_Number.CaretIndex = m_Number.Text.Length;
        }

        private void OnValueChanged(RoutedPropertyChangedEventArgs<int> e)
        {
            RaiseEvent(e);
        }

        private void m_Number_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox textbox = (TextBox)sender;
            // Replacing out-of-range text fires TextChanged again, and that second pass stores the
            // bound. For example, with Maximum 10, typing 15 rewrites the text to 10, and the next
            // pass sets Value to 10.
            try
            {
                int value = int.Parse(textbox.Text);
                if (value > Maximum)
                {
                    textbox.Text = Maximum.ToString();
                    textbox.CaretIndex = textbox.Text.Length;
                }
                else if (value < Minimum)
                {
                    textbox.Text = Minimum.ToString();
                    textbox.CaretIndex = textbox.Text.Length;
                }
                else
                {
                    Value = value;
                }
            }
            catch
            {
                // Any parse failure, such as empty text, letters or a number beyond the int range,
                // resets the text to Minimum, and the following pass stores it.
                textbox.Text = Minimum.ToString();
                textbox.CaretIndex = textbox.Text.Length;
            }
        }

        private void btnUp_Click(object sender, RoutedEventArgs e)
        {
            int value = Value + 1;
            // Only Maximum is checked here. At Maximum the result equals Value, so no change or
            // event follows.
            if (value > Maximum)
            {
                value = Maximum;
            }
            Value = value;
        }

        private void btnDown_Click(object sender, RoutedEventArgs e)
        {
            int value = Value - 1;
            // Only Minimum is checked here. At Minimum the result equals Value, so no change or
            // event follows.
            if (value < Minimum)
            {
                value = Minimum;
            }
            Value = value;
        }
    }
}
