/*
 * Plays a frame animation behind a structure. OnSwitch looks up the BGObjectDefinition named by
 * the current destination's BackgroundAnimId and restarts at frame 0. Update adds elapsed time and
 * moves to the next image once the current frame's duration is reached, wrapping after the last.
 * Until OnSwitch finds a definition, Update does nothing.
 */
using Melnovia;
using Slash.Unity.DataBind.Core.Data;

namespace IdleRocket
{
    /// <summary>
    /// The background object behind a structure: the frames of its destination's BGObjectDefinition,
    /// each shown for the duration at the same index, restarted on a selection change.
    /// </summary>
    public class StructureBGObjectContext : UpdatedContext
    {
        private readonly BoolProperty animationRunningProperty = new BoolProperty();
        private readonly Property<string> imageProperty = new Property<string>();

        private Structure model;
        private BGObjectDefinition definition;
        private int frame;
        private double frameTime;

        public StructureBGObjectContext(Structure model)
        {
            this.model = model;
        }

        public bool AnimationRunning
        {
            get { return this.animationRunningProperty.Value; }
            set { this.animationRunningProperty.Value = value; }
        }

        public string Image
        {
            get { return this.imageProperty.Value; }
            set { this.imageProperty.Value = value; }
        }

        public BGObjectAnimationSetter AnimationSetter { get; set; }

        public void OnSwitch()
        {
            definition = Definitions.GetBGObjectDefinition(model.CurrentDestinationDefinition.BackgroundAnimId);
            frame = 0;
            frameTime = 0;
            // A found definition must have at least one image.
            Image = definition != null ? definition.Images[0] : null;
            if (AnimationSetter != null)
            {
                AnimationSetter.Reset();
            }
        }

        public override void Update(float elapsed)
        {
            if (definition == null)
            {
                return;
            }
            frameTime += elapsed;
            // Worked case: durations of 0.5 and 1 with 0.3 per Update switch to frame 1 when
            // frameTime reaches 0.6. frameTime then restarts at 0, so the extra 0.1 is dropped.
            if (frameTime >= definition.Durations[frame])
            {
                frameTime = 0;
                // Durations is indexed by the same frame, so it needs at least as many entries as
                // Images.
                frame = (frame + 1) % definition.Images.Length;
                Image = definition.Images[frame];
            }
        }
    }
}
