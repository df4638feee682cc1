using System.Collections.Generic;

namespace Assets._CrimeStories._Scripts.IAP
{
    /// <summary>
    /// Shop offers from the IAP engagement: "iap_offer_{i}" models, "iap_{type}_offer_{i}" lists,
    /// "iap_{type}_offer_special" and the IAP name in "iap_popup_offer".
    /// </summary>
    public class IAPConfig
    {
        private readonly List<IAPModel> models = new List<IAPModel>();

        public IAPConfig(Dictionary<string, object> parameters)
        {
            // Indices start at 1 and stop at the first gap: with iap_offer_1, 2 and 4 present,
            // only 1 and 2 are read.
            for (int i = 1; parameters.ContainsKey($"iap_offer_{i}"); i++)
            {
                models.Add(new IAPModel(i, parameters));
            }
            DiamondOffers = GetOffers(GameProductType.diamond, parameters);
            KeyOffers = GetOffers(GameProductType.key, parameters);
            DiamondOfferSpecial = new IAPOffer("special", GameProductType.diamond, parameters);
            KeyOfferSpecial = new IAPOffer("special", GameProductType.key, parameters);
            object popup;
            parameters.TryGetValue("iap_popup_offer", out popup);
            // A missing key or a value that is not a string leaves PopupOffer null.
            PopupOffer = popup as string;
        }

        public IEnumerable<IAPOffer> DiamondOffers { get; private set; }
        public IEnumerable<IAPOffer> KeyOffers { get; private set; }
        public IAPOffer DiamondOfferSpecial { get; private set; }
        public IAPOffer KeyOfferSpecial { get; private set; }
        public string PopupOffer { get; private set; }

        public IAPModel this[string iapName]
        {
            // A null name matches nothing, not even a model whose IAPName is null.
            get { return models.Find(m => iapName != null && m.IAPName == iapName); }
        }

        public void SetProductIds(Dictionary<string, string> iapNameToStoreId)
        {
            foreach (var model in models)
            {
                string id = null;
                // Every model is overwritten: a null name, or a name absent from the map, sets
                // ProductID back to null.
                if (model.IAPName != null)
                {
                    iapNameToStoreId.TryGetValue(model.IAPName, out id);
                }
                model.ProductID = id;
            }
        }

        private static List<IAPOffer> GetOffers(GameProductType type, Dictionary<string, object> parameters)
        {
            var offers = new List<IAPOffer>();
            // The type prints by its enum name, giving keys such as iap_diamond_offer_1.
            for (int i = 1; parameters.ContainsKey($"iap_{type}_offer_{i}"); i++)
            {
                offers.Add(new IAPOffer(i, type, parameters));
            }
            return offers;
        }
    }
}
