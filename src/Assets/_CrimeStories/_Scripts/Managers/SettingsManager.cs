/*
 * Loads settings through the base class's local-then-remote path, then gives the model its save
 * and UI-reload actions, raises the load event and marks the manager initialized. Remote loading
 * always reports failure, so missing or invalid local data ends in a fresh Settings model.
 */
using Assets._CrimeStories._Scripts.Model;
using Assets._CrimeStories._Scripts.Observers.Events;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Assets._CrimeStories._Scripts.Managers
{
    internal class SettingsManager : SerializeManager<Settings>, SerializeManager<Settings>.ICreateNewSave
    {
        [EventObservable(typeof(ILoadSettings))]
        private event Action<Settings> onLoadSettings = (_) => { };
        public interface ILoadSettings : IEventObserver
        {
            void OnLoadSettings(Settings settings);
        }

        [EventObservable(typeof(IReloadUI))]
        private event Action ReloadUI = () => { };
        public interface IReloadUI : IEventObserver
        {
            void ReloadUI();
        }

        public override IEnumerator Init()
        {
            // Initialization is marked only inside this callback, which can run after Init's
            // single yield, since loading runs in coroutines.
            Load((()=>
            {
                Model.SetSaveAction(() => OnCreateNewSave(Model));
                Model.SetReloadUiAction(ReloadUI);
                onLoadSettings(Model);
                InitializationState.Value = EManagerInitState.Initialized;
                return;
            }));
            yield return null;
        }

        protected override IEnumerator LoadRemote(Action<Settings> onSuccess, Action<Exception> onFailure)
        {
            // Failing here sends Load to CreateNew whenever the local file is missing, unreadable
            // or last saved invalid.
            onFailure(new NotImplementedException());
            yield return null;
        }

        public void OnCreateNewSave(Settings settings)
        {
            Save(true, string.Empty, () =>
            {
                Debug.Log("Save settings success");
            });
        }

        /// <summary>
        /// Reporting success at once lets RunSave's remote step raise the remote-success event
        /// without any upload.
        /// </summary>
        protected override IEnumerator SaveRemote(bool forece, string remoteID, Action onSuccess, Action<Exception> onFailure)
        {
            onSuccess();
            yield return null;
        }
    }
}
