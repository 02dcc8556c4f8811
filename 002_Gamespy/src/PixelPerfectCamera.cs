/*
 * Sizes an orthographic camera so one screen pixel spans a set number of world units, recomputing
 * the scale every frame and publishing the visible world size in static fields for other code.
 */
using UnityEngine;

[AddComponentMenu("Scripts/Camera/PixelPerfectCamera")]

public class PixelPerfectCamera : MonoBehaviour
{
    private float m_referenceWUtoPX;
    private float m_lastUPP;
    public float worldUnitsPerPixel = 1;
    public int referenceWidthPx = 960;
    public int referenceHeightPx = 640;
    public bool autoScale = true;

    public static float width = Screen.width;
    public static float height = Screen.height;

    void Awake()
    {
        camera.orthographicSize = camera.pixelHeight * worldUnitsPerPixel / 2;
        // Saved once as the base scale; with autoScale on it is scaled by referenceHeightPx /
        // pixelHeight, e.g. 1 × 640 / 1280 = 0.5.
        m_referenceWUtoPX = worldUnitsPerPixel;
        UpdateTrackedPlacements();
    }

    private void UpdateTrackedPlacements()
    {
        if (autoScale)
        {
            //Auto-scale main camera based on height diff from reference to current
            worldUnitsPerPixel = m_referenceWUtoPX * referenceHeightPx / camera.pixelHeight;

            //Adjust world units for iPad screens
            if (camera.pixelWidth == 1024 && camera.pixelHeight == 768)
            {
                worldUnitsPerPixel = 1;
            }

            m_lastUPP = worldUnitsPerPixel;
        }
        else
        {
            worldUnitsPerPixel = m_referenceWUtoPX;
        }

        // Orthographic size is half the visible height in world units, hence the division by two.
        camera.orthographicSize = camera.pixelHeight * worldUnitsPerPixel / 2;

        // Screen size times the scale gives the visible area in world units.
        width = Screen.width * worldUnitsPerPixel;
        height = Screen.height * worldUnitsPerPixel;
    }

    void Update()
    {
        UpdateTrackedPlacements();
    }
}
