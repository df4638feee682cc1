/*
 * Shows a cooldown time as HH:MM:SS. Awake adds a handler to ManagerBase.OnPreInit that passes
 * this object in as an event observer. It also subscribes to
 * InitGameBehaviour.AllManagersInitialized and clears the label once that stream yields true. The
 * subscription is kept in binds and disposed in OnDestroy. OnCooldownTimeChange writes the time,
 * or blanks the label when IsKeyLimit is true.
 */
using System;
using System.Collections.Generic;
using Assets._CrimeStories._Scripts.Observers.Events;
using Assets._CrimeStories._Scripts.Observers.Methods;
using TMPro;
using UniRx;
using UnityEngine;

/// <summary>
///     Компонент счетчика жетонов
/// </summary>
public class TicketsCounterComponent : MonoBehaviour, ModelManager.IOnCooldownTimeChange, IEventObserver
{
    public TextMeshProUGUI label;

    //список биндов
    private readonly List<IDisposable> binds = new List<IDisposable>();

    protected void Awake()
    {
        ManagerBase.OnPreInit += ManagerBase_OnPreInit;
        Bind();
    }

    private void ManagerBase_OnPreInit(Action<IEventObserver> addEventObserver, Action<IMethodObserver> addMethodObserver)
    {
        addEventObserver(this);
    }

    protected virtual void OnDestroy()
    {
        Unbind();
    }

    private void Bind()
    {
        binds.Add(InitGameBehaviour.AllManagersInitialized
            .Where(a => a)
            .Subscribe(_ => RegisterToManager()));
    }

    private void Unbind()
    {
        // Disposing from the end means RemoveAt never shifts an entry that has not yet been
        // visited.
        for (var i = binds.Count - 1; i >= 0; i--)
        {
            binds[i].Dispose();
            binds.RemoveAt(i);
        }
    }

    //регистрация на получение оповещения об обновлении счетчика
    private void RegisterToManager()
    {
        label.text = string.Empty;
    }

    /// <summary>
    ///     обновление времени
    /// </summary>
    /// <param name="seconds"></param>
    public void OnCooldownTimeChange(int seconds)
    {
        if (!ModelManager.Instance.IsKeyLimit())
        {
            // Each part is padded to two digits. For example, 3725 seconds gives 01:02:05.
            var hourConverted = (TimeSpan.FromSeconds(seconds).Hours < 10 ? "0" : "") +
                                TimeSpan.FromSeconds(seconds).Hours;
            var minuteConverted = (TimeSpan.FromSeconds(seconds).Minutes < 10 ? "0" : "") +
                                  TimeSpan.FromSeconds(seconds).Minutes;
            var secondConverted = (TimeSpan.FromSeconds(seconds).Seconds < 10 ? "0" : "") +
                                  TimeSpan.FromSeconds(seconds).Seconds;
            label.text = $"{hourConverted}:{minuteConverted}:{secondConverted}";
        }
        else
        {
            label.text = string.Empty;
        }
    }
}
