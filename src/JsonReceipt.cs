/*
 * A serializable record of store name, transaction ID and payload text.
 */
using System;

[Serializable]
public class JsonReceipt
{
    public string Store;
    public string TransactionID;
    public string Payload;
}
