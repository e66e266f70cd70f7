/*
 * Shows a sensor discovery video in place of a still image when a media-player check passes;
 * otherwise only the image is shown. m_bVideoPlaying records whether myMediaElement has been
 * started. The visibility handler, the button and the media-ended handler all read or clear it, so
 * a running video is stopped and reloaded before it is played again. The visibility handler starts
 * playback only while the control is visible and FindSensorControl.m_iFindSensorPage equals 1.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

using NLog;
using SyraRia.TBAUtilities;

namespace SyraRia.FPR
{
    /// <summary>
    /// Interaction logic for SensorDiscoveryVideoPlayerControl.xaml
    /// </summary>
    public partial class SensorDiscoveryVideoPlayerControl : System.Windows.Controls.UserControl
    {
        private Logger		m_objLogger;

		/// <summary>
		/// True from Play until one of the handlers calls Stop. It decides whether a play request
		/// must first stop the video and reload the source.
		/// </summary>
		private bool		m_bVideoPlaying;

		public SensorDiscoveryVideoPlayerControl( )
        {
            InitializeComponent();

			m_bVideoPlaying = false;

			try
			{
				m_objLogger = LogManager.GetLogger( "SyraRia.FPR.log" );
			}
			catch( Exception exp1 )
			{
				m_objLogger = null;
			}

			// Clears the resources of the SensorDiscovery element every time the control unloads.
			this.Unloaded += delegate { SensorDiscovery.Resources.Clear(); };
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
			ProjectGlobal.LoadStrings( LayoutRoot );
        }

        /// <summary>
        /// Returns true when the session user has at least one enrolled finger reported by
        /// InitialSetup.IsEnrolledUser.
        /// </summary>
        private bool IsUserEnrolled()
        {
            InitialSetup objInit = new InitialSetup();
            int[] fingerPositionsEnrolled;
            int fingersEnrolled = 0;
            CLoginUserUtilities objLoginUtil = new CLoginUserUtilities();
            String userName = "", userDomain = "";
            objLoginUtil.GetSessionUser(ref userName, ref userDomain);

            objInit.IsEnrolledUser(userName, userDomain, out fingerPositionsEnrolled, out fingersEnrolled);
            if (fingersEnrolled > 0)
                return true;
            else return false;

      }

		/// <summary>
		/// On OS major versions below 6, this parses the registry PlayerVersion value and returns
		/// true when its leading number is greater than 9. It splits on the first comma, or on the
		/// first dot if there is no comma. For example, "10,0,0,3646" gives 10, so true;
		/// "9.0.0.4503" has no comma and gives 9, so false. On version 6 and above it returns true
		/// without reading anything.
		/// </summary>
		public bool CheckMediaPlay10( )
		{
			if ( Environment.OSVersion.Version.Major < 6 )
			{					
				try
				{
					string sPlayerVersion;
					// OpenSubKey returns null for a missing key. GetValue then throws, and the
					// empty catch falls through to return true.
					using ( Microsoft.Win32.RegistryKey objPlayerKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey( "Software\\Microsoft\\MediaPlayer\\PlayerUpgrade" ) )
					{
						sPlayerVersion = (string)objPlayerKey.GetValue( "PlayerVersion" );
					}
					if ( sPlayerVersion != null )
					{
						int iSeparatorPos		= 0;

						iSeparatorPos				= sPlayerVersion.IndexOf( ',' );

						// IndexOf returns -1 when the separator is absent, which takes the same
						// path as a separator at the start.
						if ( iSeparatorPos <= 0 || iSeparatorPos > ( sPlayerVersion.Length - 1 ) )
						{
							iSeparatorPos			= sPlayerVersion.IndexOf( '.' );

							if ( iSeparatorPos <= 0 || iSeparatorPos > ( sPlayerVersion.Length - 1 ) )
							{
								return( false );
							}

							string sMajorVersion	= sPlayerVersion.Substring( 0, iSeparatorPos );

							// Convert.ToInt32 throws on non-numeric text, which also ends at the
							// final return true.
							if ( System.Convert.ToInt32( sMajorVersion ) > 9 )
							{
								return( true );
							}
							else
							{
								return( false );
							}
						}
						else
						{
							string sMajorVersion	= sPlayerVersion.Substring( 0, iSeparatorPos );

							if ( System.Convert.ToInt32( sMajorVersion ) > 9 )
							{
								return( true );
							}
							else
							{
								return( false );
							}
						}
					}
					else
					{
						return( false );
					}
				}
				catch( Exception exp1 )
				{
				}
			}

			return( true );
		}

        private void StackPanel_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
			if ( CheckMediaPlay10() == true )
			{
				if ( m_objLogger != null ) m_objLogger.Trace( this.Visibility.ToString( ) );

				if ( this.IsVisible == true && FindSensorControl.m_iFindSensorPage == 1 )
				{
					try
					{
						// Stopping, clearing resources and reassigning Source reloads the video,
						// so it starts from the beginning instead of resuming.
						if ( m_bVideoPlaying == true )
						{
							myMediaElement.Stop( );
							myMediaElement.Resources.Clear();
							myMediaElement.Source = new Uri("Media\\SensorDiscovery.wmv", UriKind.Relative);
							m_bVideoPlaying = false;
						}

						myImage.Visibility		= System.Windows.Visibility.Hidden;
                        myMediaElement.Visibility = System.Windows.Visibility.Visible;

						myMediaElement.Play( );
						m_bVideoPlaying = true;
					}
					catch( Exception exp1 )
					{
					}
				}
				else
				{
					try
					{
						// Stops only a video that is playing while the image is hidden. In both
						// cases the element, not the image, is left visible.
						if ( myImage.Visibility != System.Windows.Visibility.Visible && m_bVideoPlaying == true )
						{
							myMediaElement.Stop( );
							myMediaElement.Resources.Clear();
							m_bVideoPlaying = false;
						}

						myImage.Visibility = System.Windows.Visibility.Hidden;
                        myMediaElement.Visibility = System.Windows.Visibility.Visible;
					}
					catch( Exception exp1 )
					{
					}
				}
			}
			else
			{
				// When the player check fails, only the still image is shown.
				myImage.Visibility				= System.Windows.Visibility.Visible;
				myMediaElement.Visibility		= System.Windows.Visibility.Hidden;
				myMediaElement.Resources.Clear();
			}
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
			try
			{
				if ( CheckMediaPlay10() == true )
				{
					if ( m_bVideoPlaying == true )
					{
						myMediaElement.Stop( );
						myMediaElement.Resources.Clear();
						myMediaElement.Source = new Uri("Media\\SensorDiscovery.wmv", UriKind.Relative);
						m_bVideoPlaying = false;
					}

					myMediaElement.Visibility = System.Windows.Visibility.Visible;

					// Blocks the UI thread for one second between showing the media element and
					// hiding the image.
					System.Threading.Thread.Sleep(1000);

					myImage.Visibility = System.Windows.Visibility.Hidden;

					myMediaElement.Play( );
					m_bVideoPlaying = true;
				}
			}
			catch( Exception exp1 )
			{
			}
        }

        /// <summary>
        /// Puts the image back and clears the flag, so the next play request starts without a stop
        /// and reload first.
        /// </summary>
        private void myMediaElement_MediaEnded(object sender, RoutedEventArgs e)
        {
			myMediaElement.Visibility = System.Windows.Visibility.Hidden;

			myMediaElement.Stop( );
			myMediaElement.Resources.Clear();

			myImage.Visibility = System.Windows.Visibility.Visible;

			m_bVideoPlaying = false;
        }
    }
}
