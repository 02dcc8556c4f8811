/*
 * Once on wake, this hands every SimpleColliderBehavior returned by GetComponentsInChildren to the
 * Loader singleton's DestroyObject, then disables itself.
 */
using UnityEngine;

[AddComponentMenu("Scripts/Collision/RemoveChildSimpleColliders")]
public class RemoveChildSimpleColliders : MonoBehaviour
{
    public RemoveChildSimpleColliders()
    {
    }
    void Awake()
    {
        SimpleColliderBehavior[] cb = GetComponentsInChildren<SimpleColliderBehavior>();
        foreach (SimpleColliderBehavior sc in cb) {
            SingletonMonoBehavior<Loader>.Instance.DestroyObject(sc);
        }
        enabled = false;
    }
}
