/*
 * Reports the outcome of a save through two flags, one for the cloud save and one for the local
 * save, both fixed at construction. CloseWindow clears the parent's display flag and closes the
 * popup. Update does nothing.
 */
using Melnovia;
using Slash.Unity.DataBind.Core.Data;
using UnityEngine;

namespace IdleRocket
{
    public class CloudSaveResultContext : UpdatedContext
    {
        private IdleRocketGameContext parentContext;

        private readonly BoolProperty cloudSaveDoneProperty = new BoolProperty(false);
        public bool CloudSaveDone { get { return this.cloudSaveDoneProperty.Value; } set { this.cloudSaveDoneProperty.Value = value; } }

        private readonly BoolProperty localSaveDoneProperty = new BoolProperty(false);
        public bool LocalSaveDone { get { return this.localSaveDoneProperty.Value; } set { this.localSaveDoneProperty.Value = value; } }

        public CloudSaveResultContext(bool cloudSaveDone, bool localSaveDone, IdleRocketGameContext parentContext)
        {
            this.CloudSaveDone = cloudSaveDone;
            this.LocalSaveDone = localSaveDone;
            this.parentContext = parentContext;
        }

        public void CloseWindow()
        {
            // The display flag is cleared before ClosePopup is called.
            this.parentContext.CloudSaveResultDisplayed = false;
            parentContext.ClosePopup();
        }

        public override void Update(float elapsed)
        {
        }
    }
}
