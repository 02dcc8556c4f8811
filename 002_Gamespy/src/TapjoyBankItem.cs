/*
 * Calls AAds.Tapjoy.Launch(true) when OnTapjoyPressed is invoked on this bank item.
 */
using UnityEngine;

public class TapjoyBankItem : MonoBehaviour
{
    private void OnTapjoyPressed()
    {
		AAds.Tapjoy.Launch(true);
    }
}
