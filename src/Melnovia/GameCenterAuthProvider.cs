using Amazon;
using Amazon.CognitoIdentity;

namespace Melnovia
{
    /// <summary>
    /// iOS sign-in. Only its Cognito credentials are used: this build registers Google Play alone.
    /// </summary>
    public class GameCenterAuthProvider
    {
        /// <summary>
        /// Cognito credentials for developer-authenticated identities.
        /// </summary>
        public class DeveloperAuthenticatedCredentials : CognitoAWSCredentials
        {
            public DeveloperAuthenticatedCredentials(string identityPoolId, RegionEndpoint region) : base(identityPoolId, region)
            {
            }
        }
    }
}
