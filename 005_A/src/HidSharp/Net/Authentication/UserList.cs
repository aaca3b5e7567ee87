/*
 * Maps usernames to a password and an optional tag object. Reads and writes of single entries take
 * the lock on SyncRoot. Setting a password or tag creates the entry if it is missing. The
 * overloads without a username use the empty string as the key, which gives a single-password
 * setup. SyncRoot is public, so callers can hold it across several calls.
 */
using System.Collections.Generic;

namespace HidSharp.Net.Authentication
{
    public class UserList
    {
        /// <summary>
        /// Keeps password and tag together so either can be set without disturbing the other.
        /// </summary>
        sealed class UserInfo
        {
            public string Password;
            public object Tag;
        }

        /// <summary>
        /// The default string comparer is ordinal and case-sensitive, so "Admin" and "admin" are
        /// separate users.
        /// </summary>
        Dictionary<string, UserInfo> _userInfo;

        public UserList()
        {
            SyncRoot = new object();
            _userInfo = new Dictionary<string, UserInfo>();
        }

        public void Clear()
        {
            lock (SyncRoot)
            {
                _userInfo.Clear();
            }
        }

        public void RemoveUser(string username)
        {
            Throw.If.Null(username, "username");

            lock (SyncRoot)
            {
                _userInfo.Remove(username);
            }
        }

        /// <summary>
        /// Reads the entry stored under the empty username, the same key the one-argument
        /// SetPassword writes.
        /// </summary>
        public string GetPassword()
        {
            return GetPassword("");
        }

        public string GetPassword(string username)
        {
            Throw.If.Null(username, "username");

            lock (SyncRoot)
            {
                UserInfo existing;
                // Returns null both for an unknown user and for a user that has only a tag set.
                return _userInfo.TryGetValue(username, out existing) ? existing.Password : null;
            }
        }

        public object GetTag(string username)
        {
            Throw.If.Null(username, "username");

            lock (SyncRoot)
            {
                UserInfo existing;
                return _userInfo.TryGetValue(username, out existing) ? existing.Tag : null;
            }
        }

        public void SetPassword(string password)
        {
            SetPassword("", password);
        }

        public void SetPassword(string username, string password)
        {
            Throw.If.Null(username, "username");

            lock (SyncRoot)
            {
                UserInfo existing;
                // Creates the entry on demand. Setting a null password keeps the entry, so the
                // username still appears in GetUsernames.
                if (!_userInfo.TryGetValue(username, out existing)) { _userInfo[username] = existing = new UserInfo(); }
                existing.Password = password;
            }
        }

        public void SetTag(string username, object tag)
        {
            Throw.If.Null(username, "username");

            lock (SyncRoot)
            {
                UserInfo existing;
                if (!_userInfo.TryGetValue(username, out existing)) { _userInfo[username] = existing = new UserInfo(); }
                existing.Tag = tag;
            }
        }

        public IEnumerable<string> GetUsernames()
        {
            // Returns the dictionary's live key collection rather than a copy, without taking the
            // lock, so later adds or removes show through it.
            return _userInfo.Keys;
        }

        public object SyncRoot { get; private set; }
    }
}
