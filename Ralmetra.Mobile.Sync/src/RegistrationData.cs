/*
 * Immutable registration record carrying login, password, email and newsletter consent. Two
 * instances are equal when all three strings match by ordinal comparison and the flag matches. The
 * hash mixes the same four fields, so equal values hash alike.
 */
using System;

namespace Ralmetra.Mobile.Sync;

public struct RegistrationData
{
    private const int HashFactor = 397;

    public RegistrationData(string login, string password, string email, bool acceptNewsletter)
    {
        Login = login;
        Password = password;
        Email = email;
        AcceptNewsletter = acceptNewsletter;
    }

    public string Login { get; }
    public string Password { get; }
    public string Email { get; }
    public bool AcceptNewsletter { get; }

    public bool Equals(RegistrationData other)
    {
        return string.Equals(Login, other.Login) &&
               string.Equals(Password, other.Password) &&
               string.Equals(Email, other.Email) &&
               AcceptNewsletter == other.AcceptNewsletter;
    }

    public override bool Equals(object obj)
    {
        if (ReferenceEquals(null, obj)) return false;
        return obj is RegistrationData && Equals((RegistrationData)obj);
    }

    public override int GetHashCode()
    {
        // A null string contributes 0, so default(RegistrationData), whose strings are all null,
        // still hashes without throwing.
        var hashCode = (Login != null ? Login.GetHashCode() : 0);
        hashCode = (hashCode*HashFactor) ^ (Password != null ? Password.GetHashCode() : 0);
        hashCode = (hashCode*HashFactor) ^ (Email != null ? Email.GetHashCode() : 0);
        hashCode = (hashCode*HashFactor) ^ AcceptNewsletter.GetHashCode();
        return hashCode;
    }
}
