// Stand-in for the ImpromptuInterface package, which is not served here: only Impromptu.ActLike<T>(object),
// handing on to System.Reflection.DispatchProxy. The proxy gets and sets the values of the dictionary
// (an ExpandoObject) that it wraps, by property name.
using System.Collections.Generic;
using System.Reflection;

namespace ImpromptuInterface
{
    public static class Impromptu
    {
        public static T ActLike<T>(object original) where T : class
        {
            var proxy = DispatchProxy.Create<T, DictionaryProxy>();
            ((DictionaryProxy)(object)proxy).Values = (IDictionary<string, object>)original;
            return proxy;
        }
    }

    public class DictionaryProxy : DispatchProxy
    {
        internal IDictionary<string, object> Values { get; set; }

        protected override object Invoke(MethodInfo targetMethod, object[] args)
        {
            var name = targetMethod.Name.Substring(4);
            if (targetMethod.Name.StartsWith("set_"))
            {
                Values[name] = args[0];
                return null;
            }

            return Values.TryGetValue(name, out var value) ? value : null;
        }
    }
}
