// Stand-in for NGUI 2.x UIImageButton: a button that swaps its sprite on hover and press; with nothing drawn it only marks the button.
using UnityEngine;

public class UIImageButton : MonoBehaviour
{
}
