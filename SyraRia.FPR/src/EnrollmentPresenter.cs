using System;
using System.Threading;
using System.Windows.Threading;
using NLog;
using SyraRia.ENRL;
using SyraRia.OAE.Domain;
using SyraRia.TBAUtilities;

namespace SyraRia.FPR
{
    /// <summary>
    /// What the enrollment presenter shows; EnrollmentPanel implements it.
    /// </summary>
    public interface IEnrollmentView
    {
        void ShowFingerImage(int fingerType);
        void ShowWaitingForFirstSwipe();
        void ShowWaitingForSecondSwipe();
        void ShowWaitingForThirdSwipe();
        void ShowThreeGoodSwipe();
        void ShowBadSwipe1();
        void ShowBadSwipe2();
        void ShowBadSwipe3();
        void ShowBadSwipeMessage(string message);
        void ShowSuccessPanelMessage(string message);
        void ShowEnrollmentSuccessful(int iFingerIndex);
        void ShowEnrollmentFailure();
        void ShowGoBtn();
        void ResetFeedText();
        void ResetUserFeedBack();
    }

    /// <summary>
    /// Enrolls one finger of the session user through ENRL on a worker thread and shows ENRL's
    /// progress (three good swipes, bad swipes, the result) in the view on the UI thread.
    /// </summary>
    public class EnrollmentPresenter
    {
        private static Logger m_Logger = LogManager.GetCurrentClassLogger();
        private readonly IEnrollmentView m_View;
        private readonly Dispatcher m_Dispatcher;
        /// <summary>
        /// Good swipes of the running enrollment; a bad swipe marks the circle of the next one.
        /// </summary>
        private int m_iGoodSwipes;

        /// <summary>
        /// True while an enrollment waits for swipes; only one runs at a time.
        /// </summary>
        public static bool IsInEnrollment { get; set; }

        /// <summary>
        /// Made on the UI thread, whose dispatcher then shows the progress.
        /// </summary>
        public EnrollmentPresenter(IEnrollmentView view)
        {
            m_View = view;
            m_Dispatcher = Dispatcher.CurrentDispatcher;
        }

        /// <summary>
        /// Starts enrolling the finger; false when an enrollment runs already or no sensor is
        /// connected.
        /// </summary>
        public bool Enroll(eFingerType finger)
        {
            if (IsInEnrollment || !InitialSetup.SensorConnected())
            {
                return false;
            }
            IsInEnrollment = true;
            m_iGoodSwipes = 0;
            m_View.ShowFingerImage((int)finger);
            m_View.ShowWaitingForFirstSwipe();
            string strUserName = ApplicationController.Current.UserName;
            string strDomainName = ApplicationController.Current.DomainName;
            Thread worker = new Thread(delegate () { Run(strUserName, strDomainName, finger); });
            worker.IsBackground = true;
            worker.Start();
            return true;
        }

        private void Run(string strUserName, string strDomainName, eFingerType finger)
        {
            CEnrollmentModule module = CEnrollmentModule.GetInstance();
            EnrollmentProgressDelegate handler = OnProgress;
            module.EnrollmentProgressUpdate += handler;
            bool bStored = false;
            try
            {
                bStored = module.EnrollFinger(strUserName, strDomainName, finger);
            }
            catch (Exception ex)
            {
                m_Logger.Error(ex, "enrollment failed");
                OnProgress(eEnrollmentProgress.Failure, finger);
            }
            finally
            {
                module.EnrollmentProgressUpdate -= handler;
                IsInEnrollment = false;
            }
            m_Logger.Trace("finger " + finger + " stored: " + bStored);
            if (bStored)
            {
                m_Dispatcher.BeginInvoke(new Action(delegate { ApplicationController.Current.EnrolledUser = true; }));
            }
        }

        private void OnProgress(eEnrollmentProgress progress, eFingerType finger)
        {
            m_Dispatcher.BeginInvoke(new Action(delegate { Show(progress, finger); }));
        }

        private void Show(eEnrollmentProgress progress, eFingerType finger)
        {
            switch (progress)
            {
                case eEnrollmentProgress.FirstSwipe:
                    m_iGoodSwipes = 1;
                    m_View.ShowWaitingForSecondSwipe();
                    break;
                case eEnrollmentProgress.SecondSwipe:
                    m_iGoodSwipes = 2;
                    m_View.ShowWaitingForThirdSwipe();
                    break;
                case eEnrollmentProgress.ThirdSwipe:
                    m_iGoodSwipes = 3;
                    m_View.ShowThreeGoodSwipe();
                    break;
                case eEnrollmentProgress.BadSwipe:
                    if (m_iGoodSwipes == 0)
                    {
                        m_View.ShowBadSwipe1();
                    }
                    else if (m_iGoodSwipes == 1)
                    {
                        m_View.ShowBadSwipe2();
                    }
                    else
                    {
                        m_View.ShowBadSwipe3();
                    }
                    m_View.ShowBadSwipeMessage(Mui.GetString(409));
                    break;
                case eEnrollmentProgress.Success:
                    m_View.ShowEnrollmentSuccessful((int)finger);
                    m_View.ShowSuccessPanelMessage(Mui.GetString(378));
                    m_View.ShowGoBtn();
                    break;
                case eEnrollmentProgress.Failure:
                    m_View.ShowEnrollmentFailure();
                    break;
                case eEnrollmentProgress.Aborted:
                    m_View.ResetFeedText();
                    m_View.ResetUserFeedBack();
                    break;
            }
        }
    }
}
