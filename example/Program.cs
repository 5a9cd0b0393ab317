// Does the membership host's part: for each Facebook key given, links it to a new user, saves, then signs in with it.
using System;
using System.Collections.Generic;
using VallaLio.Business.Membership.Code;
using VallaLio.Business.Membership.Domain.AuthMethodContext;
using VallaLio.Business.Membership.Domain.UserContext;
using VallaLio.Business.Membership.Service.BaseDto;
using VallaLio.Seed.NLayer.ExceptionHandling;

var context = new MemoryDataContext();
IAuthMethodPluginService plugin = new FacebookAuthMethod();
foreach (var key in args)
{
    var authAttributeData = new List<AuthAttributeDto> { new AuthAttributeDto { AttributeCode = CodeConst.AuthAttribute.FacebookKey.Code, Value = key } };
    var user = new User { Id = Guid.NewGuid() };
    // The stub context's Save stores only auth values, so the user is added here to be visible to
    // later queries.
    context.Add(user);
    try
    {
        plugin.ApplyAuthMethod(authAttributeData, user, context);
        // Save sets UserId on the plug-in's new values and stores them; until then the sign-in
        // below cannot see them.
        context.Save(user);
        Console.WriteLine($"{key}: linked {user.Id}, signed in {plugin.AuthUser(authAttributeData, context).Id}");
    }
    catch (BusinessRulesException e)
    {
        // A rejected key only prints its message, and the loop goes on with the next key.
        Console.WriteLine(e.Message);
    }
}
