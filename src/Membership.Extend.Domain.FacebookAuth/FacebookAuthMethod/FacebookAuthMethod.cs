/*
 * Authenticates users by a Facebook key and links that key to user accounts. The key is hashed
 * with Crypto.GetHash, and matching goes through UserByCryptoFacebookKey, which compares stored
 * auth values with that hash. AuthUser accepts only the raw key. GetUser also accepts an already
 * hashed key. ApplyAuthMethod adds, replaces or clears the user's stored hash. Every public method
 * reads its input from the AuthAttributeDto collection by attribute code. Every public method
 * reports failures as BusinessRulesException instead of returning null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VallaLio.Business.Membership.Code;
using VallaLio.Business.Membership.Domain.UserContext;
using VallaLio.Business.Membership.Service.BaseDto;
using VallaLio.Seed.Cryptography;
using VallaLio.Seed.NLayer.Data;
using VallaLio.Seed.NLayer.Domain;
using VallaLio.Seed.NLayer.ExceptionHandling;
using VallaLio.Seed.Validator;

namespace VallaLio.Business.Membership.Domain.AuthMethodContext
{
    /// <summary>
    /// Clase que implementa la estrategia de autenticación de usuarios mediante facebook
    /// </summary>
    public class FacebookAuthMethod : IAuthMethodPluginService
    {
        /// <summary>
        /// Verifica que los datos de autenticacion sean validos y retorna el user de aplicacion.
        /// </summary>
        /// <param name="authAttributeData"></param>
        /// <param name="context">IDataContext</param>
        /// <returns>User</returns>
        public User AuthUser(ICollection<AuthAttributeDto> authAttributeData, IDataContext context)
        {
            // Only the first attribute with the raw key code is read; a missing attribute and a
            // null value both end here with "InvalidPassword".
            var facebookKey = authAttributeData.FirstOrDefault(r => r.AttributeCode.Equals(CodeConst.AuthAttribute.FacebookKey.Code))?.Value;
            if (facebookKey == null)
            {
                throw new BusinessRulesException("La key no es válida.", "InvalidPassword");
            }

            // Stored auth values hold the hash under the crypto-key code, so the raw key must be
            // hashed before it can match anything.
            var cryptoFacebookKey = Crypto.GetHash(facebookKey);
            User user = UserByCryptoFacebookKey(cryptoFacebookKey, context);
            // An unmatched hash raises "InvalidUserName", so a caller always receives either a
            // user or an exception.
            if (user == null)
            {
                throw new BusinessRulesException("No se encuentra el usuario.", "InvalidUserName");
            }

            return user;
        }


        /// <summary>
        /// Obtiene el user de la apliccion.
        /// </summary>
        /// <param name="authAttributeData"></param>
        /// <param name="context">IDataContext</param>
        /// <returns></returns>
        public User GetUser(ICollection<AuthAttributeDto> authAttributeData, IDataContext context)
        {
            // A hash sent directly under the crypto-key code takes precedence; the raw key is read
            // and hashed only when that attribute is absent or its value is null.
            string cryptoFacebookKey = authAttributeData.FirstOrDefault(r => r.AttributeCode.Equals(CodeConst.AuthAttribute.CryptoFacebookKey.Code))?.Value;
            if (cryptoFacebookKey == null)
            {
                var facebookKey = authAttributeData.FirstOrDefault(r => r.AttributeCode.Equals(CodeConst.AuthAttribute.FacebookKey.Code))?.Value;
                if (facebookKey == null)
                {
                    throw new BusinessRulesException("La key no es válida.", "InvalidPassword");
                }
                cryptoFacebookKey = Crypto.GetHash(facebookKey);
            }
            User user = UserByCryptoFacebookKey(cryptoFacebookKey, context);
            if (user == null)
            {
                throw new BusinessRulesException("No se encuentra el usuario.", "InvalidUserName");
            }

            return user;
        }

        /// <summary>
        /// Verifica la info del proveedor y aplica esta informacion en los atributos de autenticacion
        /// </summary>
        /// <param name="authAttributeData"></param>
        /// <param name="user"></param>
        /// <param name="context"></param>
        public void ApplyAuthMethod(ICollection<AuthAttributeDto> authAttributeData, User user, IDataContext context)
        {
            // Both attributes are optional; the raw key drives a first link, while the supplied
            // hash matters only once the user already has a stored Facebook value.
            var facebookKey = authAttributeData.FirstOrDefault(r => r.AttributeCode.Equals(CodeConst.AuthAttribute.FacebookKey.Code));
            var oldCryptoFacebookKey = authAttributeData.FirstOrDefault(r => r.AttributeCode.Equals(CodeConst.AuthAttribute.CryptoFacebookKey.Code));
            var invalidItems = new List<InvalidItem>();

            var cryptoFacebookKey = Crypto.GetHash(facebookKey?.Value);
            // The lookup does not exclude the given user, so any existing owner of this hash is
            // reported, including this user.
            if (UserByCryptoFacebookKey(cryptoFacebookKey, context) != null)
            {
                invalidItems.Add(new InvalidItem("Ya existe una cuenta vinculada a este usuario de facebook.", "CryptoFacebookKeyCantBeEmpty", null));
            }


            // Whether this stored value exists decides below between adding a new value and
            // changing the existing one.
            var authMethodValue = user.AuthValues.FirstOrDefault(r => r.AttributeCode.Equals(CodeConst.AuthAttribute.CryptoFacebookKey.Code));

            // An empty key is an error only for a user with no stored value yet; for a linked user
            // it leads to unlinking further down.
            if (string.IsNullOrWhiteSpace(facebookKey?.Value))
            {
                if (authMethodValue == null)
                {
                    invalidItems.Add(new InvalidItem("la Key de facebook no puede estar vacía","CryptoFacebookKeyCantBeEmpty", null));
                }
            }

            // Errors are collected first and thrown together, so the caller sees every broken rule
            // in one exception and the user is left unchanged.
            if (invalidItems.Any())
            {
                throw new BusinessRulesException(invalidItems, null);
            }

            // On a first link a new hashed value is tagged with the Facebook method code and added
            // to the user's collection; this method saves nothing itself.
            if (authMethodValue == null)
            {
                user.AuthValues.Add(new AuthMethodValue
                {
                    Value = Crypto.GetHash(facebookKey?.Value),
                    AttributeCode = CodeConst.AuthAttribute.CryptoFacebookKey.Code,
                    AuthMethodCode = CodeConst.AuthMethod.Facebook.Code
                });
            }
            else
            {

                // With no supplied hash, a non-empty raw key replaces the stored hash and an empty
                // one replaces it with fixed marker text.
                if (string.IsNullOrEmpty(oldCryptoFacebookKey?.Value))
                {
                    if (!string.IsNullOrEmpty(facebookKey?.Value))
                    {
                        authMethodValue.Value = Crypto.GetHash(facebookKey?.Value);
                    }
                    else
                    {
                        authMethodValue.Value = "Desvinculated account.";//este valor es el que hace que no se pueda volver a usar este método estadicionalmente
                    }
                }
                else
                {
                    // A supplied hash equal to the stored one changes nothing; a different one is
                    // checked for another owner before being copied in unchanged, not rehashed.
                    if (oldCryptoFacebookKey.Value != authMethodValue.Value)
                    {
                        if (UserByCryptoFacebookKey(oldCryptoFacebookKey.Value, context) != null)
                        {
                            throw new BusinessRulesException("Ya existe una cuenta vinculada a este usuario de facebook.", "CryptoFacebookKeyCantBeEmpty");
                        }
                        authMethodValue.Value = oldCryptoFacebookKey.Value;
                    }
                }
            }
        }

        /// <summary>
        /// Obtiene User por CryptoFacebookKey
        /// </summary>
        /// <param name="cryptoKey">string</param>
        /// <param name="context">IDataContext</param>
        /// <returns>User</returns>
        private static User UserByCryptoFacebookKey(string cryptoKey, IDataContext context)
        {
            // Lookup takes two queries: the first auth value whose code is the crypto-key code and
            // whose value equals the hash ignoring case, then the user with that value's UserId.
            IDataView<AuthMethodValue, int> avView = context.GetView<AuthMethodValue, int>();
            AuthMethodValue authValue = avView.Query(av =>av.AttributeCode.Equals(CodeConst.AuthAttribute.CryptoFacebookKey.Code) && av.Value.Equals(cryptoKey, StringComparison.InvariantCultureIgnoreCase)).FirstOrDefault();
            // No matching value means no user; returning null leaves each caller to decide whether
            // that is an error.
            if (authValue == null)
            {
                return null;
            }

            IDataView<User, Guid> userView = context.GetView<User, Guid>();
            return userView.Query(r => r.Id == authValue.UserId).FirstOrDefault();
        }
    }
}
