/*
 * Asks an SNTP server for the local clock's offset from UTC and passes the result to a callback
 * supplied by the caller, then destroys its own GameObject. GetUTCOffset starts the query. The
 * completion handler only stores the result and offset and sets the volatile isDone flag. Update
 * polls that flag each frame and calls WhenDone, so the callback runs from Update rather than from
 * the handler. Every outcome, whether success, a failed start or an exception, ends in WhenDone.
 */
using System;

using DaveyM69.Components;



using DaveyM69.Components.SNTP;

using UnityEngine;



/// <summary>
/// Queries an NTP server through the SNTP client to find the offset between the local clock and UTC,
/// and reports it to the caller from the main thread.
/// </summary>
public class GripNetwork_GetUTCOffset : DisposableMonoBehaviour
{
    /// <summary>
    /// Captured when the request starts, so warnings and errors logged later point back to the code
    /// that asked for the offset.
    /// </summary>
    private string stackTrace;

    private GripNetwork.Result mResult = GripNetwork.Result.Failed;
    private double mRetrievedOffset;
    /// <summary>
    /// Set by the completion handler after mResult and mRetrievedOffset are written, and polled by
    /// Update.
    /// </summary>
    private volatile bool isDone;

    private Action<GripNetwork.Result, double> mWhenDone;
    
    private SNTPClient mSNTPClient;
    
    public void GetUTCOffset(Action<GripNetwork.Result, double> whenDone)
    {
        mWhenDone = whenDone;
        stackTrace = GenericUtils.StackTrace();

        try
        {
            mSNTPClient = new SNTPClient();

            mSNTPClient.QueryServerCompleted += (sender, e) =>
            {
                // A failed query is reported as Failed with an offset of 0.
                if (!e.Succeeded)
                {
                    mResult = GripNetwork.Result.Failed;
                    mRetrievedOffset = 0;
                }
                else
                {
                    mResult = GripNetwork.Result.Success;
                    mRetrievedOffset = e.Data.LocalClockOffset;
                }
        
                isDone = true;
            };
    
            // A false return is treated as an immediate failure, delivered without waiting for
            // Update.
            if(!mSNTPClient.QueryServerAsync())
            {
                WhenDone(GripNetwork.Result.Failed, 0);
            }
        }
        catch (System.Exception e)
        {
            Debug.LogError("Caught Gamespy Exception:" + e);
            WhenDone(GripNetwork.Result.Failed, 0);
            ObjectUtils.DestroyImmediate(gameObject);
        }
    }

	void Update () 
    {
        if(!isDone)
        {
            return;
        }

        WhenDone(mResult, mRetrievedOffset);
    }

    void WhenDone(GripNetwork.Result result, double retrievedOffset)
    {
        // Clearing the field before invoking means a second WhenDone call finds no callback and
        // logs an error instead of calling it twice.
        Action<GripNetwork.Result, double> del = mWhenDone;
        mWhenDone = null;

        if(result != GripNetwork.Result.Success)
        {
            Debug.LogWarning("GripNetwork_GetUTCOffset " + result + ":\n" + stackTrace);
        }

        if(del == null)
        {
            Debug.LogError("GripNetwork_GetUTCOffset callback is null:\n" + stackTrace);
        }
        else
        {
            del(result, retrievedOffset);
        }

        // Destroying the object also stops Update from running again.
        ObjectUtils.DestroyImmediate(gameObject);
    }
	
}
