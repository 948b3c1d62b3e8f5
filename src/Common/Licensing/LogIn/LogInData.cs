/*
 * Immutable set of login credentials: a username and an ID, plus an optional password or token.
 * ToString joins all four fields with " - ", writing nulls as empty text.
 */
using System;

namespace IxreLio.Common.Licensing.LogIn
{
    internal class LogInData
    {
        internal String Username { get; private set; }
        internal String Password { get; private set; }
        internal String ID { get; private set; }
        internal String Token { get; private set; }

        internal LogInData( String user, String id, String pw = null, String token = null)
        {
            Username = user;
            Password = pw;
            ID = id;
            Token = token;
        }

        public override string ToString()
        {
            return $"{Username} - {Password} - {ID} - {Token}";
        }
    }
}
