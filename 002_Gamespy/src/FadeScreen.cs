/*
 * Plays an end-of-level fade. Start spawns the fade plane under a new root placed at the main
 * camera's pose, and moves that root to the players' midpoint when they are close. It then
 * disables the main camera component and puts every active player actor into the on-top UI layer,
 * the Win state and invincibility. Update raises the plane's black alpha from 0 toward 1 over
 * fadeDurationSeconds, and deactivates this object after totalDurationSeconds.
 */
using UnityEngine;

public class FadeScreen : MonoBehaviour
{   
    public GameObject fadePlanePrefab = null;
    public float fadeDurationSeconds = 3f;
    public float totalDurationSeconds = 3f;

    /// <summary>
    /// Compared squared against the players' separation, so the limit is 25 square units. Farther
    /// apart, the root stays at the camera.
    /// </summary>
    float maxBroDistance = 5f;

    float curDuration = 0f;
    float curTotalDuration = 0f;
    float curAlpha = 1f;

    GameObject fadePlaneInstance;
    Material fadeMaterial;

    // Use this for initialization
    void Start () {
        Camera cam = GameplayManager.Instance.MainCamera.camera;
        fadePlaneInstance = Instantiate(fadePlanePrefab) as GameObject;

        GameObject camRoot = new GameObject("CameraRoot");
        fadePlaneInstance.transform.parent = camRoot.transform;

        camRoot.transform.position = cam.transform.position;
        camRoot.transform.rotation = cam.transform.rotation;


        // Get the location between the 2 players, regardless of pets active or not
        if (EntityManager.Instance.AIPlayer != null)
        {
            Vector3 p1pos = EntityManager.Instance.Player.transform.position;
            Vector3 p2pos = EntityManager.Instance.AIPlayer.transform.position;

            // If it's too far, can't see 2 dogs at same time, just zoom in on the player
            if ((p2pos - p1pos).sqrMagnitude <= maxBroDistance * maxBroDistance)
                camRoot.transform.position += (p2pos - p1pos) / 2.0f;
                        
        }

        // sharedMaterial is the material asset itself, so the alpha change shows on every renderer
        // that shares it.
        fadeMaterial = fadePlaneInstance.GetComponentInChildren<MeshRenderer>().sharedMaterial;
        fadeMaterial.color = new Color(0f, 0f, 0f, 0f);

        GameplayManager.Instance.MainCamera.enabled = false;
        Actor[] actors;
        if (Multiplayer.Instance.IsGameplay())
        {
            // In networked play, slot 0 is the local player and the other slots are remote
            // players. Empty slots stay null and are skipped below.
            actors = new Actor[Multiplayer.maximumPlayers];
            for (int i = 0; i < Multiplayer.maximumPlayers; i++)
                actors[i] = i == 0 ? EntityManager.Instance.Player : EntityManager.Instance.GetRemotePlayer(i);
        }
        else
        {
            actors = new Actor[2];
            actors[0] = EntityManager.Instance.Player;
            actors[1] = EntityManager.Instance.AIPlayer;
        }


        // Go through all the players that can be associated with the level
        for (int i = 0; i < actors.Length; ++i)
        {
            if (actors[i] != null)
            {
                if (actors[i].active)
                {
                    actors[i].SetLayer(LayerMask.NameToLayer("UI OnTop"));
                    actors[i].SwitchState("Win");
                    actors[i].Invincible = true;
                }
            }
        }
    }
	
	// Update is called once per frame
	void Update () {
        curDuration += Time.deltaTime;
        curTotalDuration += Time.deltaTime;

        // Alpha grows linearly, e.g. 1.5 s into a 3 s fade gives 0.5. The clamp below holds it at
        // 1 once the fade ends.
        curAlpha = curDuration / fadeDurationSeconds;

        fadeMaterial.color = new Color(0f, 0f, 0f, curAlpha);

        if (curDuration >= fadeDurationSeconds)
        {
            curDuration = fadeDurationSeconds; 
        }

        if (curTotalDuration > totalDurationSeconds)
        {
            gameObject.active = false;
        }
	}
}
