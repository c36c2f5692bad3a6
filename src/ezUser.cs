using System;
using System.DirectoryServices;
using System.DirectoryServices.AccountManagement;
using System.Security.Principal;
using jalroTix.Model;

namespace jalroTix
{
    /// <summary>
    /// These attributes map the principal to directory objects of class "user" named by a CN
    /// relative name.
    /// </summary>
    [DirectoryRdnPrefix("CN")]
    [DirectoryObjectClass("user")]
    public class ezUser: UserPrincipal
    {
        /// <summary>
        /// Constructor of <UserPrincipal>
        /// </summary>
        /// <param name="context">The context Domain/server.</param>
        public ezUser(PrincipalContext context) : base(context) { }

        /// <summary>
        /// Static method to find user by object id
        /// </summary>
        /// <param name="context">The domain/server context.</param>
        /// <param name="identityType">The identity type.</param>
        /// <param name="identityValue">The value to find.</param>
        /// <returns>The ezUser object.</returns>
        public static new ezUser FindByIdentity(PrincipalContext context, IdentityType identityType, string identityValue)
        {
            // Null means not found; a lookup failure, such as an ambiguous match or an unreachable
            // server, is thrown to the caller.
            return (ezUser)FindByIdentityWithType(context, typeof(ezUser), identityType, identityValue);
        }

        /// <summary>
        /// Return extension value as string
        /// </summary>
        /// <param name="property">Extension name</param>
        /// <returns>The value.</returns>
        private string GetExtensionString(string property)
        {
            object[] result = base.ExtensionGet(property);
            // Only a single-valued attribute is returned; no value or several values both give
            // null.
            return (result.Length == 1) ? (string)result[0] : null;
        }
    }
}
