/*
 * Declares a read-only DAL that lists running sessions. Each entry carries the user's id, login
 * and display names, active flag, session number and logon time.
 */
using System;
using System.Collections.Generic;

namespace GardeTro.Dal
{
    public interface IRunningSessionDal
    {
        List<RunningSessionDto> Fetch();
    }

    public class RunningSessionDto
    {
        public int UserId { get; set; }
        public string LoginName { get; set; }
        public string DisplayName { get; set; }
        public bool IsActive { get; set; }
        public int SessionNo { get; set; }
        public DateTime LoggedOn { get; set; }
    }
}
