/*
 * Shows a scene-jump screen: a scroll view of buttons, each asking the GameSettings singleton to
 * load a chosen scene when clicked. Menu buttons load a menu scene with WrapUp as the initial
 * menu. Tournament buttons first set mission and planet to 0 and the mode to Campaign, then load
 * the level together with the HUD scene.
 */
using UnityEngine;

[AddComponentMenu("")]
public class DebugSceneScript : MonoBehaviour
{
    /// <summary>
    /// Kept in a field because immediate-mode GUI needs the scroll position carried from one OnGUI
    /// call to the next.
    /// </summary>
    private Vector2 m_scrollpos = new Vector2(0, 0);

    private void OnGUI()
    {
        // The view spans the main camera's full pixel width and its pixel height minus 50.
        m_scrollpos = GUILayout.BeginScrollView(m_scrollpos, GUILayout.Width(Camera.main.pixelWidth), GUILayout.Height(Camera.main.pixelHeight - 50));

        // The newlines around each label make every button three text lines tall.
        if (GUILayout.Button("\nMenu\n"))
        {
            GameSettings gs = SingletonClass<GameSettings>.Instance as GameSettings;
            // GUILayout.Button returns true during the event that completes the click, so the
            // scene load starts from inside OnGUI.
            gs.LoadMenuScene("Menu_V2_Scene", ShellManager.InitialMenu.WrapUp);
        }
        if (GUILayout.Button("\nAvatarError\n"))
        {
            GameSettings gs = SingletonClass<GameSettings>.Instance as GameSettings;
            gs.LoadMenuScene("AvatarConflict_Scene", ShellManager.InitialMenu.WrapUp);
        }
        if (GUILayout.Button("\nUpgrade\n"))
        {
            GameSettings gs = SingletonClass<GameSettings>.Instance as GameSettings;
            gs.LoadMenuScene("ForcedUpgrade_Scene", ShellManager.InitialMenu.WrapUp);
        }
        if (GUILayout.Button("\nSessionError\n"))
        {
            GameSettings gs = SingletonClass<GameSettings>.Instance as GameSettings;
            gs.LoadMenuScene("SessionError_Scene", ShellManager.InitialMenu.WrapUp);
        }
        if (GUILayout.Button("\nUserChange\n"))
        {
            GameSettings gs = SingletonClass<GameSettings>.Instance as GameSettings;
            gs.LoadMenuScene("UserChanged_Scene", ShellManager.InitialMenu.WrapUp);
        }

        if (GUILayout.Button("\ntournament_001_lava\n"))
        {
            GameSettings gs = SingletonClass<GameSettings>.Instance as GameSettings;
            // Mission and planet are set to 0 and the mode to Campaign before loading, so the
            // level starts from these values rather than from whatever was last chosen.
            gs.Mission = 0;
            gs.Planet = 0;
            gs.GameMode = PlanetGameMode.Campaign;
            // The button label is only display text; the first argument is the scene actually
            // loaded, and the HUD scene is passed as the second.
            gs.LoadGameplayScene("tournament_001_Lava", "HUD_Scene");
        }
        if (GUILayout.Button("\ntournament_002_fortress\n"))
        {
            GameSettings gs = SingletonClass<GameSettings>.Instance as GameSettings;
            gs.Mission = 0;
            gs.Planet = 0;
            gs.GameMode = PlanetGameMode.Campaign;
            gs.LoadGameplayScene("tournament_002_fortress", "HUD_Scene");
        }
        if (GUILayout.Button("\ntournament_003_lava\n"))
        {
            GameSettings gs = SingletonClass<GameSettings>.Instance as GameSettings;
            gs.Mission = 0;
            gs.Planet = 0;
            gs.GameMode = PlanetGameMode.Campaign;
            gs.LoadGameplayScene("tournament_003_Lava", "HUD_Scene");
        }
        if (GUILayout.Button("\ntournament_005_lava\n"))
        {
            GameSettings gs = SingletonClass<GameSettings>.Instance as GameSettings;
            gs.Mission = 0;
            gs.Planet = 0;
            gs.GameMode = PlanetGameMode.Campaign;
            gs.LoadGameplayScene("tournament_005_Lava", "HUD_Scene");
        }
        if (GUILayout.Button("\nTournament_006_fortress.0\n"))
        {
            GameSettings gs = SingletonClass<GameSettings>.Instance as GameSettings;
            gs.Mission = 0;
            gs.Planet = 0;
            gs.GameMode = PlanetGameMode.Campaign;
            gs.LoadGameplayScene("tournament_006_fortress", "HUD_Scene");
        }
        if (GUILayout.Button("\ntournament_004_snow\n"))
        {
            GameSettings gs = SingletonClass<GameSettings>.Instance as GameSettings;
            gs.Mission = 0;
            gs.Planet = 0;
            gs.GameMode = PlanetGameMode.Campaign;
            gs.LoadGameplayScene("tournament_004_Snow", "HUD_Scene");
        }

        GUILayout.EndScrollView();
    }
}
