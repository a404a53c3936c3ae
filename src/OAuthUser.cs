namespace RJ_Academic_Situation
{
    /// <summary>
    /// The account that signed in through the QR page, as the sign-in service's sns/userinfo
    /// gives it.
    /// </summary>
    public class OAuthUser
    {
        public string openid { get; set; }
    }
}
