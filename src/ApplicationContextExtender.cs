/*
 * Extension methods that read per-request values from CSLA's ClientContext. GetConnStr bundles
 * four string entries into a DatabaseSettings, which each DAL constructor hands to Database.
 * GetBranchGuid supplies the branch parameter for the stored-procedure calls.
 */
using System;
using Csla;
using CALLAREL.Common.Modules.Security.Library;

namespace GardeTro.DalAdoFactory
{
    public static class ApplicationContextExtender
    {
        public static IDatabaseSettings GetConnStr(this ApplicationContext applicationContext)
        {
            // A missing entry comes back null, and the string cast keeps it null.
            DatabaseSettings databaseSettings = new DatabaseSettings
            {
                VerBase = (string)applicationContext!.ClientContext.GetValueOrNull("VarBase"),
                VerCat = (string)applicationContext!.ClientContext.GetValueOrNull("VarCat"),
                VerPrivate = (string)applicationContext!.ClientContext.GetValueOrNull("VarPrivate"),
                VerToken = (string)applicationContext!.ClientContext.GetValueOrNull("VarToken"),
            };

            return databaseSettings;
        }
        public static Guid GetBranchGuid(this ApplicationContext applicationContext)
        {
            // Unboxing to Guid throws if the BranchGuid entry is missing, because GetValueOrNull
            // then yields null; it also throws if the entry holds another type.
            return (Guid)applicationContext!.ClientContext.GetValueOrNull("BranchGuid");
        }
    }
}
