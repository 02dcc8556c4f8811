using UnityEngine;

/// <summary>
/// Handles the indicator between pages that shows which one is active.
/// </summary>
public class ActivePageIndicator : MonoBehaviour
{
    /// <summary>
    /// The array of inactive page sprites.
    /// </summary>
    public UISprite[] inactivePageSprites;

    /// <summary>
    /// The sprite that will be use for the active page.
    /// </summary>
    public UISprite activePageSprite;
    
    /// <summary>
    /// Sets the active page and animates the movement of the active page sprite.
    /// </summary>
    /// <param name="newActive">New active page.</param>
    public void SetActivePage( int newActive )
    {
        if (newActive < 0 || newActive >= inactivePageSprites.Length)
        {
            return;
        }

        // This does nothing for an index out of range. 13.0f is the spring strength, and
        // ignoreTimeScale keeps the animation running while the game is paused.
        SpringPosition sp = SpringPosition.Begin(activePageSprite.gameObject, inactivePageSprites[newActive].cachedTransform.localPosition, 13.0f);
        sp.ignoreTimeScale = true;
    }
}
