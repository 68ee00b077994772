using System;
using System.Linq;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Identity;
using SOLLAVO.Core.My;
using SOLLAVO.Core.Security.BusinessObjects;

namespace SOLLAVO.Core.Security.BR
{
    /// <summary>
    /// User accounts: validation by password, e-mailed code or provider, creation with a hashed
    /// password, and the company role a user enters a module with.
    /// </summary>
    public class secUsersBR : BusinessRulesBase<secUser>
    {
        public static secUsersBR Instance { get; } = new secUsersBR(true);

        private static readonly PasswordHasher<secUser> hasher = new PasswordHasher<secUser>();

        public secUsersBR(bool preventSecurity)
        {
        }

        public secUser GetValidatedUser(string username, string password, secUser user, secUser_LoginProviders userProvider, string appKey, ContextRequest contextRequest)
        {
            return GetValidatedUser(username, password, null, user, userProvider, appKey, null);
        }

        /// <summary>
        /// Reloads the given user, else finds the one whose user name or e-mail is username (any
        /// case). A password must match the stored hash, else a code must equal the e-mailed one,
        /// else only a given user or provider link passes. Inactive users never pass.
        /// </summary>
        public secUser GetValidatedUser(string username, string password, string code, secUser user, secUser_LoginProviders userProvider, string appKey, string idCompany)
        {
            var guidUser = user?.GuidUser ?? userProvider?.GuidUser;
            var found = guidUser != null
                ? GetBy(p => p.GuidUser == guidUser).FirstOrDefault()
                : GetByUserNameOrEmail(username).FirstOrDefault();

            if (found == null || found.InactiveByCode)
            {
                return null;
            }
            if (!string.IsNullOrEmpty(password))
            {
                return found.Password != null && hasher.VerifyHashedPassword(found, found.Password, password) != PasswordVerificationResult.Failed ? found : null;
            }
            if (!string.IsNullOrEmpty(code))
            {
                return found.EmailCodeVerirication == code ? found : null;
            }
            return guidUser != null ? found : null;
        }

        public secUser ValidateAndGetUser(string username, string password)
        {
            return GetValidatedUser(username, password, null, null, null, null, null);
        }

        /// <summary>
        /// True when no user has this address as e-mail or user name, in any case.
        /// </summary>
        public bool IsEmailAvailable(string email)
        {
            return !GetByUserNameOrEmail(email).Any();
        }

        private System.Collections.Generic.List<secUser> GetByUserNameOrEmail(string name)
        {
            name = name?.ToLower();
            return GetBy(p => p.UserName.ToLower() == name || p.Email.ToLower() == name);
        }

        public override secUser Create(secUser entity, ContextRequest contextRequest = null)
        {
            if (entity.Password != null)
            {
                entity.Password = hasher.HashPassword(entity, entity.Password);
            }
            return base.Create(entity, contextRequest);
        }

        public void ChangePassword(Guid guidUser, string newPassword)
        {
            var user = new secUser() { GuidUser = guidUser };
            user.Password = hasher.HashPassword(user, newPassword);
            UpdateAgile(user, new[] { secUser.PropertyNames.Password });
        }

        /// <summary>
        /// The company role the user holds in the module, the last selected first, with its
        /// company; null when the user holds none there.
        /// </summary>
        public secUserCompany AutoService(secUser user, secModule module, HttpContext httpContext, ContextRequest contextRequest)
        {
            return secUserCompaniesBR.Instance.GetBy(p => p.GuidUser == user.GuidUser && p.GuidModule == module.GuidModule)
                .OrderByDescending(p => p.LastSelectedDate).FirstOrDefault();
        }
    }
}
