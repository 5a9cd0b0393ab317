// Stand-in for the membership host, which cannot be had here: only what the plug-in calls.
using System;
using System.Collections.Generic;
using VallaLio.Business.Membership.Domain.AuthMethodContext;
using VallaLio.Business.Membership.Domain.UserContext;
using VallaLio.Business.Membership.Service.BaseDto;
using VallaLio.Seed.NLayer.Data;
using VallaLio.Seed.NLayer.Domain;

namespace VallaLio.Business.Membership.Code
{
    /// <summary>
    /// Codigos de atributos y metodos de autenticacion.
    /// </summary>
    public static class CodeConst
    {
        public static class AuthAttribute
        {
            public static readonly CodeItem FacebookKey = new CodeItem { Code = "FacebookKey" };
            public static readonly CodeItem CryptoFacebookKey = new CodeItem { Code = "CryptoFacebookKey" };
        }

        public static class AuthMethod
        {
            public static readonly CodeItem Facebook = new CodeItem { Code = "Facebook" };
        }
    }

    public class CodeItem
    {
        public string Code { get; set; }
    }
}

namespace VallaLio.Business.Membership.Service.BaseDto
{
    /// <summary>
    /// Dato de autenticacion que el host entrega al plug-in.
    /// </summary>
    public class AuthAttributeDto
    {
        public string AttributeCode { get; set; }
        public string Value { get; set; }
    }
}

namespace VallaLio.Business.Membership.Domain.UserContext
{
    /// <summary>
    /// Usuario de la aplicacion con sus valores de autenticacion.
    /// </summary>
    public class User : Entity<Guid>
    {
        public ICollection<AuthMethodValue> AuthValues { get; set; } = new List<AuthMethodValue>();
    }
}

namespace VallaLio.Business.Membership.Domain.AuthMethodContext
{
    /// <summary>
    /// Valor de un atributo de autenticacion de un usuario.
    /// </summary>
    public class AuthMethodValue : Entity<int>
    {
        public Guid UserId { get; set; }
        public string AttributeCode { get; set; }
        public string AuthMethodCode { get; set; }
        public string Value { get; set; }
    }

    /// <summary>
    /// Contrato de los plug-ins de metodos de autenticacion.
    /// </summary>
    public interface IAuthMethodPluginService
    {
        User AuthUser(ICollection<AuthAttributeDto> authAttributeData, IDataContext context);
        User GetUser(ICollection<AuthAttributeDto> authAttributeData, IDataContext context);
        void ApplyAuthMethod(ICollection<AuthAttributeDto> authAttributeData, User user, IDataContext context);
    }
}
