/*
 * Routes Escape key presses to observers and to a static stack of close actions that windows
 * register. Each press raises onBackButton, then runs the top close action, or raises
 * onNoBackAction if the stack is empty. The press never pops, so windows pair OnOpenWindow with
 * OnCloseWindow.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Assets._CrimeStories._Scripts.Observers.Events;
using UnityEngine;

namespace Assets._CrimeStories._Scripts.Managers
{
  internal class InputManager : ManagerBase
  {
    public interface IBackButton : IEventObserver
    {
      void OnBackButton();
    }

    public interface INoBackAction : IEventObserver
    {
      void OnNoBackAction();
    }

    [EventObservable(typeof(IBackButton))]
    private event Action onBackButton = () => { };

    [EventObservable(typeof(INoBackAction))]
    private event Action onNoBackAction = () => { };
    
    #region Init

    public InputManager() { }

    public override IEnumerator Init()
    {
      InitializationState.Value = EManagerInitState.Initialized;
      yield return null;
    }

    #endregion
    
    private void Update()
    {
      if (Input.GetKeyDown(KeyCode.Escape))
      {
        this.onBackButton();
        
        if (BackButtonStack.Count != 0)
        {
          // Peek rather than Pop: the invoked action stays on the stack until OnCloseWindow
          // removes it.
          var element = BackButtonStack.Peek();
          element.Invoke();
        }
        else
        {
          this.onNoBackAction();
        }
      }
    }

    /// <summary>
    /// Static, so every InputManager instance and caller shares one stack.
    /// </summary>
    private static readonly Stack<Action> BackButtonStack = new Stack<Action>();

    public static void OnCloseWindow()
    {
      // Pops whatever is on top, not a particular window's action; on an empty stack it does
      // nothing.
      if (BackButtonStack.Count != 0)
      {
        BackButtonStack.Pop();
      }
    }

    public static void OnOpenWindow(Action close)
    {
      BackButtonStack.Push(close);
    }
  }
}
