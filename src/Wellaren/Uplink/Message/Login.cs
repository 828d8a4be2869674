/*
 * Sends a "login" request whose user object holds the name and password, and reads name and
 * userkey back from the reply. Callers may use the async form with callbacks or the blocking Send.
 */
using Newtonsoft.Json.Linq;
using System;

namespace Wellaren.Uplink.Message
{
    public class Login : UplinkMessage<LoginResponse>
    {
        public Login() : base()
        {
        }

        public void SendAsync(string name, string password,
            Action<LoginResponse> success = null,
            Action<LoginResponse> error = null)
        {
            LoginRequest request = new LoginRequest(name, password);

            // No error callback means the two-argument base overload is used.
            if (error == null)
            {
                base.SendAsync(request, success);
            }
            else
            {
                base.SendAsync(request, success, error);
            }
        }

        public LoginResponse Send(string name, string password)
        {
            LoginRequest request = new LoginRequest(name, password);
            return base.Send(request);
        }
    }

    class LoginRequest : UplinkRequest
    {
        public LoginRequest(string name, string password)
        {
            request = "login";

            // create user
            user = new JObject();
            user.Add("name", name);
            user.Add("password", password);
        }

        public JObject user { get; set; }
    }

    public class LoginResponse : UplinkResponse
    {
        public LoginResponse() { }

        public string name { get; set; }
        /// <summary>
        /// Filled from the reply alongside name; CreateUserResponse declares the same two
        /// properties.
        /// </summary>
        public string userkey { get; set; }
    }
}
