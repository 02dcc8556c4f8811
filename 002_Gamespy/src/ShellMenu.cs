/*
 * Base class for a shell menu screen: Init caches the ControlStateController on this object, and
 * OnEnter has the parent ShellManager move both bros to this menu's two anchors and starts any
 * attached tutorial.
 */
using UnityEngine;

public class ShellMenu : MonoBehaviour 
{
	public ShellManager parent;

	public Transform bro1Pos;
	public Transform bro2Pos;


	//--------------GETTERS--------------
	// return this menu's main controller
	private ControlStateController mainController;
	public ControlStateController	Controller		{ get {return mainController;}}
	
	public virtual void Init()
	{
		mainController = GetComponent<ControlStateController>(); 
	}
	public virtual void OnEnter()
	{
		parent.MoveBros(bro1Pos, bro2Pos);

		TutorialStateController tut = GetComponent<TutorialStateController>();
		if(tut != null)
		{
			tut.OnEnter();
		}
	}
	
	public virtual void OnExit()
	{
	}
	
	public virtual bool OnBack()
	{
		return false;
	}
	
}
