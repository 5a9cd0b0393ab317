/*
 * Checks the Facebook auth plug-in against the in-memory context. Each test links keys to users
 * through Link, which applies the method and then saves, and then signs in or looks up with plain
 * or hashed keys. Rejected catches the BusinessRulesException and turns it into the first item's
 * code followed by the message. xUnit creates a new class instance for each test, so every test
 * starts with an empty context.
 */
using System;
using System.Linq;
using VallaLio.Business.Membership.Code;
using VallaLio.Business.Membership.Domain.AuthMethodContext;
using VallaLio.Business.Membership.Domain.UserContext;
using VallaLio.Business.Membership.Service.BaseDto;
using VallaLio.Seed.Cryptography;
using VallaLio.Seed.NLayer.ExceptionHandling;
using Xunit;

public class FacebookAuthMethodTests
{
    private readonly MemoryDataContext context = new MemoryDataContext();
    private readonly IAuthMethodPluginService plugin = new FacebookAuthMethod();

    /// <summary>
    /// Wraps one value as a single attribute: FacebookKey by default, or CryptoFacebookKey when
    /// crypto is set.
    /// </summary>
    private static AuthAttributeDto[] Key(string value, bool crypto = false)
    {
        var code = crypto ? CodeConst.AuthAttribute.CryptoFacebookKey.Code : CodeConst.AuthAttribute.FacebookKey.Code;
        return new[] { new AuthAttributeDto { AttributeCode = code, Value = value } };
    }

    /// <summary>
    /// Without a user, creates and registers a new one. Save must follow ApplyAuthMethod so that
    /// the values added to the user get its Id and show up in later queries.
    /// </summary>
    private User Link(AuthAttributeDto[] authAttributeData, User user = null)
    {
        if (user == null)
        {
            user = new User { Id = Guid.NewGuid() };
            context.Add(user);
        }
        plugin.ApplyAuthMethod(authAttributeData, user, context);
        context.Save(user);
        return user;
    }

    /// <summary>
    /// Gives text such as "InvalidPassword: message", so StartsWith checks the code and EndsWith
    /// checks the message.
    /// </summary>
    private static string Rejected(Action action)
    {
        var e = Assert.Throws<BusinessRulesException>(action);
        return e.InvalidItems.First().Code + ": " + e.Message;
    }

    [Fact]
    public void SignsInByKeyOnly()
    {
        Link(Key("fb-bob"));
        var user = Link(Key("fb-ana"));
        Assert.Same(user, plugin.AuthUser(Key("fb-ana"), context));
        // The hashed key under CryptoFacebookKey is refused for sign-in, though lookup accepts it.
        Assert.StartsWith("InvalidPassword", Rejected(() => plugin.AuthUser(Key(Crypto.GetHash("fb-ana"), true), context)));
    }

    [Fact]
    public void LooksUpByKeyOrCryptoKey()
    {
        var user = Link(Key("fb-ana"));
        Assert.Same(user, plugin.GetUser(Key("fb-ana"), context));
        // Lowercased hex still finds the user, while GetHash returns uppercase hex.
        Assert.Same(user, plugin.GetUser(Key(Crypto.GetHash("fb-ana").ToLower(), true), context));
    }

    [Fact]
    public void LinksHashOfKey()
    {
        // Linking stores exactly one value, the hash rather than the raw key.
        var value = Assert.Single(Link(Key("fb-ana")).AuthValues);
        Assert.Equal(Crypto.GetHash("fb-ana"), value.Value);
        Assert.Equal(CodeConst.AuthAttribute.CryptoFacebookKey.Code, value.AttributeCode);
        Assert.Equal(CodeConst.AuthMethod.Facebook.Code, value.AuthMethodCode);
    }

    [Fact]
    public void ChangesRestoresAndUnlinks()
    {
        var user = Link(Key("fb-ana"));
        Link(Key("fb-new"), user);
        Assert.Same(user, plugin.AuthUser(Key("fb-new"), context));
        // After the key is changed, the old key no longer signs in.
        Assert.StartsWith("InvalidUserName", Rejected(() => plugin.AuthUser(Key("fb-ana"), context)));
        // Linking with the hash of the old key restores it.
        Link(Key(Crypto.GetHash("fb-ana"), true), user);
        Assert.Same(user, plugin.AuthUser(Key("fb-ana"), context));
        // An empty attribute list leaves one value holding the unlink text.
        Link(new AuthAttributeDto[0], user);
        Assert.Equal("Desvinculated account.", Assert.Single(user.AuthValues).Value);
        Assert.StartsWith("InvalidUserName", Rejected(() => plugin.AuthUser(Key("fb-ana"), context)));
    }

    [Fact]
    public void RejectsMissingOrUnknownKey()
    {
        Assert.StartsWith("InvalidPassword", Rejected(() => plugin.AuthUser(Key(null), context)));
        Assert.StartsWith("InvalidPassword", Rejected(() => plugin.GetUser(Key(null), context)));
        Assert.StartsWith("InvalidUserName", Rejected(() => plugin.AuthUser(Key("fb-bob"), context)));
        Assert.StartsWith("InvalidUserName", Rejected(() => plugin.GetUser(Key("fb-bob"), context)));
    }

    [Fact]
    public void RejectsLinkedOrEmptyKey()
    {
        Link(Key("fb-ana"));
        Assert.EndsWith("Ya existe una cuenta vinculada a este usuario de facebook.", Rejected(() => Link(Key("fb-ana"))));
        // The inner Link creates a second user, which is refused the hash of a key already linked.
        Assert.EndsWith("Ya existe una cuenta vinculada a este usuario de facebook.", Rejected(() => Link(Key(Crypto.GetHash("fb-ana"), true), Link(Key("fb-bob")))));
        Assert.EndsWith("la Key de facebook no puede estar vacía", Rejected(() => Link(Key(""))));
    }
}
