using System;
using Csla;
using CALLAREL.Common.Modules.Security.Library;

namespace GardeTro.DalAdoFactory
{
    public static class ApplicationContextExtender
    {
        public static IDatabaseSettings GetConnStr(this ApplicationContext applicationContext)
        {

            string verBase = string.Empty;
            string verCat = string.Empty;
            string verPrivate = string.Empty;
            string verToken = string.Empty;
            verBase = (string)applicationContext!.ClientContext.GetValueOrNull("VarBase");
            verCat = (string)applicationContext!.ClientContext.GetValueOrNull("VarCat");
            verPrivate = (string)applicationContext!.ClientContext.GetValueOrNull("VarPrivate");
            verToken = (string)applicationContext!.ClientContext.GetValueOrNull("VarToken");
            DatabaseSettings databaseSettings = new DatabaseSettings
            {
                VerBase = verBase,
                VerCat = verCat,
                VerPrivate = verPrivate,
                VerToken = verToken,
            };

            return databaseSettings;
        }
        public static Guid GetBranchGuid(this ApplicationContext applicationContext)
        {
            return (Guid)applicationContext!.ClientContext.GetValueOrNull("BranchGuid");
        }
    }
}
