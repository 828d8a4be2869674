// Stand-in for the game's server: user accounts (create_user, login, reset_password,
// modify_password, modify_user, get_user_details), kept in memory.
// The client sends passwords already hashed (MathUtil.Md5 of what the player typed); they are kept
// as given. reset_password makes a new plain password, keeps its MD5 (what the client will send at
// the next login) and hands the plain one back in the reply's "password" field and message, where a
// real server would have mailed it.
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json.Linq;

namespace UplinkServer
{
    public class Users
    {
        class User
        {
            public string Name;
            public string Password;
            public string Key;
            public JObject Vault;
        }

        readonly Dictionary<string, User> byName = new Dictionary<string, User>(StringComparer.OrdinalIgnoreCase);
        readonly Dictionary<string, User> byKey = new Dictionary<string, User>();

        public int Count { get { return byName.Count; } }
        /// <summary>What a real server would have mailed (reset_password's messages), oldest first, for tests.</summary>
        public List<string> Mails { get; } = new List<string>();

        // create_user {user: {name, password, vault}} -> {name, userkey}
        public JObject Create(Call call)
        {
            var user = call.Object("user");
            string name = Json.Text(user["name"])?.Trim();
            string password = Json.Text(user["password"]);
            if (string.IsNullOrEmpty(name)) throw new RequestError(ErrorCodes.InvalidUserName, "invalid user name");
            if (string.IsNullOrEmpty(password)) throw new RequestError(ErrorCodes.InvalidPassword, "invalid password");
            if (byName.ContainsKey(name)) throw new RequestError(ErrorCodes.ExistingUserName, "user name already exists: " + name);

            var vault = user["vault"] as JObject;
            var created = new User
            {
                Name = name,
                Password = password,
                Key = Guid.NewGuid().ToString("N"),
                Vault = vault != null ? (JObject)vault.DeepClone() : new JObject(),
            };
            byName[name] = created;
            byKey[created.Key] = created;
            return new JObject { ["name"] = created.Name, ["userkey"] = created.Key };
        }

        // login {user: {name, password}} -> {name, userkey}
        public JObject Login(Call call)
        {
            var user = Authenticate(call.Object("user"));
            return new JObject { ["name"] = user.Name, ["userkey"] = user.Key };
        }

        // reset_password {user: {name}} -> {name, password}; the new password is also in message
        public JObject ResetPassword(Call call)
        {
            var user = Find(call.Object("user"));
            string plain = NewPassword();
            user.Password = Md5(plain);
            string mail = Json.Text(user.Vault["EMAIL"]) ?? user.Name;
            Mails.Add("new password for " + mail + ": " + plain);
            return new JObject
            {
                ["message"] = Mails[Mails.Count - 1],
                ["name"] = user.Name,
                ["password"] = plain,
            };
        }

        // modify_password {user: {name, password}, new_password} -> {}
        public JObject ModifyPassword(Call call)
        {
            var user = Authenticate(call.Object("user"));
            string newPassword = call.String("new_password");
            if (string.IsNullOrEmpty(newPassword)) throw new RequestError(ErrorCodes.InvalidPassword, "invalid new password");
            user.Password = newPassword;
            return null;
        }

        // modify_user {user: {name, password, vault}} -> {}; the vault entries sent are merged in
        public JObject Modify(Call call)
        {
            var request = call.Object("user");
            var user = Authenticate(request);
            if (request["vault"] is JObject vault)
                foreach (var entry in vault.Properties())
                    user.Vault[entry.Name] = entry.Value.DeepClone();
            return null;
        }

        // get_user_details {userkey} -> {name, userkey, vault}
        public JObject Details(Call call)
        {
            string key = call.String("userkey");
            if (string.IsNullOrEmpty(key) || !byKey.TryGetValue(key, out var user))
                throw new RequestError(ErrorCodes.InvalidUserKey, "unknown user key");
            return new JObject { ["name"] = user.Name, ["userkey"] = user.Key, ["vault"] = user.Vault.DeepClone() };
        }

        User Find(JObject user)
        {
            string name = Json.Text(user["name"])?.Trim();
            if (string.IsNullOrEmpty(name) || !byName.TryGetValue(name, out var found))
                throw new RequestError(ErrorCodes.UserNotFound, "user not found: " + name);
            return found;
        }

        User Authenticate(JObject user)
        {
            var found = Find(user);
            if (!SamePassword(found.Password, Json.Text(user["password"])))
                throw new RequestError(ErrorCodes.AuthWrong, "wrong password");
            return found;
        }

        /// <summary>Exact match; two hex digests of the same length match in either letter case.</summary>
        static bool SamePassword(string stored, string given)
        {
            if (given == null) return false;
            if (string.Equals(stored, given, StringComparison.Ordinal)) return true;
            return stored.Length == given.Length && IsHex(stored) && IsHex(given)
                && string.Equals(stored, given, StringComparison.OrdinalIgnoreCase);
        }

        static bool IsHex(string text)
        {
            if (text.Length < 32) return false;
            foreach (char c in text)
                if (!Uri.IsHexDigit(c)) return false;
            return true;
        }

        static string NewPassword()
        {
            const string letters = "abcdefghjkmnpqrstuvwxyz23456789";
            var chars = new char[8];
            for (int i = 0; i < chars.Length; i++) chars[i] = letters[RandomNumberGenerator.GetInt32(letters.Length)];
            return new string(chars);
        }

        static string Md5(string text)
        {
            return Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(text))).ToLowerInvariant();
        }
    }
}
