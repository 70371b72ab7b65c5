/*
 * Plays named rocket animations from a bound string of the form name or name|startTime. Awake
 * collects every PlayableAnim on each child, keyed by child name. A new name stops the animations
 * of the running name and plays the new ones, passing this setter so they can reach its roots,
 * Backgrounds and layout factor. A request refused because the layout factor is zero stays in
 * nextAnim, without its start time, and Update retries it each frame.
 */
using System.Collections.Generic;
using Slash.Unity.DataBind.Foundation.Setters;
using UnityEngine;

namespace IdleRocket {
  public class RocketAnimationSetter : ComponentSingleSetter<RectTransform, string> {
    public RectTransform MoveRoot;
    public RectTransform ScaleRoot;
    public RectTransform[] Backgrounds;
    private Dictionary<string, List<PlayableAnim>> Animations = new Dictionary<string, List<PlayableAnim>>();
    private string runningAnim = string.Empty;
    private string nextAnim = string.Empty;

    public float LayoutScaleFactor {
      get {
        return RocketComponentPositionSetter.DEFAULT_SCALE_FACTOR;
      }
    }

    public void Awake() {
      base.Awake();
      for (var i = 0; i < transform.childCount; i++) {
        var child = transform.GetChild(i);
        PlayableAnim[] anims = child.GetComponents<PlayableAnim>();
        var list = new List<PlayableAnim>();
        for (int j = 0; j < anims.Length; j++) {
          list.Add(anims[j]);
        }
        // Add throws on a duplicate key, so child names must be unique.
        Animations.Add(child.name, list);
      }
    }

    protected override void OnValueChanged(string newString) {
      startNewAnim(newString);
    }

    private void startNewAnim(string newString) {
      string[] parts = (newString ?? string.Empty).Split('|');
      // For example, "Launch|1.5" plays Launch from 1.5 seconds in; the plain name "Launch" starts
      // at 0.
      float startTime = parts.Length > 1 ? float.Parse(parts[1]) : 0f;

      this.nextAnim = parts[0];
      if (string.IsNullOrEmpty(this.nextAnim) || LayoutScaleFactor == 0) {
        return;
      }

      // Repeating the running name does nothing, so animations restart only when the name changes.
      if (!this.runningAnim.Equals(this.nextAnim)) {
        if (!string.IsNullOrEmpty(this.runningAnim)) {
          // The dictionary indexer throws for a name that matches no child.
          var animList = Animations[this.runningAnim];
          for (int i = 0; i < animList.Count; ++i) {
            animList[i].StopAnim();
          }
        }
        if (!string.IsNullOrEmpty(this.nextAnim)) {
          var animList = Animations[this.nextAnim];
          for (int i = 0; i < animList.Count; ++i) {
            animList[i].PlayAnim(this, startTime);
          }
        }
        this.runningAnim = this.nextAnim;
      }
      this.nextAnim = string.Empty;
    }

    public void Update() {
      startNewAnim(this.nextAnim);
    }
  } // class
} // namespace
