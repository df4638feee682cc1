using Assets._CrimeStories._Scripts.Observers.Events;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
#if UNITY_ANDROID
using UnityEngine.Android;
#endif

namespace Assets._CrimeStories._Scripts.Managers
{
    internal abstract class SerializeManager<T> : ManagerBase where T : IValidation, IStreamSerializable<T>, new()
    {
        [SerializeField]
        private string fileName;
        [SerializeField]
        private string validationKey;

        private Coroutine SaveCoroutine { get; set; }

        public T Model { get; protected set; }

        public string FileName => fileName;
        public string ValidationKey => validationKey;

        public string FilePath => Path.Combine(Application.persistentDataPath, FileName);
        protected bool FileExists => File.Exists(FilePath);

        protected IEnumerator LoadLocal(Action<T> onSuccess, Action<Exception> onFailure)
        {
            if (FileExists is true)
            {
                var model = new T();
                using (var file = File.Open(FilePath, FileMode.Open))
                {
                    try
                    {
                        model = model.Deserialzie(file);
                        file.Close();
                    }
                    catch (Exception e)
                    {
                        file.Close();
                        onFailure(e);
                        yield break;
                    }
                }
                onSuccess(model);
                yield return null;
            }
            else
            {
                onFailure(new FileNotFoundException(FilePath));
            }
        }

        protected IEnumerator SaveLocal(Action onSuccess, Action<Exception> onFailure, uint bufferSize = 10240)
        {
            // RunSave keeps the returned Coroutine as its lock, so no callback may run before it is returned.
            yield return null;
            if (Model is not null)
            {
                using (var file = File.Open(FilePath, FileMode.Create))
                {
                    Stream serialized = null;
                    try
                    {
                        serialized = Model.Serialize();
                        serialized.Position = 0;
                    }
                    catch (Exception e)
                    {
                        if (serialized is not null)
                        {
                            serialized.Close();
                        }
                        onFailure(e);
                        yield break;
                    }

                    byte[] buffer = new byte[bufferSize];
                    int readBytes = 0;
                    while ((readBytes = serialized.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        file.Write(buffer, 0, readBytes);
                        yield return null;
                    }
                    if (serialized is not null)
                    {
                        serialized.Close();
                    }
                    onSuccess();
                }
            }
            else
            {
                onFailure(new NullReferenceException("Model is null: " + Model));
            }
        }

        private IEnumerator RunSave(bool forceRemote, string remoteID, Action OnSuccess)
        {
            while (SaveCoroutine is not null)
            {
                yield return null;
            }
            SaveCoroutine = StartCoroutine(SaveLocal((() =>
            {
                onLocalSaveSuccess();
                SaveCoroutine = null;
                OnSuccess();
                StartCoroutine(SaveRemote(forceRemote, remoteID, (() =>
                {
                    onRemoteSaveSuccess();
                    return;
                }), (remoteExc =>
                {
                    Debug.LogWarning($"RemoteSave throw exception {remoteExc}");
                    onRemoteSaveFailed(remoteExc);
                    return;
                })));
                SetValidationKey(true);
                return;
            }), (localExc =>
            {
                SaveCoroutine = null;
                Debug.LogError($"LocalSave throw exception {localExc}");
                SetValidationKey(false);
                onLocalSaveFaild(localExc);
            }), 10240));
        }

        protected abstract IEnumerator LoadRemote(Action<T> onSuccess, Action<Exception> onFailure);

        protected abstract IEnumerator SaveRemote(bool forece, string remoteID, Action onSuccess, Action<Exception> onFailure);

        protected void Load(Action onSuccess)
        {
            if (LastSaveValidationPass() is true)
            {
                StartCoroutine(LoadLocal((localModel =>
                {
                    Debug.Log("Load local model success!");
                    Model = localModel;
                    onSuccess();
                    return;
                }), (localExc =>
                {
                    Debug.LogError($"LoadLocal throw exception: {localExc}");
                    StartCoroutine(LoadRemote((remoteModel =>
                    {
                        if (remoteModel is null)
                        {
                            Debug.LogError($"LoadRemote return null value");
                            CreateNew(onSuccess);
                            return;
                        }
                        Debug.Log("Load remote model success!");
                        Model = remoteModel;
                        onSuccess();
                        return;
                    }), (remoteExc =>
                    {
                        Debug.LogError($"LoadRemote throw exception: {remoteExc}");
                        CreateNew(onSuccess);
                        return;
                    })));
                    return;
                })));
            }
            else
            {
                if (FileExists)
                {
                    Debug.LogError("Last validation not pass, try load remote save!");
                }
                StartCoroutine(LoadRemote((remoteModel =>
                {
                    if (remoteModel is not null)
                    {
                        Debug.Log("Load remote model success!");
                        Model = remoteModel;
                        onSuccess();
                    }
                    else
                    {
                        Debug.LogError($"LoadRemote return null value");
                        CreateNew(onSuccess);
                    }
                    return;
                }), (remoteExc =>
                {
                    Debug.LogError($"LoadRemote throw exception: {remoteExc}");
                    CreateNew(onSuccess);
                    return;
                })));
            }
        }

        private void CreateNew(Action onSuccess)
        {
            Debug.LogFormat("Create new model: {0}", typeof(T));
            Model = new T();
            onSuccess();
            onCreateNewSave(Model);
        }

        protected void Save(bool forceRemote, string remoteID,Action OnSuccess)
        {
            if (Model is not null)
            {
                if (Model.Validate() is true)
                {
                    StartCoroutine(RunSave(forceRemote, remoteID, OnSuccess));
                }
                else
                {
                    Debug.LogError("Model validation not pass");
                    SetValidationKey(false);
                    onValidationNotPass(new Exception());
                }
            }
             
        }
        private bool LastSaveValidationPass()
        {
            if (PlayerPrefs.HasKey(ValidationKey) is false)
            {
                return false;
            }
            return PlayerPrefs.GetInt(ValidationKey) == 0;
        }
        private void SetValidationKey(bool validationPass)
        {
            PlayerPrefs.SetInt(ValidationKey, validationPass ? 0 : 1);
        }

        [EventObservable(typeof(SerializeManager<>.ICreateNewSave))]
        private event Action<T> onCreateNewSave = (T _) => { };
        public interface ICreateNewSave : Observers.Events.IEventObserver
        {
            void OnCreateNewSave(T model);
        }

        [EventObservable(typeof(SerializeManager<>.IValidationNotPass))]
        private event Action<Exception> onValidationNotPass = (_) => { };
        public interface IValidationNotPass : Observers.Events.IEventObserver
        {
            void OnValidationNotPass(Exception exception);
        }

        [EventObservable(typeof(SerializeManager<>.ILocalSaveFailed))]
        private event Action<Exception> onLocalSaveFaild = (_) => { };
        public interface ILocalSaveFailed : Observers.Events.IEventObserver
        {
            void OnLocalSaveFailed(Exception exception);
        }

        [EventObservable(typeof(SerializeManager<>.ILocalSaveSuccess))]
        private event Action onLocalSaveSuccess = () => { };
        public interface ILocalSaveSuccess : Observers.Events.IEventObserver
        {
            void OnLocalSaveSuccess();
        }

        [EventObservable(typeof(SerializeManager<>.IRemoteSaveFailed))]
        private event Action<Exception> onRemoteSaveFailed = (_) => { };
        public interface IRemoteSaveFailed : Observers.Events.IEventObserver
        {
            void OnRemoteSaveFailed(Exception exception);
        }

        [EventObservable(typeof(SerializeManager<>.IRemoteSaveSuccess))]
        private event Action onRemoteSaveSuccess = () => { };
        public interface IRemoteSaveSuccess : Observers.Events.IEventObserver
        {
            void OnRemoteSaveSuccess();
        }

        public void SaveLocalForDebug(string tempFileName)
        {
            if (Model is not null)
            {
                using (var file = File.Open(Path.Combine(Application.persistentDataPath, tempFileName), FileMode.Create))
                {
                    Stream serialized = null;
                    try
                    {
                        serialized = Model.Serialize();
                        serialized.Position = 0;
                    }
                    catch (Exception)
                    {
                        if (serialized is not null)
                        {
                            serialized.Close();
                        }
                        return;
                    }

                    byte[] buffer = new byte[2048];
                    int readBytes = 0;
                    while ((readBytes = serialized.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        file.Write(buffer, 0, readBytes);                     
                    }
                    if (serialized is not null)
                    {
                        serialized.Close();
                    }
                }
            }
        }
        public bool LoadLocalForDebug(string tempFileName)
        {
            string filePath = Path.Combine(Application.persistentDataPath, tempFileName);
            if (File.Exists(filePath) is true)
            {
                T model = new T();
                using (var file = File.Open(filePath, FileMode.Open))
                {
                    try
                    {
                        model = model.Deserialzie(file);
                        Model = model;
                        file.Close();
                        return true;
                    }
                    catch (Exception)
                    {
                        file.Close();
                        return false;
                    }
                }
            }
            else
            {
                Debug.LogWarning($"File not found when load debug save.");
                return false;
            }
        }
    }
}
