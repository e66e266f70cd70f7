/*
 * Code-behind for a WPF user control that runs the fingerprint enrollment screen. The screen has a
 * hand of ten finger controls, a three-slot swipe progress row of labels and check marks, a
 * feedback text block, and select-finger and continue buttons. The enrollment logic drives it
 * through the IEnrollmentView methods in swipe order: first, second and third swipe, then success
 * or failure. Each of these updates the progress row and saves the current progress text.
 * Per-finger mouse enter and leave handlers swap txtUserFeedback to a hover message and back,
 * restoring either strUserFeedback or the saved progress text. The static FingerControl menu event
 * replays those same handlers. Loaded attaches all finger handlers and Unloaded detaches them and
 * aborts enrollment, with b_EnrollmentPanelLoaded keeping the two strictly paired.
 */
namespace SyraRia.FPR
{
	using System;
	using System.Collections.Generic;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Threading;
	using System.IO;
	using System.Text;
	using System.Timers;
	using SyraRia.OAE.Domain;
	using SyraRia.OAE;
	using SyraRia.TBAUtilities;
	using Button = System.Windows.Controls.Button;
	using Brushes = System.Windows.Media.Brushes;
	using Path = System.Windows.Shapes.Path;
	using SyraRia.ENRL;
	using System.Windows.Shapes;
	using System.Windows.Media;
	using System.Windows.Media.Animation;
    using Microsoft.Win32;
    using System.Xml.XPath;
    using SyraRia.Icons;
    using NLog;


    public partial class EnrollmentPanel : UserControl, IEnrollmentView
	{
        private delegate void ShowPanelDelegate(Border panel);
        private delegate void ShowPanelFinish(int finger);


		#region Public Variables
		/// <summary>
		/// Per-finger hover flags. FingerNMouseOver sets the flag to true, and FingerNMouseLeave
		/// only restores the feedback text while it is true and then clears it. A false flag on
		/// entry is the first hover, which is the only time strUserFeedback is recaptured. The
		/// context-menu handler sets these flags directly before replaying the matching handler.
		/// </summary>
		public bool b_Finger1Mouseover=false;
		public bool b_Finger2Mouseover=false;
		public bool b_Finger3Mouseover=false;
		public bool b_Finger4Mouseover=false;
		public bool b_Finger5Mouseover = false;
		public bool b_Finger6Mouseover=false;
		public bool b_Finger7Mouseover=false;
		public bool b_Finger8Mouseover=false;
		public bool b_Finger9Mouseover=false;
		public bool b_Finger10Mouseover = false;

		/// <summary>
		/// Guards EnrollmentPanelLoaded and EnrollmentPanelUnloaded so the finger handlers are
		/// attached and detached exactly once per load cycle, even if Loaded or Unloaded fire more
		/// than once.
		/// </summary>
		public bool b_EnrollmentPanelLoaded =false;
		/// <summary>
		/// The text a mouse leave puts back when no finger is being enrolled (m_EnrolledFinger is
		/// 0). It is written by the hover handlers on first entry and by the swipe, success and
		/// failure methods.
		/// </summary>
		public string strUserFeedback = string.Empty;
		#endregion

		#region Public and Private event 
		/// <summary>
		/// Raised by btnCancelSetup_Click with COGUIStatus_Main while a swipe sequence is in
		/// progress. It may have no subscribers, so it is null-checked before the call.
		/// </summary>
		public event GUIStatus m_guiStatus;
		#endregion

		#region Public Property

		/// <summary>
		/// Stores a window reference in m_ParentWindow. Nothing else in this class reads it.
		/// </summary>
		public System.Windows.Window ParentWindow
		{
			get 
			{
				return this.m_ParentWindow;
			}
			set
			{
				this.m_ParentWindow = value;
			}
		}
		#endregion

		#region private variables
		// nbr of first finger that has been enrolled (totally different values)
		public Int32 m_EnrolledFinger;
        /// <summary>
        /// The finger whose control currently holds keyboard focus, or eNone.
        /// FingerIsKeyboardFocusedChanged sets it on focus gain and clears it only when the same
        /// finger loses focus.
        /// </summary>
        private eFingerType m_iFingerKeyBoardFocus;
        /// <summary>
        /// The finger under the mouse. Each MouseOver handler sets it and each MouseLeave handler
        /// resets it to eNone before restyling the hand.
        /// </summary>
        private eFingerType m_iFingerMouseHover;
        /// <summary>
        /// Decides what the select-finger button's click does. It is BtStatus_SelectFinger after
        /// construction and after ResetUserFeedBack, and BtStatus_Cancel once
        /// ShowWaitingForFirstSwipe has started a swipe sequence.
        /// </summary>
        private BTSTATUS m_BtStatus;
			
		/// <summary>
		/// Its Elapsed handler, timer_ElapsedSuccess, sets the feedback text to string 363 and
		/// stops the timer, so it fires once per start.
		/// </summary>
		private System.Timers.Timer timerSuccessEnrl;
		/// <summary>
		/// The dispatcher of the thread that constructed the control.
		/// </summary>
		private Dispatcher m_dispatcher;
		//----
		public ApplicationShell shell;
	    /// <summary>
	    /// Session user and domain filled by GetSessionUser in the constructor and passed to the
	    /// quick-launch cleanup. They stay empty if that lookup throws.
	    /// </summary>
	    private string m_strUserName = "";
	    private string m_strDomainName = "";
        /// <summary>
        /// Stays null if the constructor's try block throws before GetLogger runs, which is why
        /// every Trace call in this class checks it first.
        /// </summary>
        private Logger m_objLogger = null;
        /// <summary>
        /// Last progress text saved by SaveEnrollingTextFeedback during a swipe sequence. It is
        /// null until the first save, and in that case RestoreEnrollingTextFeedback falls back to
        /// string 418.
        /// </summary>
        private string m_lastEnrollingTextFeedback;

		/// <summary>
		/// Builds the XAML tree, looks up the session user and logger, and hooks Loaded/Unloaded to
		/// the attach and detach methods. It also sets the starting button state.
		/// </summary>
		public EnrollmentPanel()
		{
			InitializeComponent();
			try
			{
				// Any exception here is swallowed. The user and domain then stay empty and
				// m_objLogger stays null, and the rest of the constructor still runs.
				CLoginUserUtilities loginUser = new CLoginUserUtilities();
				loginUser.GetSessionUser(ref m_strUserName, ref m_strDomainName);
				m_objLogger = LogManager.GetLogger("SyraRia.FPR.log");
			}
			catch (Exception) { }

			// These anonymous handlers are attached once per instance. The per-finger handlers are
			// instead added and removed in EnrollmentPanelLoaded/EnrollmentPanelUnloaded.
			this.Loaded += delegate { EnrollmentPanelLoaded(); };
			this.Unloaded += delegate { EnrollmentPanelUnloaded(); };

			m_EnrollmentPanelSelectFinger.Focus();
			m_dispatcher = Dispatcher.CurrentDispatcher;
			// Starting state, so that a click on the select-finger button before any swipe takes
			// the SelectFinger branch of btnCancelSetup_Click.
			m_BtStatus = BTSTATUS.BtStatus_SelectFinger;
			// Continue starts enabled only when the controller reports that the user already has
			// an enrollment.
			if (ApplicationController.Current.EnrolledUser)
			{
				btnContinue.IsEnabled = true;
			}
			else
			{
				btnContinue.IsEnabled = false;
			}
		}

		/// <summary>
		/// Returns the progress row to its idle look: all three check marks unchecked and hidden,
		/// labels reset to 1, 2 and 3 and hidden. It also empties strUserFeedback, sets the
		/// feedback to string 361 and sets m_EnrolledFinger to 0. Because m_EnrolledFinger becomes
		/// 0, later mouse leaves show strUserFeedback rather than the saved progress text.
		/// </summary>
		public void ResetFeedText()
		{
			checkMark1.ShowUnchecked();
		    checkMark2.ShowUnchecked();
			checkMark3.ShowUnchecked();

			checkMark1.Visibility = Visibility.Hidden ;// single image
			checkMark2.Visibility = Visibility.Hidden;
			checkMark3.Visibility = Visibility.Hidden;
			
			m_Label1.Content = "1"; 
			m_Label2.Content = "2"; 
			m_Label3.Content = "3"; 


			m_Label1.Visibility = Visibility.Hidden;
			m_Label2.Visibility = Visibility.Hidden;
			m_Label3.Visibility = Visibility.Hidden;

            strUserFeedback = string.Empty;

		    Mui.SetString(txtUserFeedback, 361);
			//use this part for set all EnrollButton status for horizontal management page
			m_EnrolledFinger =0;
			
		}



		private Window m_ParentWindow = null;
        #endregion

		#region public quicknav Command interface method and prople
        /// <summary>
        /// Attaches the hover, leave and keyboard-focus handlers to all ten fingers and the static
        /// menu event, refreshes the toggle tooltip, and runs the quick-launch cleanup. It does
        /// this only once per load cycle, because of the guard flag.
        /// </summary>
        public void EnrollmentPanelLoaded()
		{
            if (!b_EnrollmentPanelLoaded)
            {
                try
                {
                    // Runs before the handlers are attached, so no hover handler sees stale labels
                    // or a non-zero m_EnrolledFinger.
                    ResetFeedText();

                    // add mouse eneter and leave event.
                    Hand.Finger1.MouseEnter += Finger1MouseOver;
                    Hand.Finger2.MouseEnter += Finger2MouseOver;
                    Hand.Finger3.MouseEnter += Finger3MouseOver;
                    Hand.Finger4.MouseEnter += Finger4MouseOver;
                    Hand.Finger5.MouseEnter += Finger5MouseOver;
                    Hand.Finger6.MouseEnter += Finger6MouseOver;
                    Hand.Finger7.MouseEnter += Finger7MouseOver;
                    Hand.Finger8.MouseEnter += Finger8MouseOver;
                    Hand.Finger9.MouseEnter += Finger9MouseOver;
                    Hand.Finger10.MouseEnter += Finger10MouseOver;

                    Hand.Finger1.MouseLeave += Finger1MouseLeave;
                    Hand.Finger2.MouseLeave += Finger2MouseLeave;
                    Hand.Finger3.MouseLeave += Finger3MouseLeave;
                    Hand.Finger4.MouseLeave += Finger4MouseLeave;
                    Hand.Finger5.MouseLeave += Finger5MouseLeave;
                    Hand.Finger6.MouseLeave += Finger6MouseLeave;
                    Hand.Finger7.MouseLeave += Finger7MouseLeave;
                    Hand.Finger8.MouseLeave += Finger8MouseLeave;
                    Hand.Finger9.MouseLeave += Finger9MouseLeave;
                    Hand.Finger10.MouseLeave += Finger10MouseLeave;

                    // new event for focus
                    Hand.Finger1.IsKeyboardFocusWithinChanged += new DependencyPropertyChangedEventHandler(FingerIsKeyboardFocusedChanged);
                    Hand.Finger2.IsKeyboardFocusWithinChanged += new DependencyPropertyChangedEventHandler(FingerIsKeyboardFocusedChanged);
                    Hand.Finger3.IsKeyboardFocusWithinChanged += new DependencyPropertyChangedEventHandler(FingerIsKeyboardFocusedChanged);
                    Hand.Finger4.IsKeyboardFocusWithinChanged += new DependencyPropertyChangedEventHandler(FingerIsKeyboardFocusedChanged);
                    Hand.Finger5.IsKeyboardFocusWithinChanged += new DependencyPropertyChangedEventHandler(FingerIsKeyboardFocusedChanged);
                    Hand.Finger6.IsKeyboardFocusWithinChanged += new DependencyPropertyChangedEventHandler(FingerIsKeyboardFocusedChanged);
                    Hand.Finger7.IsKeyboardFocusWithinChanged += new DependencyPropertyChangedEventHandler(FingerIsKeyboardFocusedChanged);
                    Hand.Finger8.IsKeyboardFocusWithinChanged += new DependencyPropertyChangedEventHandler(FingerIsKeyboardFocusedChanged);
                    Hand.Finger9.IsKeyboardFocusWithinChanged += new DependencyPropertyChangedEventHandler(FingerIsKeyboardFocusedChanged);
                    Hand.Finger10.IsKeyboardFocusWithinChanged += new DependencyPropertyChangedEventHandler(FingerIsKeyboardFocusedChanged);

                    // MenuEvent is static on FingerControl, so any finger's context menu reaches
                    // this panel. That is why EnrollmentPanelUnloaded must remove the handler.
                    FingerControl.MenuEvent += new FingerControl.MenuEventHandle(FingerControl_MenuEvent);
                    
                    setToggleText();
                    // Runs on every load, so quick-launch data for fingers that are no longer
                    // enrolled is dropped each time the panel is shown.
                    RemoveNoEnrolledFingerQLData2QLIcon();
                
                }
                catch (Exception) { }

                // Set even if the try block threw partway, so a partial attach is not retried
                // until the matching unload runs.
                b_EnrollmentPanelLoaded = true;
            }
		}

        /// <summary>
        /// Picks tooltip string 163 when the video toggle is checked and string 646 otherwise. A
        /// null IsChecked takes the else branch.
        /// </summary>
        private void setToggleText()
        {
            if (togglePrefs.IsChecked == true)
            {
                togglePrefs.ToolTip = Mui.GetString(163);
            }
            else
            {
                togglePrefs.ToolTip = Mui.GetString(646);
            }
        }

        /// <summary>
        /// True only when every one of the ten finger controls reports FingerEnroll. The hover
        /// handlers use this to skip their normal feedback logic.
        /// </summary>
        private bool IsAllFingerEnrolled()
        {
            if (Hand.Finger1.FingerEnroll && Hand.Finger2.FingerEnroll &&
            Hand.Finger3.FingerEnroll && Hand.Finger4.FingerEnroll &&
            Hand.Finger5.FingerEnroll && Hand.Finger6.FingerEnroll &&
            Hand.Finger7.FingerEnroll && Hand.Finger8.FingerEnroll &&
            Hand.Finger9.FingerEnroll && Hand.Finger10.FingerEnroll)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// True if any finger's enrolled-list context menu is open. MouseLeave uses it so that
        /// leaving one finger does not overwrite the text while another finger's menu is still
        /// showing.
        /// </summary>
        private bool IsMenuOpened()
        {
            if(Hand.Finger1.lstEnrolledFinger.ContextMenu.IsOpen ||  Hand.Finger2.lstEnrolledFinger.ContextMenu.IsOpen ||
                Hand.Finger3.lstEnrolledFinger.ContextMenu.IsOpen || Hand.Finger4.lstEnrolledFinger.ContextMenu.IsOpen ||
                Hand.Finger5.lstEnrolledFinger.ContextMenu.IsOpen || Hand.Finger6.lstEnrolledFinger.ContextMenu.IsOpen ||
                Hand.Finger7.lstEnrolledFinger.ContextMenu.IsOpen || Hand.Finger8.lstEnrolledFinger.ContextMenu.IsOpen ||
                Hand.Finger9.lstEnrolledFinger.ContextMenu.IsOpen || Hand.Finger10.lstEnrolledFinger.ContextMenu.IsOpen)
            {
                return true;
            }
            return false;
        }
		#endregion

		#region handle mouse hover on finger control event
		/// <summary>
		/// Finger1 is LeftIndex, so the progress text is restored only when m_EnrolledFinger is
		/// LeftIndex. Every FingerNMouseOver does the same for its own finger.
		/// </summary>
		public void Finger1MouseOver(object sender = null, System.Windows.Input.MouseEventArgs e = null)
		{
            // Records the hovered finger and restyles the hand before any early return, so the
            // focus style updates even when every finger is enrolled.
            m_iFingerMouseHover = eFingerType.LeftIndex;
            ChoseFingerControlSetStyleFocused(m_iFingerMouseHover);
            // With all ten fingers enrolled, only strUserFeedback and the flag change.
            // txtUserFeedback is left as it is.
            if (IsAllFingerEnrolled())
            {
                
                strUserFeedback = Mui.GetString(605);
                b_Finger1Mouseover = true;
                return;
            }
            // Only on first entry (flag false) is strUserFeedback recaptured. For example, if the
            // visible text is string 186 it becomes 361. If a finger is being enrolled
            // (m_EnrolledFinger 1 to 10) and strUserFeedback is not 605 or 202, it becomes 418.
            // Otherwise the visible text is copied, unless that text is 605. If strUserFeedback
            // was already 605, it becomes 361.
            if (!b_Finger1Mouseover)
            {
                if (txtUserFeedback.Text == Mui.GetString(186))
                {
                    strUserFeedback = Mui.GetString(361);
                }
                else if (strUserFeedback != Mui.GetString(605))
                {
                    if (strUserFeedback != Mui.GetString(202) && m_EnrolledFinger > 0 && m_EnrolledFinger < 11)
                    {
                        strUserFeedback = Mui.GetString(418);
                    }
                    else if (txtUserFeedback.Text != Mui.GetString(605))
                    {
                        strUserFeedback = txtUserFeedback.Text; // Resolve the issue of: user mouse over finger control of one card reader/no possible finger
                    }
                }
                else
                {
                    strUserFeedback = Mui.GetString(361);
                }
            }
            // Marks the hover as active so that the matching MouseLeave will restore text.
            b_Finger1Mouseover = true;

            // The visible text depends on this finger. An enrolled finger shows 605, the finger
            // being enrolled gets its saved progress text back, and any other finger shows 361.
            if (Hand.Finger1.FingerEnroll)
            {
                txtUserFeedback.Text = Mui.GetString(605);
            }
            else if (m_EnrolledFinger == (int)eFingerType.LeftIndex)
            {
                RestoreEnrollingTextFeedback();
            }
            else
            {
                txtUserFeedback.Text = Mui.GetString(361);
            }
		}

        /// <summary>
        /// Puts back the last progress text saved during the current swipe sequence, or string 418
        /// if nothing has been saved yet.
        /// </summary>
        private void RestoreEnrollingTextFeedback()
        {
            if (m_lastEnrollingTextFeedback == null)
                txtUserFeedback.Text = Mui.GetString(418);
            else
            {
                txtUserFeedback.Text = m_lastEnrollingTextFeedback;
            }
        }

        /// <summary>
        /// Called by each swipe-step method right after it writes txtUserFeedback, so a hover over
        /// another finger can later be undone by RestoreEnrollingTextFeedback.
        /// </summary>
        private void SaveEnrollingTextFeedback(string txtFeedback)
        {
            m_lastEnrollingTextFeedback = txtFeedback;
        }

		/// <summary>
		/// Same steps as Finger1MouseOver, for the LeftMiddle control, b_Finger2Mouseover and
		/// Hand.Finger2.
		/// </summary>
		public void Finger2MouseOver(object sender = null, System.Windows.Input.MouseEventArgs e = null)
		{
            m_iFingerMouseHover = eFingerType.LeftMiddle;
            ChoseFingerControlSetStyleFocused(m_iFingerMouseHover);

            if (IsAllFingerEnrolled())
            {
                strUserFeedback = Mui.GetString(605);
                b_Finger2Mouseover = true;
                return;
            }
            if (!b_Finger2Mouseover)
            {
                if (txtUserFeedback.Text == Mui.GetString(186))
                {
                    strUserFeedback = Mui.GetString(361);
                }
                else if (strUserFeedback != Mui.GetString(605))
                {
                    if (strUserFeedback != Mui.GetString(202) && m_EnrolledFinger > 0 && m_EnrolledFinger < 11)
                    {
                        strUserFeedback = Mui.GetString(418);
                    }
                    else if (txtUserFeedback.Text != Mui.GetString(605))
                    {
                        strUserFeedback = txtUserFeedback.Text; // Resolve the issue of: user mouse over finger control of one card reader/no possible finger
                    }

                }
                else
                {
                    strUserFeedback = Mui.GetString(361);
                }
            }
            b_Finger2Mouseover = true;

            if (Hand.Finger2.FingerEnroll)
            {
                txtUserFeedback.Text = Mui.GetString(605);
            }
            else if (m_EnrolledFinger == (int)eFingerType.LeftMiddle)
            {
                RestoreEnrollingTextFeedback();
            }
            else
            {
                txtUserFeedback.Text = Mui.GetString(361);
            }
		} 
		/// <summary>
		/// Same steps as Finger1MouseOver, for the LeftRing control, b_Finger3Mouseover and
		/// Hand.Finger3.
		/// </summary>
		public void Finger3MouseOver(object sender = null, System.Windows.Input.MouseEventArgs e = null)
		{
            m_iFingerMouseHover = eFingerType.LeftRing;
            ChoseFingerControlSetStyleFocused(m_iFingerMouseHover);

            if (IsAllFingerEnrolled())
            {
                strUserFeedback = Mui.GetString(605);
                b_Finger3Mouseover = true;
                return;
            }
            if (!b_Finger3Mouseover)
            {
                if (txtUserFeedback.Text == Mui.GetString(186))
                {
                    strUserFeedback = Mui.GetString(361);
                }
                else if (strUserFeedback != Mui.GetString(605))
                {
                    if (strUserFeedback != Mui.GetString(202) && m_EnrolledFinger > 0 && m_EnrolledFinger < 11)
                    {
                        strUserFeedback = Mui.GetString(418);
                    }
                    else if (txtUserFeedback.Text != Mui.GetString(605))
                    {
                        strUserFeedback = txtUserFeedback.Text; // Resolve the issue of: user mouse over finger control of one card reader/no possible finger
                    }

                }
                else
                {
                    strUserFeedback = Mui.GetString(361);
                }
            }
            b_Finger3Mouseover = true;

            if (Hand.Finger3.FingerEnroll)
            {
                txtUserFeedback.Text = Mui.GetString(605);
            }
            else if (m_EnrolledFinger == (int)eFingerType.LeftRing)
            {
                RestoreEnrollingTextFeedback();
            }
            else
            {
                txtUserFeedback.Text = Mui.GetString(361);
            }
		}
		/// <summary>
		/// Same steps as Finger1MouseOver, for the LeftLittle control, b_Finger4Mouseover and
		/// Hand.Finger4.
		/// </summary>
		public void Finger4MouseOver(object sender = null, System.Windows.Input.MouseEventArgs e = null)
		{
            m_iFingerMouseHover = eFingerType.LeftLittle;
            ChoseFingerControlSetStyleFocused(m_iFingerMouseHover);

            if (IsAllFingerEnrolled())
            {
                strUserFeedback = Mui.GetString(605);
                b_Finger4Mouseover = true;
                return;
            }
            if (!b_Finger4Mouseover)
            {
                if (txtUserFeedback.Text == Mui.GetString(186))
                {
                    strUserFeedback = Mui.GetString(361);
                }
                else if (strUserFeedback != Mui.GetString(605))
                {
                    if (strUserFeedback != Mui.GetString(202) && m_EnrolledFinger > 0 && m_EnrolledFinger < 11)
                    {
                        strUserFeedback = Mui.GetString(418);
                    }
                    else if (txtUserFeedback.Text != Mui.GetString(605))
                    {
                        strUserFeedback = txtUserFeedback.Text; // Resolve the issue of: user mouse over finger control of one card reader/no possible finger
                    }
                   
                }
                else
                {
                    strUserFeedback = Mui.GetString(361);
                }
            }
            b_Finger4Mouseover = true;

            if (Hand.Finger4.FingerEnroll)
            {
                txtUserFeedback.Text = Mui.GetString(605);
            }
            else if (m_EnrolledFinger == (int)eFingerType.LeftLittle)
            {
                RestoreEnrollingTextFeedback();
            }
            else
            {
                txtUserFeedback.Text = Mui.GetString(361);
            }
        }
		/// <summary>
		/// Same steps as Finger1MouseOver, for the LeftThumb control, b_Finger5Mouseover and
		/// Hand.Finger5.
		/// </summary>
		public void Finger5MouseOver(object sender = null, System.Windows.Input.MouseEventArgs e = null)
		{
            m_iFingerMouseHover = eFingerType.LeftThumb;
            ChoseFingerControlSetStyleFocused(m_iFingerMouseHover);
            if (IsAllFingerEnrolled())
            {
                strUserFeedback = Mui.GetString(605);
                b_Finger5Mouseover = true;
                return;
            }
            if (!b_Finger5Mouseover)
            {
                if (txtUserFeedback.Text == Mui.GetString(186))
                {
                    strUserFeedback = Mui.GetString(361);
                }
                else if (strUserFeedback != Mui.GetString(605))
                {
                    if (strUserFeedback != Mui.GetString(202) && m_EnrolledFinger > 0 && m_EnrolledFinger < 11)
                    {
                        strUserFeedback = Mui.GetString(418);
                    }
                    else if (txtUserFeedback.Text != Mui.GetString(605))
                    {
                        strUserFeedback = txtUserFeedback.Text; // Resolve the issue of: user mouse over finger control of one card reader/no possible finger
                    }
                    
                }
                else
                {
                    strUserFeedback = Mui.GetString(361);
                }
            }
            b_Finger5Mouseover = true;

            if (Hand.Finger5.FingerEnroll)
            {
                txtUserFeedback.Text = Mui.GetString(605);
            }
            else if (m_EnrolledFinger == (int)eFingerType.LeftThumb)
            {
                RestoreEnrollingTextFeedback();
            }
            else
            {
                txtUserFeedback.Text = Mui.GetString(361);
            }
		}
		/// <summary>
		/// Same steps as Finger1MouseOver, for the RightIndex control, b_Finger6Mouseover and
		/// Hand.Finger6.
		/// </summary>
		public void Finger6MouseOver(object sender = null, System.Windows.Input.MouseEventArgs e = null)
		{
            m_iFingerMouseHover = eFingerType.RightIndex;
            ChoseFingerControlSetStyleFocused(m_iFingerMouseHover);

            if (IsAllFingerEnrolled())
            {
                strUserFeedback = Mui.GetString(605);
                b_Finger6Mouseover = true;
                return;
            }
            if (!b_Finger6Mouseover)
            {
                if (txtUserFeedback.Text == Mui.GetString(186))
                {
                    strUserFeedback = Mui.GetString(361);
                }
                else if (strUserFeedback != Mui.GetString(605))
                {
                    if (strUserFeedback != Mui.GetString(202) && m_EnrolledFinger > 0 && m_EnrolledFinger < 11)
                    {
                        strUserFeedback = Mui.GetString(418);
                    }
                    else if (txtUserFeedback.Text != Mui.GetString(605))
                    {
                        strUserFeedback = txtUserFeedback.Text; // Resolve the issue of: user mouse over finger control of one card reader/no possible finger
                    }

                }
                else
                {
                    strUserFeedback = Mui.GetString(361);
                }
            }
            b_Finger6Mouseover = true;

            if (Hand.Finger6.FingerEnroll)
            {
                txtUserFeedback.Text = Mui.GetString(605);
            }
            else if (m_EnrolledFinger == (int)eFingerType.RightIndex)
            {
                RestoreEnrollingTextFeedback();
            }
            else
            {
                txtUserFeedback.Text = Mui.GetString(361);
            }
		}
		/// <summary>
		/// Same steps as Finger1MouseOver, for the RightMiddle control, b_Finger7Mouseover and
		/// Hand.Finger7.
		/// </summary>
		public void Finger7MouseOver(object sender = null, System.Windows.Input.MouseEventArgs e = null)
		{
            m_iFingerMouseHover = eFingerType.RightMiddle;
            ChoseFingerControlSetStyleFocused(m_iFingerMouseHover);
            if (IsAllFingerEnrolled())
            {
                strUserFeedback = Mui.GetString(605);
                b_Finger7Mouseover = true;
                return;
            }
            if (!b_Finger7Mouseover)
            {
                if (txtUserFeedback.Text == Mui.GetString(186))
                {
                    strUserFeedback = Mui.GetString(361);
                }
                else if (strUserFeedback != Mui.GetString(605))
                {
                    if (strUserFeedback != Mui.GetString(202) && m_EnrolledFinger > 0 && m_EnrolledFinger < 11)
                    {
                        strUserFeedback = Mui.GetString(418);
                    }
                    else if (txtUserFeedback.Text != Mui.GetString(605))
                    {
                        strUserFeedback = txtUserFeedback.Text; // Resolve the issue of: user mouse over finger control of one card reader/no possible finger
                    }

                }
                else
                {
                    strUserFeedback = Mui.GetString(361);
                }
            }
            b_Finger7Mouseover = true;


            if (Hand.Finger7.FingerEnroll)
            {
                txtUserFeedback.Text = Mui.GetString(605);
            }
            else if (m_EnrolledFinger == (int)eFingerType.RightMiddle)
            {
                RestoreEnrollingTextFeedback();
            }
            else
            {
                txtUserFeedback.Text = Mui.GetString(361);
            }
		}
		/// <summary>
		/// Same steps as Finger1MouseOver, for the RightRing control, b_Finger8Mouseover and
		/// Hand.Finger8.
		/// </summary>
		public void Finger8MouseOver(object sender = null, System.Windows.Input.MouseEventArgs e = null)
		{
            m_iFingerMouseHover = eFingerType.RightRing;
            ChoseFingerControlSetStyleFocused(m_iFingerMouseHover);

            if (IsAllFingerEnrolled())
            {
                strUserFeedback = Mui.GetString(605);
                b_Finger8Mouseover = true;
                return;
            }
            if (!b_Finger8Mouseover)
            {
                if (txtUserFeedback.Text == Mui.GetString(186))
                {
                    strUserFeedback = Mui.GetString(361);
                }
                else if (strUserFeedback != Mui.GetString(605))
                {
                    if (strUserFeedback != Mui.GetString(202) && m_EnrolledFinger > 0 && m_EnrolledFinger < 11)
                    {
                        strUserFeedback = Mui.GetString(418);
                    }
                    else if (txtUserFeedback.Text != Mui.GetString(605))
                    {
                        strUserFeedback = txtUserFeedback.Text; // Resolve the issue of: user mouse over finger control of one card reader/no possible finger
                    }

                }
                else
                {
                    strUserFeedback = Mui.GetString(361);
                }
            }
            b_Finger8Mouseover = true;

            if (Hand.Finger8.FingerEnroll)
            {
                txtUserFeedback.Text = Mui.GetString(605);
            }
            else if (m_EnrolledFinger == (int)eFingerType.RightRing)
            {
                RestoreEnrollingTextFeedback();
            }
            else
            {
                txtUserFeedback.Text = Mui.GetString(361);
            }
		}
		/// <summary>
		/// Same steps as Finger1MouseOver, for the RightLittle control, b_Finger9Mouseover and
		/// Hand.Finger9.
		/// </summary>
		public void Finger9MouseOver(object sender = null, System.Windows.Input.MouseEventArgs e = null)
		{
            m_iFingerMouseHover = eFingerType.RightLittle;
            ChoseFingerControlSetStyleFocused(m_iFingerMouseHover);

            if (IsAllFingerEnrolled())
            {
                strUserFeedback = Mui.GetString(605);
                b_Finger9Mouseover = true;
                return;
            }
            if (!b_Finger9Mouseover)
            {
                if (txtUserFeedback.Text == Mui.GetString(186))
                {
                    strUserFeedback = Mui.GetString(361);
                }
                else if (strUserFeedback != Mui.GetString(605))
                {
                    if (strUserFeedback != Mui.GetString(202) && m_EnrolledFinger > 0 && m_EnrolledFinger < 11)
                    {
                        strUserFeedback = Mui.GetString(418);
                    }
                    else if (txtUserFeedback.Text != Mui.GetString(605))
                    {
                        strUserFeedback = txtUserFeedback.Text; // Resolve the issue of: user mouse over finger control of one card reader/no possible finger
                    }

                }
                else
                {
                    strUserFeedback = Mui.GetString(361);
                }
            }
            b_Finger9Mouseover = true;

            if (Hand.Finger9.FingerEnroll)
            {
                txtUserFeedback.Text = Mui.GetString(605);
            }
            else if (m_EnrolledFinger == (int)eFingerType.RightLittle)
            {
                RestoreEnrollingTextFeedback();
            }
            else
            {
                txtUserFeedback.Text = Mui.GetString(361);
            }
		}
		/// <summary>
		/// Same steps as Finger1MouseOver, for the RightThumb control, b_Finger10Mouseover and
		/// Hand.Finger10.
		/// </summary>
		public void Finger10MouseOver(object sender = null, System.Windows.Input.MouseEventArgs e = null)
		{
            m_iFingerMouseHover = eFingerType.RightThumb;
            ChoseFingerControlSetStyleFocused(m_iFingerMouseHover);
            if (IsAllFingerEnrolled())
            {
                strUserFeedback = Mui.GetString(605);
                b_Finger10Mouseover = true;
                return;
            }
            if (!b_Finger10Mouseover)
            {
                if (txtUserFeedback.Text == Mui.GetString(186))
                {
                    strUserFeedback = Mui.GetString(361);
                }
                else if (strUserFeedback != Mui.GetString(605))
                {
                    if (strUserFeedback != Mui.GetString(202) && m_EnrolledFinger > 0 && m_EnrolledFinger < 11)
                    {
                        strUserFeedback = Mui.GetString(418);
                    }
                    else if (txtUserFeedback.Text != Mui.GetString(605))
                    {
                        strUserFeedback = txtUserFeedback.Text; // Resolve the issue of: user mouse over finger control of one card reader/no possible finger
                    }

                }
                else
                {
                    strUserFeedback = Mui.GetString(361);
                }
            }
            b_Finger10Mouseover = true;

            if (Hand.Finger10.FingerEnroll)
            {
                txtUserFeedback.Text = Mui.GetString(605);
            }
            else if (m_EnrolledFinger == (int)eFingerType.RightThumb)
            {
                RestoreEnrollingTextFeedback();
            }
            else
            {
                txtUserFeedback.Text = Mui.GetString(361);
            }
		}

		#region handle mouse leave on finger control event
		/// <summary>
		/// Undoes the hover text for LeftIndex. It passes eNone to the styling method, which then
		/// sets each control's style by comparing its FingerType with eNone.
		/// </summary>
		public void Finger1MouseLeave(object sender = null, System.Windows.Input.MouseEventArgs e = null)
		{
            m_iFingerMouseHover = eFingerType.eNone;
            ChoseFingerControlSetStyleFocused(m_iFingerMouseHover);
            // While this finger's own context menu is open, leaving it keeps string 605 on screen
            // instead of restoring the earlier text.
            if (!Hand.Finger1.lstEnrolledFinger.ContextMenu.IsOpen)
            {
                // Restores only if this finger's hover actually set the text and no other finger's
                // menu is open. Otherwise the text is left alone.
                if (b_Finger1Mouseover && !IsMenuOpened())
                {
                    // During a swipe sequence the saved progress text wins. With no enrollment in
                    // progress, the text captured on first entry is shown again.
                    if (m_EnrolledFinger != 0)
                    {
                        RestoreEnrollingTextFeedback();
                    }
                    else
                    {
                        txtUserFeedback.Text = strUserFeedback;
                    }
                }
            }
            else
            {
                if (b_Finger1Mouseover)
                {
                    txtUserFeedback.Text = Mui.GetString(605);
                }
            }
             
			// Cleared on every leave, so the next entry is treated as a first hover and recaptures
			// strUserFeedback.
			b_Finger1Mouseover = false;                
		}

		/// <summary>
		/// Same steps as Finger1MouseLeave, for Hand.Finger2 and b_Finger2Mouseover.
		/// </summary>
		public void Finger2MouseLeave(object sender = null, System.Windows.Input.MouseEventArgs e = null)
		{
            m_iFingerMouseHover = eFingerType.eNone;
            ChoseFingerControlSetStyleFocused(m_iFingerMouseHover);
            if (!Hand.Finger2.lstEnrolledFinger.ContextMenu.IsOpen)
            {
                if (b_Finger2Mouseover && !IsMenuOpened())
                {
                    if (m_EnrolledFinger != 0)
                    {
                        RestoreEnrollingTextFeedback();
                    }
                    else
                    {
                        txtUserFeedback.Text = strUserFeedback;
                    }
                }
            }
            else
            {
                if (b_Finger2Mouseover)
                {
                    txtUserFeedback.Text = Mui.GetString(605);
                }
            }
			b_Finger2Mouseover = false;                
		}


		/// <summary>
		/// Same steps as Finger1MouseLeave, for Hand.Finger3 and b_Finger3Mouseover.
		/// </summary>
		public void Finger3MouseLeave(object sender = null, System.Windows.Input.MouseEventArgs e = null)
		{
            m_iFingerMouseHover = eFingerType.eNone;
            ChoseFingerControlSetStyleFocused(m_iFingerMouseHover);
            if (!Hand.Finger3.lstEnrolledFinger.ContextMenu.IsOpen)
            {
                if (b_Finger3Mouseover && !IsMenuOpened())
                {
                    if (m_EnrolledFinger != 0)
                    {
                        RestoreEnrollingTextFeedback();
                    }
                    else
                    {
                        txtUserFeedback.Text = strUserFeedback;
                    }
                }
            }
            else
            {
                if (b_Finger3Mouseover)
                {
                    txtUserFeedback.Text = Mui.GetString(605);
                }
            }
			b_Finger3Mouseover = false;  
		}


		/// <summary>
		/// Same steps as Finger1MouseLeave, for Hand.Finger4 and b_Finger4Mouseover.
		/// </summary>
		public void Finger4MouseLeave(object sender = null, System.Windows.Input.MouseEventArgs e = null)
		{
            m_iFingerMouseHover = eFingerType.eNone;
            ChoseFingerControlSetStyleFocused(m_iFingerMouseHover);
            if (!Hand.Finger4.lstEnrolledFinger.ContextMenu.IsOpen)
            {
                if (b_Finger4Mouseover && !IsMenuOpened())
                {
                    if (m_EnrolledFinger != 0)
                    {
                        RestoreEnrollingTextFeedback();
                    }
                    else
                    {
                        txtUserFeedback.Text = strUserFeedback;
                    }
                }
            }
            else
            {
                if (b_Finger4Mouseover)
                {
                    txtUserFeedback.Text = Mui.GetString(605);
                }
            }
			b_Finger4Mouseover = false;  
		}
		/// <summary>
		/// Same steps as Finger1MouseLeave, for Hand.Finger5 and b_Finger5Mouseover.
		/// </summary>
		public void Finger5MouseLeave(object sender = null, System.Windows.Input.MouseEventArgs e = null)
		{
            m_iFingerMouseHover = eFingerType.eNone;
            ChoseFingerControlSetStyleFocused(m_iFingerMouseHover);
            if (!Hand.Finger5.lstEnrolledFinger.ContextMenu.IsOpen)
            {
                if (b_Finger5Mouseover && !IsMenuOpened())
                {
                    if (m_EnrolledFinger != 0)
                    {
                        RestoreEnrollingTextFeedback();
                    }
                    else
                    {
                        txtUserFeedback.Text = strUserFeedback;
                    }
                }
            }
            else
            {
                if (b_Finger5Mouseover)
                {
                    txtUserFeedback.Text = Mui.GetString(605);
                }
            }
            b_Finger5Mouseover = false;  
        }


		/// <summary>
		/// Same steps as Finger1MouseLeave, for Hand.Finger6 and b_Finger6Mouseover.
		/// </summary>
		public void Finger6MouseLeave(object sender = null, System.Windows.Input.MouseEventArgs e = null)
		{
            m_iFingerMouseHover = eFingerType.eNone;
            ChoseFingerControlSetStyleFocused(m_iFingerMouseHover);
            if (!Hand.Finger6.lstEnrolledFinger.ContextMenu.IsOpen)
            {
                if (b_Finger6Mouseover && !IsMenuOpened())
                {
                    if (m_EnrolledFinger != 0)
                    {
                        RestoreEnrollingTextFeedback();
                    }
                    else
                    {
                        txtUserFeedback.Text = strUserFeedback;
                    }
                }
            }
            else
            {
                if (b_Finger6Mouseover)
                {
                    txtUserFeedback.Text = Mui.GetString(605);
                }
            }
			b_Finger6Mouseover = false;  
		}


		/// <summary>
		/// Same steps as Finger1MouseLeave, for Hand.Finger7 and b_Finger7Mouseover.
		/// </summary>
		public void Finger7MouseLeave(object sender = null, System.Windows.Input.MouseEventArgs e = null)
		{
            m_iFingerMouseHover = eFingerType.eNone;
            ChoseFingerControlSetStyleFocused(m_iFingerMouseHover);
            if (!Hand.Finger7.lstEnrolledFinger.ContextMenu.IsOpen)
            {
                if (b_Finger7Mouseover && !IsMenuOpened())
                {
                    if (m_EnrolledFinger != 0)
                    {
                        RestoreEnrollingTextFeedback();
                    }
                    else
                    {
                        txtUserFeedback.Text = strUserFeedback;
                    }
                }
            }
            else
            {
                if (b_Finger7Mouseover)
                {
                    txtUserFeedback.Text = Mui.GetString(605);
                }
            }
			b_Finger7Mouseover = false;  
		}


		/// <summary>
		/// Same steps as Finger1MouseLeave, for Hand.Finger8 and b_Finger8Mouseover.
		/// </summary>
		public void Finger8MouseLeave(object sender = null, System.Windows.Input.MouseEventArgs e = null)
		{
            m_iFingerMouseHover = eFingerType.eNone;
            ChoseFingerControlSetStyleFocused(m_iFingerMouseHover);

            if (!Hand.Finger8.lstEnrolledFinger.ContextMenu.IsOpen)
            {
                if (b_Finger8Mouseover && !IsMenuOpened())
                {
                    if (m_EnrolledFinger != 0)
                    {
                        RestoreEnrollingTextFeedback();
                    }
                    else
                    {
                        txtUserFeedback.Text = strUserFeedback;
                    }
                }
            }
            else
            {
                if (b_Finger8Mouseover)
                {
                    txtUserFeedback.Text = Mui.GetString(605);
                }
            }
			b_Finger8Mouseover = false;  
		}


		/// <summary>
		/// Same steps as Finger1MouseLeave, for Hand.Finger9 and b_Finger9Mouseover.
		/// </summary>
		public void Finger9MouseLeave(object sender = null, System.Windows.Input.MouseEventArgs e = null)
		{
            m_iFingerMouseHover = eFingerType.eNone;
            ChoseFingerControlSetStyleFocused(m_iFingerMouseHover);
            if (!Hand.Finger9.lstEnrolledFinger.ContextMenu.IsOpen)
            {
                if (b_Finger9Mouseover && !IsMenuOpened())
                {
                    if (m_EnrolledFinger != 0)
                    {
                        RestoreEnrollingTextFeedback();
                    }
                    else
                    {
                        txtUserFeedback.Text = strUserFeedback;
                    }
                }
            }
            else
            {
                if (b_Finger9Mouseover)
                {
                    txtUserFeedback.Text = Mui.GetString(605);
                }
            }
			b_Finger9Mouseover = false;  
		}


		/// <summary>
		/// Same steps as Finger1MouseLeave, for Hand.Finger10 and b_Finger10Mouseover.
		/// </summary>
		public void Finger10MouseLeave(object sender = null, System.Windows.Input.MouseEventArgs e = null)
		{
            m_iFingerMouseHover = eFingerType.eNone;
            ChoseFingerControlSetStyleFocused(m_iFingerMouseHover);
            
            if (!Hand.Finger10.lstEnrolledFinger.ContextMenu.IsOpen)
            {
                if (b_Finger10Mouseover && !IsMenuOpened())
                {
                    if (m_EnrolledFinger != 0)
                    {
                        RestoreEnrollingTextFeedback();
                    }
                    else
                    {
                        txtUserFeedback.Text = strUserFeedback;
                    }
                }
            }
            else
            {
                if (b_Finger10Mouseover)
                {
                    txtUserFeedback.Text = Mui.GetString(605);
                }
            }

			b_Finger10Mouseover = false;  
		}
		#endregion
		/// <summary>
		/// Reverses EnrollmentPanelLoaded. It runs only when the guard flag says the handlers are
		/// attached, and it first asks the controller to abort any enrollment in progress.
		/// </summary>
		public void EnrollmentPanelUnloaded()
		{

            if (b_EnrollmentPanelLoaded)
            {
                try
                {
                    // Called before the handlers come off, so any callbacks the abort produces can
                    // still reach a fully wired panel. An exception here skips all the removals
                    // below, but the flag is still cleared.
                    ApplicationController.Current.AbortEnrollment();


                    // The handlers are methods, so these removals match the ones
                    // EnrollmentPanelLoaded added and a later load does not add them twice.
                    Hand.Finger1.MouseEnter -= Finger1MouseOver;
                    Hand.Finger2.MouseEnter -= Finger2MouseOver;
                    Hand.Finger3.MouseEnter -= Finger3MouseOver;
                    Hand.Finger4.MouseEnter -= Finger4MouseOver;
                    Hand.Finger5.MouseEnter -= Finger5MouseOver;
                    Hand.Finger6.MouseEnter -= Finger6MouseOver;
                    Hand.Finger7.MouseEnter -= Finger7MouseOver;
                    Hand.Finger8.MouseEnter -= Finger8MouseOver;
                    Hand.Finger9.MouseEnter -= Finger9MouseOver;
                    Hand.Finger10.MouseEnter -= Finger10MouseOver;

                    Hand.Finger1.MouseLeave -= Finger1MouseLeave;
                    Hand.Finger2.MouseLeave -= Finger2MouseLeave;
                    Hand.Finger3.MouseLeave -= Finger3MouseLeave;
                    Hand.Finger4.MouseLeave -= Finger4MouseLeave;
                    Hand.Finger5.MouseLeave -= Finger5MouseLeave;
                    Hand.Finger6.MouseLeave -= Finger6MouseLeave;
                    Hand.Finger7.MouseLeave -= Finger7MouseLeave;
                    Hand.Finger8.MouseLeave -= Finger8MouseLeave;
                    Hand.Finger9.MouseLeave -= Finger9MouseLeave;
                    Hand.Finger10.MouseLeave -= Finger10MouseLeave;

                    // new event for focus
                    
                    Hand.Finger1.IsKeyboardFocusWithinChanged -= new DependencyPropertyChangedEventHandler(FingerIsKeyboardFocusedChanged);
                    // Removing a freshly built delegate works because delegate equality compares
                    // target and method, not the instance.
                    Hand.Finger2.IsKeyboardFocusWithinChanged -= new DependencyPropertyChangedEventHandler(FingerIsKeyboardFocusedChanged);
                    Hand.Finger3.IsKeyboardFocusWithinChanged -= new DependencyPropertyChangedEventHandler(FingerIsKeyboardFocusedChanged);
                    Hand.Finger4.IsKeyboardFocusWithinChanged -= new DependencyPropertyChangedEventHandler(FingerIsKeyboardFocusedChanged);
                    Hand.Finger5.IsKeyboardFocusWithinChanged -= new DependencyPropertyChangedEventHandler(FingerIsKeyboardFocusedChanged);
                    Hand.Finger6.IsKeyboardFocusWithinChanged -= new DependencyPropertyChangedEventHandler(FingerIsKeyboardFocusedChanged);
                    Hand.Finger7.IsKeyboardFocusWithinChanged -= new DependencyPropertyChangedEventHandler(FingerIsKeyboardFocusedChanged);
                    Hand.Finger8.IsKeyboardFocusWithinChanged -= new DependencyPropertyChangedEventHandler(FingerIsKeyboardFocusedChanged);
                    Hand.Finger9.IsKeyboardFocusWithinChanged -= new DependencyPropertyChangedEventHandler(FingerIsKeyboardFocusedChanged);
                    Hand.Finger10.IsKeyboardFocusWithinChanged -= new DependencyPropertyChangedEventHandler(FingerIsKeyboardFocusedChanged);

                    // MenuEvent is static on FingerControl, so the handler is kept alive by the
                    // class itself. The named-method delegate here matches the one added, so
                    // this line detaches it.
                    FingerControl.MenuEvent -= new FingerControl.MenuEventHandle(FingerControl_MenuEvent);

                }
                catch (Exception) { }

                // Cleared after the try block so the next Loaded re-attaches everything, even if a
                // removal threw.
                b_EnrollmentPanelLoaded = false;
            }
		}

		#region Focus process
		/// <summary>
		/// Keeps m_iFingerKeyBoardFocus in step with keyboard focus. On gain, it records the
		/// sender's finger and restyles the hand only if that finger changed. On loss, it clears
		/// the field only if the losing control is the one recorded, so a late loss event from an
		/// old finger does not clear a newer focus.
		/// </summary>
		private void FingerIsKeyboardFocusedChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
            // A direct cast, so only FingerControl instances may be hooked to this handler.
            // Anything else throws InvalidCastException.
            FingerControl objFingerControl = (FingerControl)sender;
			if((bool)e.NewValue)
            {
                if ((int)m_iFingerKeyBoardFocus != objFingerControl.FingerType)
                {
                    m_iFingerKeyBoardFocus = (eFingerType)objFingerControl.FingerType;
                    ChoseFingerControlSetStyleFocused(m_iFingerKeyBoardFocus);
                }
                if (m_objLogger != null)
                    m_objLogger.Trace(m_iFingerKeyBoardFocus.ToString() + "has focus now");
                
            }
            else
            {
                if (m_objLogger != null)
                    m_objLogger.Trace(m_iFingerKeyBoardFocus.ToString() + objFingerControl.FingerType.ToString() + "lost focus now");
                
                if ((int)m_iFingerKeyBoardFocus == objFingerControl.FingerType)
                    m_iFingerKeyBoardFocus = eFingerType.eNone;
            }
		}
		
        /// <summary>
        /// Gives the focused style to the control whose FingerType equals the argument and the
        /// normal style to every other control, so at most the matching controls look focused.
        /// Arguments below eNone or above LeftThumb return at once and leave every style unchanged.
        /// </summary>
        private void ChoseFingerControlSetStyleFocused(eFingerType finger)
		{
            if (finger > eFingerType.LeftThumb || finger < eFingerType.eNone)
				return;
            if (Hand.Finger1.FingerType == (int)finger)
                Hand.Finger1.ShowStyle = FingerShowStyle.focused;
            else
                Hand.Finger1.ShowStyle = FingerShowStyle.normal;

            if (Hand.Finger2.FingerType == (int)finger)
                Hand.Finger2.ShowStyle = FingerShowStyle.focused;
            else
                Hand.Finger2.ShowStyle = FingerShowStyle.normal;

            if (Hand.Finger3.FingerType == (int)finger)
                Hand.Finger3.ShowStyle = FingerShowStyle.focused;
            else
                Hand.Finger3.ShowStyle = FingerShowStyle.normal;

            if (Hand.Finger4.FingerType == (int)finger)
                Hand.Finger4.ShowStyle = FingerShowStyle.focused;
            else
                Hand.Finger4.ShowStyle = FingerShowStyle.normal;

            if (Hand.Finger5.FingerType == (int)finger)
                Hand.Finger5.ShowStyle = FingerShowStyle.focused;
            else
                Hand.Finger5.ShowStyle = FingerShowStyle.normal;

            if (Hand.Finger6.FingerType == (int)finger)
                Hand.Finger6.ShowStyle = FingerShowStyle.focused;
            else
                Hand.Finger6.ShowStyle = FingerShowStyle.normal;

            if (Hand.Finger7.FingerType == (int)finger)
                Hand.Finger7.ShowStyle = FingerShowStyle.focused;
            else
                Hand.Finger7.ShowStyle = FingerShowStyle.normal;

            if (Hand.Finger8.FingerType == (int)finger)
                Hand.Finger8.ShowStyle = FingerShowStyle.focused;
            else
                Hand.Finger8.ShowStyle = FingerShowStyle.normal;

            if (Hand.Finger9.FingerType == (int)finger)
                Hand.Finger9.ShowStyle = FingerShowStyle.focused;
            else
                Hand.Finger9.ShowStyle = FingerShowStyle.normal;

            if (Hand.Finger10.FingerType == (int)finger)
                Hand.Finger10.ShowStyle = FingerShowStyle.focused;
            else
                Hand.Finger10.ShowStyle = FingerShowStyle.normal;
		}
        #endregion

        #region Context Menu event
        /// <summary>
        /// Called through the static MenuEvent when any finger's context menu opens or closes. On
        /// open, it clears the progress row, resets the hand's enroll status, and replays the hover
        /// for that finger with its flag forced false, so strUserFeedback is recaptured. On close,
        /// it forces the flag true and replays the leave, so the text restore in MouseLeave runs.
        /// </summary>
        private void FingerControl_MenuEvent(bool bIsOpen, eFingerType nFingerType)
        {
            if (bIsOpen)
            {
                // ResetFeedText also sets m_EnrolledFinger to 0, so the hover replayed below never
                // takes the restore-progress-text branch.
                ResetFeedText();
                Hand.ResetEnrollStatus("AllFingers");
                switch(nFingerType)
                {
                    case eFingerType.LeftIndex:                        
                        b_Finger1Mouseover = false;
                        Finger1MouseOver();
                        break;
                    case eFingerType.LeftMiddle:
                        b_Finger2Mouseover = false;
                        Finger2MouseOver();
                        break;
                    case eFingerType.LeftRing:
                        b_Finger3Mouseover = false;
                        Finger3MouseOver();
                        break;
                    case eFingerType.LeftLittle:
                        b_Finger4Mouseover = false;
                        Finger4MouseOver();
                        break;
                    case eFingerType.LeftThumb:
                        b_Finger5Mouseover = false;
                        Finger5MouseOver();
                        break;
                    case eFingerType.RightIndex:
                        b_Finger6Mouseover = false;
                        Finger6MouseOver();
                        break;
                    case eFingerType.RightMiddle:

                        b_Finger7Mouseover = false;
                        Finger7MouseOver();
                        break;
                    case eFingerType.RightRing:
                        b_Finger8Mouseover = false;
                        Finger8MouseOver();
                        break;
                    case eFingerType.RightLittle:
                        b_Finger9Mouseover = false;
                        Finger9MouseOver();
                        break;
                    case eFingerType.RightThumb:
                        b_Finger10Mouseover = false;
                        Finger10MouseOver();
                        break;
                }
            }
            else
            {
                switch (nFingerType)
                {
                    case eFingerType.LeftIndex:
                        // Forcing true here is what lets the replayed leave pass its "was hovered"
                        // check even if the mouse left the finger while the menu was open.
                        b_Finger1Mouseover = true;
                        Finger1MouseLeave();
                        break;
                    case eFingerType.LeftMiddle:
                        b_Finger2Mouseover = true;
                        Finger2MouseLeave();
                        break;
                    case eFingerType.LeftRing:
                        b_Finger3Mouseover = true;
                        Finger3MouseLeave();
                        break;
                    case eFingerType.LeftLittle:
                        b_Finger4Mouseover = true;
                        Finger4MouseLeave();
                        break;
                    case eFingerType.LeftThumb:
                        b_Finger5Mouseover = true;
                        Finger5MouseLeave();
                        break;
                    case eFingerType.RightIndex:
                        b_Finger6Mouseover = true;
                        Finger6MouseLeave();
                        break;
                    case eFingerType.RightMiddle:

                        b_Finger7Mouseover = true;
                        Finger7MouseLeave();
                        break;
                    case eFingerType.RightRing:
                        b_Finger8Mouseover = true;
                        Finger8MouseLeave();
                        break;
                    case eFingerType.RightLittle:
                        b_Finger9Mouseover = true;
                        Finger9MouseLeave();
                        break;
                    case eFingerType.RightThumb:
                        b_Finger10Mouseover = true;
                        Finger10MouseLeave();
                        break;
                }
            }

        }
        #endregion
		#endregion


		#region Message Handle
		public void SetToInitial()
		{
		}
		#endregion


		#region UI STATE

		#region Mandatory

		/// <summary>
		/// Loads the layout's localized strings, then sets the feedback, failure, bad-swipe,
		/// captured, success and select-finger texts to their string numbers.
		/// </summary>
		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
		    ProjectGlobal.LoadStrings(LayoutRoot);
			Mui.SetString(txtUserFeedback, 361);
			Mui.SetString(txtMsgFailure, 186);
			Mui.SetString(badSwipeMessage, 409);
			Mui.SetString(m_EnrlPanel_ImageCaptured, 242);
			Mui.SetString(txtMsgSuccess, 378);

			Mui.SetString(m_EnrollmentPanelSelectFinger, 367);

		}

		/// <summary>
		/// Set the focus on the button cancel
		/// </summary>
		public void SetFocusOnCancel()
		{
			// Focuses the select-finger button, whose click acts as cancel while m_BtStatus is
			// BtStatus_Cancel.
			m_EnrollmentPanelSelectFinger.Focus();
		}

		#endregion

		#region Implementation of IENRLPanel

		/// <summary>
		/// Remember the finger that is being enrolled.
		/// </summary>
		/// <param name="fingerType">the finger's number</param>
		public void ShowFingerImage(int fingerType)
		{
            // Stores the number of the finger being enrolled. A non-zero value switches MouseLeave
            // to restoring the saved progress text, and the matching MouseOver to restoring it
            // too.
            m_EnrolledFinger = fingerType;
        }
		#endregion

        public void ShowDemoAnimation()
        {
        }

		#region [ Show messages on the feedback images ]
		/// <summary>
		/// Starts a swipe sequence. The progress row is cleared, then all three labels and
		/// unchecked check marks are shown, the feedback becomes string 418, and both the saved
		/// progress text and strUserFeedback take that value.
		/// </summary>
		public void ShowWaitingForFirstSwipe()
		{
			// ResetUserFeedBack sets m_BtStatus to SelectFinger and the button text to 503.
			// SetBtnStatusCancel at the end must run after it to switch both to the cancel state.
			ResetUserFeedBack();
			//Sets initial feedback
			m_Label1.Visibility = Visibility.Visible;
		    m_Label2.Visibility = Visibility.Visible;
			m_Label3.Visibility = Visibility.Visible;
			checkMark1.ShowUnchecked();
		    checkMark2.ShowUnchecked();
			checkMark3.ShowUnchecked();
			checkMark1.Visibility = Visibility.Visible;
			checkMark2.Visibility = Visibility.Visible;
			checkMark3.Visibility = Visibility.Visible;
			txtUserFeedback.Text = Mui.GetString(418);
            SaveEnrollingTextFeedback(txtUserFeedback.Text);
			strUserFeedback = txtUserFeedback.Text;
			SetBtnStatusCancel();
		}
		/// <summary>
		/// reset the user feed back as nothing has been swiped successfully
		/// </summary>
		private void SetBtnStatusCancel()
		{
			// Switches the select-finger button to cancel mode (text 158) and hides Continue while
			// swipes are being taken.
			m_BtStatus = BTSTATUS.BtStatus_Cancel;
			Mui.SetString(m_EnrollmentPanelSelectFinger, 158);
			btnContinue.Visibility = Visibility.Hidden;
		}

		/// <summary>
		/// reset user feed back
		/// </summary>
		public void ResetUserFeedBack()
		{
			// Clears the progress row and feedback, and puts the select-finger button back to
			// enabled SelectFinger mode with text 503. Unlike ResetFeedText, it leaves
			// strUserFeedback and m_EnrolledFinger unchanged.
			m_Label1.Content = "1";
			m_Label2.Content = "2";
			m_Label3.Content = "3";
			m_Label1.Visibility = Visibility.Hidden;
			m_Label2.Visibility = Visibility.Hidden;
			m_Label3.Visibility = Visibility.Hidden;
			checkMark1.ShowUnchecked();
		    checkMark2.ShowUnchecked();
			checkMark3.ShowUnchecked();
			checkMark1.Visibility = Visibility.Hidden;
			checkMark2.Visibility = Visibility.Hidden;
			checkMark3.Visibility = Visibility.Hidden;
			txtUserFeedback.Text = Mui.GetString(361);
			m_BtStatus = BTSTATUS.BtStatus_SelectFinger;
			m_EnrollmentPanelSelectFinger.IsEnabled = true;
			Mui.SetString(m_EnrollmentPanelSelectFinger, 503);
		}

		/// <summary>
		/// Marks swipe 1 done: its label is hidden and its check mark is checked. The feedback
		/// becomes string 242 and is saved as the progress text.
		/// </summary>
		public void ShowWaitingForSecondSwipe()
		{
			m_Label1.Visibility = Visibility.Hidden;
			checkMark1.ShowChecked();

			txtUserFeedback.Text = Mui.GetString(242);
            SaveEnrollingTextFeedback(txtUserFeedback.Text);
		}

		/// <summary>
		/// Elapsed handler of timerSuccessEnrl. It shows string 363, also keeps it as the
		/// leave-restore text, and stops the timer so it fires once.
		/// </summary>
		private void timer_ElapsedSuccess(object sender, ElapsedEventArgs e)
		{
			txtUserFeedback.Text = Mui.GetString(363);
			strUserFeedback = txtUserFeedback.Text;
			timerSuccessEnrl.Stop();

		}

		/// <summary>
		/// Marks swipe 2 done in the same way as ShowWaitingForSecondSwipe and saves string 242
		/// again as the progress text.
		/// </summary>
		public void ShowWaitingForThirdSwipe()
		{
			m_Label2.Visibility = Visibility.Hidden;
			checkMark2.ShowChecked();
			txtUserFeedback.Text = Mui.GetString(242);
            SaveEnrollingTextFeedback(txtUserFeedback.Text);
        }

        /// <summary>
        /// Marks swipe 3 done. The feedback text is not changed here.
        /// </summary>
        public void ShowThreeGoodSwipe()
        {
            m_Label3.Visibility = Visibility.Hidden;
            checkMark3.ShowChecked();
        }

		/// <summary>
		/// move the tip to the next place
		/// </summary>
		/// <param name="iNextSwipe"></param>
		public void ShowWaitingForSwipe(int iNextSwipe)
		{
			// Reuses the third slot for swipes beyond three: the check mark is unchecked again and
			// the label shows the swipe number. For example, iNextSwipe 4 shows "4" in slot 3.
			checkMark3.ShowUnchecked();
			m_Label3.Content = iNextSwipe.ToString();
			m_Label3.Visibility = Visibility.Visible;
		}

		/// <summary>
		/// set the focus on the hand to quite cancel
		/// </summary>
		public void SetHandFoucus()
		{
			// Moves keyboard focus to the hand's button.
			Hand.BtnFinger.Focus();
		}


        /// <summary>
        /// Update the UI when the enrollment has been successful
        /// </summary>
        public void ShowEnrollmentSuccessful(int iFingerIndex)
        {
            
            // Completes the third slot and disables the select-finger button, then tells the hand
            // which finger is now enrolled.
            m_Label3.Visibility = Visibility.Hidden;
            checkMark3.ShowChecked();

            m_EnrollmentPanelSelectFinger.IsEnabled = false;//stop enroll finger button
            Hand.SetFingerEnrolled(iFingerIndex);

            // Ends the sequence. With 0, MouseLeave shows strUserFeedback instead of the saved
            // progress text, and no MouseOver matches the finger being enrolled.
            m_EnrolledFinger = 0;

        }

        /// <summary>
        /// Builds a browser-type quick-launch icon with the globe image and ties it to the finger
        /// in m_EnrolledFinger. Values 1 to 10 map in order from LeftIndex to RightThumb, and any
        /// other value maps to eNone. The icon is converted to enrolled data and added for
        /// Environment.UserName and UserDomainName, not the session user fields.
        /// </summary>
        private void SetDefaultIconForOEM()
        {
            QLIcon qlicon = new QLIcon();
            qlicon.QLIconLaunchPath = @"http://store.oem-shop.example/stores/?s=2";
            qlicon.QLIconTip = "OEM Online";
            qlicon.QLIconType = eQLIconType.BrowerType;
            qlicon.QLIconUri = @"/SyraRia.Icons;component/ico/globe.png";

            eFingerType enrolledType;
            switch (m_EnrolledFinger)
            {
                case 1: enrolledType = eFingerType.LeftIndex; break;
                case 2: enrolledType = eFingerType.LeftMiddle;break;
                case 3: enrolledType = eFingerType.LeftRing; break;
                case 4: enrolledType = eFingerType.LeftLittle; break;
                case 5: enrolledType = eFingerType.LeftThumb; break;
                case 6: enrolledType = eFingerType.RightIndex; break;
                case 7: enrolledType = eFingerType.RightMiddle; break;
                case 8: enrolledType = eFingerType.RightRing; break;
                case 9: enrolledType = eFingerType.RightLittle; break;
                case 10: enrolledType = eFingerType.RightThumb; break;
                default: enrolledType = eFingerType.eNone; break;
            }
            QLData qldata = QuickLaunchModule.GetInstance().ConvertQLIcon2QLData(qlicon, enrolledType,
                eQLIconDataBaseType.Enrolled);
            QuickLaunchModule.GetInstance().AddQLDataForUser(Environment.UserName, Environment.UserDomainName, qldata);
        }

        /// <summary>
        /// Outside navigation mode, it hides the check marks and shows an enabled Continue. In
        /// navigation mode Continue is hidden, so only one continue button is shown.
        /// </summary>
        public void ShowGoBtn()
        {
            if (!ApplicationController.Current.IsNavigationStatus)
            {
                checkMark1.ShowUnchecked();
                checkMark2.ShowUnchecked();
                checkMark3.ShowUnchecked();
                checkMark1.Visibility = Visibility.Hidden;
                checkMark2.Visibility = Visibility.Hidden;
                checkMark3.Visibility = Visibility.Hidden;
                btnContinue.Visibility = Visibility.Visible;
                btnContinue.IsEnabled = true;
            }
            else
            {
                btnContinue.Visibility = Visibility.Hidden;
            }

        }

        /// <summary>
        /// Handles a failed enrollment. It clears the bad-swipe text, shows string 186 and keeps it
        /// as the leave-restore text, disables Continue, re-enables the select-finger button with
        /// text 151, and hides the progress row.
        /// </summary>
        public void ShowEnrollmentFailure()
		{
			badSwipeMessage.Text = "";
			// Set prompt text on 'Show all fingers compact' screen
            Mui.SetString(txtUserFeedback, 186);
			strUserFeedback = txtUserFeedback.Text;
            // Focus goes to the hand for every SDK type except Fp3k.
            if (COAE.GetInstance().GetSDKType() != eSDKType.Fp3k)
            {
                Hand.BtnFinger.Focus();
            }
            btnContinue.IsEnabled = false;
			m_EnrollmentPanelSelectFinger.IsEnabled = true;
			Mui.SetString(m_EnrollmentPanelSelectFinger, 151);
			// Reset feedback circles
			m_Label1.Visibility = Visibility.Hidden;
			m_Label2.Visibility = Visibility.Hidden;
			m_Label3.Visibility = Visibility.Hidden;
			checkMark1.ShowUnchecked();
		    checkMark2.ShowUnchecked();
			checkMark3.ShowUnchecked();
			checkMark1.Visibility = Visibility.Hidden;
			checkMark2.Visibility = Visibility.Hidden;
			checkMark3.Visibility = Visibility.Hidden;
		    
		    // reset enroll status
            Hand.SetFingerUnEnrolledStatus(m_EnrolledFinger);
			m_EnrolledFinger = 0;
        }

        
        public void NavigateOnCancel()
        {
        }

		/// <summary>
		/// Marks swipe 1's check mark as a bad swipe. ShowBadSwipe2 and ShowBadSwipe3 do the same
		/// for slots 2 and 3.
		/// </summary>
		public void ShowBadSwipe1()
		{
			checkMark1.ShowBadSwipe();
		}

		public void ShowBadSwipe2()
		{
			checkMark2.ShowBadSwipe();
		}

		public void ShowBadSwipe3()
		{
			checkMark3.ShowBadSwipe();
		}

        /// <summary>
        /// Shows the message in both the success panel and the feedback, and saves it as progress
        /// text. strUserFeedback is set to 361, so a leave after m_EnrolledFinger returns to 0
        /// shows 361 rather than the message.
        /// </summary>
        public void ShowSuccessPanelMessage(string message)
        {
            txtMsgSuccess.Text = message;
			txtUserFeedback.Text = message;
			strUserFeedback = Mui.GetString(361);
            SaveEnrollingTextFeedback(txtUserFeedback.Text);
        }

        /// <summary>
        /// Shows the message in the bad-swipe area and the feedback, hides the failure text, and
        /// saves the message as progress text so hovers restore it.
        /// </summary>
        public void ShowBadSwipeMessage(string message)
        {
            badSwipeMessage.Text = message;
            txtMsgFailure.Visibility = Visibility.Hidden;
            txtUserFeedback.Text = message;
            SaveEnrollingTextFeedback(txtUserFeedback.Text);
        }

        private void ShowPanel(Border panel)
        {
        }

        #endregion
        #endregion

        /// <summary>
        /// Unless the custom ID is 6 or 7, it runs the main window's CheckAndUpdateTS before
        /// navigating to the setup page. The cast assumes Application.Current.MainWindow is an
        /// ApplicationShell.
        /// </summary>
        private void btnContinue_Click(object sender, EventArgs e)
        {
            if (InstallationUtilities.GetCustomID() != 6 && InstallationUtilities.GetCustomID() != 7) // these custom builds skip the update check
            {
                ((ApplicationShell)Application.Current.MainWindow).CheckAndUpdateTS();
            }
            ApplicationController.Current.NavigateToSyraRiaManager(FPRPage.SetupFp);
        }

        /// <summary>
        /// The select-finger button's click. In Cancel state it reports COGUIStatus_Main and resets
        /// the feedback. In SelectFinger state it shows the hand and resets. ResetUserFeedBack
        /// returns m_BtStatus to SelectFinger in both cases.
        /// </summary>
        private void btnCancelSetup_Click(object sender, EventArgs e)
        {
            if (m_BtStatus == BTSTATUS.BtStatus_Cancel)
            {
                if (m_guiStatus != null)
                    m_guiStatus(COGUIStatus.COGUIStatus_Main);
                ResetUserFeedBack();
            }
            else if (m_BtStatus == BTSTATUS.BtStatus_SelectFinger)
            {
                Hand.Visibility = Visibility.Visible;
                ResetUserFeedBack();
            }
		}

        /// <summary>
        /// On each visibility change it hides and disables Continue while in navigation mode. It
        /// enables the select-finger button only while the hand is Hidden; Visible or Collapsed
        /// disables it.
        /// </summary>
        private void OnEnrollPanel_VisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (ApplicationController.Current.IsNavigationStatus)
            {
                // make sure there is only one continue button
                btnContinue.IsEnabled = false;
                btnContinue.Visibility = Visibility.Hidden;
            }

            if (Hand.Visibility == Visibility.Hidden)
                m_EnrollmentPanelSelectFinger.IsEnabled = true;
            else
                m_EnrollmentPanelSelectFinger.IsEnabled = false;
        }

        
		/// <summary>
		/// Returns true on Windows Vista or later. On older systems it returns true only when the
		/// registry's Media Player version has a major part greater than 9. For example,
		/// "11,0,5721,5262" is cut at the comma to get "11", which is greater than 9, so it returns
		/// true.
		/// </summary>
		public bool CheckMediaPlay10()
		{
			// for OS<Vista only, return true if OS>=Vista
			if (Environment.OSVersion.Version.Major < 6)
			{
				// Any exception in this block, including a failed Convert.ToInt32 on text such as
				// "x,1", is swallowed and ends at the final return true.
				try
				{

					// A missing subkey makes OpenSubKey return null, and GetValue then
					// throws. The catch falls through to return true.
					string playerVersion;
					using (RegistryKey playerKey = Registry.LocalMachine.
						OpenSubKey(@"Software\Microsoft\MediaPlayer\PlayerUpgrade"))
					{
						playerVersion = (string)playerKey.GetValue("PlayerVersion");
					}

					// A null PlayerVersion value, or a value read as something other than a
					// string, does not reach the parsing below. The first returns false and the
					// second throws from the cast.
					if (playerVersion != null)
					{
						int nCuttingPosition = 0;
						// The major part ends at the first comma. For example, "9,0,0,3250" gives
						// position 1, so "9" is parsed, which is not greater than 9, and the
						// method returns false.
						nCuttingPosition = playerVersion.IndexOf(',');

						// IndexOf returns -1 when there is no comma; a missing or leading comma
						// falls back to splitting on the dot.
						if( nCuttingPosition <= 0 || nCuttingPosition > playerVersion.Length - 1 )
						{
							nCuttingPosition = playerVersion.IndexOf('.');
							if( nCuttingPosition <= 0 || nCuttingPosition > playerVersion.Length - 1) 
							{
								return false;
							}
							else
							{
								// Dot fallback. For example, "10.0" has no comma, the dot is at
								// position 2, "10" parses to 10, and the method returns true. A
								// string with neither separator, or with one at position 0,
								// returns false.
								string sDestinationString = playerVersion.Substring(0,nCuttingPosition);
								if (  Convert.ToInt32(sDestinationString) > 9)
								{
									return true;
								}
								else
								{
									return false;
								}
							}                            
						}
						else
						{
							string sDestinationString = playerVersion.Substring(0,nCuttingPosition);
							if (  Convert.ToInt32(sDestinationString) > 9)
							{
								return true;
							}
							else
							{
								return false;
							}
						}                        
					}
					else
					{
						return false;
					}
				}
				catch (Exception)
				{
				}
			}
            // Reached on Vista or later, and after any exception swallowed above.
            return true;
		}

        /// <summary>
        /// Plays the enrollment video when CheckMediaPlay10 allows it. A video already playing is
        /// stopped, its resources cleared and its Source reset to the relative Media\enrollment.wmv
        /// so playback restarts from the start. The tooltip and arrows switch whether or not video
        /// is allowed.
        /// </summary>
        private void togglePrefs_Checked(object sender, RoutedEventArgs e)
        {
			if(CheckMediaPlay10())
			{
				if(m_VideoInEnroll.VideoPlaying == true)
				{   
					m_VideoInEnroll.myMediaElement.Stop();
					m_VideoInEnroll.myMediaElement.Resources.Clear();
					m_VideoInEnroll.myMediaElement.Source = new Uri("Media\\enrollment.wmv", UriKind.Relative);
					m_VideoInEnroll.VideoPlaying = false;
				}
				m_VideoInEnroll.myImage.Visibility = Visibility.Hidden;
				m_VideoInEnroll.myMediaElement.Visibility = Visibility.Visible;
				m_VideoInEnroll.myMediaElement.Play();
				m_VideoInEnroll.VideoPlaying = true;
			}
            setToggleText();
            ArrowClose.Visibility = Visibility.Visible;
            ArrowOpen.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Stops a playing video, shows the still image in its place and clears the player's
        /// resources. The player is hidden in every case and the arrows flip back.
        /// </summary>
        private void togglePrefs_Unchecked(object sender, RoutedEventArgs e)
        {
            if(m_VideoInEnroll.VideoPlaying == true)
            {         
			    m_VideoInEnroll.myImage.Visibility = Visibility.Visible;
                m_VideoInEnroll.myMediaElement.Stop();
                m_VideoInEnroll.myMediaElement.Resources.Clear();
                m_VideoInEnroll.VideoPlaying = false;
            }
            m_VideoInEnroll.myMediaElement.Visibility = Visibility.Hidden;
			setToggleText();
            ArrowClose.Visibility = Visibility.Hidden;
            ArrowOpen.Visibility = Visibility.Visible; 
        }

        /// <summary>
        /// When initialized, if there is enrolled finger deleted from another user, should remove QL icons
        /// </summary>
        private void RemoveNoEnrolledFingerQLData2QLIcon()
        {
            // Drops quick-launch data for fingers the user no longer has enrolled. It runs only
            // when the sensor is connected. For an enrolled user, each of the ten finger types
            // absent from the first intEnrolledFingerCount entries of nFingers is removed. For
            // example, with a count of 2 holding the LeftIndex and RightIndex values, the other
            // eight are removed. For a user who is not enrolled, all ten are removed.
            try
            {
                if (m_objLogger != null)
                    m_objLogger.Trace("Entering RemoveNoEnrolledFingerQLData2QLIcon()");
                
                InitialSetup setup = new InitialSetup();
                if (InitialSetup.SensorConnected())
                {
                    int[] nFingers;
                    int intEnrolledFingerCount = 0;
                    // Uses the session user fields filled in the constructor, which are empty if
                    // that lookup failed.
                    bool isEnrolled = setup.IsEnrolledUser(m_strUserName, m_strDomainName, out nFingers, out intEnrolledFingerCount);
                    if (m_objLogger != null)
                        m_objLogger.Trace("intEnrolledFingerCount = " + intEnrolledFingerCount);
                    List<eFingerType> notEnrolledFingers = new List<eFingerType>();
                    List<eFingerType> fingerTypes = new List<eFingerType>();
                    fingerTypes.Add(eFingerType.LeftIndex);
                    fingerTypes.Add(eFingerType.LeftMiddle);
                    fingerTypes.Add(eFingerType.LeftRing);
                    fingerTypes.Add(eFingerType.LeftLittle);
                    fingerTypes.Add(eFingerType.LeftThumb);
                    fingerTypes.Add(eFingerType.RightIndex);
                    fingerTypes.Add(eFingerType.RightMiddle);
                    fingerTypes.Add(eFingerType.RightRing);
                    fingerTypes.Add(eFingerType.RightLittle);
                    fingerTypes.Add(eFingerType.RightThumb);
                    if (isEnrolled)
                    {
                        int iEnrolled = 0;
                        bool blEnrolled = false;
                        foreach (eFingerType fingerType in fingerTypes)
                        {
                            blEnrolled = false;
                            iEnrolled = 0;
                            // The scan is bounded by the reported count, not by nFingers.Length.
                            while (iEnrolled < intEnrolledFingerCount)
                            {
                                if (nFingers[iEnrolled] == (int)fingerType)
                                {
                                    blEnrolled = true;
                                }
                                iEnrolled++;
                            }
                            if (!blEnrolled)
                            {
                                if (m_objLogger != null)
                                    m_objLogger.Trace("Remove Finger Index: " + fingerType.ToString());
                                notEnrolledFingers.Add(fingerType);
                            }
                        }
                        // A single call removes the whole collected list. An empty list is still
                        // passed when all ten fingers are enrolled.
                        QuickLaunchModule.GetInstance().RemoveQLData2QLIcon(m_strUserName, m_strDomainName, notEnrolledFingers);
                    }
                    else
                    {
                        QuickLaunchModule.GetInstance().RemoveQLData2QLIcon(m_strUserName, m_strDomainName, fingerTypes);
                    }
                }
            }
            catch (Exception) { }
        }
    }
}
