// The caller's part: builds the container with AddCALLARELDalCore, then inserts a user, lists the
// users and fetches the branch's kitchens through the library.
// Usage: Example <SQL Server host,port> <database> <user> <password> <branch guid>
using System;
using System.Collections.Generic;
using GardeTro.Configuration;
using GardeTro.Dal;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

// The four connection arguments go into the client context under the Var keys. The fifth argument
// is parsed into a Guid first, so a malformed branch id throws FormatException before any service
// is built.
var applicationContext = new Csla.ApplicationContext();
applicationContext.ClientContext["VarBase"] = args[0];
applicationContext.ClientContext["VarCat"] = args[1];
applicationContext.ClientContext["VarPrivate"] = args[2];
applicationContext.ClientContext["VarToken"] = args[3];
applicationContext.ClientContext["BranchGuid"] = Guid.Parse(args[4]);
// The same four arguments also fill the DatabaseSettings section, whose keys the stubbed
// DatabaseAbstractBase turns into Data Source, Initial Catalog, User ID and Password.
var configuration = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string>
{
    ["DatabaseSettings:VerBase"] = args[0],
    ["DatabaseSettings:VerCat"] = args[1],
    ["DatabaseSettings:VerPrivate"] = args[2],
    ["DatabaseSettings:VerToken"] = args[3],
}).Build();
var services = new ServiceCollection();
// Both objects are registered as singletons, so every DAL resolved from this provider shares these
// two instances.
services.AddSingleton(applicationContext);
services.AddSingleton<IConfiguration>(configuration);
services.AddCALLARELDalCore();
using var provider = services.BuildServiceProvider();

var users = provider.GetRequiredService<IUserEditDal>();
var user = new UserDto { LoginName = "anna", FirstName = "Anna", LastName = "Berg", DisplayName = "Anna B.", UserType = 1, IsActive = true, CreatedBy = "example" };
// Insert returns nothing, so any new id can come back only on this same UserDto; if none is set,
// UserId prints as 0.
users.Insert(user);
Console.WriteLine($"Inserted user {user.LoginName} with id {user.UserId}");
foreach (var listed in users.Fetch(user.LoginName))
    Console.WriteLine($"User {listed.UserId}: {listed.LoginName}");
foreach (var kitchen in provider.GetRequiredService<IKitchenDal>().Fetch())
    Console.WriteLine($"Kitchen {kitchen.KitchenId}: {kitchen.KitchenDescriptShort}");
