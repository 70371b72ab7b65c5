/*
 * Plays a looping frame animation on all registered parts, swapping in the next sprite from Frames
 * every TimePerFrame seconds and scaling each part's image by Scale.
 */
using UnityEngine;
using UnityEngine.UI;

namespace IdleRocket
{
    public class RocketSpriteAnimEffectHandler : RocketFadeEffectHandler
    {
        public Sprite[] Frames;
        public float TimePerFrame = 0.04f;
        public float Scale = 2f;
        private float timeSinceFrameStart;
        private int currentFrame = 0;

        public void Update()
        {
            timeSinceFrameStart += Time.deltaTime;
            // The loop catches up after long frames: at 0.04 per frame, a 0.1 second frame
            // advances two sprites and carries 0.02 over to the next update.
            while(timeSinceFrameStart > TimePerFrame)
            {
                timeSinceFrameStart-=TimePerFrame;
                currentFrame = (currentFrame+1)%Frames.Length;
                Sprite nextSprite = Frames[currentFrame];

                foreach(var pair in parts)
                {
                    for(int i = 0; i < pair.Value.Count; ++i)
                    {
                        Image img = pair.Value[i].GetComponent<Image>();
                        img.sprite = nextSprite;
                        img.transform.localScale = new Vector3(Scale, Scale, 1);
                    }
                }
                
            }
        }
    }
}
