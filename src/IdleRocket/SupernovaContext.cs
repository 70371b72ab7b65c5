/*
 * Drives a timed supernova effect on a structure and the reward shown when it is tapped. Each
 * Update mirrors the structure model's active flag and timer into bound color, alpha and scale
 * values, and captures the full duration once when the effect turns on. OnClick works only if the
 * remote "AllowSupernova" flag was set at construction. It picks a reward by the current
 * destination's income type and publishes it as one-shot feedback. It can add one feedback per
 * time-locked component, and finally tells the model the supernova was used.
 */
using System;
using Slash.Unity.DataBind.Core.Presentation;
using UnityEngine;
using DG.Tweening;
using TMPro;
using Melnovia;
using static IdleRocket.IdleRocketSave;
using Slash.Unity.DataBind.Core.Data;

namespace IdleRocket {
    public class SupernovaContext : UpdatedContext {

        public SupernovaAnimationSetter AnimationSetter;

        /// <summary>
        /// Length of the fade window: once the timer drops to this value or below, Update switches
        /// to a separate scale formula and the quadratic fade takes over.
        /// </summary>
        private const float SUPERNOVA_SPAWN_SECONDS = 0.5f;
        private const float SUPERNOVA_FADE_SECONDS = 0.5f;

        private StructureContext parentContext;

        private readonly Property<bool> isClickableProperty = new Property<bool>();
        private readonly Property<ItemShopItemFeedbackContext> feedbackProperty = new Property<ItemShopItemFeedbackContext>();
        private readonly BoolProperty activeSupernovaProperty = new BoolProperty(false);
        private readonly Property<Color> supernovaColorProperty = new Property<Color>();
        private readonly Property<Color> supernovaInnerColorProperty = new Property<Color>();
        private readonly Property<Vector3> supernovaPositionProperty = new Property<Vector3>();
        private readonly FloatProperty supernovaScaleProperty = new FloatProperty();
        private readonly Property<Vector3> supernovaInnerScaleProperty = new Property<Vector3>();

        private Color startColor = new Color(0f,0.3f,1f,1f);
        private float startColorEndPoint = 0.65f;
        private Color endColor = new Color(1f,0f,0f,1f);
        private float endColorStartPoint = 0.35f;
        private float colorChangeMid = 0.50f;

        /// <summary>
        /// Number of sine cycles of the inner pulse while frequencyPercent runs from 0 to 1, that
        /// is 5.75 cycles between the timer's full value and the fade window.
        /// </summary>
        private float frequency = 5.75f;

        public SupernovaContext(StructureContext parentContext) {
            this.parentContext = parentContext;
            IsClickable = Constants.Instance.GetRemoteBool("AllowSupernova");
        }

        [DataBindProperty]
        public bool IsClickable {
            get { return this.isClickableProperty.Value; }
            set { this.isClickableProperty.Value = value; }
        }

        [DataBindProperty]
        public ItemShopItemFeedbackContext Feedback {
            get { return this.feedbackProperty.Value; }
            set { this.feedbackProperty.Value = value; }
        }

        [DataBindProperty]
        public bool ActiveSupernova {
            get {
                return this.activeSupernovaProperty.Value;
            }
            set {
                this.activeSupernovaProperty.Value = value;
            }
        }

        [DataBindProperty]
        public Color SupernovaColor {
            get {
                return this.supernovaColorProperty.Value;
            }
            set {
                this.supernovaColorProperty.Value = value;
            }
        }

        [DataBindProperty]
        public Color SupernovaInnerColor {
            get {
                return this.supernovaInnerColorProperty.Value;
            }
            set {
                this.supernovaInnerColorProperty.Value = value;
            }
        }

        [DataBindProperty]
        public Vector3 SupernovaPosition {
            get {
                return this.supernovaPositionProperty.Value;
            }
            set {
                this.supernovaPositionProperty.Value = value;
            }
        }

        [DataBindProperty]
        public float SupernovaScale {
            get {
                return this.supernovaScaleProperty.Value;
            }
            set {
                this.supernovaScaleProperty.Value = value;
            }
        }

        [DataBindProperty]
        public Vector3 SupernovaInnerScale {
            get {
                return this.supernovaInnerScaleProperty.Value;
            }
            set {
                this.supernovaInnerScaleProperty.Value = value;
            }
        }

        float supernovaTime;
        float supernovaTimeFull;

        public override void Update(float elapsed) {

            // Kept to detect the inactive-to-active transition, which is the only moment the full
            // duration is captured.
            bool wasActive = ActiveSupernova;
            ActiveSupernova = (parentContext.Model as StructureModel).ActiveSupernova;

            // While inactive nothing below runs, so the bound visuals keep whatever values they
            // last had.
            if (ActiveSupernova) {
                supernovaTime = (parentContext.Model as StructureModel).SupernovaTime;
                if (!wasActive) {
                    supernovaTimeFull = (parentContext.Model as StructureModel).SupernovaFullTime;
                }
                // With t the model timer and F the captured full time, alphaStart is negative
                // while t is within 0.5 of F and reaches 1 at t = F - 1; alphaEnd squared falls
                // toward 0 as t nears 0. For F = 10, t = 9.25 gives alpha 0.5 and t = 0.25 gives
                // 0.25, with the cap of 1 in between.
                float alphaStart = (supernovaTimeFull - SUPERNOVA_FADE_SECONDS - supernovaTime) / SUPERNOVA_FADE_SECONDS;
                float alphaEnd = supernovaTime / SUPERNOVA_FADE_SECONDS;
                float scaleMax = 1;
                float alpha = Mathf.Max(Mathf.Min(alphaStart, alphaEnd * alphaEnd, scaleMax),0f);

                // This is 0 when t equals F and 1 when t is 0, and it drives the blue-to-red blend
                // below.
                float colorPercent = (supernovaTimeFull - supernovaTime) / (supernovaTimeFull);

                // This is 0 at t = F and 1 at t = 0.5, so the pulse completes its cycles exactly
                // over the span before the fade window.
                float frequencyPercent = (supernovaTimeFull - supernovaTime) / (supernovaTimeFull - SUPERNOVA_FADE_SECONDS);

                if (supernovaTime > SUPERNOVA_FADE_SECONDS) {
                    // Scale grows logarithmically with base 2.5 from 0 at t = F; for F = 10 and t
                    // = 5, log2.5(6) ≈ 1.955, and times 0.6 that gives about 1.17. The inner scale
                    // oscillates between 0.8 and 1.0.
                    SupernovaScale = Mathf.Log((supernovaTimeFull - supernovaTime) * 1 + 1,2.5f) * 0.6f;
                    SupernovaInnerScale = Vector3.one * (0.9f + (Mathf.Sin(frequencyPercent * Mathf.PI * 2 * frequency) * 0.1f));
                } else {
                    // Starts from the value the first branch reaches at t = 0.5, so the scale
                    // stays continuous, then adds up to 1 more as t falls to 0.
                    SupernovaScale = Mathf.Log((supernovaTimeFull - SUPERNOVA_FADE_SECONDS) * 1 + 1,2.5f) * 0.6f + (SUPERNOVA_FADE_SECONDS - supernovaTime) * 2;
                    // The phase ratio here is always 1, so the inner scale is frozen at the
                    // pulse's end value: sin(11.5π) is -1, giving 0.8 on every axis.
                    SupernovaInnerScale = Vector3.one * (0.9f + (Mathf.Sin(((supernovaTimeFull - SUPERNOVA_FADE_SECONDS) / (supernovaTimeFull - SUPERNOVA_FADE_SECONDS)) * Mathf.PI * 2 * frequency) * 0.1f));
                    // Stretches the inner part horizontally and flattens it vertically as t falls;
                    // at t = 0.25, x is 1.6 and y is 0.4. The 0.01 floor caps x at 80 instead of
                    // dividing by zero at t = 0.
                    SupernovaInnerScale = new Vector3(SupernovaInnerScale.y / Mathf.Max(supernovaTime/SUPERNOVA_FADE_SECONDS, 0.01f), SupernovaInnerScale.y * (supernovaTime/SUPERNOVA_FADE_SECONDS), SupernovaInnerScale.z);
                }

                // Change from blue to red
                Color realColor;
                float colorChangeRealLength = startColorEndPoint - endColorStartPoint;
                // With 0.35 and 0.65 the blend spans 0.3 of colorPercent. A colorPercent of 0.5
                // gives inner 0.5, halfway between (0, 0.3, 1) and (1, 0, 0), which is (0.5, 0.15,
                // 0.5).
                float inner = (colorPercent - endColorStartPoint) / colorChangeRealLength;
                if (inner <= 0) {
                    realColor = startColor;
                } else if (inner >= 1) {
                    realColor = endColor;
                } else {
                    realColor = Color.Lerp(startColor, endColor, inner);
                }
                // The same alpha is applied to the colored layer and the white inner layer, so
                // both fade together.
                SupernovaColor = new Color(realColor.r, realColor.g, realColor.b, alpha);

                SupernovaInnerColor = new Color(1f,1f,1f, alpha);
            }
        }

        public StructureContext GetStructureContext() {
            return parentContext;
        }

        /// <summary>
        /// IsClickable is fixed at construction from the remote flag, so a later change of that
        /// flag does not affect this instance.
        /// </summary>
        public void OnClick() {

            if (!IsClickable) {
                return;
            }

            string resource1 = parentContext.Model.GetResource1();
            string resource2 = parentContext.Model.GetResource2();

            // The income type is matched by exact string, and any value other than "Money" or
            // "Science" takes the event branch.
            if (parentContext.Model.CurrentDestinationDefinition.IncomeType.Equals("Money")) {
                // The reward is the total rate times the model's supernova seconds times the bonus
                // multiplier at index 0; 200 per second, 30 seconds and multiplier 2 give 12000.
                double amountMoney = parentContext.Model.Game.TotalMoneyPerSecond * (parentContext.Model as StructureModel).SupernovaIncomeSeconds * parentContext.Model.Game.BonusManager.GetMultiplier(0);
                Feedback = new ItemShopItemFeedbackContext(true, Definitions.GetResourceDefinition(resource1).Icon, amountMoney + "", ItemFeedbackTarget.Money, true, amountMoney);
            }
            else if (parentContext.Model.CurrentDestinationDefinition.IncomeType.Equals("Science")) {
                double amountScience = parentContext.Model.Game.TotalSciencePerSecond * (parentContext.Model as StructureModel).SupernovaIncomeSeconds * parentContext.Model.Game.BonusManager.GetMultiplier(1);
                Feedback = new ItemShopItemFeedbackContext(true, Definitions.GetResourceDefinition(resource2).Icon, amountScience + "", ItemFeedbackTarget.Science, true, amountScience);
            }
            else {
                // No bonus multiplier is applied to event currency, and the result is shown with
                // resource1's icon on the Money target.
                double amountEvent = parentContext.Model.Game.TotalEventCurrencyPerSecond * (parentContext.Model as StructureModel).SupernovaIncomeSeconds;
                Feedback = new ItemShopItemFeedbackContext(true, Definitions.GetResourceDefinition(resource1).Icon, amountEvent + "", ItemFeedbackTarget.Money, true, amountEvent);
            }
            // Clearing right after assignment makes each feedback a one-shot change, so repeated
            // clicks with the same amount still notify the view.
            Feedback = null;

            if (Constants.Instance.GetRemoteBool("SupernovaReduceTime")) {
                float timeValue = (float) Constants.Instance.GetRemoteDouble("SupernovaTimeReduced");
                // Each time-locked component is matched by id against the slot's components, and
                // the match index i selects both the HUD component and the feedback target. The
                // HUD's UpgradeableComponents list is indexed with that same i, so it must share
                // the slot's order. Indices above 2 produce no feedback.
                foreach (TierUpgradeLockedComponent tulc in parentContext.Model.Slot.TierUpgradeLockedComponents) {
                    for (int i = 0; i < parentContext.Model.Slot.Components.Count; i++) {
                        StructureComponent sc = parentContext.Model.Slot.Components[i];
                        if (tulc.ComponentId.Equals(sc.ComponentId)) {
                            switch (i) {
                                case 0:
                                    // The text embeds a TextMeshPro sprite tag with the
                                    // component's icon, followed by a minus sign and timeValue
                                    // formatted as a time string.
                                    Feedback = new ItemShopItemFeedbackContext(true, null, "<sprite name=\"" + parentContext.StructureHud.UpgradeableComponents[i].ComponentDefinition.Icon + "\"/> -" + LocaHelper.AsTimeString(timeValue), ItemFeedbackTarget.Component1, false, 0d);
                                    break;
                                case 1:
                                    Feedback = new ItemShopItemFeedbackContext(true, null, "<sprite name=\"" + parentContext.StructureHud.UpgradeableComponents[i].ComponentDefinition.Icon + "\"/> -" + LocaHelper.AsTimeString(timeValue), ItemFeedbackTarget.Component2, false, 0d);
                                    break;
                                case 2:
                                    Feedback = new ItemShopItemFeedbackContext(true, null, "<sprite name=\"" + parentContext.StructureHud.UpgradeableComponents[i].ComponentDefinition.Icon + "\"/> -" + LocaHelper.AsTimeString(timeValue), ItemFeedbackTarget.Component3, false, 0d);
                                    break;
                            }
                            Feedback = null;
                        }
                    }
                }
            }
            (parentContext.Model as StructureModel).OnUsingSupernova();
        }

    }
}
