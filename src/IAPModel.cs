/*
 * Parses one purchasable pack from the parameter "iap_offer_{index}". The value is split on ";?/".
 * Only a split with exactly eight parts is read, as name, bonus, first and second reward amounts,
 * small and big image names, then the two reward type names. Any other count leaves every field at
 * its default. Amounts are stored as long and exposed through int casts. ProductID is not part of
 * the parsed value and is set by the caller.
 */
using System.Collections.Generic;
using Assets._CrimeStories._Scripts.Model;

public class IAPModel : BaseDeltaModel
{
    private string iapName;
    private bool updated;
    private long bonus;
    private GameProductType vG1;
    private long vG1Amount;
    private GameProductType vG2;
    private long vG2Amount;
    private string imgSmall;
    private string imgBig;

    public string ProductID { get; set; }

    public string IAPName
    {
        get { return iapName;}
    }

    public int Bonus
    {
        // Values beyond the int range wrap in the unchecked cast.
        get {return (int)bonus;}
    }

    public GameProductType VG1
    {
        get {return vG1;}
    }

    public int VG1Amount
    {
        get {return (int)vG1Amount;}
    }

    public GameProductType VG2
    {
        get {return vG2;}
    }

    public int VG2Amount
    {
        get {return (int)vG2Amount;}
    }

    public string ImgSmall
    {
        get { return imgSmall; }
    }

    public string ImgBig
    {
        get { return imgBig; }
    }
    
    public IAPModel(int index, Dictionary<string, object> parameters)
    {
        var offerValue = string.Empty;
        TryGetValue($"iap_offer_{index}", parameters, ref offerValue);

        var splited = offerValue.Split(new [] {";?/"}, System.StringSplitOptions.RemoveEmptyEntries);

        if (splited.Length == 8)
        {
            iapName = splited[0];
            // A part that does not parse leaves the field at 0, e.g. "ten" gives a bonus of 0.
            long.TryParse(splited[1], out bonus);
            long.TryParse(splited[2], out vG1Amount);
            long.TryParse(splited[3], out vG2Amount);
            imgSmall = splited[4];
            imgBig = splited[5];
            // Type names come last even though their amounts come earlier. "Diamond" and "DIAMOND"
            // both map to diamond because of the lowercase switch.
            vG1 = GetProductType(splited[6]);
            vG2 = GetProductType(splited[7]);
        }
    }

    private GameProductType GetProductType(string name)
    {
        switch (name.ToLower())
        {
            case "diamond":
                return GameProductType.diamond;
            case "key":
                return GameProductType.key;
            default:
                return GameProductType.none;
        }
    }


}
