/*
 * Builds one shop offer from a parameters dictionary. The constructor reads the value under the
 * key "iap_{type}_offer_{index}" through TryGetValue, starting from an empty string, and splits it
 * on ";?/". Only a split with exactly four parts fills the IAP name, offer name, background color
 * and style, in that order; any other count leaves all four null. The int constructor formats the
 * index and forwards to the string constructor.
 */
using System.Collections.Generic;
using Assets._CrimeStories._Scripts.Model;

namespace Assets._CrimeStories._Scripts.IAP
{
    public class IAPOffer : BaseDeltaModel
    {
        private string offerName;
        private string iapName;
        private string backgroundColor;
        private string style;

        public IAPOffer(int index, GameProductType type, Dictionary<string, object> parameters) : this(index.ToString(), type, parameters)
        {
        }
        
        public IAPOffer(string index, GameProductType type, Dictionary<string, object> parameters)
        {
            {
                var offerValue = string.Empty;
                TryGetValue($"iap_{type}_offer_{index}", parameters, ref offerValue);

                // RemoveEmptyEntries drops empty segments, so "a;?/;?/b;?/c;?/d" still gives four
                // parts. A value that was never filled splits to zero parts.
                var splited = offerValue.Split(new[] {";?/"}, System.StringSplitOptions.RemoveEmptyEntries);

                if (splited.Length == 4)
                {
                    iapName = splited[0];
                    offerName = splited[1];
                    backgroundColor = splited[2];
                    style = splited[3];
                }
            }
        }

        public string OfferName
        {
            get { return offerName; }
        }

        public string IAPName
        {
            get { return iapName; }
        }

        public string BackgroundColor
        {
            get { return backgroundColor; }
        }

        public string Style
        {
            get { return style; }
        }
    }
}
