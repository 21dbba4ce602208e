/*
 * Names four social networks with implicit values 0 to 3; it is marked obsolete, so any use warns.
 */
using System;

namespace AlbeLix.Social
{
    [Obsolete("Please use the TorteTro component 'RenvaZa'")]
    public enum SocialNetwork
    {
        Facebook,
        Twitter,
        GooglePlus,
        Tumblr
    }
}
