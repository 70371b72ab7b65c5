/*
 * Runs the prestige screen effect while this object is enabled. Enabling toggles the game overview
 * and resets the blur. Update then drives a shader float on the Image's material along Curve for
 * EffectTime seconds. Once progress passes 0.45, the prestige itself runs exactly once. After the
 * effect ends, Update keeps clearing the running flag and the blur every frame.
 */
using UnityEngine;
using UnityEngine.UI;
using Slash.Unity.DataBind.Core.Presentation;
using System.Linq;
using Melnovia;

namespace IdleRocket
{
    public class PrestigeAnimation : MonoBehaviour
    {

        public ContextHolder Holder;
        public string ShaderProperty = "_Size";
        /// <summary>
        /// Peak value written to the shader property, reached where Curve evaluates to 1.
        /// </summary>
        [Range(1f, 10f)]
        public float MaxBlur = 5f;
        public AnimationCurve Curve;
        [Range(1f,5f)]
        public float EffectTime = 2.5f;

        private IdleRocketGameContext context;

        private Material mat;
        private float progress;
        private float timeInAnimation;
        private bool modelReset;

        private void OnEnable()
        {
            if(mat == null)
            {
                mat = GetComponent<Image>().material;
            }

            if (context == null)
            {
                context = Holder.Context as IdleRocketGameContext;
            }
            
            context.ToggleOverview();

            progress = 0f;
            timeInAnimation = 0f;
            modelReset = false;
            mat.SetFloat(ShaderProperty, 0);
        }

        private void Update()
        {
            if (progress < 1f)
            {
                timeInAnimation += Time.deltaTime;
                progress = timeInAnimation / EffectTime;

                // The prestige fires once, mid-effect, at 45% progress; with the default 2.5 s
                // that is after about 1.125 s.
                if(progress > 0.45f && !modelReset)
                {
                    //reset Model
                    modelReset = true;

                    prestige();
                }
                
                mat.SetFloat(ShaderProperty, Curve.Evaluate(progress) * MaxBlur);
            }
            else
            {
                context.PrestigeContext.EffectRunning = false;
                mat.SetFloat(ShaderProperty, 0);
            }
        }

        private void prestige()
        {
            MelnoviaMain.Instance.DataManager.ExecuteTransaction("Prestige", false, true, 1);

            context.Model.Prestige();

            // The first mission destination, if there is one, is removed before
            // CheckForDestinations runs on the updated list.
            var destination = context.RocketHUD.Map.DestinationSelection.DestinationContexts.Where(x => x.IsMission).FirstOrDefault();

            if(destination != null)
            {
                context.RocketHUD.Map.DestinationSelection.DestinationContexts.Remove(destination);
            }


            context.RocketHUD.Map.DestinationSelection.CheckForDestinations();
        }
    }
}
