/*
 * Carries an access token and its expiry value, both held as plain strings.
 */
namespace MitaVo
{
    public class TokenEntity
    {
        public string access_token { get; set; }

        public string expires_in { get; set; }
    }
}
