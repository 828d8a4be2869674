/*
 * Sends a "modify_password" request in which the current credentials travel in a user object and
 * the replacement password sits beside it at the top level. The message holds no state of its own;
 * each SendAsync or Send call builds its own request.
 */
using Newtonsoft.Json.Linq;
using System;

namespace Wellaren.Uplink.Message
{
    public class ModifyPassword : UplinkMessage<ModifyPasswordResponse>
    {
        public ModifyPassword() : base()
        {
        }

        public void SendAsync(string name, string oldPassword, string newPassword,
            Action<ModifyPasswordResponse> success = null,
            Action<ModifyPasswordResponse> error = null)
        {
            ModifyPasswordRequest request = new ModifyPasswordRequest(name, oldPassword, newPassword);

            // When error is null, only the success callback is handed to the base overload.
            if (error == null)
            {
                base.SendAsync(request, success);
            }
            else
            {
                base.SendAsync(request, success, error);
            }
        }

        public ModifyPasswordResponse Send(string name, string oldPassword, string newPassword)
        {
            ModifyPasswordRequest request = new ModifyPasswordRequest(name, oldPassword, newPassword);
            return base.Send(request);
        }
    }

    class ModifyPasswordRequest : UplinkRequest
    {
        public ModifyPasswordRequest(string name, string oldPassword, string newPassword)
        {
            request = "modify_password";

            // create user
            user = new JObject();
            user.Add("name", name);
            // The old password goes under "password" inside user, the same shape Login sends.
            user.Add("password", oldPassword);
            // The new password is a separate top-level property, not part of user.
            new_password = newPassword;
        }
        public JObject user { get; set; }
        public string new_password { get; set; }
    }

    public class ModifyPasswordResponse : UplinkResponse
    {
        public ModifyPasswordResponse() { }
    }
}
