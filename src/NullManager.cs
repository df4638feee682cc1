/*
 * Does no start-up work beyond reporting itself initialized.
 */
using System.Collections;

public class NullManager : ManagerBase 
{
	public override IEnumerator Init()
	{
		InitializationState.Value = EManagerInitState.Initialized;
		yield return null;
	}
}
