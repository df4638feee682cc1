/*
 * Signs into Firebase with a serialized email and password, saves shop and gift configs to the
 * database, and uploads asset bundle files to Android or iOS storage. Awake creates the service
 * wrappers, which Start's optional auto-login and every public action then use. Upload coroutines
 * call PutFile, which skips files already sent in that run. PutFile raises the shared Status
 * counter for each upload it starts and lowers it in either callback. WaitForPut holds a coroutine
 * until that counter reaches zero, so bundles go up in batches.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Assets._CrimeStories._Scripts.Model;
using Assets._CrimeStories._Scripts.Google;
using Assets._CrimeStories._Scripts.AssetBundles;
using Firebase.Auth;

namespace Assets._CrimeStories._Scripts.Utils
{
    public class FirebaseEditorDB : MonoBehaviour
    {
        [SerializeField]
        private string email = "editor@studio.example";
        [SerializeField]
        private string password = "YOUR_PASSWORD";

        public TextMeshProUGUI serverType;

        public TextMeshProUGUI console;

        public TMP_InputField playerIDInput;

        public TMP_InputField messageInput;

        public TMP_InputField amountInput;

        public Toggle isDiamondGift;

        [SerializeField]
        private bool autoLogin = true;

        private GoogleDatabase Database { get; set; }
        private GoogleAuth Auth { get; set; }
        private GoogleStorage StorageAndroid { get; set; }
        private GoogleStorage StorageIOS { get; set; }
        /// <summary>
        /// Counts uploads started by PutFile whose callbacks have not yet run; it is shared by
        /// every upload coroutine on this component, so concurrent uploads wait on each other.
        /// </summary>
        private int Status { get; set; }

        private void Awake()
        {
            // Each wrapper is handed this component's StartCoroutine; the two storage wrappers
            // differ only by their "android" or "ios" argument.
            Database = new GoogleDatabase(StartCoroutine, "https://your-project-id.firebaseio.com/");
            Auth = new GoogleAuth(StartCoroutine);
            StorageAndroid = new GoogleStorage("android", StartCoroutine);
            StorageIOS = new GoogleStorage("ios", StartCoroutine);
            Status = 0;
            serverType.text = "Debug database";
            serverType.text = "RELEASE database";
        }

        private void Start()
        {
            // Start follows Awake, so Auth already exists when auto-login runs.
            if (autoLogin)
            {
                Login();
            }
        }

        public void PutConfig(ShopConfig config)
        {
            Database.Save(config, () =>
            {
                Debug.LogFormat("Success: {0}", config.ID);
            }, exc =>
            {
                Debug.LogException(exc);
            });
        }

        /// <summary>
        /// int.Parse throws on empty or non-numeric amount text, so nothing is saved in that case.
        /// </summary>
        public void SendGiftButton()
        {
            GiftConfig config = new GiftConfig(playerIDInput.text);
            config.isDiamondsGift = isDiamondGift.isOn;
            config.rewardAmount = int.Parse(amountInput.text);
            config.messageForUser = messageInput.text;
            SendGift(config);
        }

        public void SendGift(GiftConfig config)
        {
            // Unlike PutConfig, the outcome is also written to the on-screen console text.
            Database.Save(config, () =>
            {
                Debug.LogFormat("Success: {0}", config.ID);
                console.text = string.Format("Success: {0}", config.ID);
            }, exc =>
            {
                Debug.LogException(exc);
                console.text = exc.Message;
            });
        }

        private IEnumerator WaitForPut()
        {
            // Returns at once when nothing is pending; otherwise it yields one frame at a time
            // until the count drops to zero.
            while (Status != 0)
            {
                yield return null;
            }
        }

        public void PutBundleAndroid(ShopConfig config)
        {
            StartCoroutine(UploadBundles(StorageAndroid, config, "AssetBundles/Android/"));
        }

        public void PutBundleIOS(ShopConfig config)
        {
            StartCoroutine(UploadBundles(StorageIOS, config, "AssetBundles/iOS/"));
        }

        public void PutBundleArticyAndroid(ShopConfig config)
        {
            StartCoroutine(UploadBundlesArticy(StorageAndroid, config, "AssetBundles/Android/"));
        }

        public void PutBundleArticyIOS(ShopConfig config)
        {
            StartCoroutine(UploadBundlesArticy(StorageIOS, config, "AssetBundles/iOS/"));
        }

        /// <summary>
        /// Shop and localization uploads get no wait of their own; the first book's wait covers
        /// them. Each book's UI and promo art form one batch, then each chapter's bundle plus its
        /// asset bundles form the next.
        /// </summary>
        private IEnumerator UploadBundles(GoogleStorage storage, ShopConfig config, string path)
        {       
            List<string> sended = new List<string>(
                );
            PutFile(storage, config.ShopBundleInfo(), path, ref sended);
            PutFile(storage, config.LocalizationBundleInfo(), path, ref sended);

            foreach (var book in config.Books)
            {
                PutFile(storage, book.UIInfo(), path, ref sended);
                PutFile(storage, book.PromoArtInfo(), path, ref sended);
                yield return WaitForPut();
                foreach (var chapter in book.Chapters)
                {
                    PutFile(storage, chapter.BookInfo(), path, ref sended);
                    foreach (var bundleInfo in chapter.AssetInfo())
                    {
                        PutFile(storage, bundleInfo, path, ref sended);
                    }
                    yield return WaitForPut();
                }
            }
            Debug.Log("Success put bundles!!");
        }

        /// <summary>
        /// Uploads only each book's UI, promo art and chapter bundles; a book's chapter uploads are
        /// awaited by the next book's wait or by the final one.
        /// </summary>
        private IEnumerator UploadBundlesArticy(GoogleStorage storage, ShopConfig config, string path)
        {
            List<string> sended = new List<string>();

            foreach (var book in config.Books)
            {
                PutFile(storage, book.UIInfo(), path, ref sended);
                PutFile(storage, book.PromoArtInfo(), path, ref sended);
                yield return WaitForPut();
                foreach (var chapter in book.Chapters)
                {
                    PutFile(storage, chapter.BookInfo(), path, ref sended);
                }
            }
            yield return WaitForPut();
            Debug.Log("Success put articy bundles!!");
        }

        private void PutFile(GoogleStorage storage, BundleInfo info, string path, ref List<string> sended)
        {
            // Deduplication uses the BundleInfo's string form, so a bundle shared by several books
            // or chapters is uploaded once per run.
            if (!sended.Contains(info.ToString()))
            {
                sended.Add(info.ToString());

                Status++;
                // The local source is dataPath plus the platform folder plus info.Path; for
                // example, "AssetBundles/Android/" and "b1/ui" give
                // "<dataPath>/AssetBundles/Android/b1/ui". The storage name is info.Path alone.
                string bundlePath = Path.Combine(Application.dataPath, path);
                bundlePath = Path.Combine(bundlePath, info.Path);

                storage.Upload(bundlePath, info.Path, () =>
                {
                    // Both callbacks lower Status, so a failed upload does not stall WaitForPut.
                    Status--;
                    Debug.LogFormat("Success put file {1}{0}", info, path);
                }, exc =>
                {
                    Status--;
                    Debug.LogErrorFormat("Failed put file {1}{0}", info, path);
                    Debug.LogException(exc);
                });
            }
        }

        public void Login()
        {
            // Credentials come from the serialized fields; success and failure are only logged.
            Auth.SignInWithCredential(EmailAuthProvider.GetCredential(email, password), (user) =>
            {
                Debug.LogFormat("Login success: {0}", user.UserId);
            }, (exception) =>
            {
                Debug.LogException(exception);
            });
        }

        public void CreateUser()
        {
            // Registers a new account with the same serialized email and password; the outcome is
            // only logged.
            Auth.CreateUserWithEmailAndPassword(email, password, (user) =>
            {
                Debug.LogFormat("Create user success: {0}", user.UserId);
            }, (exc) =>
            {
                Debug.LogException(exc);
            });
        }
    }
}
