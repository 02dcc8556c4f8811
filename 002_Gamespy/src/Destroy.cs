/*
 * Deletes its own GameObject on the first frame Update runs.
 */
using UnityEngine;

public class Destroy : MonoBehaviour
{
	void Update()
    {
		Destroy(gameObject);
	}
}
