/*
 * Declares a DAL that lists security-pin records or looks one up by the pin code's bytes. Each
 * record carries four connection values, a branch Guid and a verification state.
 */
using System;
using System.Collections.Generic;

namespace GardeTro.Dal.Security
{
    public interface ISecurityPinDal
    {
        List<SecurityPinDto> Fetch();
        SecurityPinDto Fetch(byte[] securitypincode);
    }

    /// <summary>
    /// Gives SecurityPinDto.Varified names for the values 0 and 1.
    /// </summary>
    public enum PinCodeVerification
    {
        NotVerified = 0,
        Verified = 1
    }

    public class SecurityPinDto
    {
        public string VarBase { get; set; }
        public string VarCat { get; set; }
        public string VarPrivate { get; set; }
        public string VarToken { get; set; }
        public PinCodeVerification Varified { get; set; }
        public Guid BranchIdGuid { get; set; }
    }
}
