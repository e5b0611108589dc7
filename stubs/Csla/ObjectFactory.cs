// Stand-in for CSLA .NET's Csla.Server.ObjectFactory: the base class of every DAL.
namespace Csla.Server
{
    public abstract class ObjectFactory
    {
        protected ObjectFactory(ApplicationContext applicationContext)
        {
            ApplicationContext = applicationContext;
        }

        protected ApplicationContext ApplicationContext { get; }

        /// <summary>
        /// The lists and DTOs the DALs pass carry no read-only flag, so there is nothing to set.
        /// </summary>
        protected void SetIsReadOnly(object obj, bool value)
        {
        }
    }
}
