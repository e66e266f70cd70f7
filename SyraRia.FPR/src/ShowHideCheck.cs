using System.Windows;


namespace SyraRia.FPR
{
    /// <summary>
    /// Holds a visibility pair for a checked and unchecked state. By default checked is hidden and
    /// unchecked is visible.
    /// </summary>
    public class ShowHideCheck
    {
        private Visibility unChecked;
        private Visibility Checked;

        /// <summary>
        /// Property used to set and return unchecked visibility
        /// </summary>
        public Visibility unCheckedVisibility
        {
            set
            {
                this.unChecked = value;
            }
            get
            {
                return this.unChecked;
            }
        }

        /// <summary>
        /// Property used to set and return Checked visibility.
        /// </summary>
        public Visibility CheckedVisibility
        {
            set
            {
                this.Checked = value;
            }
            get
            {
                return this.Checked;
            }
        }

        /// <summary>
        /// Sets Checked and unchecked Visiblity Property
        /// </summary>
        public ShowHideCheck()
        {
            this.Checked = Visibility.Hidden;
            this.unChecked = Visibility.Visible;
        }

        /// <summary>
        /// Property to Return Checked and unchecked Visibility
        /// </summary>
        public ShowHideCheck GetCheckVisibility()
        {
            // Returns the same instance, not a copy, so changes through the result affect this
            // object.
            return this;
        }

    }
}
