/*
 * Sends a "modify_user" request whose user object carries the name, the password and a vault built
 * from key/value pairs queued with AddValue. It mirrors CreateUser without the e-mail entry. Pairs
 * must be added before SendAsync or Send, since each call copies the current list into a new
 * request.
 */
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace Wellaren.Uplink.Message
{
    public class ModifyUser : UplinkMessage<ModifyUserResponse>
    {
        /// <summary>
        /// Grows with each AddValue and is never cleared here, so later sends on the same instance
        /// repeat earlier pairs.
        /// </summary>
        private List<KeyValuePair<string, string>> values;

        public ModifyUser() : base()
        {
            values = new List<KeyValuePair<string, string>>();
        }

        public void AddValue(string key, string value)
        {
            values.Add(new KeyValuePair<string, string>(key, value));
        }

        public void SendAsync(string name, string password,
            System.Action<ModifyUserResponse> success = null,
            System.Action<ModifyUserResponse> error = null)
        {
            ModifyUserRequest request = new ModifyUserRequest(name, password, values);

            // A null error routes to the base overload with just the success callback.
            if (error == null)
            {
                base.SendAsync(request, success);
            }
            else
            {
                base.SendAsync(request, success, error);
            }
        }

        public ModifyUserResponse Send(string name, string password)
        {
            ModifyUserRequest request = new ModifyUserRequest(name, password, values);

            return base.Send(request);
        }
    }

    class ModifyUserRequest : UplinkRequest
    {
        public ModifyUserRequest(string name, string password, List<KeyValuePair<string, string>> values)
        {
            request = "modify_user";

            // create user
            user = new JObject();

            // create vault
            JObject vault = new JObject();
            user.Add("vault", vault);
            user.Add("name", name);
            user.Add("password", password);

            // JObject.Add throws when a name is already present, so two queued pairs with the same
            // key make this constructor throw.
            foreach (KeyValuePair<string, string> k_v in values)
            {
                vault.Add(k_v.Key, k_v.Value);
            }
        }

        public JObject user { get; set; }
    }

    public class ModifyUserResponse : UplinkResponse
    {
        public ModifyUserResponse() { }
    }
}
