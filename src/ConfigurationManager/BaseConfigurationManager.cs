/*
 * Builds a configuration object for the interface T on first use and then caches it. Every
 * property of T, plus the properties of each interface T implements, goes into an ExpandoObject,
 * and the subclass supplies each value through GetConfigurationValue. ImpromptuInterface then
 * wraps the expando so that it acts as T. GetInvalidConfiguration does not use that cached object:
 * it walks the same property set again and asks the subclass to check each fresh value with
 * HasValidValue.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Reflection;
using ImpromptuInterface;

namespace Dalrobex.Components.ConfigurationManager
{
    public abstract class BaseConfigurationManager<T> : IConfigurationManager<T> where T : class, IConfiguration
    {
        private T _configuration;

        /// <summary>
        /// Built once on the first read and reused afterwards.
        /// </summary>
        public T Configuration => _configuration ?? (_configuration = InitializeConfiguration());

        protected abstract object GetConfigurationValue(PropertyInfo property);

        protected abstract bool HasValidValue(string value);

        private T InitializeConfiguration()
        {
            dynamic configuration = new ExpandoObject();
            var configProperties = configuration as IDictionary<string, object>;

            AddTypeProperties(typeof(T), configProperties);
            // Type.GetProperties on an interface returns only the properties that interface
            // declares itself, so inherited interfaces such as IConfiguration bases have to be
            // walked one by one.
            foreach (var type in typeof(T).GetInterfaces())
            {
                AddTypeProperties(type, configProperties);
            }

            _configuration = Impromptu.ActLike<T>(configuration);
            return _configuration;
        }

        private void AddTypeProperties(Type type, IDictionary<string, object> dictionary)
        {
            var properties = type.GetProperties();
            foreach (PropertyInfo property in properties)
            {
                // The first property with a given name wins. T's own properties are added first,
                // so a same-named property on a base interface is skipped, not added twice.
                if (!dictionary.ContainsKey(property.Name))
                {
                    dictionary.Add(property.Name, GetConfigurationValue(property));
                }
            }
        }

        public IEnumerable<string> GetInvalidConfiguration()
        {

            // Each property's value is fetched again and passed to HasValidValue as a string; the
            // names of the failing properties are returned lazily, in T-then-interfaces order.
            return typeof(T).GetProperties().Concat(typeof(T).GetInterfaces().SelectMany(i => i.GetProperties())).Where(p => !HasValidValue(GetConfigurationValue(p).ToString())).Select(p => p.Name);
        }
    }
}
