// Stand-in for the MibeVio brokerage's REST API and sign-in service, written from the calls of 001's MibeVioApi.

using System;
using System.Collections.Generic;
using System.Security.Cryptography;

namespace MibeVioServer
{
    /// <summary>
    /// The broker's sign-in service (OAuth 1.0a, three legs), as a plain stand-in: an application
    /// known by its key asks for a request token; the user signs in on the authorization page with
    /// a configured name and password and is shown a verifier code; the application trades the
    /// request token and the code for an access token, which it can renew and which every API call
    /// carries. Signatures are not checked: the tokens and keys are.
    /// </summary>
    public sealed class SignInDesk
    {
        private readonly object _lock = new object();
        private readonly IReadOnlyDictionary<string, string> _applications;
        private readonly IReadOnlyDictionary<string, string> _users;
        private readonly Dictionary<string, Pending> _requestTokens = new Dictionary<string, Pending>();
        private readonly Dictionary<string, Granted> _accessTokens = new Dictionary<string, Granted>();
        private readonly RandomNumberGenerator _random = RandomNumberGenerator.Create();

        private sealed class Pending
        {
            public string ConsumerKey;
            public string Secret;
            public string Verifier;
            public string User;
        }

        private sealed class Granted
        {
            public string ConsumerKey;
            public string Secret;
            public string User;
        }

        /// <param name="applications">Application key to secret.</param>
        /// <param name="users">User name to password.</param>
        public SignInDesk(IReadOnlyDictionary<string, string> applications, IReadOnlyDictionary<string, string> users)
        {
            _applications = applications;
            _users = users;
        }

        /// <summary>A request token and its secret for a known application, else null.</summary>
        public Tuple<string, string> RequestToken(string consumerKey)
        {
            lock (_lock)
            {
                if (consumerKey == null || !_applications.ContainsKey(consumerKey))
                {
                    return null;
                }
                var pending = new Pending { ConsumerKey = consumerKey, Secret = NewCode(32) };
                var token = NewCode(32);
                _requestTokens[token] = pending;
                return Tuple.Create(token, pending.Secret);
            }
        }

        /// <summary>True while the request token waits for its user.</summary>
        public bool IsPending(string requestToken)
        {
            lock (_lock)
            {
                return requestToken != null && _requestTokens.TryGetValue(requestToken, out var pending) && pending.User == null;
            }
        }

        /// <summary>
        /// The user signs in on the authorization page for the request token: the verifier code
        /// to give the application, or null when the name, the password or the token is wrong.
        /// </summary>
        public string SignIn(string requestToken, string user, string password)
        {
            lock (_lock)
            {
                if (requestToken == null || user == null || !_requestTokens.TryGetValue(requestToken, out var pending) || pending.User != null
                    || !_users.TryGetValue(user, out var expected) || expected != password)
                {
                    return null;
                }
                pending.User = user;
                pending.Verifier = NewCode(5).ToUpperInvariant();
                return pending.Verifier;
            }
        }

        /// <summary>
        /// Trades a signed-in request token and its verifier for an access token and secret; the
        /// request token is used up either way. Null when they do not match.
        /// </summary>
        public Tuple<string, string> AccessToken(string consumerKey, string requestToken, string verifier)
        {
            lock (_lock)
            {
                if (requestToken == null || !_requestTokens.TryGetValue(requestToken, out var pending))
                {
                    return null;
                }
                _requestTokens.Remove(requestToken);
                if (pending.ConsumerKey != consumerKey || pending.User == null || !string.Equals(pending.Verifier, verifier, StringComparison.OrdinalIgnoreCase))
                {
                    return null;
                }
                var granted = new Granted { ConsumerKey = consumerKey, Secret = NewCode(32), User = pending.User };
                var token = NewCode(32);
                _accessTokens[token] = granted;
                return Tuple.Create(token, granted.Secret);
            }
        }

        /// <summary>The user an access token of the application was given to, or null.</summary>
        public string UserOf(string consumerKey, string accessToken)
        {
            lock (_lock)
            {
                return accessToken != null && _accessTokens.TryGetValue(accessToken, out var granted) && granted.ConsumerKey == consumerKey
                    ? granted.User
                    : null;
            }
        }

        /// <summary>Letters and digits from a cryptographic source.</summary>
        private string NewCode(int length)
        {
            const string letters = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";
            var bytes = new byte[length];
            _random.GetBytes(bytes);
            var code = new char[length];
            for (var i = 0; i < length; i++)
            {
                code[i] = letters[bytes[i] % letters.Length];
            }
            return new string(code);
        }
    }
}
