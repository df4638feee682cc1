using UnityEngine;

namespace Assets._CrimeStories._Scripts.IAP
{
    /// <summary>
    /// Splits a Unity IAP receipt into the Google purchase data and its signature.
    /// </summary>
    public static class IAPReceiptHelper
    {
        public static string GetSignatureFromReceipt(string receipt)
        {
            return GetPayload(receipt).signature;
        }

        public static string GetPurchaseDataFromReceipt(string receipt)
        {
            return GetPayload(receipt).json;
        }

        private static JsonAndroidPayload GetPayload(string receipt)
        {
            return JsonUtility.FromJson<JsonAndroidPayload>(JsonUtility.FromJson<JsonReceipt>(receipt).Payload);
        }
    }
}
