/*
 * Maps each DAL interface to its ADO.NET implementation in the dependency-injection container so
 * data-portal code can resolve them. It must run while services are being configured, before the
 * provider is built.
 */
using Microsoft.Extensions.DependencyInjection;
using GardeTro.DalAdoFactory;
using GardeTro.DalAdoFactory.Security;
using GardeTro.Dal;
using GardeTro.Dal.Security;
using CALLAREL.Common.Modules.Security.Library;

namespace GardeTro.Configuration
{
    /// <summary>
    /// Provides extension methods for the IServiceCollection
    /// interface.
    /// </summary>
    public static class ConfigurationExtensions
    {
        /// <summary>
        /// Registers DataPortal types that could not
        /// otherwise be discovered automatically.
        /// </summary>
        /// <param name="services">Service collection.</param>
        public static void AddCALLARELDalCore(this IServiceCollection services)
        {
            // Transient lifetime gives a new DAL on every resolution. DALs such as BranchInfoDal
            // and FoodMenuDal build their Database from the client context in their constructors,
            // so each instance carries the branch settings current when it was resolved.
            services.AddTransient<IRoleDal, RoleDal>();
            services.AddTransient<IRoleTypeDal, RoleTypeDal>();
            services.AddTransient<IUserDal, UserDal>();
            services.AddTransient<IUserEditDal, UserEditDal>();
            services.AddTransient<IUserRoleDal, UserRoleDal>();
            services.AddTransient<IMenuDal, MenuDal>();
            services.AddTransient<IFoodMenuDal, FoodMenuDal>();
            services.AddTransient<IChangePasswordDal, ChangePasswordDal>();
            services.AddTransient<IRoleMenuDal, RoleMenuDal>();
            services.AddTransient<IBranchInfoDal, BranchInfoDal>();
            services.AddTransient<IMenuCardJSONInfoDal, MenuCardJSONInfoDal>();
            services.AddTransient<IResetPasswordDal, ResetPasswordDal>();
            services.AddTransient<IKillSessionDal, KillSessionDal>();
            services.AddTransient<IRunningSessionDal, RunningSessionDal>();
            services.AddTransient<IMenuCardDal, MenuCardDal>();
            services.AddTransient<IKitchenDal, KitchenDal>();
            // The implementation class name differs from the interface here: ISecurityPinDal
            // resolves to SecurityPinCodeDal.
            services.AddTransient<ISecurityPinDal, SecurityPinCodeDal>();
            // This DAL's constructor also needs IConfiguration, which must be resolvable from the
            // same container.
            services.AddTransient<IDbConnStrByBranchGuidDal, DbConnStrByBranchGuidDal>();
        }
    }
}
