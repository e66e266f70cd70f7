using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using SyraRia.OAE.Domain;

namespace SyraRia.FPR
{
    /// <summary>
    /// The two hands: ten FingerControls showing which fingers of the session user are enrolled.
    /// A click on an unenrolled finger starts its enrollment in the enrollment view holding the
    /// hand.
    /// </summary>
    public partial class HandControl : UserControl
    {
        private readonly FingerControl[] m_Fingers;
        private EnrollmentPresenter m_Presenter;

        public HandControl()
        {
            InitializeComponent();
            m_Fingers = new FingerControl[] { Finger1, Finger2, Finger3, Finger4, Finger5, Finger6, Finger7, Finger8, Finger9, Finger10 };
            eFingerType[] types = { eFingerType.LeftIndex, eFingerType.LeftMiddle, eFingerType.LeftRing, eFingerType.LeftLittle, eFingerType.LeftThumb,
                eFingerType.RightIndex, eFingerType.RightMiddle, eFingerType.RightRing, eFingerType.RightLittle, eFingerType.RightThumb };
            for (int i = 0; i < m_Fingers.Length; i++)
            {
                FingerControl finger = m_Fingers[i];
                finger.FingerType = (int)types[i];
                finger.lstEnrolledFinger.Click += delegate { OnFingerClick(finger); };
            }
            Loaded += delegate { Sync(eFingerType.AllFingers, true); };
        }

        /// <summary>
        /// Shows the named finger (an eFingerType name; "AllFingers" for every finger) as the
        /// store has it now. A finger whose state did not change keeps its mark, e.g. the
        /// re-enroll mark of an open context menu.
        /// </summary>
        public void ResetEnrollStatus(string strFinger)
        {
            Sync((eFingerType)Enum.Parse(typeof(eFingerType), strFinger), false);
        }

        public void SetFingerEnrolled(int fingerType)
        {
            foreach (FingerControl finger in m_Fingers)
            {
                if (finger.FingerType == fingerType)
                {
                    finger.FingerEnroll = true;
                    finger.Focusable = true;
                }
            }
        }

        public void SetFingerUnEnrolledStatus(int fingerType)
        {
            foreach (FingerControl finger in m_Fingers)
            {
                if (finger.FingerType == fingerType)
                {
                    finger.FingerEnroll = false;
                }
            }
        }

        private void Sync(eFingerType type, bool bForce)
        {
            List<int> enrolled = ApplicationController.Current.GetEnrolledFingers();
            foreach (FingerControl finger in m_Fingers)
            {
                bool bEnrolled = enrolled.Contains(finger.FingerType);
                if ((type == eFingerType.AllFingers || finger.FingerType == (int)type) && (bForce || finger.FingerEnroll != bEnrolled))
                {
                    finger.FingerEnroll = bEnrolled;
                }
            }
        }

        /// <summary>
        /// Starts the enrollment of an unenrolled finger unless one is already running.
        /// </summary>
        private void OnFingerClick(FingerControl finger)
        {
            if (finger.FingerEnroll || EnrollmentPresenter.IsInEnrollment)
            {
                return;
            }
            if (m_Presenter == null)
            {
                DependencyObject parent = VisualTreeHelper.GetParent(this);
                while (parent != null && !(parent is IEnrollmentView))
                {
                    parent = VisualTreeHelper.GetParent(parent);
                }
                if (parent == null)
                {
                    return;
                }
                m_Presenter = new EnrollmentPresenter((IEnrollmentView)parent);
            }
            m_Presenter.Enroll((eFingerType)finger.FingerType);
        }
    }
}
