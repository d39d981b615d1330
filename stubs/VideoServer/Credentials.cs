// Stand-in for a video-surveillance server's login check, as the client's requests carry it:
// Basic authorization, or login and password in the query.
using System.Net;
using System.Security.Cryptography;
using System.Text;
using Microsoft.AspNetCore.Http;

namespace VideoServer
{
    public enum LoginResult
    {
        Accepted,
        NoCredentials,
        Wrong,
        Blocked
    }

    public static class Credentials
    {
        /// <summary>
        /// The Authorization header wins over login and password in the query. A usertype
        /// parameter, when present, must name the user's type. Internal users give the MD5 of
        /// their password (32 hex characters, empty for an empty password); Active Directory users
        /// give the password itself, or its Base64 form (URL-encoded once or twice) as the client
        /// keeps it.
        /// </summary>
        public static LoginResult Check(HttpRequest request, ServerData data, out User user)
        {
            user = null;
            if (!TryRead(request, out var login, out var password))
            {
                return LoginResult.NoCredentials;
            }

            string userType = request.Query["usertype"];
            user = data.Users.FirstOrDefault(u => u.Login == login
                && (string.IsNullOrEmpty(userType) || string.Equals(u.Type, userType, StringComparison.OrdinalIgnoreCase)));
            if (user == null || !Matches(user, password))
            {
                user = null;
                return LoginResult.Wrong;
            }
            return user.Blocked ? LoginResult.Blocked : LoginResult.Accepted;
        }

        public static bool TryReadBasic(HttpRequest request, out string login, out string password)
        {
            login = password = null;
            string header = request.Headers.Authorization;
            if (header == null || !header.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }
            try
            {
                var pair = Encoding.UTF8.GetString(Convert.FromBase64String(header.Substring(6).Trim()));
                var colon = pair.IndexOf(':');
                if (colon < 0)
                {
                    return false;
                }
                login = pair.Substring(0, colon);
                password = pair.Substring(colon + 1);
                return true;
            }
            catch (FormatException)
            {
                return false;
            }
        }

        public static string Md5Hex(string text)
        {
            return Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(text)));
        }

        private static bool TryRead(HttpRequest request, out string login, out string password)
        {
            if (TryReadBasic(request, out login, out password))
            {
                return true;
            }
            login = request.Query["login"];
            password = request.Query["password"];
            if (login == null)
            {
                return false;
            }
            password ??= string.Empty;
            return true;
        }

        private static bool Matches(User user, string given)
        {
            if (!user.IsActiveDirectory)
            {
                var expected = user.Password.Length == 0 ? string.Empty : Md5Hex(user.Password);
                return string.Equals(given, expected, StringComparison.OrdinalIgnoreCase);
            }
            return given == user.Password || FromBase64(given) == user.Password;
        }

        private static string FromBase64(string text)
        {
            for (var i = 0; i < 3; i++)
            {
                try
                {
                    return Encoding.UTF8.GetString(Convert.FromBase64String(text));
                }
                catch (FormatException)
                {
                    text = WebUtility.UrlDecode(text);
                }
            }
            return null;
        }
    }
}
