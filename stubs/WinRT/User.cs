// Stand-in for the Windows Runtime type Windows.System.User, which no package serves for net48.
// It reports what it can of the local user: the one account that runs this process, as Windows
// identifies it; its account name stands for the first name, and no last name is known.
using System;
using System.Collections.Generic;
using System.Security.Principal;
using System.Threading.Tasks;

namespace Windows.System
{
    public enum UserAuthenticationStatus
    {
        Unauthenticated,
        LocallyAuthenticated,
        RemotelyAuthenticated
    }

    public enum UserType
    {
        LocalUser,
        RemoteUser,
        LocalGuest,
        RemoteGuest
    }

    public sealed class User
    {
        private readonly string accountName;

        private User(WindowsIdentity identity)
        {
            AuthenticationStatus = identity.IsAuthenticated ? UserAuthenticationStatus.LocallyAuthenticated : UserAuthenticationStatus.Unauthenticated;
            Type = identity.IsGuest ? UserType.LocalGuest : UserType.LocalUser;
            accountName = Environment.UserName;
        }

        public UserAuthenticationStatus AuthenticationStatus { get; }

        public UserType Type { get; }

        public static Task<IReadOnlyList<User>> FindAllAsync()
        {
            using (var identity = WindowsIdentity.GetCurrent())
            {
                return Task.FromResult<IReadOnlyList<User>>(new[] { new User(identity) });
            }
        }

        /// <summary>
        /// "FirstName" gives the account name; other properties are unknown and give null.
        /// </summary>
        public Task<object> GetPropertyAsync(string value)
        {
            return Task.FromResult<object>(value == "FirstName" ? accountName : null);
        }
    }
}
