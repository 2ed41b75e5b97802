/*
 * Holds a token string with its lifetime in seconds and the UTC time the object was made, and
 * reports whether that lifetime has passed.
 */
using System;
namespace ConsumerHelpers.Models
{
    [Serializable]
    public class OAuthToken
    {
        public string Token { get; set; }
        public long Expiration { get; set; }
        public DateTime TokenObtained { get; set; }

        public OAuthToken(string token, long expiration)
        {
            Token = token;
            Expiration = expiration;
            // The lifetime is measured from when this object is built.
            TokenObtained = DateTime.UtcNow;
        }

        public bool IsExpired()
        {
            // E.g. obtained at 10:00:00 UTC with Expiration 3600: not expired until after
            // 11:00:00.
            if(TokenObtained.AddSeconds(Expiration) < DateTime.UtcNow)
            {
                return true;
            }

            return false;
        }
    }
}
