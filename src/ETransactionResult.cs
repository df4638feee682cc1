/// <summary>
/// The state of an ITransaction, which it reports through its Result property.
/// </summary>
public enum ETransactionResult
{
    Ongoing,
    Success,
    Error,
    Cancelled
}
