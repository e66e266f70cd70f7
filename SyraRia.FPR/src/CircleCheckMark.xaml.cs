/*
 * Shows one of three animated states (a swipe prompt, a check mark or a try-again mark), each
 * driven by a storyboard in the control's resources. Each public method begins its own storyboard
 * and removes the other two, so only one state's animation holds the shared properties at a time.
 * The constructor starts in the swipe state, and the Loaded and Unloaded handlers call methods
 * with empty bodies.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace SyraRia.FPR
{
  public partial class CircleCheckMark : UserControl
  {
    public CircleCheckMark()
    {
      InitializeComponent();
      this.Loaded += new RoutedEventHandler(delegate(object e, RoutedEventArgs i)
      {
        CircleCheckMarkLoaded();
      });

      this.Unloaded += new RoutedEventHandler(delegate(object e, RoutedEventArgs i)
      {
        CircleCheckMarkUnloaded();
      });
      
      ShowUnchecked();
    }
    
    private void CircleCheckMarkLoaded()
    {

    }

    private void CircleCheckMarkUnloaded()
    {

    }

      /// <summary>
      /// Begin is called with isControllable set to true because Remove(this) only takes effect on
      /// a storyboard that was started as controllable on this same element.
      /// </summary>
      public void ShowChecked()
      {
          ((Storyboard)Resources["ShowCheckMark"]).Begin(this, true);
          ((Storyboard)Resources["ShowSwipe"]).Remove(this);
          ((Storyboard)Resources["ShowTryAgain"]).Remove(this);
      }

      public void ShowUnchecked()
      {
          ((Storyboard)Resources["ShowSwipe"]).Begin(this, true);
          ((Storyboard)Resources["ShowCheckMark"]).Remove(this);
          ((Storyboard)Resources["ShowTryAgain"]).Remove(this);
      }

      public void ShowBadSwipe()
      {
          ((Storyboard)Resources["ShowTryAgain"]).Begin(this, true);
          ((Storyboard)Resources["ShowCheckMark"]).Remove(this);
          ((Storyboard)Resources["ShowSwipe"]).Remove(this);

      }
  }
}
