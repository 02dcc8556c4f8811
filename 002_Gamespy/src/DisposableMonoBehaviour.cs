using System;
using UnityEngine;

/// <summary>
/// A script whose object goes away when the script is disposed, for one-shot helpers that live on
/// an object of their own.
/// </summary>
public class DisposableMonoBehaviour : MonoBehaviour, IDisposable
{
	public void Dispose()
	{
		ObjectUtils.DestroyImmediate(gameObject);
	}
}
