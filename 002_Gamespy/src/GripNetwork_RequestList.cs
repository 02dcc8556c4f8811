/*
 * Tracks outstanding requests so they can all be cancelled together.
 */
using UnityEngine;
using System.Collections.Generic;

public class GripNetwork_RequestList  {

	List<GripNetwork_RequestBase> requests = new List<GripNetwork_RequestBase>();

	public void Add(GripNetwork_RequestBase request)
	{
		requests.Add(request);
		// Pruning happens only on Add: destroyed requests compare equal to null under Unity's
		// equality, so they drop out here.
		RemoveCompletedRequests();
	}

	public void CancelAll()
	{
		foreach(GripNetwork_RequestBase request in requests)
		{
			// Skips requests whose objects are already destroyed.
			if(request != null)
			{
				request.Cancel();
			}
		}
		// A fresh list replaces the old one, dropping every cancelled request.
		requests = new List<GripNetwork_RequestBase>();
	}

	private void RemoveCompletedRequests()
	{
		requests.RemoveAll(request => 
		                   {
			if(request == null)
			{
				return true;
			}
			return false;
			}
		);
	}
}
