/*
 * Serves anonymous JSON endpoints for signing in with a password or code, signing in through an
 * external provider, registering, checking an email, and changing, activating or recovering a
 * password. Every action answers with an object whose status is "success" or "error" plus a
 * message key, and logs any exception that reaches its outer catch before answering "exception".
 * Login and LoginWithProvider validate the user through secUsersBR and build the reply in
 * GetResponseData. GetResponseData assigns a company, lists the user's company roles for the app
 * key and makes sure a module-user-company record exists for each company. When the global
 * "firebase-auth" flag is on, Login also finds or creates the user in the app key's Firebase
 * project. Register and LoginWithProvider share RegisterUser, and Firebase apps are kept one per
 * app key behind a static lock.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using FirebaseAdmin;
using FirebaseAdmin.Auth;
using FirebaseAdmin.IntegrationTests.Auth;
using Google.Apis.Auth.OAuth2;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Cors;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using SOLLAVO.Core.Api.Models;
using SOLLAVO.Core.Cache;
using SOLLAVO.Core.Security.BR;
using SOLLAVO.Core.Security.BR.Custom;
using SOLLAVO.Core.Security.BusinessObjects;

namespace SOLLAVO.Core.Api.Controllers
{
    /// <summary>
    /// Routes take the controller name plus each action's own name, so the Login action is posted
    /// to Auth/Login.
    /// </summary>
    [Route("[controller]")]
    [ApiController]
    public class AuthController : ControllerBase
    {
        #region private funcs

        /// <summary>
        /// Returns the secModuleUserCompany row for this exact module, user and company, creating
        /// one when the lookup finds none. This makes read paths such as GetCompanies write
        /// records. The lookup accepts null guids, but the creation path reads .Value on all three,
        /// so a null guid throws InvalidOperationException there.
        /// </summary>
        private secModuleUserCompany GetModuleUserCompany(Guid? guidModule, Guid? guidUser, Guid? guidCompany, SOLLAVO.Core.My.ContextRequest contextRequest)
        {
            var moduleUserCompaniesBR = new secModuleUserCompaniesBR(true);
            // When more than one row matches the triple, FirstOrDefault takes whichever the query
            // returns first.
            var moduleUserCompany = moduleUserCompaniesBR.GetBy(p => (p.GuidModule == guidModule) && (p.GuidUser == guidUser) && (p.GuidCompany == guidCompany), contextRequest).FirstOrDefault();
            if (moduleUserCompany == null)
            {
                moduleUserCompany = new secModuleUserCompany();
                moduleUserCompany.secCompany = new secCompany()
                {
                    GuidCompany = guidCompany.Value
                };
                moduleUserCompany.secModule = new secModule()
                {
                    GuidModule = guidModule.Value
                };
                moduleUserCompany.secUser = new secUser()
                {
                    GuidUser = guidUser.Value
                };
                // A newly created record starts with no new notifications.
                moduleUserCompany.NewNotifications = 0;
                // The key comes from the sequential UUID helper, not Guid.NewGuid.
                moduleUserCompany.GuidModuleUserCompany = Utilities.UUID.NewSequential();
                moduleUserCompaniesBR = new secModuleUserCompaniesBR(true);
                moduleUserCompany = moduleUserCompaniesBR.Create(moduleUserCompany, contextRequest);
                Notifications.Notification.IncrementNotificationInSocket(0, new secUser() { GuidUser = guidUser.Value }, guidCompany, guidModule, contextRequest);
            }
            return moduleUserCompany;
        }

        /// <summary>
        /// The user business-rules object used by the actions. The constructor creates it, and
        /// RegisterUser replaces it, so calls made after a registration in the same request use the
        /// newer instance.
        /// </summary>
        secUsersBR brUser;

        /// <summary>
        /// Guards the making of each app key's Firebase app, so that each is made once, with its
        /// own service account.
        /// </summary>
        private static readonly object firebaseAppsLock = new object();

        /// <summary>
        /// The Firebase Auth of the app key's own Firebase app, made on first use from
        /// keys/&lt;appKey&gt;/firebase_admin_sdk.json.
        /// </summary>
        private static FirebaseAuth GetFirebaseAuth(string appKey)
        {
            // Without the lock, two first requests for the same key could both see no instance,
            // and the second FirebaseApp.Create would fail because that app name is already taken.
            lock (firebaseAppsLock)
            {
                var firebaseApp = FirebaseApp.GetInstance(appKey);
                if (firebaseApp == null)
                {
                    // For app key "shop", the file read is <base
                    // directory>/keys/shop/firebase_admin_sdk.json. A missing file makes
                    // GoogleCredential.FromFile throw, and the calling action's catch handles it.
                    string pathServiceAccount = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "keys", appKey, "firebase_admin_sdk.json");
                    var options = new AppOptions() { Credential = GoogleCredential.FromFile(pathServiceAccount) };
                    // The app is registered under the app key as its name, so later calls find it
                    // through GetInstance and skip the file read.
                    firebaseApp = FirebaseApp.Create(options, appKey);
                }
                return FirebaseAuth.GetAuth(firebaseApp);
            }
        }

        /// <summary>
        /// ASP.NET Core builds a controller per request, so each request gets its own secUsersBR.
        /// </summary>
        public AuthController()
        {
            brUser = new secUsersBR(true);
        }

        /// <summary>
        /// Lists the user's roles in companies for the module whose ModuleKey equals appNameKey.
        /// Rows without a role, company or module are filtered out before the properties below are
        /// read. A user holding two roles in one company yields two entries, which GetCompanies
        /// later merges.
        /// </summary>
        private List<CompanyRole> GetUserCompanies(Guid guidUser, string appNameKey)
        {
            var result = new List<CompanyRole>();
            var userCompaniesBR = new secUserCompaniesBR(true);
            var userCompanies = userCompaniesBR.GetBy(p => (p.GuidUser == guidUser) && (p.secRole != null && p.secCompany != null && p.secModule != null && p.secModule.ModuleKey == appNameKey), r => r.secRole);
            foreach (var p in userCompanies)
            {
                CompanyRole companyRole = new CompanyRole();
                companyRole.CompanyName = p.secCompany.Name;
                companyRole.GuidCompany = p.GuidCompany;
                companyRole.RoleNameKey = p.secRole.NameKey;
                companyRole.LastSelectedDate = p.LastSelectedDate;
                companyRole.GuidRole = p.GuidRole.Value;
                companyRole.RoleName = p.secRole.RoleName;
                result.Add(companyRole);
            }
            return result;
        }

        /// <summary>
        /// Collapses the role list into one Company per GuidCompany, in first-seen order. For
        /// example, roles [A/admin, A/viewer, B/admin] give companies [A, B]. For each company it
        /// finds or creates the module-user-company record and takes its id.
        /// </summary>
        private List<Company> GetCompanies(List<CompanyRole> companyRoles, Guid? guidModule, Guid? guidUser, SOLLAVO.Core.My.ContextRequest contextRequest)
        {
            var result = new List<Company>();
            foreach (var r in companyRoles)
            {
                // The match compares the stored string with the guid's default ToString form,
                // which is the same form written on the next lines.
                var company = result.FirstOrDefault(p => p.IdCompany == r.GuidCompany.ToString());
                if (company == null)
                {
                    company = new Company();
                    company.Name = r.CompanyName;
                    company.IdCompany = r.GuidCompany.ToString();

                    var moduleUserCompany = GetModuleUserCompany(guidModule, guidUser, r.GuidCompany, contextRequest);

                    if (moduleUserCompany != null)
                    {
                        company.IdAppUserCompany = moduleUserCompany.GuidModuleUserCompany.ToString();
                    }

                    result.Add(company);
                }
            }
            return result;
        }

        #endregion

        #region actions

        /// <summary>
        /// Accepts a username with either a password or a verification code, and optionally an app
        /// key and company id used to shape the reply.
        /// </summary>
        [AllowAnonymous]
        [HttpPost]
        [Route("[action]")]
        public ActionResult Login([FromBody] ApiUserLoginData data)
        {
            try
            {
                ApiUserResponseData result = new ApiUserResponseData();
                bool isValidData = false;
                secUser user = null;
                // && binds tighter than ||, so this reads (username and password) or (username and
                // code). A username with only a code passes, while a password with no username
                // returns "email-or-password-is-empty".
                if (!string.IsNullOrEmpty(data.Username) && !string.IsNullOrEmpty(data.Password) || !string.IsNullOrEmpty(data.Username) && !string.IsNullOrEmpty(data.Code))
                {
                    // When both a password and a code are sent, the password branch wins and the
                    // code is never passed.
                    if (!string.IsNullOrEmpty(data.Password))
                        user = brUser.GetValidatedUser(data.Username, data.Password, null, null, null, data.AppKey, data.IdCompany);
                    else if (!string.IsNullOrEmpty(data.Code))
                        user = brUser.GetValidatedUser(data.Username, data.Password, data.Code, null, null, data.AppKey, data.IdCompany);


                    // A null user leaves isValidData false, which produces
                    // "invalid-username-password" below.
                    if (user != null)
                    {
                        // Looked up from the system-object cache by app key. Its GuidModule keys
                        // the module-user-company records created in GetResponseData.
                        var module = Caching.SystemObjects.GetModuleByKey(data.AppKey);

                        SOLLAVO.Core.My.ContextRequest contextRequest = new SOLLAVO.Core.My.ContextRequest()
                        {
                            User = user,
                            Company = new secCompany()
                        };

                        if (user != null)
                        {
                            // The token is generated once and persisted, so later logins return
                            // the same value unless the Firebase block replaces it in the reply.
                            if (string.IsNullOrEmpty(user.Token))
                            {
                                // Two hyphen-free guids give a 64-character hex string.
                                user.Token = Guid.NewGuid().ToString().Replace("-", "") + Guid.NewGuid().ToString().Replace("-", "");
                                secUsersBR.Instance.UpdateAgile(user, new string[] { secUser.PropertyNames.Token });
                            }

                            isValidData = true;

                            // This copies the stored token and UIDFirebase into result, and the
                            // Firebase block below reads them.
                            result = GetResponseData(result, user, data, module, contextRequest);

                            // The "as bool?" cast makes a missing or non-boolean cache value count
                            // as off.
                            if (Caching.GetFromGlobal("firebase-auth") as bool? == true)
                            {
                                var authFirebase = GetFirebaseAuth(data.AppKey);

                                // With no stored Firebase uid, the user is looked up by email. A
                                // uid found this way is saved on the user row so later logins skip
                                // the lookup.
                                if (result.FirebaseID == null)
                                {
                                    // Any exception from the lookup or the save is discarded and
                                    // leaves FirebaseID null, so the next block creates the
                                    // Firebase user.
                                    try
                                    {
                                        var userRecord = authFirebase.GetUserByEmailAsync(result.Email).Result;
                                        if (userRecord != null)
                                        {
                                            result.FirebaseID = userRecord.Uid;
                                            secUser userToSave = new secUser();
                                            // IdUser holds the string form of the user's guid, set
                                            // in GetResponseData.
                                            userToSave.GuidUser = Guid.Parse(result.IdUser);
                                            userToSave.UIDFirebase = result.FirebaseID;
                                            secUsersBR.Instance.UpdateAgile(userToSave, new[] { secUser.PropertyNames.UIDFirebase });
                                        }
                                    }
                                    catch (Exception) { }

                                }


                                // The Firebase account is created with the email marked verified
                                // and the login password. On the code path, that password is
                                // whatever Password field the client sent, normally empty.
                                if (result.FirebaseID == null)
                                {
                                    var args = new UserRecordArgs();
                                    args.Email = result.Email;
                                    args.EmailVerified = true;
                                    args.PhotoUrl = result.PhotoUrl;
                                    args.DisplayName = result.DisplayName;
                                    args.Password = data.Password;
                                    args.PhoneNumber = result.Phone;

                                    // .Result blocks the request thread. A failure surfaces as an
                                    // AggregateException, which the outer catch turns into
                                    // "exception".
                                    var userRecord = authFirebase.CreateUserAsync(args).Result;

                                    if (userRecord != null)
                                    {
                                        var userUpdate = new secUser();
                                        userUpdate.UIDFirebase = userRecord.Uid;
                                        userUpdate.GuidUser = user.GuidUser;
                                        secUsersBR.Instance.UpdateAgile(userUpdate, contextRequest, new[] { secUser.PropertyNames.UIDFirebase });
                                    }

                                    // A custom token is minted for the Firebase uid, whether it
                                    // was just created or already known.
                                    result.Token = authFirebase.CreateCustomTokenAsync(userRecord.Uid).Result;

                                    result.FirebaseID = userRecord.Uid;
                                }
                                else
                                {
                                    result.Token = authFirebase.CreateCustomTokenAsync(result.FirebaseID).Result;
                                }

                                // CustomToken keeps the Firebase custom token. Token is then
                                // replaced by the result of signing in with that custom token for
                                // this app key.
                                result.CustomToken = result.Token;

                                result.Token = AuthIntegrationUtils.SignInWithCustomTokenAsync(result.Token, null, data.AppKey).Result;
                            }
                        }
                    }

                    // This is reached only after the username check passed. Any failure to produce
                    // a user ends here.
                    if (!isValidData) return Json(new { status = "error", message = "invalid-username-password" });

                    return Json(new { status = "success", data = result });
                }
                else return Json(new { status = "error", message = "email-or-password-is-empty" });
            }
            catch (Exception e)
            {
                SOLLAVO.Core.My.EventLog.Exception(e, null);
                return Json(new { status = "error", message = "exception" });
            }
        }



        /// <summary>
        /// Fills result from the validated user and then shapes its company fields in three steps.
        /// AssignCompanyRoleIfNotYet may set IdCompany, the role list can then override it, and a
        /// requested IdCompany finally picks IdAppUserCompany. Callers pass an existing result and
        /// get the same object back.
        /// </summary>
        private ApiUserResponseData GetResponseData(ApiUserResponseData result, secUser userFinded, IApiUserLoginBasicData data, secModule module, SOLLAVO.Core.My.ContextRequest contextRequest)
        {
            result.Token = userFinded.Token;
            result.Email = userFinded.Email;
            result.FirstName = userFinded.FirstName;
            result.LastName = userFinded.LastName;
            result.DisplayName = userFinded.DisplayName;
            result.Username = userFinded.UserName;
            result.IdUser = userFinded.GuidUser.ToString();
            result.CustomParams = userFinded.CustomParams;
            result.FirebaseID = userFinded.UIDFirebase;

            AssignCompanyRoleIfNotYet(data, userFinded, result);

            // Roles and companies are listed only when the client asks for them and gives an app
            // key. Otherwise IdCompany keeps the value AssignCompanyRoleIfNotYet set.
            if (data.GetCompanyRoles && !string.IsNullOrEmpty(data.AppKey))
            {
                result.CompanyRoles = GetUserCompanies(userFinded.GuidUser, data.AppKey);

                result.Companies = GetCompanies(result.CompanyRoles, module.GuidModule, userFinded.GuidUser, contextRequest);

                // 'select the company role selected already'
                if (result.CompanyRoles.Count > 1)
                {
                    // With several roles, the one selected most recently wins, because
                    // OrderByDescending is stable and ties keep list order. Several roles in the
                    // same company still resolve to that company's id.
                    var companyRoleLastSelected = result.CompanyRoles.OrderByDescending(p => p.LastSelectedDate).FirstOrDefault();
                    result.IdCompany = companyRoleLastSelected.GuidCompany.ToString();
                }
                else if (result.CompanyRoles.Count == 1)
                {
                    result.IdCompany = result.CompanyRoles[0].GuidCompany.ToString();
                }
            }

            // A company the client names is matched against the listed companies. A match reuses
            // its IdAppUserCompany; otherwise the record is found or created directly, so the
            // client gets an id even for a company the role list lacked. A malformed IdCompany
            // makes Guid.Parse throw.
            if (!string.IsNullOrEmpty(data.IdCompany) && result.Companies.Count > 0)
            {
                var companyFinded = result.Companies.FirstOrDefault(p => p.IdCompany == data.IdCompany);
                if (companyFinded != null)
                {
                    result.IdAppUserCompany = companyFinded.IdAppUserCompany;
                }
                else
                {
                    var moduleUserCompany = GetModuleUserCompany(module.GuidModule, userFinded.GuidUser, Guid.Parse(data.IdCompany), contextRequest);
                    if (moduleUserCompany != null)
                    {
                        result.IdAppUserCompany = moduleUserCompany.GuidModuleUserCompany.ToString();
                    }
                }

            }

            return result;
        }

        /// <summary>
        /// Signs in through an external provider. The user is found through a stored provider link,
        /// or registered when Register is set. Then the user is validated, the provider's Firebase
        /// ID token is checked, and a reply is built that echoes the provider fields.
        /// </summary>
        [AllowAnonymous]
        [HttpPost]
        [Route("[action]")]
        public ActionResult LoginWithProvider([FromBody] ApiUserLoginWithProviderData data)
        {
            try
            {
                ApiUserResponseData result = new ApiUserResponseData();
                secUser user = null;
                var module = Caching.SystemObjects.GetModuleByKey(data.AppKey);

                // The context is built while user is still null. It gets the user and company only
                // after the token check below.
                SOLLAVO.Core.My.ContextRequest contextRequest = new SOLLAVO.Core.My.ContextRequest()
                {
                    User = user,
                    Company = new secCompany()
                };

                secUser_LoginProviders userProvider = null;

                if (data.Provider != null)
                {

                    // Contains is a case-sensitive substring test, so "google.com" or
                    // "facebook.com" passes, but "Google" does not. Any other provider skips the
                    // link lookup.
                    if (data.Provider.Contains("google") || data.Provider.Contains("facebook"))
                    {

                        // A link matches when its provider name contains the requested provider,
                        // compared in lower case, and its provider user id equals ProviderID. The
                        // "secUser" argument names the related user read below.
                        userProvider = secUser_LoginProvidersBR.Instance.GetBy(p => p.secLoginProvider.Name.ToLower().Contains(data.Provider.ToLower()) && p.IdUserProvider == data.ProviderID, contextRequest, "secUser").FirstOrDefault();
                        if (userProvider != null)
                        {
                            if (userProvider.secUser != null)
                            {
                                // The link's stored avatar is saved only when the photo changed.
                                // The user's UrlImage is set in memory only.
                                if (userProvider.AvatarUrl != data.PhotoUrl)
                                {
                                    userProvider.AvatarUrl = data.PhotoUrl;
                                    secUser_LoginProvidersBR.Instance.UpdateAgile(userProvider, new[] { secUser_LoginProviders.PropertyNames.AvatarUrl });
                                };
                                user = userProvider.secUser;
                                user.UrlImage = data.PhotoUrl;
                            }
                        }
                    }

                }


                // With no linked user, a new account is made only when Register is set. Without
                // Register, the flow falls through to "user-not-found".
                if (user == null && data.Register)
                {

                    if (!string.IsNullOrEmpty(data.Email) && !string.IsNullOrEmpty(data.Provider) && !string.IsNullOrEmpty(data.ProviderID))
                    {

                        var isAvailable = brUser.IsEmailAvailable(data.Email);

                        if (isAvailable)
                        {

                            ApiUserRegisterData dataForRegister = new ApiUserRegisterData();
                            dataForRegister.AppKey = data.AppKey;
                            dataForRegister.Email = data.Email;
                            dataForRegister.FullName = data.DisplayName;
                            // DisplayName is preferred as the full name, and FullName is used when
                            // DisplayName is null.
                            if (dataForRegister.FullName == null) dataForRegister.FullName = data.FullName;
                            dataForRegister.FirstName = data.FirstName;
                            dataForRegister.LastName = data.LastName;
                            dataForRegister.ProviderToken = data.ProviderToken;
                            dataForRegister.FirebaseID = data.FirebaseID;

                            dataForRegister.ProviderID = data.ProviderID;
                            dataForRegister.Provider = data.Provider;
                            dataForRegister.PhotoUrl = data.PhotoUrl;
                            dataForRegister.DisplayName = data.DisplayName;
                            dataForRegister.IdCompany = data.IdCompany;

                            // RegisterUser hands the created user back through the ref parameter,
                            // which the validation below needs.
                            result = RegisterUser(dataForRegister, result, ref user);
                        }
                        else
                        {
                            return Json(new { status = "error", message = "email-not-available" });
                        }
                    }
                    else
                    {
                        return Json(new { status = "error", message = "email-or-password-is-empty" });
                    }
                }

                // The user is validated by email with the provider link passed along. A null
                // result here leads to "user-not-found".
                if (user != null)
                    user = brUser.GetValidatedUser(user.Email, null, null, user, userProvider, data.AppKey, data.IdCompany);
                if (user != null)
                {
                    // An existing provider link requires a provider token. A just-registered user,
                    // whose userProvider is still null, does not.
                    if (userProvider != null && string.IsNullOrEmpty(data.ProviderToken))
                    {
                        return Json(new { status = "error", message = "token-provider" });
                    }

                    result = GetResponseData(result, user, data, module, contextRequest);

                    // The Firebase check runs only when both a provider and a token are sent.
                    if (data.Provider != null && data.ProviderToken != null)
                    {
                        try
                        {
                            var authFirebase = GetFirebaseAuth(data.AppKey);
                            var decodedToken = authFirebase.VerifyIdTokenAsync(data.ProviderToken).Result;
                            // The token's uid must equal the FirebaseID the client claims. For an
                            // existing link, it must also equal the link's UIDFirebase, or the
                            // user's UIDFirebase when the link's is empty. For example, a link
                            // with an empty uid and a user with uid "abc" accepts only a token for
                            // "abc".
                            if (decodedToken != null && decodedToken.Uid == data.FirebaseID
                                && (userProvider == null || decodedToken.Uid == (string.IsNullOrEmpty(userProvider.UIDFirebase) ? user.UIDFirebase : userProvider.UIDFirebase)))
                            {
                                result.TokenExpiresIn = decodedToken.ExpirationTimeSeconds.ToString();

                                // Only now does the context carry the user and, when one is given,
                                // the requested company for the second validation.
                                contextRequest.User = user;
                                if (data.IdCompany != null)
                                {
                                    contextRequest.Company = new secCompany() { GuidCompany = Guid.Parse(data.IdCompany) };
                                }

                                user = brUser.GetValidatedUser(null, null, user, userProvider, data.AppKey, contextRequest);
                            }
                            else
                            {
                                return Json(new { status = "error", message = "token-provider" });
                            }
                        }
                        catch (Exception ee)
                        {
                            SOLLAVO.Core.My.EventLog.Exception(ee, contextRequest);
                            return Json(new { status = "error", message = "token-provider" });
                        }
                    }


                    // These overwrite what GetResponseData set. Token becomes the provider's token
                    // and FirebaseID the client-supplied id.
                    result.PhotoUrl = data.PhotoUrl;
                    result.Token = data.ProviderToken;
                    result.Provider = data.Provider;
                    result.ProviderID = data.ProviderID;
                    result.FirebaseID = data.FirebaseID;


                    return Json(new { status = "success", data = result });
                }
                if (user == null) return Json(new { status = "error", message = "user-not-found" });

                return Json(new { status = "success", data = result });
            }
            catch (Exception e)
            {
                SOLLAVO.Core.My.EventLog.Exception(e, null);
                return Json(new { status = "error", message = "exception" });
            }
        }

        /// <summary>
        /// With an app key whose module is known, AutoService returns a user-company for the user.
        /// Its company becomes result.IdCompany, and the matching module-user-company record is
        /// found or created.
        /// </summary>
        private void AssignCompanyRoleIfNotYet(IApiUserLoginBasicData data, secUser user, ApiUserResponseData result)
        {
            var context = GetContextRequest();

            if (!string.IsNullOrEmpty(data.AppKey))
            {
                secUserCompany userCompany = null;
                var module = Caching.SystemObjects.GetModuleByKey(data.AppKey);
                if (module != null)
                {
                    userCompany = brUser.AutoService(user, module, HttpContext, context);
                    if (userCompany != null && userCompany.secCompany != null)
                    {
                        result.IdCompany = userCompany.secCompany.GuidCompany.ToString();
                    }
                }

                // userCompany is set only inside the module check, so module is non-null whenever
                // this block runs.
                if (userCompany != null)
                {
                    var moduleUserCompany = GetModuleUserCompany(module.GuidModule, user.GuidUser, userCompany.GuidCompany, context);
                    if (moduleUserCompany != null)
                    { result.IdAppUserCompany = moduleUserCompany.GuidModuleUserCompany.ToString(); }
                }
            }
        }

        /// <summary>
        /// For a three-part dotted token (header.payload.signature), returns the middle part. For
        /// example, "a.b.c" gives "b", while any other shape, such as "a.b", is returned whole.
        /// </summary>
        private string getPartialToken(string fulltoken)
        {
            string[] tokenParts = fulltoken.Split('.');
            if (tokenParts.Length == 3)
            {
                return tokenParts[1];
            }
            else return fulltoken;

        }

        /// <summary>
        /// Creates a user from registration data, optionally verifies a Firebase token and links
        /// the login provider. It fills result, passes the created user back through userFinded and
        /// returns result.
        /// </summary>
        private ApiUserResponseData RegisterUser(ApiUserRegisterData data, ApiUserResponseData result, ref secUser userFinded)
        {
            // Splitting happens only when a full name is given and neither first nor last name is.
            // For example, "Ana María López" gives first name "Ana" and last name "María López".
            // Only the first token can become the first name, and empty tokens are skipped.
            if (!string.IsNullOrEmpty(data.FullName) && data.FirstName == null && data.LastName == null)
            {
                int wordNumber = 1;
                var words = data.FullName.Split(' ');

                foreach (var word in words)
                {
                    if (wordNumber == 1 && !string.IsNullOrWhiteSpace(word))
                    {
                        data.FirstName = word;
                    }
                    else
                        if (!string.IsNullOrWhiteSpace(word))
                    {
                        data.LastName = data.LastName == null ? word : data.LastName + " " + word;
                    }
                    wordNumber++;
                }
            }

            // Email is lowercased for both the username and the email. FullName is taken from
            // DisplayName, and Password is null for provider sign-ups that send none.
            var user = new secUser()
            {
                UserName = data.Email.ToLower(),
                Password = data.Password,
                FirstName = data.FirstName,
                FullName = data.DisplayName,
                LastName = data.LastName,
                Email = data.Email.ToLower(),
                DisplayName = data.DisplayName,
                UIDFirebase = data.FirebaseID,
                UrlImage = data.PhotoUrl,
                UrlImageFromProvider = data.PhotoUrl
            };
            brUser = new secUsersBR(true);
            // The context carries the app key as a parameter and in ApiWrapper. It sets the
            // company only when IdCompany is present, and a malformed IdCompany makes Guid.Parse
            // throw.
            SOLLAVO.Core.My.ContextRequest contextRequest = new SOLLAVO.Core.My.ContextRequest();
            contextRequest.SetParam("appNameKey", data.AppKey);
            contextRequest.ApiWrapper = new Entities.ApiWrapper();
            contextRequest.ApiWrapper.ServerVersion = 3;
            contextRequest.ApiWrapper.AppKey = data.AppKey;
            contextRequest.ApiWrapper.CompanyId = data.IdCompany;
            contextRequest.Company = string.IsNullOrEmpty(data.IdCompany) ? null : new secCompany()
            {
                GuidCompany = Guid.Parse(data.IdCompany)
            };

            // The returned user carries the GuidUser used for the result and the provider link
            // below.
            user = brUser.Create(user, contextRequest);

            result.Email = user.Email;
            result.DisplayName = data.DisplayName;
            result.FullName = data.FullName;
            result.FirstName = user.FirstName;
            result.LastName = user.LastName;
            result.Username = user.UserName;
            result.IdUser = user.GuidUser.ToString();
            result.FirebaseID = user.UIDFirebase;

            if (data.Provider != null)
            {
                if (data.ProviderToken != null)
                {
                    try
                    {
                        var authFirebase = GetFirebaseAuth(data.AppKey);
                        var decodedToken = authFirebase.VerifyIdTokenAsync(data.ProviderToken).Result;
                        // When the verified token's uid matches FirebaseID, the account is
                        // activated, marked email-verified, and its stored token is set to the
                        // token's middle part.
                        if (decodedToken != null && decodedToken.Uid == data.FirebaseID)
                        {
                            user.InactiveByCode = false;
                            user.EmailVerified = true;
                            user.Token = getPartialToken(data.ProviderToken);

                            // The update runs with PreventInterceptors set on the context CopySafe
                            // returns.
                            SOLLAVO.Core.My.ContextRequest contextRequestPrevent = contextRequest.CopySafe();
                            contextRequestPrevent.PreventInterceptors = true;

                            secUsersBR.Instance.UpdateAgile(user, contextRequestPrevent, new[] { secUser.PropertyNames.InactiveByCode, secUser.PropertyNames.EmailVerified, secUser.PropertyNames.Token });
                            result.Token = data.ProviderToken;
                            result.TokenExpiresIn = decodedToken.ExpirationTimeSeconds.ToString();
                        }
                    }
                    catch (Exception ee)
                    {
                        SOLLAVO.Core.My.EventLog.Exception(ee, contextRequest);
                    }

                }

                // The provider is matched by exact name here and created on first use. The first
                // "google.com" registration creates that row, and later ones reuse it.
                var loginProvider = secLoginProvidersBR.Instance.GetBy(p => p.Name == data.Provider).FirstOrDefault();
                if (loginProvider == null)
                {
                    loginProvider = new secLoginProvider();
                    loginProvider.Name = data.Provider;
                    loginProvider = secLoginProvidersBR.Instance.Create(loginProvider);
                }

                // The link stores the provider's token, ids and profile data. LoginWithProvider
                // later finds it by IdUserProvider.
                var userProvider = new secUser_LoginProviders();
                userProvider.AccessToken = data.ProviderToken;
                userProvider.GuidLoginProvider = loginProvider.GuidLoginProvider;
                userProvider.GuidUser = user.GuidUser;
                userProvider.AvatarUrl = data.PhotoUrl;
                userProvider.Email = data.Email;
                userProvider.FavoriteName = data.DisplayName;
                userProvider.FirstName = data.FirstName;
                userProvider.LastName = data.LastName;
                userProvider.IdUserProvider = data.ProviderID;
                userProvider.UIDFirebase = data.FirebaseID;
                secUser_LoginProvidersBR.Instance.Create(userProvider);
            }

            // The caller receives the created user even when token verification failed.
            userFinded = user;

            if (!string.IsNullOrEmpty(data.AppKey))
            {
                var module = Caching.SystemObjects.GetModuleByKey(data.AppKey);
                // Only the role list is filled here. Companies and IdCompany are left for
                // GetResponseData on a later login.
                if (data.GetCompanyRoles && !string.IsNullOrEmpty(data.AppKey))
                {
                    result.CompanyRoles = GetUserCompanies(user.GuidUser, data.AppKey);
                }
            }

            return result;

        }

        /// <summary>
        /// With [ApiController], this complex parameter binds from the request body without
        /// [FromBody]. Both an email and a password are required, so provider sign-ups go through
        /// LoginWithProvider instead.
        /// </summary>
        [AllowAnonymous]
        [HttpPost]
        [Route("[action]")]
        public ActionResult Register(ApiUserRegisterData data)
        {
            try
            {
                ApiUserResponseData result = new ApiUserResponseData();

                if (!string.IsNullOrEmpty(data.Email) && !string.IsNullOrEmpty(data.Password))
                {
                    // The email is checked before RegisterUser runs, so a taken email never
                    // reaches Create.
                    var isAvailable = brUser.IsEmailAvailable(data.Email);

                    if (isAvailable)
                    {
                        secUser user = null;
                        result = RegisterUser(data, result, ref user);

                        return Json(new { status = "success", data = result });
                    }
                    else
                    {
                        return Json(new { status = "error", message = "email-not-available" });
                    }
                }
                else
                {
                    return Json(new { status = "error", message = "email-or-password-is-empty" });
                }
            }
            catch (Exception e)
            {
                SOLLAVO.Core.My.EventLog.Exception(e, null);
                return Json(new { status = "error", message = "exception" });
            }
        }

        /// <summary>
        /// Reports whether an email is free to register, using the same check as Register.
        /// </summary>
        [AllowAnonymous]
        [HttpPost]
        [Route("[action]")]
        public ActionResult IsEmailAvailable(ApiUserRegisterData data)
        {
            try
            {
                var isAvailable = brUser.IsEmailAvailable(data.Email);
                if (isAvailable)
                {
                    return Json(new { status = "success", message = "email-available" });
                }
                else
                {
                    return Json(new { status = "error", message = "email-not-available" });
                }
            }
            catch (Exception e)
            {
                SOLLAVO.Core.My.EventLog.Exception(e, null);
                return Json(new { status = "error", message = "exception" });
            }
        }


        /// <summary>
        /// Changes a password after proving identity either with a verification code, when UseCode
        /// is set and a code is given, or with the old password. Email stands in when no username
        /// is sent.
        /// </summary>
        [AllowAnonymous]
        [HttpPost]
        [Route("[action]")]
        public ActionResult ChangePassword(ApiUserPasswordData data)
        {
            try
            {
                ApiUserResponseData result = new ApiUserResponseData();

                bool isValidData = false;
                secUser user = null;


                if (string.IsNullOrEmpty(data.Username) && !string.IsNullOrEmpty(data.Email))
                    data.Username = data.Email;


                if (!string.IsNullOrEmpty(data.Code) && data.UseCode)
                {
                    // The user must match the code and have an email or username equal to the
                    // given name, ignoring case.
                    user = brUser.GetBy(p => (p.Email != null && p.Email.ToLower() == data.Username.ToLower() || p.UserName != null && p.UserName.ToLower() == data.Username.ToLower()) && p.EmailCodeVerirication == data.Code).FirstOrDefault();
                }
                else
                {
                    user = brUser.ValidateAndGetUser(data.Username, data.OldPassword);
                }

                if (user != null)
                {

                    // The new password is passed on as sent. Nothing in this action checks it.
                    brUser.ChangePassword(user.GuidUser, data.NewPassword);
                    isValidData = true;
                }

                if (!isValidData) return Json(new { status = "error", message = "invalid-username-password" });

                // result is returned empty, so success carries no user data.
                return Json(new { status = "success", data = result });
            }
            catch (Exception e)
            {
                SOLLAVO.Core.My.EventLog.Exception(e, null);
                return Json(new { status = "error", message = "exception" });
            }
        }


        /// <summary>
        /// Clears the code-inactive flag for the user matching the name and verification code.
        /// Without UseCode and a code, isValidData stays false and the answer is
        /// "invalid-username-password".
        /// </summary>
        [AllowAnonymous]
        [HttpPost]
        [Route("[action]")]
        public ActionResult ActivateAccount(ApiUserPasswordData data)
        {
            try
            {
                ApiUserResponseData result = new ApiUserResponseData();

                bool isValidData = false;
                secUser user = null;


                if (string.IsNullOrEmpty(data.Username) && !string.IsNullOrEmpty(data.Email))
                    data.Username = data.Email;


                if (!string.IsNullOrEmpty(data.Code) && data.UseCode)
                {
                    user = brUser.GetBy(p => (p.Email != null && p.Email.ToLower() == data.Username.ToLower() || p.UserName != null && p.UserName.ToLower() == data.Username.ToLower()) && p.EmailCodeVerirication == data.Code).FirstOrDefault();
                    if (user != null)
                    {
                        // Only InactiveByCode is written back, so other fields of the loaded user
                        // stay as stored.
                        user.InactiveByCode = false;
                        brUser.UpdateAgile(user, new[] { secUser.PropertyNames.InactiveByCode });
                        isValidData = true;
                    }
                    else
                    {
                        isValidData = false;
                    }
                }



                if (!isValidData) return Json(new { status = "error", message = "invalid-username-password" });

                return Json(new { status = "success", data = result });
            }
            catch (Exception e)
            {
                SOLLAVO.Core.My.EventLog.Exception(e, null);
                return Json(new { status = "error", message = "exception" });
            }
        }


        /// <summary>
        /// Sends a password reset email. isExist starts true and is passed by ref, so
        /// SendPasswordReset can clear it. The send result and isExist together pick the reply:
        /// sent and existing gives success, and a missing email gives "email-not-exist" either way.
        /// </summary>
        [AllowAnonymous]
        [HttpPost]
        [Route("[action]")]
        public ActionResult RecoveryPassword(ApiUserPasswordData data)
        {
            try
            {
                ApiUserResponseData result = new ApiUserResponseData();

                bool isExist = true;

                var contextRequest = GetContextRequest();
                contextRequest.IsApiRequest = true;
                // The "from-api" parameter is set only for code-based resets.
                if (data.UseCode)
                {
                    contextRequest.SetParam("from-api", true);
                }

                // When the body has no app key, the "key" query parameter supplies it.
                if (string.IsNullOrEmpty(data.AppKey))
                {
                    data.AppKey = Request.Query["key"].ToString();
                }

                // The reset call also receives the ReturnUrl query parameter.
                if (EmailManBR.Instance.SendPasswordReset(data.Email, ref isExist, data.AppKey,Request.Query["ReturnUrl"].ToString(), contextRequest))
                {
                    if (isExist)
                    {
                        return Json(new { status = "success", message = "", description = "The email has been sent" });
                    }
                    else
                    {
                        return Json(new { status = "error", message = "email-not-exist", description = "The email address does not exist" });
                    }
                }
                else
                {
                    // The send failed for an existing email, so the client is told to retry later.
                    if (isExist)
                    {
                        return Json(new { status = "error", message = "unknown", description = "Please try again later" });
                    }
                    else
                    {
                        return Json(new { status = "error", message = "email-not-exist", description = "The email address does not exist" });
                    }
                }
            }
            catch (Exception e)
            {
                SOLLAVO.Core.My.EventLog.Exception(e, null);
                return Json(new { status = "error", message = "exception" });
            }
        }

        #endregion
    }
}
