/*
 * Keeps a static stack of GUI layers: constructing a layer pushes it, and Destory removes it.
 * OnGUI draws every layer bottom to top; all but the top one are drawn with GUI.enabled false, so
 * only the top layer's controls respond. SimpleDialogBox shows a title, a message and one or two
 * buttons; a click calls the callback with 1 or 2 and removes the dialog.
 */
using System.Collections.Generic;
using UnityEngine;


public class SimpleDialogBox : SimpleGuiLayer
{
	
	public delegate void DialogCallBack( int button );
	
	public SimpleDialogBox( string title, string message, string buttonLeft, string buttonRight, DialogCallBack callback)
	{
		this.title = title;
		this.message = message;
		this.buttonLeft = buttonLeft;
		this.buttonRight = buttonRight;
		this.callback = callback;
	}
	
	
	public override void Display()
	{
		GUI.skin.box.normal.textColor = Color.magenta;
		GUI.skin.label.alignment = TextAnchor.UpperCenter;
		GUI.skin.label.normal.textColor = Color.white;
		
		// Layout works in quarters of the screen. On 800x600, x is 200 and y is 150, so the box is
		// 400x300 in the middle, the message starts at 225, and the buttons sit at 393 with height
		// 37.
		int x = Screen.width>>2;
		int y = Screen.height>>2;
		
		GUI.Box(new Rect(x, y, Screen.width>>1, Screen.height>>1), title);
		
		int my = (y>>1)+y;
		GUI.Label(new Rect(x, my, Screen.width>>1, y), message);
		
		int sy = y>>2;
		my = my + y + (sy>>1);
		
		if(buttonLeft!=null && buttonRight==null)
		{
			// On an 800-wide screen tx is 350, so the single 100-wide button is centred at 400.
			int tx = (x>>1)+x+(x>>2);
			if(GUI.Button(new Rect(tx,my, x>>1, sy), buttonLeft))
			{
				if(callback!=null) callback(1);
				Destory();
			}
		}
		else if(buttonLeft!=null)
		{
			int tx = (x>>1)+x-10;
			if(GUI.Button(new Rect(tx,my, x>>1, sy), buttonLeft))
			{
				if(callback!=null) callback(1);
				Destory();
			}
			tx+=20;
			if(GUI.Button(new Rect(tx+(x>>1),my, x>>1, sy), buttonRight))
			{
				if(callback!=null) callback(2);
				Destory();
			}
		}
	}
	
	private DialogCallBack callback;
	
	private string title;
	
	private string message;
	
	private string buttonLeft;
	
	private string buttonRight;
}


public class SimpleGuiLayer
{
	static System.Collections.ArrayList layers = new System.Collections.ArrayList();
	
	public SimpleGuiLayer()
	{
		layers.Add(this);
	}
	
	public void Destory()
	{
		layers.Remove(this);
	}

	public virtual void Display()
	{
	}
	
	public static void OnGUI()
	{
		if(layers.Count==0) return;

		GUI.enabled = false;
		for(int i=0; i<layers.Count-1; ++i)
			((SimpleGuiLayer)layers[i]).Display();
		GUI.enabled = true;
		
		((SimpleGuiLayer)layers[layers.Count-1]).Display();
	}
	
	public static SimpleGuiLayer GetTopLayer()
	{
		if(layers.Count==0) return null;
		return (SimpleGuiLayer)layers[layers.Count-1];
	}
	
	public static void DestoryAll()
	{
		layers.Clear();
	}
	
	public static void DestroyDialogs()
	{
		for(int i=0; i<layers.Count; ++i)
		{
			// Decrementing i after RemoveAt keeps the element that shifted into slot i from being
			// skipped.
			if(layers[i] is SimpleDialogBox)
				layers.RemoveAt(i--);
		}
	}
}
