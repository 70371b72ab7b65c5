/*
 * Steps an Image through a list of sprites, one every ImageChangeAfterSeconds, after an initial
 * wait of PauseTime. After the last frame it wraps to the first and waits PauseTime again. Each
 * enable rewinds this animation and the listed others to frame 0.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Image))]
public class UISpriteAnimation : MonoBehaviour
{
    public float ImageChangeAfterSeconds;
    public float PauseTime;
    public List<Sprite> frames;

    public Image Image;
    public List<UISpriteAnimation> otherResetOnActivate;

    int currentPosition = 0;
    private float timeSinceLastAnimStep;
    private float waited;
    private bool running;

    private void OnEnable()
    {
        foreach (var other in otherResetOnActivate)
            other.Reset();
        Reset();

        Image = GetComponent<Image>();
    }

    private void OnDisable()
    {
        running = false;
    }
    private void Start()
    {
        OnEnable();
        running = true;
    }

    /// <summary>
    /// Clears only the frame index and the running flag; the pause and step timers keep their
    /// values.
    /// </summary>
    public void Reset()
    {
        currentPosition = 0;
        running = true;
    }

    private void Update()
    {
        if (!running) return;
        waited += Time.deltaTime;
        // Nothing is drawn or advanced until waited reaches PauseTime; it is reset only when the
        // sequence wraps.
        if (waited < PauseTime)
        {
            return;
        }
        timeSinceLastAnimStep += Time.deltaTime;
        // The current frame is shown before the index advances, so a new index appears on the next
        // update.
        Image.sprite = frames[currentPosition];
        if (timeSinceLastAnimStep > ImageChangeAfterSeconds)
        {
            currentPosition++;
            if (currentPosition >= frames.Count)
            {
                currentPosition = 0;
                waited = 0;
            }
            // Subtracting keeps leftover time, e.g. 0.13 s elapsed against a 0.1 s step carries
            // 0.03 s. At most one frame advances per update.
            timeSinceLastAnimStep -= ImageChangeAfterSeconds;
        }
    }
}
