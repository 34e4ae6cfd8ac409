namespace EvveRo.RENBELIX
{
    /// <summary>The login saved by "Remember" (RENBELIXInitialFile.StoreLoginInfo).</summary>
    public class LoginModel
    {
        public string Token { get; set; }
        public string Login { get; set; }
        public string Password { get; set; }
    }
}
