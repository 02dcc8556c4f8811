using System;
using UnityEngine;
using Gamespy.Common;

/// <summary>
/// One GripNetwork request under way: its object polls the request every frame until it is
/// complete, then destroys itself and gives the answer.
/// </summary>
public class GripNetwork_Request : GripNetwork_RequestBase
{
	private Func<RequestState> poll;
	private Action answer;

	/// <summary>
	/// Makes the request's object, kept across scene loads, that polls it from the next frame on.
	/// </summary>
	public static GripNetwork_Request Start(string name, Func<RequestState> poll, Action answer)
	{
		GameObject requestObject = new GameObject(name);
		DontDestroyOnLoad(requestObject);
		GripNetwork_Request request = requestObject.AddComponent<GripNetwork_Request>();
		request.poll = poll;
		request.answer = answer;
		return request;
	}

	void Update()
	{
		if (poll() != RequestState.Complete)
		{
			return;
		}
		ObjectUtils.DestroyImmediate(gameObject);
		answer();
	}
}
