/*
 * Carries a login form's username, password, return address and a failed-login flag.
 */
namespace TellaVio.Web.Models
{
    public class LoginModel
    {
        public string ReturnUrl { get; set; }

        public bool BadLogin { get; set; }

        public string Username { get; set; }

        public string Password { get; set; }
    }
}
