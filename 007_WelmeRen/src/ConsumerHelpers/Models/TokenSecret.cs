/*
 * Plain holder pairing a token string with its secret, with no behaviour.
 */
namespace ConsumerHelpers.Models
{
    public class TokenSecret
    {
        public string Token { get; set; }
        public string Secret { get; set; }
    }
}
