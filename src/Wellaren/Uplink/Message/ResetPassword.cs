/*
 * Requests a password reset for a user name via "reset_password". It places the name inside a user
 * object, as Login and ModifyPassword do, but sends no password.
 */
using Newtonsoft.Json.Linq;
using System;

namespace Wellaren.Uplink.Message
{
    public class ResetPassword : UplinkMessage<ResetPasswordResponse>
    {
        public ResetPassword() : base()
        {
        }

        public void SendAsync(string name,
            Action<ResetPasswordResponse> success = null,
            Action<ResetPasswordResponse> error = null)
        {
            ResetPasswordRequest request = new ResetPasswordRequest(name);

            // Without an error callback only success goes to the base overload.
            if (error == null)
            {
                base.SendAsync(request, success);
            }
            else
            {
                base.SendAsync(request, success, error);
            }
        }

        /// <summary>
        /// The blocking variant returns whatever base.Send yields for this request.
        /// </summary>
        public ResetPasswordResponse Send(string name)
        {
            ResetPasswordRequest request = new ResetPasswordRequest(name);
            return base.Send(request);
        }
    }

    class ResetPasswordRequest : UplinkRequest
    {
        public ResetPasswordRequest(string name)
        {
            request = "reset_password";
            // The user object holds only the name key.
            user = new JObject();
            user.Add("name", name);
        }

        public JObject user { get; set; }
    }

    public class ResetPasswordResponse : UplinkResponse
    {
        public ResetPasswordResponse() { }
    }
}
