/*
 * Signs a user in to a Cognito user pool with SRP, exchanges the resulting tokens for
 * identity-pool AWS credentials, and keeps the access key, secret key, session token and identity
 * id in static fields. GeSignedURL later reads those fields to build an AwsMqttConnection and
 * return a signed URL for an IoT host, so SignInToCognito has to succeed before it. Because the
 * fields are static, every instance shares the credentials of the most recent sign-in.
 */
namespace mdaTool.Services
{
    using Amazon.CognitoIdentity;
    using Amazon.CognitoIdentityProvider;
    using Amazon.CognitoIdentityProvider.Model;
    using Amazon.Extensions.CognitoAuthentication;
    using Amazon.Runtime;
    using System;
    using System.Threading.Tasks;
    using System.Windows;
    using awsiotmqttoverwebsocketswinapp.Model;

    public class CognitoService
    {
        /// <summary>
        /// Holds the last URL returned by GeSignedURL; this class only writes it.
        /// </summary>
        private static string _signedRequestUrl;
        private static string _IdentityId;
        private static string _accessKey;
        private static string _secretKey;
        private static string _sessionToken;
        /// <summary>
        /// One region serves the user pool client, the identity pool credentials and the region
        /// name of the signed URL, so all three must be in EU Central 1.
        /// </summary>
        private static Amazon.RegionEndpoint _region = Amazon.RegionEndpoint.EUCentral1;

        public CognitoService()
        {
        }

        /// <summary>
        /// ExpiresIn counts seconds from the local DateTime.Now; for example 3600 sets expiry one
        /// hour after the call. A null or empty override keeps the refresh token from authResult.
        /// </summary>
        private static CognitoUserSession updateCognitoUserSession(AuthenticationResultType authResult, string refreshTokenOverride = null)
        {
            string idToken = authResult.IdToken;
            string accessToken = authResult.AccessToken;
            string refreshToken = (!string.IsNullOrEmpty(refreshTokenOverride)) ? refreshTokenOverride : authResult.RefreshToken;
            DateTime now = DateTime.Now;
            return new CognitoUserSession(idToken, accessToken, refreshToken, now, now.AddSeconds((double)authResult.ExpiresIn));
        }

        private static async Task<CognitoAWSCredentials> SignInUserAndGetCredentials(string username, string password, string userPoolId, string appClientId, string identityPoolId)
        {
            // The SRP exchange proves the password itself, so the provider client needs no AWS
            // keys.
            AmazonCognitoIdentityProviderClient provider = new AmazonCognitoIdentityProviderClient(new AnonymousAWSCredentials(), _region);
            CognitoUserPool pool = new CognitoUserPool(userPoolId, appClientId, provider, null);
            CognitoUser user = new CognitoUser(username, appClientId, pool, provider, null, null);
            InitiateSrpAuthRequest request = new InitiateSrpAuthRequest {
                Password = password
            };
            AuthFlowResponse authResponse = null;

            try
            {
                authResponse = await user.StartWithSrpAuthAsync(request);
            }
            catch(Exception ex)
            {
                Util.Log("Cognito Login Failed! : " + ex.Message);
            }

            // Storing the session on the user lets GetCognitoAWSCredentials trade its tokens at
            // the identity pool.
            user.SessionTokens = updateCognitoUserSession(authResponse.AuthenticationResult, null);
            return user.GetCognitoAWSCredentials(identityPoolId, _region);
        }

        /// <summary>
        /// Returns the Cognito identity id, or an empty string when any step throws, so callers can
        /// test for empty instead of catching.
        /// </summary>
        public async Task<string> SignInToCognito(string username, string password, string userPoolId, string appClientId, string identityPoolId)
        {
            try
            {
                var credential = await SignInUserAndGetCredentials(username, password, userPoolId, appClientId, identityPoolId);
                _accessKey = ((AWSCredentials)credential).GetCredentials().AccessKey;
                _secretKey = ((AWSCredentials)credential).GetCredentials().SecretKey;
                _sessionToken = ((AWSCredentials)credential).GetCredentials().Token;
                _IdentityId = credential.GetIdentityId();

                return _IdentityId;
            }
            catch (Exception ex)
            {
                Util.Log("SignInToCognito Failed: " + ex.Message);

                return string.Empty;
            }
        }

        public string GeSignedURL(string iotHost)
        {
            // Reads the static keys set by SignInToCognito; before a sign-in they are still null.
            AwsMqttConnection connection = new AwsMqttConnection {
                Host = iotHost,
                Region = _region.SystemName,
                AccessKey = _accessKey,
                SecretKey = _secretKey,
                SessionToken = _sessionToken
            };

            _signedRequestUrl = connection.SignRequestUrl();

            return _signedRequestUrl;
        }
    }
}
