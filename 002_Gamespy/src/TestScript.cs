/*
 * An on-screen test panel that drives the Multiplayer singleton through authentication,
 * matchmaking, profile setup, loading, gameplay and disconnect. On each OnGUI pass it shows only
 * the buttons that fit the current state. Buttons are stacked downward by advancing y by
 * buttonHeight after each row. Awake subscribes OnReceivedPacket to PacketEvent and OnDestroy
 * removes it. Text arriving in packets of type 5 lands in recMsg and is shown beside the send
 * button.
 */
using UnityEngine;
using System.Text;

public class TestScript : MonoBehaviour {

	/// <summary>
	/// Index into msg of the next text to send; it wraps back to 0 after the last entry.
	/// </summary>
	private int 			msgIdx;
	/// <summary>
	/// Null until the first type 5 packet arrives.
	/// </summary>
	private string 			recMsg;
	private Multiplayer 	multiplayer;
	
	private string[]		msg			= {"ALPHA", "BETA", "CHARLIE", "DELTA"};
	
	
	private int				buttonWidth	= 400;
	private int				buttonHeight = 50; 
	
	// Use this for initialization
	private void Awake () 
	{
		multiplayer = SingletonMonoBehavior<Multiplayer>.Instance;
		
		multiplayer.PacketEvent += OnReceivedPacket;
	}
	
	private void OnDestroy()
	{
		// Removes the same handler added in Awake, so the singleton's event no longer calls into
		// this destroyed component.
		multiplayer.PacketEvent -= OnReceivedPacket;
	}
	
	// Update is called once per frame
	private void Update () 
	{
		
	}
	
	private void OnGUI () 
	{
		float y = 0; 
		
		// -----------------------------
		// GAME CENTER - AUTHENTICATION
		// -----------------------------
		// show the current multiplayer state regardless
		Multiplayer.MultiplayerState state = multiplayer.State;

		// check if multiplayer is available
		if (multiplayer.IsAvailable())
		{
			// check if we are authenticated ...
			if (multiplayer.IsAuthenticated())
			{
				// A disabled button used only as a label showing the state.
				DrawButton("State:" + state.ToString(), string.Empty, 0, y, buttonWidth, buttonHeight, false);
				y += buttonHeight;
				
				// -----------------------------
				// GAMEPLAY - MATCHMAKING
				// -----------------------------
				
				if (state == Multiplayer.MultiplayerState.IDLE || state == Multiplayer.MultiplayerState.LOST_CONNECTION)
				{
					if (DrawButton("Begin Matchmaking", string.Empty, 0, y, buttonWidth, buttonHeight, true))
					{
						byte[] bytes = new byte[1];
						bytes[0] = 9;
						
						multiplayer.FindMultiplayerMatch(bytes, 99, false);
					}
					y += buttonHeight;
				}
				else if (state == Multiplayer.MultiplayerState.INVITED_SET_PROFILE)
				{
					if (DrawButton("Set Profile", string.Empty, 0, y, buttonWidth, buttonHeight, true))
					{
						byte[] bytes = new byte[1];
						bytes[0] = 9;
						
						multiplayer.SetPlayerProfile(bytes, true);
					}
					y += buttonHeight;
				}
			}
			else
			{
				if (DrawButton("Authenticate", string.Empty, 0, y, buttonWidth, buttonHeight, true))
				{
					multiplayer.Authenticate();	
				}
				y += buttonHeight;
				// Nothing further is drawn until authentication succeeds.
				return;
			}
		}
		else
		{
			DrawButton("Unavailable", string.Empty, 0, y, buttonWidth, buttonHeight, false);
			y += buttonHeight;
			// With multiplayer unavailable, only this label is shown.
			return;
		}
		
		// -----------------------------
		// GAMEPLAY - GAMEPLAY
		// -----------------------------
		if (state == Multiplayer.MultiplayerState.READY_TO_LOAD)
		{
			if (DrawButton("Load", string.Empty, 0, y, buttonWidth, buttonHeight, true))
			{
				multiplayer.Loading();
			}
			y += buttonHeight;
		}
		else if (state == Multiplayer.MultiplayerState.LOADING)
		{
			if (DrawButton("Finish Loading", string.Empty, 0, y, buttonWidth, buttonHeight, true))
			{
				multiplayer.FinishedLoading();
			}
			y += buttonHeight;
		}
		else if (state == Multiplayer.MultiplayerState.WAITING_FOR_REMOTE_TO_LOAD)
		{
			DrawButton("Waiting for Remote", string.Empty, 0, y, buttonWidth, buttonHeight, false);
			y += buttonHeight;
		}
		else if (state == Multiplayer.MultiplayerState.GAMEPLAY)
		{
			if (DrawButton("Send Msg (" + msg[msgIdx] + ")", string.Empty, 0, y, buttonWidth, buttonHeight, true))
			{
				// send the message ...
				byte[] bytes = System.Text.Encoding.UTF8.GetBytes(msg[msgIdx]);
				// Type 5 matches the check in OnReceivedPacket, so two instances of this panel can
				// exchange these texts.
				multiplayer.SendPacket(1, 5, bytes, true);
				
				// For example, after sending "DELTA" at index 3, msgIdx becomes 4, which equals
				// msg.Length, so it resets to 0.
				msgIdx++;
				if (msgIdx == msg.Length)
				{
					msgIdx = 0;	
				}		
			}
			
			// Drawn at x = buttonWidth on the same row as the send button; y advances once for
			// both.
			DrawButton("Rec Msg (" + recMsg + ")", string.Empty, buttonWidth, y, buttonWidth, buttonHeight, false);
			y += buttonHeight;
			
			if (multiplayer.IsVOIPAllowed)
			{
				if (multiplayer.VoiceChat)
				{
					string label = "Disable Voice Chat";
					// The marker is appended only while PlayerSpeaking is true.
					if (multiplayer.PlayerSpeaking)
					{
						label += "[SPEAKING]";
					}
					
					if (DrawButton(label, string.Empty, 0, y, buttonWidth, buttonHeight, true))
					{
						multiplayer.enableVoiceChat(false);	
					}
				}
				else
				{
					if (DrawButton("Enable Voice Chat", string.Empty, 0, y, buttonWidth, buttonHeight, true))
					{
						multiplayer.enableVoiceChat(true);	
					}
				}
				y += buttonHeight;
			}
			
			if (DrawButton("Cancel Match", string.Empty, 0, y, buttonWidth, buttonHeight, true))
			{
				multiplayer.DisconnectMultiplayerMatch();
			}
			y += buttonHeight;
		}
	}
	
	
	protected void OnReceivedPacket(byte[] bytes)
	{
		// convert the packet to a packet object and extract the data ...
		uint packetType = Multiplayer.GetPacketType(bytes);
		// Packets of any other type are ignored.
		if (packetType == 5)
		{
			// its our player message ...
			recMsg = System.Text.Encoding.UTF8.GetString(Multiplayer.GetPacketData(bytes));
		}
	}	
	
	
	private bool DrawButton(string text, string tooltip, float x, float y, float width, float height, bool enabled)
	{
		bool returnValue = false;
		
		// The previous GUI.enabled value is restored after drawing, so a disabled button does not
		// disable later GUI calls in the same pass.
		bool originalEnabled = GUI.enabled;
		GUI.enabled = enabled;
		
		Rect rect = new Rect(x, y, width, height);
		GUIContent content = new GUIContent(text, tooltip);
		// GUI.Button returns true only on the pass in which the button is clicked, and never while
		// it is disabled.
		returnValue = GUI.Button(rect, content);
		
		GUI.enabled = originalEnabled;
		
		return returnValue;	
	}
	
}
