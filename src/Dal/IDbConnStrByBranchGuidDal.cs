/*
 * Declares a DAL that lists every branch's connection settings or fetches one branch's settings by
 * Guid. The four Var fields mirror the four connection values that the example places in the
 * client context.
 */
using System;
using System.Collections.Generic;

namespace GardeTro.Dal
{
    public interface IDbConnStrByBranchGuidDal
    {
        List<DbConnStrByBranchGuidDto> Fetch();
        DbConnStrByBranchGuidDto Fetch(Guid branchguid);
    }

    public class DbConnStrByBranchGuidDto
    {
        public Guid BranchIdGuid { get; set; }
        public string VarBase { get; set; }
        public string VarCat { get; set; }
        public string VarPrivate { get; set; }
        public string VarToken { get; set; }
        /// <summary>
        /// Varified is a plain int here, while SecurityPinDto carries a field of the same name as
        /// PinCodeVerification.
        /// </summary>
        public int Varified { get; set; }
        public string CompanyFilePath { get; set; }
        public string MenuFileName { get; set; }
    }
}
