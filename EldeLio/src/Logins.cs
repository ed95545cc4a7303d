/*
 * Named integer codes zero to five, with NONE at four and GOOGLE_DISCONNECTED at five.
 */
namespace EldeLio
{
    public enum Logins
    {
        FACEBOOK=0,
        GOOGLE=1,
        TWITTER=2,
        ELDELIO=3,
        NONE=4,
        GOOGLE_DISCONNECTED = 5
    }
}
