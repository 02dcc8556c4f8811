/*
 * Tracks one in-app purchase while a progress panel is shown. StartIAP sends the request and
 * registers the caller's callback, and the result arrives through the public Send, which only
 * records it. Update dismisses the panel once the state leaves ACTIVE or the timeout passes. After
 * the panel becomes inactive, it reports the state through the private Send, which calls the
 * callbacks once, clears them and disables the component.
 */
using UnityEngine;
using Zenmetor.Plugins.AInAppPurchase;

public class IAPProgressPanel : MonoBehaviour {
    public delegate void OnIAPFinish(ICInAppPurchase.TRANSACTION_STATE state , string productID);

    public static IAPProgressPanel Instance = null;

    event OnIAPFinish finishEvent;

    bool transactionActive = false;

    ControlStateController control = null;

    ICInAppPurchase.TRANSACTION_STATE state;

	float m_iapTimeOut;

    string m_productId = string.Empty;
    void Awake() 
    {
        control = GetComponent<ControlStateController>();
        Instance = this;
    }
    
    public void StartIAP(string productId, OnIAPFinish finishEvent) {
        state = ICInAppPurchase.TRANSACTION_STATE.ACTIVE;

        m_productId = productId;
        // The original id is kept for the callback, the mapped id goes to the store, and ids
        // containing ".sub." are requested as subscriptions.
        productId = GameApp.ChangeIapId(productId);
        if(productId.Contains(".sub."))
        {
         	AInAppPurchase.RequestPurchase(productId, ItemType.Subscription, null);   
        }
        else
        {
        	AInAppPurchase.RequestPurchase(productId, ItemType.Product, null);
        }
		
        m_iapTimeOut = Time.realtimeSinceStartup;;
        if(AJavaTools.Properties.IsBuildAmazon() )
        {
            GameApp.Instance.iapFinish += finishEvent;
        }
        transactionActive = true;

        this.finishEvent += finishEvent;
    }

    void Update() 
    {
        if (transactionActive)
        {
			// With no result after 60 seconds, or 15 in debug builds, the purchase is marked
			// failed.
			float timeOut = 60.0f;
			
			if (Debug.isDebugBuild)
			{
				Debug.Log("Time lapsed : " + (Time.realtimeSinceStartup - m_iapTimeOut));
				timeOut = 15.0f;
			}
			
            if(Time.realtimeSinceStartup - m_iapTimeOut > timeOut)
            {
                Send(state = ICInAppPurchase.TRANSACTION_STATE.FAILED, m_productId);
            }

            switch (state)
            {
                case ICInAppPurchase.TRANSACTION_STATE.ACTIVE:
                    break;
                default:
                    if (control != null) control.Dismiss();
                    transactionActive = false;
                    break;
            }
        }
        else if (control == null || control.State == ControlStateController.ControlState.Inactive)
                Send(state);
    }


    public void Send( ICInAppPurchase.TRANSACTION_STATE _state, string product ) {
        state = _state;

        // A null product keeps the id recorded in StartIAP.
        if (product != null) m_productId = product;
    }

    void Send( ICInAppPurchase.TRANSACTION_STATE state ) 
    {
        this.enabled = false;
        if (finishEvent != null) {
            finishEvent(state, m_productId);
        }
        
        transactionActive = false;
        m_productId = string.Empty;
		m_iapTimeOut = 0.0f;

        this.finishEvent = null;
    }
	
	void OnDestroy()
	{
		Instance = null;
	}

	public void ApplicationPuase(bool Paused)
	{
		if(Paused == false)
		{
			// Restarts the timeout window on resume, so time spent paused does not count toward
			// it.
			m_iapTimeOut = Time.realtimeSinceStartup;	
		}
	}
}
