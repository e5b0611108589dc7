// Stand-in for CSLA .NET's Csla.ApplicationContext: only the client context that the DALs read.
using System.Collections.Generic;

namespace Csla
{
    public class ApplicationContext
    {
        public ContextDictionary ClientContext { get; } = new ContextDictionary();
    }

    public class ContextDictionary : Dictionary<string, object>
    {
        public object GetValueOrNull(string key)
        {
            return TryGetValue(key, out var value) ? value : null;
        }
    }
}
