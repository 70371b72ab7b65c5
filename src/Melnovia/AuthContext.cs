/*
 * Binds one sign-in method to the UI. The constructor fixes the method name and its icon and reads
 * the signed-in state once. Update re-reads that state from PlatformManager, and the sign-in and
 * sign-out handlers pass the method on to PlatformManager. SignedIn changes only through Update.
 */
using Slash.Unity.DataBind.Core.Data;

namespace Melnovia
{
    /// <summary>
    /// One sign-in row: the auth method, whether it is signed in, and its sign-in buttons.
    /// </summary>
    public class AuthContext : Context
    {
        private readonly Property<string> authMethodProperty = new Property<string>();
        private readonly Property<bool> signedInProperty = new Property<bool>();
        private readonly Property<string> signInIconProperty = new Property<string>();

        public AuthContext(string authMethod)
        {
            this.AuthMethod = authMethod;
            this.SignInIcon = MelnoviaMain.Instance.PlatformManager.SignInIcon(authMethod);
            // Read here so SignedIn is already correct before the first later Update call.
            this.Update();
        }

        public string AuthMethod
        {
            get { return this.authMethodProperty.Value; }
            set { this.authMethodProperty.Value = value; }
        }

        public bool SignedIn
        {
            get { return this.signedInProperty.Value; }
            set { this.signedInProperty.Value = value; }
        }

        public string SignInIcon
        {
            get { return this.signInIconProperty.Value; }
            set { this.signInIconProperty.Value = value; }
        }

        public void Update()
        {
            this.SignedIn = MelnoviaMain.Instance.PlatformManager.IsSignedInWithAuthMethod(this.AuthMethod);
        }

        public void OnSignIn()
        {
            // SignedIn is not changed here; it picks up the result on the next Update call.
            MelnoviaMain.Instance.PlatformManager.SocialSignIn(this.AuthMethod);
        }

        public void OnSignOut()
        {
            MelnoviaMain.Instance.PlatformManager.SocialSignOut(this.AuthMethod);
        }
    }
}
