/*
 * Tests each data-access interface against the shared fixture, resolving its DAL from the
 * fixture's container. Each test checks results against rows the fixture seeded or rows created
 * through the helpers below. Because one DalFixture instance serves the whole class, all tests
 * share one database. Tests that add rows therefore give them unique codes or logins and filter
 * listings by them instead of expecting exact totals. The helpers rely on Insert writing generated
 * values, such as ids, ranks and row versions, back onto the DTO passed in; later steps read those
 * values.
 */
using System;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using CALLAREL.Common.Modules.Security.Library;
using GardeTro.Dal;
using GardeTro.Dal.Security;
using Xunit;

namespace GardeTro.DalAdoFactory.Tests
{
    /// <summary>
    /// One test a job of the library, each through the DAL that AddCALLARELDalCore registers.
    /// </summary>
    public class JobTests : IClassFixture<DalFixture>
    {
        private readonly DalFixture f;

        public JobTests(DalFixture fixture)
        {
            f = fixture;
        }

        /// <summary>
        /// Returns the same DTO given to Insert, so callers read the generated UserId and
        /// LastChanged from it.
        /// </summary>
        private UserDto NewUser(string login, int userType = 2)
        {
            var user = new UserDto { LoginName = login, FirstName = "Ann", LastName = "Lee", DisplayName = "Ann " + login, UserType = userType, IsActive = true, CreatedBy = "test" };
            f.Get<IUserEditDal>().Insert(user);
            return user;
        }

        private RoleDto NewRole(string name)
        {
            var role = new RoleDto { RoleName = name, RoleType = 1, CreatedBy = "test" };
            f.Get<IRoleDal>().Insert(role);
            return role;
        }

        private void Grant(UserDto user, RoleDto role) =>
            f.Get<IUserRoleDal>().Insert(new UserRoleDto { UserId = user.UserId, RoleId = role.RoleId, CreatedBy = "test" });

        /// <summary>
        /// Defaults are price 12.50, second price 9.75 and kitchen 1, the Grill row from the
        /// fixture. ImageName is set only when image bytes are given, for example "MC-1.png" for
        /// code MC-1.
        /// </summary>
        private MenuCardDto NewItem(string code, bool special = false, bool heading = false, byte[] image = null, int? parent = null)
        {
            var item = new MenuCardDto
            {
                ParentMenuCardId = parent,
                MenuItemCode = code, MenuCardDescript = code + " long", MenuCardDescriptShort = code, Price = 12.50m, Price2 = 9.75m,
                IsSubmenu = heading, LevelNo = 1, IsSpecial = special, IsActive = true, Ord = 1, KitchenId = 1, FoodImg = image,
                ImageName = image == null ? null : code + ".png", CreatedBy = "test"
            };
            f.Get<IMenuCardDal>().Insert(item);
            return item;
        }

        [Fact]
        public void Registration_ResolvesEveryDal()
        {
            // The expected 18 must be updated whenever an interface is added to or removed from
            // that assembly. GetService returns null rather than throwing, so Assert.NotNull
            // reports each unregistered interface.
            var interfaces = typeof(IBranchInfoDal).Assembly.GetTypes().Where(t => t.IsInterface).Append(typeof(IUserDal)).ToList();
            Assert.Equal(18, interfaces.Count);
            Assert.All(interfaces, i => Assert.NotNull(f.Provider.GetService(i)));
        }

        [Fact]
        public void BranchInfo_FetchesTheBranch()
        {
            var branch = f.Get<IBranchInfoDal>().Fetch();
            Assert.Equal(DalFixture.BranchGuid, branch.BranchGuid);
            Assert.Equal(("Main street", "2", "/img/", "logo.png", "Y"),
                (branch.BranchName, branch.MenuLevels, branch.BranchImagePath, branch.BranchImageName, branch.DisplayBranchImage));
        }

        [Fact]
        public void BranchConnectionLookup_FindsKnownBranchOnly()
        {
            var dal = f.Get<IDbConnStrByBranchGuidDal>();
            var found = dal.Fetch(DalFixture.BranchGuid);
            // Varified is 1 for the seeded branch and 0 for an unknown guid. The returned fields
            // echo the connection values written into the branch row.
            Assert.Equal(1, found.Varified);
            Assert.Equal(($"127.0.0.1,{f.Port}", DalFixture.Database, DalFixture.Role, DalFixture.Password, "/srv/company/", "menu.json"),
                (found.VarBase, found.VarCat, found.VarPrivate, found.VarToken, found.CompanyFilePath, found.MenuFileName));
            Assert.Equal(0, dal.Fetch(Guid.NewGuid()).Varified);
            Assert.Empty(dal.Fetch());
        }

        [Fact]
        public void SecurityPinCheck_VerifiesOnlyTheBranchPin()
        {
            var dal = f.Get<ISecurityPinDal>();
            var found = dal.Fetch(DalFixture.Pin);
            Assert.Equal(PinCodeVerification.Verified, found.Varified);
            Assert.Equal(DalFixture.BranchGuid, found.BranchIdGuid);
            Assert.Equal(DalFixture.Database, found.VarCat);
            var wrong = dal.Fetch(new byte[] { 9, 9 });
            // A wrong pin returns a result with Guid.Empty and NotVerified rather than null.
            Assert.Equal((PinCodeVerification.NotVerified, Guid.Empty), (wrong.Varified, wrong.BranchIdGuid));
            Assert.Empty(dal.Fetch());
        }

        [Fact]
        public void FoodMenu_ListsActiveItemsWithImages()
        {
            var withImage = NewItem("FM-1", image: new byte[] { 1, 2, 3 });
            NewItem("FM-2");
            // The FM- filter hides menu items created by other tests in the shared database.
            var menu = f.Get<IFoodMenuDal>().Fetch().Where(m => m.MenuItemCode.StartsWith("FM-")).OrderBy(m => m.MenuItemCode).ToList();
            Assert.Equal(new[] { "FM-1", "FM-2" }, menu.Select(m => m.MenuItemCode));
            Assert.Equal(new byte[] { 1, 2, 3 }, menu[0].FoodImg);
            Assert.Equal(withImage.FoodImgId, menu[0].FoodImgId);
            // An item stored without an image comes back with an empty array, not null.
            Assert.Empty(menu[1].FoodImg);
            Assert.All(menu, m => Assert.Equal(("€", 12.50m, 1), (m.CurrencySymbol, m.Price, m.KithchenId)));
        }

        [Fact]
        public void Kitchens_ListsTheBranchKitchens()
        {
            var kitchens = f.Get<IKitchenDal>().Fetch();
            Assert.Equal(new[] { "Grill", "Bar" }, kitchens.Select(k => k.KitchenDescriptShort));
            // Both names and ids follow the fixture's insert order into the fresh kitchen table.
            Assert.Equal(new[] { 1, 2 }, kitchens.Select(k => k.KitchenId));
        }

        [Fact]
        public void MenuCard_InsertFetchUpdateDelete()
        {
            var dal = f.Get<IMenuCardDal>();
            var item = NewItem("MC-1", image: new byte[] { 7 });
            // LastChanged is an 8-byte row version filled in by Insert.
            Assert.Equal(8, item.LastChanged.Length);
            Assert.Equal(1, item.FoodImgBranchId);
            var child = NewItem("MC-2", parent: item.MenuCardId);
            Assert.Null(child.FoodImgId);

            var fetched = dal.Fetch(item.MenuCardId);
            Assert.Equal(("MC-1", 12.50m, 9.75m, "MC-1.png"), (fetched.MenuItemCode, fetched.Price, fetched.Price2, fetched.ImageName));
            Assert.Equal(new byte[] { 7 }, fetched.FoodImg);
            Assert.Equal(item.LastChanged, fetched.LastChanged);
            var listed = dal.Fetch().Where(m => m.MenuItemCode.StartsWith("MC-")).OrderBy(m => m.MenuCardId).ToList();
            // The listing reports a missing parent or image as 0, while the child DTO from Insert
            // keeps a null FoodImgId.
            Assert.Equal(new int?[] { 0, item.MenuCardId }, listed.Select(m => m.ParentMenuCardId));
            Assert.Equal(new int?[] { item.FoodImgId, 0 }, listed.Select(m => m.FoodImgId));

            // A root item right after insert: its parent is null.
            item.Price = 14m;
            item.ModifiedBy = "test";
            dal.Update(item);
            // Update writes the new row version back into item. fetched still holds the old one,
            // which the stale-version check further down depends on.
            Assert.NotEqual(fetched.LastChanged, item.LastChanged);
            Assert.Equal(fetched.FoodImgId, item.FoodImgId);
            Assert.Equal(14m, dal.Fetch(item.MenuCardId).Price);

            // A stale row version is refused.
            fetched.ModifiedBy = "test";
            Assert.Throws<SqlException>(() => dal.Update(fetched));

            dal.Delete(child.MenuCardId);
            // Fetch by id returns null once the row is gone.
            Assert.Null(dal.Fetch(child.MenuCardId));
        }

        [Fact]
        public void MenuCardJson_ItemsSpecialsAndHeadings()
        {
            NewItem("JS-SPECIAL", special: true);
            NewItem("JS-HEADING", heading: true);
            var dal = f.Get<IMenuCardJSONInfoDal>();
            // Another context's DAL leaves this one's connection alone.
            new MenuCardJSONInfoDal(new Csla.ApplicationContext());
            var items = dal.Fetch("item");
            Assert.Contains("JS-SPECIAL", items.JsonResult);
            Assert.Contains("JS-HEADING", items.JsonResult);
            // Built from the branch row: companyfilepath "/srv/company/" followed by menufilename
            // "menu.json".
            Assert.Equal("/srv/company/menu.json", items.PathAndFile);
            var special = dal.Fetch("special").JsonResult;
            Assert.Contains("JS-SPECIAL", special);
            // "special" keeps only special items and "heading" keeps only submenu headings, while
            // "item" returns both.
            Assert.DoesNotContain("JS-HEADING", special);
            var heading = dal.Fetch("heading").JsonResult;
            Assert.Contains("JS-HEADING", heading);
            Assert.DoesNotContain("JS-SPECIAL", heading);
        }

        [Fact]
        public void NavigationMenu_ListsMenusOfTheLoginRoles()
        {
            var user = NewUser("nav.user");
            var role = NewRole("Navigator");
            Grant(user, role);
            foreach (var menu in new[] { "M1", "M2", "M3" })
                f.Get<IRoleMenuDal>().Insert(new RoleMenuDto { MenuId = menu, RoleId = role.RoleId, CreatedBy = "test" });

            var dal = f.Get<IMenuDal>();
            var menus = dal.Fetch("nav.user");
            // M3 comes before M2, matching the smaller sixth value in their fixture rows (1
            // against 2), not their ids.
            Assert.Equal(new[] { "M1", "M3", "M2" }, menus.Select(m => m.MenuId));
            Assert.Equal(("M1", "Roles", "/admin/roles", "key", 2), (menus[1].MenuParentId, menus[1].MenuTitle, menus[1].LinkUrl, menus[1].IconName, menus[1].MenuLevel));
            Assert.Empty(dal.Fetch());

            // Pointing the DAL at a missing catalog makes its next Fetch fail, which shows it
            // connects with the settings passed here. This step comes last, so nothing later in
            // the test uses the changed settings.
            dal.setDBSett(new DatabaseSettings { VerBase = $"127.0.0.1,{f.Port}", VerCat = "no_such_db", VerPrivate = DalFixture.Role, VerToken = DalFixture.Password });
            Assert.Throws<SqlException>(() => dal.Fetch("nav.user"));
        }

        [Fact]
        public void Roles_InsertAndFetchByLoginAndUser()
        {
            var dal = f.Get<IRoleDal>();
            var first = NewRole("Chef");
            var second = NewRole("Waiter");
            var third = NewRole("Runner");
            // Insert assigns RoleRank one higher for each new role, for example Chef r, Waiter
            // r+1, Runner r+2.
            Assert.Equal(first.RoleRank + 1, second.RoleRank);
            Assert.Equal(8, second.LastChanged.Length);
            var user = NewUser("role.user");
            Grant(user, second);
            Grant(user, third);

            var ofUser = dal.Fetch(user.UserId);
            // Only the granted roles are returned, in grant order, with RoleType 1 from NewRole.
            Assert.Equal(new[] { ("Waiter", second.RoleRank, 1), ("Runner", third.RoleRank, 1) }, ofUser.Select(r => (r.RoleName, r.RoleRank, r.RoleType)));
            var visible = dal.Fetch("role.user").Select(r => r.RoleId).ToList();
            Assert.Contains(second.RoleId, visible);
            Assert.Contains(third.RoleId, visible);
            Assert.DoesNotContain(first.RoleId, visible);
            // An unknown login returns an empty list, not null.
            Assert.Empty(dal.Fetch("nobody"));
        }

        [Fact]
        public void RoleTypes_ListsRoleLevels()
        {
            var types = f.Get<IRoleTypeDal>().Fetch();
            Assert.Equal(new[] { (1, "Administrator"), (2, "Staff") }, types.Select(t => (t.RoleTypeId, t.Descript)));
        }

        [Fact]
        public void RoleMenus_FetchInsertAndDelete()
        {
            var user = NewUser("rm.user");
            var own = NewRole("Manager");
            var edited = NewRole("Cashier");
            Grant(user, own);
            var dal = f.Get<IRoleMenuDal>();
            foreach (var menu in new[] { "M1", "M2" })
                dal.Insert(new RoleMenuDto { MenuId = menu, RoleId = own.RoleId, CreatedBy = "test" });
            dal.Insert(new RoleMenuDto { MenuId = "M1", RoleId = edited.RoleId, CreatedBy = "test" });
            dal.Insert(new RoleMenuDto { MenuId = "M2", RoleId = edited.RoleId, CreatedBy = "test" });

            var rows = dal.Fetch("rm.user", edited.RoleId);
            // Each menu assigned to the role is listed with MakeAvailable true. CreatedBy carries
            // the login passed to Fetch, not the "test" used on insert.
            Assert.Equal(new[] { ("M1", true), ("M2", true) }, rows.Select(r => (r.MenuId, r.MakeAvailable)));
            Assert.All(rows, r => Assert.Equal((edited.RoleId, "rm.user"), (r.RoleId, r.CreatedBy)));

            dal.Delete("M1", edited.RoleId);
            dal.Delete(rows[1]);
            // One row is deleted by menu id and role id and the other through its DTO. After both,
            // the menus are still listed but marked unavailable.
            Assert.All(dal.Fetch("rm.user", edited.RoleId), r => Assert.False(r.MakeAvailable));
        }

        [Fact]
        public void Users_InsertFetchAndUpdate()
        {
            var dal = f.Get<IUserEditDal>();
            var user = NewUser("edit.user", userType: 3);
            Assert.Equal(8, user.LastChanged.Length);
            var fetched = dal.Fetch(user.UserId);
            Assert.Equal(("edit.user", "Ann", "Lee", "Ann edit.user", 3, true), (fetched.LoginName, fetched.FirstName, fetched.LastName, fetched.DisplayName, fetched.UserType, fetched.IsActive));
            Assert.Equal(user.LastChanged, fetched.LastChanged);
            NewUser("edit.other");
            // Fetching by login lists other users too, so the string argument is not an
            // exact-login filter.
            Assert.Contains(dal.Fetch("edit.user"), u => u.LoginName == "edit.other");
            Assert.Empty(dal.Fetch("nobody"));
            Assert.Null(dal.Fetch(-1));

            fetched.DisplayName = "Ann L.";
            fetched.ModifiedBy = "test";
            dal.Update(fetched);
            Assert.NotEqual(user.LastChanged, fetched.LastChanged);
            Assert.Equal("Ann L.", dal.Fetch(user.UserId).DisplayName);
            user.ModifiedBy = "test";
            // user still holds the row version from before the update above, so its update is
            // refused. Inserting a login that already exists also throws.
            Assert.Throws<SqlException>(() => dal.Update(user));
            Assert.ThrowsAny<SqlException>(() => NewUser("edit.user"));
        }

        [Fact]
        public void UserRoles_FetchAndInsertOnce()
        {
            var user = NewUser("ur.user");
            var first = NewRole("Porter");
            var second = NewRole("Host");
            Grant(user, first);
            Grant(user, second);
            Assert.Equal(new[] { first.RoleId, second.RoleId }, f.Get<IUserRoleDal>().Fetch(user.UserId).Select(r => r.RoleId));
            Assert.All(f.Get<IUserRoleDal>().Fetch(user.UserId), r => Assert.Equal(user.UserId, r.UserId));
            // Granting the same role to the same user a second time throws.
            Assert.ThrowsAny<Exception>(() => Grant(user, first));
        }

        [Fact]
        public async Task SignInAndOut_AuthenticatesAndLoadsRoleNames()
        {
            var user = NewUser("sign.user");
            Grant(user, NewRole("Sommelier"));
            Grant(user, NewRole("Barista"));
            var password = Encoding.UTF8.GetBytes("secret");
            CALLARELMembership.RegisterAccount("sign.user", password, user.UserId);
            var dal = f.Get<IUserDal>();

            var login = dal.Fetch("sign.user", password, true);
            Assert.True(login.IsAuthenticated);
            // Role names come back in grant order.
            Assert.Equal(new[] { "Sommelier", "Barista" }, login.Roles);
            Assert.True(dal.Update("sign.user").IsLoggedOut);
            Assert.Equal(login.Roles, (await dal.FetchAsync("sign.user", password, true)).Roles);
            // The async sign-in loads the same roles as the synchronous one.
            Assert.True((await dal.UpdateAsync("sign.user")).IsLoggedOut);

            var refused = dal.Fetch("sign.user", Encoding.UTF8.GetBytes("wrong"), true);
            Assert.False(refused.IsAuthenticated);
            // A wrong password gives null Roles rather than an empty list.
            Assert.Null(refused.Roles);
        }

        private ResetPasswordDto Reset(UserDto user, byte[] password) => f.Get<IResetPasswordDal>().ResetPasswordCommand(new ResetPasswordDto
        {
            LogName = user.LoginName, LogId = user.UserId, LU = "test", Password = password, Hash = new byte[] { 1 }, ModifiedBy = "test"
        });

        [Fact]
        public void ChangePassword_NeedsTheCurrentPassword()
        {
            var user = NewUser("pw.user", userType: 4);
            Reset(user, new byte[] { 1, 1 });
            // Each call sends the current password as PW and the new password {2,2} as Password.
            ChangePasswordDto Change(byte[] current) => f.Get<IChangePasswordDal>().Insert(new ChangePasswordDto
            {
                LogName = "pw.user", LogId = user.UserId, LU = "test", PW = current, Password = new byte[] { 2, 2 }, Hash = new byte[] { 3 }, Iid = 1, ModifiedBy = "test"
            });
            Assert.Equal((0, 0, 0), Fields(Change(new byte[] { 9 })));
            Assert.Equal((1, user.UserId, 4), Fields(Change(new byte[] { 1, 1 })));
            // With a wrong current password every field is 0. With {1,1}, the password set by
            // Reset, the result is status 1, the user's id and level 4 from userType. The change
            // has then made {2,2} current, so changing with {2,2} also succeeds.
            Assert.Equal(1, Change(new byte[] { 2, 2 }).LStatus);

            static (int, int, int) Fields(ChangePasswordDto r) => (r.LStatus, r.LogUID, r.LogLevel);
        }

        [Fact]
        public void ResetPassword_SetsThePasswordOfAKnownUser()
        {
            var user = NewUser("reset.user", userType: 5);
            var reset = Reset(user, new byte[] { 5 });
            Assert.Equal((1, user.UserId, 5), (reset.LStatus, reset.LogUID, reset.LogLevel));
            user.LoginName = "reset.unknown";
            // LogId still names a real user, yet status is 0 once only the login name is unknown,
            // so the reset is matched by login name.
            Assert.Equal(0, Reset(user, new byte[] { 5 }).LStatus);
        }

        [Fact]
        public void RunningSessions_ListsOpenSessions()
        {
            var first = NewUser("session.one");
            var second = NewUser("session.two");
            // Sessions are inserted with plain SQL because no DAL here opens one.
            f.Exec("INSERT INTO int_uset.sessions (userid, loggedon) VALUES ($1, '2026-12-01 08:30'), ($2, '2026-12-01 09:00')", first.UserId, second.UserId);

            var running = f.Get<IRunningSessionDal>().Fetch().Where(s => s.LoginName.StartsWith("session.")).ToList();
            // The session. prefix hides sessions from other tests; the two users come back in the
            // order they were inserted.
            Assert.Equal(new[] { first.UserId, second.UserId }, running.Select(s => s.UserId));
            Assert.Equal(("Ann session.one", true, new DateTime(2026, 12, 1, 8, 30, 0)), (running[0].DisplayName, running[0].IsActive, running[0].LoggedOn));
        }

        [Fact]
        public void KillSession_EndsTheRunningSessionOnce()
        {
            var user = NewUser("kill.user");
            f.Exec("INSERT INTO int_uset.sessions (userid) VALUES ($1)", user.UserId);
            var kill = f.Get<IKillSessionDal>();
            Assert.Equal(0, kill.KillSessionCommand(new KillSessionDto { LogName = "kill.user" }).ErrNo);
            // The first kill of the open session returns ErrNo 0; a second kill, with no session
            // left, returns 1.
            Assert.Equal(1, kill.KillSessionCommand(new KillSessionDto { LogName = "kill.user" }).ErrNo);
            Assert.DoesNotContain(f.Get<IRunningSessionDal>().Fetch(), s => s.LoginName == "kill.user");
        }
    }
}
