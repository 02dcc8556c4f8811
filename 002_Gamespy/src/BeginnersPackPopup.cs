/*
 * Keeps the beginners pack popup's countdown label current each frame from the shared specials
 * manager, and dismisses the popup once the pack is no longer available. The go action opens the
 * bank and records this popup as where the player came from.
 */
using UnityEngine;

public class BeginnersPackPopup : MonoBehaviour 
{
    public ControlStateController control ;
    
    public UILabel timerLabel ;
    
    SpecialsManager specialsManager ;
    
    void Awake()
    {
        // Cached once and then read every frame by Update, so the specials manager must exist
        // before this popup wakes.
        specialsManager = GameApp.Instance.SpecialsManager ;            
    }
    
              
    void ClosePressed()
    {
        control.Dismiss() ;
    }
    
    void Update()
    {
        if( specialsManager.beginnersPackAvailable )
        {
            if( timerLabel != null )
            {
                timerLabel.text = specialsManager.GetTimeString( specialsManager.GetBeginnersPackRemainingSec() ) ;
            }                
        }
        else
        {          
            if( control != null )
            {
                control.Dismiss() ; 
            }
            
            // Turning the component off stops Update, so Dismiss is not repeated on later frames.
            enabled = false ;            
        }
        
        if( GameApp.IsBackKeyPressed( control ) )
        {
            ClosePressed() ;            
        }
    }        
    void GoPressed()
    {
        if( ShellManager.Instance != null  )
        {
            ShellManager.Instance.BankPressed() ;
            BankPopup.whereWeCameFrom = "BeginnersPack" ;
        }
        
        if( control != null ) 
        {
            control.Dismiss() ; 
        }        
    }    
   
}
