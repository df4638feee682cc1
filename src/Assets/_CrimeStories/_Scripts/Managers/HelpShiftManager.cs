/*
 * Installs the Helpshift SDK during manager initialization, then hands IOnHelp observers an action
 * that opens its FAQ screen. ShowFAQ and the quit hook do nothing while _help is still null.
 */
using System;
using System.Collections;
using Assets._CrimeStories._Scripts.Observers.Events;

namespace Assets._CrimeStories._Scripts.Managers
{
  internal class HelpShiftManager : ManagerBase
  {
    public interface IOnHelp : IEventObserver
    {
      void OnHelp(Action helpAction);
    }
    
    [EventObservable(typeof(IOnHelp))]
    private event Action<Action> onHelp = a => { };

    private Helpshift.HelpshiftSdk _help;
    
    #region Init

    public HelpShiftManager() { }

    public override IEnumerator Init()
    {
      _help = Helpshift.HelpshiftSdk.getInstance();
      _help.install();
      
      onHelp(ShowFAQ);
      
      InitializationState.Value = EManagerInitState.Initialized;

      yield return null;
      
    }

    private void OnApplicationQuit()
    {
      if (_help != null)
      {
        _help.onApplicationQuit();
      }
    }
    
    #endregion
    
    public void ShowFAQ()
    {
      if (_help != null)
      {
        _help.showFAQs();
      }
    }
    
  }
}
