/*
 * A disposable transaction that reports its state through Result and passes itself to
 * RequestTransactionStart.
 */
using System;
using UniRx;

public interface ITransaction : IDisposable
{
    ReactiveProperty<ETransactionResult> Result { get; }

    event Action<ITransaction> RequestTransactionStart;

    void Start();
}
