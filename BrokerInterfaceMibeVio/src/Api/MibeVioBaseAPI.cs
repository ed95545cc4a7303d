/*
 * Signs and sends an OAuth 1.0 HMAC-SHA1 handshake with the broker host, then signs later API
 * requests with the resulting token pair. GetRequestToken gets a request token with an out-of-band
 * callback and returns the authorization link. Authorize takes the verifier the user brings back
 * and exchanges the stored request token for AccessToken and AccessTokenSecret. Renew keeps a
 * token pair alive, and SetAuthorizationHeaderContent signs any other request with it. The
 * handshake calls share SendAuthRequest, which blocks on a GET and turns every outcome into a
 * Response<string>, and getAuthHeaderContent, which builds both the signature and the header text;
 * because the request token is held between calls, GetRequestToken must run before Authorize.
 * PortfolioAccounts separately judges from two counts whether every returned account was unknown.
 */
using BrokerInterfaceMibeVio.Api.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using CyleNia.TIProGUI;
using CyleNia.XML;

namespace BrokerInterfaceMibeVio.Api
{
    public static class PortfolioAccounts
    {
        /// <summary>
        /// Returns true when at least one account was returned and all of them are unknown.
        /// </summary>
        /// <param name="accountsReturned"></param>
        /// <param name="unknownAccounts"></param>
        /// <returns></returns>
        public static bool HostKnowsNone( int accountsReturned, int unknownAccounts )
        {
            // Zero or negative returned counts give false, so an empty list never counts as all
            // unknown: (0,0) gives false, (3,3) true, (3,2) false.
            if ( accountsReturned <= 0 )
                return false;
            return unknownAccounts >= accountsReturned;
        }
    }


    public class MibeVioOAuthSession
    {
        /// <summary>
        /// One client per session; its BaseAddress lets the handshake paths stay relative.
        /// </summary>
        private HttpClient _httpClient;

        // The hosts come from the MIBEVIO global setting (a stand-in on this machine names itself
        // there), with the broker's own hosts otherwise.
        private readonly List<string> _apiServers = new List<string>() {
            HostSetting( "API_HOST_SANDBOX", "https://apisb.mibevio.com" ),
            HostSetting( "API_HOST_PRODUCTION", "https://api.mibevio.com" )
        };
        private readonly string _authorizationEndpoint = HostSetting( "AUTHORIZATION_URL", "https://us.mibevio.com/e/t/etws/authorize" );

        /// <summary>
        /// Finds the MIBEVIO node of the global settings, then its child with the given name, and
        /// passes defaultValue to XmlHelper.Text as the fallback.
        /// </summary>
        private static string HostSetting( string name, string defaultValue ) =>
            XmlHelper.Text( XmlHelper.Node( XmlHelper.Node( GuiEnvironment.GlobalSettings, "MIBEVIO" ), name ), defaultValue );
        private readonly string _requestTokenPath = "/oauth/request_token";
        private readonly string _accessTokenPath = "/oauth/access_token";
        private readonly string _renewAccessTokenPath = "/oauth/renew_access_token";
        /// <summary>
        /// Shared by every nonce this session generates.
        /// </summary>
        RandomNumberGenerator random = RandomNumberGenerator.Create();
        string selectFrom = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";

        public MibeVioOAuthSession( MibeVioEnvironmet ete, string apiKey, string apiSecret )
        {
            _apiKey = apiKey;
            _apiSecret = apiSecret;

            // The enum's integer value indexes the list: 0 gives the sandbox host, 1 production,
            // and any other value makes the List indexer throw ArgumentOutOfRangeException.
            ApiHost = _apiServers[( int )ete];

            // A timeout after 30 seconds throws inside SendAuthRequest and comes back as status
            // 500.
            _httpClient = new HttpClient()
            {
                BaseAddress = new Uri( ApiHost ),
                Timeout = TimeSpan.FromSeconds( 30 )
            };
        }



        private readonly string _apiKey;
        public string ApiHost { get; }
        private readonly string _apiSecret;

        /// <summary>
        /// Kept from GetRequestToken so Authorize can sign with them.
        /// </summary>
        private string _requestToken;
        private string _requestTokenSecret;

        public string AccessToken { get; private set; }

        public string AccessTokenSecret { get; private set; }

        public string GetRequestToken()
        {
            // The callback "oob" asks for a verifier the user copies by hand instead of a
            // redirect.
            var authHeaderContent = getAuthHeaderContent( HttpMethod.Get, _requestTokenPath, callback: "oob" );
            var response = SendAuthRequest( _requestTokenPath, authHeaderContent );
            // On failure no link is returned, since the token fields would still hold old or null
            // values.
            if ( response.IsSuccess )
            {
                // The body is form-encoded, such as oauth_token=a&oauth_token_secret=b; a missing
                // key leaves the field null.
                var keyValuePairs = HttpUtility.ParseQueryString( response.Data );
                this._requestToken = keyValuePairs["oauth_token"];
                this._requestTokenSecret = keyValuePairs["oauth_token_secret"];
            }
            else
            {
                return null;
            }
            // The link carries the token stored just above.
            return getAuthorizationUrl();
        }

        public bool Authorize( string verifier )
        {
            // Signs with the request token pair, so it only succeeds after a successful
            // GetRequestToken.
            var authHeaderContent = getAuthHeaderContent( HttpMethod.Get, _accessTokenPath, token: _requestToken, secret: _requestTokenSecret, verifier: verifier );
            var response = SendAuthRequest( _accessTokenPath, authHeaderContent );
            if ( response.IsSuccess )
            {
                var keyValuePairs = HttpUtility.ParseQueryString( response.Data );
                // An empty body parses to zero pairs, so this returns false and leaves any earlier
                // access tokens in place.
                if ( keyValuePairs == null || keyValuePairs.Count == 0 ) return false;
                this.AccessToken = keyValuePairs["oauth_token"];
                this.AccessTokenSecret = keyValuePairs["oauth_token_secret"];
                return true;
            }

            return false;
        }

        /// <summary>
        ///   Set by Renew: true when the tokens were missing or the renewal was answered
        ///   with 401 or 400, so the user has to sign in again to get new tokens.
        /// </summary>
        public bool LastRenewNeedsSignIn { get; private set; }

        /// <summary>
        /// Renews the given access token so the session stays alive.
        /// </summary>
        /// <param name="accessToken"></param>
        /// <param name="accessTokenSecret"></param>
        /// <returns></returns>
        public bool Renew( string accessToken, string accessTokenSecret )
        {
            LastRenewNeedsSignIn = false;
            if ( string.IsNullOrEmpty( accessToken ) || string.IsNullOrEmpty( accessTokenSecret ) )
            {
                LastRenewNeedsSignIn = true;
                return false;
            }
            // Stored before the call, so SetAuthorizationHeaderContent uses this pair even when
            // renewal fails.
            this.AccessToken = accessToken;
            this.AccessTokenSecret = accessTokenSecret;

            var authHeaderContent = getAuthHeaderContent( HttpMethod.Get, _renewAccessTokenPath, token: AccessToken, secret: AccessTokenSecret );
            var response = SendAuthRequest( _renewAccessTokenPath, authHeaderContent );
            if ( response.IsSuccess )
            {
                return true;
            }
            else
            {
                // A network failure or timeout reports 500, so it returns false while
                // LastRenewNeedsSignIn stays false.
                LastRenewNeedsSignIn = response.Status == HttpStatusCode.Unauthorized || response.Status == HttpStatusCode.BadRequest;
                return false;
            }
        }

        public void SetAuthorizationHeaderContent( HttpRequestMessage httpRequestMessage )
        {
            // RequestUri must be relative (path plus query) because it is appended to ApiHost for
            // signing, and the header must be set before the request is sent, using the same
            // Method.
            var authHeaderContent = getAuthHeaderContent( httpRequestMessage.Method, httpRequestMessage.RequestUri.ToString(), token: AccessToken, secret: AccessTokenSecret );
            httpRequestMessage.Headers.Add( "Authorization", "OAuth " + authHeaderContent );
        }

        private Response<string> SendAuthRequest( string endpoint, string authHeaderContent )
        {
            var response = new Response<string>();
            try
            {
                var httpRequestMessage = new HttpRequestMessage( HttpMethod.Get, endpoint );
                httpRequestMessage.Headers.Add( "Authorization", "OAuth " + authHeaderContent );
                // Blocks the calling thread until the response or the timeout.
                var httpResponse = _httpClient.SendAsync( httpRequestMessage ).GetAwaiter().GetResult();
                if ( httpResponse.IsSuccessStatusCode )
                {
                    response.Data = httpResponse.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                    // Any 2xx code, such as 201, is stored as OK so IsSuccess treats it as
                    // success.
                    response.Status = HttpStatusCode.OK;
                }
                else
                {
                    response.Status = httpResponse.StatusCode;
                    response.ErrorMessage = httpResponse.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                }
            }
            catch ( Exception e )
            {
                response.ErrorMessage = e.Message;
                // Exceptions never leave this method; they come back as 500 with the exception
                // message.
                response.Status = HttpStatusCode.InternalServerError;
            }
            return response;
        }

        private string getAuthorizationUrl()
        {
            // The API key goes in as it stands, while the token is URL-encoded.
            return _authorizationEndpoint + "?key=" + _apiKey + "&token=" + WebUtility.UrlEncode( _requestToken );
        }

        private string getAuthHeaderContent( HttpMethod httpMehod, string path, string callback = null, string token = null, string secret = null, string verifier = null )
        {
            var paramList = new List<KeyValuePair<string, string>>();
            // Only the part before '?' goes into the signed base URL; query pairs join the signed
            // parameters instead.
            var pathNParams = path.Split( '?' );
            if ( pathNParams.Length > 1 )
            {
                var queryParams = HttpUtility.ParseQueryString( pathNParams[1] );
                foreach ( var qKey in queryParams )
                {
                    // Values containing a comma are URL-encoded; others stay as decoded by
                    // ParseQueryString, and all of them also appear in the header.
                    if ( queryParams[( string )qKey].Contains( "," ) )
                    {
                        paramList.Add( new KeyValuePair<string, string>( ( string )qKey, WebUtility.UrlEncode( queryParams[( string )qKey] ) ) );
                    }
                    else
                    {
                        paramList.Add( new KeyValuePair<string, string>( ( string )qKey, queryParams[( string )qKey] ) );
                    }
                }
            }
            if ( !string.IsNullOrEmpty( callback ) ) paramList.Add( new KeyValuePair<string, string>( "oauth_callback", callback ) );
            paramList.Add( new KeyValuePair<string, string>( "oauth_consumer_key", _apiKey ) );
            paramList.Add( new KeyValuePair<string, string>( "oauth_nonce", GenerateNonce() ) );
            paramList.Add( new KeyValuePair<string, string>( "oauth_signature_method", "HMAC-SHA1" ) );
            // Whole seconds since 1970-01-01 UTC.
            paramList.Add( new KeyValuePair<string, string>( "oauth_timestamp", ( ( int )DateTime.UtcNow.Subtract( new DateTime( 1970, 1, 1 ) ).TotalSeconds ).ToString() ) );
            // The token is URL-encoded before signing, while the callback and verifier are used
            // unencoded.
            if ( !string.IsNullOrEmpty( token ) ) paramList.Add( new KeyValuePair<string, string>( "oauth_token", WebUtility.UrlEncode( token ) ) );
            if ( !string.IsNullOrEmpty( verifier ) ) paramList.Add( new KeyValuePair<string, string>( "oauth_verifier", verifier ) );
            paramList.Add( new KeyValuePair<string, string>( "oauth_version", "1.0" ) );

            // Orders by key with ordinal comparison, then by value. This query is deferred, so it
            // is evaluated only when enumerated.
            var sortedParameters = paramList.OrderBy( x => x.Key, StringComparer.Ordinal ).ThenBy( x => x.Value ).Select( x => new KeyValuePair<string, string>( x.Key, x.Value ) );
            // Builds METHOD&encoded(host+path)&encoded(k1=v1&k2=v2...), where HttpMethod.Get
            // prints as "GET".
            var signingBase = string.Format( "{0}&", httpMehod ) + WebUtility.UrlEncode( ApiHost + pathNParams[0] ) + "&" + WebUtility.UrlEncode( string.Join( "&", sortedParameters.Select( kvp => kvp.Key + "=" + kvp.Value ) ) );
            var signingKey = new HMACSHA1()
            {
                Key = Encoding.ASCII.GetBytes( getHashSource( _apiSecret, WebUtility.UrlEncode( secret ) ) )
            };
            var signatureHash = ComputeHash( signingKey, signingBase );
            // Added after the signing base is built, so the signature is not signed itself; the
            // deferred sorted query still picks it up for the header below.
            paramList.Add( new KeyValuePair<string, string>( "oauth_signature", signatureHash ) );

            // Gives comma-joined pairs such as oauth_nonce="x",oauth_signature="y", with the
            // signature sorted among the other keys.
            return string.Join( ",", sortedParameters.Select( kvp => string.Format( "{0}={1}{2}{3}", kvp.Key, '\"', kvp.Value, '\"' ) ) );
        }

        private string getHashSource( string consumerSecret, string tokenSecret )
        {
            // For consumer secret "cs" and token secret "ts" this gives "cs&ts".
            return consumerSecret + "&" + tokenSecret;
        }

        private string ComputeHash( HashAlgorithm hashAlgorithm, string data, bool urlEncode = true )
        {
            // Null data or an empty string throws ArgumentNullException.
            if ( hashAlgorithm == null ) throw new ArgumentNullException( "hashAlgorithm" ); if ( string.IsNullOrEmpty( data ) ) throw new ArgumentNullException( "data" );

            var dataBuffer = System.Text.Encoding.ASCII.GetBytes( data );
            var hashBytes = hashAlgorithm.ComputeHash( dataBuffer );

            // Base64 characters such as '+', '/' and '=' become %2B, %2F and %3D.
            if ( urlEncode ) return WebUtility.UrlEncode( Convert.ToBase64String( hashBytes ) );
            return Convert.ToBase64String( hashBytes );
        }


        private string GenerateNonce()
        {
            // Builds 40 characters, each drawn separately from the 62-character alphabet.
            return Enumerable.Range( 1, 40 ).Aggregate( new StringBuilder(), ( sb, i ) => sb.Append( selectFrom[NextRandomIndex( selectFrom.Length )] ) ).ToString();
        }

        private int NextRandomIndex( int maxExclusive )
        {
            var bytes = new byte[4];
            random.GetBytes( bytes );
            // Four random bytes read as a uint, modulo 62, give an index from 0 to 61.
            return ( int )( BitConverter.ToUInt32( bytes, 0 ) % ( uint )maxExclusive );
        }

    }
}
