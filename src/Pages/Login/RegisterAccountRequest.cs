namespace RMLauncher.Pages.Login
{
    /// <summary>
    /// Body of the register request. The phone field also carries an e-mail address when
    /// registering by e-mail.
    /// </summary>
    public class RegisterAccountRequest
    {
        public string? phone { get; set; }
        public string? password { get; set; }
        public string? machineId { get; set; }
        public string? captcha { get; set; }
        public string? encryption { get; set; }
    }
}
